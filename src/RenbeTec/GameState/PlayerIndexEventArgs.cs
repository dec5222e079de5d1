/*
 * Event data naming the player who triggered an action.
 */
using System;
using Microsoft.Xna.Framework;

namespace RenbeTec.GameState
{
    public class PlayerIndexEventArgs : EventArgs
    {
        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public PlayerIndex PlayerIndex { get; private set; }
    }
}
