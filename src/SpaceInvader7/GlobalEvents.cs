/*
 * Static events that let gameplay, menus and rewarded-ad requests signal one another without
 * holding direct references. Each On method raises its event and does nothing when no handler is
 * subscribed. Handlers stay referenced by these static events until they are removed.
 */
using System;

namespace SpaceInvader7
{
    public static class GlobalEvents
    {
        public static event Action<bool> LevelEnded;
        /// <summary>
        /// Handlers run synchronously on the caller's thread, in the order they subscribed, and
        /// each receives the flag unchanged.
        /// </summary>
        public static void OnLevelEnded(bool clearedAllScreens)
        {
            LevelEnded?.Invoke(clearedAllScreens);
        }

        public static event Action PauseMenuScreenLoaded;
        public static void OnPauseMenuScreenLoaded()
        {
            PauseMenuScreenLoaded?.Invoke();
        }

        public static event Action PauseMenuScreenUnloaded;
        public static void OnPauseMenuScreenUnloaded()
        {
            PauseMenuScreenUnloaded?.Invoke();
        }

        public static event Action RequestRewardedAdExtraLife;
        public static void OnRequestRewardedAdExtraLife()
        {
            RequestRewardedAdExtraLife?.Invoke();
        }

        public static event Action RequestRewardedAdGraphicSettings;
        public static void OnRequestRewardedAdGraphicSettings()
        {
            RequestRewardedAdGraphicSettings?.Invoke();
        }

        public static event Action RequestRewardedAdEffectSettings;
        public static void OnRequestRewardedAdEffectSettings()
        {
            RequestRewardedAdEffectSettings?.Invoke();
        }

        public static event Action RequestRewardedAdScreenSettings;
        public static void OnRequestRewardedAdScreenSettings()
        {
            RequestRewardedAdScreenSettings?.Invoke();
        }
    }
}
