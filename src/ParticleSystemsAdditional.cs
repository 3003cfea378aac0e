/*
 * Defines two ParticleSystem subclasses that pass the game and content manager straight to the
 * base constructor and differ only in the ParticleSettings values they fill in through their
 * InitializeSettings overrides. One gives small blue-to-white sparkles that rise under an upward
 * gravity. The other gives grey-to-white smoke puffs that spread out, sink slowly, spin and grow
 * as they age.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Relativity
{
    /// <summary>
    /// Sparkle effect: the only velocity range it sets is vertical (1 to 5), and the colours run
    /// from pure blue to white.
    /// </summary>
    class HabitableParticleSystem : ParticleSystem
    {
        public HabitableParticleSystem(Game game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "content/particles/sparkle";

            settings.MaxParticles = 1000;

            settings.Duration = TimeSpan.FromSeconds(3);

            settings.DurationRandomness = 1;

            // Both horizontal bounds are zero, so no sideways speed range is given to these
            // particles.
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0;

            settings.MinVerticalVelocity = 1;
            settings.MaxVerticalVelocity = 5;

            // Set gravity upside down, so the particles will 'fall' upward.
            settings.Gravity = new Vector3(0, 1, 0);

            settings.MinColor = new Color(0, 0, 255, 255);
            settings.MaxColor = new Color(255, 255, 255, 255);

            settings.MinStartSize = .5f;
            settings.MaxStartSize = 1.5f;

            // The end size range matches the start size range (0.5 to 1.5), so this effect sets no
            // growth or shrink.
            settings.MinEndSize = .5f;
            settings.MaxEndSize = 1.5f;

            // Use additive blending.
            settings.SourceBlend = Blend.SourceAlpha;
            settings.DestinationBlend = Blend.One;
        }
    }

    /// <summary>
    /// Smoke effect: sizes start at 10 and end between 100 and 200, gravity pulls downward at 20,
    /// and spin runs between -2 and 2.
    /// </summary>
    class ExplosionSmokeParticleSystem : ParticleSystem
    {
        public ExplosionSmokeParticleSystem(Game game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "smoke";

            settings.MaxParticles = 200;

            settings.Duration = TimeSpan.FromSeconds(4);

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 50;

            // The negative minimum lets some puffs start moving downward, while the maximum of 50
            // lets others rise.
            settings.MinVerticalVelocity = -10;
            settings.MaxVerticalVelocity = 50;

            settings.Gravity = new Vector3(0, -20, 0);

            settings.EndVelocity = 0;

            settings.MinColor = Color.LightGray;
            settings.MaxColor = Color.White;

            settings.MinRotateSpeed = -2;
            settings.MaxRotateSpeed = 2;

            settings.MinStartSize = 10;
            settings.MaxStartSize = 10;

            settings.MinEndSize = 100;
            settings.MaxEndSize = 200;
        }
    }

}
