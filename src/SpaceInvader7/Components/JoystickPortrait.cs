/*
 * Sets only the tall-screen rectangles for stick, touch zones and buttons and loads the stick
 * texture; all input handling comes from Joystick.
 */
namespace SpaceInvader7.Components
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class JoystickPortrait : Joystick
    {
        public JoystickPortrait(Game game)
            : base(game)
        {
            JoystickDefaultRect = new Rectangle(74, 694, 48, 48);
            JoystickArea = new Rectangle(48, 580, 100, 420);
            // Covers X 0 to 216; a digital tap left of the inner centre at X 98 steers left and
            // any point right of it steers right.
            JoystickAreaExtended = new Rectangle(0, 580, 216, 420);
            this.Bounds = JoystickDefaultRect;
            FireButtonBounds = new Rectangle(342, 580, 140, 420);

            StartButton1Bounds = new Rectangle(180, 693, 80, 80);
            StartButton2Bounds = new Rectangle(258, 672, 80, 80);
            LogoBounds = new Rectangle(0, 0, 480, 132);
        }

        protected override void LoadContent()
        {
            Texture = Game.Content.Load<Texture2D>("Textures/Joystick_PortraitSprite2");

            base.LoadContent();
        }
    }
}
