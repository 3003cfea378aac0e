/*
 * Spawns particles at a steady rate along a moving emitter's path, independent of frame rate. Each
 * Update spends the frame's time, plus the remainder carried over from the previous frame, in
 * fixed steps, and places one particle per step between the old and new positions.
 */
using Microsoft.Xna.Framework;

namespace Relativity
{
    public class ParticleEmitter
    {
        #region Private Attributes
        ParticleSystem particleSystem;

        float timeBetweenParticles;
        
        Vector3 previousPosition;

        float timeLeftOver;
        #endregion

        public ParticleEmitter(ParticleSystem particleSystem, float particlesPerSecond, Vector3 initialPosition)
        {
            this.particleSystem = particleSystem;

            // A rate of zero gives an infinite interval, so no particle is ever emitted.
            this.timeBetweenParticles = 1.0f / particlesPerSecond;

            this.previousPosition = initialPosition;
        }

        public void Update(GameTime gameTime, Vector3 newPosition)
        {
            if (gameTime == null)
                throw new System.ArgumentNullException("gameTime");

            float timeElapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (timeElapsed > 0)
            {
                Vector3 newVelocity = (newPosition - previousPosition) / timeElapsed;

                float timeToSpend = timeLeftOver + timeElapsed;

                float currentTime = -timeLeftOver;

                while (timeToSpend > timeBetweenParticles)
                {
                    currentTime += timeBetweenParticles;
                    timeToSpend -= timeBetweenParticles;

                    // mu is the step's fraction of the way through this frame. For example, at 30
                    // per second and a 0.05 s frame with nothing carried over, one particle lands
                    // about 0.67 of the way along, and about 0.017 s carries over.
                    float mu = currentTime / timeElapsed;

                    Vector3 position = Vector3.Lerp(
                        previousPosition, newPosition, mu);

                    particleSystem.AddParticle(position, newVelocity);
                }

                timeLeftOver = timeToSpend;
            }

            previousPosition = newPosition;
        }
    }
}
