/*
 * Sets the landscape layout of stick, touch zones and buttons. It hosts an XboxButtonSet whose A,
 * X and Y images light up to mirror the fire and start flags. The buttons sit in a private
 * collection rather than the game's component list, so this class initialises, updates, draws and
 * disposes them itself.
 */
namespace SpaceInvader7.Components
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using RenbeTec.Components.Buttons;

    public class JoystickLandscape : Joystick
    {
        /// <summary>
        /// Children kept here are driven by hand from LoadContent, Update, Draw and UnloadContent.
        /// </summary>
        public OrderableGameComponentCollection Components { get; private set; }

        readonly XboxButtonSet _xboxButtonSet;

        public JoystickLandscape(Game game)
            : base(game)
        {
            Components = new OrderableGameComponentCollection();
            JoystickDefaultRect = new Rectangle(64, 352, 48, 48);
            JoystickArea = new Rectangle(28, 280, 120, 200);
            // Starts off-screen at -200 and spans 600 pixels, so in digital mode any tap from the
            // left edge to X 400 in the band Y 280 to 480 steers.
            JoystickAreaExtended = new Rectangle(-200, 280, 600, 200);
            this.Bounds = JoystickDefaultRect;
            FireButtonBounds = new Rectangle(624, 280, 376, 200);

            StartButton1Bounds = new Rectangle(624, 108, 88, 166);
            StartButton2Bounds = new Rectangle(712, 56, 88, 166);
            LogoBounds = new Rectangle(0, 0, 480, 132);

            _xboxButtonSet = new XboxButtonSet(game);
            Components.Add(_xboxButtonSet);
        }

        public override void Initialize()
        {
            // DrawableGameComponent.Initialize calls LoadContent, which initialises the child
            // buttons, so these destinations are set after the buttons' own Initialize.
            base.Initialize();

            _xboxButtonSet.ButtonA.Destination = new Rectangle(690, 365, 48, 48);
            _xboxButtonSet.ButtonX.Destination = new Rectangle(657, 152, 48, 48);
            _xboxButtonSet.ButtonY.Destination = new Rectangle(732, 130, 48, 48);
            _xboxButtonSet.ButtonA.IsEnabled = _xboxButtonSet.ButtonX.IsEnabled = _xboxButtonSet.ButtonY.IsEnabled = true;
        }

        protected override void LoadContent()
        {
            // Loads the same sprite texture name as the portrait layout.
            Texture = Game.Content.Load<Texture2D>("Textures/Joystick_PortraitSprite2");

            base.LoadContent();

            // Components (buttons) are hosted in our components collection
            foreach (var component in Components)
                component.Initialize();
        }


        protected override void UnloadContent()
        {
            // Disposes disposable children and empties the collection, so a later LoadContent
            // finds no buttons to initialise.
            foreach (var component in Components)
            {
                var disposable = component as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
            Components.Clear();
        }

        public override void Update(GameTime gameTime)
        {
            // The base runs first so that, during auto-play, the robot's flags are set before
            // being copied to the button images.
            base.Update(gameTime);

            _xboxButtonSet.ButtonA.IsOn = IsFireButtonPressed;
            _xboxButtonSet.ButtonX.IsOn = IsStartButton1Pressed;
            _xboxButtonSet.ButtonY.IsOn = IsStartButton2Pressed;

            Components.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            Components.Draw(gameTime);
            base.Draw(gameTime);
        }

    }
}
