/*
 * Base of the two sides, Player (Gods[0]) and Squishian (Gods[1]): the planets a side owns, its map
 * and flag colours, its terraform level and its defence counters. The planet list and counters are
 * not saved; they fill again as the objects load.
 */
using System;
using Microsoft.Xna.Framework;

namespace Relativity
{
    public abstract class God
    {
        protected Color mapColour;
        protected Vector3 flagColour;
        protected int type;
        protected int terraformLevel;
        protected int numDefenceWormholes;

        protected Planet[] planets = new Planet[64];
        protected int numPlanets;

        public Color MapColour
        {
            get { return mapColour; }
        }


        public Vector3 FlagColour
        {
            get { return flagColour; }
        }


        public int TerraformLevel
        {
            get { return terraformLevel; }
            set { terraformLevel = value; }
        }


        public int NumDefenceWormholes
        {
            get { return numDefenceWormholes; }
            set { numDefenceWormholes = value; }
        }


        public int NumDefenceDrones { get; set; }


        public Planet[] Planets
        {
            get { return planets; }
        }


        public int NumPlanets
        {
            get { return numPlanets; }
        }


        public virtual void AddPlanet(Planet plan)
        {
            // The planet's owner is this god's index in RelativityGame.Gods; the type field is 1
            // for both sides, so it cannot tell them apart.
            plan.OwnerGod = Array.IndexOf(RelativityGame.Gods, this);
            if (Array.IndexOf(planets, plan, 0, numPlanets) >= 0)
            {
                return;
            }
            if (numPlanets == planets.Length)
            {
                Array.Resize(ref planets, numPlanets * 2);
            }
            planets[numPlanets++] = plan;
        }


        public void RemovePlanet(Planet plan)
        {
            // Keeps the order of the rest, so Planets[0] stays the home planet. The planet's
            // OwnerGod is left as it is; the callers change it themselves.
            int idx = Array.IndexOf(planets, plan, 0, numPlanets);
            if (idx < 0)
            {
                return;
            }
            numPlanets--;
            Array.Copy(planets, idx + 1, planets, idx, numPlanets - idx);
            planets[numPlanets] = null;
        }


        public void AddTempHappinessAllPlanets(float amount, float limit)
        {
            // A gain stops at +limit and a loss at -limit; a value already past the limit is kept.
            for (int i = 0; i < numPlanets; i++)
            {
                PlayerPlanet pp = planets[i].PlayerPlanet;
                if (pp == null)
                {
                    continue;
                }
                if (amount > 0.0f && pp.TemporaryHappiness < limit)
                {
                    pp.TemporaryHappiness = Math.Min(pp.TemporaryHappiness + amount, limit);
                }
                else if (amount < 0.0f && pp.TemporaryHappiness > -limit)
                {
                    pp.TemporaryHappiness = Math.Max(pp.TemporaryHappiness + amount, -limit);
                }
            }
        }


        public int CountResearch()
        {
            // Build 3 is the Research Lab.
            return CountBuilt(3);
        }


        public int CountSpeedster()
        {
            // Build 4 is the Engine Works.
            return CountBuilt(4);
        }


        int CountBuilt(int buildId)
        {
            int count = 0;
            for (int i = 0; i < numPlanets; i++)
            {
                PlayerPlanet pp = planets[i].PlayerPlanet;
                if (pp != null && (pp.BuildFlags[buildId] & PlayerPlanet.BuildFlags_Built) != 0)
                {
                    count++;
                }
            }
            return count;
        }


        public float GetTotalPopulation()
        {
            float total = 0.0f;
            for (int i = 0; i < numPlanets; i++)
            {
                if (planets[i].PlayerPlanet != null)
                {
                    total += planets[i].PlayerPlanet.Population;
                }
            }
            return total;
        }


        public virtual void Update(GameTime gameTime)
        {
        }


        public virtual void UpdatePlanet(Planet plan, GameTime gameTime)
        {
        }
    }
}
