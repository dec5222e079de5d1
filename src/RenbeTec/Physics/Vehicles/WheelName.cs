/*
 * Names four wheel positions, front and back, each left and right.
 */
using Microsoft.Xna.Framework;

namespace RenbeTec.Physics.Vehicles
{
    public enum WheelName
    {
        FrontLeft,
        FrontRight,
        BackLeft,
        BackRight,
    }
}
