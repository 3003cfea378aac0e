/*
 * Represents a fixed star object of mass 50 that keeps up to nine planets in a fixed array and
 * links each added planet back to itself. Its update triggers a fire effect only when the camera
 * looks within 200 units of it, then runs the shared object update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Relativity
{
    public class Star : Object
    {
        #region Protected Attributes

        public const int MAX_STAR_PLANETS = 9;
        protected int numStarPlanets;
        /// <summary>
        /// firstHabitable and numHabitable are not computed here; they start at 0 and are set
        /// through their properties.
        /// </summary>
        protected int firstHabitable;
        protected int numHabitable;
        #endregion

        #region Public Attributes

        public int NumStarPlanets
        {
            get { return numStarPlanets; }
            set { numStarPlanets = value; }
        }
        public int NumHabitable
        {
            get { return numHabitable; }
            set { numHabitable = value; }
        }
        public int FirstHabitable
        {
            get { return firstHabitable; }
            set { firstHabitable = value; }
        }
        public Planet[] StarPlanets
        {
            get { return starPlanets; }
            set { starPlanets = value; }
        }
        #endregion


        /// <summary>
        /// Fixed-size store. numStarPlanets counts the filled slots from index 0, and entries
        /// beyond it stay null.
        /// </summary>
        protected Planet[] starPlanets = new Planet[MAX_STAR_PLANETS];

        public Star()
            : base()
        {
            speedModifier = 0.05f;
            this.Mass = 50;
            Type = Object.ObjectType_Star;
            numStarPlanets = 0;
            numHabitable = 0;
            firstHabitable = 0;
            IsFixed = true;
        }
        public void AddPlanet(Planet plan)
        {
            // A tenth planet is dropped silently and gets no star link.
            if (numStarPlanets < MAX_STAR_PLANETS)
            {
                plan.PlanetStar = new ObjectLink(this);
                starPlanets[numStarPlanets] = plan;
                numStarPlanets++;
            }
        }

        public override Color GetMapColor()
        {
            return new Color(255, 255, 0, 100);
        }

        public override void Update(Object objectListHead, GameTime gameTime)
        {
            // The camera's X and Z form a ground-plane point, which is compared with the star's 2D
            // position.
            Vector2 camCenter = new Vector2(RelativityGame.Camera.CameraLookAt.X, RelativityGame.Camera.CameraLookAt.Z);
            if ((camCenter - position).Length() < 200f)
            {
                UpdateFire(2);
            }
            base.Update(objectListHead, gameTime);
        }
    }
}
