using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using RenbeTec.GameState;
using RenbeTec.Rendering;

namespace RenbeTec.Controls
{
    /// <summary>
    /// A bar whose thumb a finger (or the mouse) drags. Value is the thumb's position as a fraction of
    /// the game's height; Offset is its x position, and a touch on the bar, within half the thumb's
    /// width of it, moves the thumb.
    /// </summary>
    public class ScrollbarControl : Control
    {
        private readonly Texture2D _texture;
        private readonly Color _color;
        private readonly Vector2 _thumbSize;

        public float Value { get; set; }
        public float Offset { get; set; }

        public ScrollbarControl(ScrollbarType type, Texture2D texture, Color color, Vector2 thumbSize, int length)
        {
            _texture = texture;
            _color = color;
            _thumbSize = thumbSize;
        }

        public override void HandleInput(InputState input)
        {
            foreach (TouchLocation touch in input.TouchState)
            {
                if (touch.State == TouchLocationState.Released)
                {
                    continue;
                }

                if (System.Math.Abs(touch.Position.X - Offset) <= _thumbSize.X / 2f)
                {
                    Value = touch.Position.Y / ResolutionManager.VirtualSize.Y;
                }
            }
            base.HandleInput(input);
        }

        public override void Draw(DrawContext context)
        {
            base.Draw(context);
            Vector2 centre = new Vector2(Offset, Value * ResolutionManager.VirtualSize.Y);
            Rectangle thumb = new Rectangle((int)(centre.X - _thumbSize.X / 2), (int)(centre.Y - _thumbSize.Y / 2), (int)_thumbSize.X, (int)_thumbSize.Y);
            context.SpriteBatch.Draw(_texture, thumb, _color);
        }

        public override Vector2 ComputeSize()
        {
            return _thumbSize;
        }
    }
}
