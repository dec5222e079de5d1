using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RenbeTec;
using RenbeTec.GameState;
using RenbeTec.GameStateScreens;
using RenbeTec.Sprites;
using SpaceInvader7;
using SpaceInvader7.Components;
using SpaceInvader7.Screens;
using Xunit;
using Joystick = SpaceInvader7.Components.Joystick;

namespace SpaceInvader7.Tests
{
    /// <summary>
    /// The game's jobs, driven through Game1 as it joins its parts: input is fed through the screen
    /// system and time advances in fixed steps.
    /// </summary>
    [Collection("Graphics")]
    public class GameJobTests : IDisposable
    {
        /// <summary>
        /// Each read returns whatever the test last stored, so every frame sees the scripted keys,
        /// pad and mouse; only player one's pad is scripted.
        /// </summary>
        private class GameInput : InputState
        {
            public KeyboardState Keyboard;
            public GamePadState GamePad = GamePadState.Default;
            public MouseState Mouse;
            protected override KeyboardState ReadKeyboard() => Keyboard;
            protected override GamePadState ReadGamePad(PlayerIndex playerIndex) => playerIndex == PlayerIndex.One ? GamePad : GamePadState.Default;
            protected override MouseState ReadMouse() => Mouse;
        }

        /// <summary>
        /// Reaches the inherited Load, reading the options back from storage, so tests check what
        /// was saved rather than the in-memory instance.
        /// </summary>
        private class StoredOptions : GameOptions
        {
            public static GameOptions Read() => Load();
        }

        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly GameInput _input = new GameInput();
        private readonly StringWriter _console = new StringWriter();
        /// <summary>
        /// The real console is kept so Dispose can restore it after capture.
        /// </summary>
        private readonly TextWriter _stdout = Console.Out;
        private Game1 _game;
        /// <summary>
        /// Fake total game time that keeps growing across Steps, even over a restart within one
        /// test.
        /// </summary>
        private TimeSpan _total;

        private ScreenManager Manager => _game.Services.GetService<ScreenManager>();
        private GameplayScreen Gameplay => Manager.GetScreen<GameplayScreen>();
        private GameState State => (GameState)typeof(GameplayScreen).GetField("_gameState", Private).GetValue(Gameplay);
        /// <summary>
        /// Reaches EnemyManager's private _shotDelay through GameplayScreen's private Enemy field.
        /// </summary>
        private float ShotDelay => (float)typeof(EnemyManager).GetField("_shotDelay", Private).GetValue(typeof(GameplayScreen).GetField("Enemy", Private).GetValue(Gameplay));
        /// <summary>
        /// The last screen in the manager's list, the one added most recently and shown on top.
        /// </summary>
        private GameScreen Top => ((List<GameScreen>)typeof(ScreenManager).GetField("_screens", Private).GetValue(Manager)).Last();

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test.
        /// </summary>
        public GameJobTests()
        {
            ClearStorage();
            Purchasing.NumTrials = 0;
            Purchasing.TrialTime = 0;
            typeof(Purchasing).GetField("_isTrialMode", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            GameOptions.Instance.EffectSettings = new EffectSettings();
            GameOptions.Instance.SetShowChangesDialogForCurrentVersion(false);
            Console.SetOut(_console);
        }

        public void Dispose()
        {
            Console.SetOut(_stdout);
            StopGame();
            ClearStorage();
        }

        // The game keeps some state in statics; a second game in the same process starts without it.
        private void StopGame()
        {
            _game?.Dispose();
            typeof(Joystick).GetField("AutoPlayComplete", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ((List<SoundEffectInstance>)typeof(SoundManager).GetField("_dumDums", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }

        /// <summary>
        /// Removes the store files whose names start with "ScreenManager", so DeserializeState
        /// finds no screens left by an earlier run.
        /// </summary>
        private static void ClearStorage()
        {
            using (IsolatedStorageFile storage = GameStorage.GetStore())
            {
                foreach (string file in storage.GetFileNames("ScreenManager*"))
                {
                    storage.DeleteFile(file);
                }
            }
        }

        /// <summary>
        /// RunOneFrame runs Initialize, which adds the first screens; scripted input then takes
        /// over from the next Step.
        /// </summary>
        private void Start()
        {
            _game = new Game1();
            _game.RunOneFrame();
            Manager.InputState = _input;
        }

        /// <summary>
        /// Runs the game loop without timing, using only the components and not Game.Update. Each
        /// frame adds 1/30 s, updates the enabled components by UpdateOrder, then draws the visible
        /// ones by DrawOrder; 30 steps make one second. ToList snapshots each list, so a component
        /// added or removed mid-frame does not break the loop.
        /// </summary>
        private void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                TimeSpan dt = TimeSpan.FromSeconds(1 / 30.0);
                _total += dt;
                GameTime gameTime = new GameTime(_total, dt);
                foreach (IUpdateable component in _game.Components.OfType<IUpdateable>().Where(c => c.Enabled).OrderBy(c => c.UpdateOrder).ToList())
                {
                    component.Update(gameTime);
                }
                foreach (IDrawable component in _game.Components.OfType<IDrawable>().Where(c => c.Visible).OrderBy(c => c.DrawOrder).ToList())
                {
                    component.Draw(gameTime);
                }
            }
        }

        /// <summary>
        /// Steps until the condition holds or maxFrames have run, then returns the condition's
        /// final value; a condition already true takes no step.
        /// </summary>
        private bool StepUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                Step();
            }
            return condition();
        }

        /// <summary>
        /// The key is down for one frame and up for the next, so the input state sees one press and
        /// one release.
        /// </summary>
        private void Press(Keys key)
        {
            _input.Keyboard = new KeyboardState(key);
            Step();
            _input.Keyboard = new KeyboardState();
            Step();
        }

        /// <summary>
        /// The key is released without another step, so the release is seen on the caller's next
        /// Step.
        /// </summary>
        private void Hold(Keys key, int frames)
        {
            _input.Keyboard = new KeyboardState(key);
            Step(frames);
            _input.Keyboard = new KeyboardState();
        }

        /// <summary>
        /// The left button is down for one frame at (x, y), then up for two frames at the same
        /// spot.
        /// </summary>
        private void Click(int x, int y)
        {
            _input.Mouse = new MouseState(x, y, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            Step();
            _input.Mouse = new MouseState(x, y, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            Step(2);
        }

        // Moves the top menu's selection to the entry whose text starts with the prefix and selects it.
        private void Choose(string prefix)
        {
            MenuScreen menu = (MenuScreen)Top;
            var entries = (List<MenuEntry>)typeof(MenuScreen).GetField("_menuEntries", Private).GetValue(menu);
            FieldInfo selected = typeof(MenuScreen).GetField("_selectedEntry", Private);
            // Checked first because, with no matching entry, the Down loop below would never end.
            Assert.Contains(entries, e => e.Text.StartsWith(prefix));
            while (!entries[(int)selected.GetValue(menu)].Text.StartsWith(prefix))
            {
                Press(Keys.Down);
            }
            Press(Keys.Enter);
            // The chosen screen gets 20 frames to come in before the next check.
            Step(20);
        }

        /// <summary>
        /// From the splash: Enter opens the menu, 1 asks for a one-player game, and Enter accepts
        /// the message box. The test then waits up to 400 frames for play; this counts one trial.
        /// </summary>
        private void StartOnePlayerGame()
        {
            Start();
            Press(Keys.Enter);
            Step(20);
            Press(Keys.D1);
            Assert.IsType<PhoneMessageBox>(Top);
            Press(Keys.Enter);
            Assert.True(StepUntil(() => State == GameState.Playing, 400));
        }

        [Fact]
        public void G1_StartUpShowsTheSplashThenLeadsToTheAttractMode()
        {
            // An updated install that is not a first load, with the flag set, makes Game1 show the
            // what's-new dialog, which clears the flag.
            GameOptions.Instance.IsAppFirstLoad = false;
            GameOptions.Instance.IsAppUpdated = true;
            GameOptions.Instance.SetShowChangesDialogForCurrentVersion(true);
            Start();

            Assert.Equal(new Point(800, 480), new Point(_game.GraphicsDevice.PresentationParameters.BackBufferWidth, _game.GraphicsDevice.PresentationParameters.BackBufferHeight));
            Assert.IsType<PhoneMessageBox>(Top);
            Assert.False(GameOptions.Instance.GetShowChangesDialogForCurrentVersion());
            Press(Keys.Enter);
            Step(10);
            Assert.IsType<SplashScreen>(Top);
            Assert.True(Purchasing.IsTrialMode);

            // The second Enter leaves the splash, which must be gone within 30 frames, with
            // attract page 1 running.
            Press(Keys.Enter);
            Assert.True(StepUntil(() => Manager.GetScreen<SplashScreen>() == null, 30));
            Assert.Equal(GameState.AttractMode, State);
            Assert.True(Gameplay.Components.OfType<AttractPage1>().Single().Enabled);
        }

        [Fact]
        public void G2_AttractModeRunsBothPagesAndTheDemoThenTheSplash()
        {
            Start();
            Press(Keys.Enter);
            AttractPage2 page2 = Gameplay.Components.OfType<AttractPage2>().Single();
            // 3000 frames are 100 s at 1/30 s per frame; the demo afterwards is played by a robot
            // player, and the splash returns within 20000 frames.
            Assert.True(StepUntil(() => page2.Enabled, 3000));
            Assert.True(StepUntil(() => State != GameState.AttractMode, 3000));
            Assert.True(Gameplay.CurrentPlayer.IsRobot);
            Assert.True(StepUntil(() => Manager.GetScreen<SplashScreen>() != null, 20000));
        }

        [Fact]
        public void G3_OnePlayerGameMovesFiresScoresAndEndsWithTheChallenge()
        {
            StartOnePlayerGame();
            Assert.Equal(1, Purchasing.NumTrials);
            PlayerManager player = Gameplay.CurrentPlayer;
            float x = player.Sprite.Position.X;
            // 25 frames holding X must move the ship right, and M fires a shot.
            Hold(Keys.X, 25);
            Assert.True(player.Sprite.Position.X > x);
            Press(Keys.M);
            Assert.True(player.ShotInPlay);
            _input.Keyboard = new KeyboardState(Keys.M);
            Assert.True(StepUntil(() => player.Score > 0, 300));
            _input.Keyboard = new KeyboardState();

            // With one life left, the direct bullet hit ends the game: PlayerDead, then the
            // challenge screen within 1000 frames, with attract mode behind it.
            player.LivesRemaining = 1;
            Sprite bullet = new Sprite { SpriteType = (int)SpriteType.BulletStraight, Alive = true };
            Gameplay.SpriteCollision(player.Sprite, bullet);
            Assert.Equal(GameState.PlayerDead, State);
            Assert.True(StepUntil(() => Top is ChallengeScreen, 1000));
            Assert.Equal(GameState.AttractMode, State);
        }

        [Fact]
        public void G4_TwoPlayerGameSwapsPlayersAndKeepsEachField()
        {
            Start();
            Press(Keys.Enter);
            Step(20);
            // 2 then Enter starts a two-player game without the one-player message box.
            Press(Keys.D2);
            Press(Keys.Enter);
            Assert.True(StepUntil(() => State == GameState.Playing, 400));
            Gameplay.CurrentPlayer.BumpScore(70);
            // Player 1 takes 70 points and is hit, so player 2 takes over at a score of 0.
            Gameplay.SpriteCollision(Gameplay.CurrentPlayer.Sprite, new Sprite { SpriteType = (int)SpriteType.BulletCross, Alive = true });

            Assert.True(StepUntil(() => State == GameState.PlayerSwapping, 200));
            Assert.Equal(0, Gameplay.CurrentPlayer.Score);
            Assert.True(StepUntil(() => State == GameState.Playing, 400));
            // The invaders fire their fastest at player 2's 3000 points, and slow down again for player 1
            Gameplay.CurrentPlayer.BumpScore(3000);
            Assert.True(StepUntil(() => ShotDelay == 0.028f, 40));
            Gameplay.SpriteCollision(Gameplay.CurrentPlayer.Sprite, new Sprite { SpriteType = (int)SpriteType.BulletCross, Alive = true });
            Assert.True(StepUntil(() => State == GameState.PlayerSwapping, 200));
            // Player 1 comes back with the 70 points and 2 lives left after one loss, and the shot
            // delay returns to 0.08.
            Assert.Equal(70, Gameplay.CurrentPlayer.Score);
            Assert.Equal(2, Gameplay.CurrentPlayer.LivesRemaining);
            Assert.True(StepUntil(() => State == GameState.Playing, 400));
            Assert.Equal(0.08f, ShotDelay);
        }

        [Fact]
        public void G5_PauseMenuQuitsTheGameAfterConfirmation()
        {
            StartOnePlayerGame();
            // Escape opens the pause menu while the game state stays Playing.
            Press(Keys.Escape);
            Assert.IsType<PauseMenuScreen>(Top);
            Assert.Equal(GameState.Playing, State);
            Step(20);
            Choose("Quit game");
            Assert.IsType<PhoneMessageBox>(Top);
            // Enter confirms the quit; 30 frames later the splash is on top, the pause menu is
            // gone and no game is in progress.
            Press(Keys.Enter);
            Step(30);
            Assert.IsType<SplashScreen>(Top);
            Assert.Null(Manager.GetScreen<PauseMenuScreen>());
            Assert.False(Gameplay.GameInProgress);
        }

        [Fact]
        public void G6_SaveAndQuitPutsTheGameBackAtTheNextStart()
        {
            StartOnePlayerGame();
            Gameplay.CurrentPlayer.BumpScore(120);
            Press(Keys.Escape);
            Step(20);
            Choose("Save and Quit App");
            Press(Keys.Escape);
            Step(10);
            Press(Keys.Enter);
            // OnExiting is protected, so it is invoked by reflection to save the screens and the
            // options as a real exit would.
            typeof(Game1).GetMethod("OnExiting", Private).Invoke(_game, new object[] { _game, new ExitingEventArgs() });
            StopGame();

            // The restarted game restores the pause menu on top with no splash, and the score of
            // 120 is kept.
            Start();
            Assert.IsType<PauseMenuScreen>(Top);
            Assert.Null(Manager.GetScreen<SplashScreen>());
            Assert.Equal(120, Gameplay.CurrentPlayer.Score);
            Step(20);
            Choose("Return to game");
            Assert.True(Gameplay.IsActive);
            Assert.True(Gameplay.GameInProgress);
        }
    

        /// <summary>
        /// Escape opens the pause menu, and each entry is then chosen in turn, walking down nested
        /// menus.
        /// </summary>
        private void OpenFromPause(params string[] entries)
        {
            Press(Keys.Escape);
            Step(20);
            foreach (string entry in entries)
            {
                Choose(entry);
            }
        }

        private Effect ScanlineEffect => (Effect)typeof(GameplayScreen).GetField("_scanlineEffect", Private).GetValue(Gameplay);

        [Fact]
        public void G7_GraphicOptionsAreSavedAndAppliedAtOnce()
        {
            // Both options start on, so the first choice of each turns it off.
            GameOptions.Instance.HasColor = GameOptions.Instance.ShowCabinet = true;
            Start();
            OpenFromPause("GAME OPTIONS", "Graphic Options");
            Choose("Color");
            Assert.False(GameOptions.Instance.HasColor);
            // Turning colour off makes the sprite sheet use NoColor, and hiding the cabinet is
            // both applied and saved.
            Assert.Equal(SpriteSheet.NoColor, SpriteSheet.ColorMain);
            Choose("Show Cabinet");
            Assert.False(_game.Services.GetService<ArcadeCabinetComponent>().Visible);
            Assert.False(StoredOptions.Read().ShowCabinet);
            Choose("Color");
            Choose("Show Cabinet");
            // Turning both back on restores the colour sheet's main colour.
            Assert.Equal(SpriteSheet.ColorSheet.ColorMain, SpriteSheet.ColorMain);
        }

        [Fact]
        public void G8_EffectOptionsChooseTheScanlineTechniqueAndReset()
        {
            Start();
            // The constructor's fresh EffectSettings leave the scanlines off.
            Assert.Equal("NoScanlines", ScanlineEffect.CurrentTechnique.Name);
            OpenFromPause("GAME OPTIONS", "Graphic Options", "Effects");
            // Turning effects on gives DotMatrix; Type then moves to LinesHoriz, which is saved
            // and applied at once.
            Choose("Effects");
            Assert.Equal("DotMatrix", ScanlineEffect.CurrentTechnique.Name);
            Choose("Type");
            Assert.Equal(EffectType.LinesHoriz, StoredOptions.Read().EffectSettings.EffectType);
            Assert.Equal("LinesHoriz", ScanlineEffect.CurrentTechnique.Name);
            // Reset asks for confirmation; Enter accepts it, which turns effects off again.
            Choose("Reset");
            Press(Keys.Enter);
            Step(10);
            Assert.False(GameOptions.Instance.EffectSettings.IsEffectsEnabled);
            Assert.Equal("NoScanlines", ScanlineEffect.CurrentTechnique.Name);
        }

        [Fact]
        public void G9_ScreenOptionsChangeRefreshRateCalibrationAndAspect()
        {
            GameOptions.Instance.TargetRefreshRate = 60;
            GameOptions.Instance.TVMode = TVMode.Full;
            GameOptions.Instance.AspectRatio = RenbeTec.Rendering.AspectRatio.Fit;
            Start();
            int height = GameRegions.ScreenBounds.Height;
            // INC raises 60 to 61, and the frame time becomes 1/61 s at once.
            OpenFromPause("GAME OPTIONS", "Graphic Options", "Screen", "Refresh Rate", "INC");
            Assert.Equal(61, GameOptions.Instance.TargetRefreshRate);
            Assert.Equal(TimeSpan.FromSeconds(1.0 / 61), _game.TargetElapsedTime);
            // A confirmed Reset puts the target refresh rate back to its default.
            Choose("Reset");
            Press(Keys.Enter);
            Step(10);
            Assert.Equal(GameOptions.Instance.TargetRefreshRateDefault, GameOptions.Instance.TargetRefreshRate);
            Press(Keys.Escape);
            Step(20);
            Choose("TV Calibration");
            // Starting from Full, Mode2 shrinks the screen height by 60 px; Full then restores it.
            Choose("Mode2");
            Assert.Equal(height - 60, GameRegions.ScreenBounds.Height);
            Choose("Full");
            Press(Keys.Escape);
            Step(20);
            // Choosing Aspect Ratio once moves Fit to Stretch, and the change is saved.
            Choose("Aspect Ratio");
            Assert.Equal(RenbeTec.Rendering.AspectRatio.Stretch, StoredOptions.Read().AspectRatio);
        }

        [Fact]
        public void G10_JoystickOptionsSwitchArcadeAndAnalog()
        {
            GameOptions.Instance.JoystickIsDigital = true;
            Start();
            // Starting digital, choosing Joystick switches to analog.
            OpenFromPause("GAME OPTIONS", "Joystick Options", "Joystick");
            Assert.False(Joystick.IsDigital);
            // This entry shows a message box first, and Enter returns to the joystick options
            // screen.
            Choose("JOYSTICK Controls");
            Assert.IsType<PhoneMessageBox>(Top);
            Press(Keys.Enter);
            Step(10);
            Assert.IsType<JoystickOptionsScreen>(Top);
            Choose("Joystick");
            Assert.True(Joystick.IsDigital);
        }

        [Fact]
        public void G11_VolumeSliderSetsTheVolumeAndCancelRestoresIt()
        {
            GameOptions.Instance.MasterVolume = 0.1f;
            Start();
            OpenFromPause("GAME OPTIONS", "Volume Control");
            // Clicking at (400, 200) on the slider sets the volume above 0.8 at once.
            Click(400, 200);
            Assert.True(SoundEffect.MasterVolume > 0.8f);
            // Escape cancels, restoring the starting 0.1 to three decimal places.
            Press(Keys.Escape);
            Step(10);
            Assert.Equal(0.1f, SoundEffect.MasterVolume, 3);
            Choose("Volume Control");
            // At (400, 260) the volume lands between 0.3 and 0.6; clicking the centre of the
            // accept button keeps it and saves it.
            Click(400, 260);
            float volume = SoundEffect.MasterVolume;
            Rectangle ok = (Rectangle)typeof(MessageBoxScreen).GetField("_acceptBounds", Private).GetValue(Top);
            Click(ok.Center.X, ok.Center.Y);
            Step(10);
            Assert.InRange(volume, 0.3f, 0.6f);
            Assert.Equal(volume, StoredOptions.Read().MasterVolume, 3);
        }

        [Fact]
        public void G12_StoreLinksAreHandedToTheAndroidStandIn()
        {
            Start();
            OpenFromPause("OTHER GAMES");
            Assert.Contains("action=android.intent.action.VIEW, data=https://garletec.itch.io", _console.ToString());
            Choose("Unlock full game");
            Press(Keys.Enter);
            Step(10);
            // The unlock entry's confirmed dialog opens the store page for the full game.
            Assert.Contains("data=" + Purchasing.StoreUrlInsertCoin, _console.ToString());
        }

        [Fact]
        public void G13_ChallengeSavesTheHiScoreScreenAndSharesIt()
        {
            Start();
            OpenFromPause("Challenge Friends");
            Assert.IsType<ChallengeScreen>(Top);
            // Enter shares a screenshot: a SEND intent with a provider URI for
            // Pictures/screenshot.png.
            Press(Keys.Enter);
            string shared = _console.ToString();
            Assert.Contains("action=android.intent.action.SEND", shared);
            Assert.Contains(".fileprovider/Pictures/screenshot.png", shared);
            string path = Path.Combine(Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures).AbsolutePath, "screenshot.png");
            using (FileStream png = File.OpenRead(path))
            {
                // The saved PNG is as wide as the double-size game area.
                Assert.Equal(GameRegions.DoubleGameBounds.Width, Texture2D.FromStream(_game.GraphicsDevice, png).Width);
            }
        }

        [Fact]
        public void G14_TrialRunsOutAndCountsItsTrials()
        {
            StartOnePlayerGame();
            float time = Purchasing.TrialTime;
            // 30 steps make one second, so TrialTime grows by 1 to two decimal places.
            Step(30);
            Assert.Equal(time + 1, Purchasing.TrialTime, 2);
            // The credits text is the remaining trial time as three digits; 7 seconds left shows
            // "007".
            Assert.Equal((Purchasing.MaxTrialTime - Purchasing.TrialTime).ToString("000"), Purchasing.CreditsInfo);
            // 0.05 s before the limit, three steps (0.1 s) run the trial out and bring up the
            // "Insert Coin" box.
            Purchasing.TrialTime = Purchasing.MaxTrialTime - 0.05f;
            Step(3);
            Assert.Equal("Insert Coin", typeof(MessageBoxScreen).GetField("_title", Private).GetValue(Top));
            Press(Keys.Escape);
            Step(30);
            Assert.IsType<SplashScreen>(Top);

            // With every trial used, starting a game shows the upper-case "INSERT COIN" box
            // instead of play.
            Purchasing.NumTrials = Purchasing.MaxTrials;
            Press(Keys.Enter);
            Step(20);
            Press(Keys.D1);
            Assert.Equal("INSERT COIN", typeof(MessageBoxScreen).GetField("_title", Private).GetValue(Top));
            Press(Keys.Escape);
            Step(10);

            // Leaving trial mode through the property shows the success box and the "FULL" credits
            // text.
            Purchasing.IsTrialMode = false;
            Assert.Equal("Coin inserted successfully!", typeof(MessageBoxScreen).GetField("_title", Private).GetValue(Top));
            Assert.Equal("FULL", Purchasing.CreditsInfo);
        }

        [Fact]
        public void G15_HiScoreAndOptionsPersistAcrossRuns()
        {
            GameOptions.Instance.HiScore = 0;
            StartOnePlayerGame();
            // Set through the field, so no purchase dialog comes up.
            typeof(Purchasing).GetField("_isTrialMode", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // An Enemy1 hit scores 30, which becomes the high score and is saved by OnExiting.
            Gameplay.SpriteCollision(new Sprite { SpriteType = (int)SpriteType.Bullet, Alive = true }, new Sprite { SpriteType = (int)SpriteType.Enemy1, Alive = true });
            Assert.Equal(30, Gameplay.HighScore);
            typeof(Game1).GetMethod("OnExiting", Private).Invoke(_game, new object[] { _game, new ExitingEventArgs() });
            Assert.Equal(30, StoredOptions.Read().HiScore);
        }

        [Fact]
        public void G16_GameplayOptionsToggleSpookedInvaders()
        {
            GameOptions.Instance.InvadersGetSpooked = false;
            Start();
            // Toggling Spooked Invaders from off applies it, saves it and updates the entry text
            // to ON.
            OpenFromPause("GAME OPTIONS", "Gameplay Options", "Spooked Invaders");
            Assert.True(GameOptions.Instance.InvadersGetSpooked);
            Assert.True(StoredOptions.Read().InvadersGetSpooked);
            var entries = (List<MenuEntry>)typeof(MenuScreen).GetField("_menuEntries", Private).GetValue(Top);
            Assert.Contains(entries, e => e.Text == "Spooked Invaders: ON");
        }

        [Fact]
        public void ScoresFollowTheInvaderRowTheUfoTableAndGiveAnExtraLife()
        {
            StartOnePlayerGame();
            PlayerManager player = Gameplay.CurrentPlayer;
            int score = player.Score;
            foreach (SpriteType row in new[] { SpriteType.Enemy1, SpriteType.Enemy2, SpriteType.Enemy3 })
            {
                // One hit on each of the three invader rows adds 60 points in all.
                Gameplay.SpriteCollision(new Sprite { SpriteType = (int)SpriteType.Bullet, Alive = true }, new Sprite { SpriteType = (int)row, Alive = true });
            }
            Assert.Equal(score + 60, player.Score);

            _input.Keyboard = new KeyboardState(Keys.M);
            // The UFO hit comes right after the first shot, and in this case it is worth 100.
            Assert.True(StepUntil(() => player.ShotsTaken == 1, 30));
            Gameplay.SpriteCollision(new Sprite { SpriteType = (int)SpriteType.Bullet, Alive = true }, new Sprite { SpriteType = (int)SpriteType.Ufo, Alive = true });
            Assert.Equal(score + 160, player.Score);

            // Tops the points gained up to the next multiple of 1500; with 160 gained it adds
            // 1340, and the extra life brings the lives to 4.
            player.BumpScore(1500 - (player.Score - score) % 1500);
            Assert.Equal(4, player.LivesRemaining);
        }
    }
}
