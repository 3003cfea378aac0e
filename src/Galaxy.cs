/*
 * Keeps the game world's heavy objects and its projectiles in two separate doubly linked lists,
 * each held by a head and a tail reference, along with a rectangular bound given as a centre and
 * half-extents. Adding an item appends it at the tail and points its Galaxy back at this instance.
 * Removing an item relinks its neighbours and moves head or tail as needed. SaveData writes a
 * count followed by each heavy object's type and data. LoadData reads that same layout, builds
 * each object with Object.Create and appends it. Projectiles are never saved, and the heavy list
 * is also walked to fix links, stop sounds and find objects by ObjIndex.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Audio;


namespace Relativity
{
    public class Galaxy
    {
        /// <summary>
        /// Only SaveData (by counting the list) and LoadData (from the file) set this; adding or
        /// removing objects leaves it unchanged.
        /// </summary>
        protected int numObjects;

        // Extents of galaxy boundaries
        protected Vector2 centre;
        /// <summary>
        /// Half-sizes: the corners are centre minus and plus extents, so the defaults span from
        /// (-700,-700) to (700,700).
        /// </summary>
        protected Vector2 extents;

        // Head of heavy object list
        protected Object heavyObjectListHead;
        /// <summary>
        /// The tail reference lets appends skip walking the list.
        /// </summary>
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
			// Calls each heavy object's own FixLinks in list order, from head to tail.
			for (Object obj = heavyObjectListHead; obj != null; obj = obj.Next)
            {
                obj.FixLinks();
            }
        }

        /// <summary>
        /// The object must not already be linked into a list, because its Previous and Next are
        /// overwritten here without unlinking it first.
        /// </summary>
        public void AddHeavyObject(Object newobj)
        {
            // Add the new heavy object to the end of the list

            newobj.Previous = null;
            newobj.Next = null;

            // On an empty list the new object becomes both head and tail.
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

        /// <summary>
        /// The object must belong to this list. Head, tail, middle and sole-element removals all
        /// fall out of these four checks; for a sole element, head and tail both become null.
        /// Galaxy is left pointing here.
        /// </summary>
        public void RemoveHeavyObject(Object obj)
        {
            // Remove a heavy object from the list

            if (heavyObjectListHead == obj)
            {
                heavyObjectListHead = obj.Next;
            }
            if (heavyObjectListTail == obj)
            {
                heavyObjectListTail = obj.Previous;
            }
            if (obj.Next != null)
            {
                obj.Next.Previous = obj.Previous;
            }
            if (obj.Previous != null)
            {
                obj.Previous.Next = obj.Next;
            }
            // Clears the detached object's links so it no longer reaches into the list.
            obj.Next = null;
            obj.Previous = null;
        }

        public void StopAllSounds()
        {
            for (Object obj = heavyObjectListHead; obj != null; obj = obj.Next)
            {
                obj.StopSounds();
            }

        }

        public void ClearHeavyObjectList()
        {
            // Next is saved before the links are cleared, since clearing them would lose the way
            // forward; each object gets Cleanup as it goes.
            for (Object obj = heavyObjectListHead; obj != null; )
            {
                Object tmp = obj.Next;
                obj.Previous = null;
                obj.Next = null;
                obj.Cleanup();
                obj = tmp;
            }

            heavyObjectListHead = null;
            heavyObjectListTail = null;
        }

        /// <summary>
        /// Content is loaded before linking. Galaxy is set before CalculateHeight, which is given
        /// the heavy list as it stands when the projectile is added.
        /// </summary>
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

        public void RemoveProjectile(Projectile proj)
        {
            // Remove a projectile object from the list

            if (projectileListHead == proj)
            {
                projectileListHead = proj.Next;
            }
            if (projectileListTail == proj)
            {
                projectileListTail = proj.Previous;
            }
            if (proj.Next != null)
            {
                proj.Next.Previous = proj.Previous;
            }
            if (proj.Previous != null)
            {
                proj.Previous.Next = proj.Next;
            }
            proj.Next = null;
            proj.Previous = null;
        }

        public void ClearProjectileList()
        {
            // Unlike the heavy-object clear, projectiles only lose their links and get no Cleanup
            // call.
            for (Projectile proj = projectileListHead; proj != null;)
            {
                Projectile tmp = proj.Next;
                proj.Previous = null;
                proj.Next = null;
                proj = tmp;
            }

            projectileListHead = null;
            projectileListTail = null;
        }

        public void Empty()
        {
            ClearHeavyObjectList();
            ClearProjectileList();
        }

        /// <summary>
        /// File layout, one value per write: the object count, then for each object its type
        /// followed by its own data. The list keeps no running count, so the first pass counts the
        /// objects.
        /// </summary>
        public void SaveData(StreamWriter sw)
        {
            // write out the number of objects in the galaxy

            numObjects = 0;
            for (Object obj = heavyObjectListHead; obj != null; obj = obj.Next)
            {
                numObjects++;
            }

            RelativityGame.Write(sw, numObjects);

            // Now write out each normal object
            for (Object obj = heavyObjectListHead; obj != null; obj = obj.Next)
            {
                RelativityGame.Write(sw, obj.Type);
                obj.SaveObjectData(sw);
            }
        }

        public void LoadData(StreamReader sr)
        {
            int i;
            int newtype;
            Object newobj;

            string text = sr.ReadLine();
            // Convert.ToInt32 throws on non-numeric text, but a null line at end of stream gives
            // 0, so a file with no count line loads nothing.
            numObjects = Convert.ToInt32(text);
            // Objects are appended to whatever is already in the list; call Empty first to replace
            // the list rather than add to it.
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

        /// <summary>
        /// Linear search that returns the first heavy object whose ObjIndex matches, or null when
        /// none does.
        /// </summary>
        public Object FindObject(int idx)
        {
            for (Object obj = heavyObjectListHead; obj != null; obj = obj.Next)
            {
                if (obj.ObjIndex == idx)
                {
                    return obj;
                }
            }

            return null;
        }

    }

}
