/*
 * Menu with BACK followed by every TVMode name in reverse declaration order. Choosing a name
 * stores that mode, saves the options and refreshes GameRegions for the game window.
 */
using System;
using System.Linq;
using RenbeTec.GameState;

namespace SpaceInvader7.Screens
{
    public class TVCalibrationScreen : GameMenuScreen
    {
        public TVCalibrationScreen() : base("TV Calibration")
        {
            CreateMenuEntry("BACK").Selected += OnCancel;

            foreach (var tvMode in Enum.GetNames(typeof(TVMode)).Reverse())
            {
                CreateMenuEntry(tvMode).Selected += TVMode_Selected;
            }
        }

        void TVMode_Selected(object sender, PlayerIndexEventArgs e)
        {
            var menuEntry = sender as MenuEntry;
            // The entry text came from Enum.GetNames, so it parses back to the same mode.
            var selectedMode = (TVMode)Enum.Parse(typeof(TVMode), menuEntry.Text);
            GameOptions.Instance.TVMode = selectedMode;
            GameOptions.Save();
            GameRegions.Refresh(ScreenManager.Game.Window);
        }
    }
}
