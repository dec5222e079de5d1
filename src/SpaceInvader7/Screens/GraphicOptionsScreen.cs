/*
 * Builds the graphic settings menu. Three entries toggle boolean options on the shared
 * GameOptions.Instance, save them with GameOptions.Save and relabel themselves from the stored
 * value. Two more entries open the effect and screen sub-screens. In free mode each sub-screen
 * stays locked until its unlock flag is set, and selecting it instead pushes an unlock dialog.
 * Accepting that dialog only raises a global rewarded-ad request. Every toggle handler works in
 * the same order: flip the option, save, then rebuild the label from GameOptions.
 */
using Microsoft.Xna.Framework;
using RenbeTec.GameState;
using RenbeTec.GameStateScreens;

namespace SpaceInvader7.Screens
{
    public class GraphicOptionsScreen : GameMenuScreen
    {

        public GraphicOptionsScreen () : base ("Graphic Options")
        {

            // Back is created before the other entries and reuses the base cancel handler to leave
            // the screen.
            var backMenuItem = CreateMenuEntry ("Back");
            backMenuItem.Selected += OnCancel; 

            MenuEntry colorMenuItem = CreateMenuEntry ("Color");
            colorMenuItem.Selected += ColorMenuItem_Selected;
            // The constructor text "Color" is replaced at once from the stored value, so the entry
            // shows ON or OFF before it is ever selected.
            SetColorMenuItemText (colorMenuItem);

            MenuEntry background = CreateMenuEntry ("Background");
            background.Selected += BackgroundMenuItem_Selected;
            SetBackgroundMenuItemText (background);

            MenuEntry cabinetEntry = CreateMenuEntry ("Cabinet");
            cabinetEntry.Selected += CabinetMenuItem_Selected;
            SetCabinetMenuItemText (cabinetEntry);

            // Effect Settings

            MenuEntry effectEntry = CreateMenuEntry ("Effects >");
            effectEntry.Selected += (s, e) =>
            {
                // The lock is checked on each selection, not only at construction, so once the
                // unlock flag becomes true the next selection opens the screen directly.
                if (Purchasing.IsFreeMode && !GameOptions.Instance.Unlocks.EffectSettings)
                {
                    var dialog = Purchasing.CreateUnlockDialog ("Effect Settings");
                    dialog.Accepted += (s1, e1) =>
                    {
                        // Accepting only requests the ad. No unlock flag is set here, so the
                        // screen opens only on a later selection that finds the flag true.
                        GlobalEvents.OnRequestRewardedAdEffectSettings ();
                    };
                    ScreenManager.AddScreen (dialog, ControllingPlayer);
                    return;
                }

                (s as MenuEntry).Color = Color.White;
                ScreenManager.AddScreen (new EffectOptionsScreen (), ControllingPlayer);
            };

            // The accent colour marks the entry as locked when the menu is built. The handler
            // resets it to white once it opens the sub-screen.
            if (Purchasing.IsFreeMode && !GameOptions.Instance.Unlocks.EffectSettings)
            {
                effectEntry.Color = SpriteSheet.ColorAccent;
            }

            // Screen Settings

            MenuEntry screenSettingsEntry = CreateMenuEntry ("Screen >");
            screenSettingsEntry.Selected += (s, e) =>
            {
                if (Purchasing.IsFreeMode && !GameOptions.Instance.Unlocks.ScreenSettings)
                {
                    var dialog = Purchasing.CreateUnlockDialog ("Screen Settings");
                    dialog.Accepted += (s1, e1) =>
                    {
                        GlobalEvents.OnRequestRewardedAdScreenSettings ();
                    };
                    ScreenManager.AddScreen (dialog, ControllingPlayer);
                    return;
                }

                (s as MenuEntry).Color = Color.White;
                ScreenManager.AddScreen (new ScreenOptionsScreen (), ControllingPlayer);
            };

            if (Purchasing.IsFreeMode && !GameOptions.Instance.Unlocks.ScreenSettings)
            {
                screenSettingsEntry.Color = SpriteSheet.ColorAccent;
            }


        }

        /// <summary>
        /// Example: ShowCabinet true becomes false, is saved, and the label becomes "Show Cabinet:
        /// OFF".
        /// </summary>
        void CabinetMenuItem_Selected (object sender, PlayerIndexEventArgs e)
        {
            var cabinetEntry = sender as MenuEntry;

            // Saving follows the flip so the stored file holds the new value. The label is rebuilt
            // last from GameOptions rather than from a local copy.
            GameOptions.Instance.ShowCabinet = !GameOptions.Instance.ShowCabinet;
            GameOptions.Save ();

            SetCabinetMenuItemText (cabinetEntry);
        }

        void SetCabinetMenuItemText (MenuEntry cabinetEntry)
        {
            cabinetEntry.Text = "Show Cabinet: " + (GameOptions.Instance.ShowCabinet ? "ON" : "OFF");
        }

        /// <summary>
        /// Same flip, save and relabel order as the cabinet toggle, applied to HasColor.
        /// </summary>
        void ColorMenuItem_Selected (object sender, PlayerIndexEventArgs e)
        {
            var colorEntry = sender as MenuEntry;

            GameOptions.Instance.HasColor = !GameOptions.Instance.HasColor;
            GameOptions.Save ();

            SetColorMenuItemText (colorEntry);
        }



        void SetColorMenuItemText (MenuEntry colorEntry)
        {
            colorEntry.Text = "Color: " + (GameOptions.Instance.HasColor ? "ON" : "OFF");
        }

        void BackgroundMenuItem_Selected (object sender, PlayerIndexEventArgs e)
        {
            var background = sender as MenuEntry;

            // Same flip, save and relabel order, applied to ShowBackground.
            GameOptions.Instance.ShowBackground = !GameOptions.Instance.ShowBackground;
            GameOptions.Save ();

            SetBackgroundMenuItemText (background);

        }

        void SetBackgroundMenuItemText (MenuEntry background)
        {
            background.Text = "Background: " + (GameOptions.Instance.ShowBackground ? "ON" : "OFF");

        }




    }
}
