/*
 * Names four acceleration modes: none, scalar, end velocity and vector.
 */
namespace RenbeTec.ParticleSystems.Common
{
    public enum AccelerationMode
    {
        None,
        Scalar,
        EndVelocity,
        Vector
    }
}
