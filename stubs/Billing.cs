/*
 * Stand-in for the app store's billing service. There is no store here: the full game is never
 * purchased, so the game always runs in trial mode.
 */
namespace Billing
{
    public static class Store
    {
        public static bool IsFullGamePurchased()
        {
            return false;
        }
    }
}
