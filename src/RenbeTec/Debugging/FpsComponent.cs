/*
 * Counts frames drawn and turns them into a frames-per-second figure about once a second. It draws
 * that figure as text on a filled rectangle, using the ScreenManager's debug font and blank
 * texture, under ResolutionManager.Scale. LoadContent must run before Draw so that the sprite
 * batch and the screen manager lookup are in place.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec.GameState;
using RenbeTec.Rendering;

namespace RenbeTec.Debugging
{
    /// <summary>
    /// Counts the frames drawn each second and draws the figure with the screen manager's debug font.
    /// </summary>
    public class FpsComponent : DrawableGameComponent
    {
        /// <summary>
        /// Created in LoadContent; Draw uses it.
        /// </summary>
        private SpriteBatch _spriteBatch;
        private ScreenManager _screenManager;
        /// <summary>
        /// Game time gathered since the last figure was produced.
        /// </summary>
        private TimeSpan _elapsed;
        /// <summary>
        /// Incremented in Draw and read and cleared in Update, so the count covers only frames
        /// actually drawn.
        /// </summary>
        private int _frames;

        public Color Color { get; set; } = Color.White;
        public Color BackgroundColor { get; set; } = Color.Black;
        public Vector2 Position { get; set; }
        /// <summary>
        /// Stays 0 until the first full second has passed.
        /// </summary>
        public float FpsValue { get; private set; }

        public FpsComponent(Game game)
            : base(game)
        {
        }

        protected override void LoadContent()
        {
            _spriteBatch = new SpriteBatch(GraphicsDevice);
            _screenManager = Game.Services.GetService<ScreenManager>();
        }

        public override void Update(GameTime gameTime)
        {
            _elapsed += gameTime.ElapsedGameTime;
            // Divides by the real elapsed time rather than exactly one second. For example, 60
            // frames over 1.0167 s gives about 59.0.
            if (_elapsed >= TimeSpan.FromSeconds(1))
            {
                FpsValue = (float)(_frames / _elapsed.TotalSeconds);
                _frames = 0;
                _elapsed = TimeSpan.Zero;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            _frames++;

            // Formatted to one decimal place.
            string text = string.Format("FPS: {0:F1}", FpsValue);
            Vector2 size = _screenManager.DebugFont.MeasureString(text);

            _spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, ResolutionManager.Scale);
            // The blank texture is stretched to the measured text size, so the background box fits
            // the text exactly.
            _spriteBatch.Draw(_screenManager.BlankTexture, new Rectangle((int)Position.X, (int)Position.Y, (int)size.X, (int)size.Y), BackgroundColor);
            _spriteBatch.DrawString(_screenManager.DebugFont, text, Position, Color);
            _spriteBatch.End();
        }
    }
}
