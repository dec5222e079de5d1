using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeTec.GridSystems.Sprites
{
    public class AnimationStrip
    {
        public Texture2D Texture { get { throw new NotImplementedException(); } }
        public Rectangle FrameRectangle { get { throw new NotImplementedException(); } }
        public bool FinishedPlaying { get { throw new NotImplementedException(); } }
        public string NextAnimation { get { throw new NotImplementedException(); } }
        public void Play() { throw new NotImplementedException(); }
        public void Update(GameTime gameTime) { throw new NotImplementedException(); }
    }
}
