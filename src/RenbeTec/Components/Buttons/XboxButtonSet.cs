/*
 * Loads one controller-button sheet, cuts it into four XboxButton instances and draws all four
 * each frame with the SpriteBatch taken from the game's services. The buttons are created in
 * LoadContent, so Draw relies on loading having run first. Each button stays hidden until its
 * IsEnabled is set, and its IsOn picks which frame shows.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec;
using RenbeTec.Components.Buttons;

namespace RenbeTec.Components.Buttons {

    /// <summary>
    /// XboxButtonset to reference it's buttons
    /// 
    /// HELLA STYLIZED TO THE XBOX, SORRY ELSEWHERE
    /// 
    /// Uses basic non-platform images
    /// </summary>
    public class XboxButtonSet : DrawableGameComponent {
        public XboxButton ButtonA;
        public XboxButton ButtonB;
        public XboxButton ButtonX;
        public XboxButton ButtonY;
        public const int WIDTH = 48;
        public const int HEIGHT = 48;

        private Texture2D _tex;

        public XboxButtonSet(Game game)
            : base(game) {
        }

        protected override void LoadContent() {

            // Load in buttons
            _tex = LibraryContentManager.GetInstance(Game.Services).Load<Texture2D>("RenbeTecTextures/xboxControllerButtonSet");

            // 48x48 buttons
            ButtonA = new XboxButton(_tex, new Rectangle(0, 0, WIDTH, HEIGHT), new Rectangle(48, 0, WIDTH, HEIGHT));
            // Sheet layout: row 0 holds A then B and row 1 holds X then Y, and each button's off
            // frame is followed by its on frame 48 pixels to the right, e.g. B off at x 96 and on
            // at x 144.
            ButtonB = new XboxButton(_tex, new Rectangle(96, 0, WIDTH, HEIGHT), new Rectangle(144, 0, WIDTH, HEIGHT));
            ButtonX = new XboxButton(_tex, new Rectangle(0, 48, WIDTH, HEIGHT), new Rectangle(48, 48, WIDTH, HEIGHT));
            ButtonY = new XboxButton(_tex, new Rectangle(96, 48, WIDTH, HEIGHT), new Rectangle(144, 48, WIDTH, HEIGHT));
        }

        protected override void UnloadContent() {
            _tex.Dispose();
        }

        public override void Draw(GameTime gameTime) {
            SpriteBatch spriteBatch = Game.Services.GetService<SpriteBatch>();
            ButtonA.Draw(spriteBatch);
            ButtonB.Draw(spriteBatch);
            ButtonX.Draw(spriteBatch);
            ButtonY.Draw(spriteBatch);
        }
    }
}
