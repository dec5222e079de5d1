/*
 * Names three screen effects, and TV modes spaced 15 apart from 0 to 75.
 */
namespace SpaceInvader7
{
    public enum EffectType
    {
        DotMatrix,
        LinesHoriz,
        LinesVert
    }

    public enum TVMode
    {
        Full = 0,
        Mode1 = 15,
        Mode2 = 30,
        Mode3 = 45,
        Mode4 = 60,
        Mode5 = 75
    }
}
