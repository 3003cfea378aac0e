// Jobs that run through the engine classes (Button, GamePadHelper, ObjectLink, God, ParticleSystem)
// and the call sites that use them (voices, selectable flag, menu button codes).
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Relativity.Tests
{
    [Collection("Game")]
    public class EngineTests : IDisposable
    {
        readonly GameFixture f;
        readonly TimeSpan maxElapsed;

        // One update per frame, so a key held for two frames is held 1/30 s of game time however
        // slowly the machine draws (menus repeat a move after 0.2 s).
        public EngineTests(GameFixture fixture)
        {
            f = fixture;
            maxElapsed = f.Game.MaxElapsedTime;
            f.Game.MaxElapsedTime = f.Game.TargetElapsedTime;
        }

        public void Dispose()
        {
            f.Game.MaxElapsedTime = maxElapsed;
        }

        static RelativityScreen Main { get { return RelativityGame.MainScreen; } }

        // A campaign level up to its briefing, as New Campaign starts it.
        StartMapPopup StartLevel(int level)
        {
            RelativityGame.TheGame.GotoFrontEnd();
            RelativityGame.TheGame.StartCampaign().Level = level;
            for (int i = 0; i < 20 && !(Main.InventedPopup is StartMapPopup); i++)
                f.Frames(1);
            return Assert.IsType<StartMapPopup>(Main.InventedPopup);
        }

        // What the briefing's A button does once its timer has run out.
        void PlayLevel(int level)
        {
            StartMapPopup brief = StartLevel(level);
            brief.ButtonList.MessageTo.ButtonClicked(brief.ButtonList.Type, brief);
            f.Frames(2);
        }

        bool Until(Func<bool> done, int frames)
        {
            for (int i = 0; i < frames && !done(); i++)
                f.Frames(1);
            return done();
        }

        // Points the camera at an object for some frames, as the left stick would.
        void LookAt(Object obj, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                RelativityGame.Camera.CameraLookAt = new Vector3(obj.Position.X, 0, obj.Position.Y);
                f.Frames(1);
            }
        }

        // Draws into a screen-sized target and returns the pixels.
        static Color[] Shot(Action draw)
        {
            GraphicsDevice d = RelativityGame.Device;
            using (RenderTarget2D rt = new RenderTarget2D(d, 1280, 720, false, SurfaceFormat.Color, DepthFormat.Depth24))
            {
                d.SetRenderTarget(rt);
                d.Clear(Color.Black);
                draw();
                d.SetRenderTarget(null);
                Color[] px = new Color[1280 * 720];
                rt.GetData(px);
                return px;
            }
        }

        // Lit pixels of one particle system within r pixels of where a world point shows.
        static int Lit(ParticleSystem system, Object near, int r)
        {
            Color[] px = Shot(() => system.Render(new GameTime()));
            Vector3 at = RelativityGame.Device.Viewport.Project(new Vector3(near.Position.X, near.Height, near.Position.Y),
                RelativityGame.Camera.CameraProjectionMatrix, RelativityGame.Camera.CameraViewMatrix, Matrix.Identity);
            int n = 0;
            for (int y = Math.Max(0, (int)at.Y - r); y < Math.Min(720, (int)at.Y + r); y++)
                for (int x = Math.Max(0, (int)at.X - r); x < Math.Min(1280, (int)at.X + r); x++)
                    if (px[y * 1280 + x].R + px[y * 1280 + x].G + px[y * 1280 + x].B > 30)
                        n++;
            return n;
        }

        static float VoiceTimer(int voice)
        {
            return ((float[])typeof(SoundManager).GetField("voiceTimers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(RelativityGame.SoundManager))[voice];
        }

        // Button: the briefing's A button takes no press while its timer runs, then
        // reaches the screen's handler, which closes the briefing and hands over to the controller.
        [Fact]
        public void BriefingButtonTakesAOnlyAfterItsTimerAndReachesItsHandler()
        {
            StartMapPopup brief = StartLevel(1);
            f.Press(Keys.A);
            Assert.Same(brief, Main.InventedPopup);
            Assert.True(Until(() => brief.ButtonList.Timer <= 0, 600));
            f.Press(Keys.A);
            Assert.Null(Main.InventedPopup);
            Assert.Equal(0, Main.Flags & RelativityScreen.Flag_Paused);
            Assert.NotEqual(0, Main.Flags & RelativityScreen.Flag_SkipFrameAPress); // CampaignController.DoCloseInventPopup ran
        }

        // GamePadHelper: the arrow keys move the main menu past the items trial mode hides
        // (Load Game and Single Match).
        [Fact]
        public void ArrowKeysSkipTheMainMenuItemsTrialModeHides()
        {
            RelativityGame.TheGame.GotoFrontEnd();
            FieldInfo selected = typeof(FrontEndScreen).GetField("currentSelected", BindingFlags.NonPublic | BindingFlags.Instance);
            Func<int> sel = () => (int)selected.GetValue(RelativityGame.FrontScreen);
            // the menu takes one move per quarter second
            Action<Keys> key = k => { f.Frames(20); f.Press(k); };
            for (int i = 0; i < 10 && sel() != 3; i++)
                key(Keys.Down);
            Assert.Equal(3, sel()); // New Campaign
            key(Keys.Down);
            Assert.Equal(6, sel()); // Help
            key(Keys.Up);
            Assert.Equal(3, sel());
        }

        // ObjectLink: after saving and loading, the controlled ship, each planet's star
        // and the planets the sides own point at the loaded objects.
        [Fact]
        public void SavedAndLoadedGameKeepsTheLinksBetweenObjects()
        {
            PlayLevel(2);
            Planet home = RelativityGame.Gods[0].Planets[0];
            Ship ship = home.DockedListHead;
            Main.LaunchShip(ship);
            f.Press(Keys.Up); // leaves the planet
            Assert.Null(ship.DockedWith);
            RelativityGame.TheGame.SelectDevice();
            Assert.True(RelativityGame.DoSaveGame(RelativityGame.StorageDevice, 7));
            string enemyName = RelativityGame.Gods[1].Planets[0].Name;

            Assert.True(RelativityGame.DoLoadGame(RelativityGame.StorageDevice, 7, false));
            f.Frames(3);
            Ship loaded = Main.ControlledShip;
            Assert.NotNull(loaded);
            Assert.NotSame(ship, loaded);
            Assert.Equal(ship.Name, loaded.Name);
            Assert.Equal(ship.ObjIndex, loaded.ObjIndex);
            Planet loadedHome = RelativityGame.Gods[0].Planets[0];
            Assert.NotSame(home, loadedHome);
            Assert.Equal(home.Name, loadedHome.Name);
            Assert.Equal(enemyName, RelativityGame.Gods[1].Planets[0].Name);
            int planets = 0;
            for (Object ob = Main.CurrentGalaxy.HeavyObjectListHead; ob != null; ob = ob.Next)
            {
                Planet p = ob as Planet;
                if (p == null)
                    continue;
                planets++;
                Assert.NotNull(p.PlanetStar.AsStar());
                Assert.Same(p.PlanetStar.Object, Main.CurrentGalaxy.FindObject(p.PlanetStar.Index));
                Assert.Same(p.PlanetStar.Object, p.Orbits.Object);
            }
            Assert.True(planets > 1);
        }

        // God: each owned planet shows its side's colour on the map and the screen; a
        // planet the Squishians take turns to theirs.
        [Fact]
        public void OwnedPlanetsShowTheirSidesColour()
        {
            PlayLevel(2);
            Planet mine = RelativityGame.Gods[0].Planets[0];
            Planet theirs = RelativityGame.Gods[1].Planets[0];
            Assert.Equal(RelativityGame.Gods[0].MapColour, mine.GetMapColor());
            Assert.Equal(RelativityGame.Gods[1].MapColour, theirs.GetMapColor());
            Assert.NotEqual(mine.GetMapColor(), theirs.GetMapColor());

            Color[] px = Shot(() => Main.Draw(new GameTime()));
            Assert.Contains(px, c => c.G > c.R + 100 && c.G > c.B + 100);   // the player's green
            Assert.Contains(px, c => c.R > c.G + 100 && c.B > c.G + 100);   // the Squishians' magenta

            Planet taken = null;
            for (Object ob = Main.CurrentGalaxy.HeavyObjectListHead; ob != null && taken == null; ob = ob.Next)
                if (ob is Planet && ob.OwnerGod < 0)
                    taken = (Planet)ob;
            taken.SetSquishianPlanet();
            Assert.Equal(1, taken.OwnerGod);
            Assert.Equal(RelativityGame.Gods[1].MapColour, taken.GetMapColor());
        }

        // ParticleSystem: an explosion, a ship's engine fire and the sparkles over a
        // planet that can be settled draw where they happen.
        [Fact]
        public void ExplosionsEngineFireAndSparklesDrawInGame()
        {
            PlayLevel(1);
            Planet free = null;
            for (Object ob = Main.CurrentGalaxy.HeavyObjectListHead; ob != null && free == null; ob = ob.Next)
                if (ob is Planet && ob.OwnerGod < 0 && ((Planet)ob).HabitableLevel <= RelativityGame.Gods[0].TerraformLevel)
                    free = (Planet)ob;
            LookAt(free, 20);
            Assert.True(Lit(RelativityGame.HabitableParticles, free, 60) > 0);

            Ship ship = RelativityGame.Gods[0].Planets[0].DockedListHead;
            Main.LaunchShip(ship);
            f.Frames(20);
            int still = Lit(RelativityGame.BoosterParticles, ship, 40);
            for (int i = 0; i < 5; i++)
                f.Press(Keys.Up);
            Assert.True(Lit(RelativityGame.BoosterParticles, ship, 40) > still);

            Assert.Equal(0, Lit(RelativityGame.ExplosionParticles, ship, 80));
            ship.Destroy(true);
            f.Frames(2);
            Assert.True(Lit(RelativityGame.ExplosionParticles, ship, 80) > 0);
        }

        // A finished invention asks for the "invented" voice (and shows its first-time text).
        [Fact]
        public void FinishedInventionRequestsTheInventedVoice()
        {
            PlayLevel(1);
            Main.PlanetSelected(RelativityGame.Gods[0].Planets[0], Messenger.SELECT_PLANET_CONFIRM);
            f.Press(Keys.Up);
            Assert.IsType<InventionSelectionPopup>(Main.CentralWheelMenu.NextPopup);
            f.Press(Keys.A); // the first A after the briefing is skipped (Flag_SkipFrameAPress)
            f.Press(Keys.A);
            FlowController c = RelativityGame.CurrentFlowController;
            int idx = Array.FindIndex(c.InventionFlags, fl => (fl & FlowController.InventionFlags_Queued) != 0);
            Assert.True(idx >= 0);
            f.Press(Keys.B);
            f.Press(Keys.B);
            try
            {
                RelativityGame.BuildModifier = 1e7f;
                Assert.True(Until(() => (c.InventionFlags[idx] & FlowController.InventionFlags_Invented) != 0, 10));
            }
            finally
            {
                RelativityGame.BuildModifier = 1f;
            }
            Assert.True(VoiceTimer(SoundManager.VOICE_INVENTED) > 3.5f);
            Assert.NotNull(Main.InventedPopup);
        }

        // Exactly the owned planets are selectable; A on one opens its side's wheel, and a
        // planet left empty can no longer be picked.
        [Fact]
        public void OnlyOwnedPlanetsAreSelectableAndAOpensTheirSidesWheel()
        {
            PlayLevel(2);
            for (Object ob = Main.CurrentGalaxy.HeavyObjectListHead; ob != null; ob = ob.Next)
                if (ob is Planet || ob is Star)
                    Assert.Equal(ob is Planet && ob.OwnerGod >= 0, (ob.ObjectFlags & Object.ObjFlag_Selectable) != 0);

            Planet theirs = RelativityGame.Gods[1].Planets[0];
            LookAt(theirs, 2);
            Assert.Same(theirs, Main.LookAtObject.Object);
            f.Press(Keys.A); // the first A after the briefing is skipped (Flag_SkipFrameAPress)
            f.Press(Keys.A);
            Assert.IsType<SquishCentralPopup>(Main.CentralWheelMenu);
            f.Press(Keys.B);
            Assert.Null(Main.CentralWheelMenu);

            Planet mine = RelativityGame.Gods[0].Planets[0];
            LookAt(mine, 2);
            f.Press(Keys.A);
            Assert.IsType<CentralWheelPopup>(Main.CentralWheelMenu);
            f.Press(Keys.B);

            theirs.SetUninhabitedPlanet();
            Assert.Equal(0, theirs.ObjectFlags & Object.ObjFlag_Selectable);
            LookAt(theirs, 2);
            Assert.NotSame(theirs, Main.LookAtObject.Object);
        }

        // X opens the planet navigator and B closes it, A there opens the planet's wheel;
        // the ships menu opens from the wheel, moves with the arrows and closes on B.
        [Fact]
        public void PlanetNavigatorAndShipsMenuOpenAndCloseOnTheMenuButtons()
        {
            PlayLevel(1);
            f.Press(Keys.X);
            Assert.IsType<PlanetSelectionPopup>(Main.PopupListHead);
            f.Press(Keys.B);
            Assert.Null(Main.PopupListHead);
            Assert.Equal(0, Main.Flags & (RelativityScreen.Flag_LockLookAt | RelativityScreen.Flag_BlockSelection));

            // a second planet of ours, highlighted last in the list, is lost: A takes the one left
            Planet home = RelativityGame.Gods[0].Planets[0];
            for (Object ob = Main.CurrentGalaxy.HeavyObjectListHead; ob != null; ob = ob.Next)
                if (ob is Planet p && p.OwnerGod < 0) { p.SetPlayerPlanet(); break; }
            f.Press(Keys.X);
            f.Press(Keys.Down);
            PlanetSelectionPopup navigator = Assert.IsType<PlanetSelectionPopup>(Main.PopupListHead);
            Assert.Equal(1, navigator.CurrentSelected);
            RelativityGame.Gods[0].Planets[1].SetUninhabitedPlanet();
            f.Frames(1);
            f.Press(Keys.A);
            Assert.Null(Main.PopupListHead);
            Popup wheel = Assert.IsType<CentralWheelPopup>(Main.CentralWheelMenu);
            Assert.Same(home, Main.LookAtObject.Object);

            f.Press(Keys.Left);
            ShipSelectionPopup ships = Assert.IsType<ShipSelectionPopup>(wheel.NextPopup);
            f.Press(Keys.Down);
            Assert.Equal(1, ships.CurrentSelected);
            // the last ship sent off to defend leaves the list, and the highlight moves to the ship left
            f.Press(Keys.Y);
            f.Press(Keys.Down);
            f.Frames(13);
            f.Press(Keys.Down);
            f.Press(Keys.A);
            Assert.True(Until(() => ships.NumSelections == 1, 60));
            Assert.Equal(0, ships.CurrentSelected);
            f.Press(Keys.B);
            Assert.Null(wheel.NextPopup);
            Assert.Same(wheel, Main.CentralWheelMenu);
            f.Press(Keys.B);
            Assert.Null(Main.CentralWheelMenu);
        }
    }
}
