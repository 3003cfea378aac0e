namespace Relativity
{
    public static class PlayerIndexExtensions
    {
        /// <summary>
        /// Helper to check if the player that is currently active
        /// has access to save or laod a game
        /// </summary>
        public static bool CanSaveOrLoadGame()
        {
            // Make sure we own the device we want to save to
            // and make sure the player isn't in a 'guest' account
            if (RelativityGame.StorageDevice == null || !RelativityGame.StorageDevice.IsConnected)
                return false;

            if (Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
                return false;

            var gamer = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[RelativityGame.ControllerIdx];
            if (gamer == null)
                return false;

            if (gamer.IsGuest)
                return false; // can't save to StorageDevice

            return true;
        }
    }
}
