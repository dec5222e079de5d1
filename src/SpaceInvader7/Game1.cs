/*
 * Sets up the game window, registers shared services and components, and builds the starting
 * screens, either restored from saved state or newly created. Initialize registers the services
 * and components before base.Initialize, which initializes the added components. Screens are added
 * only after that call. Every client-size change and every full-screen toggle recomputes the
 * resolution from portrait or landscape bounds. OnExiting saves the screen stack and the options,
 * so the next start can resume from them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec;
using RenbeTec.GameState;
using RenbeTec.GameStateScreens;
using RenbeTec.Rendering;
using RenbeTec.Text;
using SpaceInvader7.Components;
using SpaceInvader7.Screens;

namespace SpaceInvader7
{
    public class Game1 : StateManagementGame
    {
        private readonly GraphicsDeviceManager _graphics;
        private ScreenManager _screenManager;

        public Game1()
        {
            // The back buffer starts at the landscape bounds, and both landscape-left and portrait
            // orientations are allowed.
            _graphics = new GraphicsDeviceManager(this)
            {
                PreferredBackBufferWidth = GameRegions.WindowBoundsLandscape.Width,
                PreferredBackBufferHeight = GameRegions.WindowBoundsLandscape.Height,
                SupportedOrientations = DisplayOrientation.LandscapeLeft | DisplayOrientation.Portrait
            };
            Content.RootDirectory = "Content";
            Window.AllowUserResizing = true;
            IsMouseVisible = true;
        }

        protected override void Initialize()
        {
            GameRegions.Initialize(this);
            // Each later resize rescales the picture, and the direct call covers the window's
            // current size.
            Window.ClientSizeChanged += (s, e) => SetResolution();
            SetResolution();

            Services.AddService(typeof(ContentManager), Content);
            Services.AddService(typeof(SpriteBatch), new SpriteBatch(GraphicsDevice));

            var font = new BitmapFontComponent(this, "Textures/ArcadeFont", 8);
            Components.Add(font);
            Services.AddService(typeof(BitmapFontComponent), font);

            _screenManager = new ScreenManager(this);
            Components.Add(_screenManager);
            Services.AddService(typeof(ScreenManager), _screenManager);

            // With DrawOrder 1 the cabinet draws after components left at the default draw order
            // of 0.
            var cabinet = new ArcadeCabinetComponent(this) { DrawOrder = 1 };
            Components.Add(cabinet);
            Services.AddService(typeof(ArcadeCabinetComponent), cabinet);

            Purchasing.Initialize(_screenManager);
            Purchasing.CheckTrialMode();
            GameOptions.Instance.SetOneTimeTargetRefreshRate(WindowsInterop.GetScreenFps(60));
            SetRefreshRateToTarget(this, GameOptions.Instance.TargetRefreshRate);
            // The saved volume applies to every sound effect from the start.
            SoundEffect.MasterVolume = GameOptions.Instance.MasterVolume;

            base.Initialize();

            // Screens added later sit on top, so the splash covers the gameplay screen behind it.
            if (!_screenManager.DeserializeState())
            {
                _screenManager.AddScreen(new GameplayScreen());
                _screenManager.AddScreen(new SplashScreen());
            }

            GameOptions options = GameOptions.Instance;
            // The dialog shows only after an update, never on a first install, and once per
            // version, because the flag is cleared and saved straight away.
            if (options.IsAppUpdated && !options.IsAppFirstLoad && options.GetShowChangesDialogForCurrentVersion())
            {
                _screenManager.AddScreen(new PhoneMessageBox("What's new", options.ShowChangesText, MessageBoxButton.Accept));
                options.SetShowChangesDialogForCurrentVersion(false);
                GameOptions.Save();
            }
        }

        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            _screenManager.SerializeState();
            GameOptions.Save();
            base.OnExiting(sender, args);
        }

        /// <summary>
        /// Toggling full screen changes the client size, so the scale is recomputed.
        /// </summary>
        public void ToggleFullScreen()
        {
            _graphics.ToggleFullScreen();
            SetResolution();
        }

        public void SetResolution()
        {
            Rectangle window = Window.ClientBounds;
            // A 480x800 window is taller than it is wide, so it takes the portrait bounds; a
            // square window takes the landscape bounds.
            Rectangle bounds = window.Width < window.Height ? GameRegions.WindowBoundsPortrait : GameRegions.WindowBoundsLandscape;
            ResolutionManager.SetResolution(window.Width, window.Height, bounds.Width, bounds.Height);
        }
    }
}
