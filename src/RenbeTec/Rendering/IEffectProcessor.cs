using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeTec.Rendering
{
    /// <summary>
    /// Allows the game to change or modify effects as they are set to models.
    /// </summary>
    public interface IEffectProcessor
    {
        void ChangeEffectUsedByModel(Model model);
        string CurrentEffectTechniqueName { get; }
    }
}
