/*
 * Runs the Squishian AI god: planets breed population and, during attack waves, launch ships,
 * wormholes or spacetime waves against the Gyanese god. LoadAIInfo reads a text file of difficulty
 * tiers, and CheckCurrentAI picks the active tier from Gyanese total population or time played.
 * Update switches between attack and rest phases, using timers from that tier. UpdatePlanet reads
 * the phase, the tier and each planet's launch wait to decide between breeding and launching, and
 * it uses ChooseTargetPlanet for the target. The code relies on RelativityGame.Gods holding the
 * Gyanese god at index 0 and this god at index 1.
 */
#region Using Directives

using System;
using System.IO;

using System.Globalization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

#endregion

namespace Relativity
{
	public class Squishian : God
	{
        // Constant Variables
        protected const int SPAWNTYPE_SPAWN = 0;
        /// <summary>
        /// The order of these values matters: UpdatePlanet launches a ship for any type below
        /// SPAWNTYPE_WORMHOLE, which covers spawn, attack and defence.
        /// </summary>
        protected const int SPAWNTYPE_ATTACK = 1 ;
        protected const int SPAWNTYPE_DEFENCE = 2 ;
        protected const int SPAWNTYPE_WORMHOLE = 3;
        protected const int SPAWNTYPE_WAVE = 4;

        /// <summary>
        /// Values for parameterToTestOn, read as the first value of the AI file.
        /// </summary>
        protected const int PARAMETER_TOTALPOP = 0;
        protected const int PARAMETER_TIME = 1;
        /// <summary>
        /// Indices into RelativityGame.Gods.
        /// </summary>
        protected const int GOD_GYANESE = 0, GOD_SQUISHIAN = 1;

        // Member Variables
        protected SquishianAIInfo[] aIInfo;   
        /// <summary>
        /// Equals the length of aIInfo after SetNumberAIInfos. While it is 0, CheckCurrentAI and
        /// UpdatePlanet do nothing, and the wave timer never resets.
        /// </summary>
        protected int numAIInfos;
        protected int techLevel;
        /// <summary>
        /// Index of the tier in use, from 0 to numAIInfos minus 1.
        /// </summary>
        protected int currentAIInfo;

        /// <summary>
        /// Any value other than the two PARAMETER_ constants leaves the tested value at 0, so the
        /// first tier whose upper limit is above 0 is chosen.
        /// </summary>
        protected int parameterToTestOn;

        /// <summary>
        /// The phase flips each time attackWaveRemaining drops below zero. Planets launch only
        /// while this is true.
        /// </summary>
        protected bool inAttackWave;
        /// <summary>
        /// Seconds left in the current phase. The first switch, into an attack wave, comes after 10
        /// seconds unless LoadAIInfo resets it.
        /// </summary>
        protected float attackWaveRemaining;

        // Member Properties
        public bool InAttackWave
        {
            get { return inAttackWave; }
            set { inAttackWave = value; }
        }

        public int NumAIInfos
        {
            get { return numAIInfos; }
            set { numAIInfos = value; }
        }

        public int TechLevel
        {
            get { return techLevel; }
            set { techLevel = value; }
        }

        public SquishianAIInfo[] AIInfo
        {
            get { return aIInfo; }
            set { aIInfo = value; }
        }

        public float AttackWaveRemaining
        {
            get { return attackWaveRemaining; }
            set { attackWaveRemaining = value; }
        }

		public Squishian()
		{

			mapColour = new Color(255, 0, 255, 200);
            flagColour = new Vector3(0.6f, 0.0f, 0.6f);
            type = 1;

            aIInfo = null;
            numAIInfos = 0;
            currentAIInfo = 0;

            parameterToTestOn = 0;

            techLevel = 0;
            terraformLevel = 6;

            inAttackWave = false;
            attackWaveRemaining = 10.0f;
		}

        /// <summary>
        /// Copies the god's tech level to the new planet and caps its defence level at 1. For
        /// example, tech level 2 gives SquishianTechLevel 2 and PlanetDefenceLevel 1.
        /// </summary>
        public override void AddPlanet(Planet plan)
        {
            // Do the god side stuff
            base.AddPlanet(plan);

            // Set up the planet
            plan.PlayerPlanet.SquishianTechLevel = techLevel;
            plan.PlayerPlanet.PlanetDefenceLevel = techLevel;

            if (plan.PlayerPlanet.PlanetDefenceLevel > 1)
            {
                plan.PlayerPlanet.PlanetDefenceLevel = 1;
            }

            plan.CheckRadius = 160.0f;

        }

        /// <summary>
        /// Replaces any existing tiers with new default entries, which LoadAIInfo then fills.
        /// </summary>
        public void SetNumberAIInfos(int no)
        {
            aIInfo = new SquishianAIInfo[no];

            for(int i = 0; i < no; i++)
            {
                aIInfo[i] = new SquishianAIInfo();
            }

            numAIInfos = no;

        }

        /// <summary>
        /// Tiers are checked in file order, and the first whose UPPER_LIMIT is above the tested
        /// value is chosen. The last tier catches everything else, and its own UPPER_LIMIT is never
        /// read. With limits 100 and 500 on the first two of three tiers, a value of 250 selects
        /// tier 1 and a value of 900 selects tier 2.
        /// </summary>
        public void CheckCurrentAI()
        {
            // With no flow controller, the previously chosen tier stays.
            if (RelativityGame.CurrentFlowController == null)
                return;


            if (numAIInfos < 1)
                return;

            // Test different parameters

            float val = 0.0f;

            switch (parameterToTestOn)
            {
                case PARAMETER_TOTALPOP:

                    val = RelativityGame.Gods[GOD_GYANESE].GetTotalPopulation();
                    break;

                case PARAMETER_TIME:

                    val = RelativityGame.CurrentFlowController.TimePlayed;
                    break;
            }

            // Defaults to the last tier so that values beyond every checked limit still get a
            // tier.
            currentAIInfo = numAIInfos - 1;

            for (int i = 0; i < numAIInfos - 1; i++)
            {
                // If in the range, set the current ai info
                if (val < aIInfo[i].UPPER_LIMIT)
                {
                    currentAIInfo = i;
                    return;
                }
                
            }
        }

        /// <summary>
        /// The file is laid out as label/value line pairs. The header has three pairs: parameter,
        /// tech level and tier count. Each tier starts with three lines, the third being
        /// UPPER_LIMIT, followed by fifteen more pairs, so a tier takes 33 lines. Decimal values
        /// are parsed with the invariant culture, and integers with the current culture. Past the
        /// end of the file, ReadLine returns null, which Convert turns into 0, so a short file
        /// yields zero values rather than an error.
        /// </summary>
        public void LoadAIInfo(string fileName)
        {
             using (StreamReader sr = new StreamReader(fileName))
             {
             string line;


             // Ignore 2
             line = sr.ReadLine();
             line = sr.ReadLine();

             // Get Parameter
             parameterToTestOn = Convert.ToInt32(line);

             // Ignore 2
             line = sr.ReadLine();
             line = sr.ReadLine();

             // Get tech level
             techLevel = Convert.ToInt32(line);

             // Ignore 2
             line = sr.ReadLine();
             line = sr.ReadLine();

             // Get number infos
             numAIInfos = Convert.ToInt32(line);

             // Allocates the tiers before the loop fills them. This also overwrites numAIInfos
             // with the same count.
             SetNumberAIInfos(numAIInfos);

             for (int i = 0; i < numAIInfos; i++)
             {
                 // Ignore 2
                 line = sr.ReadLine();
                 // Each tier has one more leading line than the other entries; the third line read
                 // holds the value.
                 line = sr.ReadLine();
                 line = sr.ReadLine();

                 // Get upper limit

                aIInfo[i].UPPER_LIMIT = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

                // Ignore 2
                line = sr.ReadLine();
                line = sr.ReadLine();

                // Get breed rate
                aIInfo[i].BREED_RATE = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

                // Ignore 2
                line = sr.ReadLine();
                line = sr.ReadLine();

                // Get max total breed rate
                aIInfo[i].MAX_TOTAL_BREED_RATE = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

                // Ignore 2
                line = sr.ReadLine();
                line = sr.ReadLine();

                // Get spawn size
                aIInfo[i].SPAWN_SIZE = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

                // Ignore 2
                line = sr.ReadLine();
                line = sr.ReadLine();

                // Get max defence drones
                aIInfo[i].MAX_DEFENCE_DRONES = Convert.ToInt32(line);

                // Ignore 2
                line = sr.ReadLine();
                line = sr.ReadLine();

                // Get attack perc
                aIInfo[i].PERC_ATTACK = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

                // Ignore 2
                line = sr.ReadLine();
                line = sr.ReadLine();

                // Get perc high pop
                aIInfo[i].PERC_HIGHESTPOP = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

                // Ignore 2
                line = sr.ReadLine();
                line = sr.ReadLine();

                // Get perc nearest
                aIInfo[i].PERC_NEAREST = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

                // Ignore 2
                line = sr.ReadLine();
                line = sr.ReadLine();

                // Get perc defence
                aIInfo[i].PERC_DEFENCE = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

                // Ignore 2
                line = sr.ReadLine();
                line = sr.ReadLine();

                // Get perc high tech
                aIInfo[i].PERC_HIGHTECH = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

                // Ignore 2
                line = sr.ReadLine();
                line = sr.ReadLine();

                // Get perc wormhole
                aIInfo[i].PERC_WORMHOLE = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

                // Ignore 2
                line = sr.ReadLine();
                line = sr.ReadLine();

                // Get perc wave
                aIInfo[i].PERC_WAVE = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

                 // Ignore 2
                 line = sr.ReadLine();
                 line = sr.ReadLine();

                 // Get max defence wormholes
                 aIInfo[i].MAX_DEFENCE_WORMHOLES = Convert.ToInt32(line);

                 // Ignore 2
                 line = sr.ReadLine();
                 line = sr.ReadLine();

                 // Get wave miss
                 aIInfo[i].WAVE_MISS = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

                // Ignore 2
                line = sr.ReadLine();
                line = sr.ReadLine();

                // Get attack time
                aIInfo[i].ATTACK_WAVE_TIME = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

                // Ignore 2
                line = sr.ReadLine();
                line = sr.ReadLine();

                // Get time between waves
                aIInfo[i].TIME_BETWEEN_WAVES = (float)Convert.ToDouble(line, CultureInfo.InvariantCulture);

                // Development setups quadruple both breeding rates of every tier.
                if (RelativityGame.DEV_SETUP)
                {
                    aIInfo[i].MAX_TOTAL_BREED_RATE *= 4.0f;
                    aIInfo[i].BREED_RATE *= 4.0f;
                }
            }
            }

            // After loading, the tier is chosen and the god at GOD_SQUISHIAN is put into a rest
            // phase lasting that tier's TIME_BETWEEN_WAVES.
            CheckCurrentAI();

            Squishian sq = (Squishian)RelativityGame.Gods[GOD_SQUISHIAN];

            sq.InAttackWave = false;
            sq.AttackWaveRemaining = aIInfo[currentAIInfo].TIME_BETWEEN_WAVES;

            // Tell the flow controller that we have loaded the info
            RelativityGame.CurrentFlowController.AIInfoLoaded(sq);
        }

        /// <summary>
        /// Rolls against PERC_ATTACK. On an attack, it picks a Gyanese planet: the most populated
        /// one (on a tie, the earlier one wins), or else the nearest one with chance PERC_NEAREST,
        /// or else one at random. With PERC_ATTACK 0.3 and PERC_HIGHESTPOP 0.5, 15% of calls target
        /// the most populated planet. The attack branch reads Planets[0], so it expects the Gyanese
        /// god to own at least one planet. Otherwise, the nearest planet in galaxy 0 not owned by
        /// this god is chosen.
        /// </summary>
        public Planet ChooseTargetPlanet(Planet fromPlanet)
        {
            float spawnChoice = (float)RelativityGame.GeneralRandom.NextDouble();

            Planet chosenPlanet = null;

            if (spawnChoice < aIInfo[currentAIInfo].PERC_ATTACK)
            {
                // Attack
                float attackChoice = (float)RelativityGame.GeneralRandom.NextDouble();
                if (attackChoice < aIInfo[currentAIInfo].PERC_HIGHESTPOP)
                {
                    // Highest Pop
                    chosenPlanet = RelativityGame.Gods[GOD_GYANESE].Planets[0];

                    for (int i = 1; i < RelativityGame.Gods[GOD_GYANESE].NumPlanets; i++)
                    {
                        if (RelativityGame.Gods[GOD_GYANESE].Planets[i].PlayerPlanet.Population > chosenPlanet.PlayerPlanet.Population)
                            chosenPlanet = RelativityGame.Gods[GOD_GYANESE].Planets[i];
                    }

                }
                else
                {
                    // Not Highest Pop
                    float nearestChoice = (float)RelativityGame.GeneralRandom.NextDouble();
                    if (nearestChoice < aIInfo[currentAIInfo].PERC_NEAREST)
                    {
                        // Nearest
                        chosenPlanet = RelativityGame.Gods[GOD_GYANESE].Planets[0];
                        float minLength = (chosenPlanet.Position - fromPlanet.Position).Length();

                        for (int i = 1; i < RelativityGame.Gods[GOD_GYANESE].NumPlanets; i++)
                        {
                            Planet testPlanet = RelativityGame.Gods[GOD_GYANESE].Planets[i];

                            float length = (testPlanet.Position - fromPlanet.Position).Length();

                            if (length < minLength)
                            {
                                chosenPlanet = testPlanet;
                                minLength = length;
                            }
                        }

                    }
                    else
                    {
                        // Not Nearest - random really
                        int randChoice = RelativityGame.GeneralRandom.Next(0, RelativityGame.Gods[GOD_GYANESE].NumPlanets);
                        chosenPlanet = RelativityGame.Gods[GOD_GYANESE].Planets[randChoice];
                    }
                }
            }
            else
            {
                // Spawn
                // Find nearest Gyanese planet to attack

                float minLengthSquared = 1000000000; // Infinity

                for (Object heavyObj = RelativityGame.Galaxies[0].HeavyObjectListHead; heavyObj != null; heavyObj = heavyObj.Next)
                {
                    if (heavyObj.Type == Object.ObjectType_Planet)
                    {
                        Planet plan = (Planet)heavyObj;
                        float lengthSquared = (plan.Position - fromPlanet.Position).LengthSquared();

                        // Only this god's own planets are excluded; a planet with any other owner
                        // can be chosen.
                        if (plan.OwnerGod != GOD_SQUISHIAN && lengthSquared < minLengthSquared)
                        {
                            minLengthSquared = lengthSquared;
                            chosenPlanet = plan;
                        }
                    }
                }
            }

            return chosenPlanet;
        }

        /// <summary>
        /// Counts down the phase timer. When it goes below zero and tiers exist, the phase flips
        /// and the timer is reloaded from the current tier; any overshoot below zero is discarded.
        /// The tier is checked again after the flip, so a new timer uses the tier from the previous
        /// frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Update attack wave

            attackWaveRemaining -= seconds;

            if (attackWaveRemaining < 0 && numAIInfos > 0)
            {
                inAttackWave = !inAttackWave;
                if (inAttackWave)
                {
                    attackWaveRemaining = aIInfo[currentAIInfo].ATTACK_WAVE_TIME;
                }
                else
                {
                    attackWaveRemaining = aIInfo[currentAIInfo].TIME_BETWEEN_WAVES;
                }
            }

            // Check AI info
            CheckCurrentAI();
            
            base.Update(gameTime);
        }

        /// <summary>
        /// A planet keeps breeding until all three hold: its population is full, an attack wave is
        /// on, and its launch wait has run out. It then picks a spawn type, refills to full
        /// population, launches toward a target and pays the cost out of its population.
        /// </summary>
        public override void UpdatePlanet(Planet plan, GameTime gameTime)
        {
            // Dont do anything if we havent got ai info
            if (numAIInfos < 1)
                return;


            PlayerPlanet playP = plan.PlayerPlanet;

            float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (playP == null)
                return;

            // Update the launch timer

            if (playP.LaunchWait > 0)
            {
                // The launch wait can go slightly negative. Any value of zero or less counts as
                // ready.
                playP.LaunchWait -= seconds;
            }

            // Check if we are full or not in attack wave

            if ((playP.Population < plan.MaxPopulation || inAttackWave == false) || playP.LaunchWait > 0)
            {
                // We have to breed more
                float breed = aIInfo[currentAIInfo].BREED_RATE;

                // Check total breed rate
                float maxBreed = aIInfo[currentAIInfo].MAX_TOTAL_BREED_RATE / RelativityGame.Gods[GOD_SQUISHIAN].NumPlanets;

                if (maxBreed < breed)
                {
                    breed = maxBreed;
                }

                

                // Population is not capped here and can pass MaxPopulation; it is set to exactly
                // the maximum before a launch.
                playP.Population += seconds * breed;

                return;
            }

            // At tech level 2, a wormhole can be chosen if under the wormhole cap and the
            // PERC_WORMHOLE roll passes. A separate PERC_WAVE roll can then replace it with a
            // wave. If neither is chosen, the tech-level check below still applies.
            int spawnType = SPAWNTYPE_SPAWN;

            // Decide whether to do a special wave
            if (techLevel == 2)
            {
                // Do Wormhole
                float wormholeChoice = (float)RelativityGame.GeneralRandom.NextDouble();
                if (RelativityGame.Gods[GOD_SQUISHIAN].NumDefenceWormholes < aIInfo[currentAIInfo].MAX_DEFENCE_WORMHOLES &&
                    wormholeChoice < aIInfo[currentAIInfo].PERC_WORMHOLE)
                {
                    spawnType = SPAWNTYPE_WORMHOLE;
                }

                // Do Wave
                float waveChoice = (float)RelativityGame.GeneralRandom.NextDouble();
                if (waveChoice < aIInfo[currentAIInfo].PERC_WAVE)
                {
                    spawnType = SPAWNTYPE_WAVE;
                }
            }

            // A defence drone needs three things: the drone count under the cap, a pass on the
            // PERC_DEFENCE roll, and no Gyanese planet within 160 units. Otherwise, a
            // PERC_HIGHTECH roll can make this an attack ship. If that also fails, a plain spawn
            // ship is used.
            if (techLevel > 0 && spawnType == SPAWNTYPE_SPAWN)
            {
                // Defence or Advanced tech
                // Decide which

                float getTechChoice = (float)RelativityGame.GeneralRandom.NextDouble();
                Planet checkPlanet = RelativityGame.Gods[GOD_GYANESE].Planets[0];
                float minDistanceToGyan = (checkPlanet.Position - plan.Position).Length();

                for (int j = 1; j < RelativityGame.Gods[GOD_GYANESE].NumPlanets; j++)
                {
                    checkPlanet = RelativityGame.Gods[GOD_GYANESE].Planets[j];
                    float distance = (checkPlanet.Position - plan.Position).Length();

                    if (distance < minDistanceToGyan)
                    {
                        minDistanceToGyan = distance;
                    }
                }

                
                if (RelativityGame.Gods[GOD_SQUISHIAN].NumDefenceDrones < aIInfo[currentAIInfo].MAX_DEFENCE_DRONES && 
                    getTechChoice < aIInfo[currentAIInfo].PERC_DEFENCE &&
                    minDistanceToGyan > 160.0f)
                {
                    spawnType = SPAWNTYPE_DEFENCE;
                }
                else 
                {
                    float getUpgradeChoice = (float)RelativityGame.GeneralRandom.NextDouble();

                    if (getUpgradeChoice < aIInfo[currentAIInfo].PERC_HIGHTECH)
                    {
                        spawnType = SPAWNTYPE_ATTACK;
                    }
                }

            }

            // The planet is refilled to the maximum first; the launch cost is then subtracted:
            // ship size, 1000 for a wormhole or 2000 for a wave.
            playP.Population = plan.MaxPopulation;

            // Choose a random Gyanese planet - First see if there are any
            Planet fleetDestination = ChooseTargetPlanet(plan);

            // With no target, nothing launches and the launch wait is unchanged. The planet
            // therefore tries again next frame, with new rolls.
            if (fleetDestination == null)
            {
                // No Gyanese to attack- do something else
                return;
            }

            Vector2 leaveDir = fleetDestination.Position - plan.Position;
            leaveDir.Normalize();

            if (spawnType < SPAWNTYPE_WORMHOLE)
            {
                // Launch Spawn
                float size = aIInfo[currentAIInfo].SPAWN_SIZE;

                // Base settings for a spawn ship. Attack and defence ships add laser power and
                // stronger engines.
                Ship newShip = new Ship();
                newShip.TargetSpeed = 10;
                newShip.EnginesLevel = 1;
                newShip.EnginePower = 50.0f;

                if (spawnType == SPAWNTYPE_ATTACK)
                {
                    newShip.LaserPower = 50.0f;
                    newShip.TimeBetweenShots = 1.2f;
                    newShip.EnginePower = 100.0f;

                }

                if (spawnType == SPAWNTYPE_DEFENCE)
                {
                    newShip.LaserPower = 50.0f;
                    newShip.TimeBetweenShots = 1.2f;
                    newShip.EnginePower = 120.0f;
                    // A defence drone costs a fixed 500 population, uses 500 as its shield and
                    // raises the god's drone count, which counts toward MAX_DEFENCE_DRONES.
                    size = 500;
                    newShip.LasersLevel = 2;
                    RelativityGame.Gods[GOD_SQUISHIAN].NumDefenceDrones += 1;
                }

                newShip.MaxEntryVelocityPerPower = 10000.0f;
                if (spawnType == SPAWNTYPE_SPAWN)
                {
                    // Random.Next excludes its upper bound, so this picks texture 1 to 4, and the
                    // other branch picks 1 to 6.
                    newShip.TextureName = "ships/squishian" + RelativityGame.GeneralRandom.Next(1, 5);
                }
                else
                {
                    newShip.TextureName = "ships/squishianT" + RelativityGame.GeneralRandom.Next(1, 7);
                }

                newShip.Radius = 2.5f;
                // The shield equals the population cost subtracted at the end of this branch.
                newShip.CurrentShield = size;
                newShip.OwnerGod = plan.OwnerGod;

                // Very large fuel and lifetime values with zero fuel use, so spawned ships
                // effectively never run out.
                newShip.FuelCapacity = 10000000;
                newShip.Fuel = 10000000;
                newShip.FuelConsumptionPerSec = 0;

                newShip.TimeRemaining = 1e7f;
                newShip.TimeSpan = 1e7f;

                newShip.OnAutoPilot = true;

                newShip.LoadRelativityContent();

                if (spawnType == SPAWNTYPE_DEFENCE)
                {
                    // Set up defence wings - Set target to planet star + margin
                    Vector2 dir = plan.Position - plan.PlanetStar.Object.Position;
                    dir.Normalize();
                    newShip.TargetPos = plan.Position + dir * (5.0f + (float)RelativityGame.GeneralRandom.NextDouble() * 15.0f);
                    newShip.TargetPlanet = new ObjectLink(null);
                }
                else
                {
                    newShip.TargetPlanet = new ObjectLink(fleetDestination);
                }

                newShip.Velocity = leaveDir;
                // Starts the ship outside the planet at 1.2 times the combined radii along
                // leaveDir. For example, a planet radius of 10 and ship radius of 2.5 put it 15
                // units from the planet's centre. The velocity then becomes 10 units along that
                // direction plus the planet's velocity.
                newShip.Position = plan.Position + (newShip.Velocity * 1.2f ) * (plan.Radius + newShip.Radius);
                newShip.LaunchedPos = newShip.Position;
                newShip.Velocity *= 10;
                newShip.Velocity += plan.Velocity;

                RelativityGame.Galaxies[0].AddHeavyObject(newShip);

                // Runs after the ship is added, so the ship itself is part of the list passed in.
                newShip.CalculateHeightAndAccel(RelativityGame.Galaxies[0].HeavyObjectListHead);

                playP.Population -= size;

                playP.LaunchWait = 1.5f;

            }
            else if (spawnType == SPAWNTYPE_WORMHOLE)
            {
                // Make wormholes
                numDefenceWormholes++;


                // Get random planet
                int randChoice = RelativityGame.GeneralRandom.Next(0, RelativityGame.Gods[GOD_GYANESE].NumPlanets);
                // A wormhole ignores ChooseTargetPlanet and picks a random Gyanese planet as its
                // exit.
                fleetDestination = RelativityGame.Gods[GOD_GYANESE].Planets[randChoice];

                leaveDir = fleetDestination.Position - plan.Position;
                leaveDir.Normalize();
                // Each component is shifted by a random amount in [-1, 1) before normalising,
                // which scatters the entrance direction widely.
                leaveDir.X += -1.0f + (float)RelativityGame.GeneralRandom.NextDouble() * 2.0f * 1.0f;
                leaveDir.Y += -1.0f + (float)RelativityGame.GeneralRandom.NextDouble() * 2.0f * 1.0f;
                leaveDir.Normalize();

                // Create a wormhole near it - a small random distance outside the 
                // max of the star and its planets

                Star destStar = plan.PlanetStar.AsStar();
                Planet outermost = plan;
                if (destStar.NumStarPlanets > 0)
                {
                    outermost = destStar.StarPlanets[destStar.NumStarPlanets - 1];
                }

                float plansMax = (outermost.Position - destStar.Position).Length();

                plansMax += 10.0f + (float)(RelativityGame.GeneralRandom.NextDouble() * 30.0);

                Vector2 pos = destStar.Position + plansMax * leaveDir;


                Wormhole end1 = new Wormhole();
                end1.OwnerGod = GOD_SQUISHIAN;
                float gs = RelativityGame.MainScreen.Continuum.GridSize;
                // Snaps the point to the continuum grid. With a grid size of 8, x = 43 becomes 8 ×
                // round(5.375) = 40.
                float posx = gs * (float)System.Math.Round(pos.X / gs);
                float posy = gs * (float)System.Math.Round(pos.Y / gs);
                end1.Position = new Vector2(posx, posy);
                end1.IsFixed = true;
                RelativityGame.Galaxies[0].AddHeavyObject(end1);
                end1.LoadRelativityContent();

                // Find random direction
                double angle = RelativityGame.GeneralRandom.NextDouble() * System.Math.PI * 2.0;
                float xMove = (float)System.Math.Cos(angle);
                float yMove = (float)System.Math.Sin(angle);
                pos = new Vector2(xMove, yMove);
                float dist = 20.0f + (float)(RelativityGame.GeneralRandom.NextDouble() * 20.0);
                pos *= dist;
                pos += fleetDestination.Position;

                Wormhole end2 = new Wormhole();
                end2.OwnerGod = GOD_GYANESE;
                posx = gs * (float)System.Math.Round(pos.X / gs);
                posy = gs * (float)System.Math.Round(pos.Y / gs);
                end2.Position = new Vector2(posx, posy);
                end2.IsFixed = true;
                end2.IsEnd = true;

                // Now link them

                if (end1 != null)
                {
                    // Each end holds a link to the other end.
                    end2.LinkedWormhole = new ObjectLink(end1);
                    end1.LinkedWormhole = new ObjectLink(end2);
                }

                end2.TextureName = "Planet21";
                RelativityGame.Galaxies[0].AddHeavyObject(end2);
                end2.LoadRelativityContent();

                playP.LaunchWait = 1.0f;

                // A wormhole costs 1000 population and sets a one-second launch wait.
                playP.Population -= 1000.0f;
            }
            else if (spawnType == SPAWNTYPE_WAVE)
            {
                // Launch a spacetime wave
                playP.LaunchWait = 2.0f;

                // Get random planet
                int randChoice = RelativityGame.GeneralRandom.Next(0, RelativityGame.Gods[GOD_GYANESE].NumPlanets);
                fleetDestination = RelativityGame.Gods[GOD_GYANESE].Planets[randChoice];

                leaveDir = fleetDestination.Position - plan.Position;
                leaveDir.Normalize();
                // Each component of the aim is shifted by a random amount in [-WAVE_MISS,
                // WAVE_MISS) and then renormalised. A WAVE_MISS of 0 aims straight at the planet.
                leaveDir.X += -aIInfo[currentAIInfo].WAVE_MISS + (float)RelativityGame.GeneralRandom.NextDouble() * 2.0f * aIInfo[currentAIInfo].WAVE_MISS;
                leaveDir.Y += -aIInfo[currentAIInfo].WAVE_MISS + (float)RelativityGame.GeneralRandom.NextDouble() * 2.0f * aIInfo[currentAIInfo].WAVE_MISS;
                leaveDir.Normalize();

                // Together with the extra 160 below, the wave starts 220 units from the planet's
                // centre, moving 28 units per unit of time along the aim.
                Vector2 pos = plan.Position + leaveDir * 60.0f;
                Vector2 velocity = leaveDir * 28.0f;

                // Create The spacetime wave
                SpaceTimeWave wave = new SpaceTimeWave();
                wave.WaveType = SpaceTimeWave.WaveType_Forwards;
                wave.Velocity = velocity;
                wave.Position = pos + leaveDir * 160.0f;
                wave.Setup();
                wave.OwnerGod = GOD_SQUISHIAN;

                RelativityGame.Galaxies[0].AddHeavyObject(wave);

                // A wave costs 2000 population, with the two-second launch wait set above.
                playP.Population -= 2000.0f;
            }
            
        }
    }
}
