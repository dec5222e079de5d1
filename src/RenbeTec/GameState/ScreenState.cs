/*
 * Names five screen states: transitioning on, active, transitioning off, hidden and sticky.
 */
namespace RenbeTec.GameState
{
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
        Sticky,
    }
}
