/*
 * Keeps a game's research and progress state and gives derived controllers a set of empty virtual
 * hooks to override. Update runs each unpaused frame: it adds work to the invention at the head of
 * the queue and, once that invention is finished, removes it from the queue and calls
 * InventionInvented. When the queue is empty, Update instead checks whether any invention could be
 * started and asks for a voice prompt. CreateGalaxy places a black hole at the origin, seeds one
 * Random for the whole layout, builds each star with CreatePlanetarySystem, and then gives out
 * planets to the player and the squishians. LoadData must read fields in the same order that
 * SaveData writes them, and AddToInventionQueue and RemoveFromInventionQueue keep the queue packed
 * and the Queued bit in step with it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Relativity
{
    /// <summary>
    /// Most event methods below have empty bodies or small default behaviour, so a derived
    /// controller overrides only the hooks it needs.
    /// </summary>
    public class FlowController : Messenger
    {
        /// <summary>
        /// Holds one of the FlowType_ values and starts as FlowType_Base; FlowType_SingleMatch and
        /// FlowType_Preview are both 3, so comparing Type cannot tell those two apart.
        /// </summary>
        public int Type
        {
            get { return type; }
            set { type = value; }
        }

        public bool IsLevelComplete
        {
            get { return isLevelComplete; }
            set { isLevelComplete = value; }
        }

        public bool InventionPopOpen
        {
            get { return inventionPopOpen; }
            set { inventionPopOpen = value; }
        }

        public bool IsLevelFailed
        {
            get { return isLevelFailed; }
            set { isLevelFailed = value; }
        }

        /// <summary>
        /// CreateGalaxy replaces this with a Random seeded from its randSeed argument, so the same
        /// seed gives the same sequence of placement choices.
        /// </summary>
        public Random GalaxyRandom
        {
            get { return galaxyRandom; }
            set { galaxyRandom = value; }
        }

        /// <summary>
        /// One bit set per invention, built from the InventionFlags_ values; a value of exactly 0
        /// is what Update treats as a candidate to suggest.
        /// </summary>
        public int[] InventionFlags
        {
            get { return inventionFlags; }
            set { inventionFlags = value; }
        }

        /// <summary>
        /// Only the first NumInventionQueue slots are meaningful, and slot 0 is the one Update
        /// advances; slots past the count can still hold old ids.
        /// </summary>
        public int[] InventionQueue
        {
            get { return inventionQueue; }
            set { inventionQueue = value; }
        }

        /// <summary>
        /// Progress is kept per invention rather than per queue slot, so dequeuing an invention
        /// does not clear the work already done on it.
        /// </summary>
        public float[] InventionWorkDone
        {
            get { return inventionWorkDone; }
            set { inventionWorkDone = value; }
        }

        public int NumInventionQueue
        {
            get { return numInventionQueue; }
            set { numInventionQueue = value; }
        }

        /// <summary>
        /// Counts seconds only while the screen is not paused, and each frame adds at most 0.05 s.
        /// </summary>
        public float TimePlayed
        {
            get { return timePlayed; }
            set { timePlayed = value; }
        }

        /// <summary>
        /// Persisted across saves, so the first-time screen for each invention is shown at most
        /// once, even after a level reload.
        /// </summary>
        public bool[] InventionInventedBefore
        {
            get { return inventionInventedBefore; }
            set { inventionInventedBefore = value; }
        }

        /// <summary>
        /// Same role as InventionInventedBefore, but for builds, which are checked in
        /// BuildFinished.
        /// </summary>
        public bool[] BuildingBuiltBefore
        {
            get { return buildingBuiltBefore; }
            set { buildingBuiltBefore = value; }
        }

        // Constants
        public const int MaxInventionQueueSize = 7;

        public const int FlowType_Base = 0;
        public const int FlowType_Intro = 1;
        public const int FlowType_Campaign = 2;
        public const int FlowType_SingleMatch = 3;
        public const int FlowType_Preview = 3;
        /// <summary>
        /// CreateGalaxy picks a star count from MIN_STARS to MAX_STARS inclusive, and galaxyStars
        /// is sized to MAX_STARS, so the count must never go above it.
        /// </summary>
        public const int MAX_STARS = 6;
        public const int MIN_STARS = 4;
        /// <summary>
        /// Margin added when picking star coordinates so that stars stay inside the galaxy extents.
        /// </summary>
        public const float MIN_STAR_RADIUS = 180.0f;

        /// <summary>
        /// Bit values combined with | and tested with &amp;, so an invention can be Invented and
        /// Queued at the same time.
        /// </summary>
        public const int InventionFlags_Invented = 1;
        public const int InventionFlags_UnAvailiable = 2;
        public const int InventionFlags_Queued = 4;

        /// <summary>
        /// Values passed as the action argument of ActionAllowed.
        /// </summary>
        public const int Action_OpenMenu = 1;
        public const int Action_CloseMenu = 2;
        public const int Action_LaunchShip = 3;
        public const int Action_AutoPilotShip = 4;
        public const int Action_PlayVoice = 5;

        /// <summary>
        /// Values passed as the area argument of ActionAllowed.
        /// </summary>
        public const int Area_CentralWheel = 1;
        public const int Area_ShipsMenu = 2;
        public const int Area_WeaponsMenu = 3;
        public const int Area_InventionsMenu = 4;
        public const int Area_BuildMenu = 5;
        public const int Area_AutoPilotMenu = 6;
        public const int Area_PlanetSelect = 7;
        /// <summary>
        /// With LeftRight the player gets planets with negative X and the squishians positive X;
        /// with TopBottom the player gets positive Y and the squishians negative Y.
        /// </summary>
        public const int Axis_AllAround = 0, Axis_LeftRight = 1, Axis_TopBottom = 2;
        
        // Member Data.
        private int type;
        private Random galaxyRandom = new Random(0);
        /// <summary>
        /// CreateGalaxy fills indices 0 to numStars-1; any slots past that stay null.
        /// </summary>
        protected Star[] galaxyStars = new Star[MAX_STARS];
        protected float timePlayed;

        protected bool[] inventionInventedBefore = new bool[Invention.NumInventions];
        protected bool[] buildingBuiltBefore = new bool[Build.NumBuilds];
        protected int[] inventionFlags = new int[Invention.NumInventions];
        protected float[] inventionWorkDone = new float[Invention.NumInventions];
        /// <summary>
        /// Capacity is fixed, and AddToInventionQueue refuses new entries once it is full.
        /// </summary>
        protected int[] inventionQueue = new int[MaxInventionQueueSize];
        protected int numInventionQueue;

        private bool isLevelComplete;
        private bool isLevelFailed;

        /// <summary>
        /// Starts true and is saved and loaded with the rest of the state.
        /// </summary>
        protected bool bChangeLevel;
        protected bool inventionPopOpen;

        /// <summary>
        /// Puts every per-game array into its fresh-game state; the virtual GetStartInventionFlags
        /// runs here, so a derived override executes before the derived constructor's own body.
        /// </summary>
        public FlowController()
        {
            type = FlowType_Base;

            for (int i = 0; i < Invention.NumInventions; i++)
            {
                inventionInventedBefore[i] = false;
            }

            for (int i = 0; i < Invention.NumInventions; i++)
            {
                inventionWorkDone[i] = 0.0f;
            }

            for (int i = 0; i < Build.NumBuilds; i++)
            {
                buildingBuiltBefore[i] = false; // This is what remembers the buildings you've seen in the build menu
            }

            for (int i = 0; i < MaxInventionQueueSize; i++)
            {
                // -1 marks an empty queue slot.
                inventionQueue[i] = -1;
            }

            GetStartInventionFlags(inventionFlags);
            numInventionQueue = 0;

            isLevelComplete = false;
            isLevelFailed = false;

            bChangeLevel = true;

            inventionPopOpen = false;
            timePlayed = 0.0f;
        }

        public virtual int GetFrom()
        {
            return PauseMenuPopup.FROM_NORMAL_LEVEL;
        }

        /// <summary>
        /// Reads one value per line in exactly the order SaveData writes them, so a change to
        /// either method must be mirrored in the other. If the stream ends early, ReadLine returns
        /// null, and Convert turns null into 0 or false; text that is not a number or boolean
        /// throws.
        /// </summary>
        public  virtual void LoadData(System.IO.StreamReader sr)
        {
            int i = 0;
            string sValue;

            for (i = 0; i < Invention.NumInventions; i++)
            {
                // Each invention uses two lines, its flags and then its work done; floats use
                // InvariantCulture so that a decimal comma locale cannot break parsing.
                sValue = sr.ReadLine(); inventionFlags[i] = Convert.ToInt32(sValue);
                sValue = sr.ReadLine(); inventionWorkDone[i] = (float)Convert.ToDouble(sValue, System.Globalization.CultureInfo.InvariantCulture);
            }

            for (i = 0; i < MaxInventionQueueSize; i++)
            {
                sValue = sr.ReadLine(); inventionQueue[i] = Convert.ToInt32(sValue);
            }

            // The count comes after all MaxInventionQueueSize slots, including the unused ones.
            sValue = sr.ReadLine(); numInventionQueue = Convert.ToInt32(sValue);

            for (i = 0; i < Invention.NumInventions; i++)
            {
                sValue = sr.ReadLine(); inventionInventedBefore[i] = Convert.ToBoolean(sValue);
            }

            for (i = 0; i < Build.NumBuilds; i++)
            {
                sValue = sr.ReadLine(); buildingBuiltBefore[i] = Convert.ToBoolean(sValue);
            }

            sValue = sr.ReadLine(); isLevelComplete = Convert.ToBoolean(sValue);
            sValue = sr.ReadLine(); isLevelFailed = Convert.ToBoolean(sValue);

            sValue = sr.ReadLine(); bChangeLevel = Convert.ToBoolean(sValue);

            // Time played is the last value in the record.
            sValue = sr.ReadLine(); timePlayed = (float)Convert.ToDouble(sValue, System.Globalization.CultureInfo.InvariantCulture);
                    
        }

        /// <summary>
        /// Writes the same sequence that LoadData reads: the per-invention pairs, the queue slots,
        /// the queue count, both first-time arrays, the level flags, and then the time.
        /// </summary>
        public virtual void SaveData(System.IO.StreamWriter sw)
        {
            int i;

            for (i = 0; i < Invention.NumInventions; i++)
            {
                RelativityGame.Write(sw, inventionFlags[i]);
                RelativityGame.Write(sw, inventionWorkDone[i]);
            }

            for (i = 0; i < MaxInventionQueueSize; i++)
            {
                RelativityGame.Write(sw, inventionQueue[i]);
            }

            RelativityGame.Write(sw, numInventionQueue);

            for (i = 0; i < Invention.NumInventions; i++)
            {
                RelativityGame.Write(sw, inventionInventedBefore[i]);
            }

            for (i = 0; i < Build.NumBuilds; i++)
            {
                RelativityGame.Write(sw, buildingBuiltBefore[i]);
            }

            RelativityGame.Write(sw, isLevelComplete);
            RelativityGame.Write(sw, isLevelFailed);

            RelativityGame.Write(sw, bChangeLevel);

            RelativityGame.Write(sw, timePlayed);

           
        }

        public virtual void FillContextHint(TextPopup infoPop)
        {
        }

        /// <summary>
        /// The base controller allows every action in every area; a derived controller can return
        /// false to block one.
        /// </summary>
        public virtual bool ActionAllowed(int action, int area)
        {
            return true;
        }

        // Message handling.
        public bool AddToInventionQueue(int idx)
        {
            // A full queue returns false and changes nothing.
            if (numInventionQueue >= MaxInventionQueueSize)
                return false;

            // The new id goes into the first free slot, which is index numInventionQueue because
            // the queue is kept packed from the front.
            inventionQueue[numInventionQueue] = idx;
            inventionFlags[idx] = inventionFlags[idx] | InventionFlags_Queued;
            // The hook goes through RelativityGame.CurrentFlowController rather than this, and it
            // runs before the count is incremented.
            RelativityGame.CurrentFlowController.InventionQueued(idx);
            numInventionQueue++;

            return true;
        }

        /// <summary>
        /// Removes the first match only; for example, queue [5,2,9] with count 3 and idx 2 matches
        /// at i=1, the loop copies slot 2 into slot 1 to give [5,9,9], and the count becomes 2. It
        /// returns false when idx is not in the queue.
        /// </summary>
        public bool RemoveFromInventionQueue(int idx)
        {
            for (int i = 0; i < numInventionQueue; i++)
            {
                if (inventionQueue[i] == idx)
                {
                    // Clears only the Queued bit, so the invention's Invented or UnAvailiable bits
                    // and its stored work stay as they were.
                    inventionFlags[idx] = inventionFlags[idx] & (~InventionFlags_Queued);
                    RelativityGame.CurrentFlowController.InventionDeQueued(idx);
                    // Shifting left keeps the queue packed; removing slot 0 makes the next entry
                    // the one Update works on.
                    for (int j = i; j < numInventionQueue - 1; j++)
                    {
                        inventionQueue[j] = inventionQueue[j + 1];
                    }

                    numInventionQueue--;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Empty hook; derived controllers override it to react when a menu opens.
        /// </summary>
        public virtual void MenuOpened(Popup newMenu)
        {
        }

        public virtual void ShipUnderControl(Ship ship)
        {
        }

        public virtual void ShipDestroyed(Ship ship)
        {
        }

        public virtual void ShipOutOfFuel(Ship ship)
        {
        }

        public virtual void ShipOutOfTime(Ship ship)
        {
        }

        public virtual void ShipBurnedUp(Ship ship, Planet plan)
        {
        }

        public virtual void PlanetSettled(Planet plan, Ship ship)
        {
        }

        public virtual void PlanetAttacked(Planet plan, Ship ship)
        {
        }

        public virtual void ShipLandedOnOwnPlanet(Planet plan, Ship ship)
        {
        }

        public virtual void DoCloseInventPopup()
        {
        }

        public virtual void BombExploded(Ship bomb, SpaceTimeWave wave)
        {
        }

        public virtual void LaserDestroyedDebris(Debris deb, Projectile proj)
        {
        }

        /// <summary>
        /// Called from AddToInventionQueue through the current flow controller.
        /// </summary>
        public virtual void InventionQueued(int idx)
        {
        }

        /// <summary>
        /// Called from RemoveFromInventionQueue after the Queued bit has been cleared.
        /// </summary>
        public virtual void InventionDeQueued(int idx)
        {
        }

        public virtual void PlanetSelectClosed()
        {
        }

        public virtual void AIInfoLoaded(Squishian squish)
        {
        }

        /// <summary>
        /// Update calls this after it sets the Invented bit; the voice plays each time, but the
        /// first-time screen appears only once per invention.
        /// </summary>
        public virtual void InventionInvented(int idx)
        {
            RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_INVENTED);

            if (!inventionInventedBefore[idx])
            {
                RelativityGame.MainScreen.FirstTimeInvented(idx);
                inventionInventedBefore[idx] = true;
            }
        }

        /// <summary>
        /// Only builds of Type_Building get the voice, but every build kind gets its first-time
        /// screen once.
        /// </summary>
        public virtual void BuildFinished(int idx)
        {
            if (RelativityGame.Builds[idx].Type == Build.Type_Building)
            {
                RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_BUILDING);
            }

            if (!buildingBuiltBefore[idx])
            {
                RelativityGame.MainScreen.FirstTimeBuilt(idx);
                buildingBuiltBefore[idx] = true;
            }
        }

        /// <summary>
        /// Placeholder text that a derived controller overrides to describe its save.
        /// </summary>
        public virtual string GetSaveInfo()
        {
            return ("Invaild Save Info");
        }

        public virtual void GotToNextLevel()
        {
        }

        public virtual void RestartLevel()
        {
        }

        /// <summary>
        /// The base gives every build a flag of 0; the array must have at least Build.NumBuilds
        /// entries.
        /// </summary>
        public virtual void GetStartBuildFlags(int[] buildFlags)
        {
            for (int i = 0; i < Build.NumBuilds; i++)
                buildFlags[i] = 0;
        }

        /// <summary>
        /// The parameter hides the field of the same name; the constructor passes the field in, so
        /// the loop clears it.
        /// </summary>
        public virtual void GetStartInventionFlags(int[] inventionFlags)
        {
            for (int i = 0; i < Invention.NumInventions; i++)
                inventionFlags[i] = 0;
        }

        // Galaxy creationg code.
        public bool CreateGalaxy(int randSeed, int galax, int userPlanets, int squishyPlanets, int axis, int restrictHabitable, int limitStars)
        {
            // Returns false if star placement or the player's planet assignment runs past its
            // attempt limit; objects already added to the galaxy stay in place. The squishian step
            // can also set this to false, and in that case the render flags are still set before
            // returning.
            bool created = true;
            int i = 0;

            // Create and load the black hole.
            BlackHole newBlack = new BlackHole();
            // The black hole sits at the origin, and star placement keeps every star at least 360
            // units from that point.
            newBlack.Position = new Vector2(0.0f, 0.0f);
            RelativityGame.Galaxies[galax].AddHeavyObject(newBlack);
            newBlack.LoadRelativityContent();

            galaxyRandom = new Random(randSeed);
            // Next's upper bound is exclusive, so this gives 4, 5 or 6 stars before limitStars
            // caps the number.
            int numStars = galaxyRandom.Next(MIN_STARS, MAX_STARS + 1);
            if (numStars > limitStars)
                numStars = limitStars;

            // One counter is shared by all stars, so the limit of 1000 retries covers the whole
            // galaxy; after it runs out, each remaining star gets one try.
            int attempts = 0;

            Vector2 sPosition = new Vector2(0.0f);
            for (i = 0; i < numStars; i++)
            {
                // Find s posistion for this star.
                bool foundSpot = false;
                while (!foundSpot)
                {
                    // The range runs from TopCorner.X + 180 to TopCorner.X + 2*Extents.X - 180;
                    // for example, with TopCorner.X -1000 and Extents.X 1000, x falls between -820
                    // and 820.
                    float x = RelativityGame.Galaxies[galax].TopCorner.X + MIN_STAR_RADIUS + (float)galaxyRandom.NextDouble() * ((RelativityGame.Galaxies[galax].Extents.X - MIN_STAR_RADIUS) * 2.0f);
                    float y = RelativityGame.Galaxies[galax].TopCorner.Y + MIN_STAR_RADIUS + (float)galaxyRandom.NextDouble() * ((RelativityGame.Galaxies[galax].Extents.Y - MIN_STAR_RADIUS) * 2.0f);
                    sPosition = new Vector2(x, y);
                    // The spot starts out accepted and is then rejected if it is within 360 of the
                    // origin or of any star already placed.
                    foundSpot = true;

                    // Verify the spot as far as away from the black hole as we can.
                    if (sPosition.Length() < 360.0f)
                        foundSpot = false;

                    // Check it against the other stars.
                    for (int j = 0; j < i; j++)
                    {
                        // Only stars with indices below i exist yet, so each new star is checked
                        // against the earlier ones.
                        Vector2 dist = galaxyStars[j].Position - sPosition;
                        float distL = dist.Length();
                        if (distL < 360.0f)
                            foundSpot = false;
                    }

                    // On giving up, the loop exits with the last position it tried, and that star
                    // is still created there.
                    if (attempts++ > 1000)
                    {
                        created = false;
                        break;
                    }
                }

                // Create the planetary sytem.
                galaxyStars[i] = CreatePlanetarySystem(sPosition, galaxyRandom.Next(), galax, ref restrictHabitable);
            }
            if (!created)
                return false;

            // Assign random planets to the user.
            attempts = 0;
            // Player planets come only from a star's habitable band: Next(first, first+count)
            // yields indices first to first+count-1.
            while (userPlanets > 0)
            {
                int starToUse = galaxyRandom.Next(0, numStars);
                int planetToUse = galaxyRandom.Next(galaxyStars[starToUse].FirstHabitable, (galaxyStars[starToUse].FirstHabitable + galaxyStars[starToUse].NumHabitable));
                Planet pl = galaxyStars[starToUse].StarPlanets[planetToUse];
                bool correctHalf = false; ;

                // Verify this is the correct half of the galaxy for the user.
                if (axis == Axis_AllAround)
                    correctHalf = true;
                // A planet at exactly X=0 (or Y=0 for TopBottom) counts for neither side.
                if ((axis == Axis_LeftRight) && (pl.Position.X < 0))
                    correctHalf = true;
                if ((axis == Axis_TopBottom) && (pl.Position.Y > 0))
                    correctHalf = true;

                // Set to player's own planet.
                if (correctHalf && (pl.OwnerGod < 0))
                {
                    // A planet is taken only if it is on the player's side and has no owner
                    // (OwnerGod below 0), so an owned planet is never reassigned.
                    pl.SetPlayerPlanet();
                    userPlanets--;
                }

                // Catch any errors.
                if (attempts++ > 1000)
                {
                    // A separate 1000-try limit applies here, and hitting it makes the method
                    // return false before the squishians are placed.
                    created = false;
                    break;
                }
            }
            if (!created)
                return false;

            // Assign random planets to the squishians.
            attempts = 0;
            // Unlike the player, the squishians can get any planet of a star, not only ones in the
            // habitable band.
            while (squishyPlanets > 0)
            {
                int starToUse = galaxyRandom.Next(0, numStars);
                int planetToUse = galaxyRandom.Next(0, galaxyStars[starToUse].NumStarPlanets);
                Planet pl = galaxyStars[starToUse].StarPlanets[planetToUse];
                bool correctHalf = false; ;

                // Verify this is the correct half of the galaxy for the squishians.
                if (axis == Axis_AllAround)
                    correctHalf = true;
                if ((axis == Axis_LeftRight) && (pl.Position.X > 0))
                    correctHalf = true;
                if ((axis == Axis_TopBottom) && (pl.Position.Y < 0))
                    correctHalf = true;

                // Set to a squishian planet.
                if (pl.OwnerGod < 0)
                {
                    if (correctHalf)
                    {
                        pl.SetSquishianPlanet();
                        squishyPlanets--;
                    }
                }

                // Catch any errors.
                if (attempts++ > 1000)
                {
                    created = false;
                    break;
                }
            }

            // Both render flags are set so that the map and the continuum are redrawn with the new
            // galaxy.
            RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_RenderMap;
            RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_RenderContinuum;

            return created;
        }

        /// <summary>
        /// Builds one star with an inner group of 1 to 3 planets, a habitable band of 2 or 3, and
        /// an outer group of 1 to 3, moving outward on each planet. All values come from localR, so
        /// the same seed gives the same system.
        /// </summary>
        public Star CreatePlanetarySystem(Vector2 position, int randSeed, int galax, ref int restrictHabitable)
        {
            int i;


     

            // Each planet's orbit lies planetSep plus up to extraPlanetSep beyond the edge of the
            // previous body.
            float planetSep = 10.0f;
            float extraPlanetSep = 5.0f;

            Random localR = new Random(randSeed);
            Star newStar = new Star();

            newStar.Position = new Vector2(0.0f, 0.0f) + position;
            // Mass falls between 40 and 80 and radius between 7 and 12.
            newStar.Mass = 40.0f + (float)localR.NextDouble() * 40.0f;
            newStar.Radius = 7.0f + (float)localR.NextDouble() * 5.0f;

            // Distance grows by the gap plus the planet's radius to reach its centre, then by the
            // radius again to reach its outer edge; for example, star radius 10, gap 12 and planet
            // radius 3 put the centre at 25 and leave distance at 28.
            float distance = newStar.Radius;

            float rnd = (float)localR.NextDouble();

            // This also replaces RelativityGame.GeneralRandom, so code using that generator later
            // gets a sequence that depends on this star.
            int seed = (int)(rnd * 100000);
            RelativityGame.GeneralRandom = new Random(seed);

            float sunTextureCount = 3.0f;
            float sunTextureStep = 1.0f / sunTextureCount;
            int sunTextureIndex = 0;
            // Subtracting steps of 1/3 until rnd is no longer positive gives ceil(rnd*3): rnd 0.5
            // gives 2 and "sun2", and rnd of exactly 0 gives index 0.
            while (rnd > 0)
            {
                sunTextureIndex++;
                rnd -= sunTextureStep;
            }
            newStar.TextureName = "sun" + (char)('0' + sunTextureIndex);

            RelativityGame.Galaxies[galax].AddHeavyObject(newStar);
            newStar.LoadRelativityContent();



            // Next(1, 4) gives 1 to 3 inner planets.
            int numInnerPlanets = localR.Next(1, 4);
            for (i = 0; i < numInnerPlanets; i++)
            {
                // Create and add this planet.
                Planet newPlanet = new Planet();
                newStar.AddPlanet(newPlanet);

                newPlanet.Radius = 2.5f + (float)localR.NextDouble() * 1.0f;
                distance += planetSep + (float)localR.NextDouble() * extraPlanetSep;
                distance += newPlanet.Radius;

                double angle = localR.NextDouble() * 2.0 * System.Math.PI;
                Vector2 norm = new Vector2((float)System.Math.Cos(angle), (float)System.Math.Sin(angle));
                norm.Normalize();

                newPlanet.Position = new Vector2(0.0f, 0.0f) + position + norm * distance;
                newPlanet.Mass = newPlanet.Radius * 0.4f * (1.0f + (float)localR.NextDouble() * 0.2f);

                // Speed is sqrt(12 * Gravity / distance), so outer planets move more slowly; the
                // vector (norm.Y, -norm.X) is at right angles to the radius, so the starting
                // motion is tangential.
                float velocity = (float)System.Math.Sqrt(12.0 * newStar.Gravity / distance);
                // The range is radius*2000 to radius*3000; for example, radius 3 gives 6000 to
                // 9000.
                newPlanet.MaxPopulation = (newPlanet.Radius * 2000.0f) + ((float)localR.NextDouble() * newPlanet.Radius * 1000.0f);
                newPlanet.SetOribitHold(newStar, distance, 0.04f, 2.0f, 12.0f * newStar.Gravity);
               
                newPlanet.Velocity = new Vector2(norm.Y * velocity, -norm.X * velocity); ;

                float habProb = (float)localR.NextDouble();
                // Gives a 20% chance of level 3; otherwise the planet keeps Planet's own default
                // level.
                if (habProb < 0.20f)
                    newPlanet.HabitableLevel = 3;

                float rnd2 = (float)localR.NextDouble();
                float textureCount = 4.0f;
                float textureStep = 1.0f / textureCount;
                int textureIndex = 0;
                while (rnd2 > 0)
                {
                    textureIndex++;
                    rnd2 -= textureStep;
                }
                newPlanet.TextureName = "Planet1" + (char)('0' + textureIndex);

                RelativityGame.Galaxies[galax].AddHeavyObject(newPlanet);
                newPlanet.LoadRelativityContent();

                distance += newPlanet.Radius;
            }
            
            // FirstHabitable is read before the band's first planet is added, so it records the
            // index where the band begins, which CreateGalaxy uses when choosing player planets.
            int numHabitablePlanets = localR.Next(2, 4);
            newStar.FirstHabitable = newStar.NumStarPlanets;
            newStar.NumHabitable = numHabitablePlanets;
            for (i = 0; i < numHabitablePlanets; i++)
            {
                Planet newPlanet = new Planet();
                newStar.AddPlanet(newPlanet);

                newPlanet.Radius = 3.5f + (float)localR.NextDouble() * 2.0f;
                distance += planetSep + (float)localR.NextDouble() * extraPlanetSep;
                distance += newPlanet.Radius;

                double angle = localR.NextDouble() * 2.0 * System.Math.PI;
                Vector2 norm = new Vector2((float)System.Math.Cos(angle), (float)System.Math.Sin(angle));
                norm.Normalize();

                newPlanet.Position = new Vector2(0.0f, 0.0f) + position + norm * distance;
                newPlanet.Mass = newPlanet.Radius * 0.4f * (1.0f + (float)localR.NextDouble() * 0.2f);

                float velocity = (float)System.Math.Sqrt(12.0 * newStar.Gravity / distance);
                newPlanet.MaxPopulation = (newPlanet.Radius * 2000.0f) + ((float)localR.NextDouble() * newPlanet.Radius * 1000.0f);
                newPlanet.SetOribitHold(newStar, distance, 0.04f, 2.0f, 12.0f * newStar.Gravity);

                newPlanet.Velocity = new Vector2(norm.Y * velocity, -norm.X * velocity); ;

                float habProb = (float)localR.NextDouble();
                // While restrictHabitable is above 0, each planet has a 40% chance of level 0, and
                // each such planet uses up one from the shared count; otherwise the level is 1 or
                // 2.
                if (habProb < 0.40f && (restrictHabitable > 0))
                {
                    newPlanet.HabitableLevel = 0;
                    restrictHabitable--;
                }
                else
                    newPlanet.HabitableLevel = localR.Next(1, 3);

                float rnd2 = (float)localR.NextDouble();
                // Eight steps give indices 1 to 8, so names run from Planet21 to Planet28.
                float textureCount = 8.0f;
                float textureStep = 1.0f / textureCount;
                int textureIndex = 0;
                while (rnd2 > 0)
                {
                    textureIndex++;
                    rnd2 -= textureStep;
                }
                newPlanet.TextureName = "Planet2" + (char)('0' + textureIndex);

                RelativityGame.Galaxies[galax].AddHeavyObject(newPlanet);
                newPlanet.LoadRelativityContent();

                distance += newPlanet.Radius;
            }

            int numOuterPlanets = localR.Next(1, 4);
            for (i = 0; i < numOuterPlanets; i++)
            {
                // Create and add this planet.
                Planet newPlanet = new Planet();
                newStar.AddPlanet(newPlanet);

                // Outer planets can be the largest, from 3.5 to 7.5 in radius.
                newPlanet.Radius = 3.5f + (float)localR.NextDouble() * 4.0f;
                distance += planetSep + (float)localR.NextDouble() * extraPlanetSep;
                distance += newPlanet.Radius;

                double angle = localR.NextDouble() * 2.0 * System.Math.PI;
                Vector2 norm = new Vector2((float)System.Math.Cos(angle), (float)System.Math.Sin(angle));
                norm.Normalize();

                newPlanet.Position = new Vector2(0.0f, 0.0f) + position + norm * distance;
                newPlanet.Mass = newPlanet.Radius * 0.4f * (1.0f + (float)localR.NextDouble() * 0.2f);

                float velocity = (float)System.Math.Sqrt(12.0 * newStar.Gravity / distance);
                // The range is lower than for inner planets: radius*1500 to radius*2000, so radius
                // 4 gives 6000 to 8000.
                newPlanet.MaxPopulation = (newPlanet.Radius * 1500.0f) + ((float)localR.NextDouble() * newPlanet.Radius * 500.0f);
                newPlanet.SetOribitHold(newStar, distance, 0.04f, 2.0f, 12.0f * newStar.Gravity);
                newPlanet.Velocity = new Vector2(norm.Y * velocity, -norm.X * velocity); ;

                float habProb = (float)localR.NextDouble();
                if (habProb < 0.20f)
                    newPlanet.HabitableLevel = 3;

                float rnd2 = (float)localR.NextDouble();
                float textureCount = 4.0f;
                float textureStep = 1.0f / textureCount;
                int textureIndex = 0;
                while (rnd2 > 0)
                {
                    textureIndex++;
                    rnd2 -= textureStep;
                }
                newPlanet.TextureName = "Planet3" + (char)('0' + textureIndex);

                RelativityGame.Galaxies[galax].AddHeavyObject(newPlanet);
                newPlanet.LoadRelativityContent();

                distance += newPlanet.Radius;
            }
            return newStar;
        }

        public virtual void FixLinks()
        {
        }

        /// <summary>
        /// Update asks this before each voice prompt to invent something next; a derived controller
        /// can return false to silence it.
        /// </summary>
        public virtual bool SayInventNext()
        {
            return true;
        }

        public virtual void Update(GameTime gameTime)
        {
            int i, j, k;
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Clamping elapsed time means a long frame adds at most 0.05 s to time played and to
            // research work.
            if (elapsed > 0.05f)
            {
                elapsed = 0.05f;
            }
            // The pause check comes after the clamp, and returning here stops both the timer and
            // research.
            if ((RelativityGame.MainScreen.Flags & RelativityScreen.Flag_Paused) != 0)
                return;

            timePlayed += elapsed;

            // Update the invention progress
            if (numInventionQueue > 0)
            {
                // Only the head of the queue gains work; the other entries wait.
                int inventionI = inventionQueue[0];

                float maxPop = 0.0f;
                // Uses the largest population among the player's planets that have a PlayerPlanet,
                // capped below at 8000.
                for (i = 0; i < RelativityGame.Gods[Planet.GOD_PLAYER].NumPlanets; i++)
                {
                    if (RelativityGame.Gods[Planet.GOD_PLAYER].Planets[i].PlayerPlanet != null)
                        if (RelativityGame.Gods[Planet.GOD_PLAYER].Planets[i].PlayerPlanet.Population > maxPop)
                            maxPop = RelativityGame.Gods[Planet.GOD_PLAYER].Planets[i].PlayerPlanet.Population;
                }
                float popLimit = maxPop;
                if (popLimit > 8000.0f)
                    popLimit = 8000.0f;

                int researchCount = RelativityGame.Gods[Planet.GOD_PLAYER].CountResearch();
                if (researchCount > 5)
                    researchCount = 5;
                // Research count is capped at 5, so the bonus runs from 0.75 to 1.5.
                float inventioBonus = 0.75f + 0.15f * researchCount;

                // For example, with a top population of 5000, a research count of 2 (bonus 1.05),
                // a BuildModifier of 1 and a 0.05 s frame, the work added is 1.05 * 0.05 * 7000 =
                // 367.5. The +2000 means progress continues even with no population.
                float workForTime = inventioBonus * RelativityGame.BuildModifier * elapsed * (popLimit + 2000.0f);
                inventionWorkDone[inventionI] += workForTime;

                // Completion needs work strictly greater than TimeToInvent; any excess is left in
                // inventionWorkDone.
                if (inventionWorkDone[inventionI] > RelativityGame.Inventions[inventionI].TimeToInvent)
                {
                    // Pops the head by shifting left, then sets the Invented bit before the hook
                    // runs, so the hook already sees the invention as invented.
                    for (i = 1; i < numInventionQueue; i++)
                    {
                        inventionQueue[i - 1] = inventionQueue[i];
                    }
                    numInventionQueue--;
                    inventionFlags[inventionI] |= InventionFlags_Invented;
                    RelativityGame.CurrentFlowController.InventionInvented(inventionI);
                    RelativityGame.Gods[Planet.GOD_PLAYER].AddTempHappinessAllPlanets(100.0f, 150.0f);
                }
            }
            else
            {
                // Say the voice prompt if they have inventions available.
                bool showInventioAvailable = false;
                // Runs every unpaused frame while the queue is empty, and looks only at inventions
                // whose flags are exactly 0.
                for (i = 0; i < Invention.NumInventions; i++)
                {
                    if (RelativityGame.CurrentFlowController.InventionFlags[i] == 0)
                    {
                        bool inventable = true;

                        // See if we've got all the prerequisites.
                        for (j = 0; j < RelativityGame.Inventions[i].NumRequisites; j++)
                        {
                            int preReq = RelativityGame.Inventions[i].PreRequisiteIds[j];
                            // Ids below BUILD_ID_START refer to inventions, and a prerequisite
                            // counts as met when it is Invented or UnAvailiable.
                            if (preReq < Invention.BUILD_ID_START)
                            {
                                if ((RelativityGame.CurrentFlowController.InventionFlags[preReq] & InventionFlags_Invented) == 0
                                    && ((RelativityGame.CurrentFlowController.InventionFlags[preReq] & InventionFlags_UnAvailiable) == 0))
                                {
                                    inventable = false;
                                }
                            }
                            else
                            {
                                // Ids at or above BUILD_ID_START refer to builds; the prerequisite
                                // is met if any player planet has that build Built or
                                // UnAvailiable.
                                preReq = preReq - Invention.BUILD_ID_START;
                                bool foundB = false;
                                for (k = 0; k < RelativityGame.Gods[Planet.GOD_PLAYER].NumPlanets; k++)
                                {
                                    if (((RelativityGame.Gods[Planet.GOD_PLAYER].Planets[k].PlayerPlanet.BuildFlags[preReq] & PlayerPlanet.BuildFlags_Built) != 0) ||
                                        ((RelativityGame.Gods[Planet.GOD_PLAYER].Planets[k].PlayerPlanet.BuildFlags[preReq] & PlayerPlanet.BuildFlags_UnAvailiable) != 0))
                                    {
                                        foundB = true;
                                    }
                                }
                                if (!foundB)
                                    inventable = false;
                            }
                        }

                        if (inventable)
                        {
                            showInventioAvailable = true;
                            // One inventable candidate is enough, so the scan stops at the first
                            // one it finds.
                            break;
                        }
                    }
                }
                if (showInventioAvailable)
                {
                    if (SayInventNext())
                    {
                        // The request is repeated on every frame in which the condition holds.
                        RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_INVENTNEXT);
                    }
                }
            }
        }
    }
}
