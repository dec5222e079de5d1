/*
 * Fixes the game's update step to a target rate; for example, 30 gives steps of about 33.3 ms.
 */
using System;
using Microsoft.Xna.Framework;

namespace RenbeTec.GameStateScreens
{
    public class StateManagementGame : Game
    {
        public static void SetRefreshRateToTarget(Game game, int targetFps)
        {
            game.IsFixedTimeStep = true;
            game.TargetElapsedTime = TimeSpan.FromSeconds(1.0 / targetFps);
        }
    }
}
