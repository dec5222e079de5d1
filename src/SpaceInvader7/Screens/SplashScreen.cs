/*
 * Title popup that shows the logo, a small gray version string and a "TAP OR PRESS TO START" line,
 * and then hands over to the gameplay screen's attract mode. The text line alternates between
 * typing and flashing through its AnimationComplete handler. StartGameAttract exits this screen
 * and starts attract mode; it runs after four flash cycles, on a menu select or on a tap. Update
 * starts the line once the screen has fully transitioned on and checks trial mode again whenever
 * the guide closes. Draw places the line and the version string for the current orientation on
 * every frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using SpaceInvader7.Components;
using RenbeTec.GameState;
using RenbeTec.Rendering;
using RenbeTec.Text;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceInvader7.Screens
{
    public class SplashScreen : GameScreen
    {
        private LogoComponent _logo;
        private AnimatedTextComponent _line;
        Vector2 _textSize;

        int _flashCycles;
        bool _startedAnimation;
        string _currentVersion;
        Vector2 _currentVersionSize;
        /// <summary>
        /// Starts true, so the first Update in which the guide is hidden also runs a trial-mode
        /// check.
        /// </summary>
        bool _wasGuideVisible = true;

        public SplashScreen()
        {
            EnabledGestures = GestureType.Tap;
            IsPopup = true;
            IsSerializable = true;
            TransitionOnTime = TimeSpan.FromSeconds(2);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            SoundManager.PlayExpiredSound();

            _currentVersion = "1.2.1.0";
            _currentVersionSize = ScreenManager.Font.MeasureString(_currentVersion);

            _logo = new LogoComponent(ScreenManager.Game);
            _logo.Initialize();
            Components.Add(_logo);

            var font = ScreenManager.Game.Services.GetService(typeof(BitmapFontComponent)) as BitmapFontComponent;
            const string message = "TAP OR PRESS TO START";
            _textSize = font.MeasureText(message);

            _line = new AnimatedTextComponent(ScreenManager.Game, font, TimeSpan.FromSeconds(0.1), 2)
            {
                Text = message,
                Color = Color.White,
                SpriteBatch = ScreenManager.SpriteBatch
            };
            _line.Initialize();
            Components.Add(_line);
            // When typing ends, the line flashes for 6 seconds; when a flash ends, one cycle is
            // counted. The fourth flash end makes _flashCycles 4 and starts attract mode; earlier
            // ones type the text again.
            _line.AnimationComplete += delegate
                                           {
                                               if (_line.Mode == AnimatedTextMode.Typing)
                                               {
                                                   _line.Mode = AnimatedTextMode.Flash;
                                                   _line.Run(TimeSpan.FromSeconds(6));
                                               }
                                               else
                                               {
                                                   if (++_flashCycles >= 4)
                                                   {
                                                       StartGameAttract(null);
                                                   }
                                                   else
                                                   {
                                                       _line.Mode = AnimatedTextMode.Typing;
                                                       _line.Run();
                                                   }
                                               }
                                           };

            base.LoadContent();
        }

        void StartGameAttract(PlayerIndex? playerIndex)
        {
            var gameplayScreen = ScreenManager.GetScreen<GameplayScreen>();
            gameplayScreen.ControllingPlayer = playerIndex;
            ExitScreen();
            gameplayScreen.BeginAttractMode();
        }

        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            // Cancel puts the pause menu on top of this screen; select or a tap skips straight to
            // attract mode.
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                ScreenManager.AddScreen(new PauseMenuScreen(), playerIndex);
            }

            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                StartGameAttract(playerIndex);
            }

            foreach (var gesture in input.Gestures)
            {
                if (gesture.GestureType == GestureType.Tap)
                {
                    StartGameAttract(null);
                }
            }

            base.HandleInput(input);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Reacts only to the guide going from visible to hidden, not on every frame in which
            // it is hidden.
            if (_wasGuideVisible && !Purchasing.IsGuideVisible)
            {
                Purchasing.CheckTrialMode();
            }
            _wasGuideVisible = Purchasing.IsGuideVisible;

            // TransitionPosition reaches 0 once the screen is fully on, and the flag keeps the
            // animation from restarting.
            if (!_startedAnimation && TransitionPosition == 0)
            {
                _startedAnimation = true;
                _line.Run();
            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            _logo.Alpha = TransitionAlpha;
            _logo.TransitionPosition = TransitionPosition;

            // Darkens the background to at most 80%, e.g. TransitionAlpha 1 gives 0.8.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 4f / 5f);

            var spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default,
                              RasterizerState.CullCounterClockwise, null, ResolutionManager.Scale);

            Vector2 linePosition, versionStringPosition;
            if (GameRegions.CurrentOrientation == DisplayOrientation.Portrait)
            {
                // Puts the line one full measured width left of centre, 40 above the bottom. The
                // version string is moved left by a quarter of its unscaled width; because it is
                // drawn at scale 0.5, that is half of its drawn width, so it sits centred.
                linePosition = new Vector2(GameRegions.ScreenPortrait.Center.X - _textSize.X, GameRegions.ScreenPortrait.Bottom);
                versionStringPosition = new Vector2(GameRegions.ScreenPortrait.Center.X - _currentVersionSize.X / 4f, GameRegions.ScreenPortrait.Top);

                linePosition.Y -= 40;
                versionStringPosition.Y += 28;
            }
            else
            {
                // landscape - left or right
                linePosition = new Vector2(GameRegions.ScreenLandscape.Center.X - _textSize.X, GameRegions.ScreenLandscape.Bottom);
                versionStringPosition = new Vector2(GameRegions.ScreenLandscape.Center.X - _currentVersionSize.X / 4f, GameRegions.ScreenLandscape.Top);

                linePosition.Y -= 95;
                versionStringPosition.Y += 35;
            }

            // Set on every frame so that an orientation change moves the line right away.
            _line.Location = linePosition;

            spriteBatch.DrawString(ScreenManager.Font, _currentVersion, versionStringPosition, Color.Gray * TransitionAlpha, 0,
                            Vector2.Zero, 0.5f, SpriteEffects.None, 0);

            // Kept inside this Begin/End pair.
            base.Draw(gameTime);

            spriteBatch.End();
        }

        public override void UnloadContent()
        {
            // Checks trial mode again as the splash screen goes away.
            Purchasing.CheckTrialMode();

            base.UnloadContent();
        }
    }
}
