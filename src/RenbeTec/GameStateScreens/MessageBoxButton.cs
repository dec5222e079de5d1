/*
 * Button flags with the values 1, 2 and 4, so Accept | Reject equals 6.
 */
using System;
using Microsoft.Xna.Framework;

namespace RenbeTec.GameStateScreens
{
    [Flags]
    public enum MessageBoxButton
    {
        None = (1 << 0),
        Accept = (1 << 1),
        Reject = (1 << 2),
    }
}
