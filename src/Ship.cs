/*
 * Models one spaceship in a physics-driven galaxy, from docking to flight to its removal. A ship
 * waits docked on a planet, is launched by the thumbstick or by CheckForAutoPilotLaunch, and is
 * then steered each frame by Update. Update runs UpdateAutoPilot when the autopilot is on, and
 * both that path and manual stick input feed thrust through AccelInDirection. AccelInDirection
 * spends fuel and lifetime and adds force to the base-class externalAccel. A flight ends in
 * PlanetCollision (land, settle, attack or burn up), in running out of fuel or time, or in
 * destruction by projectiles, and each of these exits clears the main screen's references to the
 * ship. SaveObjectData and LoadObjectData write and read the same fields in the same line order,
 * and FixLinks must run after loading to turn stored link indices back into objects.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using System.Globalization;

namespace Relativity
{
    /// <summary>
    /// A ship object that adds fuel, lifetime, upgrade levels, lasers, shields, autopilot steering
    /// and the special bomb, wave and wormhole behaviours to the base Object's physics.
    /// </summary>
    public class Ship : Object
    {
        private String name;

        private String info;

        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        public String Info
        {
            get { return info; }
            set { info = value; }
        }

        /// <summary>
        /// Values for shipType. Only ShipType_PlayerShip launches with a population cost and can
        /// land or settle; every other type burns up on any planet contact.
        /// </summary>
        public const int ShipType_PlayerShip = 0;
        public const int ShipType_Wave = 1;
        public const int ShipType_Bomb = 2;
        public const int ShipType_Wormhole = 3;

        /// <summary>
        /// Autopilot destination planet. An ObjectLink wrapping null means the autopilot flies to
        /// targetPos instead.
        /// </summary>
        ObjectLink targetPlanet;
        /// <summary>
        /// Point the autopilot flies to when targetPlanet holds no planet. While a planet is
        /// targeted, it is overwritten each frame with that planet's position.
        /// </summary>
        protected Vector2 targetPos;
        protected float targetSpeed;
        /// <summary>
        /// While positive, the point-target arrival radius in UpdateAutoPilot shrinks from 30 to 6
        /// units; it counts down in game seconds.
        /// </summary>
        protected float strictTimer;
        public ObjectLink TargetPlanet
        {
            get { return targetPlanet; }
            set { targetPlanet = value; }
        }

        public Vector2 TargetPos
        {
            get { return targetPos; }
            set { targetPos = value; }
        }

        public Vector2 LaunchedPos
        {
            get { return launchedPos; }
            set { launchedPos = value; }
        }

        public int ShipType
        {
            get { return shipType; }
            set { shipType = value; }
        }

        public float TargetSpeed
        {
            get { return targetSpeed; }
            set { targetSpeed = value; }
        }
        public float LaserPower
        {
            get { return laserPower; }
            set { laserPower = value; }
        }

        public float TimeBetweenShots
        {
            get { return timeBetweenShots; }
            set { timeBetweenShots = value; }
        }

        public float MaxEntryVelocityPerPower
        {
            get { return maxEntryVelocityPerPower; }
            set { maxEntryVelocityPerPower = value; }
        }

        public bool OnAutoPilot
        {
            get { return onAutoPilot; }
            set { onAutoPilot = value; }
        }

        public bool AutoPilotMenuOpen
        {
            get { return autoPilotMenuOpen; }
            set { autoPilotMenuOpen = value; }
        }

        public float FuelCapacity
        {
            get { return fuelCapacity; }
            set { fuelCapacity = value; }
        }

        public float TimeSpan
        {
            get { return timeSpan; }
            set { timeSpan = value; }
        }

        public float TimeRemaining
        {
            get { return timeRemaining; }
            set { timeRemaining = value; }
        }


        public float Fuel
        {
            get { return fuel; }
            set { fuel = value; }
        }

        public float EnginePower
        {
            get { return enginePower; }
            set { enginePower = value; }
        }

        public float FuelConsumptionPerSec
        {
            get { return fuelConsumptionPerSec; }
            set { fuelConsumptionPerSec = value; }
        }

        public Planet DockedWith
        {
            get { return dockedWith; }
            set { dockedWith = value; }
        }

        public Ship NextDocked
        {
            get { return nextDocked; }
            set { nextDocked = value; }
        }

        public Ship PreviousDocked
        {
            get { return previousDocked; }
            set { previousDocked = value; }
        }

        public int EnginesLevel
        {
            get { return enginesLevel; }
            set { enginesLevel = value; }
        }

        public int LasersLevel
        {
            get { return lasersLevel; }
            set { lasersLevel = value; }
        }

        public int Voyages
        {
            get { return voyages; }
            set { voyages = value; }
        }

        public int ShipShieldingLevel
        {
            get { return shipShieldingLevel; }
            set { shipShieldingLevel = value; }
        }

        public int LifespanLevel
        {
            get { return lifespanLevel; }
            set { lifespanLevel = value; }
        }
        public float CurrentShield
        {
            get { return currentShield; }
            set { currentShield = value; }
        }
        /// <summary>
        /// Planet the ship is docked on (null in flight), plus the neighbours used by that planet's
        /// docked-ship list.
        /// </summary>
        protected Planet dockedWith;
        protected Ship nextDocked;
        protected Ship previousDocked;

        protected float enginePower;
        /// <summary>
        /// Seconds of thrust per emitted particle at full alignment. AddParticlesForBoost divides
        /// these by the thrust's alignment, so weaker components emit more slowly.
        /// </summary>
        protected float mainBoostParticleRate;
        protected float otherBoostParticleRate;
        protected float mainBoostParticleTimer;
        protected float reverseBoostParticleTimer;
        protected float sideBoostParticleTimer;

        protected float fuelCapacity;
        protected float fuel;
        protected float fuelConsumptionPerSec;
        protected float timeSpan;
        protected float timeRemaining; // time limit to get home
        /// <summary>
        /// Multiplied by enginePower to widen the safe landing speed. For example, 0.4 × 40 = 16
        /// gives a limit of 30 + 16 = 46 in PlanetCollision.
        /// </summary>
        protected float maxEntryVelocityPerPower;

        /// <summary>
        /// Cooldown in uncorrected seconds. A shot is allowed only when it is at or below zero, and
        /// it is reset to timeBetweenShots after firing.
        /// </summary>
        protected float shootTimer;
        protected float timeBetweenShots;
        protected float laserPower;

        protected float fullShield;
        protected float currentShield;

        protected int enginesLevel;
        protected int lasersLevel;
        protected int shipShieldingLevel;
        protected int lifespanLevel;
        protected int voyages;

        /// <summary>
        /// Set only by the Destroy override, so other code can tell that this ship was shot down or
        /// otherwise destroyed through that path.
        /// </summary>
        public bool bShipDestroyed;

        protected bool onAutoPilot;

        protected bool autoPilotMenuOpen;
        /// <summary>
        /// Remaining distance to the target recorded while the ship was still nearer its launch
        /// point than its target. Once the ship has travelled past it, the autopilot starts
        /// braking.
        /// </summary>
        protected float autoPilotAccelDist;

        /// <summary>
        /// Where the current flight began. UpdateAutoPilot compares distance from here with
        /// distance to the target to decide when to stop accelerating.
        /// </summary>
        protected Vector2 launchedPos;

        /// <summary>
        /// Unit heading the autopilot is steering along, recomputed every updateAutoDirectionEvery
        /// seconds and bent around stars, black holes and planets.
        /// </summary>
        protected Vector2 autoPlanetDir;
        /// <summary>
        /// Interval between heading recomputations (0.1 s); updateAutoTimer counts down toward the
        /// next one.
        /// </summary>
        protected float updateAutoDirectionEvery;
        protected float updateAutoTimer;

        protected int shipType;
        /// <summary>
        /// Positive while engine sound should play. AddParticlesForBoost sets it to 0.2 when on
        /// screen, and Update starts or stops shipBoostLoop from it.
        /// </summary>
        protected float shipBoostTimer;
        /// <summary>
        /// True once the current heading was chosen to dodge an object. It is cleared at every
        /// heading recompute.
        /// </summary>
        protected bool autoPilotAvoidingPlanet;

        /// <summary>
        /// First wormhole laid by a wormhole-type ship. It is null until the A button lays it and
        /// is cleared again when the end is laid.
        /// </summary>
        protected ObjectLink wormholeStart;

        /// <summary>
        /// Looping engine sound instance. It is non-null only while playing, and every teardown
        /// path stops it and sets it back to null.
        /// </summary>
        private SoundEffectInstance shipBoostLoop;

        /// <summary>
        /// Sets starting physics and gameplay values. Launched overwrites engine, fuel, lifetime,
        /// laser and shield values from the upgrade levels at each launch, so most of these only
        /// matter before the first launch.
        /// </summary>
        public Ship()
        {
            speedModifier = 1.0f;
            gravityModifier = 8.0f;
            mass = 0.2f;
            radius = 3;
            Type = Object.ObjectType_Ship;
            dockedWith = null;

            enginePower = 30.0f;

            mainBoostParticleRate = 0.015f;
            otherBoostParticleRate = 0.03f;

            mainBoostParticleTimer = 0.0f;
            reverseBoostParticleTimer = 0.0f;
            sideBoostParticleTimer = 0.0f;

            maxEntryVelocityPerPower = 0.4f;

            strictTimer = 0.0f;

            fuelCapacity = 80.0f;
            fuel = 80.0f;
            fuelConsumptionPerSec = 5.0f;

            timeRemaining = 35.0f;
            timeSpan = 35.0f;

            shootTimer = 0;
            timeBetweenShots = 0.8f;

            // Draws a random name from the game's shared generator, so building a ship advances
            // GeneralRandom.
            name = RelativityGame.TheGame.NameGenerator.CreateShipName(RelativityGame.GeneralRandom);

            enginesLevel = 0;
            lasersLevel = 0;
            shipShieldingLevel = 0;
            lifespanLevel = 0;

            laserPower = 0;

            fullShield = 500;
            currentShield = 500;

            autoPilotAccelDist = 0;

            voyages = 0;

            onAutoPilot = false;
            autoPilotMenuOpen = false;

            // Starts with an empty link so later code can read targetPlanet.Object and Index
            // without null checks on the link itself.
            targetPlanet = new ObjectLink(null);

            CreateInfoString();

            shipType = ShipType_PlayerShip;

            autoPlanetDir = new Vector2(0);
            updateAutoDirectionEvery = 0.1f;
            // Negative so the first UpdateAutoPilot frame recomputes the heading immediately.
            updateAutoTimer = -1.0f;

            targetPos = new Vector2(0.1f, 0.1f);

            autoPilotAvoidingPlanet = false;

            wormholeStart = new ObjectLink(null);

            shipBoostTimer = -1.0f;

            bShipDestroyed = false;
        }

        /// <summary>
        /// Writes ship state after the base object's data, one value per line. LoadObjectData reads
        /// the same fields back in exactly this order, so any field added here must be added at the
        /// same spot there. Values such as shootTimer, strictTimer, autoPlanetDir and the particle
        /// timers' siblings not listed are not written.
        /// </summary>
        public override void SaveObjectData(StreamWriter sw)
        {
            base.SaveObjectData(sw);
            RelativityGame.Write(sw, name);
            RelativityGame.Write(sw, launchedPos);
            RelativityGame.Write(sw, enginePower);
            RelativityGame.Write(sw, mainBoostParticleRate);
            RelativityGame.Write(sw, otherBoostParticleRate);
            RelativityGame.Write(sw, mainBoostParticleTimer);
            RelativityGame.Write(sw, reverseBoostParticleTimer);
            RelativityGame.Write(sw, sideBoostParticleTimer);

            RelativityGame.Write(sw, fuelCapacity);
            RelativityGame.Write(sw, fuel);
            RelativityGame.Write(sw, fuelConsumptionPerSec);
            RelativityGame.Write(sw, timeSpan);
            RelativityGame.Write(sw, timeRemaining);
            RelativityGame.Write(sw, maxEntryVelocityPerPower);

            RelativityGame.Write(sw, enginesLevel);
            RelativityGame.Write(sw, lasersLevel);
            RelativityGame.Write(sw, shipShieldingLevel);
            RelativityGame.Write(sw, lifespanLevel);

            RelativityGame.Write(sw, laserPower);
            RelativityGame.Write(sw, fullShield);
            RelativityGame.Write(sw, currentShield);

            RelativityGame.Write(sw, shipType);

            RelativityGame.Write(sw, targetSpeed);
            // Links are saved as their indices rather than references; FixLinks resolves them
            // after loading.
            RelativityGame.Write(sw, targetPlanet.Index);
            RelativityGame.Write(sw, onAutoPilot);
            RelativityGame.Write(sw, autoPilotAccelDist);
            RelativityGame.Write(sw, wormholeStart.Index);
            RelativityGame.Write(sw, targetPos);
            RelativityGame.Write(sw, timeBetweenShots);
            RelativityGame.Write(sw, voyages);
        }

        /// <summary>
        /// Reads lines in the same order SaveObjectData wrote them, parsing floats with the
        /// invariant culture so a saved "0.5" reads the same on any locale. A missing or reordered
        /// line shifts every later field.
        /// </summary>
        public override void LoadObjectData(StreamReader sr)
        {
            base.LoadObjectData(sr);

            // The name takes exactly one line, matching the single value written for it.
            name = sr.ReadLine();
            launchedPos = RelativityGame.ReadVector2(sr);

            String line = sr.ReadLine();
            enginePower = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

            line = sr.ReadLine();
            mainBoostParticleRate = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

            line = sr.ReadLine();
            otherBoostParticleRate = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

            line = sr.ReadLine();
            mainBoostParticleTimer = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

            line = sr.ReadLine();
            reverseBoostParticleTimer = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

            line = sr.ReadLine();
            sideBoostParticleTimer = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

            line = sr.ReadLine();
            fuelCapacity = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

            line = sr.ReadLine();
            fuel = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

            line = sr.ReadLine();
            fuelConsumptionPerSec = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

            line = sr.ReadLine();
            timeSpan = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

            line = sr.ReadLine();
            timeRemaining = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

            line = sr.ReadLine();
            maxEntryVelocityPerPower = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

            line = sr.ReadLine();
            enginesLevel = Convert.ToInt32(line);

            line = sr.ReadLine();
            lasersLevel = Convert.ToInt32(line);

            line = sr.ReadLine();
            shipShieldingLevel = Convert.ToInt32(line);

            line = sr.ReadLine();
            lifespanLevel = Convert.ToInt32(line);

            line = sr.ReadLine();
            laserPower = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

            line = sr.ReadLine();
            fullShield = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

            line = sr.ReadLine();
            currentShield = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);
            line = sr.ReadLine();
            shipType = Convert.ToInt32(line);

            
            line = sr.ReadLine();
            targetSpeed = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

            line = sr.ReadLine();
            targetPlanet.Index = Convert.ToInt32(line);
            line = sr.ReadLine();
            onAutoPilot = Convert.ToBoolean(line);
            line = sr.ReadLine();
            autoPilotAccelDist = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);
            

            line = sr.ReadLine();
            wormholeStart.Index = Convert.ToInt32(line);

            targetPos = RelativityGame.ReadVector2(sr);
            line = sr.ReadLine();
            timeBetweenShots = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);
            line = sr.ReadLine();
            voyages = Convert.ToInt32(line);

            // Rebuilds the owner's defence drone count from saved state: an autopilot ship whose
            // target link index is 0 is counted. This is the same kind of ship
            // CheckRemovedDefenceDrone later subtracts.
            if( onAutoPilot && targetPlanet.Index == 0)
            {
                RelativityGame.Gods[OwnerGod].NumDefenceDrones += 1;
            }

            // Regenerates the random description from the loaded voyages and upgrade levels, so
            // the text may differ from before saving.
            CreateInfoString();
        }

        /// <summary>
        /// Must run after all objects are loaded, so the indices read in LoadObjectData can be
        /// resolved into objects before any update uses them.
        /// </summary>
        public override void FixLinks()
        {
            targetPlanet.FixLink();
            wormholeStart.FixLink();
            base.FixLinks();
        }


        /// <summary>
        /// Prepares a fresh flight. It counts the voyage and sets engine, fuel, lifetime, laser and
        /// shield values from the four upgrade levels, then refills fuel and time. Levels outside 0
        /// to 3 match no case and keep whatever values the ship already had.
        /// </summary>
        public void Launched()
        {
            voyages++;
            // Each speedster the owner has, up to three, adds 20% engine power. For example, 2
            // speedsters give a factor of 1.4, so engine level 1 yields 90 × 1.4 = 126.
            int numSpeedsters = RelativityGame.Gods[OwnerGod].CountSpeedster();
            if (numSpeedsters > 3) numSpeedsters = 3;
            float speedsterFactor = 1.0f + 0.2f * numSpeedsters;

            // Engine level sets tank size and thrust. Level 3 uses a very large capacity so fuel
            // effectively never runs out.
            switch (enginesLevel)
            {
                case 0:
                    fuelCapacity = 80;
                    enginePower = 40.0f * speedsterFactor;
                    break;
                case 1:
                    fuelCapacity = 150;
                    enginePower = 90.0f * speedsterFactor;
                    break;
                case 2:
                    fuelCapacity = 250;
                    enginePower = 400.0f * speedsterFactor;
                    break;
                case 3:
                    fuelCapacity = 100000;
                    enginePower = 400.0f * speedsterFactor;
                    break;
            }

            // Lifetime levels 0 and 1 share 35 seconds. Level 3 is large enough that OutOfTime
            // effectively never triggers.
            switch (lifespanLevel)
            {
                case 0:
                case 1:
                    timeSpan = 35.0f;
                    break;
                case 2:
                    timeSpan = 80.0f;
                    break;
                case 3:
                    timeSpan = 10000000.0f;
                    break;
            }

            // Level 0 has zero laser power, so ShootInDirection and UpdateAutoShoot never fire,
            // whatever timeBetweenShots says.
            switch (lasersLevel)
            {
                case 0:
                    laserPower = 0;
                    timeBetweenShots = 15.0f;
                    break;
                case 1:
                    laserPower = 100;
                    timeBetweenShots = 1.2f;
                    break;
                case 2:
                    laserPower = 300;
                    timeBetweenShots = 0.5f;
                    break;
                case 3:
                    laserPower = 500;
                    timeBetweenShots = 0.25f;
                    break;
            }

            // Both full and current shield are reset, so damage taken on an earlier flight does
            // not carry over.
            switch (shipShieldingLevel)
            {
                case 0:
                    fullShield = 50;
                    currentShield = 50;
                    break;
                case 1:
                    fullShield = 100;
                    currentShield = 100;
                    break;
                case 2:
                    fullShield = 200;
                    currentShield = 200;
                    break;
                case 3:
                    fullShield = 350;
                    currentShield = 350;
                    break;
            }
            // Refill happens after the switches so the new capacity and lifetime are used.
            fuel = fuelCapacity;
            timeRemaining = timeSpan;
        }
        /// <summary>
        /// Stops the engine loop without any other teardown.
        /// </summary>
        public override void StopSounds()
        {
            if (shipBoostLoop != null)
            {
                shipBoostLoop.Stop();
                shipBoostLoop = null;
            }
        }

        /// <summary>
        /// Ships with an owner (index 0 or above) take that owner's map colour; ownerless ships use
        /// the base colour.
        /// </summary>
        public override Color GetMapColor()
        {
            if (OwnerGod >= 0)
            {
                return RelativityGame.Gods[OwnerGod].MapColour;
            }
            else
            {
                return base.GetMapColor();
            }
        }

        /// <summary>
        /// Draws a label at x = 80 and then one 15×15 goldenrod square per level, 25 px apart, on
        /// the next row. It advances y by 27 + 37 = 64 so consecutive calls stack.
        /// </summary>
        private void DrawLevel(SpriteBatch spriteBatch, ref int y, String text, int level)
        {
            int x = 80;
            Vector2 pos = new Vector2((float)x, (float)y);
            Vector2 origin = new Vector2(0.0f, 0.0f);
            spriteBatch.DrawString(RelativityGame.FontVedana14, text, pos, Color.White, 0.0f, origin, 1.0f, SpriteEffects.None, 0.5f);
            y += 27;

            for (int i = 0; i < level; i++)
            {
                Rectangle bar = new Rectangle(x + (i * 25), y, 15, 15);
                spriteBatch.Draw(RelativityGame.DotImage, bar, Color.Goldenrod);
            }

            y += 37;
        }

        /// <summary>
        /// Draws the ship name and a shield bar on the HUD at fixed screen coordinates.
        /// </summary>
        public void RenderSelectedHUD(SpriteBatch spriteBatch, GameTime gameTime)
        {
            int y = 60;

            int x = 80;

            Vector2 origin = new Vector2(0.0f, 0.0f);

            Vector2 pos = new Vector2((float)x, (float)y);

            spriteBatch.DrawString(RelativityGame.FontVedana30, Name, pos, Color.White, 0.0f, origin, 1.0f, SpriteEffects.None, 0.5f);

            pos = new Vector2((float)(x + 550), (float)(y + 15));
            spriteBatch.DrawString(RelativityGame.FontVedana22, "Shield:", pos, Color.White, 0.0f, origin, 1.0f, SpriteEffects.None, 0.5f);

            // Bar width scales with remaining shield. For example, 25 of 50 gives 230 × 0.5 = 115
            // px.
            Rectangle shieldBox = new Rectangle(x + 660, y + 15, (int)(230*(currentShield / fullShield)), 40);
            
            spriteBatch.Draw(RelativityGame.Background, shieldBox, new Color((byte)255, (byte)100, (byte)0, (byte)128));
        }

        /// <summary>
        /// Launches a docked autopilot ship on its own. It needs a player-style planet, autopilot
        /// enabled and no fade-out in progress. Player ships also need spare population on the
        /// planet.
        /// </summary>
        public void CheckForAutoPilotLaunch()
        {
            // Ships docked on planets without a PlayerPlanet, or not docked at all, never
            // auto-launch.
            if( dockedWith == null || dockedWith.PlayerPlanet == null )
            {
                return;
            }

            if (onAutoPilot == false)
            {
                return;
            }

            // A ship fading out after landing stays docked until the fade ends.
            if( fadeOutTime > 0.0f )
            {
                return;
            }

            PlayerPlanet pPlanet = dockedWith.PlayerPlanet;
            if (pPlanet != null)
            {
                // Only player-type ships pay population and get fresh stats from Launched. Other
                // types launch with their current values.
                if (shipType == ShipType_PlayerShip)
                {
                    if (pPlanet.Population <= RelativityGame.MIN_POP_LAUNCH)
                    {
                        if (OwnerGod == Planet.GOD_PLAYER)
                        {
                            RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_NOTENOUGH);
                        }
                        return;
                    }

                    // Launching moves 100 population onto the ship; landing on an own planet in
                    // PlanetCollision adds 100 back.
                    pPlanet.Population -= 100;

                    Launched();

                    if (OwnerGod == Planet.GOD_PLAYER)
                    {
                        RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_SHIPLAUNCHED);
                    }

                }
                // Runs for every ship type docked on a PlayerPlanet, after Launched when that ran,
                // so the planet's adjustments apply on top of the base level stats.
                pPlanet.UpdateShipLevels(this);
            }


            // Heads toward the target planet if there is one, otherwise in a random direction.
            Vector2 launchDir = new Vector2(0.0f);
            if (targetPlanet.Object != null)
            {
                launchDir = targetPlanet.Object.Position - dockedWith.Position;
                
            }
            else
            {
                // Only the X and Z components are used, because the 2D plane maps to 3D as (x, 0,
                // y).
                Vector3 randV = RandomPointOnCircle();
                launchDir.X = randV.X;
                launchDir.Y = randV.Z;
            }
            launchDir.Normalize();
            Launch(launchDir, 1.0f);
        }

        /// <summary>
        /// Places the ship just outside its dock planet, gives it the planet's velocity plus dir ×
        /// speed, and moves it from the planet's docked list into the galaxy. dockedWith must be
        /// non-null when this is called.
        /// </summary>
        public void Launch(Vector2 dir, float speed)
        {
            velocity = dir * speed;
            // The 1.2 factor starts the ship clear of the planet's surface. For example, planet
            // radius 20 and ship radius 3 give an offset of 1.2 × 23 = 27.6 units.
            position = dockedWith.Position + (dir * 1.2f * (dockedWith.Radius + Radius));
            // Adds the planet's motion so the launch speed is relative to the planet.
            velocity += dockedWith.Velocity;

            launchedPos = position;

            // The ship joins the heavy object list before leaving the planet, so it is always
            // tracked somewhere.
            RelativityGame.Galaxies[0].AddHeavyObject(this);
            Planet p = dockedWith;
            p.RemoveDockedShip(this);
            // If this was the planet's last docked ship while attackers are present, the planet is
            // told it has no defenders left.
            if (p.DockedListHead == null && p.AttackListHead != null)
            {
                p.RemovedLastDefender();
            }
            // Recomputes height and acceleration against the galaxy's heavy objects right away, so
            // the first flight frame starts with current forces.
            CalculateHeightAndAccel(RelativityGame.Galaxies[0].HeavyObjectListHead);
        }

        /// <summary>
        /// Fires at the nearest enemy found by the base class, if lasers are fitted. checkRadius is
        /// set every call, and Squishian ships widen it when moving faster than 16.
        /// </summary>
        public void UpdateAutoShoot(GameTime gameTime)
        {
            if (laserPower <= 0.0f)
            {
                return;
            }

            // Default search radius for enemies.
            checkRadius = 160.0f;

            float thisLength = Velocity.Length();

            if (OwnerGod == Planet.GOD_SQUISHIANS)
            {
                if (thisLength > 16.0f)
                {
                    checkRadius = 240.0f;
                }
                else
                {
                    checkRadius = 170.0f;
                }
            }

            if (nearestEnemyObject != null)
            {
                Vector2 dirV = nearestEnemyObject.Position - position;
                dirV.Normalize();
                // Above laser level 1 the shot is led toward where the target will be, using the
                // same projectile speed of 40 that ShootInDirection gives projectiles.
                if (lasersLevel > 1)
                {
                    dirV = RelativityGame.CalculateProjectileDirection(nearestEnemyObject, position, 40.0f);
                }

                ShootInDirection(dirV);


                // Clears the found target after each shot attempt so the next search starts from
                // scratch.
                distToObject = 10000000.0f;
                nearestEnemyObject = null;
            }
        }
        /// <summary>
        /// Steers an autopilot ship each frame. It resolves the target, periodically recomputes a
        /// heading that bends around nearby bodies, decides between accelerating, braking and
        /// correcting drift, and applies exactly one AccelInDirection call before trying to shoot.
        /// </summary>
        public void UpdateAutoPilot(Object objectListHead, GameTime gameTime)
        {
            float elapsedSecs = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (fadeOutTime > 0.0f)
            {
                return;
            }

            // Forward speed above 15 in the braking zone triggers active reverse thrust. Above 10,
            // acceleration toward the target stops.
            float maxSpeedAtTop = 15.0f;
            float brakingSpeed = 10.0f;


            Vector2 tPos = targetPos;
            bool bRetarget = false;
            // A live target planet overrides targetPos each frame. A fading target planet is
            // treated as lost.
            if (targetPlanet.AsPlanet() != null)
            {

                tPos = targetPlanet.AsPlanet().Position;
                targetPos = tPos;
                if (targetPlanet.AsPlanet().FadeOutTime > 0.0f)
                {
                    bRetarget = true;
                }
            }
            else
            {
                // The link still has an index but no planet, so the target has disappeared and a
                // new one is chosen.
                if (targetPlanet.Index > 0.0f)
                {
                    bRetarget = true;
                }
            }

            // Picks a random planet of the ship's own god. If that god has none, a random player
            // planet is chosen instead.
            if (bRetarget)
            {
                int newGod = OwnerGod;
                if (RelativityGame.Gods[newGod].NumPlanets == 0)
                {
                    newGod = Planet.GOD_PLAYER;
                }
                int rand = RelativityGame.GeneralRandom.Next(0, RelativityGame.Gods[newGod].NumPlanets);
                targetPlanet = new ObjectLink(RelativityGame.Gods[newGod].Planets[rand]);
                tPos = targetPlanet.AsPlanet().Position;
                targetPos = tPos;
            }

            Vector2 dirTarg = tPos - position;
            float distTarg = dirTarg.Length();

            // The heading is recomputed at most once per updateAutoDirectionEvery seconds; the
            // braking logic below still runs every frame.
            updateAutoTimer -= elapsedSecs;
            // update where we are travelling to head
            if (updateAutoTimer < 0.0f)
            {
                autoPilotAvoidingPlanet = false;
                updateAutoTimer = updateAutoDirectionEvery;

                // At the target point there is no direction to normalise, so a small fixed vector
                // is used.
                if (distTarg < 0.000001f)
                {
                    autoPlanetDir = new Vector2(0.1f, 0.1f);
                }
                else
                {
                    autoPlanetDir = dirTarg;
                    autoPlanetDir.Normalize();
                }


                // Walks every object in the list. Stars, black holes and planets get their own
                // look-ahead distance and clearance radius, and the heading can be changed by any
                // number of them in turn.
                Object currentObject = objectListHead;
                while (currentObject != null)
                {
                    bool bCheck = false;
                    // size of cone checked
                    float checkDist = 120.0f;
                    // distance below which we try avoid
                    float cutOffDist = 50.0f;

                    if (currentObject.Type == Object.ObjectType_Star)
                    {
                        bCheck = true;
                    }

                    if (currentObject.Type == Object.ObjectType_BlackHole)
                    {
                        bCheck = true;
                        checkDist = 1000.0f;
                        cutOffDist = 100.0f;
                    }

                    if (currentObject.Type == Object.ObjectType_Planet)
                    {
                        bCheck = true;
                        checkDist = 70.0f;
                        cutOffDist = 20.0f;
                    }

                    // Faster engines double the look-ahead but keep the same clearance.
                    if (enginesLevel > 1)
                    {
                        checkDist *= 2.0f;
                    }

                    if (bCheck)
                    {
                        Vector2 dirTo = currentObject.Position - position;
                        float dist = dirTo.Length();

                        if (dist < checkDist)
                        {
                            // Only obstacles nearer than the target matter, except when flying to
                            // a point, when every nearby body is checked.
                            if (dist < distTarg || targetPlanet.Object == null)
                            {
                                // Near a point target (within 30), a body closer than its
                                // clearance makes the ship head straight away from it rather than
                                // steer around it.
                                if (targetPlanet.Object == null && distTarg < 30.0f && autoPilotAvoidingPlanet == false)
                                {
                                    if (dist < cutOffDist)
                                    {
                                        autoPilotAvoidingPlanet = true;
                                        autoPlanetDir = -dirTo;
                                        autoPlanetDir.Normalize();
                                    }

                                }
                                else
                                {
                                    // A positive dot means the body lies ahead along the current
                                    // heading; bodies behind are ignored.
                                    float dotF = Vector2.Dot(dirTo, autoPlanetDir);
                                    if (dotF > 0.0f)
                                    {
                                        Vector2 projDir = dirTo - (autoPlanetDir * dotF);
                                        float projDist = projDir.Length();
                                        if (projDist < cutOffDist)
                                        {
                                            autoPilotAvoidingPlanet = true;

                                            projDir.Normalize();
                                            // The new aim is a point cutOffDist from the body on
                                            // the near side of the path. For example, heading
                                            // (1,0) with a star at offset (50,10) gives projDir
                                            // (0,10), length 10 < 50, so the aim becomes offset
                                            // (50,−40).
                                            autoPlanetDir = currentObject.Position - (projDir * cutOffDist);
                                            autoPlanetDir -= position;

                                            autoPlanetDir.Normalize();
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Later bodies are tested against the heading as already bent by earlier ones,
                    // so the last qualifying body decides it.
                    currentObject = currentObject.Next;
                }
            }

            // now try get to where we need to be heading
            Vector2 vToLaunch = launchedPos - position;
            float distToLaunch = vToLaunch.Length();

            // Below 55% of the tank, the ship stops extending its acceleration phase and stops
            // accelerating once forward speed reaches braking speed.
            float fuelLevel = fuel / fuelCapacity;
            bool isLowOnFuel = false;
            if (fuelLevel < 0.55f)
            {
                isLowOnFuel = true;
            }

            // Margin added to launch distance. Upgraded engines use 70 instead of 20, so braking
            // begins earlier.
            float anArrivalMod = 20.0f;
            if (enginesLevel > 0)
            {
                anArrivalMod = 70.0f;
            }
            
            // While the ship is nearer its launch point than its target, it keeps recording the
            // remaining distance. The last value approximates the halfway mark, where braking
            // should start.
            if (distToLaunch + anArrivalMod < distTarg)
            {
                if (isLowOnFuel == false)
                {
                    autoPilotAccelDist = distTarg;
                }
            }

            bool bOrishBrake = false;
            bool bAccelUntilBrake = true;
            Vector2 orishBrakeDir = autoPlanetDir;


            // vBraking is the sideways drift across the heading; lenBraking is the speed along it.
            Vector2 vBraking = velocity - (autoPlanetDir * Vector2.Dot(autoPlanetDir, velocity));
            float lenBraking = Vector2.Dot(velocity, autoPlanetDir);

            // Engines above level 1 brake only within 120 of the target. Lower levels brake once
            // they have travelled past the recorded accelerate distance.
            bool doAccel = false;
            if (enginesLevel > 1)
            {
                if (distTarg < 120.0f)
                {
                    doAccel = true;
                }
            }
            else if (distToLaunch + anArrivalMod > autoPilotAccelDist)
            {
                doAccel = true;
            }

            // In the braking zone above 10 forward speed the ship coasts, and above 15 it also
            // thrusts backwards.
            if (doAccel && lenBraking > brakingSpeed)
            {
                // start counter-accelerating
                bAccelUntilBrake = false;

                if (lenBraking > maxSpeedAtTop)
                {
                    bOrishBrake = true;
                }
            }

            // Arrival radius for point targets. It is 30 normally and 6 while strictTimer is
            // positive.
            float strictDist = 30.0f;

            bool bIsStrict = false;
            if (strictTimer > 0.0f)
            {
                strictDist *= 0.2f;

                strictTimer -= elapsedSecs;
                bIsStrict = true;
            }

            // Arrival at a point target: either keep pushing along an avoidance heading or cancel
            // the current velocity.
            if (targetPlanet.Object == null && distTarg < strictDist)
            {
                if (autoPilotAvoidingPlanet)
                {
                    strictTimer = 3.0f;

                    // just head in this direction
                    Vector3 toDir = new Vector3(autoPlanetDir.X, 0.0f, autoPlanetDir.Y);
                    toDir.Normalize();

                    AccelInDirection(toDir, gameTime);
                }
                else
                {
                    // Thrusts against velocity until speed drops to engine power × 0.005. For
                    // example, 40 × 0.005 = 0.2.
                    if (velocity.Length() > enginePower * 0.005f)
                    {
                        Vector3 toDir = new Vector3(-velocity.X, 0.0f, -velocity.Y);
                        toDir.Normalize();

                        AccelInDirection(toDir, gameTime);
                    }
                }
            }
            else
            {
                // Cruising re-arms the 3-second timer whenever it has lapsed, so the 6-unit
                // arrival radius applies for most of the flight.
                if (!bIsStrict)
                {
                    strictTimer = 3.0f;
                }

                // Large sideways drift (above 7) is corrected first, before any progress toward
                // the target.
                if (vBraking.Length() > 7.0f)
                {
                    vBraking.Normalize();
                    Vector3 toDir = new Vector3(-vBraking.X, 0.0f, -vBraking.Y);
                    toDir.Normalize();
                    AccelInDirection(toDir, gameTime);
                }
                else
                {
                    // Reverse thrust along the heading to shed forward speed.
                    if (bOrishBrake)
                    {
                        Vector3 toDir = new Vector3(orishBrakeDir.X, 0, orishBrakeDir.Y);
                        toDir.Normalize();
                        AccelInDirection(-toDir, gameTime);
                    }
                    else if (vBraking.Length() > 1.0f && enginesLevel < 2)
                    {
                        vBraking.Normalize();
                        Vector3 toDir = new Vector3(-vBraking.X, 0.0f, -vBraking.Y);
                        toDir.Normalize();
                        AccelInDirection(toDir, gameTime);
                    }
                    else
                    {
                        // Accelerates along the heading unless coasting for braking, or low on
                        // fuel while already at braking speed.
                        if (bAccelUntilBrake && (isLowOnFuel == false || lenBraking < brakingSpeed))
                        {
                            Vector3 toDir = new Vector3(autoPlanetDir.X, 0, autoPlanetDir.Y);
                            toDir.Normalize();
                            AccelInDirection(toDir, gameTime);
                        }
                        else
                        {
                            // Zero thrust uses no fuel but still passes through AccelInDirection,
                            // so the lifetime keeps counting down.
                            Vector3 toDir = new Vector3(0, 0, 0);
                            AccelInDirection(toDir, gameTime);
                        }
                    }
                }
            }

            // Runs after steering, so shooting happens on the same frame the thrust was applied.
            UpdateAutoShoot(gameTime);
        }

        /// <summary>
        /// Runs autopilot steering before the base update so its thrust, added to externalAccel, is
        /// in place when the base update runs. It then updates facing, the shot cooldown and the
        /// engine sound.
        /// </summary>
        public override void Update(Object objectListHead, GameTime gameTime)
        {
            if (onAutoPilot)
            {
                UpdateAutoPilot(objectListHead, gameTime);
            }

            base.Update(objectListHead, gameTime);

            Vector2 vel = velocity;

            // Facing changes only when moving, so a stopped ship keeps its last direction.
            if (vel.Length() > 0.001f)
            {
                vel.Normalize();
                ForwardsDirection = vel;
            }
            float elapsedSecs = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Timers here run in uncorrected seconds, elapsed time divided by gamma. With gamma 2,
            // the shot cooldown drains at half rate.
            float elapsedUncorrectedSecs = elapsedSecs / gamma;

            if (shootTimer > 0.0f)
            {
                shootTimer -= elapsedUncorrectedSecs;
            }

            // The engine loop starts the first frame the boost timer is positive and stops the
            // first frame after it lapses.
            if (shipBoostTimer > 0.0f)
            {
                shipBoostTimer -= elapsedUncorrectedSecs;
                if (shipBoostLoop == null)
                {
                    float vol = 0.2f;
                    shipBoostLoop = RelativityGame.SoundManager.Sfxs[SoundManager.SFX_ENGINEFIRING].PlayInstance(vol, 0.0f, 0.0f, true);
                }
            }
            else if(shipBoostLoop != null)
            {
                shipBoostLoop.Stop();
                shipBoostLoop = null;
            }
        }


        /// <summary>
        /// Builds a random text description from the voyage count, then adds one remark about
        /// upgrades. Each call consumes GeneralRandom values, so repeated calls give different
        /// text.
        /// </summary>
        public void CreateInfoString()
        {
            info = "The ";
            info += name;

            int selector;
            // Voyage brackets are 0, 1, 2–4 and 5 or more. The last bracket chooses among four
            // lines.
            if (voyages == 0)
            {
                selector = RelativityGame.GeneralRandom.Next(0, 3);
                if (selector == 0)
                {
                    info += " is a new shiny ship.";
                }
                else if (selector == 1)
                {
                    info += " is fresh of the production line.";
                }
                else
                {
                    info += " still has that new spaceship smell.";
                }
            }
            else if (voyages == 1)
            {
                selector = RelativityGame.GeneralRandom.Next(0, 3);

                if (selector == 0)
                {
                    info += " is just back from her maiden voyage.";
                }
                else if (selector == 1)
                {
                    info += " has made one trip so far.";
                }
                else
                {
                    info += " has finally upped an left home.";
                }
            }
            else if (voyages < 5)
            {
                selector = RelativityGame.GeneralRandom.Next(0, 3);

                if (selector == 0)
                {
                    info += " is just about run in.";
                }
                else if (selector == 1)
                {
                    info += " has seen a few things.";
                }
                else
                {
                    info += " has been around the block.";
                }
            }
            else
            {
                selector = RelativityGame.GeneralRandom.Next(0, 4);
                if (selector == 0)
                {
                    info += " is a seasoned space veteran.";
                }
                else if (selector == 1)
                {
                    info += " has landed in the seedier areas of planets across the galaxy.";
                }
                else if (selector == 2)
                {
                    info += " has seen plenty of action.";
                }
                else
                {
                    info += " has been around several blocks. ";
                }
            }

            // A ship with no engine, shield or laser upgrades gets a general remark. Its lifespan
            // level is not considered.
            if( enginesLevel == 0 && shipShieldingLevel == 0 && lasersLevel == 0)
            {
                selector = RelativityGame.GeneralRandom.Next(0, 3);
                if (selector == 0)
                {
                    info += " There's much else to say though, no weapons, no upgrades, I hope no one shoots at you!";
                }
                else if (selector == 1)
                {
                    info += " She can fly to close by planets... and not much else.";
                }
                else
                {
                    info += " This ship is a great example of why you really need to start working on those upgrades! ";
                }
            }
            else
            {
                // Otherwise one of lasers, engines or shielding is picked at random to describe,
                // even if that one has no upgrade.
                int selector2 = RelativityGame.GeneralRandom.Next(0, 3);

                if (selector2 == 0)
                {
                    if (lasersLevel == 0)
                    {
                        selector = RelativityGame.GeneralRandom.Next(0, 3);
                        
                        if (selector == 0)
                        {
                            info += " She is severely lacking in the weapons department, I hope you don't run into any trouble!";
                        }
                        else if (selector == 1)
                        {
                            info += " You really need to get working on some weaponry.";
                        }
                        else
                        {
                            info += " If anyone shoots at you - RUN! You can't shoot back!";
                        }
                    }
                    else if(lasersLevel == 1)
                    {
                        selector = RelativityGame.GeneralRandom.Next(0, 2);

                        if (selector == 0)
                        {
                            info += " This ship does have some lasers attached to it. Best not to glance at the ship in the next cubicle though.";
                        }
                        else
                        {
                            info += " She has an entry level set of lasers.";
                        }
                    }
                    else if (lasersLevel == 2)
                    {
                        selector = RelativityGame.GeneralRandom.Next(0, 2);

                        if (selector == 0)
                        {
                            info += " With a decent set of lasers fitted, careful where you fire them!";
                        }
                        else
                        {
                            info += " She has a nice set of lasers. ";
                        }
                    }
                    else
                    {
                        selector = RelativityGame.GeneralRandom.Next(0, 3);

                        if (selector == 0)
                        {
                            info += " This ship has the biggest, beefiest set of lasers.";
                        }
                        else if (selector == 1)
                        {
                            info += " The lasers on this ship will make other ships cringe.";
                        }
                        else
                        {
                            info += " She has an awesome set of lasers.";
                        }
                    }
                }
                else if (selector2 == 1)
                {
                    if (enginesLevel == 0)
                    {
                        selector = RelativityGame.GeneralRandom.Next(0, 3);

                        if (selector == 0)
                        {
                            info += " Running away in this ship might be difficult. You'll press the gass but not much will happen.";
                        }
                        else if (selector == 1)
                        {
                            info += " You really need to get working on some engine upgrades. ";
                        }
                        else
                        {
                            info += " This ships engines are the bare minimum needed to get you into space.";
                        }
                    }
                    else if (enginesLevel == 1)
                    {
                        selector = RelativityGame.GeneralRandom.Next(0, 2);

                        if (selector == 0)
                        {
                            info += " She has conventional engines, but at least they are tricked out a bit.";
                        }
                        else
                        {
                            info += " You could beat some ships in a drag race, but I wouldn't get your hopes up.";
                        }
                    }
                    else if (enginesLevel == 2)
                    {
                        selector = RelativityGame.GeneralRandom.Next(0, 2);

                        if (selector == 0)
                        {
                            info += " She has a quantum drive fitted, and can turn on a dime.";
                        }
                        else
                        {
                            info += " This ship can really shift. Still need to keep an eye on the fuel guage though.";
                        }
                    }
                    else
                    {
                        selector = RelativityGame.GeneralRandom.Next(0, 3);

                        if (selector == 0)
                        {
                            info += " This ships engines are the best available. ";
                        }
                        else if (selector == 1)
                        {
                            info += " She can shift around the universe at high speeds for as long as you like. ";
                        }
                        else
                        {
                            info += " This ships engines are an awesome feat of technology. ";
                        }
                    }
                }
                else
                {
                    if (shipShieldingLevel == 0)
                    {
                        selector = RelativityGame.GeneralRandom.Next(0, 3);

                        if (selector == 0)
                        {
                            info += " This ship isn't going to take many hits. ";
                        }
                        else
                        {
                            info += " She is severely low on shielding.";
                        }
                    }
                    else if (shipShieldingLevel == 1)
                    {
                        selector = RelativityGame.GeneralRandom.Next(0, 2);

                        if (selector == 0)
                        {
                            info += " She has an entry level shield upgrade.";
                        }
                        else
                        {
                            info += " This ships shields could have done with more work.";
                        }
                    }
                    else if (shipShieldingLevel == 2)
                    {
                        selector = RelativityGame.GeneralRandom.Next(0, 2);

                        if (selector == 0)
                        {
                            info += " This ship has a fairly tough outer shell.";
                        }
                        else
                        {
                            info += " The shields on this ship will take a good few hits. ";
                        }
                    }
                    else
                    {
                        selector = RelativityGame.GeneralRandom.Next(0, 3);

                        if (selector == 0)
                        {
                            info += " This ship can take a pounding!";
                        }
                        else if (selector == 1)
                        {
                            info += " The shields on this ship are awesome. ";
                        }
                        else
                        {
                            info += " This ships outer shell is really hard to penetrate. ";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves contact with a planet. Depending on ownership, speed, type and habitability,
        /// the ship lands on an own planet, settles a free one, joins an attack on an enemy one, or
        /// burns up. Fading ships are ignored.
        /// </summary>
        public virtual void PlanetCollision(Planet plan)
        {
            if( fadeOutTime > 0.0f )
            {
                //can't collide
                return;
            }

            // A ship whose lifetime has run out burns up on any contact.
            if( timeRemaining < 0.0f )
            {
                BurnUp(plan);
                return;
            }

            // Bombs, waves and wormhole ships never land.
            if (shipType != ShipType_PlayerShip)
            {
                BurnUp(plan);
                return;
            }

            // Landing speed is measured relative to the planet's own motion.
            Vector2 vDiff = velocity - plan.Velocity;
            float lenDif = vDiff.Length();
            if (plan.OwnerGod == OwnerGod)
            {
                // Too fast to land. For example, engine power 40 with factor 0.4 gives a limit of
                // 46, so a relative speed of 50 burns up.
                if (lenDif > 30.0f + maxEntryVelocityPerPower * enginePower)
                {
                    BurnUp(plan);
                }
                else
                {
                    // Notifies the flow controller first, then docks the ship and returns its 100
                    // population to the planet.
                    RelativityGame.CurrentFlowController.ShipLandedOnOwnPlanet(plan, this);

                    plan.AddDockedShip(this);
                    plan.PlayerPlanet.Population += 100;
                    // Runs before onAutoPilot is cleared below, because the drone check only
                    // counts ships still on autopilot.
                    CheckRemovedDefenceDrone();
                    if (RelativityGame.MainScreen.ControlledShip == this)
                    {
                        RelativityGame.MainScreen.ControlledShip = null;
                        RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
                        RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_LockLookAt;
                    }
                    if (autoPilotMenuOpen == true)
                    {
                        RelativityGame.MainScreen.EmptyPopupList();

                        RelativityGame.MainScreen.CameraPullObject = new ObjectLink(null);
                        RelativityGame.MainScreen.CameraPullRange = 100.0f;
                        RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
                        RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_LockLookAt;

                        RelativityGame.MainScreen.CameraFadeInTime = 1.0f;
                        autoPilotMenuOpen = false;
                    }
                    onAutoPilot = false;

                    // The 5-second fade blocks further collisions and auto-launch until it ends.
                    currentFadeOutTime = 5.0f;
                    fadeOutTime = 5.0f;

                    if (RelativityGame.MainScreen.LookAtObject.Object == this)
                    {
                        RelativityGame.MainScreen.LookAtObject = new ObjectLink(null);
                        RelativityGame.MainScreen.CentralWheelMenu = null;
                    }
                }
            }
            else
            {
                // Settling needs an unowned planet whose habitability level is within the owner's
                // terraforming level.
                if (plan.HabitableLevel <= RelativityGame.Gods[OwnerGod].TerraformLevel && plan.OwnerGod < 0)
                {
                    if (lenDif > 30.0f + maxEntryVelocityPerPower * enginePower)
                    {
                        BurnUp(plan);
                        return;
                    }
                    if (OwnerGod == Planet.GOD_PLAYER)
                    {
                        RelativityGame.CurrentFlowController.PlanetSettled(plan, this);

                        plan.SetPlayerPlanet();
                        plan.AddDockedShip(this);
                        // A newly settled player planet starts at exactly 100 population,
                        // replacing any earlier value.
                        plan.PlayerPlanet.Population = 100;
                        CheckRemovedDefenceDrone();
                        if (RelativityGame.MainScreen.ControlledShip == this)
                        {
                            RelativityGame.MainScreen.ControlledShip = null;
                            RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
                            RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_LockLookAt;
                        }
                        if (autoPilotMenuOpen == true)
                        {
                            RelativityGame.MainScreen.EmptyPopupList();

                            RelativityGame.MainScreen.CameraPullObject = new ObjectLink(null);
                            RelativityGame.MainScreen.CameraPullRange = 100.0f;

                            RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
                            RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_LockLookAt;
                            autoPilotMenuOpen = false;
                            RelativityGame.MainScreen.CameraFadeInTime = 1.0f;
                        }
                        onAutoPilot = false;

                        currentFadeOutTime = 5.0f;
                        fadeOutTime = 5.0f;

                        if (RelativityGame.MainScreen.LookAtObject.Object == this)
                        {
                            RelativityGame.MainScreen.LookAtObject = new ObjectLink(null);
                            RelativityGame.MainScreen.CentralWheelMenu = null;
                        }
                        RelativityGame.Gods[Planet.GOD_PLAYER].AddTempHappinessAllPlanets(110, 200);
                        RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_SETTLED);
                    }
                    else
                    {
                        //squishian settle
                        plan.SetSquishianPlanet();
                        // A Squishian colony starts with 1 plus the ship's remaining shield as
                        // population. For example, a shield of 200 gives 201.
                        plan.PlayerPlanet.Population = 1;
                        plan.PlayerPlanet.Population += currentShield;

                        onAutoPilot = false;
                        currentFadeOutTime = 3.0f;
                        fadeOutTime = 3.0f;
                    }
                }
                else
                {
                    // An owned enemy planet is attacked: the ship joins its attacker list and
                    // fades out like a landing.
                    if (plan.OwnerGod >= 0)
                    {
                        RelativityGame.CurrentFlowController.PlanetAttacked(plan, this);

                        plan.AddAttackShip(this);
                        CheckRemovedDefenceDrone();
                        if (RelativityGame.MainScreen.ControlledShip == this)
                        {
                            RelativityGame.MainScreen.ControlledShip = null;
                            RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
                            RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_LockLookAt;
                        }
                        if (autoPilotMenuOpen == true)
                        {
                            RelativityGame.MainScreen.EmptyPopupList();

                            RelativityGame.MainScreen.CameraPullObject = new ObjectLink(null);
                            RelativityGame.MainScreen.CameraPullRange = 100.0f;
                            RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
                            RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_LockLookAt;
                            autoPilotMenuOpen = false;
                            RelativityGame.MainScreen.CameraFadeInTime = 1.0f;
                        }

                        currentFadeOutTime = 5.0f;
                        fadeOutTime = 5.0f;

                        onAutoPilot = false;

                        if (RelativityGame.MainScreen.LookAtObject.Object == this)
                        {
                            RelativityGame.MainScreen.LookAtObject = new ObjectLink(null);
                            RelativityGame.MainScreen.CentralWheelMenu = null;
                        }
                    }
                    else
                    {
                        // An unowned planet that the owner cannot yet terraform destroys the ship.
                        BurnUp(plan);
                    }
                }
            }
        }

        /// <summary>
        /// Decrements the owner's defence drone count for an autopilot ship with no target planet.
        /// Callers must run it before clearing onAutoPilot, and it never drives the count below
        /// zero.
        /// </summary>
        public void CheckRemovedDefenceDrone()
        {
            // check for defence ship removal due to burn up etc
            if (onAutoPilot && targetPlanet.Object == null && RelativityGame.Gods[OwnerGod].NumDefenceDrones > 0)
            {
                RelativityGame.Gods[OwnerGod].NumDefenceDrones -= 1;
            }
        }

        /// <summary>
        /// Stops the engine loop when the object is cleaned up.
        /// </summary>
        public override void Cleanup()
        {
            if (shipBoostLoop != null)
            {
                shipBoostLoop.Stop();
                shipBoostLoop = null;
            }
        }

        /// <summary>
        /// Full teardown when a ship is destroyed. It removes a wormhole start this ship laid,
        /// adjusts the drone count, releases screen control and the autopilot menu, stops sound,
        /// flags destruction, then runs the base destroy.
        /// </summary>
        public override void Destroy(bool bAddParticles)
        {
            // A wormhole ship that dies before laying its end takes its unfinished start with it.
            if (shipType == ShipType_Wormhole)
            {
                if (wormholeStart.AsWormhole() != null)
                {
                    wormholeStart.AsWormhole().Destroy(true);
                }
            }
            CheckRemovedDefenceDrone();
            if (RelativityGame.MainScreen.ControlledShip == this)
            {
                RelativityGame.MainScreen.ControlledShip = null;
                RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
                RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_LockLookAt;
                RelativityGame.CurrentFlowController.ShipDestroyed(this);
            }
            if (autoPilotMenuOpen == true)
            {
                RelativityGame.MainScreen.EmptyPopupList();

                RelativityGame.MainScreen.CameraPullObject = new ObjectLink(null);
                RelativityGame.MainScreen.CameraPullRange = 100.0f;
                RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
                RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_LockLookAt;
                autoPilotMenuOpen = false;
                RelativityGame.MainScreen.CameraFadeInTime = 1.0f;
            }
            if (shipBoostLoop != null)
            {
                shipBoostLoop.Stop();
                shipBoostLoop = null;
            }

            // Set just before the base destroy so code checking the flag sees it once the object
            // is gone.
            bShipDestroyed = true;

            base.Destroy(bAddParticles);
        }

        /// <summary>
        /// Destroys the ship on a planet, reporting a burn-up instead of a destruction to the flow
        /// controller. It calls the base destroy directly, so the Destroy override's flag and sound
        /// stop are not part of this path.
        /// </summary>
        public void BurnUp(Planet plan)
        {
            if (shipType == ShipType_Wormhole)
            {
                if (wormholeStart.AsWormhole() != null)
                {
                    wormholeStart.AsWormhole().Destroy(true);
                }
            }
            CheckRemovedDefenceDrone();
            if (RelativityGame.MainScreen.ControlledShip == this)
            {
                RelativityGame.MainScreen.ControlledShip = null;
                RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
                RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_LockLookAt;
                RelativityGame.CurrentFlowController.ShipBurnedUp(this, plan);
            }
            if (autoPilotMenuOpen == true)
            {
                RelativityGame.MainScreen.EmptyPopupList();

                RelativityGame.MainScreen.CameraPullObject = new ObjectLink(null);
                RelativityGame.MainScreen.CameraPullRange = 100.0f;
                RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
                RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_LockLookAt;
                autoPilotMenuOpen = false;

                RelativityGame.MainScreen.CameraFadeInTime = 1.0f;
            }

            // Always destroys with particles.
            base.Destroy(true);
        }

        /// <summary>
        /// Handles an empty tank. The ship is not destroyed here; it only leaves player control and
        /// the screen's look-at focus, and AccelInDirection has already switched the autopilot off.
        /// </summary>
        public void OutOfFuel()
        {
            if (shipType == ShipType_Wormhole)
            {
                if (wormholeStart.AsWormhole() != null)
                {
                    wormholeStart.AsWormhole().Destroy(true);
                }
            }
            CheckRemovedDefenceDrone();

            if (RelativityGame.MainScreen.ControlledShip == this)
            {
                RelativityGame.MainScreen.ControlledShip = null;
                RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
                RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_LockLookAt;
                RelativityGame.CurrentFlowController.ShipOutOfFuel(this);
            }

            if (RelativityGame.MainScreen.LookAtObject.Object == this)
            {
                RelativityGame.MainScreen.LookAtObject = new ObjectLink(null);
                RelativityGame.MainScreen.CentralWheelMenu = null;
            }
        }

        /// <summary>
        /// Handles an expired lifetime. Bombs explode, wormhole ships lay their end or vanish, and
        /// other ships lose player control without being destroyed.
        /// </summary>
        public void OutOfTime()
        {
            // The bomb becomes a stationary outward space-time wave at its position, owned by the
            // player. The bomb is destroyed before the flow controller hears of the explosion.
            if( shipType == ShipType_Bomb)
            {
                SpaceTimeWave shock = new SpaceTimeWave();
                shock.WaveType = SpaceTimeWave.WaveType_Outwards;
                shock.Velocity = new Vector2(0.0f);
                shock.StengthAtCentre = 34.0f;

                shock.Position = position;
                shock.Setup();
                shock.OwnerGod = Planet.GOD_PLAYER;
                RelativityGame.Galaxies[0].AddHeavyObject(shock);

                RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_BOMB, 1.0f);

                Destroy(true);

                RelativityGame.CurrentFlowController.BombExploded(this, shock);

            }
            // A bomb is not a wormhole ship, so after exploding it also runs the else branch
            // below.
            if (shipType == ShipType_Wormhole)
            {
                if (wormholeStart.Object != null)
                {
                    LayWormholeEnd();
                }
                else
                {
                    Destroy(true);
                }
            }
            else
            {
                CheckRemovedDefenceDrone();
                if (RelativityGame.MainScreen.ControlledShip == this)
                {
                    RelativityGame.MainScreen.ControlledShip = null;
                    RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
                    RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_LockLookAt;
                    RelativityGame.CurrentFlowController.ShipOutOfTime(this);
                }

                if (RelativityGame.MainScreen.LookAtObject.Object == this)
                {
                    RelativityGame.MainScreen.LookAtObject = new ObjectLink(null);
                    RelativityGame.MainScreen.CentralWheelMenu = null;
                }

            }
        }

        /// <summary>
        /// Places the exit wormhole at the ship's position snapped to the continuum grid, links it
        /// both ways with the start, and then destroys the ship.
        /// </summary>
        public void LayWormholeEnd()
        {
            Wormhole w = new Wormhole();
            w.OwnerGod = OwnerGod;
            float gridSize = RelativityGame.MainScreen.Continuum.GridSize;
            // Rounds to the nearest grid line. For example, grid 10 and x = 47 give round(4.7) =
            // 5, so x becomes 50. Math.Round sends exact halves to the even value.
            float newX = gridSize * (float)Math.Round(position.X / gridSize);
            float newY = gridSize * (float)Math.Round(position.Y / gridSize);

            w.Position = new Vector2(newX, newY);
            w.IsFixed = true;
            w.IsEnd = true;
            // Both ends point at each other only if the start still exists; otherwise the end
            // stands alone.
            if (wormholeStart.AsWormhole() != null)
            {
                w.LinkedWormhole = new ObjectLink(wormholeStart.Object);
                wormholeStart.AsWormhole().LinkedWormhole = new ObjectLink(w);
            }
            w.TextureName = "Planet21";

            RelativityGame.Galaxies[0].AddHeavyObject(w);
            w.LoadRelativityContent();

            velocity = new Vector2(0.0f, 0.0f);

            // The link is cleared before Destroy, so Destroy's wormhole branch does not remove the
            // newly linked start.
            wormholeStart = new ObjectLink(null);
            Destroy(true);
        }
        /// <summary>
        /// Handles controller buttons while the autopilot menu is closed. A lays wormholes for
        /// wormhole ships and Y opens the autopilot menu for player ships. Every path returns
        /// false.
        /// </summary>
        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            if (button == (int)XInputHelper.ButtonID.A_Button && !autoPilotMenuOpen)
            {
                if( shipType == ShipType_Wormhole)
                {
                    // The first A press lays a fixed, grid-snapped start wormhole and keeps
                    // flying; the second press lays the end.
                    if (wormholeStart.Object == null)
                    {
                        Wormhole w = new Wormhole();
                        w.OwnerGod = OwnerGod;

                        float gridSize = RelativityGame.MainScreen.Continuum.GridSize;
                        float newX = gridSize * (float)Math.Round(position.X / gridSize);
                        float newY = gridSize * (float)Math.Round(position.Y / gridSize);
                        w.Position = new Vector2(newX, newY);
                        w.IsFixed = true;

                        RelativityGame.Galaxies[0].AddHeavyObject(w);
                        w.LoadRelativityContent();
                        wormholeStart = new ObjectLink(w);

                        // Returns straight away so the later Y check is skipped for this press.
                        return false;
                    }
                    else
                    {
                        LayWormholeEnd();
                    }
                    
                }
            }
            // Y opens the autopilot menu only when the flow controller allows it, and takes the
            // ship out of direct control while the menu is up.
            if (button == (int)XInputHelper.ButtonID.Y_Button && !autoPilotMenuOpen)
            {
                if( shipType == ShipType_PlayerShip )
                {
                    if (RelativityGame.CurrentFlowController.ActionAllowed(FlowController.Action_OpenMenu, FlowController.Area_AutoPilotMenu))
                    {
                        RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_OPEN, RelativityGame.SOUND_EFFECT_VOLUME);
                        AutoPilotMenuShip menu = new AutoPilotMenuShip(this);
                        RelativityGame.MainScreen.EmptyPopupList();
                        RelativityGame.MainScreen.AddPopup(menu);
                        autoPilotMenuOpen = true;
                        if (RelativityGame.MainScreen.ControlledShip == this)
                        {
                            RelativityGame.MainScreen.ControlledShip = null;
                        }
                        // Pulls the camera in close to the ship and freezes camera movement while
                        // the menu is open.
                        RelativityGame.MainScreen.CameraPullObject = new ObjectLink(this);
                        RelativityGame.MainScreen.CameraPullRange = 10.0f;
                        RelativityGame.MainScreen.CameraMovement = 0.0f;
                        RelativityGame.MainScreen.CameraFadeInTime = -1.0f;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Switches to autopilot toward a planet with a target speed of 20, closes the menu and
        /// releases the camera pull.
        /// </summary>
        public void SetAutoPilot(Planet plan)
        {
            onAutoPilot = true;
            targetPlanet = new ObjectLink(plan);
            targetSpeed = 20.0f;
            if (autoPilotMenuOpen == true)
            {
                RelativityGame.MainScreen.EmptyPopupList();
            }
            RelativityGame.MainScreen.CameraPullObject = new ObjectLink(null);
            RelativityGame.MainScreen.CameraPullRange = 100.0f;
            RelativityGame.MainScreen.CameraFadeInTime = 1.0f;
            autoPilotMenuOpen = false;
        }

        /// <summary>
        /// Same as the planet overload but flies to a fixed point, the form
        /// CheckRemovedDefenceDrone treats as a drone.
        /// </summary>
        public void SetAutoPilot(Vector2 pos)
        {
            onAutoPilot = true;
            targetPlanet = new ObjectLink(null);
            targetPos = pos;
            targetSpeed = 20.0f;
            if (autoPilotMenuOpen == true)
            {
                RelativityGame.MainScreen.EmptyPopupList();
            }
            RelativityGame.MainScreen.CameraPullObject = new ObjectLink(null);
            RelativityGame.MainScreen.CameraPullRange = 100.0f;
            RelativityGame.MainScreen.CameraFadeInTime = 1.0f;
            autoPilotMenuOpen = false;
        }

        /// <summary>
        /// Hands the ship to direct player control, dropping any autopilot target and closing the
        /// menu.
        /// </summary>
        public void SetManualControl()
        {
            // Runs while onAutoPilot may still be true, so a drone being taken over is subtracted
            // from the count.
            CheckRemovedDefenceDrone();
            onAutoPilot = false;
            targetPlanet = new ObjectLink(null);
            if (autoPilotMenuOpen == true)
            {
                RelativityGame.MainScreen.EmptyPopupList();
            }
            RelativityGame.MainScreen.CameraPullObject = new ObjectLink(null);
            RelativityGame.MainScreen.CameraPullRange = 100.0f;
            RelativityGame.MainScreen.ControlledShip = this;
            RelativityGame.MainScreen.CameraFadeInTime = 1.0f;
            autoPilotMenuOpen = false;
        }

        /// <summary>
        /// Applies projectile damage. Wave ships and friendly fire are ignored, and the ship is
        /// destroyed once its shield falls below zero (exactly zero survives).
        /// </summary>
        public override void HitByProjectile(Projectile Projectile)
        {
            if (shipType == ShipType_Wave)
            {
                return;
            }
            if (Projectile.OwnerGod == OwnerGod)
            {
                return;
            }
            float previousShield = currentShield;
            currentShield -= Projectile.Damage;

            // For example, shield 50 hit for 100 drops to −50 and the ship is destroyed.
            if (currentShield < 0)
            {
                Destroy(true);
            }
            // Squishian ships show a floating shield-change popup, even when the hit destroyed
            // them.
            if (OwnerGod == Planet.GOD_SQUISHIANS)
            {
                PopulationChangePopup popup = new PopulationChangePopup(this, new Vector2(-20, -60), previousShield, currentShield, 1.0f);
                RelativityGame.MainScreen.AddPopup(popup);
            }
        }

        /// <summary>
        /// Strength estimate. Squishians score their current shield, unarmed ships score 5, and
        /// others score 500 per laser level plus 500 per shield level. For example, lasers 2 and
        /// shielding 1 give 1500.
        /// </summary>
        public float GetShipCombatScore()
        {
            float combat = 0;
            if (OwnerGod == Planet.GOD_SQUISHIANS)
            {
                combat = currentShield;
            }
            else if (lasersLevel == 0)
            {
                combat = 5;
            }
            else
            {
                combat += 500 * lasersLevel;
                combat += 500 * shipShieldingLevel;
            }
            return combat;
        }

        /// <summary>
        /// Uses the combat score directly as the population this ship can eliminate.
        /// </summary>
        public float GetMaxPopulationToTakeOut()
        {
            return GetShipCombatScore();
        }
        /// <summary>
        /// Fires one projectile along dir if lasers are fitted, the cooldown has expired and dir is
        /// long enough. This filters small stick deflections.
        /// </summary>
        protected void ShootInDirection(Vector2 dir)
        {
            // Directions shorter than 0.5 are ignored, so a lightly pushed stick does not fire.
            if (laserPower > 0.0f && dir.Length() > 0.5f)
            {
                dir.Normalize();
                if (shootTimer <= 0.0f)
                {
                    Projectile projectile = new Projectile();
                    if (OwnerGod == Planet.GOD_SQUISHIANS)
                    {
                        projectile.ProjectileColor = new Vector3(1.0f, 0.3f, 0.8f);
                    }
                    else if (lasersLevel == 1)
                    {
                        projectile.ProjectileColor = new Vector3(0.3f, 1.0f, 0.3f);
                    }
                    else if (lasersLevel == 2)
                    {
                        projectile.ProjectileColor = new Vector3(0.4f, 0.7f, 1.0f);
                    }
                    else if (lasersLevel == 3)
                    {
                        projectile.ProjectileColor = new Vector3(1.0f, 0.5f, 0.5f);
                    }
                    projectile.OwnerGod = OwnerGod;
                    // Spawns just outside the ship's radius and travels at 40 in the fire
                    // direction, independent of the ship's own velocity.
                    projectile.Position = position + dir * Radius * 1.1f;
                    projectile.Velocity = dir * 40.0f;
                    projectile.Damage = laserPower;

                    float thisLength = velocity.Length();

                    // Squishian ships get a longer range above speed 16; other ships keep the
                    // projectile's default range.
                    if (OwnerGod == Planet.GOD_SQUISHIANS)
                    {
                        if (thisLength > 16.0f)
                        {
                            projectile.Range = 290.0f;
                        }
                        else
                        {
                            projectile.Range = 130.0f;
                        }
                    }
                    // Drawn length depends on firing angle against motion and on gamma, capped at
                    // 8. Firing straight ahead gives 2/gamma (1 at gamma 2), sideways gives 2, and
                    // straight back gives 2 × gamma (4 at gamma 2).
                    Vector2 vNorm = Velocity;
                    vNorm.Normalize();
                    float dotV = Vector2.Dot(vNorm, dir);
                    float dotB = 1.0f;
                    if (dotV > 0.0f)
                    {
                        dotB = dotV * gamma + 1.0f * (1.0f - dotV);
                    }
                    else
                    {
                        dotB = -dotV / gamma + 1.0f * (1.0f + dotV);
                    }
                    projectile.Length = 2.0f / dotB;
                    if (projectile.Length > 8.0f)
                    {
                        projectile.Length = 8.0f;
                    }

                    RelativityGame.MainScreen.CurrentGalaxy.AddProjectile(projectile);

                    Vector2 min = RelativityGame.MainScreen.DrawMin();
                    Vector2 max = RelativityGame.MainScreen.DrawMax();
                    if (projectile.Position.X > min.X && projectile.Position.X < max.X
                        && projectile.Position.Y > min.Y && projectile.Position.Y < max.Y)
                    {
                        RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_SHIPLASER, 0.09f);
                    }
                    // Autopilot ships wait an extra 0.7 s. For example, laser level 1 fires every
                    // 1.2 + 0.7 = 1.9 s.
                    shootTimer = timeBetweenShots;
                    if (onAutoPilot)
                    {
                        shootTimer += 0.7f;
                    }
                }
            }
        }


        /// <summary>
        /// Converts stick input to a world direction, flipping Y because stick-up maps to −Y in the
        /// plane.
        /// </summary>
        protected void DoShooting(float X, float Y)
        {
            Vector2 dir = new Vector2(X, -Y);
            ShootInDirection(dir);
        }
        /// <summary>
        /// Emits exhaust particles for a thrust whose exhaust points along boostDir, split into
        /// rear, front and side jets by alignment with the ship's facing. Emission is skipped off
        /// screen and for Squishians, but the level-2 speed cap below still applies.
        /// </summary>
        public void AddParticlesForBoost(Vector3 boostDir, float elapsedUncorrectedSecs)
        {
            boostDir.Normalize();
            ParticleSystem system = RelativityGame.BoosterParticles;

            Vector2 min = RelativityGame.MainScreen.DrawMin();
            Vector2 max = RelativityGame.MainScreen.DrawMax();

            bool bOnScreen = false;
            if (position.X > min.X && position.X < max.X
                && position.Y > min.Y && position.Y < max.Y)
            {
                bOnScreen = true;
            }

            // Squishian ships never emit particles or start the engine sound.
            if (OwnerGod == Planet.GOD_SQUISHIANS)
            {
                bOnScreen = false;
            }
            // Keeps the engine sound alive for 0.2 s after the last on-screen thrust.
            if (bOnScreen)
            {
                shipBoostTimer = 0.2f;
            }

            // The ship's 2D facing and velocity lifted into the 3D plane as (x, 0, y).
            Vector3 forwardsBoostDir = new Vector3(this.forwardsDirection.X, 0, this.forwardsDirection.Y);
            Vector3 backwardsBoostDir = new Vector3(Velocity.X * speedModifier, 0, Velocity.Y * speedModifier);
            float dotF = Vector3.Dot(boostDir, forwardsBoostDir);
            // Exhaust pointing backwards means forward thrust, shown as the main jet behind the
            // ship.
            if (dotF < -0.1f)
            {
                if (bOnScreen)
                {
                    mainBoostParticleTimer += elapsedUncorrectedSecs;
                    Vector3 backwardsParticlePos = new Vector3(position.X, height, position.Y);
                    backwardsParticlePos -= forwardsBoostDir * 0.7f * radius;
                    // Each particle costs rate ÷ alignment seconds. For example, 1/60 s at full
                    // alignment with rate 0.015 emits two particles and leaves the timer at about
                    // −0.013 for the next frame.
                    while (mainBoostParticleTimer > 0.0f)
                    {
                        system.AddParticle(backwardsParticlePos, (-forwardsBoostDir) * 10.0f + backwardsBoostDir * 0.5f);
                        mainBoostParticleTimer -= mainBoostParticleRate / (-dotF);
                    }
                }
            }
            else if (dotF > 0.1f)
            {
                if (bOnScreen)
                {
                    reverseBoostParticleTimer += elapsedUncorrectedSecs;
                    Vector3 forwardParticlePos = new Vector3(position.X, height, position.Y);
                    forwardParticlePos += forwardsBoostDir * 0.7f * radius;
                    while (reverseBoostParticleTimer > 0.0f)
                    {
                        system.AddParticle(forwardParticlePos, forwardsBoostDir * 10.0f + backwardsBoostDir);
                        reverseBoostParticleTimer -= otherBoostParticleRate / dotF;
                    }
                }
                // With engine level 2 or above, strong reverse-facing exhaust clamps speed to 38,
                // with a particle burst and sound. This happens regardless of screen visibility.
                if( enginesLevel >= 2)
                {
                    if (dotF > 0.5f)
                    {
                        float vLength = velocity.Length();
                        if (vLength > 38.0f)
                        {
                            velocity.Normalize();
                            velocity *= 38.0f;
                            for (int p = 0; p < 40; p++)
                            {
                                RelativityGame.HabitableParticles.AddParticle(RandomPointOnCircle(), backwardsBoostDir);
                            }
                            RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_SLOWDOWN, 0.4f);
                        }
                    }
                }
            }

            // The part of the exhaust across the facing drives side jets once it exceeds 0.4.
            Vector3 rightBoostDir = boostDir - forwardsBoostDir * dotF;
            float rightLen = rightBoostDir.Length();
            if (rightLen > 0.4f)
            {
                if (bOnScreen)
                {
                    rightBoostDir.Normalize();
                    sideBoostParticleTimer += elapsedUncorrectedSecs;
                    Vector3 sideParticlePos = new Vector3(position.X, height, position.Y);
                    sideParticlePos += rightBoostDir * 0.7f * radius;
                    while (sideBoostParticleTimer > 0.0f)
                    {
                        system.AddParticle(sideParticlePos, rightBoostDir * 10.0f + backwardsBoostDir);
                        sideBoostParticleTimer -= otherBoostParticleRate / rightLen;
                    }
                }
            }
        }

        /// <summary>
        /// Applies one frame of thrust along dir (world 3D, plane = x and z). It charges fuel, adds
        /// sideways-drift damping, counts down the lifetime, scales by engine power into
        /// externalAccel and emits exhaust. A zero dir still spends lifetime.
        /// </summary>
        public void AccelInDirection(Vector3 dir, GameTime gameTime)
        {
            float elapsedSecs = (float)gameTime.ElapsedGameTime.TotalSeconds;

            float elapsedUncorrectedSecs = elapsedSecs / gamma; // secs in universe

            Vector3 vVec = dir * elapsedUncorrectedSecs;
            Vector2 newDir = new Vector2(vVec.X, vVec.Z);
            // Fuel is charged on the raw thrust before the damping term is added. For example,
            // full thrust for 1/60 s at 5 per second costs about 0.083, so 80 fuel gives 16 s of
            // thrust.
            float fuelUsed = vVec.Length() * fuelConsumptionPerSec;
            // Development setups do not spend fuel.
            if( RelativityGame.DEV_SETUP == false )
            {
                fuel -= fuelUsed;
            }
            
            // Adds up to one unit of thrust against velocity perpendicular to the requested
            // direction, so steering also cancels sideways drift.
            if (newDir.Length() > 0.00000001f)
            {
                Vector2 vContrary = -velocity; // start with antivelocity then remove whatever we're not acc towards
                newDir.Normalize();
                vContrary = vContrary - ((Vector2.Dot(newDir, vContrary)) * newDir);
                if (vContrary.Length() > 1.0f)
                {
                    vContrary.Normalize();
                }
                vVec.X += elapsedUncorrectedSecs * vContrary.X;
                vVec.Z += elapsedUncorrectedSecs * vContrary.Y;
            }
            // When fuel goes negative, no thrust or lifetime cost is applied this frame and the
            // autopilot stops.
            if (fuel < 0.0f)
            {
                onAutoPilot = false;
                OutOfFuel();
            }
            else
            {
                // Lifetime is only spent while fuel remains. Running out returns before any thrust
                // is applied.
                timeRemaining -= elapsedUncorrectedSecs;
                if (timeRemaining < 0.0f)
                {
                    onAutoPilot = false;
                    OutOfTime();
                    return;
                }
                // Engine power scales both the requested thrust and the damping term.
                vVec *= enginePower;
                externalAccel += new Vector2(vVec.X, vVec.Z);

                if (vVec.Length() > 0.00001f)
                {
                    // Particles get the exhaust direction, opposite to the thrust.
                    AddParticlesForBoost(-dir, elapsedSecs);
                }
            }
        }


        /// <summary>
        /// Handles thumbsticks. The right stick shoots while in flight. The left stick thrusts in
        /// flight, or launches when pushed hard while docked. It returns true only for the left
        /// stick.
        /// </summary>
        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            // The right stick is ignored while docked.
            if (bRight)
            {
                if (dockedWith == null)
                {
                    DoShooting(X, Y);
                }
                return false;
            }
            if (dockedWith == null)
            {
                // Stick up is negative Y, so it becomes −Z in the plane.
                Vector3 dir = new Vector3(X, 0, -Y);

                AccelInDirection(dir, gameTime);
            }
            else
            {
                // A docked ship launches only when the stick is pushed past 0.93 of full
                // deflection.
                float len = (float)Math.Sqrt((X * X) + (Y * Y));
                if (len > 0.93f)
                {
                    // A wave ship is consumed and replaced by a forward space-time wave 60 units
                    // out from the planet, moving at 28 in the stick direction.
                    if (shipType == ShipType_Wave)
                    {
                        Destroy(false);
                        Vector2 newDir = new Vector2(X / len, -Y / len);
                        Vector2 newPos = dockedWith.Position + newDir * 60;
                        newDir *= 28.0f;

                        SpaceTimeWave wave = new SpaceTimeWave();
                        wave.WaveType = SpaceTimeWave.WaveType_Forwards;
                        wave.Velocity = newDir;

                        wave.Position = newPos;
                        wave.Setup();
                        wave.OwnerGod = Planet.GOD_PLAYER;
                        RelativityGame.Galaxies[0].AddHeavyObject(wave);
                    }
                    else
                    {
                        // Launches at speed 3 plus the planet's velocity, along the normalised
                        // stick direction.
                        Launch(new Vector2(X / len, -Y / len), 3.0f);
                    }
                }
                else
                {
                    // Below the threshold the docked ship stays pinned to the planet's centre.
                    position = dockedWith.Position;
                }
            }
            return true;
        }
    }
}
