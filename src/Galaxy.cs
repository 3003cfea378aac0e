using System;
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Audio;


namespace Relativity
{
    public class Galaxy
    {
        protected int numObjects;

        // Extents of galaxy boundaries
        protected Vector2 centre;
        protected Vector2 extents;

        // Head of heavy object list
        protected Object heavyObjectListHead;
        protected Object heavyObjectListTail;

        // Traditional XNA-type projectile objects
        protected Projectile projectileListHead;
        protected Projectile projectileListTail;


        // Accessors
        public Object HeavyObjectListHead
        {
            get { return heavyObjectListHead; }
            set { heavyObjectListHead = value; }
        }

        public Vector2 TopCorner
        {
            get
            {
                return (centre - extents);
            }
        }

        public Vector2 BottomCorner
        {
            get
            {
                return (centre + extents);
            }
        }


        public Vector2 Centre
        {
            get { return centre; }
            set { centre = value; }
        }

        public Vector2 Extents
        {
            get { return extents; }
            set { extents = value; }
        }

        public int NumObjects
        {
            get { return numObjects; }
            set { numObjects = value; }
        }

        public Object HeavyObjectListTail
        {
            get { return heavyObjectListTail; }
            set { heavyObjectListTail = value; }
        }

        public Projectile ProjectileListHead
        {
            get { return projectileListHead; }
            set { projectileListHead = value; }
        }


        public Galaxy()
        {
            // Default centre and extents for now
            centre = new Vector2(0, 0);
            extents = new Vector2(700, 700);
        }

        public void FixLinks()
        {
			for (Object erip = heavyObjectListHead; erip != null; erip = erip.Next)
            {
                erip.FixLinks();
            }
        }

        public void AddHeavyObject(Object newobj)
        {
            // Add the new heavy object to the end of the list

            newobj.Previous = null;
            newobj.Next = null;

            if (heavyObjectListHead == null)
            {
                heavyObjectListHead = newobj;
                heavyObjectListTail = newobj;
            }
            else
            {
                heavyObjectListTail.Next = newobj;
                newobj.Previous = heavyObjectListTail;
                heavyObjectListTail = newobj;
            }

            newobj.Galaxy = this;
        }

        public void RemoveHeavyObject(Object Object)
        {
            // Remove a heavy object from the list

            if (heavyObjectListHead == Object)
            {
                heavyObjectListHead = Object.Next;
            }
            if (heavyObjectListTail == Object)
            {
                heavyObjectListTail = Object.Previous;
            }
            if (Object.Next != null)
            {
                Object.Next.Previous = Object.Previous;
            }
            if (Object.Previous != null)
            {
                Object.Previous.Next = Object.Next;
            }
            Object.Next = null;
            Object.Previous = null;
        }

        public void StopAllSounds()
        {
            for (Object erip = heavyObjectListHead; erip != null; erip = erip.Next)
            {
                erip.StopSounds();
            }

        }

        public void ClearHeavyObjectList()
        {
            for (Object erip = heavyObjectListHead; erip != null; )
            {
                Object tmp = erip.Next;
                erip.Previous = null;
                erip.Next = null;
                erip.Cleanup();
                erip = tmp;
            }

            heavyObjectListHead = null;
            heavyObjectListTail = null;
        }

        public void AddProjectile(Projectile newobj)
        {
            // Add the new projectile to the end of the list

            newobj.LoadRelativityContent();

            newobj.Previous = null;
            newobj.Next = null;

            if (projectileListHead == null)
            {
                projectileListHead = newobj;
                projectileListTail = newobj;
            }
            else
            {
                projectileListTail.Next = newobj;
                newobj.Previous = projectileListTail;
                projectileListTail = newobj;
            }

            newobj.Galaxy = this;
            newobj.CalculateHeight(heavyObjectListHead);
        }

        public void RemoveProjectile(Projectile Object)
        {
            // Remove a projectile object from the list

            if (projectileListHead == Object)
            {
                projectileListHead = Object.Next;
            }
            if (projectileListTail == Object)
            {
                projectileListTail = Object.Previous;
            }
            if (Object.Next != null)
            {
                Object.Next.Previous = Object.Previous;
            }
            if (Object.Previous != null)
            {
                Object.Previous.Next = Object.Next;
            }
            Object.Next = null;
            Object.Previous = null;
        }

        public void ClearProjectileList()
        {
            for (Projectile erip = projectileListHead; erip != null;)
            {
                Projectile tmp = erip.Next;
                erip.Previous = null;
                erip.Next = null;
                erip = tmp;
            }

            projectileListHead = null;
            projectileListTail = null;
        }

        public void Empty()
        {
            ClearHeavyObjectList();
            ClearProjectileList();
        }

        public void SaveData(StreamWriter sw)
        {
            // write out the number of objects in the galaxy

            numObjects = 0;
            for (Object erip = heavyObjectListHead; erip != null; erip = erip.Next)
            {
                numObjects++;
            }

            RelativityGame.Write(sw, numObjects);

            // Now write out each normal object
            for (Object erip = heavyObjectListHead; erip != null; erip = erip.Next)
            {
                RelativityGame.Write(sw, erip.Type);
                erip.SaveObjectData(sw);
            }
        }

        public void LoadData(StreamReader sr)
        {
            int i;
            int newtype;
            Object newobj;

            string text = sr.ReadLine();
            numObjects = Convert.ToInt32(text);
            for (i = 0; i < numObjects; i++)
            {
                text = sr.ReadLine();
                newtype = Convert.ToInt32(text);


                newobj = Object.Create(newtype);
                newobj.LoadObjectData(sr);
                newobj.LoadRelativityContent();
                newobj.Galaxy = this;

                AddHeavyObject(newobj);
            }
        }

        public Object FindObject(int idx)
        {
            for (Object erip = heavyObjectListHead; erip != null; erip = erip.Next)
            {
                if (erip.ObjIndex == idx)
                {
                    return erip;
                }
            }

            return null;
        }

    }

}
