/*
 * Makes up planet and ship names from syllables, using only the Random passed in, so a galaxy
 * built from the same seed gets the same names. Names are short and on one line.
 */
using System;

namespace Relativity
{
    public class NameGenerator
    {
        static readonly string[] starts = { "Ka", "Zo", "Ve", "Tir", "Mal", "Qua", "Bre", "Ish", "Or", "Sel", "Dra", "Nu", "Pex", "Ul", "Fen", "Ry" };
        static readonly string[] middles = { "ra", "lo", "ne", "vi", "tan", "ko", "mu", "se", "dri", "pha" };
        static readonly string[] ends = { "th", "on", "ia", "ux", "ar", "is", "em", "ol", "ine", "ak" };
        static readonly string[] shipWords = { "Pioneer", "Wanderer", "Hope", "Courier", "Drifter", "Seeker", "Herald", "Voyager" };

        public string CreatePlanetName(Random r)
        {
            string name = starts[r.Next(starts.Length)];
            if (r.Next(2) == 0)
            {
                name += middles[r.Next(middles.Length)];
            }
            return name + ends[r.Next(ends.Length)];
        }


        public string CreateShipName(Random r)
        {
            return shipWords[r.Next(shipWords.Length)] + " " + starts[r.Next(starts.Length)] + ends[r.Next(ends.Length)];
        }
    }
}
