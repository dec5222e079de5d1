/*
 * Runs a two-player arcade shooter: Update drives a state machine on _gameState through enemy
 * spawning, player spawning, play, death, player swapping, messaging and game over, while
 * HandleInput turns joystick presses into new games, pausing, ship movement and firing.
 * SpriteManager calls back through the ISpriteClient methods, whose handlers kill sprites, add
 * explosion decals, carve shield pixels and add points. Only the current player's field lives in
 * the shared SpriteManager, EnemyManager and UfoManager; every other player's field is kept as a
 * PlayerGame_Serializable snapshot and loaded back on a swap. Drawing renders the game small, runs
 * the scanline effect into a double-size target, then scales that over an optional background.
 * Serialize writes the session as XML; Deserialize only stores it, and the first LoadContent
 * applies it.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using SpaceInvader7.Components;
using RenbeTec;
using RenbeTec.Text;
using RenbeTec.GameState;
using RenbeTec.Sprites;
using Joystick = SpaceInvader7.Components.Joystick;


namespace SpaceInvader7.Screens
{
    /// <summary>
    /// Acts as the ISpriteClient passed to SpriteManager in CreateComponents, so sprite update,
    /// collision, dying and drawing events all arrive at the handlers further down.
    /// </summary>
    public class GameplayScreen : GameScreen, ISpriteClient
    {
        /// <summary>
        /// Sizes _players, _serializedPlayers and _playerScoreLabels; the swap code picks the other
        /// player as (index + 1) % MAX_PLAYERS, so with 2 slots the index toggles between 0 and 1.
        /// </summary>
        public const int MAX_PLAYERS = 2;

        private AttractPage1 _attractPage1;
        private AttractPage2 _attractPage2;
        private WellDoneMessager _wellDoneMessenger;
        private WellDoneMessengerFinal _wellDoneMessengerFinal;
        private AnimatedTextComponent _gameOverTextComponent;
        /// <summary>
        /// One flashing score label per player, indexed the same way as _players; the second label
        /// is hidden by NewGame and made visible only when a second player is created.
        /// </summary>
        private AnimatedTextComponent[] _playerScoreLabels = new AnimatedTextComponent[MAX_PLAYERS];
        private AnimatedTextComponent _gameOver2TextComponent;

        /// <summary>
        /// Filled with the current index plus one while swapping, so index 1 shows "PLAY
        /// PLAYER&lt;2&gt;".
        /// </summary>
        private const string _playerSwapFormat = "PLAY PLAYER<{0}>";

        /// <summary>
        /// Holds a session read by Deserialize until LoadContent hands it to RestoreSession and
        /// sets it back to null.
        /// </summary>
        private Game_Serializable _serializedData = null;
        /// <summary>
        /// Per-player snapshots of the whole field; the entry for the current player is only as
        /// fresh as the last NewGame or SwapPlayer that wrote it, which is why Serialize builds a
        /// new one for the current player.
        /// </summary>
        private PlayerGame_Serializable[] _serializedPlayers = new PlayerGame_Serializable[MAX_PLAYERS];

        private ContentManager _content;
        private SpriteBatch _spriteBatch;
        /// <summary>
        /// Pass-one target at game size, pass-two target at double size, and a small target three
        /// font cells wide and one high that is handed to UfoManager.EndPlayerHit.
        /// </summary>
        private RenderTarget2D _renderTarget ,_renderTarget2, _renderTargetPoints;

        private BitmapFontComponent _font;
        private Texture2D _backgroundTexture;

        private Random _rand = new Random();

        /// <summary>
        /// Read by both HandleInput and Update to decide what input does and which per-frame step
        /// runs; changes go through SetGameState except in RestoreSession and BeginAttractMode.
        /// </summary>
        private GameState _gameState;

        /// <summary>
        /// Selects the entry of _players that CurrentPlayer returns; SwapPlayer is the only place
        /// that moves it to the other slot during play.
        /// </summary>
        private int _currentPlayerIndex = 0;
        /// <summary>
        /// Slots can be null: a one-player game leaves slot 1 empty, and NewGame and EndGame clear
        /// both before refilling.
        /// </summary>
        private PlayerManager[] _players = new PlayerManager[MAX_PLAYERS]; //Game info

        public PlayerManager CurrentPlayer
        {
            get
            {
                // Returns null if the selected slot is empty, so EndGame, BeginAttractMode and the
                // first LoadContent each put a PlayerManager in slot 0 to keep the many
                // CurrentPlayer reads working between games.
                return _players[_currentPlayerIndex];
            }
        }

        /// <summary>
        /// Shares SpriteManager with UfoManager; it is added to Components, so it updates and draws
        /// with the other components.
        /// </summary>
        private EnemyManager Enemy;
        /// <summary>
        /// Not added to Components, so it acts only through the calls made here: WakeUp each
        /// Playing frame, Clear, sound pause and resume, and the hit and serialization calls.
        /// </summary>
        private UfoManager UfoManager;
        private SpriteManager SpriteManager;

        //postprocess
        private Effect _scanlineEffect;
        private BlendState _ScanBlendState = new BlendState
        {
            AlphaBlendFunction = BlendFunction.ReverseSubtract,
            AlphaDestinationBlend = Blend.DestinationAlpha,
            AlphaSourceBlend = Blend.One,
            BlendFactor = new Color(1, 1, 1, 1),
            ColorBlendFunction = BlendFunction.ReverseSubtract,
            ColorDestinationBlend = Blend.DestinationAlpha,
            ColorSourceBlend = Blend.One,
            ColorWriteChannels = ColorWriteChannels.Alpha,
            ColorWriteChannels1 = ColorWriteChannels.Alpha,
            ColorWriteChannels2 = ColorWriteChannels.Alpha,
            ColorWriteChannels3 = ColorWriteChannels.Alpha,
            MultiSampleMask = -1,
        };

        //Target for screenshot
        public RenderTarget2D RenderTargetScreenshot
        {
            get;
            protected set;
        }

        /// <summary>
        /// Backed by GameOptions.Instance.HiScore; AddPlayerPoints raises it only outside trial
        /// mode.
        /// </summary>
        public int HighScore
        {
            get
            {
                return GameOptions.Instance.HiScore;
            }
            set
            {
                GameOptions.Instance.HiScore = value;
            }
        }

        /// <summary>
        /// True only when not in attract mode and the current player is not the robot that plays
        /// the demo.
        /// </summary>
        public bool GameInProgress
        {
            get
            {
                return _gameState != GameState.AttractMode && !CurrentPlayer.IsRobot;
            }
        }

        public GameplayScreen()
            : base()
        {
            IsSticky = true;
        }

        /// <summary>
        /// Creates the graphics resources on every load, but builds components, hooks the auto-play
        /// event and restores a saved session only the first time (while not IsInitialized). The
        /// order matters: _font must be fetched before the points target is sized from it,
        /// SpriteSheet must be initialized before CreateComponents reads its colors, and
        /// ApplyGraphicOptions needs both the loaded scanline effect and the managers built by
        /// CreateComponents.
        /// </summary>
        public override void LoadContent()
        {
            _content = new ContentManager(ScreenManager.Game.Services, ScreenManager.Game.Content.RootDirectory);
            _renderTarget = new RenderTarget2D(ScreenManager.GraphicsDevice, GameRegions.GameBounds.Width, GameRegions.GameBounds.Height);
            _renderTarget2 = new RenderTarget2D(ScreenManager.GraphicsDevice, GameRegions.DoubleGameBounds.Width, GameRegions.DoubleGameBounds.Height);
            RenderTargetScreenshot = new RenderTarget2D(ScreenManager.GraphicsDevice, GameRegions.DoubleGameBounds.Width, GameRegions.DoubleGameBounds.Height);
            _font = ScreenManager.Game.Services.GetService(typeof(BitmapFontComponent)) as BitmapFontComponent;
            // Three cells wide by one high, so a CellSize of 8 gives a 24×8 target.
            _renderTargetPoints = new RenderTarget2D(ScreenManager.GraphicsDevice, _font.CellSize * 3, _font.CellSize);
            _spriteBatch = new SpriteBatch(ScreenManager.GraphicsDevice);
            SpriteSheet.Initialize(_content);
            SoundManager.Initialize(_content);

            if (!IsInitialized)
            {
                CreateComponents();

                Joystick.AutoPlayComplete += new EventHandler(joystick_AutoPlayComplete);

                // Uses the same constructor flag that NewGame passes for a demo game, so
                // CurrentPlayer is non-null and IsRobot logic works before any game has started.
                _players[0] = new PlayerManager(true); //If no saved data, get us at least to attract mode

                if (_serializedData != null)
                {
                    // Runs after CreateComponents because it writes into the text components and
                    // managers that call creates.
                    RestoreSession();
                    _serializedData = null;
                }
            }

            // Runs on every load because _spriteBatch is recreated each time; every component
            // implementing INeedSpriteBatch then draws into the batch that Draw begins before
            // calling base.Draw.
            foreach (IGameComponent baseComponent in Components)
            {
                INeedSpriteBatch component = baseComponent as INeedSpriteBatch;
                if (component != null)
                {
                    component.SpriteBatch = _spriteBatch;
                }
            }

            _scanlineEffect = _content.Load<Effect>("Effects/Scanlines2");
            _backgroundTexture = _content.Load<Texture2D>("Textures/Background2");

            // UnloadContent removes this with a new delegate instance, which works because C#
            // delegate removal compares target and method rather than instance.
            GameOptions.Instance.Saved += new EventHandler(GameOptions_Saved);
            ApplyGraphicOptions(GameOptions.Instance);

            base.LoadContent();
        }

        /// <summary>
        /// Releases everything LoadContent created for this load, including the content manager
        /// holding the scanline effect and background texture.
        /// </summary>
        public override void UnloadContent()
        {
            GameOptions.Instance.Saved -= new EventHandler(GameOptions_Saved);
            _content.Unload();
            _spriteBatch.Dispose();
            _renderTarget.Dispose();
            _renderTarget2.Dispose();
            _renderTargetPoints.Dispose();
            RenderTargetScreenshot.Dispose();
            base.UnloadContent();
        }

        private void GameOptions_Saved(object sender, EventArgs e)
        {
            // The sender is the GameOptions instance that was saved; its current settings are
            // reapplied straight away.
            GameOptions options = sender as GameOptions;
            ApplyGraphicOptions(options);
        }

        /// <summary>
        /// Copies a saved session back into the live screen. The current index is restored before
        /// the player loop because the loop compares each slot with it: the current player's
        /// snapshot is loaded into the shared managers, every other player only gets a rebuilt
        /// PlayerManager while its snapshot stays in _serializedPlayers for a later swap.
        /// </summary>
        private void RestoreSession()
        {
            Purchasing.TrialTime = _serializedData.PurchasingTrialTime;

            // Set directly rather than through SetGameState, so the forced collection for
            // PlayerSpawning does not run here.
            _gameState = _serializedData._gameState;

            SoundManager.Enabled = _serializedData.SoundManagerEnabled;

            _attractPage1.Enabled = _serializedData.AttractPage1Enabled;
            _attractPage1.Visible = _serializedData.AttractPage1Visible;

            _attractPage2.Enabled = _serializedData.AttractPage2Enabled;
            _attractPage2.Visible = _serializedData.AttractPage2Visible;

            _wellDoneMessenger.Deserialize(_serializedData._wellDoneMessager);
            _wellDoneMessengerFinal.Deserialize(_serializedData._wellDoneMessagerFinal);
            _gameOverTextComponent.Deserialize(_serializedData._gameOverTextComponent);
            _gameOver2TextComponent.Deserialize(_serializedData._gameOver2TextComponent);

            _currentPlayerIndex = _serializedData._currentPlayerIndex;

            for (int i = 0; i < MAX_PLAYERS; i++)
            {
                _playerScoreLabels[i].Deserialize(_serializedData._playerScoreLabels[i]);
            }

            // Null entries are skipped, so an empty slot keeps whatever LoadContent put there
            // (slot 0 gets the demo PlayerManager).
            for (int i = 0; i < _serializedData.PlayerGames.Length; i++ )
            {
                PlayerGame_Serializable player = _serializedData.PlayerGames[i];
                if (player != null)
                {
                    _serializedPlayers[i] = player;
                    if (i == _currentPlayerIndex)
                    {
                        DeserializePlayerToActive(i);
                    }
                    else
                    {
                        DeserializePlayerToInactive(i);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the display options: color mode and alpha on the sprite sheet, cabinet
        /// visibility, scanline technique and opacity, then recolors all text and resets the tint
        /// of every live and stored sprite to NoColor. SpriteDrawing retints sprites each draw only
        /// when HasColor is on, so this reset is what leaves them untinted when color is off.
        /// </summary>
        private void ApplyGraphicOptions(GameOptions o)
        {
            SpriteSheet.SetColorType(o.HasColor, o.EffectSettings.ColorAlpha);
            ScreenManager.Game.Services.GetService<ArcadeCabinetComponent>().Visible = o.ShowCabinet;
            // The technique is looked up by the enum member's name, so every EffectType value must
            // match a technique name in the effect, with "NoScanlines" used whenever effects are
            // off.
            _scanlineEffect.CurrentTechnique = o.EffectSettings.IsEffectsEnabled ? _scanlineEffect.Techniques[o.EffectSettings.EffectType.ToString()] : _scanlineEffect.Techniques["NoScanlines"];
            _scanlineEffect.Parameters["_opacity"].SetValue(0.5f);

            foreach (AnimatedTextComponent text in Components.OfType<AnimatedTextComponent>())
            {
                text.Color = SpriteSheet.ColorMain;
            }

            foreach (Sprite sprite in SpriteManager.Sprites)
            {
                sprite.TintColor = SpriteSheet.NoColor;
            }

            for (int i = 0; i < MAX_PLAYERS; i++)
            {
                if (_players[i] != null)
                {
                    _players[i].Sprite.TintColor = SpriteSheet.NoColor;
                }
            }

            UfoManager.Sprite.TintColor = SpriteSheet.NoColor;

            // Stored snapshots are retinted too, so a player swapped in later does not bring back
            // tints from the old settings.
            if (_serializedPlayers != null && _serializedPlayers.Length > 0)
            {
                for (int i = 0; i < _serializedPlayers.Length; i++)
                {
                    if (_serializedPlayers[i] != null)
                    {
                        _serializedPlayers[i].SpriteManager._sprites.ForEach(s => s.TintColor = SpriteSheet.NoColor);
                        _serializedPlayers[i].Player.Sprite.TintColor = SpriteSheet.NoColor;
                        _serializedPlayers[i].UfoManager.Sprite.TintColor = SpriteSheet.NoColor;
                    }
                }
            }
        }

        /// <summary>
        /// Builds and registers every component once. SpriteManager must exist before EnemyManager,
        /// which takes it, and UfoManager needs both; the attract pages chain into each other and
        /// into a demo game through their completion handlers.
        /// </summary>
        private void CreateComponents()
        {
            _attractPage1 = new AttractPage1(ScreenManager.Game);
            _attractPage1.AnimationComplete += new EventHandler(_attractPage1_AnimationComplete);
            Components.Add(_attractPage1);
            _attractPage2 = new AttractPage2(ScreenManager.Game);
            _attractPage2.AnimationComplete += new EventHandler(_attractPage2_AnimationComplete);
            Components.Add(_attractPage2);
            _wellDoneMessenger = new WellDoneMessager(ScreenManager.Game);
            // Both well-done messengers continue to the next level when their animation finishes;
            // until then Update sits in the Messaging state, which has no case of its own.
            _wellDoneMessenger.AnimationComplete += delegate(object s, EventArgs e) { NewLevel(); };
            Components.Add(_wellDoneMessenger);
            _wellDoneMessengerFinal = new WellDoneMessengerFinal(ScreenManager.Game);
            _wellDoneMessengerFinal.AnimationComplete += delegate(object s, EventArgs e) { NewLevel(); };
            Components.Add(_wellDoneMessengerFinal);
            BitmapFontComponent font = ScreenManager.Game.Services.GetService(typeof(BitmapFontComponent)) as BitmapFontComponent;
            _gameOverTextComponent = new AnimatedTextComponent(ScreenManager.Game, font, TimeSpan.FromSeconds(0.30)) { Text = "GAME OVER         ", Location = GameRegions.TextGameOver, Color = SpriteSheet.ColorAccent };
            _gameOverTextComponent.AnimationComplete += new EventHandler(_gameOverTextComponent_AnimationComplete);
            Components.Add(_gameOverTextComponent);
            _gameOver2TextComponent = new AnimatedTextComponent(ScreenManager.Game, font, TimeSpan.FromSeconds(0.20)) { Text = "GAME OVER PLAYER<1>", Location = GameRegions.TextPlayerGameOver, Color = SpriteSheet.ColorSecond };
            _gameOver2TextComponent.AnimationComplete += new EventHandler(_gameOver2TextComponent_AnimationComplete);
            Components.Add(_gameOver2TextComponent);

            // Both labels start as six zeros and flash when Run is called, which SwapPlayer and
            // NewGame do for the player about to play.
            _playerScoreLabels[0] = new AnimatedTextComponent(ScreenManager.Game, font, TimeSpan.FromMilliseconds(50), AnimatedTextMode.Flash) { Text = "000000", Location = GameRegions.TextScore, Color = SpriteSheet.ColorAccent };
            Components.Add(_playerScoreLabels[0]);

            _playerScoreLabels[1] = new AnimatedTextComponent(ScreenManager.Game, font, TimeSpan.FromMilliseconds(50), AnimatedTextMode.Flash) { Text = "000000", Location = GameRegions.TextScore2, Color = SpriteSheet.ColorAccent };
            Components.Add(_playerScoreLabels[1]);

            Components.Add(SpriteManager = new SpriteManager(ScreenManager.Game, this));
            SpriteManager.PurgeDelaySeconds = 10;
            Components.Add(Enemy = new EnemyManager(ScreenManager.Game, SpriteManager));
            UfoManager = new UfoManager(SpriteManager, Enemy);
        }

        /// <summary>
        /// Forces a collection, silences the UFO, then adds a pause menu only if none is already on
        /// the stack, so repeated pause presses never stack menus.
        /// </summary>
        public void PauseGame()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            UfoManager.PauseSound();
            if (ScreenManager.GetScreen<PauseMenuScreen>() == null)
            {
                ScreenManager.AddScreen(new PauseMenuScreen(), ControllingPlayer);
            }
        }

        /// <summary>
        /// Only restarts the UFO sound that PauseGame and HandleTrialExpired paused.
        /// </summary>
        public void ResumeGame()
        {
            UfoManager.ResumeSound();
        }

        /// <summary>
        /// Clears the field, puts a fresh demo PlayerManager in slot 0, mutes sound and starts page
        /// 1; page 1's completion starts page 2, and page 2's completion starts a one-player demo
        /// game.
        /// </summary>
        public void BeginAttractMode()
        {
            ClearComponents();
            _players[0] = new PlayerManager(true);
            SoundManager.Enabled = false;
            _gameState = GameState.AttractMode;
            _attractPage2.Stop();
            _attractPage1.Run();

        }

        /// <summary>
        /// Resets to the between-games shape: empty field, no snapshots, score labels stopped,
        /// index 0 and only a demo PlayerManager in slot 0. It leaves _gameState as it was; some
        /// callers follow with BeginAttractMode or SetGameState.
        /// </summary>
        public void EndGame()
        {
            ClearComponents();
            Array.Clear(_players, 0, _players.Length);
            Array.Clear(_serializedPlayers, 0, _serializedPlayers.Length);
            _playerScoreLabels[0].Stop();
            _playerScoreLabels[1].Stop();
            _currentPlayerIndex = 0;
            _players[0] = new PlayerManager(true);
        }

        public override void HandleInput(InputState input)
        {
            // The joystick is updated first so every button flag read below reflects this frame's
            // input.
            Joystick joystick = ScreenManager.Game.Services.GetService<Joystick>();
            joystick.HandleInput(input, ControllingPlayer);

            PlayerIndex playerIndex;
            // Cancel, pause or the logo button ends the demo and shows the splash screen when the
            // robot is playing, and pauses a human game otherwise.
            if(input.IsMenuCancel(null, out playerIndex) || input.IsPauseGame(null) || joystick.IsLogoPressed)
            {
                if(CurrentPlayer.IsRobot)
                {
                    EndGame();
                    ScreenManager.AddScreen(new SplashScreen());
                }
                else
                {
                    PauseGame();
                }
            }

            // Start buttons count only in attract mode or during the demo, so pressing them
            // mid-game does nothing; in trial mode both routes go through the trial dialogs
            // instead of starting directly.
            if (_gameState == GameState.AttractMode || CurrentPlayer.IsRobot)
            {
                if (joystick.IsStartButton1Pressed)
                {
                    SoundManager.PlayCoinInsertedSound();
                    if(Purchasing.IsTrialMode)
                    {
                        StartTrialGame(false);
                    }
                    else
                    {
                        NewGame(false, 1);
                    }
                }
                else if(joystick.IsStartButton2Pressed)
                {
                    SoundManager.PlayCoinInsertedSound();
                    if(!Purchasing.IsTrialMode)
                    {
                        NewGame(false, 2);
                    }
                    else
                    {
                        StartTrialGame(true);
                    }
                }
            }

            if (_gameState == GameState.Playing)
            {
                // Horizontal speed is the joystick value scaled by the ship speed, so a value of
                // -0.5 with a speed of 4 gives -2; SpriteUpdate undoes any move that leaves
                // PlayerBounds.
                CurrentPlayer.Sprite.Velocity.X = joystick.Value * CurrentPlayer.Speed;
                if (joystick.IsFireButtonPressed)
                {
                    // Allows one player bullet at a time; ShotInPlay is cleared when the bullet
                    // sprite dies, in bullet-bullet hits, and by NewLevel and SpawnPlayer.
                    if (!CurrentPlayer.ShotInPlay)
                    {
                        CurrentPlayer.FireBullet(SpriteManager);
                    }
                }
            }

            base.HandleInput(input);
        }

        /// <summary>
        /// Shows the trial-expired dialog with the UFO sound paused. Accepting ends a demo or
        /// pauses a human game and then calls InsertCoin; cancelling ends the game and returns to
        /// the splash screen.
        /// </summary>
        private void HandleTrialExpired()
        {
            PhoneMessageBox trialExpiredDialog = Purchasing.CreateTrialExpiredDialog();
            trialExpiredDialog.Accepted += delegate(object s, PlayerIndexEventArgs e) {
                if(CurrentPlayer.IsRobot)
                {
                    EndGame();
                    ScreenManager.AddScreen(new SplashScreen());

                }
                else
                {
                    PauseGame();
                }
                Purchasing.InsertCoin();
            };
            trialExpiredDialog.Cancelled += delegate(object s, PlayerIndexEventArgs e) {
                EndGame();
                ScreenManager.AddScreen(new SplashScreen());
            };
            UfoManager.PauseSound();
            ScreenManager.AddScreen(trialExpiredDialog, this.ControllingPlayer);
        }

        /// <summary>
        /// Trial time only accrues while a human plays on an uncovered, focused screen. The switch
        /// then advances the state machine; Timers.Wait is one shared accumulator, reset to zero
        /// whenever a timed state finishes, so each state's delay is measured from its own start.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (IsActive)
            {
                if (Purchasing.IsTrialMode && !CurrentPlayer.IsRobot && !otherScreenHasFocus && !coveredByOtherScreen)
                {
                    Purchasing.TrialTime = Purchasing.TrialTime + elapsedTime;
                    if (Purchasing.TrialExpired)
                    {
                        HandleTrialExpired();
                    }
                }

                switch (_gameState)
                {
                    // A new non-demo game also arrives here, carrying the snapshot NewGame stored
                    // right after clearing the field, so the first player's start goes through the
                    // same restore as a real swap.
                    case GameState.PlayerSwapping:
                        Timers.Wait += elapsedTime;
                        if (Timers.Wait > Timers.PlayerSwapDelay)
                        {
                            Timers.Wait = 0f;

                            _playerScoreLabels[_currentPlayerIndex].Stop();
                            // Loads the incoming player's stored field into the shared managers
                            // before the enemy check, so Enemy.Alive below reflects that player's
                            // level.
                            DeserializePlayerToActive(_currentPlayerIndex);
                            SoundManager.PlayBeginPlaySound();

                            if(Enemy.Alive)
                            {
                                SetGameState(GameState.PlayerSpawning);
                            }
                            else //I think this happens if you end a level on a swap.
                            {
                                NewLevel();
                            }
                        }
                        break;
                    // KillPlayer has already taken a life, so a player who died with 1 life left
                    // reaches zero here and the game ends for them; otherwise play passes to the
                    // other player if SwapPlayer finds one with lives, or the same player
                    // respawns.
                    case GameState.PlayerDead:
                        Timers.Wait += elapsedTime;
                        if(Timers.Wait > Timers.PlayerDeadDelay)
                        {
                            Timers.Wait = 0f;
                            if(CurrentPlayer.LivesRemaining == 0)
                            {
                                SetGameState(GameState.GameOver);
                                // Checks only that the other slot is filled; whether that player
                                // still has lives is decided later when the per-player message's
                                // completion handler calls SwapPlayer.
                                if(OtherPlayerPresent)
                                {
                                    _gameOver2TextComponent.Text = string.Format("GAME OVER PLAYER<{0}>       ", _currentPlayerIndex + 1);
                                    _gameOver2TextComponent.Run();
                                }
                                else
                                {
                                    _gameOverTextComponent.Run();
                                }
                            }
                            else
                            {
                                if(!SwapPlayer())
                                {
                                    SoundManager.PlayBeginPlaySound();
                                    SetGameState(GameState.PlayerSpawning);
                                }
                            }
                        }
                        break;
                    // No timer here; the state moves on as soon as EnemyManager reports the
                    // formation has finished spawning.
                    case GameState.EnemySpawning:
                        if (Enemy.SpawnComplete)
                        {
                            SetGameState(GameState.PlayerSpawning);
                        }
                        break;
                    // After the spawn delay the ship is placed, the enemies get the player's data,
                    // and movement and firing are switched back on after KillPlayer turned them
                    // off.
                    case GameState.PlayerSpawning:
                        Timers.Wait += elapsedTime;
                        if (Timers.Wait > Timers.PlayerSpawnDelay)
                        {
                            Timers.Wait = 0f;
                            SpawnPlayer();
                            Enemy.UpdatePlayerData(CurrentPlayer);
                            Enemy.Enabled = Enemy.FiringEnabled = true;
                            SetGameState(GameState.Playing);
                        }
                        break;

                    // With no enemies left the level ends; otherwise the enemies are given fresh
                    // player data every SnitchOnPlayerDelay seconds, and the UFO and player
                    // advance each frame.
                    case GameState.Playing:
                        if (!Enemy.Alive)
                        {
                            EndLevel();
                        }
                        else
                        {
                            Timers.Wait += elapsedTime;
                            if (Timers.Wait > Timers.SnitchOnPlayerDelay)
                            {
                                Timers.Wait = 0f;
                                Enemy.UpdatePlayerData(CurrentPlayer);
                            }
                            if (Enemy.Landed)
                            {
                                // Forcing lives to 1 means KillPlayer's decrement leaves 0, so
                                // landed invaders end this player's game whatever lives they had.
                                CurrentPlayer.LivesRemaining = 1;
                                KillPlayer(CurrentPlayer.Sprite);
                            }
                            UfoManager.WakeUp(elapsedTime);
                            CurrentPlayer.Update(elapsedTime);
                        }
                        break;
                    default:
                        break;
                }
            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Every state change goes through here except in RestoreSession and BeginAttractMode;
        /// entering PlayerSpawning also forces a full collection.
        /// </summary>
        private void SetGameState(GameState gameState)
        {
            _gameState = gameState;
            //At load some sprites are null untill the game starts... so we reset the GC to dispose at the end of game.
            if (_gameState == GameState.PlayerSpawning)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Draws straight to the back buffer, using the narrower background bounds when the
            // cabinet is shown and the wide ones otherwise.
            Draw(gameTime, null, ScreenManager.DefaultViewport, GameRegions.ScreenBounds, (GameOptions.Instance.ShowCabinet) ? GameRegions.BackgroundBounds : GameRegions.BackgroundBoundsWide);
        }

        /// <summary>
        /// Renders in three steps: the game into the small target, that image through the scanline
        /// effect into the double-size target, then the background and the double-size image into
        /// target. A null target means the screen, where ResolutionManager scaling and the
        /// aspect-ratio choice apply; any other target is drawn unscaled.
        /// </summary>
        public void Draw(GameTime gameTime, RenderTarget2D target, Viewport defaultViewport, Rectangle screenBounds, Rectangle backgroundBounds)
        {
            //Pass1
            //Draw to render target for bloom at 640x480
            ScreenManager.GraphicsDevice.SetRenderTarget(_renderTarget);
            // Cleared with the burn color rather than black, so that color fills every pixel the
            // game does not draw.
            ScreenManager.GraphicsDevice.Clear(GameOptions.Instance.EffectSettings.TVBurnColor);

            _spriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise);
            // Components draw inside this Begin/End pair because LoadContent gave them this same
            // SpriteBatch.
            base.Draw(gameTime); //Inherited draw. Should draw all gamestate components successfully.

            BitmapFontComponent font = ScreenManager.Game.Services.GetService(typeof(BitmapFontComponent)) as BitmapFontComponent;
            font.DrawText(_spriteBatch, CurrentPlayer.LivesRemaining.ToString(), GameRegions.TextLives, SpriteSheet.ColorMain);

            // Draws one reserve ship per life beyond the one in play, capped at 7 and 16 pixels
            // apart; 3 lives gives ships at ShipPark.X and ShipPark.X + 16, and 1 or 0 lives draws
            // none.
            for (int i = 0; i < Math.Min(CurrentPlayer.LivesRemaining - 1, 7); i++)
            {
                _spriteBatch.Draw(
                    SpriteSheet.Texture,
                    new Vector2(GameRegions.ShipPark.X + i * 16, GameRegions.ShipPark.Y),
                    SpriteSheet.PlayerBounds,
                    SpriteSheet.ColorSecond);
            }
            font.DrawText(_spriteBatch, "CREDIT ", GameRegions.TextCredits, SpriteSheet.ColorMain);
            font.DrawText(_spriteBatch, Purchasing.CreditsInfo, GameRegions.TextCreditsInfo, Purchasing.CreditsColor);
            font.DrawText(_spriteBatch, "SCORE<1> HI-SCORE SCORE<2>", GameRegions.TextScoreHeading, SpriteSheet.ColorAccent);
            // Always six digits, so 1234 shows as "001234".
            font.DrawText(_spriteBatch, HighScore.ToString("000000"), GameRegions.TextHighScore, SpriteSheet.ColorAccent);

            if (_gameState == GameState.PlayerSwapping)
            {
                font.DrawText(_spriteBatch, string.Format(_playerSwapFormat, _currentPlayerIndex + 1), GameRegions.TextSwapPlayer, SpriteSheet.ColorMain);
            }
            _spriteBatch.End();

            //Pass 2
            //Draw Scanline effect to 640x480 render target again, this time blooming/scaling where necessary
            ScreenManager.GraphicsDevice.SetRenderTarget(_renderTarget2);
            ScreenManager.GraphicsDevice.Clear(Color.Transparent);
            // Immediate mode is needed so the scanline effect is applied to this draw; with
            // effects off the effect argument is null and the image is only copied.
            _spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, (GameOptions.Instance.EffectSettings.IsEffectsEnabled) ? _scanlineEffect : null);

            //Immediate, to let the scanline effect run
            //_renderTarget is drawn at 2x resolution to squeeze a little bit more DPI out of the image
            _spriteBatch.Draw(_renderTarget, GameRegions.DoubleGameBounds, SpriteSheet.ColorTransparent); 
            _spriteBatch.End();

            // Switching the render target resets the viewport to that target's size, so the
            // default viewport is set again before drawing to the screen.
            ScreenManager.GraphicsDevice.SetRenderTarget(target);
            ScreenManager.GraphicsDevice.Viewport = defaultViewport;
            ScreenManager.GraphicsDevice.Clear(Color.Black);

            //Pull the first background if user is ok with it
            if(GameOptions.Instance.ShowBackground)
            {
                // Opaque blending because the background is the first thing drawn on the cleared
                // frame.
                _spriteBatch.Begin(SpriteSortMode.Immediate,
                    BlendState.Opaque,
                    SamplerState.AnisotropicClamp,
                    DepthStencilState.None,
                    RasterizerState.CullCounterClockwise, null, 
                    (target != null) ? Matrix.Identity : RenbeTec.Rendering.ResolutionManager.Scale);

                _spriteBatch.Draw(
                    _backgroundTexture,
                    backgroundBounds,
                    Color.White);
                _spriteBatch.End();
            }

            //Draw the second pass where we scale it
            Matrix scaleMatrix = Matrix.Identity;
            // Any aspect-ratio value not listed keeps the identity matrix, and drawing to a
            // non-null target always stays unscaled.
            if(target == null/*Only on the real thing, piccies are unaffected*/) switch (GameOptions.Instance.AspectRatio)
            {
            case RenbeTec.Rendering.AspectRatio.Stretch:
                scaleMatrix = RenbeTec.Rendering.ResolutionManager.Scale;
                break;
            case RenbeTec.Rendering.AspectRatio.Fit:
                scaleMatrix = RenbeTec.Rendering.ResolutionManager.ScaleFit;
                break;
            case RenbeTec.Rendering.AspectRatio.Pixel:
                scaleMatrix = RenbeTec.Rendering.ResolutionManager.ScaleFixed;
                break;
            }
            // Additive blending lets the background show through wherever the game image is dark,
            // since adding black changes nothing.
            _spriteBatch.Begin(SpriteSortMode.Immediate,
                BlendState.Additive,
                (GameOptions.Instance.EffectSettings.IsSmoothingEnabled) ? SamplerState.AnisotropicClamp : SamplerState.PointClamp,
                DepthStencilState.None,
                RasterizerState.CullCounterClockwise, null,
                scaleMatrix);
            _spriteBatch.Draw(_renderTarget2, screenBounds, Color.White); //Draw it to the front buffer. Scaling should (fingers crossed) take care of itself without code.
            _spriteBatch.End();
        }

        /// <summary>
        /// With color on, tints each sprite by the region holding its bottom-left corner: main
        /// color, then second color, else accent. With color off it returns at once, leaving the
        /// NoColor tint set by ApplyGraphicOptions.
        /// </summary>
        public void SpriteDrawing(Sprite sprite)
        {
            if (!GameOptions.Instance.HasColor) return;

            Point p = new Point(sprite.Bounds.Left, sprite.Bounds.Bottom);
            if (GameRegions.ColorMainBounds.Contains(p))
            {
                sprite.TintColor = SpriteSheet.ColorMain;
            }
            else if (GameRegions.ColorSecondBounds.Contains(p))
            {
                sprite.TintColor = SpriteSheet.ColorSecond;
            }
            else
            {
                sprite.TintColor = SpriteSheet.ColorAccent;
            }
        }

        /// <summary>
        /// Ships that leave PlayerBounds are put back at their previous position, which stops them
        /// at the edges; a player bullet above the enemy area dies and leaves a short decal at the
        /// UFO row, centered on its X.
        /// </summary>
        public void SpriteUpdate(Sprite sprite)
        {
            switch ((SpriteType)sprite.SpriteType)
            {
                case SpriteType.Ship:
                    if (!GameRegions.PlayerBounds.Contains(sprite.Bounds)) //Keep ship on screen
                    {
                        sprite.Position = sprite.PreviousPosition;
                    }
                    break;
                case SpriteType.Bullet: //Player bullet 
                    if (sprite.Position.Y < GameRegions.EnemyBounds.Top) //Bullet above enemy group.
                    {
                        sprite.Alive = false;
                        SpriteManager.Sprites.Add(
                            new Sprite(SpriteSheet.Texture, SpriteSheet.ExplosionDecalBounds, 1, TimeSpan.Zero)
                            {
                                Position = new Vector2(sprite.Position.X - SpriteSheet.ExplosionDecalBounds.Width / 2, GameRegions.UfoBounds.Top),
                                LifeSpan = TimeSpan.FromSeconds(0.3),
                                Collidable = false
                            });
                    }
                    break;
            }
        }

        /// <summary>
        /// A pair can arrive in either order, so each pairing is matched from both sides and the
        /// handlers always get their arguments in the same role order. Bullet is the player's shot
        /// and the Wriggle, Straight and Cross types are enemy shots.
        /// </summary>
        public void SpriteCollision(Sprite spriteA, Sprite spriteB)
        {
            switch ((SpriteType)spriteA.SpriteType)
            {
                case SpriteType.Enemy1:
                case SpriteType.Enemy2:
                case SpriteType.Enemy3:
                    switch ((SpriteType)spriteB.SpriteType)
                    {
                        case SpriteType.Bullet:
                            KillEnemy(spriteA, spriteB);
                            break;
                        case SpriteType.Shield:
                            HandleShieldEnemyCollision(spriteA, spriteB);
                            break;
                    }
                    break;
                case SpriteType.Bullet:
                    switch ((SpriteType)spriteB.SpriteType)
                    {
                        case SpriteType.Enemy1:
                        case SpriteType.Enemy2:
                        case SpriteType.Enemy3:
                            KillEnemy(spriteB, spriteA);
                            break;
                        case SpriteType.Shield:
                            HandleShieldBulletCollision(spriteA, spriteB);
                            break;
                        case SpriteType.Bullet:
                        case SpriteType.BulletWriggle:
                        case SpriteType.BulletStraight:
                        case SpriteType.BulletCross:
                            HandleBulletBulletCollision(spriteA, spriteB);
                            break;
                        case SpriteType.Ufo:
                            HandleBulletUfoCollision(spriteA, spriteB);
                            break;
                    }
                    break;
                case SpriteType.Ufo:
                    switch ((SpriteType)spriteB.SpriteType)
                    {
                        case SpriteType.Bullet:
                            HandleBulletUfoCollision(spriteB, spriteA);
                            break;
                    }
                    break;
                case SpriteType.BulletWriggle:
                case SpriteType.BulletStraight:
                case SpriteType.BulletCross:
                    switch((SpriteType)spriteB.SpriteType)
                    {
                        case SpriteType.Shield:
                            HandleShieldBulletCollision(spriteA, spriteB);
                            break;
                        case SpriteType.Ground:
                            HandleBulletGroundCollision(spriteA, spriteB);
                            break;
                        case SpriteType.Bullet:
                            HandleBulletBulletCollision(spriteB, spriteA);
                            break;
                        case SpriteType.Ship:
                            // An enemy shot already flagged dying or dead cannot kill the ship;
                            // KillPlayer also ignores hits while the state is PlayerDead, so one
                            // death costs one life.
                            if (!spriteA.HasStateFlag((int)States.DyingOrDead))
                            {
                                KillPlayer(spriteB, spriteA);
                            }
                            break;
                    }
                    break;
                case SpriteType.Shield:
                    switch ((SpriteType)spriteB.SpriteType)
                    {
                        case SpriteType.Bullet:
                        case SpriteType.BulletWriggle:
                        case SpriteType.BulletStraight:
                        case SpriteType.BulletCross:
                            HandleShieldBulletCollision(spriteB, spriteA);
                            break;
                        case SpriteType.Enemy1:
                        case SpriteType.Enemy2:
                        case SpriteType.Enemy3:
                            HandleShieldEnemyCollision(spriteB, spriteA);
                            break;
                    }
                    break;
                case SpriteType.Ground:
                    switch((SpriteType)spriteB.SpriteType)
                    {
                        case SpriteType.Bullet:
                        case SpriteType.BulletWriggle:
                        case SpriteType.BulletStraight:
                        case SpriteType.BulletCross:
                            HandleBulletGroundCollision(spriteB, spriteA);
                            break;
                    }
                    break;
                case SpriteType.Ship:
                    SpriteType otherType = (SpriteType)spriteB.SpriteType;
                    if((otherType == SpriteType.BulletWriggle || otherType == SpriteType.BulletStraight || otherType == SpriteType.BulletCross) && !spriteB.HasStateFlag((int)States.DyingOrDead))
                    {
                        KillPlayer(spriteA, spriteB);
                    }
                    break;
            }
        }

        /// <summary>
        /// A dying player bullet frees the player to fire again, a dying UFO resets its manager,
        /// and the UFO hit sprite gets the device, points target, batch and font to finish its
        /// display.
        /// </summary>
        public void SpriteDying(Sprite sprite)
        {
            switch ((SpriteType)sprite.SpriteType)
            {
                case SpriteType.Bullet:
                    CurrentPlayer.ShotInPlay = false;
                    break;
                case SpriteType.Ufo:
                    UfoManager.Clear();
                    break;
                case SpriteType.UfoPlayerHit:
                    UfoManager.EndPlayerHit(sprite, ScreenManager.GraphicsDevice, _renderTargetPoints, _spriteBatch, _font);
                    break;
            }
        }

        /// <summary>
        /// Hands over from the first attract page to the second.
        /// </summary>
        void _attractPage1_AnimationComplete(object sender, EventArgs e)
        {
            _attractPage1.Stop();
            _attractPage2.Run();
        }

        /// <summary>
        /// The second page ends by starting a one-player demo game, which NewGame runs with the
        /// robot player and auto-play.
        /// </summary>
        void _attractPage2_AnimationComplete(object sender, EventArgs e)
        {
            _attractPage2.Stop();
            NewGame(true ,1);
        }

        /// <summary>
        /// After a per-player game-over message, play passes to the other player if they still have
        /// lives; otherwise the final GAME OVER text runs.
        /// </summary>
        void _gameOver2TextComponent_AnimationComplete(object sender, EventArgs e)
        {
            if(!SwapPlayer())
            {
                _gameOverTextComponent.Run();
            }
        }

        /// <summary>
        /// When nobody can take over, the challenge screen is added, the game is ended and the
        /// attract loop starts again.
        /// </summary>
        void _gameOverTextComponent_AnimationComplete(object sender, EventArgs e)
        {
            if(!SwapPlayer())
            {
                ScreenManager.AddScreen(new ChallengeScreen(this), ControllingPlayer);
                EndGame();
                BeginAttractMode();
            }
        }

        void joystick_AutoPlayComplete(object sender, EventArgs e)
        {
            //this will only get called after the first level, so don't bother with calling endlevel etc
            EndGame();
            // The state is set here because EndGame leaves it unchanged.
            SetGameState(GameState.AttractMode);
            ScreenManager.AddScreen(new SplashScreen());
        }

        //Serialize Methods
        private void SerializePlayerToStore(int playerIndex)
        {
            // Pairs the shared managers' current contents with this player's PlayerManager, so it
            // must run while that player's field is the one loaded; SwapPlayer calls it before
            // ClearComponents, and NewGame calls it on an already-cleared field.
            _serializedPlayers[playerIndex] = new PlayerGame_Serializable()
            {
                SpriteManager = SpriteManager.Serialize(),
                Enemy = Enemy.Serialize(),
                UfoManager = UfoManager.Serialize(),
                Player = _players[playerIndex].Serialize()
            };
        }

        /// <summary>
        /// Rebuilds only the PlayerManager from the snapshot; the ship texture is taken from the
        /// sprite sheet afterwards.
        /// </summary>
        private void DeserializePlayerToInactive(int playerIndex)
        {
            _players[playerIndex] = new PlayerManager(false);
            _players[playerIndex].Deserialize(_serializedPlayers[playerIndex].Player);
            _players[playerIndex].Sprite.Texture = SpriteSheet.Texture;
        }

        /// <summary>
        /// Loads the whole stored field into the shared managers. Sprites carrying pixel data get a
        /// new texture built from it so shield damage comes back; all others reuse the sheet. The
        /// ship and UFO sprites are then linked back to the objects in SpriteManager, so the player
        /// and UFO manager act on the same sprites the collisions see.
        /// </summary>
        private void DeserializePlayerToActive(int playerIndex)
        {
            DeserializePlayerToInactive(playerIndex);
            PlayerGame_Serializable state = _serializedPlayers[playerIndex];
            SpriteManager.Deserialize(state.SpriteManager);

            foreach (Sprite sprite in SpriteManager.Sprites)
            {
                if (sprite.TextureColorData == null)
                {
                    sprite.Texture = SpriteSheet.Texture;
                }
                else
                {
                    // Width is frame count times frame width, so 2 frames of 16×8 give a 32×8
                    // texture.
                    Texture2D texture = new Texture2D(ScreenManager.GraphicsDevice, sprite.Frames.Length * sprite.CurrentFrame.Width, sprite.CurrentFrame.Height);
                    texture.SetData(sprite.TextureColorData);
                    sprite.Texture = texture;
                }
            }
            // If several ship sprites were stored, the last one found is the one linked.
            foreach (Sprite sprite in SpriteManager.Sprites.Where(sprite => sprite.SpriteType == (int)SpriteType.Ship))
            {
                _players[playerIndex].Sprite = sprite;
            }

            Enemy.Deserialize(state.Enemy);
            // Callers pass the current index, so CurrentPlayer is the player just restored.
            Enemy.UpdatePlayerData(CurrentPlayer);

            UfoManager.Deserialize(state.UfoManager);

            foreach (Sprite sprite in SpriteManager.Sprites.Where(sprite => sprite.SpriteType == (int)SpriteType.Ufo))
            {
                UfoManager.Sprite = sprite;
            }

            UfoManager.ResumeSound();
        }

        //Trial Version Methods

        private void StartTrialGame(bool twoPlayer)
        {
            // Five started trials is the limit: at 4 the start dialog shows and accepting raises
            // the count to 5, after which every attempt gets the exceeded dialog. NumTrials rises
            // only when a start dialog is accepted.
            if(Purchasing.NumTrials >= 5)
            {
                PhoneMessageBox exceededTrialsMessage = Purchasing.CreateExceededTrialsDialog();
                exceededTrialsMessage.Accepted += delegate(object s, PlayerIndexEventArgs e) {
                    EndGame();
                    ScreenManager.AddScreen(new SplashScreen());
                    Purchasing.InsertCoin();
                };
                ScreenManager.AddScreen(exceededTrialsMessage);
            }
            else
            {
                if (!twoPlayer)
                {
                    PhoneMessageBox dialog = Purchasing.CreateOnePlayerTrialStartDialog();
                    dialog.Accepted += delegate(object s, PlayerIndexEventArgs e)
                    {
                        Purchasing.NumTrials++;
                        NewGame(false, 1);
                    };
                    ScreenManager.AddScreen(dialog);
                }
                else
                {
                    PhoneMessageBox dialog = Purchasing.CreateTwoPlayerTrialStartDialog();
                    dialog.Accepted += delegate(object s, PlayerIndexEventArgs e)
                    {
                        Purchasing.NumTrials++;
                        NewGame(false, 2);
                    };
                    ScreenManager.AddScreen(dialog);
                }
            }
        }

        /// <summary>
        /// Starts a game for one or two players. CurrentPlayer is read before the arrays are
        /// cleared, because afterwards it would be null. Each player gets a snapshot of the freshly
        /// cleared field so the PlayerSwapping step can restore it; a demo game skips that and goes
        /// straight to NewLevel with sound muted and auto-play on.
        /// </summary>
        private void NewGame(bool demo, int numPlayers)
        {
            if (Purchasing.IsTrialMode)
            {
                Purchasing.TrialTime = 0f;
                if (CurrentPlayer.IsRobot)
                {
                    Purchasing.CreditsInfo = "000";
                }
            }
            Array.Clear(_players, 0, _players.Length);
            Array.Clear(_serializedPlayers, 0, _serializedPlayers.Length);
            // The second label is hidden and reset for every game; the loop makes it visible again
            // only if a second player is created.
            _playerScoreLabels[1].Enabled = _playerScoreLabels[1].Visible = false;
            _playerScoreLabels[1].Text = "000000";
            ClearComponents();
            Enemy.NewGame();
            _currentPlayerIndex = 0;

            for (int i = 0; i < numPlayers; i++ )
            {
                _players[i] = new PlayerManager(demo);
                _playerScoreLabels[i].Text = _players[i].Score.ToString("000000");
                _playerScoreLabels[i].Visible = true;
                SerializePlayerToStore(i);
            }

            Joystick joystick = ScreenManager.Game.Services.GetService(typeof(Joystick)) as Joystick;

            if (demo) //Attract mode
            {
                SoundManager.Enabled = false;
                joystick.StartAutoPlay();
                // A fixed seed gives the enemies the same random sequence on every demo run.
                Enemy.Randomizer = new Random(3);
                NewLevel();
            }
            else
            {
                SoundManager.Enabled = true;
                SoundManager.PlayExtraLifeSound();
                joystick.StopAutoPlay();
                _playerScoreLabels[_currentPlayerIndex].Run();
                SetGameState(GameState.PlayerSwapping);
            }
        }

        private void EndLevel()
        {
            // A level is a well-done level when its number is a multiple of the number of level
            // offsets; with 8 offsets, levels 8 and 16 show a message and raise enemy firing,
            // while the rest go straight to the next level.
            bool wellDone = CurrentPlayer.CurrentLevel % Enemy.LevelOffsets.Length == 0;
            GlobalEvents.OnLevelEnded(wellDone);
            if (wellDone)
            {
                // Messaging has no case in Update, so nothing advances until the messenger's
                // completion handler calls NewLevel.
                SetGameState(GameState.Messaging);
                ClearComponents();
                Enemy.IncreaseFiring();
                if(Enemy.IsMaximumFiring)
                {
                    _wellDoneMessengerFinal.Run();
                }
                else
                {
                    _wellDoneMessenger.Run();
                }
            }
            else
            {
                NewLevel();
            }
        }

        /// <summary>
        /// The level number is raised before BeginSpawn so the enemies spawn for the new level; the
        /// field is cleared and the ground and four shields are rebuilt fresh on every call.
        /// </summary>
        private void NewLevel()
        {
            CurrentPlayer.CurrentLevel++;
            CurrentPlayer.ShotInPlay = false;
            ClearComponents();

            //Ground, shields and bullet implementation won't change from level to level
            //so we can put that stuff in once and bail out whenever sprites are lost.
            CreateGround();
            CreateShields();

            Enemy.BeginSpawn(CurrentPlayer.CurrentLevel); //Also needs SpriteManager
            SetGameState(GameState.EnemySpawning);
        }

        /// <summary>
        /// Empties the shared managers and sprite list, stops every overlay animation and hides
        /// both game-over texts; players, snapshots and score labels are left alone.
        /// </summary>
        private void ClearComponents()
        {
            Enemy.Clear();
            UfoManager.Clear();
            SpriteManager.Sprites.Clear();
            _attractPage1.Stop();
            _attractPage2.Stop();
            _wellDoneMessenger.Stop();
            _wellDoneMessengerFinal.Stop();
            _gameOverTextComponent.Enabled = _gameOverTextComponent.Visible = false;
            _gameOver2TextComponent.Enabled = _gameOver2TextComponent.Visible = false;
            GC.Collect(); //Best time to force GC is when there are no sprites!
            GC.WaitForPendingFinalizers();
        }

        private bool OtherPlayerPresent
        {
            get
            {
                // With 2 slots, index 0 checks slot 1 and index 1 checks slot 0.
                int otherPlayerIndex = (_currentPlayerIndex + 1) % MAX_PLAYERS;
                return _players[otherPlayerIndex] != null;
            }
        }

        /// <summary>
        /// Returns false and changes nothing unless the other slot holds a player with lives left.
        /// The current field is stored before ClearComponents, since clearing first would store an
        /// empty field; the index then moves and PlayerSwapping restores the other player's
        /// snapshot after its delay.
        /// </summary>
        private bool SwapPlayer()
        {
            int otherPlayerIndex = (_currentPlayerIndex + 1) % MAX_PLAYERS;

            if (_players[otherPlayerIndex] != null && _players[otherPlayerIndex].LivesRemaining > 0)
            {
                _gameOver2TextComponent.Visible = false;
                SerializePlayerToStore(_currentPlayerIndex);
                ClearComponents();
                _currentPlayerIndex = otherPlayerIndex;
                _playerScoreLabels[_currentPlayerIndex].Run();
                SetGameState(GameState.PlayerSwapping);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The ship starts at the top-left corner of PlayerBounds with its shot cleared, and is
        /// added to SpriteManager again after ClearComponents emptied the list.
        /// </summary>
        private void SpawnPlayer()
        {
            CurrentPlayer.ShotInPlay = false;
            CurrentPlayer.Sprite.Alive = true;
            CurrentPlayer.Sprite.Position = new Vector2(GameRegions.PlayerBounds.X, GameRegions.PlayerBounds.Y);
            SpriteManager.AddSingleSprite(CurrentPlayer.Sprite);
        }

        private void CreateGround()
        {
            //Make _groundLine as a 16x8 SpriteSheet area filled by White, which would require 32ish calls total. Seriously just to get a ground.
            Rectangle r = SpriteSheet.GroundLineBounds;
            // Only the size of r is used, for the render target; the sprite's source rectangle is
            // the sheet's ground bounds.
            r.X = r.Y = 0;
            GraphicsDevice device = ScreenManager.GraphicsDevice;
            RenderTarget2D target = new RenderTarget2D(device, r.Width, r.Height);
            device.SetRenderTarget(target);
            // A solid white target gives a plain ground line whose color comes from tinting like
            // any other sprite.
            device.Clear(Color.White);
            device.SetRenderTarget(null);
            Sprite spriteGround = new Sprite(target, SpriteSheet.GroundLineBounds)
            {
                Alive = true,
                Bounds = GameRegions.GroundBounds,
                SpriteType = (int)SpriteType.Ground
            };
            // The ground gets pixel data like the shields, which lets HandleBulletGroundCollision
            // carve hits out of it.
            spriteGround.GenerateColorData();
            SpriteManager.Sprites.Add(spriteGround);
        }

        /// <summary>
        /// Each of the four shields gets its own render target holding a copy of the sheet's shield
        /// image, so damage to one never shows on another; they sit 45 pixels apart, at
        /// ShieldPosition1.X plus 0, 45, 90 and 135.
        /// </summary>
        private void CreateShields()
        {
            //Shields need to be treated as one unit for per-pixel collisions and damage etc.
            //so we will make an array of four solid shields as render targets.
            Rectangle r = SpriteSheet.ShieldBounds;
            r.X = r.Y = 0;
            GraphicsDevice device = ScreenManager.GraphicsDevice;
            RenderTarget2D[] targets = new RenderTarget2D[4];
            for (int i = 0; i < targets.Length; i++)
            {
                targets[i] = new RenderTarget2D(device, r.Width, r.Height);
                device.SetRenderTarget(targets[i]);
                device.Clear(Color.Transparent);
                _spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null);
                _spriteBatch.Draw(SpriteSheet.Texture, r, SpriteSheet.ShieldBounds, Color.White);
                _spriteBatch.End();
                device.SetRenderTarget(null);
                Sprite shield = new Sprite(targets[i], r)
                {
                    SpriteType = (int)SpriteType.Shield,
                    Alive = true,
                    Position = new Vector2(GameRegions.ShieldPosition1.X + 45 * i, GameRegions.ShieldPosition1.Y)
                };
                // The pixel data made here is what the per-pixel shield collision and carving read
                // and rewrite.
                shield.GenerateColorData();
                SpriteManager.Sprites.Add(shield);
            }
        }

        private void HandleBulletUfoCollision(Sprite bullet, Sprite ufo)
        {
            ufo.Alive = bullet.Alive = false;
            // Both sprites die and the points come from UfoManager.BeginPlayerHit for the current
            // player.
            AddPlayerPoints(UfoManager.BeginPlayerHit(CurrentPlayer));
        }

        private void HandleBulletBulletCollision(Sprite playerBullet, Sprite enemyBullet)
        {
            // A Cross shot loses and the player's shot keeps flying, a standard shot wins and only
            // the player's shot dies, and any other pairing destroys both; a short decal is left
            // at the player's bullet either way.
            if (enemyBullet.SpriteType == (int)SpriteType.BulletCross)
            {
                enemyBullet.Alive = false;
            }
            else if (enemyBullet.SpriteType == (int)SpriteType.StandardBullet)
            {
                CurrentPlayer.ShotInPlay = false;
                playerBullet.Alive = false;
            }
            else
            {
                CurrentPlayer.ShotInPlay = playerBullet.Alive = enemyBullet.Alive = false;
            }
            SpriteManager.Sprites.Add(
                            new Sprite(SpriteSheet.Texture, SpriteSheet.ExplosionDecalBounds, 1, TimeSpan.Zero)
                            {
                                LifeSpan = TimeSpan.FromSeconds(0.2),
                                Position = new Vector2(playerBullet.Position.X - SpriteSheet.ExplosionDecalBounds.Width / 2, playerBullet.Position.Y - SpriteSheet.ExplosionDecalBounds.Height / 2),
                                Collidable = false
                            });
        }

        private void HandleBulletGroundCollision(Sprite bullet, Sprite ground)
        {
            // The bullet dies and a two-frame explosion sits on top of the ground, centered on the
            // bullet.
            bullet.Alive = false;
            Sprite exp = new Sprite(SpriteSheet.Texture, SpriteSheet.AnimatedExplosionInitialBounds, 2, TimeSpan.FromSeconds(0.2))
            {
                LifeSpan = TimeSpan.FromSeconds(0.5),
                Position = new Vector2(bullet.Center.X - SpriteSheet.AnimatedExplosionInitialBounds.Width / 2, ground.Bounds.Top - SpriteSheet.AnimatedExplosionInitialBounds.Height),
                Collidable = false
            };
            SpriteManager.Sprites.Add(exp);
            //Cheap hack cool fix for sprites going below ground
            HandleShieldBulletCollision(bullet, ground);
        }

        /// <summary>
        /// Reads the bullet's current frame pixels and tests them against the shield's cached
        /// pixels, so touching boxes with no overlapping opaque pixels let the bullet pass. On a
        /// hit the bullet dies, a decal is centered on the overlap, and the decal's shape is
        /// punched out of the shield pixels (white becomes transparent) and written back to its
        /// texture.
        /// </summary>
        private void HandleShieldBulletCollision(Sprite bullet, Sprite shield)
        {
            Color[] bulletColorData = new Color[bullet.Bounds.Width * bullet.Bounds.Height];
            bullet.Texture.GetData(0, bullet.CurrentFrame, bulletColorData, 0, bulletColorData.Length);

            Color[] shieldData = shield.TextureColorData;
            Rectangle intersection;

            if (PixelHelper.IntersectPixels(bullet.Bounds, bulletColorData, shield.Bounds, shieldData, out intersection))
            {
                bullet.Alive = false;
                Rectangle exp = SpriteSheet.ExplosionDecalBounds;
                // An overlap centered at (100, 50) with an 8×8 decal places it at (96, 46).
                exp.X = intersection.Center.X - exp.Width / 2;
                exp.Y = intersection.Center.Y - exp.Height / 2;
                Sprite explosion = new Sprite(SpriteSheet.Texture, SpriteSheet.ExplosionDecalBounds, 1, TimeSpan.Zero)
                {
                    Bounds = exp,
                    LifeSpan = TimeSpan.FromSeconds(0.2),
                    Collidable = false
                };
                SpriteManager.Sprites.Add(explosion);
                PixelHelper.DrawTransformColor(exp, SpriteSheet.ExplosionDecalData, shield.Bounds, shieldData, Color.White, Color.Transparent);
                shield.Texture.SetData<Color>(shieldData);
            }
        }

        private void HandleShieldEnemyCollision(Sprite enemy, Sprite shield)
        {
            // Enemies not flagged alive, such as ones already killed, leave shields alone.
            if (!enemy.HasStateFlag((int)States.Alive))
            {
                //Computer says no.
                return;
            }
            Rectangle intersection = Rectangle.Intersect(enemy.Bounds, shield.Bounds);
            intersection.X = intersection.X - shield.Bounds.X;
            intersection.Y = intersection.Y - shield.Bounds.Y;
            // Erases the enemy's whole bounds from the shield using transparent data, then uploads
            // the changed pixels so the hole shows.
            PixelHelper.DrawTransformColor(enemy.Bounds, SpriteSheet.TransparentColorData, shield.Bounds, shield.TextureColorData, Color.Transparent, Color.Transparent);
            shield.Texture.SetData<Color>(shield.TextureColorData);
        }

        /// <summary>
        /// Adds to the current player's score, raises the high score only outside trial mode, and
        /// shows the score padded to six digits.
        /// </summary>
        private void AddPlayerPoints(int points)
        {
            CurrentPlayer.BumpScore(points);
            if(!Purchasing.IsTrialMode && CurrentPlayer.Score > HighScore)
            {
                HighScore = CurrentPlayer.Score;
            }
            _playerScoreLabels[_currentPlayerIndex].Text = CurrentPlayer.Score.ToString("000000");
        }

        private void KillPlayer(Sprite player, Sprite bullet)
        {
            // The enemy shot is removed even when KillPlayer returns early because the player is
            // already dead.
            bullet.Alive = false;
            KillPlayer(player);
        }

        private void KillPlayer(Sprite player)
        {
            // Returns early while already dead, so two hits in one death cost a single life.
            if (_gameState == GameState.PlayerDead) return;
            player.Alive = false;
            SpriteManager.Sprites.Add(
                new Sprite(SpriteSheet.Texture, SpriteSheet.PlayerExplosionBounds, 2, TimeSpan.FromSeconds(0.25))
                {
                    Position = new Vector2(player.Center.X - SpriteSheet.PlayerExplosionBounds.Width / 2, player.Position.Y),
                    LifeSpan = TimeSpan.FromSeconds(2),
                    Collidable = false
                });
            SoundManager.PlayPlayerKilled();
            // Enemies stop moving and firing until PlayerSpawning turns them back on.
            Enemy.Enabled = Enemy.FiringEnabled = false;
            CurrentPlayer.LivesRemaining--; //if LivesRemaining == 0 then game over!
            SetGameState(GameState.PlayerDead);
        }

        private void KillEnemy(Sprite enemy, Sprite bullet)
        {
            bullet.Alive = false;
            SpriteType type = (SpriteType)enemy.SpriteType;
            int points = 0;
            // Enemy3 is worth 10, Enemy2 20 and Enemy1 30; any other type scores 0.
            if (type == SpriteType.Enemy3) points = 10;
            else if (type == SpriteType.Enemy2) points = 20;
            else if (type == SpriteType.Enemy1) points = 30;
            AddPlayerPoints(points);
            enemy.Alive = false;
            SpriteManager.Sprites.Add(
                new Sprite(SpriteSheet.Texture, SpriteSheet.ExplosionBounds, 1, TimeSpan.Zero)
                {
                    SpriteType = (int)SpriteType.ExplosionEnemy,
                    State = (int)States.Dying,
                    LifeSpan = TimeSpan.FromSeconds(0.2),
                    Position = new Vector2(enemy.Center.X - SpriteSheet.ExplosionBounds.Width / 2, enemy.Center.Y - SpriteSheet.ExplosionBounds.Height / 2),
                    Collidable = false
                });
            SoundManager.PlayInvaderKilled();
            // EnemyManager is told about the kill after the sprite is marked dead and its
            // explosion is added.
            Enemy.Kill(enemy);
        }

        /// <summary>
        /// Writes the session as XML. The current player's field is snapshotted from the live
        /// managers, other players use their stored snapshots, and empty slots get no player game;
        /// score labels are written for every slot.
        /// </summary>
        public override void Serialize(Stream stream)
        {
            Game_Serializable state = new Game_Serializable()
            {
                PurchasingTrialTime = Purchasing.TrialTime,
                _currentPlayerIndex = _currentPlayerIndex,
                _gameOver2TextComponent = _gameOver2TextComponent.Serialize(),
                _gameOverTextComponent = _gameOverTextComponent.Serialize(),
                _gameState = _gameState,
                AttractPage1Enabled = _attractPage1.Enabled,
                AttractPage1Visible = _attractPage1.Visible,
                AttractPage2Enabled = _attractPage2.Enabled,
                AttractPage2Visible = _attractPage2.Visible,
                _wellDoneMessager = _wellDoneMessenger.Serialize(),
                _wellDoneMessagerFinal = _wellDoneMessengerFinal.Serialize(),
                SoundManagerEnabled = SoundManager.Enabled
            };
            for (int i = 0; i < MAX_PLAYERS; i++)
            {
                state._playerScoreLabels[i] = _playerScoreLabels[i].Serialize();
                if (_players[i] != null)
                {
                    if(i==_currentPlayerIndex)
                    {
                        PlayerGame_Serializable player = new PlayerGame_Serializable()
                        {
                            SpriteManager = SpriteManager.Serialize(),
                            Enemy = Enemy.Serialize(),
                            Player = _players[i].Serialize(),
                            UfoManager = UfoManager.Serialize()
                        };
                        state.PlayerGames[i] = player;
                    }
                    else
                    {
                        state.PlayerGames[i] = _serializedPlayers[i];
                    }
                }
            }
            XmlSerializer x = new XmlSerializer(typeof(Game_Serializable));
            x.Serialize(stream, state);
            base.Serialize(stream);
        }

        /// <summary>
        /// Only parks the data; LoadContent applies it through RestoreSession, and only while the
        /// screen is not yet initialized.
        /// </summary>
        public override void Deserialize(Stream stream)
        {
            XmlSerializer x = new XmlSerializer(typeof(Game_Serializable));
            _serializedData = x.Deserialize(stream) as Game_Serializable;
            base.Deserialize(stream);
        }
    }
}
