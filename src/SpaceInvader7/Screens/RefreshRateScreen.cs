/*
 * Screen for tuning the target refresh rate. INC and DEC change
 * GameOptions.Instance.TargetRefreshRate by STEP_AMOUNT, save it and apply it through
 * StateManagementGame.SetRefreshRateToTarget. Reset restores the default after a confirmation
 * dialog. An FpsComponent measures the actual frame rate, and Draw compares it with the target. It
 * colours the difference line yellow, green or red, then adds explanatory text. After each change
 * UpdateLabels writes the current target into both the INC and DEC labels.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using RenbeTec.Controls;
using RenbeTec.Debugging;
using RenbeTec.GameState;
using RenbeTec.GameStateScreens;
using RenbeTec.Rendering;

namespace SpaceInvader7.Screens
{
    public class RefreshRateScreen : GameMenuScreen
    {
        /// <summary>
        /// Amount added or removed per selection. DEC also uses it as its lower bound.
        /// </summary>
        const int STEP_AMOUNT = 1;
        MenuEntry _inc;
        MenuEntry _dec;

        FpsComponent _fpsComponent;

        public RefreshRateScreen () : base ("Refresh Rate")
        {
            var backMenuItem = CreateMenuEntry ("BACK");
            backMenuItem.Selected += OnCancel; 

            _inc = CreateMenuEntry ("INC");
            _inc.Selected += (s, e) =>
            {
                GameOptions.Instance.TargetRefreshRate += STEP_AMOUNT;
                GameOptions.Save ();

                StateManagementGame.SetRefreshRateToTarget (ScreenManager.Game, GameOptions.Instance.TargetRefreshRate);

                UpdateLabels ();
            };

            _dec = CreateMenuEntry ("DEC");
            _dec.Selected += (s, e) =>
            {
                // DEC applies only while the target is above STEP_AMOUNT. Example: 2 becomes 1,
                // and further selections at 1 do nothing.
                if (GameOptions.Instance.TargetRefreshRate > STEP_AMOUNT)
                {
                    GameOptions.Instance.TargetRefreshRate -= STEP_AMOUNT;
                    GameOptions.Save ();
                    StateManagementGame.SetRefreshRateToTarget (ScreenManager.Game, GameOptions.Instance.TargetRefreshRate);
                    UpdateLabels ();
                }
            };

            var resetMenuItem = CreateMenuEntry ("Reset");
            resetMenuItem.Selected += (s, e) =>
            {
                var dialog = new PhoneMessageBox ("Confirm", "Are you sure you want to\nReset the Refresh Rate to\nthe default value?",
                                                 MessageBoxButton.Accept | MessageBoxButton.Reject);

                dialog.Accepted += (s1, e1) =>
                {
                    // Reset copies TargetRefreshRateDefault, then saves, applies and relabels in
                    // the same order as INC and DEC.
                    GameOptions.Instance.TargetRefreshRate = GameOptions.Instance.TargetRefreshRateDefault;
                    GameOptions.Save ();
                    StateManagementGame.SetRefreshRateToTarget (ScreenManager.Game, GameOptions.Instance.TargetRefreshRate);
                    UpdateLabels ();
                };

                ScreenManager.AddScreen (dialog, ControllingPlayer);

            };
            // Labels are filled at construction so they show the stored target before any change.
            UpdateLabels ();

        }

        public override void LoadContent ()
        {
            // The IsInitialized guard means the component is built and initialized only once, not
            // again on each later content load.
            if (!IsInitialized)
            {

                _fpsComponent = new FpsComponent (ScreenManager.Game)
                {
                    Color = Color.White,
                    BackgroundColor = Color.Transparent
                };
                _fpsComponent.Initialize ();
            }
            base.LoadContent ();
        }

        public override void Update (GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Position is recomputed every frame from the current background bounds, 250 below the
            // title.
            _fpsComponent.Position = new Vector2 (GameRegions.BackgroundBounds.Left, TitleTop + 250);
            _fpsComponent.Update (gameTime);
            base.Update (gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw (GameTime gameTime)
        {
            base.Draw (gameTime);

            // The colour tracks TransitionAlpha so the readout fades in and out with the screen.
            _fpsComponent.Color = new Color (TransitionAlpha, TransitionAlpha, 0);
            _fpsComponent.Draw (gameTime);
            var pos = _fpsComponent.Position + new Vector2 (0, -20);

            var sb = ScreenManager.SpriteBatch;
            var font = ScreenManager.DebugFont;

            // Example: target 60 and measured 58.5 give a delta of 1.50. That is neither good nor
            // bad, so the line stays yellow with no status.
            float deltaFps = Math.Abs (GameOptions.Instance.TargetRefreshRate - _fpsComponent.FpsValue);
            var color = new Color (TransitionAlpha, TransitionAlpha, 0);

            string status = String.Empty;
            // Good is tested first and bad second, so bad wins. A delta of 0.5 while
            // IsRunningSlowly is set draws red "(bad)", and a delta from 1 to 10 stays yellow.
            if (deltaFps < 1f)
            {
                color.R = 0;
                status = "(good)";
            }
            if (gameTime.IsRunningSlowly || deltaFps > 10)
            {
                color = new Color (TransitionAlpha, 0, 0);
                status = "(bad)";
            }
            // scaled debug font as its too small at default
            sb.Begin (SpriteSortMode.Deferred, null, null, null, null, null, ResolutionManager.Scale);
            sb.DrawString (font, string.Format ("Delta: {0:F2} {1}", deltaFps, status), pos, color);

            // draw the explanation text
            color = new Color (TransitionAlpha, TransitionAlpha, TransitionAlpha);
            pos = _fpsComponent.Position + new Vector2 (0, 24);
            sb.DrawString (font, "Allow VSync and choose a Refresh Rate to most\nclosely match that of your TV / Screen Hz rate.\n\nSkipping frames is bad and means your Refresh\nRate should be reduced.", pos, color);
            // One Begin/End pair covers both strings, so both use the same scaled transform.
            sb.End ();



        }

        /// <summary>
        /// Both entries show the same current target, so whichever one is highlighted displays the
        /// value.
        /// </summary>
        private void UpdateLabels ()
        {
            _inc.Text = string.Format ("INC: {0}", GameOptions.Instance.TargetRefreshRate);
            _dec.Text = string.Format ("DEC: {0}", GameOptions.Instance.TargetRefreshRate);
        }
    }
}
