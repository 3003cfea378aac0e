/*
 * Runs the start screen's logo in the game's own frames until its fade level falls to 100 or
 * below, then presses Enter and checks that the front screen becomes current.
 */
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Relativity.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        readonly GameFixture f;
        public StartTests(GameFixture fixture) { f = fixture; }

        [Fact]
        public void LogoThenPressStartThenEnterOpensFrontEnd()
        {
            RelativityGame.TheGame.GotoFrontEnd();
            RelativityGame.StartScreen.RunLogo(false);
            // Makes the start screen current, so the frames below update it.
            typeof(RelativityGame).GetField("currentScreen", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(f.Game, RelativityGame.StartScreen);
            Assert.True(RelativityGame.StartScreen.fadeLevel > 100);
            // Capped at 1200 frames, so a fade that never drops fails the assertion below instead
            // of looping forever.
            for (int i = 0; i < 1200 && RelativityGame.StartScreen.fadeLevel > 100; i++)
                f.Frames(1);
            Assert.True(RelativityGame.StartScreen.fadeLevel <= 100);
            f.Frames(70);
            f.Press(Keys.Enter);
            f.Frames(90);
            Assert.Same(RelativityGame.FrontScreen, f.CurrentScreen);
        }
    }
}
