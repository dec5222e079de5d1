/*
 * The 2D camera of a tile map. Position is the world pixel shown at the top-left of the viewport;
 * every move keeps the viewport inside the world rectangle. A world smaller than the viewport
 * keeps the camera at the world's top-left corner.
 */
using System;
using Microsoft.Xna.Framework;

namespace RenbeTec.GridSystems.World
{
    public class Camera
    {
        private Vector2 _position = Vector2.Zero;
        private readonly int _viewPortHeight;
        private readonly Rectangle _worldRectangle;

        public Camera(Rectangle worldRectangle, int viewPortWidth, int viewPortHeight)
        {
            _worldRectangle = worldRectangle;
            ViewPortWidth = viewPortWidth;
            _viewPortHeight = viewPortHeight;
            _position = new Vector2(worldRectangle.X, worldRectangle.Y);
        }

        public Vector2 Position
        {
            get { return _position; }
            private set
            {
                // Max after Min: when the world is narrower than the viewport the left edge wins.
                _position = new Vector2(
                    Math.Max(_worldRectangle.X, Math.Min(value.X, _worldRectangle.Right - ViewPortWidth)),
                    Math.Max(_worldRectangle.Y, Math.Min(value.Y, _worldRectangle.Bottom - _viewPortHeight)));
            }
        }

        public int ViewPortWidth { get; private set; }

        /// <summary>
        /// The part of the world the camera shows, in world pixels.
        /// </summary>
        public Rectangle ViewPort
        {
            get { return new Rectangle((int)_position.X, (int)_position.Y, ViewPortWidth, _viewPortHeight); }
        }

        public Rectangle WorldRectangle
        {
            get { return _worldRectangle; }
        }

        public Vector2 WorldToScreen(Vector2 worldLocation)
        {
            return worldLocation - _position;
        }

        public Rectangle WorldToScreen(Rectangle worldRectangle)
        {
            return new Rectangle(worldRectangle.X - (int)_position.X, worldRectangle.Y - (int)_position.Y,
                worldRectangle.Width, worldRectangle.Height);
        }

        public void Move(Vector2 offset)
        {
            Position = _position + offset;
        }

        /// <summary>
        /// Same shift as Move; GameObject offers both under the same margin rules.
        /// </summary>
        public void Scroll(Vector2 offset)
        {
            Move(offset);
        }
    }
}
