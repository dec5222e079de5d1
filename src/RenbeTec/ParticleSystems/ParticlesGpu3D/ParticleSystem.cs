using System;
using Microsoft.Xna.Framework;

namespace RenbeTec.ParticleSystems.ParticlesGpu3D
{
    public class ParticleSystem
    {
        public void AddParticle(Vector3 position, Vector3 velocity) { throw new NotImplementedException(); }
    }
}
