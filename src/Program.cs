namespace Relativity
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (RelativityGame game = new RelativityGame())
            {
                RelativityGame.TheGame = game;
                game.Run();
            }
        }
    }
#endif
}
