/*
 * A god drawn in green on the map, with a dark-green flag tint and type 1, that updates a planet
 * only through its PlayerPlanet part and skips planets without one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Relativity
{
    public class Player : God
    {
        public Player()
        {
            mapColour = new Color(0, 255, 0, 200);
            flagColour = new Vector3(0.0f, 0.4f, 0.0f);

            type = 1;
        }

        public override void UpdatePlanet(Planet plan, GameTime gameTime)
        {
            PlayerPlanet pp = plan.PlayerPlanet;
            if (pp != null)
                pp.Update(gameTime);

        }
    }
}
