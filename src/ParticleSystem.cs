/*
 * Base of the particle effects. Particles are kept as ParticleVertex records in a ring buffer, in
 * the order they were added, and drawn as textured quads facing the camera with a BasicEffect.
 * Over its life a particle moves from its start speed towards EndVelocity, drifts with gravity,
 * grows from its start size to its end size and fades in and out. Everything is set up in the
 * constructor, so the graphics device must exist by then; Update advances the particles' time
 * and Render draws them with RelativityGame.Camera.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Relativity
{
    /// <summary>
    /// InitializeSettings is a virtual call made from this constructor, so a derived override runs
    /// before the derived constructor's body and cannot rely on fields that body sets.
    /// </summary>
    public abstract class ParticleSystem : DrawableGameComponent
    {
        ParticleSettings settings = new ParticleSettings();
        Texture2D texture;
        BasicEffect effect;
        BlendState blendState;

        ParticleVertex[] particles;
        /// <summary>
        /// Live particles run from firstActive up to but not including firstFree, wrapping at the
        /// array end; one slot stays empty so equal indices mean empty, so MaxParticles 100 holds
        /// at most 99 particles.
        /// </summary>
        int firstActive;
        int firstFree;
        /// <summary>
        /// Seconds since creation, summed in Update; each particle's Time is this clock's value
        /// when it was added.
        /// </summary>
        float currentTime;

        VertexPositionColorTexture[] vertices;
        /// <summary>
        /// Four corners and six indices (two triangles) per particle; index values are shorts, so
        /// they stay correct only while 4 * MaxParticles is at most 32768.
        /// </summary>
        short[] indices;

        static Random random = new Random();

        protected ParticleSystem(Game game, ContentManager content)
            : base(game)
        {
            InitializeSettings(settings);

            // InitializeSettings must set TextureName, whose default is null.
            texture = content.Load<Texture2D>(settings.TextureName);

            effect = new BasicEffect(game.GraphicsDevice);
            effect.TextureEnabled = true;
            effect.VertexColorEnabled = true;
            effect.Texture = texture;
            effect.World = Matrix.Identity;

            blendState = new BlendState();
            blendState.ColorSourceBlend = settings.SourceBlend;
            blendState.AlphaSourceBlend = settings.SourceBlend;
            blendState.ColorDestinationBlend = settings.DestinationBlend;
            blendState.AlphaDestinationBlend = settings.DestinationBlend;

            particles = new ParticleVertex[settings.MaxParticles];
            vertices = new VertexPositionColorTexture[settings.MaxParticles * 4];
            indices = new short[settings.MaxParticles * 6];
            // Quad i uses corners 4i to 4i+3 as triangles (0, 1, 2) and (0, 2, 3); texture
            // coordinates are set once here, and Render only rewrites positions and colours.
            for (int i = 0; i < settings.MaxParticles; i++)
            {
                indices[i * 6 + 0] = (short)(i * 4 + 0);
                indices[i * 6 + 1] = (short)(i * 4 + 1);
                indices[i * 6 + 2] = (short)(i * 4 + 2);
                indices[i * 6 + 3] = (short)(i * 4 + 0);
                indices[i * 6 + 4] = (short)(i * 4 + 2);
                indices[i * 6 + 5] = (short)(i * 4 + 3);
                vertices[i * 4 + 0].TextureCoordinate = new Vector2(0, 0);
                vertices[i * 4 + 1].TextureCoordinate = new Vector2(1, 0);
                vertices[i * 4 + 2].TextureCoordinate = new Vector2(1, 1);
                vertices[i * 4 + 3].TextureCoordinate = new Vector2(0, 1);
            }
        }


        protected abstract void InitializeSettings(ParticleSettings settings);


        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            int nextFree = (firstFree + 1) % particles.Length;
            // A full buffer drops the new particle without notice.
            if (nextFree == firstActive)
            {
                return;
            }

            // A random speed in a random direction on the X-Z plane, and a random vertical speed.
            float horizontalVelocity = MathHelper.Lerp(settings.MinHorizontalVelocity, settings.MaxHorizontalVelocity, (float)random.NextDouble());
            // With horizontal speeds 0 to 10 and a draw of 0.5 the speed is 5, split between X and
            // Z by the angle and added to the velocity passed in.
            double horizontalAngle = random.NextDouble() * MathHelper.TwoPi;
            velocity.X += horizontalVelocity * (float)Math.Cos(horizontalAngle);
            velocity.Z += horizontalVelocity * (float)Math.Sin(horizontalAngle);
            velocity.Y += MathHelper.Lerp(settings.MinVerticalVelocity, settings.MaxVerticalVelocity, (float)random.NextDouble());

            particles[firstFree].Position = position;
            particles[firstFree].Velocity = velocity;
            // Four independent random bytes; Render uses R for ageing, G for size, B for colour
            // and A for rotation speed.
            particles[firstFree].Random = new Color((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256));
            particles[firstFree].Time = currentTime;

            firstFree = nextFree;
        }


        public override void Update(GameTime gameTime)
        {
            currentTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            float duration = (float)settings.Duration.TotalSeconds;
            // Particles are added in time order, so retiring from the front can stop at the first
            // one still inside Duration.
            while (firstActive != firstFree && currentTime - particles[firstActive].Time >= duration)
            {
                firstActive = (firstActive + 1) % particles.Length;
            }
        }


        public void Render(GameTime gameTime)
        {
            if (firstActive == firstFree)
            {
                return;
            }

            Matrix view = RelativityGame.Camera.CameraViewMatrix;
            // The inverse of the view matrix is the camera's world matrix, whose Right and Up
            // vectors make each quad face the camera.
            Matrix cameraWorld = Matrix.Invert(view);
            Vector3 right = cameraWorld.Right;
            Vector3 up = cameraWorld.Up;
            float duration = (float)settings.Duration.TotalSeconds;

            int count = 0;
            for (int i = firstActive; i != firstFree; i = (i + 1) % particles.Length)
            {
                ParticleVertex p = particles[i];
                Vector4 r = p.Random.ToVector4();

                // Ageing as in the Particles 3D sample: the random value makes some particles age
                // faster; they stay at their end size, faded out, until they are retired.
                float age = (currentTime - p.Time) * (1 + r.X * settings.DurationRandomness);
                float normalizedAge = MathHelper.Clamp(age / duration, 0, 1);

                float startSpeed = p.Velocity.Length();
                float endSpeed = startSpeed * settings.EndVelocity;
                // Distance integrates a speed changing linearly from start to end speed, in units
                // of Duration: start speed 10, EndVelocity 0 and Duration 2 give 10 - 10 / 2 = 5
                // at end of life, times 2 seconds, so 10 units travelled.
                float distance = startSpeed * normalizedAge + (endSpeed - startSpeed) * normalizedAge * normalizedAge / 2;
                // Age times normalized age equals age squared over Duration until normalizedAge
                // clamps at 1.
                Vector3 position = p.Position + settings.Gravity * age * normalizedAge;
                if (startSpeed > 0)
                {
                    position += p.Velocity / startSpeed * distance * duration;
                }

                // Halved because x and y below are half-extents; start 100 and end 200 give a
                // 150-wide quad at half life, 75 each way.
                float size = MathHelper.Lerp(MathHelper.Lerp(settings.MinStartSize, settings.MaxStartSize, r.Y),
                    MathHelper.Lerp(settings.MinEndSize, settings.MaxEndSize, r.Y), normalizedAge) / 2;

                Color colour = Color.Lerp(settings.MinColor, settings.MaxColor, r.Z);
                // Zero at birth and at the end, peaking at a third of the life: (1/3) * (2/3) *
                // (2/3) * 6.7 is about 0.99.
                float fade = normalizedAge * (1 - normalizedAge) * (1 - normalizedAge) * 6.7f;
                colour = new Color(colour.R, colour.G, colour.B, (byte)MathHelper.Clamp(colour.A * fade, 0, 255));

                // The angle grows with age at a per-particle speed in radians per second.
                float angle = MathHelper.Lerp(settings.MinRotateSpeed, settings.MaxRotateSpeed, r.W) * age;
                float cos = (float)Math.Cos(angle);
                float sin = (float)Math.Sin(angle);
                Vector3 x = (right * cos + up * sin) * size;
                Vector3 y = (up * cos - right * sin) * size;

                // Live particles are packed from slot 0 whatever their place in the ring, so the
                // draw uses the first count quads of the fixed index list.
                int v = count * 4;
                vertices[v + 0].Position = position - x + y;
                vertices[v + 1].Position = position + x + y;
                vertices[v + 2].Position = position + x - y;
                vertices[v + 3].Position = position - x - y;
                vertices[v + 0].Color = colour;
                vertices[v + 1].Color = colour;
                vertices[v + 2].Color = colour;
                vertices[v + 3].Color = colour;
                count++;
            }

            GraphicsDevice device = Game.GraphicsDevice;
            // Blend, depth and rasterizer states are saved here and put back after drawing, so
            // later drawing is unaffected.
            BlendState oldBlend = device.BlendState;
            DepthStencilState oldDepth = device.DepthStencilState;
            RasterizerState oldRasterizer = device.RasterizerState;
            device.BlendState = blendState;
            // DepthRead tests particles against existing depth without writing it, so they do not
            // hide each other by draw order; CullNone keeps quads whatever their winding after
            // rotation.
            device.DepthStencilState = DepthStencilState.DepthRead;
            device.RasterizerState = RasterizerState.CullNone;

            effect.View = view;
            effect.Projection = RelativityGame.Camera.CameraProjectionMatrix;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // count * 4 vertices and count * 2 triangles, the packed quads only.
                device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, count * 4, indices, 0, count * 2);
            }

            device.BlendState = oldBlend;
            device.DepthStencilState = oldDepth;
            device.RasterizerState = oldRasterizer;
        }
    }
}
