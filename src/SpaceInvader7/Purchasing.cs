/*
 * Keeps the trial, free and full-version state in static members, derives the credits text and
 * colour shown on screen from it, and builds the message boxes for trial, unlock and purchase
 * prompts. CheckTrialMode asks the store whether the full game is owned. Leaving trial mode adds a
 * thank-you dialog to the ScreenManager passed to Initialize, so Initialize has to run first.
 * TrialTime counts up toward MaxTrialTime, and while trial mode is on it rewrites CreditsInfo as a
 * three-digit countdown. Links open through an Android view intent.
 */
using System;
using Microsoft.Xna.Framework;
using SpaceInvader7.Components;
using RenbeTec.GameState;
using RenbeTec.GameStateScreens;
using SpaceInvader7.Screens;

namespace SpaceInvader7
{
    public static class Purchasing
    {
        /// <summary>
        /// Set by Initialize and used only to show the thank-you dialog.
        /// </summary>
        private static ScreenManager _screenManager;

        private static bool _isFreeMode = false;
        private static bool _isTrialMode = false;
        private static float _trialTime = 0;
        private static Color _creditsColor = SpriteSheet.ColorMain;

        /// <summary>
        /// Text shown in the credits slot; the IsTrialMode, IsFreeMode and TrialTime setters
        /// rewrite it.
        /// </summary>
        public static string CreditsInfo { get; set; } = "FULL";

        private const string OTHER_GAMES_URL = "https://garletec.itch.io";

        public static string StoreUrlReview =
            "https://play.google.com/store/apps/details?id=com.garletec.spaceinvader7&referrer=utm_source%3Dgamereview";

        public static string StoreUrlInsertCoin =
            "https://play.google.com/store/apps/details?id=com.garletec.spaceinvader7&referrer=utm_source%3Dinsertcoin";

        public static string StoreChallengeUrl =
            "https://play.google.com/store/apps/details?id=com.garletec.spaceinvader7&referrer=utm_source%3Dchallenge";

        /// <summary>
        /// Serves both as the credits text in trial mode and as the numeric format string for the
        /// countdown.
        /// </summary>
        public const string RobotCredit = "000";
        /// <summary>
        /// TrialExpired turns true once TrialTime reaches this value: 60 * 6 = 360.
        /// </summary>
        public const float MaxTrialTime = 60 * 6;
        public const int MaxTrials = 5;
        /// <summary>
        /// TrialsRemaining is MaxTrials minus this, e.g. 2 used leaves 3.
        /// </summary>
        public static int NumTrials = 0;

        /// <summary>
        /// Called after the backing field is updated, with the old and the new value; only a switch
        /// out of trial mode shows the dialog and plays the coin sound.
        /// </summary>
        private static void OnTrialModeChanged(bool previousTrialMode, bool currentTrialMode)
        {
            if (previousTrialMode)
            {
                var thankYouDialog = new PhoneMessageBox("Coin inserted successfully!",
                    "Thank you for your payment!\n\n" +
                    "I hope you enjoy playing the full\n" +
                    "version and look for other\n" +
                    "*legends of the arcade* titles.",
                    MessageBoxButton.Accept)
                {
                    AcceptText = "CONTINUE"
                };
                _screenManager.AddScreen(thankYouDialog, PlayerIndex.One);
                SoundManager.PlayCoinInsertedSound();
            }
        }

        /// <summary>
        /// These factories only build a dialog; the caller adds it to a screen and handles its
        /// Accept and Reject results. The remaining-trial count is fixed into the text when the
        /// dialog is built.
        /// </summary>
        public static PhoneMessageBox CreateTrialExpiredDialog()
        {
            var timeExpiredDialog = new PhoneMessageBox("Insert Coin",
                "Your trial session has ended.\n\n" +
                "Please insert coin to unlock\n" +
                "the full version and continue\n" +
                $"this game. ({TrialsRemaining} trials left).",
                MessageBoxButton.Accept | MessageBoxButton.Reject)
            {
                AcceptText = "INSERT COIN!",
                RejectText = "Not now"
            };
            // Vector2 is a struct, so the padding is copied, reduced by 8 on X and assigned back.
            Vector2 padding = timeExpiredDialog.Padding;
            padding.X -= 8;
            timeExpiredDialog.Padding = padding;
            return timeExpiredDialog;
        }

        public static PhoneMessageBox CreateExceededTrialsDialog()
        {
            var timeExpiredDialog = new PhoneMessageBox("INSERT COIN",
                "Your trial credit is empty\n" +
                "and there are no more free\n" +
                "trials available.\n" +
                "Please insert coin to continue.",
                MessageBoxButton.Accept | MessageBoxButton.Reject)
            {
                AcceptText = "INSERT COIN!",
                RejectText = "No THANKS"
            };

            return timeExpiredDialog;
        }

        public static PhoneMessageBox CreateOnePlayerTrialStartDialog()
        {
            var dialog = new PhoneMessageBox($"Begin Trial ({TrialsRemaining} remaining)",
                "This trial is time limited and will\n" +
                "end when your credit runs out.\n\n" +
                "Explore Graphics, Screen and\n" +
                "effects to change the look.\n\n" +
                "Save and Quit App to resume\n" +
                "your game any time.\n\n" +
                "Please insert coin to unlock the\n" +
                "full unlimited version.",
                MessageBoxButton.Accept | MessageBoxButton.Reject)
            {
                AcceptText = "Continue Trial",
                RejectText = "Back"
            };
            // Same copy, adjust and assign step, with a 15-unit reduction on X.
            Vector2 padding = dialog.Padding;
            padding.X -= 15;
            dialog.Padding = padding;
            return dialog;
        }

        public static PhoneMessageBox CreateTwoPlayerTrialStartDialog()
        {
            var dialog = new PhoneMessageBox("A COIN IS RECOMMENDED.",
                "A coin should be inserted to enjoy\n" +
                "2 player games.\n\n" +
                "Please insert coin so player<2>\n" +
                "has time to play.",
                MessageBoxButton.Accept)
            {
                AcceptText = "Continue Trial",
                RejectText = "Cancel"
            };
            Vector2 padding = dialog.Padding;
            padding.X -= 15;
            dialog.Padding = padding;
            return dialog;
        }

        public static PhoneMessageBox CreateInsertCoinDialog()
        {
            return new PhoneMessageBox("The #1 Space Invaders remaster",
                "The full version supports:\n\n" +
                " - Highscoring & 2 Player Games\n" +
                " - Crisp graphics and effects\n" +
                " - Friend Challenges\n" +
                " - Portrait or landscape mode\n" +
                " - Game Controllers\n" +
                " - No ads or permissions\n" +
                " - unlimited play.........forever!\n\n" +
                "Would you like to Proceed to\n" +
                "the marketplace now?",
                MessageBoxButton.Accept | MessageBoxButton.Reject)
            {
                AcceptText = "Of course!",
                RejectText = "Not just yet"
            };
        }

        public static PhoneMessageBox CreateExitTrialAppDialog()
        {
            return new PhoneMessageBox("The #1 Space Invaders remaster",
            "Thank you for playing.\n" +
            "The full version supports:\n\n" +
            " - Highscoring & 2 Player Games\n" +
            " - Crisp graphics and effects\n" +
            " - Friend Challenges\n" +
            " - Portrait or landscape mode\n" +
            " - Game Controllers\n" +
            " - No ads or permissions\n" +
            " - unlimited play.........forever!",
            MessageBoxButton.Accept | MessageBoxButton.Reject)
            {
                AcceptText = "Insert coin!",
                RejectText = "Not yet"
            };
        }

        /// <summary>
        /// unlockType is inserted verbatim into both the title and the body.
        /// </summary>
        public static PhoneMessageBox CreateUnlockDialog(string unlockType)
        {
            return new PhoneMessageBox($"Unlock {unlockType}",
                $"{unlockType} is currently\n" +
                "locked.\n\n" +
                "You can watch a sponsored\n" +
                "video to unlock this content.\n\n" +
                "Watch video now?",
                MessageBoxButton.Accept | MessageBoxButton.Reject)
            {
                AcceptText = "OK",
                RejectText = "Maybe later"
            };
        }


        public static void CheckTrialMode()
        {
            // Goes through the IsTrialMode setter, so a change fires OnTrialModeChanged, and
            // CreditsInfo is refreshed even when nothing changed.
            IsTrialMode = !Billing.Store.IsFullGamePurchased();
        }

        public static void Initialize(ScreenManager screenManager)
        {
            _screenManager = screenManager;
        }

        public static int TrialsRemaining => MaxTrials - NumTrials;

        public static bool IsTrialMode
        {
            get => _isTrialMode;
            set
            {
                // The change hook runs only on an actual change and after the field is updated, so
                // !_isTrialMode is the previous value.
                if (value != _isTrialMode)
                {
                    _isTrialMode = value;
                    OnTrialModeChanged(!_isTrialMode, _isTrialMode);
                }

                // CreditsInfo is rewritten on every assignment. In trial mode it shows the
                // placeholder until TrialTime is next set; outside trial mode it follows
                // IsFreeMode.
                if (value)
                {
                    CreditsInfo = RobotCredit;
                }
                else
                {
                    CreditsInfo = IsFreeMode ? "FREE" : "FULL";
                }
            }
        }

        public static bool IsFreeMode
        {
            get => _isFreeMode;
            set
            {
                // Mirrors the IsTrialMode logic from the other side, so whichever setter ran last
                // decides the text. For example, setting IsFreeMode to true during a trial shows
                // FREE until TrialTime is set again.
                _isFreeMode = value;
                if (value)
                {
                    CreditsInfo = "FREE";
                }
                else
                {
                    CreditsInfo = IsTrialMode ? RobotCredit : "FULL";
                }
            }
        }

        /// <summary>
        /// True from 360 onward, the limit itself included.
        /// </summary>
        public static bool TrialExpired => _trialTime >= MaxTrialTime;
        public static float TrialTime
        {
            get => _trialTime;
            set
            {
                _trialTime = value;
                if (IsTrialMode)
                {
                    // Formats the time left, rounded, with at least three digits. Example:
                    // TrialTime 12.4 leaves 347.6, shown as 348; TrialTime 355 leaves 5, shown as
                    // 005.
                    CreditsInfo = (MaxTrialTime - _trialTime).ToString(RobotCredit);
                }
            }
        }

        public static Color CreditsColor
        {
            get
            {
                // Switches to the accent colour only in trial mode, for the last 20 of the 360,
                // i.e. once TrialTime passes 340.
                if (IsTrialMode && TrialTime > MaxTrialTime - 20.0f)
                {
                    return SpriteSheet.ColorAccent;
                }
                return SpriteSheet.ColorMain;
            }
        }

        public static void ShowReviewPage()
        {
            Purchasing.ShowUrl(StoreUrlReview);
        }

        public static void InsertCoin()
        {
            Purchasing.ShowUrl(StoreUrlInsertCoin);
        }

        public static async void ShowUrl(string url)
        {
            // Builds an Android view intent for the link and starts it from the game's activity,
            // leaving the system to choose the app that opens it; with no await in the body, the
            // method runs to completion synchronously.
            var uri = Android.Net.Uri.Parse(url);
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, uri);
            Microsoft.Xna.Framework.Game.Activity.StartActivity(intent);
        }

        public static void ShowOtherGames()
        {
            ShowUrl(OTHER_GAMES_URL);
        }

        /// <summary>
        /// Always false here.
        /// </summary>
        public static bool IsGuideVisible => false;
    }
}
