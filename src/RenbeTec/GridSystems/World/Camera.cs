using System;
using Microsoft.Xna.Framework;

namespace RenbeTec.GridSystems.World
{
    public class Camera
    {
        public Vector2 Position { get { throw new NotImplementedException(); } }
        public int ViewPortWidth { get { throw new NotImplementedException(); } }
        public Rectangle ViewPort { get { throw new NotImplementedException(); } }
        public Rectangle WorldRectangle { get { throw new NotImplementedException(); } }
        public Vector2 WorldToScreen(Vector2 worldLocation) { throw new NotImplementedException(); }
        public Rectangle WorldToScreen(Rectangle worldRectangle) { throw new NotImplementedException(); }
        public void Move(Vector2 offset) { throw new NotImplementedException(); }
        public void Scroll(Vector2 offset) { throw new NotImplementedException(); }
    }
}
