/*
 * Holds the per-planet state a Planet owner carries: a build queue with per-build flags and
 * accumulated work, population and two happiness values, tech levels, and counts of space-time
 * waves, bombs and wormholes. Update runs each frame and does four things in order: it advances
 * the front queued build using work derived from population and happiness, steps population growth
 * in fixed 0.1 s slices, re-derives levels from build flags and the flow controller's invention
 * flags, and eases happiness. UpdateAutoDefences fires at owner.NearestEnemyObject, which other
 * code must set, and clears it afterwards. SaveData and LoadData exchange one value per line in
 * matching order. Owner must be assigned before Update, LoadData or any other method that reads
 * owner.
 */
#region Using Directives

using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace Relativity
{
    public class PlayerPlanet
    {
        /// <summary>
        /// Capacity of buildQueue; AddToBuildQueue refuses once numBuildQueue reaches it.
        /// </summary>
        public const int MaxBuildQueueSize = 7;
        /// <summary>
        /// Bit values OR-ed into each buildFlags entry and tested with &amp;, so one entry can
        /// carry several at once.
        /// </summary>
        public const int BuildFlags_Built = 1;
        public const int BuildFlags_UnAvailiable = 2;
        public const int BuildFlags_Queued = 4;
        /// <summary>
        /// Indexed by build index; the setter replaces the whole array rather than copying into it.
        /// </summary>
        public float[] BuildWorkDone
        {
            get { return buildWorkDone; }
            set { buildWorkDone = value; }
        }
        

        #region Population and Happiness Constants


        /// <summary>
        /// Per-step growth factor below the drop-off point, e.g. population 1000 gives
        /// (1000+100)*0.0005 = 0.55 people per 0.1 s step.
        /// </summary>
        public const float POP_GROWTH_PERTIME = 0.0005f;

        /// <summary>
        /// Added to population before growth is computed, so a near-empty planet still grows.
        /// </summary>
        public const float POP_GROWTH_POPOFFSET = 100;

        /// <summary>
        /// Upper bound on growth per population step below the drop-off point.
        /// </summary>
        public const float POP_MAXGROWTH_PERTIME = 1;

        /// <summary>
        /// Fraction of MaxPopulation after which growth falls linearly to zero at MaxPopulation.
        /// </summary>
        public const float POP_GROWTH_DROPOFF_START = 0.5f;

        /// <summary>
        /// Largest change per second applied to temporaryHappiness as it decays toward zero.
        /// </summary>
        public const float HAPPINESS_CHANGE_PERTIME = 1f;

        /// <summary>
        /// Thresholds compared with the summed Happiness, strictly greater-than, by
        /// GetHappinessAdjust and the HUD face icon.
        /// </summary>
        public const float HAPPINESS_LEVEL_MEDLOW = 100f;

        public const float HAPPINESS_LEVEL_MED = 200f;

        public const float HAPPINESS_LEVEL_MEDHIGH = 300f;

        public const float HAPPINESS_LEVEL_HIGH = 400f;

        #endregion

        #region Properities

        public int PlanetDefenceLevel
        {
            get { return planetDefenceLevel; }
            set { planetDefenceLevel = value; }
        }

        public int NumSpaceTimeWaves
        {
            get { return numSpaceTimeWaves; }
            set { numSpaceTimeWaves = value; }
        }

        public int SquishianTechLevel
        {
            get { return squishianTechLevel; }
            set { squishianTechLevel = value; }
        }

        public int NumSpaceTimeBombs
        {
            get { return numSpaceTimeBombs; }
            set { numSpaceTimeBombs = value; }
        }

        public int NumWormholes
        {
            get { return numWormholes; }
            set { numWormholes = value; }
        }
        public int[] BuildQueue
        {
            get { return buildQueue; }
            set { buildQueue = value; }
        }
        public int NumBuildQueue
        {
            get { return numBuildQueue; }
            set { numBuildQueue = value; }
        }
        public int[] BuildFlags
        {
            get { return buildFlags; }
            set { buildFlags = value; }
        }
        public float Population
        {
            get { return population; }
            set { population = value; }
        }
        public float TemporaryHappiness
        {
            get { return temporaryHappiness; }
            set { temporaryHappiness = value; }
        }
        public float PerminantHappiness
        {
            get { return perminantHappiness; }
            set { perminantHappiness = value; }
        }
        /// <summary>
        /// Sum of both parts; because temporaryHappiness decays to zero, this settles at the
        /// permanent value.
        /// </summary>
        public float Happiness
        {
            get { return temporaryHappiness + perminantHappiness; }
        }
        public Planet Owner
        {
            get { return owner; }
            set { owner = value; }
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
        public float LaunchWait
        {
            get { return launchWait; }
            set { launchWait = value; }
        }
#endregion
        #region Fields

        protected Planet owner;

        protected int numBuildQueue;
        /// <summary>
        /// Only the first numBuildQueue slots are meaningful; removal shifts entries up without
        /// clearing the vacated tail slot.
        /// </summary>
        protected int[] buildQueue = new int[MaxBuildQueueSize];
        /// <summary>
        /// Per-build bit flags indexed by build index, seeded by the flow controller in the
        /// constructor.
        /// </summary>
        protected int[] buildFlags = new int[Build.NumBuilds];
        /// <summary>
        /// Reset to 0 when the build completes, so leftover work never carries over.
        /// </summary>
        protected float[] buildWorkDone = new float[Build.NumBuilds];//how much energy has been added to the currently built item

        protected float population;

        protected float perminantHappiness;
        protected float temporaryHappiness;


        /// <summary>
        /// Counts down by elapsed time; each time it drops below zero, one population step runs and
        /// 0.1 s is added back.
        /// </summary>
        protected float populationTimer;
        /// <summary>
        /// Seconds left before the defence laser may fire again; divided by the happiness
        /// adjustment when reset.
        /// </summary>
        protected float timeTillNextLazerShot;

        //levels

        protected int enginesLevel;//from 0 to 3
        protected int lasersLevel;//from 0 to 3
        protected int planetDefenceLevel;//from 0 to 3
        protected int shipShieldingLevel;//from 0 to 3
        protected int lifespanLevel;//from 0 to 3


        /// <summary>
        /// Counted up by inventions 9 to 11; it is saved, loaded and shown in the HUD.
        /// </summary>
        protected int zenLevel;//from 0 to 3
        protected int numSpaceTimeWaves;
        protected int numSpaceTimeBombs;

        protected int numWormholes;

        protected float launchWait;

        protected int squishianTechLevel;

        /// <summary>
        /// Effect used to draw the owner's texture in the HUD circle.
        /// </summary>
        BasicEffect circleEffect;
        #endregion 

        #region Constructor
        /// <summary>
        /// Constructor for Base
        /// </summary>
        public PlayerPlanet()
        {
            //startup ...
            for (int i = 0; i < MaxBuildQueueSize; i++)
            {
                // -1 marks an empty queue slot.
                buildQueue[i] = -1;
            }

            // The flow controller fills the starting flags, so CurrentFlowController must exist
            // before any PlayerPlanet is constructed.
            RelativityGame.CurrentFlowController.GetStartBuildFlags(buildFlags);

            population = 1000;
            temporaryHappiness = 120f;
            perminantHappiness = 0;

            populationTimer = 1f;
            planetDefenceLevel = 0;
            timeTillNextLazerShot = 0;
            numSpaceTimeBombs = 0;
            numSpaceTimeWaves = 0;
            squishianTechLevel = 0;
            launchWait = -1;


            // Needs RelativityGame.Device to exist; each instance creates its own effect.
            circleEffect = new BasicEffect(RelativityGame.Device);
            circleEffect.TextureEnabled = true;
            // Camera at z=30 looking at the origin with +Y up, for the HUD circle.
            circleEffect.View = Matrix.CreateLookAt(new Vector3(0f, 0f, 30f),
                    new Vector3(0f, 0f, 0f), new Vector3(0f, 1f, 0f));

            circleEffect.Projection = Matrix.CreatePerspectiveFieldOfView(
                                            MathHelper.PiOver4,
                                            RelativityGame.Device.Viewport.AspectRatio,
                                            0.2f, 500f);//z far

        }
        #endregion
        #region Save / Load
        /// <summary>
        /// Save Level Event
        /// </summary>
        public void SaveData(System.IO.StreamWriter sw)
        {
            // Write order must match LoadData read-for-read; every value goes on its own line.
            for (int i = 0; i < Build.NumBuilds; i++)
            {
                RelativityGame.Write(sw, buildFlags[i]);
                RelativityGame.Write(sw, buildWorkDone[i]);
            }
            // All seven slots are written, including empty or stale ones beyond numBuildQueue.
            for (int i = 0; i < MaxBuildQueueSize; i++)
            {
                RelativityGame.Write(sw, buildQueue[i]);
            }
            RelativityGame.Write(sw, numBuildQueue);

            RelativityGame.Write(sw, enginesLevel);
            RelativityGame.Write(sw, lasersLevel);
            RelativityGame.Write(sw, planetDefenceLevel);
            RelativityGame.Write(sw, shipShieldingLevel);
            RelativityGame.Write(sw, lifespanLevel);

            RelativityGame.Write(sw, zenLevel);
            RelativityGame.Write(sw, numSpaceTimeWaves);
            RelativityGame.Write(sw, numSpaceTimeBombs);
            RelativityGame.Write(sw, numWormholes);

            RelativityGame.Write(sw, temporaryHappiness);
            RelativityGame.Write(sw, perminantHappiness);
            RelativityGame.Write(sw, population);
            RelativityGame.Write(sw, squishianTechLevel);
            RelativityGame.Write(sw, launchWait);

        }

        /// <summary>
        /// Load Level Event
        /// </summary>
        public void LoadData(System.IO.StreamReader sr)
        {
            // Reads the values back in exactly SaveData's order; float values parse with invariant
            // culture, while integers use Convert.ToInt32's current-culture parse, and a malformed
            // line throws.
            string str;

            for (int i = 0; i < Build.NumBuilds; i++)
            {
                str = sr.ReadLine();
                buildFlags[i] = (Convert.ToInt32(str));
                str = sr.ReadLine();
                buildWorkDone[i] = (float)(Convert.ToDouble(str, System.Globalization.CultureInfo.InvariantCulture));
            }
            for (int i = 0; i < MaxBuildQueueSize; i++)
            {
                str = sr.ReadLine();
                buildQueue[i] = (Convert.ToInt32(str));
            }
            str = sr.ReadLine();
            numBuildQueue = (Convert.ToInt32(str));

            str = sr.ReadLine();
            enginesLevel = (Convert.ToInt32(str));
            str = sr.ReadLine();
            lasersLevel = (Convert.ToInt32(str));
            str = sr.ReadLine();
            planetDefenceLevel = Convert.ToInt32(str);
            str = sr.ReadLine();
            shipShieldingLevel = (Convert.ToInt32(str));
            str = sr.ReadLine();
            lifespanLevel = (Convert.ToInt32(str));

            str = sr.ReadLine();
            zenLevel = (Convert.ToInt32(str));
            str = sr.ReadLine();
            numSpaceTimeWaves = (Convert.ToInt32(str));
            str = sr.ReadLine();
            numSpaceTimeBombs = (Convert.ToInt32(str));
            str = sr.ReadLine();
            numWormholes = (Convert.ToInt32(str));

            str = sr.ReadLine();
            temporaryHappiness = (float)(Convert.ToDouble(str, System.Globalization.CultureInfo.InvariantCulture));
            str = sr.ReadLine();
            perminantHappiness = (float)(Convert.ToDouble(str, System.Globalization.CultureInfo.InvariantCulture));
            str = sr.ReadLine();
            population = (float)(Convert.ToDouble(str, System.Globalization.CultureInfo.InvariantCulture));
            str = sr.ReadLine();
            squishianTechLevel = (Convert.ToInt32(str));
            str = sr.ReadLine();
            launchWait = (float)(Convert.ToDouble(str, System.Globalization.CultureInfo.InvariantCulture));

            // Overwrites the loaded level fields from build flags and inventions, except on
            // Squishian-owned planets, so the saved levels matter only there.
            RecalculateLevels();
        }
#endregion

        /// <summary>
        /// Base value is 400 * (1 - population/MaxPopulation), plus 105 for each of buildings 3 to
        /// 6 that is built; e.g. population 1000 of 4000 with two of those built gives 300 + 210 =
        /// 510.
        /// </summary>
        public void CalculatePerminantHappiness()
        {
            //set perminant happiness
            //this depends on pop
            //and on buildings
            float high = 1 - population / owner.MaxPopulation;
            perminantHappiness = HAPPINESS_LEVEL_HIGH * high;

            //add happiness for buildings
            if ((buildFlags[3] & BuildFlags_Built) != 0) perminantHappiness += 105f;
            if ((buildFlags[4] & BuildFlags_Built) != 0) perminantHappiness += 105f;
            if ((buildFlags[5] & BuildFlags_Built) != 0) perminantHappiness += 105f;
            if ((buildFlags[6] & BuildFlags_Built) != 0) perminantHappiness += 105f;
        }
        public void UpdateHappiness(GameTime gameTime)
        {
            //happiness moves twards perminant happiness

            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Permanent happiness is recomputed on every call, so it tracks population and
            // buildings each frame.
            CalculatePerminantHappiness();

            // Moves temporaryHappiness toward zero by at most 1 per second; e.g. the starting 120
            // takes about 120 s to fade, leaving Happiness equal to the permanent part.
            float change = -temporaryHappiness;
            float maxChange = HAPPINESS_CHANGE_PERTIME * elapsedTime;
            if (change > maxChange)
                change = maxChange;
            if (change < -maxChange)
                change = -maxChange;


            temporaryHappiness += change;

        }

        /// <summary>
        /// Returns early, leaving the nearest-enemy fields untouched, when there is no defence or
        /// no target.
        /// </summary>
        public void UpdateAutoDefences(GameTime gameTime)
        {
            if (planetDefenceLevel == 0 || owner.NearestEnemyObject == null)
                return;


            // Sets the radius the owner uses to look for nearby enemies.
            Owner.CheckRadius = 160f;
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;


            // Cooling down: no shot this frame, but the nearest-enemy fields are still reset
            // below.
            if (timeTillNextLazerShot > 0)
            {
                timeTillNextLazerShot -= elapsedTime;
            }
            else
            {
                Projectile laser = new Projectile();
                laser.OwnerGod = owner.OwnerGod;
                // Squishian owners always get purple lasers; otherwise the colour follows defence
                // level 1 to 3.
                if (owner.OwnerGod == Planet.GOD_SQUISHIANS)
                    laser.ProjectileColor = new Vector3(0.5f, 0.2f, 1);
                else if (planetDefenceLevel == 1)
                    laser.ProjectileColor = new Vector3(0.3f, 1, 0.3f);
                else if (planetDefenceLevel == 2)
                    laser.ProjectileColor = new Vector3(0.4f, 0.7f, 1);
                else if (planetDefenceLevel == 3)
                    laser.ProjectileColor = new Vector3(1, 0.5f, 0.5f);


                // Spawns 5% beyond the owner's radius plus ExtraProjectileRadius, along the line
                // toward the enemy, so the shot starts clear of its own planet.
                Vector2 dir = owner.NearestEnemyObject.Position - Owner.Position;
                dir.Normalize();
                laser.Position = Owner.Position + dir * (Owner.Radius + Owner.ExtraProjectileRadius) * 1.05f;


                // Level 2 and above re-aim with CalculateProjectileDirection at speed 40,
                // presumably to lead the target; level 1 fires at the enemy's current position.
                if (planetDefenceLevel > 1)
                    dir = RelativityGame.CalculateProjectileDirection(owner.NearestEnemyObject, laser.Position, 40);

                laser.Velocity = dir * 40 * 1.01f;//cant start the collison right away with the owner
                laser.Length = 2f;


                RelativityGame.MainScreen.CurrentGalaxy.AddProjectile(laser);

                // The sound plays only when the spawn point lies strictly inside the visible draw
                // area.
                Vector2 drawMin = RelativityGame.MainScreen.DrawMin();
                Vector2 drawMax = RelativityGame.MainScreen.DrawMax();
                if (laser.Position.X > drawMin.X && laser.Position.X < drawMax.X
                    && laser.Position.Y > drawMin.Y && laser.Position.Y < drawMax.Y)
                {
                    RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_DEFLASER, 0.1f);
                }

                // Default cooldown of 1 s applies if the level is none of 1 to 3; e.g. level 2
                // with Happiness 350 gives 2 / 1.1 ≈ 1.82 s.
                timeTillNextLazerShot = 1;
                //set time till next lazer shot
                switch (planetDefenceLevel)
                {
                    case 1:
                        timeTillNextLazerShot = 3;
                        laser.Damage = 50;
                        break;
                    case 2:
                        timeTillNextLazerShot = 2;
                        laser.Damage = 120;
                        break;
                    case 3:
                        timeTillNextLazerShot = 1.4f;
                        laser.Damage = 220;
                        break;
                }
                //adjust for level of happiness
                timeTillNextLazerShot /= GetHappinessAdjust();
            }
            // Large distance and null target let the next nearest-enemy search start fresh, so a
            // target must be found again before the next shot.
            owner.DistToObject = 10000000;
            owner.NearestEnemyObject = null;
        }

        /// <summary>
        /// Squishian planets return early and keep whatever levels they had; others reset every
        /// level and rebuild it from building 7 and the global invention flags, so every
        /// non-Squishian planet reads the same invention flags.
        /// </summary>
        public void RecalculateLevels()
        {
            //recalc level of base according to inventions

            int god = owner.OwnerGod;

            if (god == Planet.GOD_SQUISHIANS)
                return;

            enginesLevel = 0;
            lasersLevel = 0;
            planetDefenceLevel = 0;
            shipShieldingLevel = 0;
            lifespanLevel = 0;
            zenLevel = 0;

            //defences
            if ((buildFlags[7] & BuildFlags_Built) != 0)
            {
                planetDefenceLevel = 1;
                // Defence radius is set only when the defence building exists.
                Owner.CheckRadius = 160f;
            }
            //defences scale to weapon level
            for (int i = 0; i < Invention.NumInventions; i++)
            {
                // Scans in ascending index order, so within each tier the highest invented index
                // wins, e.g. inventions 0 and 2 give lasersLevel 3.
                if ((RelativityGame.CurrentFlowController.InventionFlags[i] & FlowController.InventionFlags_Invented) != 0)
                {
                    switch (i)
                    {
                        case 0://lasers
                            lasersLevel = 1;
                            break;
                        case 1:
                            lasersLevel = 2;
                            break;
                        case 2:
                            lasersLevel = 3;
                            break;
                        case 3:
                            // Terraform level is stored on the god and is only ever raised here,
                            // never lowered.
                            if (RelativityGame.Gods[god].TerraformLevel < 1)
                                RelativityGame.Gods[god].TerraformLevel = 1;
                            break;
                        case 4:
                            if (RelativityGame.Gods[god].TerraformLevel < 2)
                                RelativityGame.Gods[god].TerraformLevel = 2;
                            break;
                        case 5:
                            if (RelativityGame.Gods[god].TerraformLevel < 3)
                                RelativityGame.Gods[god].TerraformLevel = 3;
                            break;
                        case 6:
                            shipShieldingLevel = 1;
                            break;
                        case 7:
                            shipShieldingLevel = 2;
                            break;
                        case 8:
                            shipShieldingLevel = 3;
                            break;
                        case 9:
                            // Each of inventions 9, 10 and 11 adds one, so zenLevel ranges from 0
                            // to 3.
                            zenLevel++;
                            break;
                        case 10:
                            zenLevel++;
                            break;
                        case 11:
                            zenLevel++;
                            break;
                        case 12:
                            enginesLevel = 1;
                            break;
                        case 13:
                            enginesLevel = 2;
                            break;
                        case 14:
                            enginesLevel = 3;
                            break;
                        case 15:
                            lifespanLevel = 1;
                            break;
                        case 16:
                            lifespanLevel = 2;
                            break;
                        case 17:
                            lifespanLevel = 3;
                            break;
                        case 18:
                            // Defence upgrades take effect only if building 7 already set
                            // planetDefenceLevel to 1 earlier in this call.
                            if (planetDefenceLevel > 0)
                                planetDefenceLevel = 2;
                            break;
                        case 19:
                            if (planetDefenceLevel > 0)
                                planetDefenceLevel = 3;
                            break;
                    }//end switch
                }
            }
        }//end CalculateLevel


        /// <summary>
        /// Draws a 40x40 icon with the number beside it and advances y by 80 in total (20 before,
        /// 60 after).
        /// </summary>
        private void DrawIconLevel(SpriteBatch spriteBatch, ref int y, Texture2D image, int level)
        {
            string toPrint = "";
            toPrint += level;

            int startX = 80;
            y += 20;

            Rectangle imageRect = new Rectangle(startX + 5, y + 5, 40, 40);
            spriteBatch.Draw(image, imageRect, Color.White);

            Vector2 loc = new Vector2(startX + 60, y + 10);
            Vector2 origin = new Vector2(0, 0);
            spriteBatch.DrawString(RelativityGame.FontVedana18, toPrint, loc,
                    Color.White, 0, origin, 1, SpriteEffects.None, 0.5f);

            y += 60;

        }// end Draw Level
        /// <summary>
        /// Draws the label, then one gold dot per level spaced 25 px apart, advancing y by 64 in
        /// total.
        /// </summary>
        private void DrawLevel(SpriteBatch spriteBatch, ref int y, string text, int level)
        {

            int startX = 80;

            Vector2 loc = new Vector2(startX, y);
            Vector2 origin = new Vector2(0, 0);
            spriteBatch.DrawString(RelativityGame.FontVedana14, text, loc,
                    Color.White, 0, origin, 1, SpriteEffects.None, 0.5f);

            y += 27;
            for (int i = 0; i < level; i++)
            {
                Rectangle levelImge = new Rectangle(startX + i * 25, y, 15, 15);
                spriteBatch.Draw(RelativityGame.DotImage, levelImge, Color.Goldenrod);
            }
            y += 37;

        }// end Draw Level
        /// <summary>
        /// Draws the name and population, then one side panel: invention levels if the invention
        /// popup is open, otherwise stock counts if the planet belongs to the player; other owners
        /// get no panel.
        /// </summary>
        public void RenderSelectedHUD(SpriteBatch spriteBatch,GameTime gameTime)
        {
            int yPos = 60;
            int xPos = 80;
            Vector2 origin = new Vector2(0, 0);
            Vector2 loc = new Vector2(xPos + 130, yPos);
            spriteBatch.DrawString(RelativityGame.FontVedana30, owner.Name, loc,
                    Color.White, 0, origin, 1, SpriteEffects.None, 0.5f);

            loc = new Vector2(xPos + 680, yPos);
            int popInt = (int)population;
            string popLabel = "Population: ";
            spriteBatch.DrawString(RelativityGame.FontVedana30, popLabel + popInt, loc,
                    Color.White, 0, origin, 1, SpriteEffects.None, 0.5f);

            yPos += 110;
            if (RelativityGame.CurrentFlowController.InventionPopOpen)
            {
                Rectangle backgroundGlowRect = new Rectangle(xPos - 10, yPos - 10, 120, 460);
                spriteBatch.Draw(RelativityGame.Background, backgroundGlowRect, RelativityGame.SECONDARY_POPUP_COLOR);


                loc = new Vector2(xPos, yPos);
                origin = new Vector2(0, 0);
                DrawLevel(spriteBatch, ref yPos, "Engines", enginesLevel);
                DrawLevel(spriteBatch, ref yPos, "Weapons", lasersLevel);
                DrawLevel(spriteBatch, ref yPos, "Shields", shipShieldingLevel);
                DrawLevel(spriteBatch, ref yPos, "Defences", planetDefenceLevel);
                DrawLevel(spriteBatch, ref yPos, "Lifespans", lifespanLevel);
                DrawLevel(spriteBatch, ref yPos, "Zen Level", zenLevel);
                // Shows the player god's terraform level no matter who owns this planet.
                DrawLevel(spriteBatch, ref yPos, "Terraform", RelativityGame.Gods[Planet.GOD_PLAYER].TerraformLevel);
            }
            else if (owner.OwnerGod == Planet.GOD_PLAYER)
            {
                //to player
                Rectangle backgroundGlowRect = new Rectangle(xPos - 10, yPos - 10, 120, 460);
                spriteBatch.Draw(RelativityGame.Background, backgroundGlowRect, RelativityGame.SECONDARY_POPUP_COLOR);

                // Icon order is docked ships, bombs, waves, wormholes, then queue length.
                int dockedShips = owner.CountDockedShips();
                DrawIconLevel(spriteBatch, ref yPos, RelativityGame.IconImages[0], dockedShips);
                DrawIconLevel(spriteBatch, ref yPos, RelativityGame.IconImages[1], numSpaceTimeBombs);
                DrawIconLevel(spriteBatch, ref yPos, RelativityGame.IconImages[2], numSpaceTimeWaves);
                DrawIconLevel(spriteBatch, ref yPos, RelativityGame.IconImages[3], numWormholes);
                DrawIconLevel(spriteBatch, ref yPos, RelativityGame.IconImages[4], numBuildQueue);
            }

            //Circle

            circleEffect.Texture = owner.Texture;
            // Depth testing is turned off for the circle draw and then restored to the default.
            RelativityGame.Device.DepthStencilState = DepthStencilState.None;
            RelativityGame.RenderHudCircle(circleEffect);
            RelativityGame.Device.DepthStencilState = DepthStencilState.Default;



            // Buildings built
            Rectangle buildingIcon = new Rectangle(73, 54, 91, 91);
            // Buildings 1 to 7 are drawn into the same rectangle, each later index on top of
            // earlier ones.
            for (int i = 1; i < 8; i++)
            {
                if ((buildFlags[i] & BuildFlags_Built) != 0)
                {
                    spriteBatch.Draw(RelativityGame.BuildingsImages[i], buildingIcon, Color.White);
                }
            }


            //happiness

            Rectangle happyIconRect = new Rectangle(1150, 65, 60, 60);
            // Frame 0 is the fallback; thresholds are strict, so Happiness of exactly 200 still
            // picks frame 1.
            int frameIdx = 0;
            if (owner.OwnerGod == Planet.GOD_SQUISHIANS)//wild planet
            {
                frameIdx = 5;
            }
            else if (Happiness > HAPPINESS_LEVEL_HIGH)
            {
                frameIdx = 4;
            }
            else if (Happiness > HAPPINESS_LEVEL_MEDHIGH)
            {
                frameIdx = 3;
            }
            else if (Happiness > HAPPINESS_LEVEL_MED)
            {
                frameIdx = 2;
            }
            else if (Happiness > HAPPINESS_LEVEL_MEDLOW)
            {
                frameIdx = 1;
            }

            // Alpha 160 makes the face partly transparent.
            spriteBatch.Draw(RelativityGame.HappyImages[frameIdx], happyIconRect, new Color((byte)255, (byte)255, (byte)255, (byte)160));



        }
        //adds the item to the end of the build queue
        //retruns if item was added or not
        public bool AddToBuildQueue(int idx)
        {
            // A full queue rejects the item; idx is not range-checked, and an already queued build
            // can be queued again.
            if (numBuildQueue >= MaxBuildQueueSize)
                return false;

            buildQueue[numBuildQueue] = idx;
            buildFlags[idx] |= BuildFlags_Queued;
            numBuildQueue++;


            return true;
        }//end AddToBuildQueue
        public bool RemoveFromBuildQueue(int listIdx, int buildIdx)
        {
            // The caller must pass the buildIdx that sits at listIdx; the Queued bit is cleared
            // even if that build appears elsewhere in the queue.
            if (listIdx >= numBuildQueue)//this cant combined with the buildFlags check (buildIdx)
                return false;

            //remove from buildflags
            buildFlags[buildIdx] &= ~BuildFlags_Queued;

            //remove, shift all up
            for (int i = listIdx; i < numBuildQueue - 1; i++)
            {
                buildQueue[i] = buildQueue[i + 1];
            }
            numBuildQueue--;

            return true;

        }
        //called when player builds new items
        public void UpdateShipLevels(Ship ship)
        {
            // Copies the planet's current levels into the ship and rebuilds the info string only
            // if something differed.
            bool changed = false;
            //isnt changed when ever done because of performace issues
            //instead it is done upon new ship creation, and here
            if (ship.EnginesLevel != enginesLevel)
            {
                changed = true;
                ship.EnginesLevel = enginesLevel;
            }
            if (ship.ShipShieldingLevel != shipShieldingLevel)
            {
                changed = true;
                ship.ShipShieldingLevel = shipShieldingLevel;
            }
            if (ship.LasersLevel != lasersLevel)
            {
                changed = true;
                ship.LasersLevel = lasersLevel;
            }
            if (ship.LifespanLevel != LifespanLevel)
            {
                changed = true;
                ship.LifespanLevel = LifespanLevel;
            }
            if (changed)
                ship.CreateInfoString();
        }//end UpdateShipLevels
        public void AddNewShip()
        {
            //create ship with current levels
            Ship newShip = new Ship();
            newShip.EnginesLevel = enginesLevel;
            newShip.ShipShieldingLevel = shipShieldingLevel;
            newShip.LasersLevel = lasersLevel;
            // Random.Next's upper bound is exclusive, so textures ship1 to ship25 are possible.
            newShip.TextureName = "ships/ship" + RelativityGame.GeneralRandom.Next(1,25+1);//+1 becouse objects are exclusive! not inclusive!

            newShip.LoadRelativityContent();

            //set ship as docked
            newShip.ObjectFlags |= Object.ObjFlag_Selectable;

            //add new ship to base!
            owner.AddDockedShip(newShip);

        }//end AddNewShip
        public void AddNewWormhole()
        {
            numWormholes++;
        }//
        /// <summary>
        /// Ship builds spawn a docked ship; weapon builds 8, 9 and 10 add a wormhole, wave or bomb;
        /// then the flow controller is notified and levels are recomputed.
        /// </summary>
        public void BuildFinished(int idx)
        {

            if (RelativityGame.Builds[idx].Type == Build.Type_Ship)
            {
                AddNewShip();
            }
            if (RelativityGame.Builds[idx].Type == Build.Type_Weapon)
            {
                if (idx == 9)
                    numSpaceTimeWaves++;
                else if (idx == 10)
                    numSpaceTimeBombs++;
                else if (idx == 8)
                    numWormholes++;

            }
            RelativityGame.CurrentFlowController.BuildFinished(idx);

            RecalculateLevels();

        }
        /// <summary>
        /// With MaxPopulation 4000, drop-off starts at 2000: population 1000 grows 0.55 per step,
        /// while 3000 grows 1*(4000-3000)/(4000-2000) = 0.5, reaching 0 at the cap.
        /// </summary>
        public void UpdatePopulation()
        {
            float maxPop = owner.MaxPopulation;

            float dropOffStart = owner.MaxPopulation * POP_GROWTH_DROPOFF_START;
            float rate = 0;
            //calc rate
            if (population + POP_GROWTH_POPOFFSET > dropOffStart)
            {
                rate = POP_MAXGROWTH_PERTIME * (maxPop - population) / (maxPop - dropOffStart);
            }
            else
            {
                rate = (population + POP_GROWTH_POPOFFSET) * POP_GROWTH_PERTIME;
                if (rate > POP_MAXGROWTH_PERTIME)
                    rate = POP_MAXGROWTH_PERTIME;
            }

            // Lifespan levels 0 and 1 leave the rate unchanged.
            if (lifespanLevel == 2)
                rate *= 1.5f;
            else if (lifespanLevel == 3)
                rate *= 2;

            rate *= GetHappinessAdjust();

            population += rate;
            // Clamped so population never exceeds MaxPopulation.
            if (population > maxPop)
                population = maxPop;
        }
        /// <summary>
        /// Maps Happiness to a multiplier: above 400 gives 1.2, above 300 gives 1.1, above 200
        /// gives 1.0, above 100 gives 0.9, otherwise 0.8.
        /// </summary>
        public float GetHappinessAdjust()
        {
            float adjust = 0.8f;
            if (Happiness > HAPPINESS_LEVEL_HIGH)
                adjust = 1.2f;
            else if (Happiness > HAPPINESS_LEVEL_MEDHIGH)
                adjust = 1.1f;
            else if (Happiness > HAPPINESS_LEVEL_MED)
                adjust = 1;
            else if (Happiness > HAPPINESS_LEVEL_MEDLOW)
                adjust = 0.9f;

            return adjust;
        }
        public void Update(GameTime gameTime)
        {
            //cap elapse time to 20 frames a second
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The cap applies to build progress and the population timer only; UpdateHappiness
            // below still receives the uncapped gameTime.
            if (elapsed > 0.05f)
                elapsed = 0.05f;

            // Only the front entry of the queue receives work.
            if (numBuildQueue > 0)
            {
                int idx = buildQueue[0];

                float cap = 8000;
                //cap the work done at 8000 -- the limit to the ware done at once is 2000...
                //this makes it so the exponantial happens up to exacty 10,000
                //if it was not capped, people would still get better
                //once they had 10,000 becouse of their happiness
                //an 8,000&10,000 system let people have fun, not go crazy

                float work;
                if (population > cap)
                    work = cap;
                else
                    work = population;


                // Base rate 0.8; building 1 adds 0.4, which is 50% more.
                float rate = 0.8f;

                //add 50% more for university
                //this only applys for ships and buildings
                if ((buildFlags[1] & BuildFlags_Built) != 0)
                    rate += 0.4f;
                rate *= GetHappinessAdjust();//less if unhappy, more if happy

                // E.g. population 1000, no building 1, adjust 1, BuildModifier 1 and elapsed 0.05
                // give 0.8*1*0.05*3000 = 120 work this frame.
                float fullWork = rate * RelativityGame.BuildModifier * elapsed * (work + 2000);
                //multiply work by elapsed time. time(second) * work(1,000 people)

                buildWorkDone[idx] += fullWork;
                // Strictly greater, so the work must exceed TimeToBuild to finish.
                if (buildWorkDone[idx] > RelativityGame.Builds[idx].TimeToBuild)
                {
                    //dont subtract, becouse thats wrong if for instance the exact work is 900, but background
                    //updates are at 500 due to a popup being open,

                    //remove from build queue
                    for (int i = 1; i < numBuildQueue; i++)
                    {
                        buildQueue[i - 1] = buildQueue[i];
                    }
                    numBuildQueue--;

                    //set as built
                    buildFlags[idx] |= BuildFlags_Built;
                    //lose extra work done

                    buildWorkDone[idx] = 0;

                    // Runs after the queue and flags are updated, so levels recomputed inside it
                    // already see the new building.
                    BuildFinished(idx);
                }
            }

            //update populaiton

            populationTimer -= elapsed;
            //update 10 times a second
            while (populationTimer < 0)//if operating at 10fps, this should run roughly once a frame
            {
                UpdatePopulation();
                populationTimer += 0.1f;

            }//end whlie poptimer 

            // Levels are rebuilt every frame, so invention changes show up without an explicit
            // call.
            RecalculateLevels();

            UpdateHappiness(gameTime);

        }//end Update
    }//end Class PlayerPlanet
}//end namespace Relativity
