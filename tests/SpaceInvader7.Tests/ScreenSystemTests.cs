/*
 * Runs the screen manager inside a real MonoGame game with scripted input and a fixed clock,
 * checking transitions, covering by popups and full screens, sticky screens, component order,
 * menus, message boxes, input queries, mouse-as-touch and saving screens to storage. The class
 * fixture builds one game for all tests, and the constructor swaps in the Script as the manager's
 * input. Each test sets Script fields, runs Frame or Click for one Update and Draw, then asserts
 * on Probe counters and logs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using RenbeTec;
using RenbeTec.GameState;
using RenbeTec.GameStateScreens;
using RenbeTec.Rendering;
using Xunit;

namespace SpaceInvader7.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel; the tile map tests share this
    /// collection and also create a game with a graphics device.
    /// </summary>
    [Collection("Graphics")]
    public class ScreenSystemTests : IClassFixture<ScreenSystemTests.TestGame>
    {
        public sealed class TestGame : Game
        {
            public readonly ScreenManager Screens;

            public TestGame()
            {
                // The device manager registers itself with the game when constructed, so it needs
                // no field.
                new GraphicsDeviceManager(this) { PreferredBackBufferWidth = 800, PreferredBackBufferHeight = 480 };
                Content.RootDirectory = "Content";
                Screens = new ScreenManager(this);
                Components.Add(Screens);
                // RunOneFrame initializes the game and its components once, so the manager is
                // ready before any test runs.
                RunOneFrame();
            }
        }

        // Scripted devices: the keyboard, one game pad and the mouse read what the test sets.
        class Script : InputState
        {
            public KeyboardState Keys;
            public PlayerIndex PadPlayer;
            public GamePadState Pad;
            public MouseState Mouse;
            protected override KeyboardState ReadKeyboard() { return Keys; }
            /// <summary>
            /// Only PadPlayer's pad reports state; every other player reads a default state with
            /// nothing pressed.
            /// </summary>
            protected override GamePadState ReadGamePad(PlayerIndex playerIndex) { return playerIndex == PadPlayer ? Pad : new GamePadState(); }
            protected override MouseState ReadMouse() { return Mouse; }
        }

        public class Probe : GameScreen
        {
            public readonly List<string> Log = new List<string>();
            /// <summary>
            /// Count how often the manager drew the screen, gave it input and updated its
            /// components.
            /// </summary>
            public int Draws, Inputs, ComponentUpdates;
            public string Data = "";

            class Counter : GameComponent
            {
                private readonly Probe _screen;
                public Counter(Probe screen) : base(null) { _screen = screen; }
                public override void Update(GameTime gameTime) { _screen.ComponentUpdates++; }
            }

            public Probe()
            {
                Components.Add(new Counter(this));
                Initialized += (s, e) => Log.Add("initialized");
                Deserializing += (s, e) => Log.Add("deserializing");
            }

            public override void LoadContent() { Log.Add("load " + Data); }
            public override void UnloadContent() { Log.Add("unload"); }
            public override void HandleInput(InputState input) { Inputs++; }
            /// <summary>
            /// base.Draw is kept so the screen's drawable components, such as Ordered, still draw.
            /// </summary>
            public override void Draw(GameTime gameTime) { Draws++; base.Draw(gameTime); }

            public override void Serialize(Stream stream)
            {
                // Data goes before the base state, the order Deserialize reads it back in;
                // swapping one side would misread the stream.
                new BinaryWriter(stream).Write(Data);
                base.Serialize(stream);
            }

            public override void Deserialize(Stream stream)
            {
                Data = new BinaryReader(stream).ReadString();
                base.Deserialize(stream);
            }
        }

        class Ordered : DrawableGameComponent
        {
            private readonly List<string> _log;
            /// <summary>
            /// Update and draw order get the same number, so one log shows both orderings.
            /// </summary>
            public Ordered(List<string> log, int order) : base(null) { _log = log; UpdateOrder = DrawOrder = order; }
            public override void Initialize() { }
            public override void Update(GameTime gameTime) { _log.Add("update " + UpdateOrder); }
            public override void Draw(GameTime gameTime) { _log.Add("draw " + DrawOrder); }
        }

        class Menu : MenuScreen
        {
            public readonly List<string> Selected = new List<string>();

            public Menu() : base("Menu")
            {
                // Taps are enabled so a mouse click, turned into a tap, can select an entry.
                EnabledGestures = GestureType.Tap;
                foreach (string text in new[] { "Zero", "One", "Two" })
                {
                    // Each foreach iteration has its own text variable, so each handler records
                    // its own label and the selecting player, as in "Two One".
                    CreateMenuEntry(text).Selected += (s, e) => Selected.Add(text + " " + e.PlayerIndex);
                }
            }
        }

        private readonly ScreenManager _manager;
        private readonly Script _input = new Script();
        /// <summary>
        /// xUnit builds a new instance per test, so this clock restarts at zero for each test.
        /// </summary>
        private TimeSpan _total;

        public ScreenSystemTests(TestGame game)
        {
            _manager = game.Screens;
            _manager.InputState = _input;
            // The window is twice the 800x480 game size, so window pixels halve into game
            // coordinates; Click and the touch asserts rely on this.
            ResolutionManager.SetResolution(1600, 960, 800, 480);
            // The shared manager may still hold screens from an earlier test.
            Clear();
        }

        void Clear()
        {
            GameScreen screen;
            while ((screen = _manager.GetScreen<GameScreen>()) != null)
            {
                // A zero off time lets ExitScreen remove the screen at once, so each pass removes
                // one and the loop ends when none is left.
                screen.TransitionOffTime = TimeSpan.Zero;
                screen.ExitScreen();
            }
        }

        void Frame(double seconds = 0.1, params Keys[] keys)
        {
            // Only the listed keys are down; a key listed in consecutive frames counts as a new
            // press only in the first.
            _input.Keys = new KeyboardState(keys);
            // Total time advances and elapsed time equals seconds, so transitions move by exactly
            // that amount.
            var time = new GameTime(_total += TimeSpan.FromSeconds(seconds), TimeSpan.FromSeconds(seconds));
            _manager.Update(time);
            _manager.Draw(time);
        }

        // A click in the game's space: the mouse is in window pixels, twice the game's size here.
        void Click(Point at)
        {
            _input.Mouse = new MouseState(at.X * 2, at.Y * 2, 0, ButtonState.Pressed, 0, 0, 0, 0);
            Frame();
            _input.Mouse = new MouseState(at.X * 2, at.Y * 2, 0, 0, 0, 0, 0, 0);
            Frame();
        }

        [Fact]
        public void ScreenTransitionsOnIsCoveredByPopupAndExits()
        {
            var screen = new Probe { TransitionOnTime = TimeSpan.FromSeconds(0.4), TransitionOffTime = TimeSpan.FromSeconds(0.2) };
            _manager.AddScreen(screen, PlayerIndex.Two);
            Assert.Same(screen, _manager.GetScreen<Probe>());
            // AddScreen loads content and raises Initialized at once, before any frame; Data is
            // still empty, hence "load ".
            Assert.Equal(new[] { "load ", "initialized" }, screen.Log);
            Assert.Equal(PlayerIndex.Two, screen.ControllingPlayer);

            Frame(0.2);
            Assert.Equal(ScreenState.TransitionOn, screen.ScreenState);
            // Halfway through the 0.4 s transition on, alpha is 0.5.
            Assert.Equal(0.5f, screen.TransitionAlpha, 3);
            Frame(0.2);
            Assert.Equal(ScreenState.Active, screen.ScreenState);
            // Input was handled in both transition frames, not only once Active.
            Assert.Equal((1f, 2, 2, 2), (screen.TransitionAlpha, screen.Inputs, screen.Draws, screen.ComponentUpdates));

            var popup = new Probe { IsPopup = true };
            _manager.AddScreen(popup);
            Frame();
            // Under a popup the state stays Active but IsActive is false: the screen is drawn but
            // gets no input and its components stop updating.
            Assert.Equal(ScreenState.Active, screen.ScreenState);
            Assert.False(screen.IsActive);
            Assert.Equal((2, 3, 2), (screen.Inputs, screen.Draws, screen.ComponentUpdates));
            Assert.Equal((1, 1), (popup.Inputs, popup.Draws));

            popup.ExitScreen();
            // With the default off time the popup unloads during ExitScreen itself.
            Assert.Equal("unload", popup.Log[^1]);
            Frame();
            Assert.Equal((true, 3, 1), (screen.IsActive, screen.Inputs, popup.Draws));

            screen.ExitScreen();
            Assert.True(screen.IsExiting);
            Frame(0.1);
            Assert.Equal(ScreenState.TransitionOff, screen.ScreenState);
            Assert.Equal(0.5f, screen.TransitionAlpha, 3);
            // An exiting screen gets no more input.
            Assert.Equal(3, screen.Inputs);
            Frame(0.1);
            Assert.Null(_manager.GetScreen<Probe>());
            Assert.Equal("unload", screen.Log[^1]);
        }

        [Fact]
        public void ScreenComponentsUpdateAndDrawLowestOrderFirst()
        {
            var log = new List<string>();
            var screen = new Probe();
            screen.Components.Add(new Ordered(log, 2));
            screen.Components.Add(new Ordered(log, 1));
            _manager.AddScreen(screen);
            Frame();
            // Order 2 was added first, yet both loops run order 1 before 2.
            Assert.Equal(new[] { "update 1", "update 2", "draw 1", "draw 2" }, log);
        }

        [Fact]
        public void NonPopupHidesTheScreensUnderItButStickyOnesStayDrawn()
        {
            var sticky = new Probe { IsSticky = true };
            var plain = new Probe { TransitionOffTime = TimeSpan.FromSeconds(0.2) };
            var cover = new Probe();
            _manager.AddScreen(sticky);
            _manager.AddScreen(plain);
            Frame();
            Assert.Equal(ScreenState.Sticky, sticky.ScreenState);
            _manager.AddScreen(cover);
            Frame(0.1);
            Assert.Equal(ScreenState.TransitionOff, plain.ScreenState);
            Frame(0.1);
            Assert.Equal(ScreenState.Hidden, plain.ScreenState);
            Frame();
            // Drawn in the first frame and while transitioning off, not once hidden.
            Assert.Equal(2, plain.Draws);
            // The sticky screen is drawn in all four frames under the cover but never gets input
            // or component updates.
            Assert.Equal((ScreenState.Sticky, false, 4, 0, 0), (sticky.ScreenState, sticky.IsActive, sticky.Draws, sticky.Inputs, sticky.ComponentUpdates));

            cover.ExitScreen();
            // A zero off time removes plain at once, so the next frame finds sticky on top.
            plain.TransitionOffTime = TimeSpan.Zero;
            plain.ExitScreen();
            Frame();
            Assert.Equal((ScreenState.Active, true, 1, 1), (sticky.ScreenState, sticky.IsActive, sticky.Inputs, sticky.ComponentUpdates));
        }

        [Fact]
        public void MenuMovesSelectsByKeysPadAndClickAndCancels()
        {
            var menu = new Menu();
            _manager.AddScreen(menu);
            Frame(0.5);
            // Trace: starting on "Zero", Down moves to "One", the held Down does nothing, after a
            // release Down moves to "Two", Enter with Down still held selects "Two" for player
            // One, Up moves to "One" and Space selects it.
            Frame(0.1, Keys.Down);
            Frame(0.1, Keys.Down);
            Frame(0.1);
            Frame(0.1, Keys.Down);
            Frame(0.1, Keys.Down, Keys.Enter);
            Frame(0.1, Keys.Up);
            Frame(0.1, Keys.Space);
            // Player three: the D-pad goes up to "Zero", the stick wraps up to "Two" and A selects it.
            _input.PadPlayer = PlayerIndex.Three;
            _input.Pad = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.DPadUp);
            Frame();
            _input.Pad = new GamePadState(new Vector2(0, 1), Vector2.Zero, 0, 0, Buttons.A);
            Frame();
            _input.Pad = new GamePadState();
            Assert.Equal(new[] { "Two One", "One One", "Two Three" }, menu.Selected);

            int line = _manager.Font.LineSpacing;
            // One line spacing plus 10 below 150 and half a line further lands inside the second
            // entry; the mouse selects as player One.
            Click(new Point(400, 150 + line + 10 + line / 2));
            Assert.Equal("One One", menu.Selected[^1]);

            Frame(0.1, Keys.Escape);
            Assert.True(menu.IsExiting);
            Frame(0.5);
            Assert.Null(_manager.GetScreen<Menu>());
        }

        // Draws the manager into a target and returns the box around its dark green buttons.
        Rectangle GreenButtons()
        {
            GraphicsDevice device = _manager.GraphicsDevice;
            using var target = new RenderTarget2D(device, 800, 480);
            // At 1:1 the target's pixels are game coordinates; the 2x mapping is restored right
            // after.
            ResolutionManager.SetResolution(800, 480, 800, 480);
            device.SetRenderTarget(target);
            Frame();
            device.SetRenderTarget(null);
            ResolutionManager.SetResolution(1600, 960, 800, 480);
            var pixels = new Color[800 * 480];
            target.GetData(pixels);
            // An inverted box lets the first green pixel set every edge; with no green pixel the
            // result has negative size.
            int left = 800, top = 480, right = 0, bottom = 0;
            for (int i = 0; i < pixels.Length; i++)
            {
                if (pixels[i] != Color.DarkGreen) continue;
                // Pixels are row-major: i % 800 is x and i / 800 is y.
                left = Math.Min(left, i % 800); right = Math.Max(right, i % 800);
                top = Math.Min(top, i / 800); bottom = Math.Max(bottom, i / 800);
            }
            return new Rectangle(left, top, right - left, bottom - top);
        }

        string Answer(MessageBoxButton buttons, Action act)
        {
            var box = new MessageBoxScreen("Title", "Message", buttons);
            string answer = "";
            // Both handlers append, so a single entry also shows that only one event fired.
            box.Accepted += (s, e) => answer += "accepted " + e.PlayerIndex;
            box.Cancelled += (s, e) => answer += "cancelled " + e.PlayerIndex;
            _manager.AddScreen(box);
            // The first 0.2 s lets the box finish appearing before act; the second lets it leave,
            // as the assert below requires.
            Frame(0.2);
            act();
            Frame(0.2);
            Assert.Null(_manager.GetScreen<MessageBoxScreen>());
            return answer;
        }

        [Fact]
        public void MessageBoxAnswersKeysAndButtonClicks()
        {
            var both = MessageBoxButton.Accept | MessageBoxButton.Reject;
            Assert.Equal("accepted One", Answer(both, () => Frame(0.1, Keys.Enter)));
            Assert.Equal("cancelled One", Answer(both, () => Frame(0.1, Keys.Escape)));
            // Clicks go 2 pixels inside the green area's left and right edges: the left button
            // accepts, the right one cancels.
            Assert.Equal("accepted One", Answer(both, () => { Rectangle r = GreenButtons(); Click(new Point(r.Left + 2, r.Center.Y)); }));
            Assert.Equal("cancelled One", Answer(both, () => { Rectangle r = GreenButtons(); Click(new Point(r.Right - 2, r.Center.Y)); }));
            // With only a Reject button, Enter, Escape and a click on it all cancel.
            Assert.Equal("cancelled One", Answer(MessageBoxButton.Reject, () => Frame(0.1, Keys.Enter)));
            Assert.Equal("cancelled One", Answer(MessageBoxButton.Reject, () => Frame(0.1, Keys.Escape)));
            Assert.Equal("cancelled One", Answer(MessageBoxButton.Reject, () => Click(GreenButtons().Center)));
        }

        [Fact]
        public void InputQueriesReportThePlayerAndTheMouseActsAsFinger()
        {
            PlayerIndex player;
            Frame(0.1, Keys.Escape);
            // A key press with no player given reports player One; with a player given, that
            // player is reported.
            Assert.True(_manager.InputState.IsNewKeyPress(Keys.Escape, null, out player) && player == PlayerIndex.One);
            Assert.True(_manager.InputState.IsMenuCancel(PlayerIndex.Two, out player) && player == PlayerIndex.Two);
            Assert.True(_manager.InputState.IsPauseGame(null));
            Frame(0.1, Keys.Escape);
            // Escape held a second frame is no longer a new press.
            Assert.False(_manager.InputState.IsMenuCancel(null, out player));

            _input.PadPlayer = PlayerIndex.Four;
            // The stick at -1 on Y reads as menu down, and Back as cancel and pause, all for
            // player Four.
            _input.Pad = new GamePadState(new Vector2(0, -1), Vector2.Zero, 0, 0, Buttons.Back);
            Frame();
            Assert.True(_manager.InputState.IsMenuCancel(null, out player) && player == PlayerIndex.Four);
            Assert.False(_manager.InputState.IsMenuCancel(PlayerIndex.One, out player));
            Assert.True(_manager.InputState.IsPauseGame(PlayerIndex.Four));
            Assert.True(_manager.InputState.IsMenuDown(null));
            Assert.False(_manager.InputState.IsMenuUp(null));
            _input.Pad = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Start);
            Frame();
            Assert.True(_manager.InputState.IsMenuSelect(null, out player) && player == PlayerIndex.Four);
            _input.Pad = new GamePadState();

            // EnabledGestures is a static setting, so it is set explicitly here and back to None
            // at the end.
            TouchPanel.EnabledGestures = GestureType.None;
            _input.Mouse = new MouseState(200, 100, 0, ButtonState.Pressed, 0, 0, 0, 0);
            Frame();
            TouchLocation touch = Assert.Single(_manager.InputState.TouchState);
            // Window pixel (200, 100) becomes game position (100, 50).
            Assert.Equal((TouchLocationState.Pressed, new Vector2(100, 50)), (touch.State, touch.Position));
            _input.Mouse = new MouseState(220, 100, 0, ButtonState.Pressed, 0, 0, 0, 0);
            Frame();
            Assert.Equal(TouchLocationState.Moved, _manager.InputState.TouchState[0].State);
            TouchPanel.EnabledGestures = GestureType.Tap;
            _input.Mouse = new MouseState(220, 100, 0, 0, 0, 0, 0, 0);
            Frame();
            Assert.Equal(TouchLocationState.Released, _manager.InputState.TouchState[0].State);
            GestureSample tap = Assert.Single(_manager.InputState.Gestures);
            // The tap is at the release position, (220, 100) halved.
            Assert.Equal((GestureType.Tap, new Vector2(110, 50)), (tap.GestureType, tap.Position));
            Frame();
            // Touches and gestures last only the frame of the release.
            Assert.Empty(_manager.InputState.TouchState);
            Assert.Empty(_manager.InputState.Gestures);
            TouchPanel.EnabledGestures = GestureType.None;
            Click(new Point(10, 10));
            Assert.Empty(_manager.InputState.Gestures);
        }

        [Fact]
        public void ScreensAreSavedToStorageAndRestored()
        {
            try
            {
                var saved = new Probe { Data = "level 3" };
                int serializing = 0;
                saved.Serializing += (s, e) => serializing++;
                // A one-second off time keeps this screen exiting while the state is saved.
                var exiting = new Probe { TransitionOffTime = TimeSpan.FromSeconds(1) };
                _manager.AddScreen(saved);
                _manager.AddScreen(new MessageBoxScreen("Title", "Message", MessageBoxButton.Accept));
                _manager.AddScreen(exiting);
                exiting.ExitScreen();
                _manager.SerializeState();
                // Serializing fires once, for the saved probe.
                Assert.Equal(1, serializing);
                Clear();

                Assert.True(_manager.DeserializeState());
                Probe restored = _manager.GetScreen<Probe>();
                Assert.NotSame(saved, restored);
                // The restored probe is a new instance whose Data is read before LoadContent, then
                // Initialized fires.
                Assert.Equal(new[] { "deserializing", "load level 3", "initialized" }, restored.Log);
                restored.ExitScreen();
                // Once the probe exits no screen is left, so neither the message box nor the
                // exiting probe was restored.
                Assert.Null(_manager.GetScreen<GameScreen>());
                // A saved state restores only once.
                Assert.False(_manager.DeserializeState());
            }
            finally
            {
                // Runs even when an assert fails, so later runs find no saved screens.
                using var storage = GameStorage.GetStore();
                foreach (string file in storage.GetFileNames("ScreenManager*")) storage.DeleteFile(file);
            }
        }
    }
}
