using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace RenbeTec.ParticleSystems.ParticlesGpu3D
{
    /// <summary>
    /// Receives the particles that emitters add, each with the position and velocity it started with.
    /// </summary>
    public class ParticleSystem
    {
        public readonly List<Particle> Particles = new List<Particle>();

        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            Particles.Add(new Particle { Position = position, Velocity = velocity });
        }
    }

    public struct Particle
    {
        public Vector3 Position;
        public Vector3 Velocity;
    }
}
