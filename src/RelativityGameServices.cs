/*
 * The game's in-game services: the physics callbacks that Object runs while it works out heights
 * (collisions and projectile hits), object indices, random numbers, the HUD time text and colour,
 * and the 3D helpers that draw the objects' disks, flags, lasers and the HUD planet with the
 * objects' BasicEffects. Each render helper applies the effect's passes and sets the device states
 * it needs; the geometry is in unit object space, the callers scale it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Relativity
{
    public partial class RelativityGame
    {
        const int DISK_SEGMENTS = 32;

        static int objIndexCounter = 0;

        static readonly VertexPositionNormalTexture[] diskVertices = CreateDisk();
        static readonly VertexPositionColor[] selectedDiskVertices = CreateSelectedDisk();
        static readonly VertexPositionNormalTexture[] launchDiskVertices = CreateSquare(2.0f);
        static readonly VertexPositionNormalTexture[] squareVertices = CreateSquare(0.5f);
        static readonly VertexPositionNormalTexture[] flagVertices = CreateFlag();
        static readonly VertexPositionTexture[] hudCircleVertices = CreateHudCircle();

        BlendState savedBlendState;
        DepthStencilState savedDepthStencilState;

        #region Physics callbacks

        /// <summary>
        /// Called every frame while two objects overlap, once with each as the source, so each case
        /// acts on one order only and on objects that are not already fading out.
        /// </summary>
        public static void Collision(Object source, Object mover)
        {
            if (source.FadeOutTime > 0.0f || mover.FadeOutTime > 0.0f)
            {
                return;
            }

            switch (source.Type)
            {
                case Object.ObjectType_Wormhole:
                    // stars, black holes and wormholes are fixed and stay where they are
                    if (!mover.IsFixed && mover.Type != Object.ObjectType_Wave)
                    {
                        ((Wormhole)source).HitObject(mover);
                    }
                    break;
                case Object.ObjectType_Planet:
                    if (mover.Type == Object.ObjectType_Ship)
                    {
                        ((Ship)mover).PlanetCollision((Planet)source);
                    }
                    else if (mover.Type == Object.ObjectType_Debris)
                    {
                        mover.Destroy(true);
                    }
                    break;
                case Object.ObjectType_Star:
                case Object.ObjectType_BlackHole:
                    if (mover.Type == Object.ObjectType_Ship)
                    {
                        ((Ship)mover).BurnUp(null);
                    }
                    else if (mover.Type == Object.ObjectType_Debris)
                    {
                        mover.Destroy(true);
                    }
                    break;
            }
        }

        public static void ProjectileHit(Object obj, Projectile proj)
        {
            // a spent shot or a fading object takes no more hits
            if (proj.Range < 0.0f || obj.FadeOutTime > 0.0f)
            {
                return;
            }
            obj.HitByProjectile(proj);

            // Projectile.Update removes the shot once its range is below zero; removing it here
            // would cut the projectile list that is being run through
            proj.Range = -1.0f;
        }

        /// <summary>
        /// Unit direction in which a shot of the given speed meets the target, which moves at
        /// Velocity * SpeedModifier; straight at the target where no shot can catch it.
        /// </summary>
        public static Vector2 CalculateProjectileDirection(Object target, Vector2 from, float speed)
        {
            Vector2 dist = target.Position - from;
            Vector2 vel = target.Velocity * target.SpeedModifier;

            // |dist + vel * t| = speed * t
            float a = vel.LengthSquared() - speed * speed;
            float b = 2.0f * Vector2.Dot(dist, vel);
            float c = dist.LengthSquared();
            float t = -1.0f;
            if (Math.Abs(a) < 0.0001f)
            {
                if (b < 0.0f)
                {
                    t = -c / b;
                }
            }
            else
            {
                float disc = b * b - 4.0f * a * c;
                if (disc >= 0.0f)
                {
                    float root = (float)Math.Sqrt(disc);
                    float t1 = (-b - root) / (2.0f * a);
                    float t2 = (-b + root) / (2.0f * a);
                    t = (t1 > 0.0f && (t2 <= 0.0f || t1 < t2)) ? t1 : t2;
                }
            }
            if (t > 0.0f)
            {
                dist += vel * t;
            }
            dist.Normalize();
            return dist;
        }

        /// <summary>
        /// Object indices start at 1; 0 means no object. DoLoadGame moves the counter past the
        /// loaded indices.
        /// </summary>
        public static int AllocateObjIndex()
        {
            objIndexCounter++;
            return objIndexCounter;
        }

        public static float GetRandFloat(float min, float max)
        {
            return min + (float)GeneralRandom.NextDouble() * (max - min);
        }

        #endregion

        #region HUD

        /// <summary>
        /// m:ss, or h:mm:ss from an hour on; negative times show as 0:00
        /// </summary>
        public static string TimeToString(float seconds)
        {
            int secs = (int)Math.Max(0.0f, seconds);
            if (secs >= 3600)
            {
                return string.Format("{0}:{1:00}:{2:00}", secs / 3600, secs / 60 % 60, secs % 60);
            }
            return string.Format("{0}:{1:00}", secs / 60, secs % 60);
        }

        /// <summary>
        /// The time gauge goes from the gauge's orange at gamma 1 to blue at gamma 3 and over.
        /// </summary>
        public static Color GetTimeColourFromGamma(float gamma)
        {
            float f = MathHelper.Clamp((gamma - 1.0f) / 2.0f, 0.0f, 1.0f);
            return Color.Lerp(new Color(255, 100, 0, 128), new Color(0, 150, 255, 128), f);
        }

        #endregion

        #region Render helpers

        public static void RenderDisk(BasicEffect effect)
        {
            SetObjectStates();
            DrawEffect(effect, PrimitiveType.TriangleList, diskVertices, DISK_SEGMENTS);
        }

        public static void RenderSelectedDisk(BasicEffect effect)
        {
            SetObjectStates();
            DrawEffect(effect, PrimitiveType.TriangleStrip, selectedDiskVertices, DISK_SEGMENTS * 2);
        }

        public static void RenderLaunchDisk(BasicEffect effect)
        {
            SetObjectStates();
            DrawEffect(effect, PrimitiveType.TriangleStrip, launchDiskVertices, 2);
        }

        public static void RenderFlag(BasicEffect effect, int ownerGod)
        {
            SetObjectStates();
            DrawEffect(effect, PrimitiveType.TriangleList, flagVertices, 4);
        }

        /// <summary>
        /// The laser quad; the blend and depth states come from SetAlpha.
        /// </summary>
        public static void RenderSquare(BasicEffect effect)
        {
            Device.RasterizerState = RasterizerState.CullNone;
            DrawEffect(effect, PrimitiveType.TriangleStrip, squareVertices, 2);
        }

        /// <summary>
        /// The selected planet in the HUD's top left corner, under the buildings drawn at
        /// (73, 54, 91, 91); the caller turns the depth buffer off.
        /// </summary>
        public static void RenderHudCircle(BasicEffect effect)
        {
            Device.BlendState = BlendState.NonPremultiplied;
            Device.RasterizerState = RasterizerState.CullNone;
            DrawEffect(effect, PrimitiveType.TriangleList, hudCircleVertices, DISK_SEGMENTS);
        }

        public void SetAlpha()
        {
            savedBlendState = Device.BlendState;
            savedDepthStencilState = Device.DepthStencilState;
            Device.BlendState = BlendState.NonPremultiplied;
            Device.DepthStencilState = DepthStencilState.None;
        }

        public void UnSetAlpha()
        {
            Device.BlendState = savedBlendState;
            Device.DepthStencilState = savedDepthStencilState;
        }

        static void SetObjectStates()
        {
            // objects are drawn in list order inside the screen's sprite batch
            Device.BlendState = BlendState.NonPremultiplied;
            Device.DepthStencilState = DepthStencilState.None;
            Device.RasterizerState = RasterizerState.CullNone;
        }

        static void DrawEffect<T>(BasicEffect effect, PrimitiveType type, T[] vertices, int primitiveCount) where T : struct, IVertexType
        {
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                Device.DrawUserPrimitives(type, vertices, 0, primitiveCount);
            }
        }

        #endregion

        #region Geometry

        static Vector2 CirclePoint(int i)
        {
            float angle = MathHelper.TwoPi * i / DISK_SEGMENTS;
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }

        // Disk of radius 1 in the X-Z plane. The heading is local -Z, so v = 0.5 + 0.5z puts the
        // top of the texture forwards, and u = 0.5 - 0.5x keeps it unmirrored seen from above.
        // The normals lean outwards so that the light shades the disk like a dome.
        static VertexPositionNormalTexture[] CreateDisk()
        {
            VertexPositionNormalTexture[] v = new VertexPositionNormalTexture[DISK_SEGMENTS * 3];
            for (int i = 0; i < DISK_SEGMENTS; i++)
            {
                v[i * 3] = new VertexPositionNormalTexture(Vector3.Zero, Vector3.Up, new Vector2(0.5f, 0.5f));
                for (int j = 1; j < 3; j++)
                {
                    Vector2 p = CirclePoint(i + j - 1);
                    v[i * 3 + j] = new VertexPositionNormalTexture(new Vector3(p.X, 0, p.Y),
                        Vector3.Normalize(new Vector3(p.X, 1, p.Y)), new Vector2(0.5f - 0.5f * p.X, 0.5f + 0.5f * p.Y));
                }
            }
            return v;
        }

        // translucent ring just outside the object, fading outwards
        static VertexPositionColor[] CreateSelectedDisk()
        {
            VertexPositionColor[] v = new VertexPositionColor[(DISK_SEGMENTS + 1) * 2];
            for (int i = 0; i <= DISK_SEGMENTS; i++)
            {
                Vector2 p = CirclePoint(i);
                v[i * 2] = new VertexPositionColor(new Vector3(p.X * 1.1f, 0, p.Y * 1.1f), new Color(150, 200, 255, 160));
                v[i * 2 + 1] = new VertexPositionColor(new Vector3(p.X * 1.4f, 0, p.Y * 1.4f), new Color(150, 200, 255, 0));
            }
            return v;
        }

        // square from -size to size in the X-Z plane, texture mapped as on the disk
        static VertexPositionNormalTexture[] CreateSquare(float size)
        {
            VertexPositionNormalTexture[] v = new VertexPositionNormalTexture[4];
            for (int i = 0; i < 4; i++)
            {
                float x = (i & 1) == 0 ? -1.0f : 1.0f;
                float z = (i & 2) == 0 ? -1.0f : 1.0f;
                v[i] = new VertexPositionNormalTexture(new Vector3(x * size, 0, z * size), Vector3.Up,
                    new Vector2(0.5f - 0.5f * x, 0.5f + 0.5f * z));
            }
            return v;
        }

        // a pole standing on the middle of the planet, with the flag at its top
        static VertexPositionNormalTexture[] CreateFlag()
        {
            Vector3[] p = {
                new Vector3(-0.03f, 0.0f, 0), new Vector3(0.03f, 0.0f, 0), new Vector3(-0.03f, 1.6f, 0), new Vector3(0.03f, 1.6f, 0),
                new Vector3(0.03f, 1.15f, 0), new Vector3(0.75f, 1.15f, 0), new Vector3(0.03f, 1.6f, 0), new Vector3(0.75f, 1.6f, 0) };
            int[] order = { 0, 1, 2, 2, 1, 3, 4, 5, 6, 6, 5, 7 };
            VertexPositionNormalTexture[] v = new VertexPositionNormalTexture[order.Length];
            for (int i = 0; i < order.Length; i++)
            {
                v[i] = new VertexPositionNormalTexture(p[order[i]], Vector3.Backward, Vector2.Zero);
            }
            return v;
        }

        // Disk facing +Z for the HUD camera (eye at z = 30, 45 degrees, 16:9), which shows about
        // 29 pixels per unit at z = 0: centre (-18, 9) and radius 1.57 cover the screen rectangle
        // (73, 54, 91, 91).
        static VertexPositionTexture[] CreateHudCircle()
        {
            VertexPositionTexture[] v = new VertexPositionTexture[DISK_SEGMENTS * 3];
            for (int i = 0; i < DISK_SEGMENTS; i++)
            {
                v[i * 3] = new VertexPositionTexture(new Vector3(-18.0f, 9.0f, 0), new Vector2(0.5f, 0.5f));
                for (int j = 1; j < 3; j++)
                {
                    Vector2 p = CirclePoint(i + j - 1);
                    v[i * 3 + j] = new VertexPositionTexture(new Vector3(-18.0f + 1.57f * p.X, 9.0f + 1.57f * p.Y, 0),
                        new Vector2(0.5f + 0.5f * p.X, 0.5f - 0.5f * p.Y));
                }
            }
            return v;
        }

        #endregion
    }
}
