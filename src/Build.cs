/*
 * Holds the data for one buildable item: an id, a type code, build time, the invention ids it
 * requires, and display names. IsRepeatable is derived from the type, and the constructor fills
 * placeholders until callers set real values.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Relativity
{
    public class Build
    {

        public const int Type_Building = 0;
        public const int Type_Ship = 1;
        public const int Type_Weapon = 2;
        public const int NumBuilds = 11;

        protected int id;
        protected int[] preRequisiteInventionIds;
        protected string name;
        protected string shortName;
        protected string description;
        protected float timeToBuild;
        protected int type;

        public int Id { get { return id; } set { id = value; } }
        public int Type { get { return type; } set { type = value; } }
        public float TimeToBuild { get { return timeToBuild; } set { timeToBuild = value; } }
        public int[] PreRequisiteInventionIds { get { return preRequisiteInventionIds; } set { preRequisiteInventionIds = value; } }
        public string Name { get { return name; } set { name = value; } }
        public string ShortName { get { return shortName; } set { shortName = value; } }
        /// <summary>
        /// Ships and weapons count as repeatable and buildings do not; any type code other than
        /// these three constants is also not repeatable.
        /// </summary>
        public bool IsRepeatable { get {
            if (type == Type_Ship || type == Type_Weapon)
                return true;
            return false; } }
        public string Description { get { return description; } set { description = value; } }


        /// <summary>
        /// Id starts at -1 and the prerequisite array stays null until a caller assigns them.
        /// </summary>
        public Build()
        {
            id = -1;
            name = "name not set";
            shortName = "not set";
            description = "description not set";
            timeToBuild = RelativityGame.BUILD_TIME;
        }
    }
}
