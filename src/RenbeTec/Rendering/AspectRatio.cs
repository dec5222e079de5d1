/*
 * Names three aspect ratio modes: Stretch, Pixel and Fit.
 */
using Microsoft.Xna.Framework.Graphics;

namespace RenbeTec.Rendering
{
    public enum AspectRatio
    {
        Stretch,
        Pixel,
        Fit
    }
}
