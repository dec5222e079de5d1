/*
 * Holds the display effect options, which default to off with the dot-matrix effect, a black burn
 * colour and full alpha, plus three unlock flags for settings groups.
 */
using Microsoft.Xna.Framework;

namespace SpaceInvader7
{
    public class EffectSettings
    {
        public bool IsEffectsEnabled { get; set; }
        public bool IsSmoothingEnabled { get; set; }
        public EffectType EffectType { get; set; } = EffectType.DotMatrix;
        public Color TVBurnColor { get; set; } = Color.Black;
        public float ColorAlpha { get; set; } = 1f;
    }

    public class Unlocks
    {
        public bool GraphicSettings { get; set; }
        public bool EffectSettings { get; set; }
        public bool ScreenSettings { get; set; }
    }
}
