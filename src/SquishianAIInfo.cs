/*
 * Holds tuning numbers for the Squishian AI as public fields, which the constructor sets to
 * defaults and other code can change.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Relativity
{
    public class SquishianAIInfo
    {
        /// <summary>
        /// The class does no range checks on any field.
        /// </summary>
        public float UPPER_LIMIT;
        public float BREED_RATE;
        public float MAX_TOTAL_BREED_RATE;
        public float SPAWN_SIZE;

        public int MAX_DEFENCE_DRONES;
        public int MAX_DEFENCE_WORMHOLES;

        public float PERC_ATTACK;
        public float PERC_HIGHESTPOP;
        public float PERC_NEAREST;
        public float PERC_DEFENCE;
        public float PERC_HIGHTECH;

        public float PERC_WAVE;
        public float PERC_WORMHOLE;
        public float WAVE_MISS;

        public float ATTACK_WAVE_TIME;
        public float TIME_BETWEEN_WAVES;

        /// <summary>
        /// PERC_DEFENCE and PERC_HIGHTECH are not assigned here, so they start at the float default
        /// of zero; UPPER_LIMIT and PERC_WORMHOLE are set to zero explicitly.
        /// </summary>
        public SquishianAIInfo()
        {
            BREED_RATE = 20f;
            MAX_TOTAL_BREED_RATE = 100f;
            UPPER_LIMIT = 0f;
            SPAWN_SIZE = 500f;

            MAX_DEFENCE_DRONES = 10;
            MAX_DEFENCE_WORMHOLES = 10;

            PERC_ATTACK = 1f;
            PERC_HIGHESTPOP = 1f;

            PERC_WAVE = 0.4f;
            PERC_WORMHOLE = 0f;
            WAVE_MISS = 0.3f;

            PERC_NEAREST = 0f;
            ATTACK_WAVE_TIME = 10000f;

            TIME_BETWEEN_WAVES = 1f;
        }
    }
}
