using Microsoft.Xna.Framework;

namespace Relativity
{
    public static class XInputHelper
    {
        // Input codes passed to Popup.PassButtonPress; 1 and 2 are the left and right sticks.
        public enum ButtonID
        {
            A_Button = 0,
            B_Button = 3,
            Start_Button = 4,
            Y_Button = 5
        }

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
