/*
 * Draws SpriteFont text through a caller-supplied sprite batch using a shared colour and scale,
 * and calls neither Begin nor End. DrawClickText also highlights text in yellow while the mouse is
 * over it and reports a click.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeTec.Text
{
    public class SimpleText
    {
        private SpriteFont _font;
        private SpriteBatch _spriteBatch;
        Color colorYellow = Color.Yellow;
        private float _size = 1;
        private Color _color = Color.White;
        public Color Color
        {
            get { return _color; }
            set { _color = value; }
        }
        public float Size
        {
            get { return _size; }
            set { _size = value; }
        }
        public SimpleText(SpriteBatch spriteBatch, SpriteFont font)
        {
            _spriteBatch = spriteBatch;
            _font = font;
        }

        public void DrawText(int x, int y, string text)
        {
            _spriteBatch.DrawString(_font, text, new Vector2(x, y), _color, 0, Vector2.Zero, _size, SpriteEffects.None, 1);
        }

        /// <summary>
        /// The hit test uses strict bounds against the measured size times Size: text measuring 100
        /// × 20 at (10, 10) with Size 1 hits for mouse (50, 20) but not on its edges. The colour is
        /// swapped only for this draw and then restored.
        /// </summary>
        public bool DrawClickText(int x, int y, string text, int mouseX, int mouseY, bool mouseClick)
        {
            Color color = _color;
            bool click = false;
            Vector2 vec = _font.MeasureString(text);
            if (mouseX > x && mouseY > y && mouseX < x + vec.X * _size && mouseY < y + vec.Y * _size)
            {
                _color = colorYellow;
                if (mouseClick)
                {
                    click = true;

                }
            }
            DrawText(x, y, text);
            _color = color;
            return click;
        }
    }
}
