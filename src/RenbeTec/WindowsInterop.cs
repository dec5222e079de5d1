/*
 * Reads the current display refresh rate through the user32 EnumDisplaySettings call, then either
 * sets a game's target frame rate from it or returns it with a floor. DEVMODE is passed by
 * reference so the native call can fill it in.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace RenbeTec
{
    public static class WindowsInterop
    {
        /// <summary>
        /// Field order and sizes must match the native layout for marshalling; the two strings are
        /// laid out inline as fixed 32-character buffers.
        /// </summary>
        public struct DEVMODE
        {
            private const int CCHDEVICENAME = 32;
            private const int CCHFORMNAME = 32;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
            public string dmDeviceName;
            public Int16 dmSpecVersion;
            public Int16 dmDriverVersion;
            public Int16 dmSize;
            public Int16 dmDriverExtra;
            public Int32 dmFields;
            public Int32 dmPositionX;
            public Int32 dmPositionY;
            public ScreenOrientation dmDisplayOrientation;
            public Int32 dmDisplayFixedOutput;
            public Int16 dmColor;
            public Int16 dmDuplex;
            public Int16 dmYResolution;
            public Int16 dmTTOption;
            public Int16 dmCollate;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)]
            public string dmFormName;
            public Int16 dmLogPixels;
            public Int32 dmBitsPerPel;
            public Int32 dmPelsWidth;
            public Int32 dmPelsHeight;
            public Int32 dmDisplayFlags;
            public Int32 dmDisplayFrequency;
            public Int32 dmICMMethod;
            public Int32 dmICMIntent;
            public Int32 dmMediaType;
            public Int32 dmDitherType;
            public Int32 dmReserved1;
            public Int32 dmReserved2;
            public Int32 dmPanningWidth;
            public Int32 dmPanningHeight;
        }

        public enum ScreenOrientation : int
        {
            Landscape = 0,  //  DMDO_DEFAULT = 0
            Portrait = 1,   //  DMDO_90 = 1
        }

        private const int ENUM_CURRENT_SETTINGS = -1;
        private const int ENUM_REGISTRY_SETTINGS = -2;

        [DllImport("user32.dll")]
        public static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

        /// <summary>
        /// Falls back to defaultFps only if the native call throws. A reported frequency of 20 or
        /// less becomes 60, and the result is then raised to at least 60; for example, 144 stays
        /// 144 and 50 becomes 60. The call's return value is ignored, so if it fails without
        /// throwing, the frequency reads as 0 and 60 is used.
        /// </summary>
        public static void TrySetTargetFps(Microsoft.Xna.Framework.Game game, int defaultFps)
        {
            int targetFps = defaultFps;

            try
            {
                DEVMODE devMode = new DEVMODE();
                WindowsInterop.EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref devMode);
                targetFps = devMode.dmDisplayFrequency > 20 ? devMode.dmDisplayFrequency : 60;
            }
            catch (Exception)
            {
                // Leaves the device with a targetFps we inited.
            }

            targetFps = Math.Max(targetFps, 60);
            RenbeTec.GameStateScreens.StateManagementGame.SetRefreshRateToTarget(game, targetFps);
        }

        /// <summary>
        /// Returns the larger of the reported frequency and minFps, for example 75 with a floor of
        /// 60 gives 75. If the call throws, minFps is returned.
        /// </summary>
        public static int GetScreenFps(int minFps)
        {
            try
            {
                DEVMODE devMode = new DEVMODE();
                WindowsInterop.EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref devMode);
                return Math.Max(devMode.dmDisplayFrequency, minFps);
            }
            catch (Exception)
            {
            }
            return minFps;
        }
    }
}
