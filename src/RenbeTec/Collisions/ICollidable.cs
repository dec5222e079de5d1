/*
 * Declares a contract that exposes a world matrix and a CollisionMesh.
 */
using Microsoft.Xna.Framework;

namespace RenbeTec.Collisions
{
    public interface ICollidable
    {
        Matrix World { get; }
        CollisionMesh CollisionMesh { get; }
    }
}
