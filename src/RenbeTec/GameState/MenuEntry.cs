/*
 * Holds a menu line's text and colour and raises Selected when MenuScreen activates the entry.
 */
using System;
using Microsoft.Xna.Framework;

namespace RenbeTec.GameState
{
    public class MenuEntry
    {
        public event EventHandler<PlayerIndexEventArgs> Selected;

        public string Text { get; set; }
        /// <summary>
        /// MenuScreen shows White entries in yellow when selected and keeps any other colour as
        /// set.
        /// </summary>
        public Color Color { get; set; } = Color.White;

        public MenuEntry(string text)
        {
            Text = text;
        }

        /// <summary>
        /// Called by MenuScreen for keyboard, pad and tap selection, passing the player who
        /// selected.
        /// </summary>
        protected internal virtual void OnSelectEntry(PlayerIndex playerIndex)
        {
            Selected?.Invoke(this, new PlayerIndexEventArgs(playerIndex));
        }
    }
}
