// The game's flow as a player drives it: front-end items, the pause menu, paid-mode Load Game and
// Single Match, and a save made from the pause menu loaded back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Relativity.Tests
{
    /// <summary>
    /// Every test here changes the game's static state, so the collection keeps them from running
    /// in parallel with the other game tests.
    /// </summary>
    [Collection("Game")]
    public class FlowTests
    {
        readonly GameFixture f;
        public FlowTests(GameFixture fixture) { f = fixture; }

        /// <summary>
        /// Reads the front end's private highlight index by reflection; looked up once and shared
        /// by every test in the class.
        /// </summary>
        static readonly FieldInfo selected = typeof(FrontEndScreen).GetField("currentSelected", BindingFlags.NonPublic | BindingFlags.Instance);

        // front end with the highlight moved to the item by the arrow keys
        void Choose(int item)
        {
            RelativityGame.TheGame.GotoFrontEnd();
            // Up to 12 Down presses, 15 frames apart so each is taken as a new move; if the item
            // is never reached, as with one hidden in trial mode, the assert below fails.
            for (int i = 0; i < 12 && (int)selected.GetValue(RelativityGame.FrontScreen) != item; i++)
            {
                f.Press(Keys.Down);
                f.Frames(15);
            }
            Assert.Equal(item, (int)selected.GetValue(RelativityGame.FrontScreen));
        }

        void Start(int item)
        {
            Choose(item);
            f.Press(Keys.A);
            // Seventy frames give the front end time to fade out and the chosen mode time to start
            // before anything is checked.
            f.Frames(70);
        }

        // menus step once per 0.2 s of held stick
        void Move(Keys key, int times)
        {
            for (int i = 0; i < times; i++)
            {
                f.Press(key);
                // Thirteen frames of 1/60 s come to about 0.22 s, just past the repeat delay, so
                // each press moves the highlight exactly once.
                f.Frames(13);
            }
        }

        /// <summary>
        /// Opens the pause menu and moves down from its first item, so the item numbers count from
        /// Continue Game at 0.
        /// </summary>
        void PauseItem(int item)
        {
            f.Press(Keys.Enter);
            Assert.NotNull(RelativityGame.MainScreen.PausePopup);
            Move(Keys.Down, item);
            f.Press(Keys.A);
        }

        static bool Paused { get { return (RelativityGame.MainScreen.Flags & RelativityScreen.Flag_Paused) != 0; } }

        [Fact]
        public void PreviewIntroductionTutorialStartTheirGame()
        {
            // Items 0, 1 and 2 each switch to the main screen with their own controller, and the
            // save description starts with the mode's name.
            Start(0);
            Assert.Same(RelativityGame.MainScreen, f.CurrentScreen);
            Assert.IsType<PreviewController>(RelativityGame.CurrentFlowController);
            Start(1);
            Assert.Same(RelativityGame.MainScreen, f.CurrentScreen);
            Assert.IsType<IntroductionController>(RelativityGame.CurrentFlowController);
            Assert.StartsWith("Introduction", RelativityGame.CurrentFlowController.GetSaveInfo());
            Start(2);
            Assert.Same(RelativityGame.MainScreen, f.CurrentScreen);
            Assert.StartsWith("Tutorial", RelativityGame.CurrentFlowController.GetSaveInfo());
        }

        [Fact]
        public void HelpAndOptionsOpenOnBlankBackdropAndBReturns()
        {
            // Help from the front end has no flow controller behind it and a backdrop faded fully
            // to 1, and B goes straight back to the front screen.
            Start(6);
            Assert.Same(RelativityGame.MainScreen, f.CurrentScreen);
            Assert.Null(RelativityGame.CurrentFlowController);
            Assert.IsType<HelpMenuPopup>(RelativityGame.MainScreen.PopupListHead);
            Assert.Equal(1f, RelativityGame.MainScreen.BackgroundfadeLevel);
            f.Press(Keys.B);
            Assert.Same(RelativityGame.FrontScreen, f.CurrentScreen);

            Start(7);
            // Options is checked at the tail of the popup list, where Help was checked at its
            // head.
            Assert.IsType<OptionsPopup>(RelativityGame.MainScreen.PopupListTail);
            Assert.Equal(1f, RelativityGame.MainScreen.BackgroundfadeLevel);
            f.Press(Keys.B);
            Assert.Same(RelativityGame.FrontScreen, f.CurrentScreen);
        }

        [Fact]
        public void OptionsChangesAreKeptAfterARestart()
        {
            RelativityGame.TheGame.SelectDevice();   // as press start does
            // A copy of the options, so the finally block can put back the values this test
            // changes and write them to the options file.
            int[] before = (int[])RelativityGame.Options.Clone();
            try
            {
                // the first track plays at the volume asked for; asking again for the playing track
                // calls off a switch still fading out
                SoundManager fresh = new SoundManager();
                fresh.LoadContent();
                fresh.PlayBackground(1, 1.0f, 0.6f);
                SoundEffectInstance first = fresh.PlayingBackground;
                // Volume is the asked level times (music option − 1) / 10; with the option at 11
                // and 0.6 asked, the track plays at 0.6, and at option 1 it is silent.
                Assert.Equal(0.6f * (RelativityGame.Options[0] - 1) / 10f, first.Volume, 3);
                fresh.PlayBackground(2, 1.0f, 0.6f);
                fresh.PlayBackground(1, 1.0f, 0.6f);
                // Two seconds of elapsed time in one call give any pending fade time to finish, so
                // finding the same instance afterwards shows the switch did not happen.
                fresh.CheckBackgroundFade(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(2)));
                Assert.Same(first, fresh.PlayingBackground);
                // Stopped so the fresh manager's track does not keep playing next to the game's
                // music.
                first.Stop();

                Start(7);
                int music = RelativityGame.Options[0];
                f.Press(Keys.Y);                 // music one less
                // Three moves down reach the text-only introduction row, whose value is kept in
                // Options[3].
                Move(Keys.Down, 3);
                f.Press(Keys.A);                 // text-only introduction toggled
                int text = RelativityGame.Options[3];
                f.Press(Keys.B);                 // saves and returns
                // Y steps the music level down and wraps: 5 becomes 4, while 1 becomes 11.
                int less = music == 1 ? 11 : music - 1;
                Assert.Same(RelativityGame.FrontScreen, f.CurrentScreen);
                Assert.Equal(less, RelativityGame.Options[0]);
                Assert.NotEqual(before[3], text);

                // a restarted program plays the menu music at other values, then press start reads the file
                RelativityGame.Options[0] = less == 9 ? 10 : 9;
                RelativityGame.Options[3] = before[3];
                RelativityGame.TheGame.GotoFrontEnd();
                // About four seconds on the front end let the menu music play at the changed
                // values before the file is read.
                f.Frames(250);
                // Choosing the device again reads the options file, as pressing start does.
                RelativityGame.TheGame.SelectDevice();
                Assert.Equal(less, RelativityGame.Options[0]);
                Assert.Equal(text, RelativityGame.Options[3]);
                f.Frames(60);
                // After a second of fading the menu music sits at the loud starting volume scaled
                // by the saved level, for example (10 − 1) / 10 of it when the level is 10.
                Assert.Equal(RelativityGame.STARTING_LOUD_VOLUME * (less - 1) / 10f, RelativityGame.SoundManager.PlayingBackground.Volume, 3);
            }
            finally
            {
                // Puts back the old values and saves them, so the options file and later tests see
                // what they had before.
                before.CopyTo(RelativityGame.Options, 0);
                RelativityGame.TheGame.SaveOptions();
            }
        }

        [Fact]
        public void BuyLeavesTheTrialMenuAndExitRequestsTheEnd()
        {
            Start(8);
            Assert.Equal(1000f, RelativityGame.FrontScreen.fadeOutLevel);   // the menu takes input again
            // The front end's usable items are checked against a fixed list that leaves out 4 and
            // 5, Load Game and Single Match.
            Assert.Equal(new[] { 0, 1, 2, 3, 6, 7, 8, 9 }, Enumerable.Range(0, FrontEndScreen.NUM_SELECTIONS).Where(RelativityGame.FrontScreen.ShouldUseOpt));

            // A on Exit asks at once; take the request back before Update acts on it
            Choose(9);
            // Adds A straight to the keyboard's private list of held keys for one frame and takes
            // it out after, so Exit is chosen once and the flag can be cleared before it is acted
            // on.
            var keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            keys.Add(Keys.A);
            f.Frames(1);
            keys.Remove(Keys.A);
            Assert.True(RelativityGame.RequestExit);
            // Clearing the flag keeps the test host running; the front end is then reset for the
            // next test.
            RelativityGame.RequestExit = false;
            RelativityGame.TheGame.GotoFrontEnd();
        }

        [Fact]
        public void PauseMenuResumesHelpsRestartsAndQuits()
        {
            // The tutorial is started directly, with no device chosen, since nothing here saves.
            RelativityGame.TheGame.StartTutorial();
            f.Frames(10);

            PauseItem(0);                        // Continue Game
            Assert.Null(RelativityGame.MainScreen.PausePopup);
            Assert.False(Paused);

            PauseItem(1);                        // Help, B back to the pause menu
            // Help opens on top of the pause menu, so the first B closes only Help and the second
            // closes the pause menu.
            Assert.IsType<HelpMenuPopup>(RelativityGame.MainScreen.PausePopup.NextPopup);
            f.Press(Keys.B);
            Assert.Null(RelativityGame.MainScreen.PausePopup.NextPopup);
            f.Press(Keys.B);
            Assert.Null(RelativityGame.MainScreen.PausePopup);

            FlowController old = RelativityGame.CurrentFlowController;
            PauseItem(4);                        // Restart Level, Yes
            // The extra A answers Yes on the confirmation that Restart Level and Quit both ask.
            f.Press(Keys.A);
            Assert.NotSame(old, RelativityGame.CurrentFlowController);
            Assert.StartsWith("Tutorial", RelativityGame.CurrentFlowController.GetSaveInfo());
            Assert.Null(RelativityGame.MainScreen.PausePopup);
            Assert.Same(RelativityGame.MainScreen, f.CurrentScreen);

            PauseItem(5);                        // Quit, Yes
            f.Press(Keys.A);
            Assert.Same(RelativityGame.FrontScreen, f.CurrentScreen);
            Assert.Null(RelativityGame.CurrentFlowController);
        }

        // what the world holds: each object's kind, index, owner and texture, and where it is
        static List<Object> Objects()
        {
            var list = new List<Object>();
            for (Object o = RelativityGame.Galaxies[0].HeavyObjectListHead; o != null; o = o.Next)
                list.Add(o);
            return list;
        }

        static string[] Kinds(List<Object> objects)
        {
            // One string per object of type, index, owner and texture; positions are left out here
            // and compared with a tolerance instead.
            return objects.Select(o => o.Type + " " + o.ObjIndex + " " + o.OwnerGod + " " + o.TextureName).ToArray();
        }

        [Fact]
        public void SaveFromPauseListsTheSlotAndLoadsBackTheSameState()
        {
            // The pause menu can save only once a storage device is chosen.
            RelativityGame.TheGame.SelectDevice();
            RelativityGame.TheGame.StartTutorial();
            f.Frames(30);

            PauseItem(3);                        // Save, slot 9, Yes
            Move(Keys.Up, 1);
            f.Press(Keys.A);
            // The first A picks the slot and the second answers Yes.
            f.Press(Keys.A);
            Assert.Equal("Game Saved", RelativityGame.MainScreen.InventedPopup.Lines[0].Trim());
            // The description and object snapshot are taken right after saving, before play goes
            // on.
            string info = RelativityGame.CurrentFlowController.GetSaveInfo();
            var world = Objects();
            string[] kinds = Kinds(world);
            var places = world.Select(o => o.Position).ToArray();
            f.Frames(100);                       // its A button waits 1.5 s
            f.Press(Keys.A);
            f.Frames(120);                       // play on
            Assert.False(Paused);
            // Two seconds of play change the description, so matching it after the load shows the
            // save was read back.
            Assert.NotEqual(info, RelativityGame.CurrentFlowController.GetSaveInfo());

            PauseItem(2);                        // Load: the slot shows the description
            var menu = (LoadSaveMenuPopup)RelativityGame.MainScreen.PausePopup.NextPopup;
            Assert.Equal("Slot 9 - " + info, menu.Lines[8]);
            Move(Keys.Up, 1);
            f.Press(Keys.A);
            f.Press(Keys.A);                     // unsaved progress will be lost: Yes
            Assert.Equal("Game Loaded", RelativityGame.MainScreen.InventedPopup.Lines[0].Trim());
            Assert.Null(RelativityGame.MainScreen.PausePopup);
            Assert.Equal(info, RelativityGame.CurrentFlowController.GetSaveInfo());
            var loaded = Objects();
            Assert.Equal(kinds, Kinds(loaded));
            // Each failure message names the drifted object by its kind string.
            for (int i = 0; i < places.Length; i++)     // "Game Loaded" lets the world take one step
                Assert.True((loaded[i].Position - places[i]).Length() < 1f, kinds[i]);
            // Back to the front end so the next test starts from it.
            RelativityGame.TheGame.GotoFrontEnd();
        }

        [Fact]
        public void PaidModeLoadGameFromTheFrontEnd()
        {
            // Paid mode makes Load Game and Single Match usable; the finally block puts trial mode
            // back even when an assert fails.
            GameFixture.SetTrial(false);
            try
            {
                RelativityGame.TheGame.SelectDevice();
                RelativityGame.TheGame.StartIntroduction();
                f.Frames(5);
                Assert.True(RelativityGame.DoSaveGame(RelativityGame.StorageDevice, 6));
                string info = RelativityGame.CurrentFlowController.GetSaveInfo();

                // From the front end the load menu still opens as the pause popup's next popup,
                // with no flow controller running yet.
                Start(4);
                Assert.Null(RelativityGame.CurrentFlowController);
                var menu = (LoadSaveMenuPopup)RelativityGame.MainScreen.PausePopup.NextPopup;
                Assert.Equal("Slot 7 - " + info, menu.Lines[6]);
                Move(Keys.Up, 3);
                f.Press(Keys.A);                 // from the front end it loads at once
                Assert.IsType<IntroductionController>(RelativityGame.CurrentFlowController);
                Assert.StartsWith("Introduction", RelativityGame.CurrentFlowController.GetSaveInfo());
                Assert.Same(RelativityGame.MainScreen, f.CurrentScreen);

                Start(4);                        // B returns to the front end
                f.Press(Keys.B);
                Assert.Same(RelativityGame.FrontScreen, f.CurrentScreen);
            }
            finally
            {
                GameFixture.SetTrial(true);
                RelativityGame.TheGame.GotoFrontEnd();
            }
        }

        [Fact]
        public void PaidModeSingleMatchCampaignLevelsAndOneOffMatch()
        {
            // Options[4] is saved and restored; this test sets it to decide what Single Match
            // offers.
            int levels = RelativityGame.Options[4];
            GameFixture.SetTrial(false);
            try
            {
                // With the option at 3, Single Match stays unusable even in paid mode; at 4 it
                // opens.
                RelativityGame.Options[4] = 3;
                Assert.False(RelativityGame.FrontScreen.ShouldUseOpt(5));
                RelativityGame.Options[4] = 4;

                Start(5);
                var match = Assert.IsType<PlayMatchPopup>(RelativityGame.MainScreen.PopupListHead);
                f.Press(Keys.A);                 // Campaign levels: the four completed ones
                var list = Assert.IsType<PlayCampaignLevelPopup>(match.NextPopup);
                Assert.Equal(4, list.NumSelections);
                // The fourth line holds the fourth level's title.
                Assert.Equal("THE SQUISHIANS ARE EVOLVING", list.Lines[3]);
                f.Press(Keys.B);
                Assert.Null(match.NextPopup);
                f.Press(Keys.A);
                Move(Keys.Down, 1);
                // One move down from the first line picks level 2, so the lines count levels from
                // 1.
                f.Press(Keys.A);                 // level 2
                var campaign = Assert.IsType<CampaignController>(RelativityGame.CurrentFlowController);
                Assert.Equal(2, campaign.Level);
                Assert.Same(RelativityGame.MainScreen, f.CurrentScreen);

                Start(5);
                match = Assert.IsType<PlayMatchPopup>(RelativityGame.MainScreen.PopupListHead);
                Move(Keys.Down, 1);
                f.Press(Keys.A);                 // One off match: set up, then Play Match
                var setup = Assert.IsType<PlayOneOffPopup>(RelativityGame.MainScreen.PopupListTail);
                // One Up from the first row lands on the last, Play Match, so this menu wraps at
                // its top.
                Move(Keys.Up, 1);
                Assert.Equal(setup.NumSelections - 1, setup.CurrentSelected);
                f.Press(Keys.A);
                Assert.IsType<SingleMatchController>(RelativityGame.CurrentFlowController);
                // A few frames let the new match start before its description is read.
                f.Frames(5);
                Assert.StartsWith("Single Match", RelativityGame.CurrentFlowController.GetSaveInfo());
                Assert.Same(RelativityGame.MainScreen, f.CurrentScreen);
            }
            finally
            {
                RelativityGame.Options[4] = levels;
                GameFixture.SetTrial(true);
                RelativityGame.TheGame.GotoFrontEnd();
            }
        }
    }
}
