/*
 * Manages a stack of GameScreens as one game component. Update reads input, then walks a copy of
 * the stack from the top down, telling each screen whether it has focus and whether it is covered.
 * Only the first screen found transitioning on or active receives input, and its gestures are
 * enabled on the touch panel. Draw walks a copy from the bottom up and skips hidden screens.
 * Screens added before the component is initialized are started when its content loads, and later
 * ones are started on add. SerializeState and DeserializeState save and rebuild the stack through
 * isolated storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace RenbeTec.GameState
{
    /// <summary>
    /// Keeps a stack of screens: updates them from the top down, gives input to the topmost active
    /// one, and draws them from the bottom up. Serializable screens are saved to GameStorage and can
    /// be put back at the next start.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        /// <summary>
        /// Name of the index file. The per-screen data files are this name followed by a number, so
        /// one wildcard in DeleteState matches them all.
        /// </summary>
        private const string StateFileName = "ScreenManager";

        private readonly List<GameScreen> _screens = new List<GameScreen>();
        /// <summary>
        /// A working copy that screens can add to or remove from during their own Update without
        /// disturbing the walk.
        /// </summary>
        private readonly List<GameScreen> _screensToUpdate = new List<GameScreen>();
        private bool _isInitialized;

        public SpriteBatch SpriteBatch { get; private set; }
        public SpriteFont Font { get; private set; }
        public SpriteFont DebugFont { get; private set; }
        public InputState InputState { get; set; } = new InputState();
        /// <summary>
        /// A 1×1 white texture that draws tint and stretch into solid rectangles.
        /// </summary>
        internal Texture2D BlankTexture { get; private set; }

        public Viewport DefaultViewport
        {
            get
            {
                PresentationParameters pp = GraphicsDevice.PresentationParameters;
                // Covers the whole back buffer, unaffected by any viewport currently set on the
                // device.
                return new Viewport(0, 0, pp.BackBufferWidth, pp.BackBufferHeight);
            }
        }

        public ScreenManager(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            // DrawableGameComponent.Initialize calls LoadContent, which starts screens added
            // earlier. The flag is set only afterwards, so AddScreen starts screens itself from
            // then on.
            base.Initialize();
            _isInitialized = true;
        }

        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            Font = Game.Content.Load<SpriteFont>("Fonts/MenuFont");
            DebugFont = Game.Content.Load<SpriteFont>("Fonts/DebugFont");
            BlankTexture = new Texture2D(GraphicsDevice, 1, 1);
            // A white pixel, so that the colour passed to Draw becomes the fill colour.
            BlankTexture.SetData(new[] { Color.White });

            // Iterates a copy so a screen that adds screens while loading does not change the list
            // being walked.
            foreach (GameScreen screen in _screens.ToArray())
            {
                Start(screen);
            }
        }

        protected override void UnloadContent()
        {
            foreach (GameScreen screen in _screens)
            {
                screen.UnloadContent();
            }
        }

        private void Start(GameScreen screen)
        {
            // LoadContent runs on every start, but Initialize only the first time, so a screen
            // with content loaded again keeps its initialized state.
            screen.LoadContent();
            if (!screen.IsInitialized)
            {
                screen.Initialize();
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Input is sampled once, before any screen is updated, so every screen this frame sees
            // the same state.
            InputState.Update();

            _screensToUpdate.Clear();
            _screensToUpdate.AddRange(_screens);

            bool otherScreenHasFocus = false;
            bool coveredByOtherScreen = false;

            while (_screensToUpdate.Count > 0)
            {
                // Takes the top screen first.
                GameScreen screen = _screensToUpdate[_screensToUpdate.Count - 1];
                _screensToUpdate.RemoveAt(_screensToUpdate.Count - 1);

                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                // Only a screen transitioning on or active takes focus or covers the screens below
                // it.
                if (screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active)
                {
                    if (!otherScreenHasFocus)
                    {
                        // Input goes to the topmost such screen only; after that
                        // otherScreenHasFocus is true for everything below.
                        TouchPanel.EnabledGestures = screen.EnabledGestures;
                        screen.HandleInput(InputState);
                        otherScreenHasFocus = true;
                    }

                    // A popup keeps focus for itself but leaves the screens under it uncovered.
                    // With [gameplay, pause popup], the gameplay screen stays Active and drawn,
                    // but it loses IsActive and so stops updating its components.
                    if (!screen.IsPopup)
                    {
                        coveredByOtherScreen = true;
                    }
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Drawn bottom to top so upper screens paint over lower ones. The copy lets a screen
            // remove itself while drawing.
            foreach (GameScreen screen in _screens.ToArray())
            {
                if (screen.ScreenState != ScreenState.Hidden)
                {
                    screen.Draw(gameTime);
                }
            }
        }

        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer = null)
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            // Cleared so a screen that exited before can be pushed again.
            screen.IsExiting = false;

            if (_isInitialized)
            {
                Start(screen);
            }

            _screens.Add(screen);
            // The newest screen's gestures apply at once, before the next Update picks the focused
            // screen again.
            TouchPanel.EnabledGestures = screen.EnabledGestures;
        }

        internal void RemoveScreen(GameScreen screen)
        {
            if (_isInitialized)
            {
                // Content is unloaded only when the manager has started screens, which matches
                // when Start runs.
                screen.UnloadContent();
            }

            _screens.Remove(screen);
            // Removing it here too keeps a screen that was just removed from being updated later
            // in the same frame.
            _screensToUpdate.Remove(screen);

            if (_screens.Count > 0)
            {
                // Gestures fall back to the new top screen; when the stack is empty they are left
                // as they were.
                TouchPanel.EnabledGestures = _screens[_screens.Count - 1].EnabledGestures;
            }
        }

        public T GetScreen<T>() where T : GameScreen
        {
            // Returns the lowest matching screen in the stack, or null when there is none.
            return _screens.OfType<T>().FirstOrDefault();
        }

        public void FadeBackBufferToBlack(float alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            SpriteBatch.Begin();
            // Drawn without the resolution scale, so it covers the viewport in real pixels. Alpha
            // 0.5 darkens the screen halfway.
            SpriteBatch.Draw(BlankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), Color.Black * alpha);
            SpriteBatch.End();
        }

        /// <summary>
        /// Writes every serializable screen that is not exiting, its type and its own data, to
        /// GameStorage.
        /// </summary>
        public void SerializeState()
        {
            using (IsolatedStorageFile storage = GameStorage.GetStore())
            {
                // Old files go first, so data files from a larger earlier stack do not remain
                // under the wildcard.
                DeleteState(storage);

                using (StreamWriter writer = new StreamWriter(storage.CreateFile(StateFileName)))
                {
                    int i = 0;
                    foreach (GameScreen screen in _screens)
                    {
                        if (!screen.IsSerializable || screen.IsExiting)
                        {
                            continue;
                        }

                        // Numbers count only the screens saved. With three screens where the
                        // middle one is not serializable, the files are ScreenManager0 and
                        // ScreenManager1.
                        string fileName = StateFileName + i++;
                        using (Stream stream = storage.CreateFile(fileName))
                        {
                            screen.Serialize(stream);
                        }
                        // One line per screen, in bottom-to-top order, as "type name|data file".
                        // DeserializeState splits on the bar.
                        writer.WriteLine(screen.GetType().AssemblyQualifiedName + "|" + fileName);
                    }
                }
            }
        }

        /// <summary>
        /// Puts back the screens that SerializeState saved, each deserialized before it loads, and
        /// deletes the saved state. Returns false when there was none.
        /// </summary>
        public bool DeserializeState()
        {
            using (IsolatedStorageFile storage = GameStorage.GetStore())
            {
                if (!storage.FileExists(StateFileName))
                {
                    return false;
                }

                try
                {
                    string[] lines;
                    using (StreamReader reader = new StreamReader(storage.OpenFile(StateFileName, FileMode.Open, FileAccess.Read)))
                    {
                        // Both CR and LF act as separators, and empty entries are dropped, so
                        // either line ending reads the same.
                        lines = reader.ReadToEnd().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                    }

                    foreach (string line in lines)
                    {
                        string[] parts = line.Split('|');
                        // The screen is built with its parameterless constructor. Passing true
                        // makes a type that cannot be found throw instead of returning null.
                        GameScreen screen = (GameScreen)Activator.CreateInstance(Type.GetType(parts[0], true));
                        using (Stream stream = storage.OpenFile(parts[1], FileMode.Open, FileAccess.Read))
                        {
                            screen.Deserialize(stream);
                        }
                        // AddScreen comes after Deserialize, so when the manager is initialized
                        // the restored data is in place before LoadContent runs. Restored screens
                        // have no controlling player.
                        AddScreen(screen, null);
                    }
                }
                finally
                {
                    // The saved state is deleted even when restoring throws, so a broken save is
                    // not read again at the next start; the exception still propagates.
                    DeleteState(storage);
                }

                return true;
            }
        }

        private static void DeleteState(IsolatedStorageFile storage)
        {
            // The wildcard matches the index file and every numbered data file.
            foreach (string fileName in storage.GetFileNames(StateFileName + "*"))
            {
                storage.DeleteFile(fileName);
            }
        }
    }
}
