/*
 * Abstract base for bodies that live in a doubly linked object list: each one adds a gravity well
 * to a shared height field, moves under the summed gradient, can be steered onto a circular orbit,
 * and fades out after Destroy. Each Update calls CalculateHeightAndAccel, which walks the list
 * from its head and asks every object, this one included, for GetHeightandGradientModifier; that
 * call also reports collisions and nearby enemy ships through RelativityGame.Collision and
 * InCheckRadius. Speed is capped at 40, and a gamma factor built from that cap damps acceleration
 * and widens the well. LoadRelativityContent must run before any Render method, because the
 * BasicEffect and texture are created there. SaveObjectData and LoadObjectData write and read one
 * value per line in the same order, so any change to one must be mirrored in the other.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using System.Globalization;

namespace Relativity
{
    /// <summary>
    /// Concrete kinds are built through Create from a type code; the methods here hold the shared
    /// physics, rendering and persistence.
    /// </summary>
    abstract public class Object
    {
        /// <summary>
        /// CalculateHeightAndAccel follows Next from the list head until it reaches null, so a
        /// broken Next chain silently drops objects from the height field.
        /// </summary>
        protected Object next;
        public Object Next
        {
            get
            {
                return next;
            }
            set
            {
                next = value;
            }
        }

        protected Object previous;
        public Object Previous
        {
            get
            {
                return previous;
            }
            set
            {
                previous = value;
            }
        }

        /// <summary>
        /// A value of -1 means no owner, and that is what the constructor sets; InCheckRadius only
        /// treats objects with OwnerGod &gt;= 0 as enemies.
        /// </summary>
        protected int ownerGod;

        protected int objIndex;
        protected Galaxy galaxy;
        protected int type;

        protected Vector2 position;
        public Vector2 Position
        {
            get
            {
                return position;
            }

            set
            {
                position = value;
            }

        }
        protected Vector2 velocity;
        public Vector2 Velocity
        {
            get
            {
                return velocity;
            }

            set
            {
                velocity = value;
            }
        }
        /// <summary>
        /// gravityAccel is the sum of every object's gradient from the last
        /// CalculateHeightAndAccel, and it also tilts the rendered disks. externalAccel is applied
        /// for one Update and then reset to zero.
        /// </summary>
        protected Vector2 gravityAccel;
        protected Vector2 externalAccel;
        /// <summary>
        /// Points along (-1,-1,0) normalized. Each render call moves it into the disk's local frame
        /// before using it as the light direction.
        /// </summary>
        protected Vector3 lightingDir;

        protected Vector2 forwardsDirection;

        /// <summary>
        /// Square of influence, position ± maxRadius, refreshed on every Update that does not
        /// return early for fading.
        /// </summary>
        protected Vector2 effectMin;
        protected Vector2 effectMax;

        /// <summary>
        /// newHeight collects the height field during CalculateHeightAndAccel before being copied
        /// into height. waveHeight collects only the positive contributions, and waveDamp is reset
        /// to 1 on each pass.
        /// </summary>
        protected float newHeight;
        protected float height;
        protected float waveHeight;
        protected float waveDamp;

        protected float width;

        protected float radius;
        public float Radius
        {
            get
            {
                return radius;
            }

            // Keeps width at a tenth of the radius and habitableParticleRate inversely
            // proportional to it. For example, radius 8 gives width 0.8 and rate 0.025. The
            // constructor sets the field directly, so new objects start with width 0.7 and rate
            // 0.007 instead.
            set
            {
                radius = value;
                width = 0.1f*radius;
                habitableParticleRate = 0.2f / radius;
            }
        }

        /// <summary>
        /// Distance to nearestEnemyObject. It starts at 1,000,000 so the first qualifying ship
        /// always wins, and within this class only InCheckRadius lowers it.
        /// </summary>
        protected float distToObject;
        public float DistToObject
        {
            get
            {
                return distToObject;
            }

            set
            {
                distToObject = value;
            }
        }

        /// <summary>
        /// Other objects measure their distance to this one against this value in
        /// GetHeightandGradientModifier. The default of 0 means no enemy is ever reported.
        /// </summary>
        protected float checkRadius;
        public float CheckRadius
        {
            get
            {
                return checkRadius;
            }

            set
            {
                checkRadius = value;
            }
        }

        /// <summary>
        /// Added to radius only in the projectile hit test, which widens how far away a projectile
        /// counts as hitting this object.
        /// </summary>
        protected float extraProjectileRadius;
        public float ExtraProjectileRadius
        {
            get
            {
                return extraProjectileRadius;
            }

            set
            {
                extraProjectileRadius = value;
            }
        }

        protected Object nearestEnemyObject;
        public Object NearestEnemyObject
        {
            get
            {
                return nearestEnemyObject;
            }

            set
            {
                nearestEnemyObject = value;
            }
        }

        /// <summary>
        /// Inside linearRadius the height is -30·sqrtGravity/d. From linearRadius out to maxRadius
        /// it falls linearly to zero, and beyond maxRadius it is zero. With the defaults (mass 100,
        /// gamma 1) these work out to 1515 and 2520.
        /// </summary>
        protected float linearRadius;
        protected float maxRadius;

        /// <summary>
        /// gravity is gamma·mass, kept in step by the Mass setter and at the end of every Update,
        /// and sqrtGravity is its square root.
        /// </summary>
        protected float mass;
        protected float gravity;

        protected float sqrtGravity;

        /// <summary>
        /// 1/sqrt(1-(v/40)²), recomputed in Update from the candidate velocity; fixed objects are
        /// reset to 1.
        /// </summary>
        protected float gamma;

        protected ObjectLink orbits;
        public ObjectLink Orbits
        {
            get
            {
                return orbits;
            }

            set
            {
                orbits = value;
            }
        }
        /// <summary>
        /// Set together by SetOribitHold. orbitHoldSpeed is the circular speed sqrt(grav/dist), and
        /// originalOrbitalDist stays fixed so Update can capture the orbit again near the first
        /// ring.
        /// </summary>
        protected float originalOrbitalDist;
        protected float orbitalDist;
        protected float orbitHoldStrength;
        protected float maxOrbitHoldDist;
        protected float orbitHoldSpeed;
        protected float orbitHoldGrav;

        protected float habitableParticleRate;
        protected float habitableParticleTimer;

        /// <summary>
        /// Scales simulated time in Update and the explosion particle velocity in Destroy. It does
        /// not scale the fade-out countdown.
        /// </summary>
        protected float speedModifier;
        /// <summary>
        /// Public fields rather than constants. Changing them only takes effect when maxRadius and
        /// linearRadius are next recomputed, in the constructor or in Update.
        /// </summary>
        public float LINEAR_DISTANCE_PER_MASS = 15.0f;
        public float MAXRANGE_DISTANCE_PER_MASS = 25.0f;

        public float LINEAR_DISTANCE_OFFSET = 15.0f;
        public float MAXRANGE_DISTANCE_OFFSET = 20.0f;

        /// <summary>
        /// Multiplies gravityAccel only; externalAccel is applied unscaled.
        /// </summary>
        protected float gravityModifier;

        /// <summary>
        /// Bit field; IsFixed owns bit 1 (ObjFlag_Fixed) and ObjFlag_Selectable is bit 4.
        /// </summary>
        protected int objectFlags;

        private BasicEffect effect;
        private Texture2D texture;
        private string textureName;

        public const int ObjFlag_Fixed = 1;
        public const int ObjFlag_Selectable = 4;

        /// <summary>
        /// Type codes used by Create, by Destroy to pick a sound, and by the ship and wormhole
        /// checks in GetHeightandGradientModifier and InCheckRadius.
        /// </summary>
        public const int ObjectType_Undefined = 0;
        public const int ObjectType_Planet = 1;
        public const int ObjectType_Star = 2;
        public const int ObjectType_Debris = 3;
        public const int ObjectType_Ship = 4;
        public const int ObjectType_Projectile = 5;
        public const int ObjectType_Wave = 6;
        public const int ObjectType_BlackHole = 7;
        public const int ObjectType_Wormhole = 8;

        public Galaxy Galaxy
        {
            get
            {
                return galaxy;
            }
            set
            {
                galaxy = value;
            }

        }
        /// <summary>
        /// Read-only here; the constructor allocates it and LoadObjectData overwrites it with the
        /// saved value.
        /// </summary>
        public int ObjIndex
        {
            get
            {
                return objIndex;
            }
        }
        public int ObjectFlags
        {
            get
            {
                return objectFlags;
            }

            set
            {
                objectFlags = value;
            }
        }
        public int OwnerGod
        {
            get
            {
                return ownerGod;
            }

            set
            {
                ownerGod = value;
            }
        }

        /// <summary>
        /// The setter only touches the ObjFlag_Fixed bit, so other flags are preserved.
        /// </summary>
        public bool IsFixed
        {
            get
            {
                return (objectFlags & ObjFlag_Fixed) != 0;
            }

            set
            {
                if (value)
                {
                    objectFlags |= ObjFlag_Fixed;
                }
                else
                {
                    objectFlags &= ~ObjFlag_Fixed;
                }
            }

        }

        public float Gravity
        {
            get
            {
                return gravity;
            }
        }

        /// <summary>
        /// While currentAddInTime &lt; addInTime, the well depth is scaled by
        /// currentAddInTime/addInTime. While fadeOutTime &gt; 0 the object is dying, and
        /// currentFadeOutTime/fadeOutTime shrinks the well as the countdown runs.
        /// </summary>
        protected float addInTime;
        protected float currentAddInTime;

        protected float fadeOutTime;
        protected float currentFadeOutTime;

        public float FadeOutTime
        {
            get
            {
                return fadeOutTime;
            }
        }

        public float Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        public float Gamma
        {
            get
            {
                return gamma;
            }

            set
            {
                gamma = value;
            }
        }

        public float Mass
        {
            get
            {
                return mass;
            }

            // Uses the current gamma, so set Gamma first when both change. For example, mass 100
            // with gamma 1 gives gravity 100 and sqrtGravity 10.
            set
            {
                mass = value;
                gravity = gamma * mass;
                sqrtGravity = (float)Math.Sqrt(gravity);
            }
        }

        public float AddInTime { get => addInTime; set => addInTime = value; }
        public float CurrentAddInTime { get => currentAddInTime; set => currentAddInTime = value; }
        public float CurrentFadeOutTime { get => currentFadeOutTime; set => currentFadeOutTime = value; }
        public float SqrtGravity { get => sqrtGravity;}
        public string TextureName { get => textureName; set => textureName = value; }
        public float SpeedModifier { get => speedModifier; set => speedModifier = value; }
        public float GravityModifier { get => gravityModifier; set => gravityModifier = value; }
        public int Type { get => type; set => type = value; }
        public Vector2 ForwardsDirection { get => forwardsDirection; set => forwardsDirection = value; }
        public Vector2 EffectMin { get => effectMin; set => effectMin = value; }
        public Vector2 EffectMax { get => effectMax; set => effectMax = value; }
        public Texture2D Texture { get => texture; set => texture = value; }

        /// <summary>
        /// Each construction allocates a new objIndex from RelativityGame. The orbits link ends up
        /// as a link to null, because the later assignment replaces the earlier null.
        /// </summary>
        public Object()
        {
            textureName = "sun1";

            radius = 8;
            checkRadius = 0;
            mass = 100;
            gravity = 100;
            gamma = 1.0f;
            position = new Vector2(0, 0);
            effectMin = new Vector2(0.0f, 0.0f);
            effectMax = new Vector2(0.0f, 0.0f);

            position = new Vector2(0, 0);
            velocity = new Vector2(0, 0);
            lightingDir = Vector3.Normalize(new Vector3(-1, -1, 0));
            IsFixed = false;

            speedModifier = 1.0f;
            gravityModifier = 1.0f;

            width = 0.7f;

            addInTime = 3.0f;
            currentAddInTime = 0.0f;
            currentFadeOutTime = 0.0f;
            fadeOutTime = 0.0f;

            waveDamp = 1.0f;

            orbitHoldGrav = 0.0f;

            type = ObjectType_Undefined;
            orbits = null;
            orbitalDist = 0.0f;
            originalOrbitalDist = 0.0f;
            orbitHoldSpeed = 0.0f;

            nearestEnemyObject = null;
            distToObject = 1000000.0f;

            habitableParticleRate = 0.007f;
            habitableParticleTimer = 0;

            forwardsDirection = new Vector2(1, 1);

            objIndex = RelativityGame.AllocateObjIndex();

            orbits = new ObjectLink(null);

            ownerGod = -1;

            extraProjectileRadius = 0.0f;

            // Derived from the defaults above: 100·1·25+20 = 2520 and 100·1·15+15 = 1515.
            maxRadius = mass * gamma * MAXRANGE_DISTANCE_PER_MASS + MAXRANGE_DISTANCE_OFFSET;
            linearRadius = mass * gamma * LINEAR_DISTANCE_PER_MASS + LINEAR_DISTANCE_OFFSET;
        }

        public virtual Color GetMapColor()
        {
            return new Color(128, 128, 200, 100);
        }

        /// <summary>
        /// LoadObjectData restores only orbits.Index; this hands the link to ObjectLink.FixLink, so
        /// call it after loading.
        /// </summary>
        public virtual void FixLinks()
        {
            orbits.FixLink();
        }

        public virtual void Cleanup()
        {

        }
        public virtual void StopSounds()
        {

        }

        /// <summary>
        /// Calls made while already fading return at once, so particles and sounds play only once.
        /// Removal from the galaxy happens later, in Update, when the 5 second countdown passes
        /// zero.
        /// </summary>
        public virtual void Destroy(bool bAddParticles)
        {
            if (fadeOutTime > 0)
            {
                return;
            }
            currentFadeOutTime = 5.0f;
            fadeOutTime = 5.0f;

            // Drops the camera focus and the wheel menu if they point at this object, so the
            // screen does not keep a dying object selected.
            if (RelativityGame.MainScreen.LookAtObject.Object == this)
            {
                RelativityGame.MainScreen.LookAtObject = new ObjectLink(null);
                RelativityGame.MainScreen.CentralWheelMenu = null;
            }
            int i;

            // The world uses Y as the vertical axis, so the 2D position maps to (X, height, Y) and
            // the 2D velocity to (X, 0, Y).
            Vector3 part = new Vector3( position.X, height, position.Y);
            Vector3 v = new Vector3(Velocity.X*speedModifier, 0, Velocity.Y* speedModifier);

            if (bAddParticles == true)
            {
                Vector2 minDrawV = RelativityGame.MainScreen.DrawMin();
                Vector2 maxDrawV = RelativityGame.MainScreen.DrawMax();
                // Effects only play when the position is strictly inside the current draw
                // rectangle.
                if (position.X > minDrawV.X && position.X < maxDrawV.X && position.Y > minDrawV.Y && position.Y < maxDrawV.Y)
                {
                    for (i = 0; i < 150; i++)
                    {
                        RelativityGame.ExplosionParticles.AddParticle(part, v);
                    }
                    // Volume grows with size and is capped at 1. For example, radius 4 gives 0.5
                    // and radius 12 gives 1.
                    float f = radius / 8.0f;
                    if (f > 1.0f)
                    {
                        f = 1.0f;
                    }
                    // Planets get the planet explosion sound; every other type uses the ship
                    // explosion sound.
                    if (type == ObjectType_Planet)
                    {
                        RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_PLANETEXPLOSION, f);
                    }
                    else
                    {
                        RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_SHIPEXPLOSION, f);
                    }
                }
            }
        }

        public virtual void HitByProjectile(Projectile Projectile)
        {

        }

        /// <summary>
        /// One value per line. textureName is written twice, and LoadObjectData reads both copies,
        /// so the positions must stay aligned. gamma, gravity and the effect box are not saved.
        /// </summary>
        public virtual void SaveObjectData(StreamWriter sw)
        {
            RelativityGame.Write(sw, position);
            RelativityGame.Write(sw, velocity);
            RelativityGame.Write(sw, gravityAccel);
            RelativityGame.Write(sw, externalAccel);
            RelativityGame.Write(sw, lightingDir);
            RelativityGame.Write(sw, forwardsDirection);

            RelativityGame.Write(sw, height);
            RelativityGame.Write(sw, ownerGod);
            RelativityGame.Write(sw, radius);
            RelativityGame.Write(sw, mass);

            RelativityGame.Write(sw, fadeOutTime);
            RelativityGame.Write(sw, currentFadeOutTime);

            RelativityGame.Write(sw, addInTime);
            RelativityGame.Write(sw, currentAddInTime);

            RelativityGame.Write(sw, textureName);

            RelativityGame.Write(sw, objectFlags);
            RelativityGame.Write(sw, objIndex);
            RelativityGame.Write(sw, orbits.Index);
            RelativityGame.Write(sw, orbitalDist);

            RelativityGame.Write(sw, originalOrbitalDist);
            RelativityGame.Write(sw, orbitHoldSpeed);
            RelativityGame.Write(sw, orbitHoldStrength);
            RelativityGame.Write(sw, orbitHoldGrav);
            RelativityGame.Write(sw, maxOrbitHoldDist);

            RelativityGame.Write(sw, textureName);
        }

        /// <summary>
        /// Must read in exactly the order SaveObjectData writes. Floats are parsed with
        /// InvariantCulture, while integers use Convert.ToInt32 with the current culture.
        /// </summary>
        public virtual void LoadObjectData(StreamReader sr)
        {
            position = RelativityGame.ReadVector2(sr);
            velocity = RelativityGame.ReadVector2(sr);
            gravityAccel = RelativityGame.ReadVector2(sr);
            externalAccel = RelativityGame.ReadVector2(sr);
            lightingDir = RelativityGame.ReadVector3(sr);
            forwardsDirection = RelativityGame.ReadVector2(sr);

            string s = sr.ReadLine();
            height = (float)Convert.ToDouble(s, CultureInfo.InvariantCulture);
            s = sr.ReadLine();
            ownerGod = Convert.ToInt32(s);
            s = sr.ReadLine();
            // Goes through the Radius and Mass setters, so width, habitableParticleRate, gravity
            // and sqrtGravity are recomputed. Mass uses whatever gamma the object has at load
            // time.
            Radius = (float)Convert.ToDouble(s, CultureInfo.InvariantCulture);
            s = sr.ReadLine();
            Mass = (float)Convert.ToDouble(s, CultureInfo.InvariantCulture);

            s = sr.ReadLine();
            fadeOutTime = (float)Convert.ToDouble(s, CultureInfo.InvariantCulture);
            s = sr.ReadLine();
            currentFadeOutTime = (float)Convert.ToDouble(s, CultureInfo.InvariantCulture);

            s = sr.ReadLine();
            addInTime = (float)Convert.ToDouble(s, CultureInfo.InvariantCulture);
            s = sr.ReadLine();
            currentAddInTime = (float)Convert.ToDouble(s, CultureInfo.InvariantCulture);

            textureName = sr.ReadLine();

            s = sr.ReadLine();
            objectFlags = Convert.ToInt32(s);
            s = sr.ReadLine();
            objIndex = Convert.ToInt32(s);
            s = sr.ReadLine();
            // Only the index is restored here; FixLinks turns it back into a live link.
            orbits.Index = Convert.ToInt32(s);
            s = sr.ReadLine();
            orbitalDist = (float)Convert.ToDouble(s, CultureInfo.InvariantCulture);

            s = sr.ReadLine();
            originalOrbitalDist = (float)Convert.ToDouble(s, CultureInfo.InvariantCulture);
            s = sr.ReadLine();
            orbitHoldSpeed = (float)Convert.ToDouble(s, CultureInfo.InvariantCulture);
            s = sr.ReadLine();
            orbitHoldStrength = (float)Convert.ToDouble(s, CultureInfo.InvariantCulture);
            s = sr.ReadLine();
            orbitHoldGrav = (float)Convert.ToDouble(s, CultureInfo.InvariantCulture);
            s = sr.ReadLine();
            maxOrbitHoldDist = (float)Convert.ToDouble(s, CultureInfo.InvariantCulture);

            textureName = sr.ReadLine();
        }

        /// <summary>
        /// Maps a type code to a new instance. Undefined, Projectile and unknown codes fall to
        /// default and return null, so callers must check the result.
        /// </summary>
        public static Object Create(int type)
        {
            Object newObject = null;

            switch (type)
            {
                case ObjectType_Planet: newObject = new Planet(); break;
                case ObjectType_Star: newObject = new Star(); break;
                case ObjectType_BlackHole: newObject = new BlackHole(); break;
                case ObjectType_Debris: newObject = new Debris(); break;
                case ObjectType_Ship: newObject = new Ship(); break;
                case ObjectType_Wave: newObject = new SpaceTimeWave(); break;
                case ObjectType_Wormhole: newObject = new Wormhole(); break;
                default: break;
            }

            return newObject;
        }

        /// <summary>
        /// Aims for a circular orbit around orb at radius dist. For example, grav 400 and dist 100
        /// give orbitHoldSpeed sqrt(4) = 2. stren scales the corrective pushes, and maxDist is the
        /// band around the ring in which Update steers.
        /// </summary>
        public void SetOribitHold(Object orb, float dist, float stren, float maxDist, float grav)
        {
            orbitHoldGrav = grav;
            orbits = new ObjectLink(orb);
            orbitalDist = dist;
            originalOrbitalDist = dist;
            orbitHoldSpeed = (float)Math.Sqrt(grav / dist);
            orbitHoldStrength = stren;
            maxOrbitHoldDist = maxDist;
        }

        /// <summary>
        /// The base object ignores input and reports true.
        /// </summary>
        public virtual bool PassButtonPress(int button, GameTime gameTime)
        {
#pragma warning disable IDE0060 // Remove unused parameter
            return true;
#pragma warning restore IDE0060 // Remove unused parameter
        }

        public virtual bool PassThumbStick(float X,float Y,bool bRight,GameTime gameTime)
        {
#pragma warning disable IDE0060 // Remove unused parameter
            return true;
#pragma warning restore IDE0060 // Remove unused parameter
        }
        /// <summary>
        /// Called by Obj's GetHeightandGradientModifier. Obj becomes the nearest enemy only if it
        /// belongs to a different, real owner, is a ship, is closer than the current best and is
        /// not fading. For example, with distToObject 300 a ship at 120 replaces the current
        /// target.
        /// </summary>
        public virtual void InCheckRadius(Object Obj,float dist)
        {
            if (Obj.OwnerGod != OwnerGod && Obj.OwnerGod >= 0 && Obj.Type == ObjectType_Ship && dist < distToObject )
            {
                if (Obj.FadeOutTime <= 0.0f)
                {
                    nearestEnemyObject = Obj;
                    distToObject = dist;
                }
            }
        }

        /// <summary>
        /// Must run before any Render call, and TextureName must already be set because the texture
        /// is loaded by that name. The View and Projection set here are replaced in each render
        /// method.
        /// </summary>
        public virtual void LoadRelativityContent()
        {
            effect = new BasicEffect(RelativityGame.Device);

            effect.TextureEnabled = true;

            effect.LightingEnabled = true;
            effect.DirectionalLight0.Enabled = true;
            effect.View = Matrix.CreateLookAt(new Vector3(0, 0, 10), new Vector3(0, 0, 0), Vector3.Up);

            effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, (float)RelativityGame.Device.Viewport.Width / (float)RelativityGame.Device.Viewport.Height, 1.0f, 100.0f);

            texture = RelativityGame.ContentManager.Load<Texture2D>(textureName);
        }

        /// <summary>
        /// Draws nothing once fading has begun. The flag is tinted by using col as the ambient
        /// light on a white texture.
        /// </summary>
        public void RenderFlag(Vector3 col)
        {
            if (fadeOutTime > 0.0f)
            {
                return;
            }
            effect.TextureEnabled = true;
            effect.LightingEnabled = true;
            effect.VertexColorEnabled = false;
            effect.DirectionalLight0.DiffuseColor = new Vector3(0.1f, 0.1f, 0.1f);
            effect.AmbientLightColor = col;

            effect.Texture = RelativityGame.White;

            Matrix world = new Matrix();
            world = Matrix.Identity;

            // Builds an orthonormal frame whose up vector leans with gravityAccel. Right is the X
            // axis with its component along up removed, and forward is their cross product. With
            // zero gravityAccel this gives up (0,1,0), right (1,0,0) and forward (0,0,1).
            Vector3 up = new Vector3(gravityAccel.X, 1, gravityAccel.Y);
            up.Normalize();
            Vector3 right = new Vector3(1, 0, 0);
            right -= up * Vector3.Dot(right, up);
            right.Normalize();
            Vector3 forward = Vector3.Cross(right, up);
            forward.Normalize();

            world.Up = up;
            world.Right = right;
            world.Forward = forward;

            // The inverse is taken before scaling by radius, so the light direction is rotated
            // into the local frame without being shrunk or stretched.
            Matrix downMat = Matrix.Invert(world);

            world.Up = up * radius;
            world.Right = right * radius;
            world.Forward = forward * radius;

            effect.DirectionalLight0.Direction = Vector3.Transform(lightingDir, downMat);

            world.Translation = new Vector3(position.X, height, position.Y);
            // The world matrix is folded into View rather than set as World.
            effect.View = world * RelativityGame.Camera.CameraViewMatrix;
            effect.Projection = RelativityGame.Camera.CameraProjectionMatrix;

            RelativityGame.RenderFlag(effect,ownerGod);

        }

        /// <summary>
        /// Draws an untextured, unlit disk in vertex colours. It has no fade-out check, unlike
        /// RenderFlag and RenderDisk. The 0.7 in up makes the disk tilt more under gravityAccel
        /// than the flag does.
        /// </summary>
        public void RenderSelectedDisk()
        {
            effect.TextureEnabled = false;
            effect.LightingEnabled = false;
            effect.VertexColorEnabled = true;

            Matrix world = new Matrix();
            world = Matrix.Identity;

            Vector3 up = new Vector3(gravityAccel.X, 0.7f, gravityAccel.Y);
            up.Normalize();
            Vector3 right = new Vector3(1, 0, 1);
            right -= up * Vector3.Dot(right, up);
            right.Normalize();
            Vector3 forward = Vector3.Cross(right, up);
            forward.Normalize();

            world.Up = up * radius;
            world.Right = right * radius;
            world.Forward = forward * radius;

            world.Translation = new Vector3(position.X, height, position.Y);
            effect.View = world * RelativityGame.Camera.CameraViewMatrix;
            effect.Projection = RelativityGame.Camera.CameraProjectionMatrix;

            RelativityGame.RenderSelectedDisk(effect);

        }
        /// <summary>
        /// Same frame as RenderDisk, drawn with the launch arrow texture, so the arrow turns with
        /// forwardsDirection.
        /// </summary>
        public void RenderLaunchDisk()
        {
            effect.TextureEnabled = true;
            effect.LightingEnabled = true;
            effect.VertexColorEnabled = false;
            effect.DirectionalLight0.DiffuseColor = new Vector3(0.4f, 0.4f, 0.4f);
            effect.AmbientLightColor = new Vector3(0.3f, 0.3f, 0.3f);

            effect.Texture = RelativityGame.LaunchArrowImage;

            Matrix world = new Matrix();
            world = Matrix.Identity;

            Vector3 up = new Vector3(gravityAccel.X, 0.7f, gravityAccel.Y);
            up.Normalize();
            // Seeding right from forwardsDirection lets the disk rotate with the heading. The
            // forward vector is negated and swapped with right when the frame is assigned.
            Vector3 right = new Vector3(forwardsDirection.X, 1, forwardsDirection.Y);
            right -= up * Vector3.Dot(right, up);
            right.Normalize();
            Vector3 forward = -Vector3.Cross(right, up);
            forward.Normalize();

            world.Up = up;
            world.Right = forward;
            world.Forward = right;

            Matrix downMat = Matrix.Invert(world);

            world.Up = up * radius;
            world.Right = forward * radius;
            world.Forward = right * radius;

            effect.DirectionalLight0.Direction = Vector3.Transform(lightingDir, downMat);

            world.Translation = new Vector3(position.X, height, position.Y);
            effect.View = world * RelativityGame.Camera.CameraViewMatrix;
            effect.Projection = RelativityGame.Camera.CameraProjectionMatrix;

            RelativityGame.RenderLaunchDisk(effect);

        }

        public virtual void Render()
        {
            RenderDisk();
        }

        /// <summary>
        /// Draws the object's own texture on a disk sized by radius, tilted by the local gravity
        /// and turned by forwardsDirection; it skips fading objects.
        /// </summary>
        public void RenderDisk()
        {
            if (fadeOutTime > 0.0f)
            {
                return;
            }
            effect.TextureEnabled = true;
            effect.LightingEnabled = true;
            effect.VertexColorEnabled = false;
            effect.DirectionalLight0.DiffuseColor = new Vector3(0.4f, 0.4f, 0.4f);
            effect.AmbientLightColor = new Vector3(0.3f, 0.3f, 0.3f);

            effect.Texture = texture;

            Matrix world = new Matrix();
            world = Matrix.Identity;

            Vector3 up = new Vector3(gravityAccel.X, 0.7f, gravityAccel.Y);
            up.Normalize();
            Vector3 right = new Vector3(forwardsDirection.X, 1, forwardsDirection.Y);
            right -= up * Vector3.Dot(right, up);
            right.Normalize();
            Vector3 forward = -Vector3.Cross(right, up);
            forward.Normalize();

            world.Up = up;
            world.Right = forward;
            world.Forward = right;

            Matrix downMat = Matrix.Invert(world);

            world.Up = up * radius;
            world.Right = forward * radius;
            world.Forward = right * radius;

            effect.DirectionalLight0.Direction = Vector3.Transform(lightingDir, downMat);

            world.Translation = new Vector3(position.X, height, position.Y);
            effect.View = world * RelativityGame.Camera.CameraViewMatrix;
            effect.Projection = RelativityGame.Camera.CameraProjectionMatrix;

            RelativityGame.RenderDisk(effect);

        }

        /// <summary>
        /// The walk includes this object itself. For itself, distLength is 0, so the distance is
        /// clamped to radius, the gradient is zero and the height gets its own well of
        /// -30·sqrtGravity/radius. Every other object may trigger Collision or InCheckRadius as a
        /// side effect.
        /// </summary>
        public void CalculateHeightAndAccel(Object objectListHead)
        {
            newHeight = 0.0f;
            waveHeight = 0.0f;
            waveDamp = 1.0f;
            gravityAccel = new Vector2(0.0f);
            Vector2 newGradient = new Vector2(0.0f);
            for (Object Obj = objectListHead; Obj != null; Obj = Obj.Next)
            {
                // Reset for each object because the modifier returns early beyond maxRadius
                // without writing Gradient; without the reset, the previous object's pull would be
                // added again.
                newGradient = new Vector2(0.0f);
                float newHeight2 = Obj.GetHeightandGradientModifier(position, ref newGradient, this);
                newHeight += newHeight2;
                if (newHeight2 > 0.0f)
                {
                    waveHeight += newHeight2;
                }
                gravityAccel += newGradient;
            }
            height = newHeight;
        }

        /// <summary>
        /// The projectile hit test only runs within maxRadius, because the early return comes
        /// first. Gradient points from Pos toward this object with size gravity/d², and is zero
        /// inside radius. The add-in and fade ratios scale the height but not the gradient.
        /// </summary>
        public virtual float GetProjectileHeightandGradientModifier(Vector2 Pos, ref Vector2 Gradient,Projectile OtherObject)
        {
            Vector2 distVec = position - Pos;
            float distLength = distVec.Length();
            if (distLength > maxRadius)
            {
                return 0.0f;
            }

            if (distLength < (radius + extraProjectileRadius))
            {
                RelativityGame.ProjectileHit(this, OtherObject);
            }

            if (distLength < radius)
            {
                distLength = radius;
                Gradient = new Vector2(0);
            }
            else
            {
                float gravScale = gravity / (distLength * distLength);
                distVec.Normalize();
                Gradient = gravScale * distVec;
            }

            if (distLength > linearRadius)
            {
                float value1 = 30.0f * sqrtGravity / linearRadius;
                if (currentAddInTime < addInTime)
                {
                    value1 *= currentAddInTime / addInTime;
                }
                if (fadeOutTime > 0.0f)
                {
                    value1 *= currentFadeOutTime / fadeOutTime;
                }
                // Linear tail: continuous with the inner curve at linearRadius and zero at
                // maxRadius. With the defaults, d = 2000 gives -(300/1515)·(520/1005) ≈ -0.102.
                return -value1 * (maxRadius - distLength) / (maxRadius - linearRadius);
            }

            // Inner curve. With the defaults, d = 50 gives -30·10/50 = -6; halfway through add-in
            // (1.5 of 3 s) this becomes -3.
            float value = 30.0f * sqrtGravity / distLength;
            if (currentAddInTime < addInTime)
            {
                value *= currentAddInTime / addInTime;
            }
            if (fadeOutTime > 0.0f)
            {
                value *= currentFadeOutTime / fadeOutTime;
            }
            return -value;
        }

        /// <summary>
        /// The collision and check-radius tests run before the maxRadius cutoff, so they apply at
        /// any distance. Both members of a touching pair run this against each other, so Collision
        /// can be raised once from each side. Fading objects are still tested here; only
        /// InCheckRadius filters them out.
        /// </summary>
        public virtual float GetHeightandGradientModifier(Vector2 Pos, ref Vector2 Gradient,Object OtherObject)
        {
            Vector2 distVec = position - Pos;
            float distLength = distVec.Length();

            if (OtherObject != null && OtherObject != this)
            {
                if (distLength < (radius + OtherObject.Radius))
                {
                    RelativityGame.Collision(this, OtherObject);
                }
                // Only ships and wormholes announce themselves to OtherObject's check radius;
                // wormholes do so only when IsEnd is false.
                if (type == ObjectType_Ship || type == ObjectType_Wormhole)
                {
                    if (distLength < OtherObject.CheckRadius)
                    {
                        if (type == ObjectType_Wormhole)
                        {
                            Wormhole w = (Wormhole)this;
                            if (w.IsEnd == false)
                                OtherObject.InCheckRadius(this, distLength);
                        }
                        else
                           OtherObject.InCheckRadius(this, distLength);
                    }
                }
            }

            if (distLength > maxRadius)
            {
                return 0.0f;
            }

            if (distLength < radius)
            {
                distLength = radius;
                Gradient = new Vector2(0);
            }
            else
            {
                float gravScale = gravity / (distLength * distLength);
                distVec.Normalize();
                Gradient = gravScale * distVec;
            }

            if (distLength > linearRadius)
            {
                float value1 = 30.0f * sqrtGravity / linearRadius;
                if (currentAddInTime < addInTime)
                {
                    value1 *= currentAddInTime / addInTime;
                }
                if (fadeOutTime > 0.0f)
                {
                    value1 *= currentFadeOutTime / fadeOutTime;
                }
                return -value1 * (maxRadius - distLength) / (maxRadius - linearRadius);
            }

            float value = 30.0f * sqrtGravity / distLength;
            if (currentAddInTime < addInTime)
            {
                value *= currentAddInTime / addInTime;
            }
            if (fadeOutTime > 0.0f)
            {
                value *= currentFadeOutTime / fadeOutTime;
            }
            return -value;
        }

        /// <summary>
        /// Height only, with no gradient, collision or callbacks. The tail test comes before the
        /// radius clamp, which gives the same values as GetHeightandGradientModifier when radius is
        /// below linearRadius.
        /// </summary>
        public virtual float GetHeightModifier(Vector2 Pos)
        {
            Vector2 distVec = Pos - position;
            float distLength = distVec.Length();

            if (distLength > maxRadius)
            {
                return 0.0f;
            }

            if (distLength > linearRadius)
            {
                float value1 = 30.0f * sqrtGravity / linearRadius;
                if (currentAddInTime < addInTime)
                {
                    value1 *= currentAddInTime / addInTime;

                }
                if (fadeOutTime > 0.0f)
                {
                    value1 *= currentFadeOutTime / fadeOutTime;
                }
                return -value1 * (maxRadius - distLength) / (maxRadius - linearRadius);
            }

            if (distLength < radius)
            {
                distLength = radius;
            }
            float value = 30.0f * sqrtGravity / distLength;
            if (currentAddInTime < addInTime)
            {
                value *= currentAddInTime / addInTime;

            }
            if (fadeOutTime > 0.0f)
            {
                value *= currentFadeOutTime / fadeOutTime;
            }
            return -value;
        }

        /// <summary>
        /// Uniform random angle; the point lies on the rim at the object's current height.
        /// </summary>
        public Vector3 RandomPointOnCircle()
        {
            double angle = RelativityGame.GeneralRandom.NextDouble() * Math.PI * 2;
            float x = (float)(Math.Cos(angle));
            float y = (float)(Math.Sin(angle));
            return new Vector3(x * radius + Position.X, height, y * radius + Position.Y);
        }

        /// <summary>
        /// Emits perFrame booster particles from random rim points, rising straight up at 1.5 to
        /// 3.5. Nothing is emitted when the object is outside the draw rectangle.
        /// </summary>
        public void UpdateFire(int perFrame)
        {
            Vector2 minDrawV = RelativityGame.MainScreen.DrawMin();
            Vector2 maxDrawV = RelativityGame.MainScreen.DrawMax();
            if (position.X > minDrawV.X && position.X < maxDrawV.X && position.Y > minDrawV.Y && position.Y < maxDrawV.Y)
            {
                for (int i = 0; i < perFrame; i++)
                {
                    double angle = RelativityGame.GeneralRandom.NextDouble() * Math.PI * 2;
                    float v = 1.5f + (float)(RelativityGame.GeneralRandom.NextDouble()) * 2.0f;
                    float x = (float)(Math.Cos(angle));
                    float y = (float)(Math.Sin(angle));
                    Vector3 velocityP = new Vector3(0, v, 0);
                    Vector3 p = new Vector3(x * radius + Position.X, height, y * radius + Position.Y);
                    RelativityGame.BoosterParticles.AddParticle(p, velocityP);
                }
            }
        }

        public virtual void Update(Object objectListHead, GameTime gameTime)
        {
            // The frame time is capped at 1/20 s, so a 0.1 s stall integrates as 0.05 s.
            float time = (float)(gameTime.ElapsedGameTime.TotalSeconds);
            if (time > (1.0f / 20.0f))
            {
                time = (1.0f / 20.0f);
            }
            if (currentAddInTime < addInTime)
            {
                currentAddInTime += time;
            }
            // Fading objects count down in unscaled time and skip all physics. When the timer
            // passes zero the object is removed from the galaxy and its timers are reset, so it
            // fades back in over 3 s if it is added again.
            if (fadeOutTime > 0.0f)
            {
                currentFadeOutTime -= time;
                if (currentFadeOutTime < 0.0f)
                {
                    galaxy.RemoveHeavyObject(this);

                    addInTime = 3.0f;
                    currentAddInTime = 0.0f;
                    currentFadeOutTime = 0.0f;
                    fadeOutTime = 0.0f;
                }
                return;
            }
            time = time * speedModifier;
            CalculateHeightAndAccel(objectListHead);
            if (!IsFixed)
            {
                // Acceleration is scaled by 12 and divided by gamma². gamma is then recomputed
                // from this candidate speed. For example, a speed of 20 gives d 0.5 and gamma ≈
                // 1.155, so later pushes keep about 3/4 of their strength.
                Vector2 newVelocity = velocity + (time*12.0f) * (gravityModifier * gravityAccel + externalAccel) / (gamma * gamma);

                float d = newVelocity.Length() / 40.0f;
                // At or above the cap of 40, the step is taken only if it lowers the speed, and
                // gamma keeps its previous value.
                if (d >= 1.0f)
                {
                    if (newVelocity.Length() < velocity.Length())
                    {   //slowing down but still going too fast
                        velocity += (time * 12.0f) * (gravityModifier * gravityAccel + externalAccel) / (gamma * gamma);
                    }
                }
                else
                {
                    gamma = 1.0f - d * d;
                    gamma = (float)(Math.Sqrt(gamma));
                    gamma = 1.0f / gamma;
                    velocity += (time * 12.0f) * (gravityModifier * gravityAccel + externalAccel) / (gamma * gamma);
                }

                // Hard clamp to the cap of 40, in case the step from a slower speed overshoots.
                if (velocity.Length() > 40.0f)
                {
                    velocity.Normalize();
                    velocity *= 40.0f;
                }
                // Uses the velocity just updated, so position follows the new velocity within the
                // same step.
                position += time  * velocity;

                // Faster objects reach further, because both radii grow with gamma.
                maxRadius = mass * gamma * MAXRANGE_DISTANCE_PER_MASS + MAXRANGE_DISTANCE_OFFSET;
                linearRadius = mass * gamma * LINEAR_DISTANCE_PER_MASS + LINEAR_DISTANCE_OFFSET;

                effectMin = position - new Vector2(maxRadius, maxRadius);
                effectMax = position + new Vector2(maxRadius, maxRadius);
                // Within maxOrbitHoldDist of the ring, radial pushes move the object back onto the
                // ring, and a tangential correction moves its sideways speed toward
                // orbitHoldSpeed. A positive dist means the object is outside the ring, so it is
                // pulled inward. The radial push stops once the inward speed reaches the 0.2
                // threshold.
                if (orbits.Object != null)
                {
                    Vector2 towardsOrb = orbits.Object.Position - position;
                    float distTowards = towardsOrb.Length();
                    float dist = distTowards - orbitalDist;
                    float dist2 = dist;
                    if (dist2 < 0)
                    {
                        dist2 = -dist2;
                    }
                    towardsOrb.Normalize();
                    if (dist2 < maxOrbitHoldDist)
                    {
                        if (dist > 0)
                        {
                            if (Vector2.Dot(velocity, towardsOrb) < 0.2f)
                                velocity += 1.0f * time * towardsOrb * orbitHoldStrength;
                        }
                        else
                        {
                            if (Vector2.Dot(velocity, towardsOrb) > -0.2f)
                                velocity -= 1.0f * time * towardsOrb * orbitHoldStrength;
                        }

                        Vector2 velOrb = velocity;
                        velOrb-= towardsOrb * Vector2.Dot(velOrb, towardsOrb);
                        float velOrbLength = velOrb.Length();
                        float addSpeed = orbitHoldSpeed - velOrbLength;
                        Vector2 newVel = velOrb;
                        newVel.Normalize();
                        velocity += 3.0f * time * addSpeed * orbitHoldStrength * newVel;
                    }
                    else
                    {
                        // Outside the band, the orbit is captured again at the current distance if
                        // it lies within 20 of the original ring. For example, with original 100,
                        // band 5 and distance 110, orbitalDist becomes 110 with strength 0.5, and
                        // the next frame is inside the band.
                        float dist3 = distTowards - originalOrbitalDist;
                        if (dist3 < 0)
                        {
                            dist3 = -dist3;
                        }
                        if (dist3 < 20.0f)
                        {
                            orbitalDist = distTowards;

                            orbitHoldSpeed = (float)Math.Sqrt(orbitHoldGrav / orbitalDist);
                            orbitHoldStrength = 0.5f;
                        }
                    }
                }
                
            } else
            {
                // Fixed objects do not move, but their gamma and radii are reset and the effect
                // box still follows their position.
                gamma = 1.0f;

                maxRadius = mass * gamma * MAXRANGE_DISTANCE_PER_MASS + MAXRANGE_DISTANCE_OFFSET;
                linearRadius = mass * gamma * LINEAR_DISTANCE_PER_MASS + LINEAR_DISTANCE_OFFSET;

                effectMin = position - new Vector2(maxRadius, maxRadius);
                effectMax = position + new Vector2(maxRadius, maxRadius);
            }
            // Recomputed every frame from gamma, so the well grows while an object moves fast;
            // gravityModifier is not part of it.
            gravity = mass*gamma;
            sqrtGravity = (float)Math.Sqrt(gravity);

            // External forces last a single step, so callers must add them again before every
            // Update.
            externalAccel = new Vector2(0f, 0);
        }
        /// <summary>
        /// Returns the perpendicular distance from the object's 3D centre to the line through
        /// linePoint. The projection formula assumes lineDir has unit length. Fading objects return
        /// 10,000,000, so a search for the smallest distance passes over them.
        /// </summary>
        public virtual float FindDistance(Vector3 linePoint, Vector3 lineDir)
        {
            if (fadeOutTime > 0.0f)
            {
                return 10000000f;
            }
            Vector3 distVec = new Vector3(position.X,height,position.Y);
            distVec -= linePoint;
            distVec -=Vector3.Dot(distVec,lineDir) * lineDir;
            float dist = distVec.Length();
            return dist;
        }
    }
}
