/*
 * Names four wheel positions and fixes a Gravity constant of 9.8.
 */
namespace RenbeTec.Physics
{
    public enum WheelName
    {
        FrontLeft,
        FrontRight,
        BackLeft,
        BackRight,
    }

    public static class WorldValues
    {
        public const float Gravity = 9.8f;
    }
}
