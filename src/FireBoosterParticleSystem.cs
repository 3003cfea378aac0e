/*
 * Settings for the booster fire particle effect, supplied to the ParticleSystem base through
 * InitializeSettings. With zero velocities and gravity the particles stay where they are emitted,
 * and they are faint white that grows from 3–5 to 4–8 in size over about two seconds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Relativity
{
    class FireBoosterParticleSystem : ParticleSystem
    {
        public FireBoosterParticleSystem(Game game, ContentManager content)
            : base(game, content)
        { }


        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "content/particles/boosterfire";
            settings.MaxParticles = 800;

            settings.Duration = TimeSpan.FromSeconds(2.0);

            settings.DurationRandomness = 1.0f;

            settings.MinHorizontalVelocity = 0.0f;
            settings.MaxHorizontalVelocity = 0.0f;

            settings.MinVerticalVelocity = 0.0f;
            settings.MaxVerticalVelocity = 0.0f;

            settings.Gravity = new Vector3(0, 0, 0);

            settings.MinColor = new Color((byte)255, (byte)255, (byte)255, (byte)10);
            settings.MaxColor = new Color((byte)255, (byte)255, (byte)255, (byte)40);

            settings.MinStartSize = 3.0f;
            settings.MaxStartSize = 5.0f;

            settings.MinEndSize = 4.0f;
            settings.MaxEndSize = 8.0f;

            // Source alpha is added onto what is already drawn, so overlapping particles brighten
            // instead of covering each other.
            settings.SourceBlend = Blend.SourceAlpha;
            settings.DestinationBlend = Blend.One;
        }
    }
}
