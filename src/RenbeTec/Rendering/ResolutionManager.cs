using System;
using Microsoft.Xna.Framework;

namespace RenbeTec.Rendering
{
    /// <summary>
    /// Maps the game's virtual space (800x480 or 480x800) onto the window. Scale stretches it over the
    /// whole window, ScaleFit keeps its aspect ratio and centres it, ScaleFixed does the same with
    /// whole-pixel steps.
    /// </summary>
    public static class ResolutionManager
    {
        public static Matrix Scale { get; private set; } = Matrix.Identity;
        public static Matrix ScaleFit { get; private set; } = Matrix.Identity;
        public static Matrix ScaleFixed { get; private set; } = Matrix.Identity;
        public static Vector2 VirtualSize { get; private set; } = new Vector2(800, 480);

        public static void SetResolution(int windowWidth, int windowHeight, int virtualWidth, int virtualHeight)
        {
            float scaleX = (float)windowWidth / virtualWidth;
            float scaleY = (float)windowHeight / virtualHeight;
            float fit = Math.Min(scaleX, scaleY);
            float whole = fit >= 1f ? (float)Math.Floor(fit) : fit;

            VirtualSize = new Vector2(virtualWidth, virtualHeight);
            Scale = Matrix.CreateScale(scaleX, scaleY, 1f);
            ScaleFit = Centred(fit, windowWidth, windowHeight, virtualWidth, virtualHeight);
            ScaleFixed = Centred(whole, windowWidth, windowHeight, virtualWidth, virtualHeight);
        }

        private static Matrix Centred(float scale, int windowWidth, int windowHeight, int virtualWidth, int virtualHeight)
        {
            return Matrix.CreateScale(scale, scale, 1f) *
                   Matrix.CreateTranslation((float)Math.Round((windowWidth - virtualWidth * scale) / 2f), (float)Math.Round((windowHeight - virtualHeight * scale) / 2f), 0f);
        }
    }
}
