/*
 * Drives the shared game through the fixture's key presses and frame steps to check three cases: X
 * on the front-end help menu, saving and loading an introduction whose first planet has no star,
 * and Restart Level from the pause menu in both introduction and tutorial. The helpers click the
 * introduction's controller each frame until a planet shows in the first galaxy, and pick Restart
 * Level by setting the pause menu's selection.
 */
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Relativity.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which these need since they all work on
    /// the game's static state.
    /// </summary>
    [Collection("Game")]
    public class DefectTests
    {
        readonly GameFixture f;
        public DefectTests(GameFixture fixture) { f = fixture; }

        // X in a front-end menu asks for the "unavailable" voice while no flow controller exists
        [Fact]
        public void XInFrontEndMenuKeepsTheMenu()
        {
            RelativityGame.TheGame.GotoFrontEnd();
            RelativityGame.TheGame.RunHelp();
            f.Frames(3);
            f.Press(Keys.X);
            Assert.IsType<HelpMenuPopup>(RelativityGame.MainScreen.PopupListHead);
        }

        // the introduction's first planet has no star
        [Fact]
        public void IntroductionSavedWithItsStarlessPlanetLoads()
        {
            RelativityGame.TheGame.GotoFrontEnd();
            // A storage device must be chosen before DoSaveGame can write slot 8.
            RelativityGame.TheGame.SelectDevice();
            RelativityGame.TheGame.StartIntroduction();
            AdvanceIntroductionToItsPlanet();
            Assert.True(RelativityGame.DoSaveGame(RelativityGame.StorageDevice, 8));
            Assert.True(RelativityGame.DoLoadGame(RelativityGame.StorageDevice, 8, false));
            Assert.IsType<IntroductionController>(RelativityGame.CurrentFlowController);
        }

        // Pause menu → Restart Level → Yes starts the same mode afresh
        [Fact]
        public void RestartLevelRestartsIntroductionAndTutorial()
        {
            RelativityGame.TheGame.GotoFrontEnd();
            RelativityGame.TheGame.StartIntroduction();
            AdvanceIntroductionToItsPlanet();
            FlowController before = RelativityGame.CurrentFlowController;
            RestartFromPauseMenu();
            Assert.NotSame(before, RelativityGame.CurrentFlowController);
            Assert.Null(RelativityGame.MainScreen.PausePopup);
            // No planet yet means the new introduction is back at its start.
            Assert.Null(FindPlanet());

            RelativityGame.TheGame.GotoFrontEnd();
            RelativityGame.TheGame.StartTutorial();
            f.Frames(5);
            before = RelativityGame.CurrentFlowController;
            RestartFromPauseMenu();
            Assert.NotSame(before, RelativityGame.CurrentFlowController);
            Assert.Equal(1, RelativityGame.Gods[0].NumPlanets);
        }

        void AdvanceIntroductionToItsPlanet()
        {
            // The 600-click cap ends the loop if no planet appears; FindPlanet then returns null
            // and the star check below throws, failing the test.
            for (int i = 0; i < 600 && FindPlanet() == null; i++)
            {
                f.Frames(1);
                RelativityGame.CurrentFlowController.ButtonClicked(0, null);
            }
            Assert.Null(FindPlanet().PlanetStar.Object);
        }

        static Planet FindPlanet()
        {
            for (Object o = RelativityGame.Galaxies[0].HeavyObjectListHead; o != null; o = o.Next)
                if (o is Planet)
                    return (Planet)o;
            return null;
        }

        void RestartFromPauseMenu()
        {
            f.Press(Keys.Enter);
            RelativityGame.MainScreen.PausePopup.CurrentSelected = 4;   // Restart Level
            // The first A takes the highlighted item and the second answers the confirmation.
            f.Press(Keys.A);
            f.Press(Keys.A);                                            // Yes
            f.Frames(3);
        }
    }
}
