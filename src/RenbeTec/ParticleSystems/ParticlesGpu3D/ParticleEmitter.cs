/*
 * Spreads particles evenly in time along the straight path between the previous and current
 * positions, carrying unused time over to the next frame.
 */
using System;
using Microsoft.Xna.Framework;


namespace RenbeTec.ParticleSystems.ParticlesGpu3D
{
    public class ParticleEmitter
    {
        private readonly ParticleSystem particleSystem;
        private readonly float timeBetweenParticles;
        private Vector3 previousPosition;
        private float timeLeftOver;

        public ParticleEmitter(ParticleSystem particleSystem, float particlesPerSecond, Vector3 initialPosition)
        {
            this.particleSystem = particleSystem;
            this.timeBetweenParticles = 1.0f / particlesPerSecond;
            this.previousPosition = initialPosition;
        }

        public void Update(GameTime gameTime, Vector3 newPosition)
        {
            if (gameTime == null)
                throw new ArgumentNullException("gameTime");

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // If frames are 0 we cannot calc velocity
            if (dt > 0)
            {
                // Every particle emitted in a frame gets the same average velocity.
                Vector3 velocity = (newPosition - previousPosition) / dt;

                // At 20 particles per second the interval is 0.05. A leftover of 0.03 and a dt of
                // 0.12 give 0.15 to spend. Particles land 0.02 and 0.07 s into the frame, at mu ≈
                // 0.17 and 0.58. Then 0.05 is left over because the comparison is strict.
                float timeToSpend = timeLeftOver + dt;
                float currentTime = -timeLeftOver;

                while (timeToSpend > this.timeBetweenParticles)
                {
                    currentTime += timeBetweenParticles;
                    timeToSpend -= this.timeBetweenParticles;

                    float mu = currentTime / (dt);

                    Vector3 position = Vector3.Lerp(previousPosition, newPosition, mu);
                    particleSystem.AddParticle(position, velocity);
                }

                this.timeLeftOver = timeToSpend;
            }

            // This is updated even when dt is 0, so the next frame measures motion from here.
            previousPosition = newPosition;
        }
    }
}
