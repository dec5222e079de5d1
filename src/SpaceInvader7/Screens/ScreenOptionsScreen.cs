/*
 * Display options menu. Entries open the brightness, refresh-rate and TV-calibration screens,
 * toggle smoothing in the effect settings, cycle the aspect ratio, and toggle fullscreen through
 * Game1. The toggle and cycle handlers save GameOptions before relabelling their entry from the
 * stored value.
 */
using Microsoft.Xna.Framework;
using System;
using RenbeTec.Rendering;
using RenbeTec.GameState;
using RenbeTec.GameStateScreens;

namespace SpaceInvader7.Screens
{
    public class ScreenOptionsScreen : GameMenuScreen
    {
        public ScreenOptionsScreen () : base ("Screen Options")
        {

            var backMenuItem = CreateMenuEntry ("Back");
            backMenuItem.Selected += OnCancel; 


            var brightnessMenuItem = CreateMenuEntry ("Brightness >");
            brightnessMenuItem.Selected += (s, e) =>
            {
                ScreenManager.AddScreen (new ColorAlphaDialog (), ControllingPlayer);

            };

            var refreshRateMenuItem = CreateMenuEntry ("Refresh Rate >");
            refreshRateMenuItem.Selected += (s, e) =>
            {
                ScreenManager.AddScreen (new RefreshRateScreen (), ControllingPlayer);
            };

            var calibrateEntry = CreateMenuEntry ("TV Calibration >");

            calibrateEntry.Selected += (s, e) =>
            {
                ScreenManager.AddScreen (new TVCalibrationScreen (), ControllingPlayer);
            };

            var aspectEntry = CreateMenuEntry ("Aspect Ratio");
            aspectEntry.Selected += AspectEntry_Selected; 
            // Labels are set at construction so each entry shows its stored value before it is
            // selected.
            SetAspectText (aspectEntry);

            var smoothingEntry = CreateMenuEntry ("Smoothing");
            smoothingEntry.Selected += SmoothingEntry_Selected; 
            SetSmoothingText (smoothingEntry);

            var fullScreenEntry = CreateMenuEntry ("Toggle Fullscreen");

            fullScreenEntry.Selected += (s, e) =>
            {
                (ScreenManager.Game as Game1).ToggleFullScreen ();
            };




        }

        void SmoothingEntry_Selected (object sender, PlayerIndexEventArgs e)
        {
            // The smoothing flag lives in GameOptions.Instance.EffectSettings, not on GameOptions
            // itself.
            GameOptions.Instance.EffectSettings.IsSmoothingEnabled = !GameOptions.Instance.EffectSettings.IsSmoothingEnabled;
            GameOptions.Save ();

            SetSmoothingText (sender as MenuEntry);
        }

        private void SetSmoothingText (MenuEntry smoothingEntry)
        {
            smoothingEntry.Text = "Smoothing: " + (GameOptions.Instance.EffectSettings.IsSmoothingEnabled ? "ON" : "OFF");
        }

        private void AspectEntry_Selected (object sender, PlayerIndexEventArgs e)
        {
            int val = (int)GameOptions.Instance.AspectRatio;
            // Wraps to the next enum value by index. With three values, index 2 becomes (2 + 1) %
            // 3 = 0. This relies on AspectRatio values running consecutively from 0.
            val = (val + 1) % Enum.GetValues (typeof (AspectRatio)).Length;
            GameOptions.Instance.AspectRatio = (AspectRatio)val;
            GameOptions.Save ();

            // The entry is relabelled first, then Game1.SetResolution is called so the saved ratio
            // takes effect.
            SetAspectText (sender as MenuEntry);

            (ScreenManager.Game as Game1).SetResolution ();
        }

        private void SetAspectText (MenuEntry aspectEntry)
        {
            aspectEntry.Text = "Aspect Ratio: " + GameOptions.Instance.AspectRatio.ToString ();
        }



    }
}
