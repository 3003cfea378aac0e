/*
 * Maps each gamepad action to one keyboard key, so input code can test both the GamePadState and
 * the KeyboardState for the same action; Add binds a key and Get reads it back.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Relativity
{
    class Keymap
    {
        // A map of GamePad buttons to lists of Keys
        //   When interrogating the map, need to check the GamePadState and the KeyboardState
        //
        Dictionary<GamePadKeys, List<Keys>> bindings;

        public Keymap() 
        {
            bindings = new Dictionary<GamePadKeys, List<Keys>>();
        }

        /// <summary>
        /// Each call replaces any earlier binding, so an action always holds a one-key list: adding
        /// Space and then Enter for the same action keeps only Enter.
        /// </summary>
        public void Add(GamePadKeys gk, Keys k)
        {
            List<Keys> newEntry = new List<Keys>();
            newEntry.Add(k);
            if (bindings.ContainsKey(gk))
            {
                bindings.Remove(gk);
                bindings.Add(gk, newEntry);
            }
            else
            {
                bindings.Add(gk, newEntry);
            }
        }

        // Only getting one keyboard button associated with a GamePad action, don't need to worry about
        //   multiple combinations
        //
        public Keys Get(GamePadKeys gk)
        {
            // An action that was never passed to Add makes the dictionary indexer throw
            // KeyNotFoundException.
            return (bindings[gk])[0];
        }
    }
}
