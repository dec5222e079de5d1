/*
 * Draws a string in a SpriteFont at the control's draw offset and reports the font's measurement
 * of that string as its size.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeTec.Controls
{
    public class TextControl : Control
    {
        private SpriteFont font;
        private string text;
        public Color Color;

        public string Text
        {
            get { return text; }
            set
            {
                // Only a real change calls InvalidateAutoSize. The constructors write the fields
                // directly, so they never call it.
                if (text != value)
                {
                    text = value;
                    InvalidateAutoSize();
                }
            }
        }

        public SpriteFont Font
        {
            get { return font; }
            set
            {
                if (font != value)
                {
                    font = value;
                    InvalidateAutoSize();
                }
            }
        }

        /// <summary>
        /// This constructor leaves the font null, so Font must be set before Draw or ComputeSize,
        /// since both use it.
        /// </summary>
        public TextControl()
            : this(string.Empty, null, Color.White, Vector2.Zero)
        {
        }

        public TextControl(string text, SpriteFont font)
            : this(text, font, Color.White, Vector2.Zero)
        {
        }

        public TextControl(string text, SpriteFont font, Color color)
            : this(text, font, color, Vector2.Zero)
        {
        }

        public TextControl(string text, SpriteFont font, Color color, Vector2 position)
        {
            this.text = text;
            this.font = font;
            Position = position;
            Color = color;
        }
        
        public override void Draw(DrawContext context)
        {
            base.Draw(context);
            // The text is drawn after base.Draw, so it lies over whatever the base draws at the
            // same offset.
            context.SpriteBatch.DrawString(font, Text, context.DrawOffset, Color);
        }

        public override Vector2 ComputeSize()
        {
            return font.MeasureString(Text);
        }
    }
}
