/*
 * Volume slider that lets the user hear changes live: on load it enables sound and plays the UFO
 * sound, and every input pass writes the slider value to the master volume. Accept saves the value
 * to the game options; cancel restores the volume captured when the screen was built.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec.GameState;

namespace SpaceInvader7.Screens
{
    public class SoundOptionsScreen : SliderMessageBox
    {
        public SoundOptionsScreen() : base("Volume Control")
        {
            InitialValue = SoundEffect.MasterVolume;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            SoundManager.Enabled = true;
            SoundManager.PlayUfoSound();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
            SoundManager.StopUfoSound();
        }

        protected override void ResetScrollBar()
        {
            base.ResetScrollBar();
            Value = SoundEffect.MasterVolume - 0.03f;
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);
            // Once base.HandleInput has started closing the screen, stop, so the volume set by
            // OnAccepted or OnCancelled is not overwritten.
            if (IsExiting) return;
            SoundEffect.MasterVolume = Value;
        }

        protected override void OnAccepted(PlayerIndexEventArgs e)
        {
            SoundEffect.MasterVolume = Value;
            GameOptions.Instance.MasterVolume = Value;
            GameOptions.Save();
            base.OnAccepted(e);
        }

        protected override void OnCancelled(PlayerIndexEventArgs e)
        {
            SoundEffect.MasterVolume = InitialValue;
            base.OnCancelled(e);
        }
    }
}
