/*
 * A laser shot that moves in a straight line over the galaxy plane while riding the height of the
 * curved surface under it. Each Update moves it by velocity times elapsed time, resamples height
 * and surface tilt from every object whose effect area contains it, and charges the distance moved
 * against its range, removing itself from its Galaxy once the range drops below zero. Next and
 * Previous link shots into a doubly linked list. LoadRelativityContent must run before
 * RenderLineProjectile, which draws a textured square stretched along the velocity.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Relativity
{
    public class Projectile
    {
        protected Galaxy galaxy;
        protected int ownerGod;
        protected Projectile next;
        protected Projectile previous;
        protected Vector2 position;
        protected Vector2 velocity;
        /// <summary>
        /// Summed surface gradient from CalculateHeight; RenderLineProjectile tilts the laser by
        /// it.
        /// </summary>
        protected Vector2 curveDir;
        protected float height;
        protected float range;
        protected float damage;
        protected float length;
        private BasicEffect effect;
        private Vector3 projectileColor;

        public Galaxy Galaxy
        {
            get { return galaxy; }
            set { galaxy = value; }
        }


        public Vector3 ProjectileColor
        {
            get { return projectileColor; }
            set { projectileColor = value; }
        }


        public int OwnerGod
        {
            get { return ownerGod; }
            set { ownerGod = value; }
        }


        public Projectile Next
        {
            get { return next; }
            set { next = value; }
        }


        public Projectile Previous
        {
            get { return previous; }
            set { previous = value; }
        }


        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }


        public Vector2 Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }


        public float Height
        {
            get { return height; }
            set { height = value; }
        }


        public float Damage
        {
            get { return damage; }
            set { damage = value; }
        }


        public float Range
        {
            get { return range; }
            set { range = value; }
        }


        public float Length
        {
            get { return length; }
            set { length = value; }
        }


        public Projectile()
        {
            position = new Vector2(0.0f);
            velocity = new Vector2(0.0f);
            curveDir = new Vector2(0.0f);
            length = 2.0f;
            // A new shot travels 120 units before it is removed and is drawn 2 long, unless these
            // are set through the properties.
            range = 120.0f;
            damage = 50.0f;
            ownerGod = -1;
            projectileColor = new Vector3(1.0f, 0.5f, 0.5f);
        }


        public void CalculateHeight(Object objectListHead)
        {
            float height = 0.0f;
            curveDir = new Vector2(0.0f);
            Vector2 curve = new Vector2(0.0f);

            for (Object pObject = objectListHead; pObject != null; pObject = pObject.Next)
            {
                // Only objects whose effect box strictly contains the position contribute, so a
                // shot exactly on a box edge gets nothing from that object; heights and gradients
                // from overlapping objects add up.
                if (position.X > pObject.EffectMin.X && position.X < pObject.EffectMax.X
                    && position.Y > pObject.EffectMin.Y && position.Y < pObject.EffectMax.Y)
                {
                    height += pObject.GetProjectileHeightandGradientModifier(position, ref curve, this);
                    curveDir += curve;
                }
            }
            // The local height shadows the field, which is written only once the sum is complete.
            this.height = height;
        }


        public void LoadRelativityContent()
        {
            // The View and Projection set here are replaced on every RenderLineProjectile call;
            // the effect itself must exist before that call.
            effect = new BasicEffect(RelativityGame.Device);
            effect.TextureEnabled = true;
            effect.LightingEnabled = true;
            effect.View = Matrix.CreateLookAt(new Vector3(0.0f, 0.0f, 10.0f), new Vector3(0.0f, 0.0f, 0.0f), Vector3.Up);
            effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, RelativityGame.Device.Viewport.Width /
                (float)RelativityGame.Device.Viewport.Height, 1.0f, 100.0f);
        }


        public void RenderLineProjectile()
        {
            // make sure alpha mode is on
            RelativityGame.TheGame.SetAlpha();

            effect.TextureEnabled = true;
            effect.LightingEnabled = true;
            effect.VertexColorEnabled = false;
            effect.AmbientLightColor = projectileColor;
            effect.Texture = RelativityGame.LaserImage;

            Matrix m = new Matrix();
            m = Matrix.Identity;
            // A zero curveDir gives straight up (0, 1, 0), so the laser lies flat; a gradient
            // tilts it with the surface.
            Vector3 up = new Vector3(curveDir.X, 1.0f, curveDir.Y);
            up.Normalize();
            Vector3 velocity3 = new Vector3(velocity.X, 0, velocity.Y);
            // make vel perpendicular to Up for right
            velocity3 -= up * Vector3.Dot(velocity3, up);
            velocity3.Normalize();
            Vector3 forward = Vector3.Cross(velocity3, up);
            forward.Normalize();
            // The square is stretched to length along the direction of travel and to 0.7 across
            // it.
            m.Up = up * 1.0f;
            m.Right = velocity3 * length;
            m.Forward = forward * 0.7f;

            // translate effect to correct height
            m.Translation = new Vector3(position.X, height + 0.1f, position.Y);
            // The model matrix is folded into View while World stays at its identity default,
            // giving the same combined transform.
            effect.View = m * RelativityGame.Camera.CameraViewMatrix;
            effect.Projection = RelativityGame.Camera.CameraProjectionMatrix;


            RelativityGame.RenderSquare(effect);


            // put it back to how it was
            RelativityGame.TheGame.UnSetAlpha();
        }


        // Update position, height and range
        public void Update(Object objectListHead, GameTime gameTime)
        {
            float timeElapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The displacement is worked out once, so the same step both moves the shot and is
            // charged to range. With velocity (30, 40) and a 0.1 second step it is (3, 4), length
            // 5, so the default range of 120 lasts 24 such steps and the 25th takes it below zero.
            Vector2 displacement = timeElapsed * velocity;
            position += timeElapsed * velocity;

            CalculateHeight(objectListHead);

            // update range by subtracting the distance absolutely travelled by projectile
            range -= displacement.Length();
            // Removal happens after the move, and only once range is strictly below zero.
            if (range < 0.0f)
            {
                galaxy.RemoveProjectile(this);
            }
        }
    }
}
