/*
 * Holds one GamePadHelper per player slot, looked up by PlayerIndex cast to int (One is 0, Four is
 * 3); Update refreshes all four in order on each call.
 */
using Microsoft.Xna.Framework;

namespace Relativity
{
    public class GamePads
    {
        private GamePadHelper[] gamePads = new GamePadHelper[]
        {
            new GamePadHelper(PlayerIndex.One),
            new GamePadHelper(PlayerIndex.Two),
            new GamePadHelper(PlayerIndex.Three),
            new GamePadHelper(PlayerIndex.Four)
        };

        public GamePadHelper this[PlayerIndex player]
        {
            get
            {
                return this.gamePads[(int)player];
            }
        }

        public void Update(Game game)
        {
            foreach (GamePadHelper gamePadHelper in this.gamePads)
            {
                gamePadHelper.Update(game);
            }
        }
    }
}
