using Microsoft.Xna.Framework;

namespace RenbeTec.Components.VolumeShadows
{
    public interface IHaveVolumeShadow : IHaveShadow
    {
        /// <summary>
        /// This is called for depth-only rendering.
        /// </summary>
        void DrawDepth(GameTime gameTime);
    }
}
