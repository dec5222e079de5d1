/*
 * Names two choices, Color and NoColor.
 */
using RenbeTec;

namespace SpaceInvader7
{
    public enum ColorType
    {
        Color,
        NoColor
    }
}
