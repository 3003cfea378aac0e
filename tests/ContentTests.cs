/*
 * Checks that the game's text content under content/ fills its popups, help pages and picture
 * players with text. Flow controllers are jumped straight to a script stage by writing their
 * private stage field and invoking ChangeState through reflection, and the popup built is read
 * back from their private fields. Between stages the invention popup and pause flag are cleared so
 * each stage starts from the same screen. Each test returns the game to the front end, and the
 * introduction test also restores Options[3].
 */
using System.Reflection;
using Xunit;

namespace Relativity.Tests
{
    // The text data under content/ as the game's own readers open it: a missing file throws, a bad
    // number line throws FormatException, and a file too short for its reader leaves a blank popup.
    [Collection("Game")]
    public class ContentTests
    {
        /// <summary>
        /// Only non-public instance members are searched, so Field and Stage find just the
        /// controllers' private fields and methods; a public or static name comes back null and the
        /// call throws.
        /// </summary>
        const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Instance;
        readonly GameFixture f;
        public ContentTests(GameFixture fixture) { f = fixture; }

        static object Field(object o, string name) { return o.GetType().GetField(name, Any).GetValue(o); }

        // builds a script stage as the controller's Update does, and returns the popup it made
        static TextPopup Stage(FlowController c, int stage)
        {
            // The stage is written before ChangeState runs, because ChangeState builds the popup
            // for whatever stage is stored.
            c.GetType().GetField("stage", Any).SetValue(c, stage);
            c.GetType().GetMethod("ChangeState", Any).Invoke(c, null);
            return (TextPopup)Field(c, "pop");
        }

        /// <summary>
        /// Stages pause the screen and may raise an invention popup; clearing both keeps one
        /// stage's state out of the next.
        /// </summary>
        static void Unpause()
        {
            RelativityGame.MainScreen.InventedPopup = null;
            RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_Paused;
        }

        [Fact]
        public void IntroductionTutorialAndPreviewStagesShowTheirTexts()
        {
            int option = RelativityGame.Options[3];
            try
            {
                RelativityGame.TheGame.GotoFrontEnd();
                RelativityGame.Options[3] = 2;   // text intro: stages 1-3 read introduction01-03
                RelativityGame.TheGame.StartIntroduction();
                FlowController c = RelativityGame.CurrentFlowController;
                int[] stages = { 1, 2, 3, 4, 5, 7, 8, 9, 10, 11, 12, 13, 14, 140, 150, 160, 170, 180, 190,
                                 19, 20, 21, 22, 23, 25, 27, 28, 29, 35, 40, 41, 42, 43, 45, 46, 140, 50, 51, 60, 62 };
                foreach (int s in stages)
                {
                    TextPopup pop = Stage(c, s);
                    // Stage 13 shows its text in a child popup, not in pop.
                    if (s == 13)
                        pop = (TextPopup)Field(c, "childPop");
                    Assert.False(string.IsNullOrWhiteSpace(pop.Lines[0]), "stage " + s);
                    // Stage 12 also raises an invention popup, whose text is checked too.
                    if (s == 12)
                        Assert.False(string.IsNullOrWhiteSpace(RelativityGame.MainScreen.InventedPopup.Lines[0]));
                    Unpause();
                }
                // stage 42 appends introduction42b after its timer; 52 and 61 open their text from Update
                TextPopup pop42 = Stage(c, 42);
                // A timer of 0.001 runs out within the next frame, so Update appends
                // introduction42b.
                c.GetType().GetField("completeTimer", Any).SetValue(c, 0.001f);
                f.Frames(1);
                Assert.False(string.IsNullOrWhiteSpace(pop42.Lines[12]));
                foreach (int s in new[] { 52, 61 })
                {
                    Stage(c, s);
                    Unpause();
                    f.Frames(1);
                    Assert.False(string.IsNullOrWhiteSpace(((TextPopup)Field(c, "pop")).Lines[0]), "stage " + s);
                }
                // Stage 300 ends the introduction and marks the level complete.
                Stage(c, 300);
                Assert.True(c.IsLevelComplete);

                RelativityGame.TheGame.GotoFrontEnd();
                RelativityGame.TheGame.StartPreview();
                c = RelativityGame.CurrentFlowController;
                Stage(c, 1);
                foreach (int s in new[] { 2, 4, 5, 6, 7 })
                    Assert.False(string.IsNullOrWhiteSpace(Stage(c, s).Lines[0]), "preview stage " + s);
            }
            finally
            {
                RelativityGame.Options[3] = option;
                RelativityGame.TheGame.GotoFrontEnd();
            }
        }

        [Fact]
        public void InfoPopupsHelpPagesAndSlideshowsReadTheirFiles()
        {
            RelativityGame.TheGame.GotoFrontEnd();
            RelativityScreen screen = RelativityGame.MainScreen;
            // first line is the close delay (invariant culture), then the title
            for (int i = 0; i < 20; i++)
            {
                // Each call replaces InventedPopup, so only the popup just raised is checked: 20
                // inventions and 11 buildings.
                screen.FirstTimeInvented(i);
                Assert.False(string.IsNullOrWhiteSpace(screen.InventedPopup.Lines[0]), "invention " + i);
            }
            for (int i = 0; i < 11; i++)
            {
                screen.FirstTimeBuilt(i);
                Assert.False(string.IsNullOrWhiteSpace(screen.InventedPopup.Lines[0]), "build " + i);
            }
            screen.Tip(6);
            Assert.False(string.IsNullOrWhiteSpace(screen.InventedPopup.Lines[0]));
            RelativityGame.TheGame.GotoFrontEnd();

            // every entry of every help page shows a body (the pages skip the popup-only lines)
            SelectionPopup[] pages = { new HelpHintsPopup(), new HelpBuildingsPopup(), new HelpInventionsPopup(false), new HelpInventionsPopup(true) };
            foreach (SelectionPopup page in pages)
            {
                // FillList is found by reflection because the pages are held as SelectionPopup.
                MethodInfo fill = page.GetType().GetMethod("FillList");
                fill.Invoke(page, null);
                Assert.True(page.NumSelections > 1, page.GetType().Name);
                // hint 0 is the flow controller's context hint, empty on the front end
                for (int i = page is HelpHintsPopup ? 1 : 0; i < page.NumSelections; i++)
                {
                    // Refilling after setting CurrentSelected builds NextPopup as that entry's
                    // text popup, which is then checked.
                    page.CurrentSelected = i;
                    fill.Invoke(page, null);
                    Assert.False(string.IsNullOrWhiteSpace(page.Lines[i]), page.GetType().Name + " entry " + i);
                    Assert.False(string.IsNullOrWhiteSpace(((TextPopup)page.NextPopup).Lines[0]), page.GetType().Name + " text " + i);
                }
            }

            foreach (string dir in new[] { "FrontMenu/LogoPics", "FrontMenu/CompletePics", "FrontMenu/FadeInPics", "FrontMenu/StarFadeInPics",
                                           "Introduction/Intro1pics", "Introduction/Intro2pics", "Introduction/Intro3pics", "Preview/PreviewPics" })
                Assert.True(new ImagePlayer(dir, screen).timer > 0, dir);
        }

        [Fact]
        public void SingleMatchLoadsItsDifficultysAIAndShowsItsIntro()
        {
            try
            {
                RelativityGame.TheGame.GotoFrontEnd();
                // PlayOneOffPopup's defaults with the hardest difficulty
                RelativityGame.TheGame.StartSingleMatch(new[] { 15, 14, 5, 5, 1, 1, 3, 2, 4, 3, 2 });
                f.Frames(2);
                // The hardest difficulty loads singleAI5.txt, which must yield at least one AI
                // info for the Squishians.
                Assert.Equal("content/Levels/singleAI5.txt", RelativityGame.TheGame.AIFileName);
                Assert.True(((Squishian)RelativityGame.Gods[1]).NumAIInfos > 0);
                Assert.True(RelativityGame.Gods[0].NumPlanets > 0 && RelativityGame.Gods[1].NumPlanets > 0);
                // The match's intro is the first popup in the screen's list.
                TextPopup intro = (TextPopup)RelativityGame.MainScreen.PopupListHead;
                Assert.StartsWith("Single Match", intro.Lines[0]);
                Assert.False(string.IsNullOrWhiteSpace(intro.Lines[1]));
            }
            finally
            {
                RelativityGame.TheGame.GotoFrontEnd();
            }
        }
    }
}
