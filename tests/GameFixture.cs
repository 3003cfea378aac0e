// Starts one RelativityGame for the whole test run, as Program does, and steps it frame by frame.
// Keys are pressed by putting them into MonoGame's keyboard state, which GamePadHelper reads for player one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Relativity.Tests
{
    public class GameFixture : IDisposable
    {
        public readonly RelativityGame Game;
        static readonly List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        public GameFixture()
        {
            // keep options and save games away from the user's own
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("relativity").FullName);
            Game = new RelativityGame();
            RelativityGame.TheGame = Game;
            // one Update of 1/60 s per frame: a slow Draw must not make a held key count for several steps
            Game.MaxElapsedTime = Game.TargetElapsedTime;
            Game.RunOneFrame();
        }

        public void Frames(int n)
        {
            for (int i = 0; i < n; i++)
                Game.RunOneFrame();
        }

        public void Press(Keys key)
        {
            keys.Add(key);
            Frames(2);
            keys.Remove(key);
            Frames(2);
        }

        public Screen CurrentScreen
        {
            get { return (Screen)typeof(RelativityGame).GetField("currentScreen", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game); }
        }

        public static void SetTrial(bool trial)
        {
            typeof(Microsoft.Xna.Framework.GamerServices.Guide).GetField("isTrialMode", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, trial);
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }
}
