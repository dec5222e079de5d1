/*
 * Groups a device, game time, sprite batch, blank texture and draw offset in a struct, which is
 * copied by value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeTec.Controls
{
    public struct DrawContext
    {
        public GraphicsDevice Device;
        public GameTime GameTime;
        public SpriteBatch SpriteBatch;
        public Texture2D BlankTexture;
        public Vector2 DrawOffset;
    }
}
