/*
 * One animation: frames of one size laid side by side in a texture, each shown for FrameDelay
 * seconds. A looping strip starts over after its last frame. A strip that does not loop stays on
 * its last frame and, once that frame's delay is over, reports FinishedPlaying so that its owner
 * can play NextAnimation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeTec.GridSystems.Sprites
{
    public class AnimationStrip
    {
        private readonly int _frameWidth;
        private readonly int _frameCount;
        private int _currentFrame;
        private float _frameTimer;

        public Texture2D Texture { get; private set; }
        public string Name { get; private set; }
        public float FrameDelay { get; set; }
        public bool LoopAnimation { get; set; }
        public string NextAnimation { get; set; }
        public bool FinishedPlaying { get; private set; }

        public AnimationStrip(Texture2D texture, int frameWidth, string name)
        {
            Texture = texture;
            _frameWidth = frameWidth;
            _frameCount = texture.Width / frameWidth;
            Name = name;
            FrameDelay = 0.05f;
            LoopAnimation = true;
        }

        public Rectangle FrameRectangle
        {
            get { return new Rectangle(_currentFrame * _frameWidth, 0, _frameWidth, Texture.Height); }
        }

        public void Play()
        {
            _currentFrame = 0;
            _frameTimer = 0;
            FinishedPlaying = false;
        }

        public void Update(GameTime gameTime)
        {
            _frameTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (_frameTimer < FrameDelay)
                return;

            _frameTimer -= FrameDelay;
            _currentFrame++;
            if (_currentFrame >= _frameCount)
            {
                if (LoopAnimation)
                {
                    _currentFrame = 0;
                }
                else
                {
                    _currentFrame = _frameCount - 1;
                    FinishedPlaying = true;
                }
            }
        }
    }
}
