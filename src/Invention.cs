/*
 * Plain data record for one invention: its id, display names, description, research time and the
 * ids of the inventions it requires. The constructor fills placeholder values, so an unset name or
 * description is visible on screen. The id starts at -1 until one is assigned.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Relativity
{
    public class Invention
    {
        public const int BUILD_ID_START=1000;
        public const int NumInventions = 20;

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public float TimeToInvent
        {
            get { return timeToInvent; }
            set { timeToInvent = value; }
        }

        public int NumRequisites
        {
            get { return numRequisites; }
            set { numRequisites = value; }
        }

        /// <summary>
        /// Starts null. It is set independently of NumRequisites, so the two are only consistent if
        /// the caller sets both.
        /// </summary>
        public int[] PreRequisiteIds
        {
            get { return preRequisiteIds; }
            set { preRequisiteIds = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string ShortName
        {
            get { return shortName; }
            set { shortName = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        
        protected int id; //index into the _inventions array
        protected int[] preRequisiteIds;
        protected int numRequisites;
        protected string name;
        protected string shortName;
        protected string description;
        protected float timeToInvent;

        public Invention()
        {
            id = -1;
            numRequisites = 0;
            name = "name not set";
            shortName = "not set";
            description = "description not set";
            // Placeholder research time, used until a real value is assigned through TimeToInvent.
            timeToInvent = 10000.0f;
        }

    }
}
