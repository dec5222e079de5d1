/*
 * Draws the cabinet artwork bands around the play area and owns two joystick components, one per
 * screen orientation. Whenever the window's orientation or client size changes, one handler picks
 * the background texture, the joystick and the rectangle pairs that fit the window's shape, and
 * registers that joystick as the game's Joystick service. Update and Draw then work only through
 * that selection, so LoadContent must have run first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec.Extensions;
using RenbeTec.Rendering;

namespace SpaceInvader7.Components
{
    public class ArcadeCabinetComponent : DrawableGameComponent
    {
        protected Texture2D Texture;
        Joystick _joystick;
        JoystickLandscape _joyLandscape;
        JoystickPortrait _joyPortrait;

        /// <summary>
        /// Pairs by index with the destinations below: each source band of the texture is drawn at
        /// the same index there. The second band (source y 176, height 120) lands at y 680, so it
        /// ends at 800.
        /// </summary>
        readonly Rectangle[] _portraitSources =
            new[] {
                      new Rectangle(0, 0, 480, 154),
                      new Rectangle(0, 176, 480, 120),
                  };

        readonly Rectangle[] _portraitDestinations =
            new[] {
                      new Rectangle(0, 0, 480, 154),
                      new Rectangle(0, 680, 480, 120),
                  };

        /// <summary>
        /// The right strip at source x 336 is drawn at x 624, so it ends at 800 and mirrors the
        /// left strip at x 0.
        /// </summary>
        readonly Rectangle[] _landscapeSources =
            new[] {
                      new Rectangle(0, 0, 176, 480),
                      new Rectangle(336, 0, 176, 480),
                  };

        readonly Rectangle[] _landscapeDestinations =
            new[] {
                      new Rectangle(0, 0, 176, 480),
                      new Rectangle(624, 0, 176, 480),
                  };

        /// <summary>
        /// Alias one of the readonly pairs above; only Window_OrientationChanged assigns them.
        /// </summary>
        Rectangle[] _sources;
        Rectangle[] _destinations;
        SpriteFont _font;

        public ArcadeCabinetComponent(Game game) : base(game) { }

        protected override void LoadContent()
        {
            _joyLandscape = new JoystickLandscape(Game);
            _joyLandscape.Initialize();
            _joyPortrait = new JoystickPortrait(Game);
            _joyPortrait.Initialize();

            // Both events share one handler, so a resize reselects the layout too. The direct call
            // sets the texture, joystick and rectangles before the first Update or Draw.
            Game.Window.OrientationChanged += Window_OrientationChanged;
            Game.Window.ClientSizeChanged += Window_OrientationChanged;
            Window_OrientationChanged(Game.Window, EventArgs.Empty);

            var content = Game.Services.GetService<ContentManager>();
            _font = content.Load<SpriteFont>("Fonts/Arcade");

            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            // Both joysticks are owned and disposed here; _joystick only aliases one of them, so
            // it is just cleared.
            if (_joyLandscape != null) _joyLandscape.Dispose();
            _joyLandscape = null;
            if (_joyPortrait != null) _joyPortrait.Dispose();
            _joyPortrait = null;
            _joystick = null;
            base.UnloadContent();
        }

        void Window_OrientationChanged(object sender, EventArgs e)
        {
            // Portrait only when strictly narrower than tall, e.g. 480x800; a square window counts
            // as landscape.
            if (Game.Window.ClientBounds.Width < Game.Window.ClientBounds.Height)
            {
                Texture = Game.Content.Load<Texture2D>("Textures/Background_Portrait2");
                _joystick = _joyPortrait;
                _sources = _portraitSources;
                _destinations = _portraitDestinations;
            }
            else
            {
                Texture = Game.Content.Load<Texture2D>("Textures/Background_Landscape2");
                _joystick = _joyLandscape;
                _sources = _landscapeSources;
                _destinations = _landscapeDestinations;
            }

            // GameServiceContainer.AddService throws if the type is already registered, so the old
            // joystick is removed first.
            Game.Services.RemoveService(typeof(Joystick));
            Game.Services.AddService(typeof(Joystick), _joystick);
        }

        public override void Update(GameTime gameTime)
        {
            _joystick.Update(gameTime);
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            var spriteBatch = Game.Services.GetService(typeof(SpriteBatch)) as SpriteBatch;
            // The ResolutionManager.Scale transform lets every rectangle here stay in fixed layout
            // coordinates while it is scaled to the real window.
            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, ResolutionManager.Scale);

            for (int i = 0; i < _sources.Length; i++)
            {
                spriteBatch.Draw(Texture, _destinations[i], _sources[i], Color.White);
            }
            // Called between Begin and End, after the background bands.
            _joystick.Draw(gameTime);

            // Pause button
            spriteBatch.DrawShadowText(_font, "||", new Vector2(10, 10), Color.White, Color.Black, 1f);

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
