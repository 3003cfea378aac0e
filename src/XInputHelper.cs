using Microsoft.Xna.Framework;

namespace Relativity
{
    public static class XInputHelper
    {
        private static GamePads gamePads = new GamePads();

        public static GamePads GamePads
        {
            get { return gamePads; }
        }

        public static void Update(Game game)
        {
            gamePads.Update(game);
        }
    }
}
