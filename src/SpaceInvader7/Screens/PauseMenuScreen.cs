/*
 * Pause menu shown over gameplay. The constructor adds no entries. CreateMenuEntries builds them
 * from whether a GameplayScreen has a game in progress and from the trial and free purchasing
 * modes. Update rebuilds the menu whenever Purchasing.IsGuideVisible goes from true to false.
 * Because the flag starts true, the first Update with the guide hidden builds the first entries.
 * Resuming through the menu entry or through cancel hands the controlling player back to the
 * gameplay screen. Loading and unloading raise global events, and unloading also re-checks trial
 * mode.
 */
using Microsoft.Xna.Framework;
using RenbeTec.GameState;
using RenbeTec.GameStateScreens;

namespace SpaceInvader7.Screens
{
    public class PauseMenuScreen : GameMenuScreen
    {
        /// <summary>
        /// Starts true so the first Update that finds the guide hidden builds the entries.
        /// </summary>
        bool _wasGuideVisible = true;

        public PauseMenuScreen () : base ("Paused")
        {
            FadeSpeed = 3f;
            FadeOpacity = 4f;
        }

        public override void LoadContent ()
        {
            GlobalEvents.OnPauseMenuScreenLoaded ();
            SoundManager.PlayExpiredSound ();
            base.LoadContent ();
        }

        public override void UnloadContent ()
        {
            GlobalEvents.OnPauseMenuScreenUnloaded ();
            Purchasing.CheckTrialMode ();
            base.UnloadContent ();
        }

        void CreateMenuEntries ()
        {
            // Clears first because this runs again each time the guide closes; without it every
            // entry would appear twice.
            MenuEntries.Clear ();
            var gameplayScreen = ScreenManager.GetScreen<GameplayScreen> ();
            // gameplayScreen can be null. isGameInProgress is captured once here, so every handler
            // below acts on the state at build time, not at selection time.
            bool isGameInProgress = (gameplayScreen != null) && gameplayScreen.GameInProgress;

            string backText = isGameInProgress ? "Return to game" : "Back";
            var resumeMenuItem = CreateMenuEntry (backText);
            resumeMenuItem.Selected += (s, e) =>
            {
                if (gameplayScreen != null)
                {
                    // Hands control of the game to whichever player chose to resume.
                    gameplayScreen.ControllingPlayer = e.PlayerIndex;
                }
                ExitScreen ();
                // Resumes only if a game was running when the menu was built; otherwise the entry
                // just closes the menu. isGameInProgress being true implies gameplayScreen is not
                // null.
                if (isGameInProgress)
                {
                    gameplayScreen.ResumeGame ();
                }
            };

            // The unlock entry exists only in trial or free mode; accepting its dialog calls
            // Purchasing.InsertCoin.
            if (Purchasing.IsTrialMode || Purchasing.IsFreeMode)
            {
                var unlockMenuItem = CreateMenuEntry ("Unlock full game >");
                unlockMenuItem.Selected += (s, e) =>
                {
                    var dialog = Purchasing.CreateInsertCoinDialog ();
                    dialog.Accepted += (s1, e1) =>
                    {
                        Purchasing.InsertCoin ();
                    };
                    ScreenManager.AddScreen (dialog, ControllingPlayer);
                };
            }
                
            var challengeMenu = CreateMenuEntry ("Challenge Friends >");
            challengeMenu.Selected += (s, e) => ScreenManager.AddScreen (new ChallengeScreen (gameplayScreen), ControllingPlayer);

            var gameOptionsMenu = CreateMenuEntry ("GAME OPTIONS >");
            gameOptionsMenu.Selected += (s, e) => ScreenManager.AddScreen (new GameOptionsScreen (), ControllingPlayer);

            if (isGameInProgress)
            {
                var quitMenu = CreateMenuEntry ("Quit game");
                quitMenu.Selected += (s, e) =>
                {
                    // Needs both Accept and Reject. Only Accept ends the game; Reject just closes
                    // the dialog.
                    var msg = new PhoneMessageBox ("Confirm", "Are you sure you\nwant to Quit the game?", MessageBoxButton.Accept | MessageBoxButton.Reject);
                    msg.Padding *= 2;
                    msg.Accepted += (s1, e1) =>
                    {
                        // Order matters: end the game, close this menu, then open the splash
                        // screen with no controlling player so any player can use it.
                        gameplayScreen.EndGame ();
                        ExitScreen ();
                        ScreenManager.AddScreen (new SplashScreen (), null);
                    };
                    ScreenManager.AddScreen (msg, ControllingPlayer);
                };
            }

            var saveMenu = CreateMenuEntry ("Save and Quit App");
            saveMenu.Selected += (s, e) =>
            {
                PhoneMessageBox msg = new PhoneMessageBox ("Confirm", "Are you sure you want to\nSave and Quit the App?\n\nResume any time you like!", MessageBoxButton.Accept | MessageBoxButton.Reject);
                msg.Padding *= 2;
                msg.Accepted += (s1, e1) =>
                {
                    ScreenManager.Game.Exit ();
                };

                // Re-checks trial mode at selection time, so the branch below uses the current
                // mode rather than the one from menu build time.
                Purchasing.CheckTrialMode ();
                // In trial or free mode the exit-trial dialog comes first. Accepting it calls
                // InsertCoin, and cancelling falls through to the same quit confirmation, msg.
                // Outside these modes msg is shown directly.
                if (Purchasing.IsTrialMode || Purchasing.IsFreeMode)
                {
                    var dialog = Purchasing.CreateExitTrialAppDialog ();
                    dialog.Accepted += (s1, e1) =>
                    {
                        Purchasing.InsertCoin ();
                    };
                    dialog.Cancelled += (s1, e1) =>
                    {
                        ScreenManager.AddScreen (msg, ControllingPlayer);
                    };

                    ScreenManager.AddScreen (dialog, ControllingPlayer);
                    return;
                }

                ScreenManager.AddScreen (msg, ControllingPlayer);
            };

            if (Purchasing.IsFreeMode)
            {
                MenuEntry getLifeMenu = CreateMenuEntry ("Get Extra Life!");
                getLifeMenu.Selected += (s, e) =>
                {
                    PhoneMessageBox dialog = new PhoneMessageBox ("Get Extra Life!", "Watch a sponsored video and\n get a free extra life!\n\nSee it now?",
                        MessageBoxButton.Accept | MessageBoxButton.Reject) { AcceptText = "OK", RejectText = "Maybe later" };
                    dialog.Accepted += (s1, e1) =>
                    {
                        GlobalEvents.OnRequestRewardedAdExtraLife ();
                    };
                    ScreenManager.AddScreen (dialog, ControllingPlayer);
                };
                // In free mode the method stops here, so "OTHER GAMES >>" is added only when free
                // mode is off.
                return;

            }

            MenuEntry otherGamesMenu = CreateMenuEntry ("OTHER GAMES >>");
            otherGamesMenu.Selected += (s, e) =>
            {
                Purchasing.ShowOtherGames ();
            };





        }

        /// <summary>
        /// Unlike the resume entry, cancel resumes the gameplay screen whenever one exists, whether
        /// or not a game was in progress.
        /// </summary>
        protected override void OnCancel (PlayerIndex playerIndex)
        {
            var gameplayScreen = ScreenManager.GetScreen<GameplayScreen> ();

            if (gameplayScreen != null)
            {
                gameplayScreen.ControllingPlayer = playerIndex;
                gameplayScreen.ResumeGame ();
            }

            base.OnCancel (playerIndex);
        }

        public override void Update (GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Edge detection: the rebuild runs once, on the frame the guide changes from visible
            // to hidden, not on every frame it stays hidden.
            if (_wasGuideVisible && !Purchasing.IsGuideVisible)
            {
                Purchasing.CheckTrialMode ();
                CreateMenuEntries (); //refresh this menu
            }

            _wasGuideVisible = Purchasing.IsGuideVisible;
            base.Update (gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }








    }
}
