/*
 * A paired portal object of type 8. An entry wormhole (isEnd false) links to an exit through
 * linkedWormhole, and HitObject moves an object to the exit's position. Every object passed
 * through, and every enemy projectile that hits the entry, uses up massRemaining; once it drops
 * below zero, Destroy removes both ends. Entries owned by god 1 are counted in that god's
 * NumDefenceWormholes. The count goes up on load and down in Destroy. The link is saved as an
 * index and resolved by FixLinks after loading.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace Relativity
{
    public class Wormhole : Object
    {
        public const float FULL_DAMP_RADIUS = 220.0f;
        public const float MAX_DAMP_RADIUS = 400.0f;
        public const float MAX_DAMP_PERC = 0.5f;

        protected ObjectLink linkedWormhole;
        protected bool isEnd;

        public ObjectLink LinkedWormhole
        {
            get
            {
                return linkedWormhole;
            }
            set
            {
                linkedWormhole = value;
            }
        }

        public bool IsEnd
        {
            get { return isEnd; }
            set
            {
                isEnd = value;
            }
        }


        protected float massRemaining;

        private int countDown;
        bool bSwitch;

        
        public Wormhole()
        {
            type = Object.ObjectType_Wormhole;
            Mass = 1.5f;
            linkedWormhole = new ObjectLink(null);
            isEnd = false;
            Radius = 2.0f; //starting wormholes are large.
            // Capacity used up by HitObject and HitByProjectile; the wormhole is destroyed only
            // once this goes strictly below zero.
            massRemaining = 2.0f;
            countDown = 0;
            bSwitch = false;
        }

        public override void SaveObjectData(StreamWriter sw)
        {
            base.SaveObjectData(sw);
            // Written after the base data; LoadObjectData must read back the index and then isEnd
            // in this same order.
            RelativityGame.Write(sw, linkedWormhole.Index);
            RelativityGame.Write(sw, isEnd);
        }

        public override void LoadObjectData(StreamReader sr)
        {
            base.LoadObjectData(sr);
            string line = sr.ReadLine();
            // Only the index is restored here; FixLinks must run afterwards to turn it into an
            // object reference.
            linkedWormhole.Index = Convert.ToInt32(line);
            line = sr.ReadLine();
            isEnd = Convert.ToBoolean(line);

            //add to the number of defence spots
            if(isEnd==false && ownerGod == Planet.GOD_SQUISHIANS)
            {
               RelativityGame.Gods[ownerGod].NumDefenceWormholes++;
            }
        }

        public override void FixLinks()
        {
            linkedWormhole.FixLink(); 
            base.FixLinks();
        }



        /// <summary>
        /// Calls the base Destroy directly, skipping this class's override. The partner then
        /// doesn't recurse back into this wormhole and doesn't change any defence count.
        /// </summary>
        public void NonVirtualDestroy(bool bAddParticles)
        {
            base.Destroy(bAddParticles);
        }


        public override void Destroy(bool bAddParticles)
        {
           // Destroying either end also removes its partner, if the link still resolves to a
           // wormhole.
           if(linkedWormhole.AsWormhole()!=null)
           {
               linkedWormhole.AsWormhole().NonVirtualDestroy(bAddParticles);
           }
           // Mirrors the increment in LoadObjectData: only god 1's entry wormholes are counted.
           if (ownerGod == Planet.GOD_SQUISHIANS && !IsEnd)
           {
               RelativityGame.Gods[ownerGod].NumDefenceWormholes--;
           }
           base.Destroy(bAddParticles);
        }


        public override void HitByProjectile(Projectile Proj)
        {
            // Exits can't be damaged, and hits from the wormhole's own owner are ignored.
            if (isEnd) { return; }

            if (Proj.OwnerGod == ownerGod) { return; }

            // For example, Damage 100 removes 0.5. Starting from 2.0, four such hits leave exactly
            // 0, and the fifth destroys the pair.
            massRemaining -= 0.005f * Proj.Damage;
            if (massRemaining < 0.0f)
            {
                Destroy(true);
            }
        }

        public void HitObject(Object obj)
        {
            if (isEnd)
            {
                return;
            }
            // With no resolved partner, the object is not moved and no capacity is used.
            if (linkedWormhole.AsWormhole() == null) { return; }
            obj.Position = linkedWormhole.AsWormhole().Position;
            // Passing a type 1 object sets massRemaining to -1, so the pair is always destroyed.
            // The object also leaves with its velocity scaled by 1.4.
            if (obj.Type == Object.ObjectType_Planet)
            {
                massRemaining = -1.0f;
                obj.Velocity *= 1.4f;
            }

            // A 0.001-mass object uses 0.001 of the 2.0 capacity, so about 2000 can pass before
            // the pair breaks.
            massRemaining -= obj.Mass;
            if (massRemaining < 0.0f)
            {
                Destroy(true);
            }
        }


        public override void Update(Object objectListHead, GameTime gameTime)
        {
            base.Update(objectListHead, gameTime);
            Vector2 min = RelativityGame.MainScreen.DrawMin();
            Vector2 max = RelativityGame.MainScreen.DrawMax();


            // Particles are emitted only while the wormhole lies strictly inside the main screen's
            // drawn area.
            if (position.X > min.X && position.X < max.X && position.Y > min.Y && position.Y < max.Y)
            {
                // After firing, countDown is reset to 6 and counts down one step per Update, so
                // particles are emitted on every seventh on-screen update.
                if (countDown-- <= 0)
                {
                    Vector3 v;
                    if (isEnd)
                    {
                        // Exit particles start on the ring and rise at 8. Entry particles start 31
                        // units higher and fall at 15. Both carry the wormhole's own velocity
                        // scaled by speedModifier.
                        v = new Vector3(Velocity.X * speedModifier, 8.0f, Velocity.Y * speedModifier);
                        RelativityGame.HabitableParticles.AddParticle(RandomPointOnCircle(), v);
                    }
                    else
                    {
                        v = new Vector3(Velocity.X * speedModifier, -15f, Velocity.Y * speedModifier);
                        RelativityGame.HabitableParticles.AddParticle(RandomPointOnCircle()+new Vector3(0.0f,31.0f,0.0f), v);
                    }
                    countDown = 6;
                    bSwitch = !bSwitch;
                }
            }
        }
    }
}
