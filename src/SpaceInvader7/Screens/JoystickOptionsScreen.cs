/*
 * Controller settings menu. One entry switches the joystick mode between digital ("ARCADE") and
 * analog ("ANALOG"), and another shows a fixed help dialog with the button mapping. The toggle
 * updates both the stored option and the live Joystick flag, and saves before relabelling.
 */
using RenbeTec.GameState;
using RenbeTec.GameStateScreens;

namespace SpaceInvader7.Screens
{
    public class JoystickOptionsScreen : GameMenuScreen
    {
        public JoystickOptionsScreen () : base ("Joystick Options")
        {
            var backMenuItem = CreateMenuEntry ("BACK");
            backMenuItem.Selected += OnCancel; 

            var joystickTypeItem = CreateMenuEntry ("Joystick");
            joystickTypeItem.Selected += JoystickTypeMenuEntry_Selected;

            SetJoystickTypeMenuText (joystickTypeItem);

            var xboxControlItem = CreateMenuEntry ("JOYSTICK Controls");
            xboxControlItem.Selected += (s, e) =>
            {
                string help = "X = 1 Player Start\nY = 2 Players Start\nA = Fire\nB = Back/Pause\nLeft Thumbstick = DIRECTION\nD-PAD = DIRECTION";
                // Only the Reject button is requested, relabelled "Back", so the dialog can only
                // be dismissed.
                var dialog = new PhoneMessageBox ("JOYSTICK CONTROLS (GAMESIR/XBOX)", help, MessageBoxButton.Reject);
                dialog.RejectText = "Back";
                ScreenManager.AddScreen (dialog, ControllingPlayer);

            };
        }



        void JoystickTypeMenuEntry_Selected (object sender, PlayerIndexEventArgs e)
        {
            var joystickTypeItem = sender as MenuEntry;

            GameOptions.Instance.JoystickIsDigital = !GameOptions.Instance.JoystickIsDigital;

            // Copies the new mode onto the static Joystick.IsDigital so the component and the
            // stored option hold the same value.
            SpaceInvader7.Components.Joystick.IsDigital = GameOptions.Instance.JoystickIsDigital;

            GameOptions.Save ();

            SetJoystickTypeMenuText (joystickTypeItem);


        }

        void SetJoystickTypeMenuText (MenuEntry joystickTypeItem)
        {
            // The label is read back from GameOptions, so it matches whatever was just saved.
            joystickTypeItem.Text = "Joystick: " + (GameOptions.Instance.JoystickIsDigital ? "ARCADE" : "ANALOG");
        }



    }
}
