/*
 * Draws one texture, tinted by Color, at the control's accumulated draw offset, and reports the
 * texture's pixel dimensions as its size.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeTec.Controls
{
    public class ImageControl : Control
    {
        private readonly Texture2D _texture;

        public Color Color { get; set; } = Color.White;

        public ImageControl(Texture2D texture, Vector2 position)
        {
            _texture = texture;
            Position = position;
        }

        public override void Draw(DrawContext context)
        {
            base.Draw(context);
            context.SpriteBatch.Draw(_texture, context.DrawOffset, Color);
        }

        public override Vector2 ComputeSize()
        {
            // The size comes from the texture rather than from any children, so children added
            // here are not counted in Size.
            return new Vector2(_texture.Width, _texture.Height);
        }
    }
}
