/*
 * Message box used across the game's screens. It sets a 32 by 32 padding, marks itself as not
 * serializable, and plays a sound when its content loads. Callers such as the pause menu double
 * the padding after construction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec.GameStateScreens;

namespace SpaceInvader7.Screens
{
    public class PhoneMessageBox : MessageBoxScreen
    {

        public PhoneMessageBox (string title, string message, MessageBoxButton buttons) : base (title, message, buttons)
        {
            IsSerializable = false;
            Padding = new Vector2 (32f, 32f);

        }

        public override void LoadContent ()
        {
            SoundManager.PlayExpiredSound ();
            base.LoadContent ();
        }
    }
}
