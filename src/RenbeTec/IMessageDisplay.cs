/*
 * Combines drawing and updating with a method that shows a message with parameters.
 */
namespace RenbeTec
{
    public interface IMessageDisplay : Microsoft.Xna.Framework.IDrawable, Microsoft.Xna.Framework.IUpdateable
    {
        void ShowMessage(string message, params object[] parameters);
    }
}
