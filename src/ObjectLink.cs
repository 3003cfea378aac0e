/*
 * A link to a world object that survives save and load: it is saved as the object's index, and
 * FixLink finds the object again in the galaxies after loading. Index 0 means no object.
 */

namespace Relativity
{
    public class ObjectLink
    {
        protected Object obj;
        protected int index;

        public Object Object
        {
            get { return obj; }
        }


        public int Index
        {
            get { return index; }
            set { index = value; }
        }


        public ObjectLink(Object obj)
        {
            this.obj = obj;
            index = (obj != null) ? obj.ObjIndex : 0;
        }


        public void FixLink()
        {
            // The index is kept when nothing is found, so a lost target still shows as Index > 0.
            obj = null;
            if (index <= 0)
            {
                return;
            }
            foreach (Galaxy galaxy in RelativityGame.Galaxies)
            {
                obj = galaxy.FindObject(index);
                if (obj != null)
                {
                    return;
                }
            }
        }


        public Planet AsPlanet()
        {
            return obj as Planet;
        }


        public Ship AsShip()
        {
            return obj as Ship;
        }


        public Star AsStar()
        {
            return obj as Star;
        }


        public Wormhole AsWormhole()
        {
            return obj as Wormhole;
        }


        public Debris AsDebris()
        {
            return obj as Debris;
        }
    }
}
