/*
 * Drives the campaign through the running game held by the shared fixture, checking its results on
 * the screen's popups and the gods' planet counts. Start is the common entry: it returns to the
 * front end, starts a campaign, sets its level and runs two frames so Update builds that level,
 * and every test opens its level this way. The tests check that finishing a level records progress
 * in Options[4] without lowering it, that winning and losing raise the right menus, that a
 * mid-level save loads back into its level, and that the level files' settings shape the galaxy.
 * Tests that change Options[4] restore it and call SaveOptions in finally, so later tests and the
 * saved options file see the old value again.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Relativity.Tests
{
    /// <summary>
    /// Tests in the "Game" collection share one GameFixture and, under xUnit, run one at a time, so
    /// each test can drive the single game instance.
    /// </summary>
    [Collection("Game")]
    public class CampaignTests
    {
        readonly GameFixture f;

        public CampaignTests(GameFixture fixture)
        {
            // Progress is written to the storage device, so one must be selected before any test
            // runs; SelectDevice is called only while none is set.
            f = fixture;
            // progress is saved to the storage device, which the press-start screen selects
            if (RelativityGame.StorageDevice == null)
                RelativityGame.TheGame.SelectDevice();
        }

        // what the front end's New Campaign (or a replayed level) does, then the first Update builds the level
        CampaignController Start(int level)
        {
            // GotoFrontEnd comes first so a level left by an earlier test is torn down before the
            // new campaign begins.
            RelativityGame.TheGame.GotoFrontEnd();
            CampaignController c = RelativityGame.TheGame.StartCampaign();
            c.Level = level;
            // Setting Level only chooses the level; the two frames let Update build it and raise
            // its start-map popup.
            f.Frames(2);
            return c;
        }

        // setting n of a level file: the value line of its n-th pair
        static int Setting(int level, int n)
        {
            // Level files hold label/value line pairs, so setting n's value sits at index 2n+1;
            // for example n = 3 reads index 7. The tests compare setting 2 with the player's
            // planet count and setting 3 with the Squishians'.
            return int.Parse(File.ReadAllLines("content/Levels/level" + level + ".txt")[2 * n + 1]);
        }

        /// <summary>
        /// The loop ends only because SetUninhabitedPlanet takes the planet out of its god's list,
        /// so Planets[0] is a different planet on each pass.
        /// </summary>
        static void RemoveAllPlanets(God god)
        {
            while (god.NumPlanets > 0)
                god.Planets[0].SetUninhabitedPlanet();
        }

        [Fact]
        public void NextLevelRecordsProgressAndBuildsItAfterLevelTenTheSlideshow()
        {
            int saved = RelativityGame.Options[4];
            try
            {
                // Progress is reset to 0 so that finishing level 1 must raise it to exactly 1.
                RelativityGame.Options[4] = 0;
                CampaignController c = Start(1);
                StartMapPopup map = Assert.IsType<StartMapPopup>(RelativityGame.MainScreen.InventedPopup);
                Assert.StartsWith("LEVEL 1: OPEN SPACE", map.Lines[0]);

                c.GotToNextLevel();
                f.Frames(2);
                // GotToNextLevel records the finished level, here 1, and the frames let the next
                // level build.
                Assert.Equal(1, RelativityGame.Options[4]);
                Assert.Equal(2, c.Level);
                Assert.StartsWith("LEVEL 2: THE SQUISHIANS", RelativityGame.MainScreen.InventedPopup.Lines[0]);
                Assert.Equal(Setting(2, 3), RelativityGame.Gods[1].NumPlanets);

                // After level 10 there is no next level: the game returns to the start screen and
                // its fadeLevel is expected above 100.
                Start(10).GotToNextLevel();
                f.Frames(2);
                Assert.Equal(10, RelativityGame.Options[4]);
                Assert.Same(RelativityGame.StartScreen, f.CurrentScreen);
                Assert.True(RelativityGame.StartScreen.fadeLevel > 100);

                // replaying an early level keeps the progress already made
                Start(1).GotToNextLevel();
                // Finishing level 1 again must not lower the recorded 10, so progress only moves
                // up.
                Assert.Equal(10, RelativityGame.Options[4]);
            }
            finally
            {
                RelativityGame.Options[4] = saved;
                RelativityGame.TheGame.SaveOptions();
            }
        }

        [Fact]
        public void GoalWinsAndOffersNextLevelLosingOffersRestart()
        {
            int saved = RelativityGame.Options[4];
            try
            {
                // level 1: hold 4 planets; it has no Squishians, which alone must not win it
                CampaignController c = Start(1);
                // Takes unowned planets (OwnerGod below 0) from the galaxy's heavy-object list one
                // at a time until the player holds 4. A frame runs before each capture and the
                // level must still be incomplete then, so fewer than 4 planets, with no Squishians
                // on level 1, does not win.
                for (Object o = RelativityGame.Galaxies[0].HeavyObjectListHead; o != null && RelativityGame.Gods[0].NumPlanets < 4; o = o.Next)
                {
                    Planet p = o as Planet;
                    if (p != null && p.OwnerGod < 0)
                    {
                        f.Frames(1);
                        Assert.False(c.IsLevelComplete);
                        p.SetPlayerPlanet();
                    }
                }
                f.Frames(2);
                Assert.True(c.IsLevelComplete);
                Assert.Equal("Move on to the next level", RelativityGame.MainScreen.PausePopup.Lines[0]);
                // A picks the first menu line, "Move on to the next level", which moves the
                // campaign to level 2.
                f.Press(Keys.A);
                Assert.Equal(2, c.Level);
                Assert.False(c.IsLevelComplete);

                // losing every planet fails the level, and its menu restarts it
                RemoveAllPlanets(RelativityGame.Gods[0]);
                f.Frames(2);
                Assert.True(c.IsLevelFailed);
                Assert.Equal("Restart Level", RelativityGame.MainScreen.PausePopup.Lines[0]);
                f.Press(Keys.A);
                Assert.False(c.IsLevelFailed);
                // The restart rebuilds level 2 with the player's starting planet count from its
                // level file.
                Assert.Equal(Setting(2, 2), RelativityGame.Gods[0].NumPlanets);

                // level 2 and later: take every Squishian planet; the last level finishes the campaign
                RemoveAllPlanets(RelativityGame.Gods[1]);
                // On level 2 and later, leaving the Squishians with no planets is enough to win.
                f.Frames(2);
                Assert.True(c.IsLevelComplete);
                c = Start(10);
                RemoveAllPlanets(RelativityGame.Gods[1]);
                f.Frames(2);
                Assert.Equal("Finish Campaign", RelativityGame.MainScreen.PausePopup.Lines[0]);
            }
            finally
            {
                RelativityGame.Options[4] = saved;
                RelativityGame.TheGame.SaveOptions();
            }
        }

        [Fact]
        public void CampaignSavedMidLevelLoadsBackIntoThatLevel()
        {
            // The slot-7 file path is worked out before the try so finally can delete it even when
            // a check fails; the "SaveGames" container is a folder that OpenContainer creates if
            // needed.
            string file = Path.Combine(RelativityGame.StorageDevice.OpenContainer("SaveGames").Path, "savegame7.sav");
            try
            {
                Start(2);
                int squishians = RelativityGame.Gods[1].NumPlanets;
                Assert.True(RelativityGame.DoSaveGame(RelativityGame.StorageDevice, 7));
                // Switching to level 1 means the load has to restore level 2 instead of finding it
                // already there.
                Start(1);

                Assert.True(RelativityGame.DoLoadGame(RelativityGame.StorageDevice, 7, true));
                // Loading puts a new CampaignController in place, and the two frames let it
                // rebuild the saved level.
                CampaignController c = Assert.IsType<CampaignController>(RelativityGame.CurrentFlowController);
                f.Frames(2);
                Assert.Equal(2, c.Level);
                Assert.Equal(squishians, RelativityGame.Gods[1].NumPlanets);
                // the loaded level's own rules go on
                RemoveAllPlanets(RelativityGame.Gods[1]);
                f.Frames(2);
                Assert.True(c.IsLevelComplete);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void CompletedLevelIsListedUnderSingleMatchCampaignLevels()
        {
            int saved = RelativityGame.Options[4];
            // The test runs with trial mode off, and finally turns it back on with the other
            // restored values.
            GameFixture.SetTrial(false);
            try
            {
                RelativityGame.Options[4] = 0;
                Start(1).GotToNextLevel();
                RelativityGame.TheGame.GotoFrontEnd();
                RelativityGame.TheGame.PlayMatch();
                f.Frames(2);
                f.Press(Keys.A);
                // Pressing A on the match popup opens the campaign-level list behind it; with
                // progress at 1 it lists only level 1.
                PlayCampaignLevelPopup list = Assert.IsType<PlayCampaignLevelPopup>(RelativityGame.MainScreen.PopupListHead.NextPopup);
                Assert.Equal(1, list.NumSelections);
                Assert.Equal("OPEN SPACE", list.Lines[0]);

                // Choosing the one entry starts a campaign on that level, with its start-map
                // popup.
                f.Press(Keys.A);
                CampaignController c = Assert.IsType<CampaignController>(RelativityGame.CurrentFlowController);
                Assert.Equal(1, c.Level);
                Assert.StartsWith("LEVEL 1: OPEN SPACE", RelativityGame.MainScreen.InventedPopup.Lines[0]);
            }
            finally
            {
                GameFixture.SetTrial(true);
                RelativityGame.Options[4] = saved;
                RelativityGame.TheGame.SaveOptions();
            }
        }

        [Fact]
        public void LevelFileSettingsDriveTheGalaxy()
        {
            // level 3: AI file 2, one planet each side of two, left/right, two ships, inventions
            // 1 2 9 10 11 18 19 hidden, build 7 not available, 550 added to UPPER_LIMIT
            Start(3);
            God player = RelativityGame.Gods[0];
            Squishian squish = (Squishian)RelativityGame.Gods[1];
            Assert.Equal("content/Levels/singleAI2.txt", RelativityGame.TheGame.AIFileName);
            Assert.Equal(1, player.NumPlanets);
            Assert.Equal(2, squish.NumPlanets);
            Planet home = player.Planets[0];
            Assert.True(home.Position.X < 0);
            int ships = 0;
            for (Ship s = home.DockedListHead; s != null; s = s.NextDocked) ships++;
            Assert.Equal(2, ships);
            Assert.Equal(PlayerPlanet.BuildFlags_UnAvailiable, home.PlayerPlanet.BuildFlags[7] & PlayerPlanet.BuildFlags_UnAvailiable);
            Assert.Equal(0, home.PlayerPlanet.BuildFlags[6] & PlayerPlanet.BuildFlags_UnAvailiable);
            // Inventions 1, 2, 9, 10, 11, 18 and 19 are hidden and hold 2; every other entry holds
            // 0.
            Assert.Equal(new[] { 0, 2, 2, 0, 0, 0, 0, 0, 0, 2, 2, 2, 0, 0, 0, 0, 0, 0, 2, 2 }, RelativityGame.CurrentFlowController.InventionFlags);
            // 550 from the level file added to the 100000 base gives 100550.
            Assert.Equal(100550f, squish.AIInfo[0].UPPER_LIMIT);

            // at tech level 2 a full planet in an attack wave may open a wormhole, whose far end
            // lies by the planet it targets
            squish.TechLevel = 2;
            squish.InAttackWave = true;
            foreach (SquishianAIInfo ai in squish.AIInfo)
            {
                ai.PERC_WORMHOLE = 1;
                ai.PERC_WAVE = 0;
                ai.MAX_DEFENCE_WORMHOLES = 10;
            }
            Planet from = squish.Planets[0];
            // A zero LaunchWait and a full population make the planet ready to launch straight
            // away.
            from.PlayerPlanet.LaunchWait = 0;
            from.PlayerPlanet.Population = from.MaxPopulation;
            squish.UpdatePlanet(from, new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.01)));
            Wormhole end = null;
            // Keeps the last wormhole end in the heavy-object list, which should be the one just
            // opened.
            for (Object ob = RelativityGame.Galaxies[0].HeavyObjectListHead; ob != null; ob = ob.Next)
                if (ob is Wormhole w && w.IsEnd)
                    end = w;
            Assert.True(Vector2.Distance(end.Position, home.Position) < 50);
        }
    }
}
