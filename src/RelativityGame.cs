/*
 * The game: creates the screens, the sound manager, the galaxy, the gods and the particle systems,
 * loads the shared fonts and textures, and runs the current screen. It also holds the flow methods
 * that switch between the press-start screen, the front end and the game modes (menus after the
 * front end are popups on MainScreen), the options and save game files, and the invention and
 * build tables. The in-game services (physics callbacks, render helpers) are in
 * RelativityGameServices.cs.
 */
using System;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Relativity
{
    public partial class RelativityGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// The back buffer asked for in the constructor; its 1280 by 720 viewport supplies the 16:9
        /// aspect ratio that LoadContent passes to the camera projection.
        /// </summary>
        public const int SCREEN_X = 1280;
        public const int SCREEN_Y = 720;

        public const float MIN_POP_LAUNCH = 110f;
        public const float SOUND_EFFECT_VOLUME = 0.2f;
        public const float STARTING_LOUD_VOLUME = 0.6f;
        /// <summary>
        /// Every building entry in CreateTables takes this time; the colony ship's 20000 is half of
        /// it, and the weapons use their own times.
        /// </summary>
        public const float BUILD_TIME = 40000f;
        public const int MAX_PLAYER_DEFENCE_DRONES = 5;

        public const float POWER_MAX_RANGE = 250f;
        public const float POWER_MAX_RANGE_CHECK_RADIUS = 120f;
        public const float SPACETIMEWAVE_INCHECKRADIUS_DEFAULT = 60f;
        public const float WAVE_DEFLECTDISTANCE = 20f;
        /// <summary>
        /// Worked out as 60 - 20 = 40, the span between the deflect distance and the default
        /// in-check radius.
        /// </summary>
        public const float WAVE_DEFLECTDISTANCERANGE = SPACETIMEWAVE_INCHECKRADIUS_DEFAULT - WAVE_DEFLECTDISTANCE;
        public const float WAVE_DAMPMULTIPLIERMAX = 0.5f;
        public const float WAVE_DAMPMULTIPLIERMIN = 0.2f;

        // debug switches
        public static bool DEV_SETUP = false;
        public static bool SOUND_OFF = false;
        public static bool QUICK_WIN = false;
        public static bool QUICK_DEATH = false;
        public static bool RESET_OPTIONS = false;
        public static bool SINGLEMATCH_FORCE = false;

        /// <summary>
        /// Both popup colours share the same RGB and differ only in alpha, 200 against 90, so the
        /// secondary one is the more see-through.
        /// </summary>
        public static readonly Color POPUP_COLOR = new Color(20, 40, 110, 200);
        public static readonly Color SECONDARY_POPUP_COLOR = new Color(20, 40, 110, 90);
        public static readonly Color BORDER_COLOR = new Color(100, 58, 250, 230);

        public enum SelectionFlags { None = 0, UserInitiated = 1 }

        /// <summary>
        /// These statics are filled once, TheGame in the constructor and most of the rest in
        /// LoadContent, so static methods such as DoSaveGame and DoLoadGame reach the game and its
        /// screens through them.
        /// </summary>
        public static RelativityGame TheGame;
        public static RelativityScreen MainScreen;
        public static FrontEndScreen FrontScreen;
        public static PressStartScreen StartScreen;
        public static SoundManager SoundManager;
        /// <summary>
        /// Null while no game mode runs, as after GotoFrontEnd; Update then runs neither a flow
        /// controller nor the gods.
        /// </summary>
        public static FlowController CurrentFlowController;
        /// <summary>
        /// Replaced as a whole by ResetGods, so code that keeps a God from before a Reset or a load
        /// holds an object that no longer updates.
        /// </summary>
        public static God[] Gods;
        public static Galaxy[] Galaxies;
        public static Camera Camera;
        public static Random GeneralRandom = new Random();
        public static PlayerIndex ControllerIdx = PlayerIndex.One;
        public static ContentManager ContentManager;
        public static GraphicsDevice Device;
        public static StorageDevice StorageDevice;
        /// <summary>
        /// Five values in file order; LoadOptions clamps indices 0 to 2 to 1..11, index 3 to 1..2
        /// and index 4 to 0..10, so a stored 15 at index 0 becomes 11.
        /// </summary>
        public static int[] Options = new int[] { 9, 9, 9, 1, 0 };
        /// <summary>
        /// Not touched by Reset, so a value set for a mode stays through new levels.
        /// </summary>
        public static float BuildModifier = 1f;
        /// <summary>
        /// Polled at the start of each Update, which is how code without the game instance asks it
        /// to quit.
        /// </summary>
        public static bool RequestExit = false;

        /// <summary>
        /// Filled by CreateTables from the constructor, indexed by id; an id outside the array
        /// would throw while the game is still being built.
        /// </summary>
        public static Invention[] Inventions = new Invention[Invention.NumInventions];
        public static Build[] Builds = new Build[Build.NumBuilds];

        public static ParticleSystem BoosterParticles;
        public static ParticleSystem ExplosionParticles;
        public static ParticleSystem HabitableParticles;

        public static SpriteFont FontVedana14, FontVedana18, FontVedana22, FontVedana30;
        public static Texture2D Background, White, DotImage, MapCircle, CameraHud, CentralWheel, SquishCentral;
        public static Texture2D ControllerPicture, LaserImage, LaunchArrowImage;
        public static Texture2D FrontEndBackground, FrontEndBlank, PressStart, BlackImage, GalaxiesPic, FlagImage, YouAreHere;
        public static Texture2D AButtonS, BButtonS, XButtonS, YButtonS, StartButtonS, AMore, YLess, ALaunchButton, YAutoButton;
        public static Texture2D[] IconImages = new Texture2D[5];
        /// <summary>
        /// Sized by the build count, so LoadContent loads one Buildings/BuildingN texture per build
        /// id, starting at Building0.
        /// </summary>
        public static Texture2D[] BuildingsImages = new Texture2D[Build.NumBuilds];
        public static Texture2D[] HappyImages = new Texture2D[6];

        public NameGenerator NameGenerator = new NameGenerator();
        /// <summary>
        /// Written to save games, with null stored as an empty line; DoLoadGame treats that empty
        /// line as no AI file, and Reset clears it.
        /// </summary>
        public string AIFileName;
        /// <summary>
        /// A one-shot request: GotoFrontEnd clears it and runs the front-end logo only when it was
        /// set.
        /// </summary>
        public bool bRunLogo;

        GraphicsDeviceManager graphics;
        /// <summary>
        /// The one screen that gets Update and Draw each frame; the flow methods switch it.
        /// </summary>
        Screen currentScreen;

        public RelativityGame()
        {
            // Set before anything else so the statics can reach this instance as soon as
            // construction starts.
            TheGame = this;
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = SCREEN_X;
            graphics.PreferredBackBufferHeight = SCREEN_Y;
            // sounds are "Content/Sounds/..", particles "content/particles/..", text files "content/.."
            Content.RootDirectory = "";
            // Relative paths, such as the ones under the empty content root, then resolve from the
            // application folder and not from whatever folder the process started in.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            // The tables are static and fill here, so they are ready before LoadContent and before
            // any screen reads them.
            CreateTables();
        }

        protected override void LoadContent()
        {
            Device = GraphicsDevice;
            // A second content manager rooted at "content" loads the fonts and textures; the
            // particle systems below take the game's own Content, whose root is empty.
            ContentManager = new ContentManager(Services, "content");

            FontVedana14 = ContentManager.Load<SpriteFont>("Fonts/FontVedana14");
            FontVedana18 = ContentManager.Load<SpriteFont>("Fonts/FontVedana18");
            FontVedana22 = ContentManager.Load<SpriteFont>("Fonts/FontVedana22");
            FontVedana30 = ContentManager.Load<SpriteFont>("Fonts/FontVedana30");
            Background = ContentManager.Load<Texture2D>("UI/Background");
            White = ContentManager.Load<Texture2D>("UI/White");
            DotImage = ContentManager.Load<Texture2D>("UI/DotImage");
            MapCircle = ContentManager.Load<Texture2D>("UI/MapCircle");
            CameraHud = ContentManager.Load<Texture2D>("UI/CameraHud");
            CentralWheel = ContentManager.Load<Texture2D>("UI/CentralWheel");
            SquishCentral = ContentManager.Load<Texture2D>("UI/SquishCentral");
            ControllerPicture = ContentManager.Load<Texture2D>("UI/ControllerPicture");
            LaserImage = ContentManager.Load<Texture2D>("UI/LaserImage");
            LaunchArrowImage = ContentManager.Load<Texture2D>("UI/LaunchArrowImage");
            BlackImage = ContentManager.Load<Texture2D>("UI/BlackImage");
            FrontEndBackground = ContentManager.Load<Texture2D>("FrontMenu/FrontEndBackground");
            FrontEndBlank = ContentManager.Load<Texture2D>("FrontMenu/FrontEndBlank");
            PressStart = ContentManager.Load<Texture2D>("FrontMenu/PressStart");
            GalaxiesPic = ContentManager.Load<Texture2D>("Campaign/GalaxiesPic");
            FlagImage = ContentManager.Load<Texture2D>("Campaign/FlagImage");
            YouAreHere = ContentManager.Load<Texture2D>("Campaign/YouAreHere");
            AButtonS = ContentManager.Load<Texture2D>("Buttons/AButtonS");
            BButtonS = ContentManager.Load<Texture2D>("Buttons/BButtonS");
            XButtonS = ContentManager.Load<Texture2D>("Buttons/XButtonS");
            YButtonS = ContentManager.Load<Texture2D>("Buttons/YButtonS");
            StartButtonS = ContentManager.Load<Texture2D>("Buttons/StartButtonS");
            AMore = ContentManager.Load<Texture2D>("Buttons/AMore");
            YLess = ContentManager.Load<Texture2D>("Buttons/YLess");
            ALaunchButton = ContentManager.Load<Texture2D>("Buttons/ALaunchButton");
            YAutoButton = ContentManager.Load<Texture2D>("Buttons/YAutoButton");
            // IconImages holds five entries, so this loads UI/Icon0 to UI/Icon4; the HappyImages
            // loop below loads UI/Happy0 to UI/Happy5 the same way.
            for (int i = 0; i < IconImages.Length; i++)
                IconImages[i] = ContentManager.Load<Texture2D>("UI/Icon" + i);
            for (int i = 0; i < BuildingsImages.Length; i++)
                BuildingsImages[i] = ContentManager.Load<Texture2D>("Buildings/Building" + i);
            for (int i = 0; i < HappyImages.Length; i++)
                HappyImages[i] = ContentManager.Load<Texture2D>("UI/Happy" + i);

            // Uses a 45 degree field of view, the viewport aspect ratio and clip planes at 1 and
            // 10000; anything farther than 10000 from the camera is not drawn.
            Camera = new Camera();
            Camera.CameraViewMatrix = Matrix.CreateLookAt(Camera.CameraPosition, Camera.CameraLookAt, Vector3.Up);
            Camera.CameraProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45.0f), Device.Viewport.AspectRatio, 1.0f, 10000.0f);

            // The galaxy and the gods must exist before MainScreen is built and pointed at
            // Galaxies[0] below.
            Galaxies = new Galaxy[] { new Galaxy() };
            ResetGods();

            // Loaded before the screens, since the last step of LoadContent starts the background
            // music through it.
            SoundManager = new SoundManager();
            SoundManager.LoadContent();

            BoosterParticles = new FireBoosterParticleSystem(this, Content);
            ExplosionParticles = new FireParticleSystem(this, Content);
            HabitableParticles = new HabitableParticleSystem(this, Content);
            // Each particle system is initialised by hand here, as they are updated directly in
            // Update.
            BoosterParticles.Initialize();
            ExplosionParticles.Initialize();
            HabitableParticles.Initialize();

            // Init and LoadRelativityContent run before CurrentGalaxy is set; all three screens
            // are built now, and only the press-start one is shown first.
            MainScreen = new RelativityScreen(this);
            MainScreen.Init();
            MainScreen.LoadRelativityContent();
            MainScreen.CurrentGalaxy = Galaxies[0];

            FrontScreen = new FrontEndScreen(this);
            FrontScreen.LoadContent();

            StartScreen = new PressStartScreen(this);
            StartScreen.LoadContent();
            // false selects the normal start-up run of the logo; FinishCampaign passes true for
            // the campaign-complete slideshow.
            StartScreen.RunLogo(false);
            currentScreen = StartScreen;

            SoundManager.PlayBackground(1, 2.0f, STARTING_LOUD_VOLUME);
        }

        protected override void Update(GameTime gameTime)
        {
            // Exit is requested, but the rest of this Update still runs.
            if (RequestExit)
                Exit();

            SoundManager.Update(gameTime);
            // The screen updates before the flow controller and the gods, so within a frame they
            // see its input and popup changes.
            currentScreen.Update(gameTime, this);

            if (currentScreen == MainScreen && CurrentFlowController != null)
            {
                CurrentFlowController.Update(gameTime);
                // While MainScreen is paused, as under the load menu's pause popup, the gods are
                // frozen but the flow controller still updates.
                if ((MainScreen.Flags & RelativityScreen.Flag_Paused) == 0)
                    foreach (God god in Gods)
                        god.Update(gameTime);
            }

            // The particles update on every screen, not just on MainScreen.
            BoosterParticles.Update(gameTime);
            ExplosionParticles.Update(gameTime);
            HabitableParticles.Update(gameTime);

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            // Only the current screen draws, on a black clear.
            GraphicsDevice.Clear(Color.Black);
            currentScreen.Draw(gameTime);
            base.Draw(gameTime);
        }

        #region Flow
        /// <summary>
        /// Leave whatever runs on MainScreen and show the main menu, re-armed for a new selection.
        /// </summary>
        public void GotoFrontEnd()
        {
            // Clearing the controller first stops Update from running the flow and the gods at
            // once; the galaxy's sounds stop before Empty removes their objects.
            CurrentFlowController = null;
            Galaxies[0].StopAllSounds();
            Galaxies[0].Empty();
            SoundManager.StopCommentry();
            MainScreen.CentralWheelMenu = null;
            MainScreen.Reset();
            MainScreen.EmptyPopupList();
            MainScreen.PausePopup = null;
            // only MainScreen updates the battle loop, so silence it here
            SoundManager.NearestBattle = 10000;
            SoundManager.UpdateBattleNoise();

            // The front end restarts its fade-in and picks up MainScreen's background fade, so the
            // background does not jump when the screen switches.
            FrontScreen.fadeLevel = 0;
            FrontScreen.fadeOutLevel = 1000;
            FrontScreen.backgroundfadeLevel = MainScreen.BackgroundfadeLevel;
            FrontScreen.bFromStart = false;
            if (bRunLogo)
            {
                bRunLogo = false;
                FrontScreen.RunLogo();
            }
            // The screen switches here, which is why FinishCampaign can override it right after
            // this call.
            currentScreen = FrontScreen;
            SoundManager.PlayBackground(1, 2.0f, STARTING_LOUD_VOLUME);
        }

        /// <summary>
        /// Back to the press-start screen through the campaign-complete slideshow.
        /// </summary>
        public void FinishCampaign()
        {
            // GotoFrontEnd clears the world and sound first; the press-start screen then replaces
            // the front end as the current screen.
            GotoFrontEnd();
            StartScreen.fadeOutLevel = 1000;
            StartScreen.backgroundfadeLevel = 0;
            StartScreen.RunLogo(true);
            currentScreen = StartScreen;
        }

        public void SelectDevice()
        {
            // OpenSettings needs this device, so the options can only load after a device is
            // picked; the loaded values then feed the volume change.
            IAsyncResult result = Guide.BeginShowStorageDeviceSelector(ControllerIdx, null, null);
            StorageDevice = Guide.EndShowStorageDeviceSelector(result);
            LoadOptions();
            SoundManager.ChangeVolume(STARTING_LOUD_VOLUME);
        }

        // a front-end menu: an empty world with the menu popups on MainScreen
        private void StartMenu()
        {
            // MainScreen.Reset comes only on the menu path; the game-mode starters below call
            // StartGameScreen alone and leave the world to their controllers.
            MainScreen.Reset();
            StartGameScreen();
        }

        private void StartGameScreen()
        {
            // The popups and the pause popup are cleared, and the front end's background fade
            // carries over, before MainScreen becomes the current screen.
            MainScreen.EmptyPopupList();
            MainScreen.PausePopup = null;
            MainScreen.BackgroundfadeLevel = FrontScreen.backgroundfadeLevel;
            currentScreen = MainScreen;
        }

        public void StartPreview()
        {
            StartGameScreen();
            // The controller is set after the screen switch, so Update runs it from the next frame
            // on MainScreen.
            CurrentFlowController = new PreviewController();
        }

        public void StartIntroduction()
        {
            StartGameScreen();
            CurrentFlowController = new IntroductionController();
        }

        public void StartTutorial()
        {
            StartGameScreen();
            IntroductionController ic = new IntroductionController();
            CurrentFlowController = ic;
            // SetTutorial is called after the controller is current, so whatever it does runs
            // against the active controller.
            ic.SetTutorial();
        }

        public CampaignController StartCampaign()
        {
            StartGameScreen();
            CampaignController c = new CampaignController();
            // The controller is returned so MoveOnToCampaign can fill in its data before it first
            // updates.
            CurrentFlowController = c;
            return c;
        }

        public void StartSingleMatch(int[] parameters)
        {
            StartGameScreen();
            CurrentFlowController = new SingleMatchController(parameters);
        }

        public void MoveOnToCampaign()
        {
            // Captured before StartCampaign, which replaces CurrentFlowController and would lose
            // the tutorial's records.
            FlowController tutorial = CurrentFlowController;
            MainScreen.PausePopup = null;
            // The pause flag is cleared, or the gods would stay frozen under the new campaign.
            MainScreen.Flags &= ~RelativityScreen.Flag_Paused;
            CampaignController c = StartCampaign();
            // what the tutorial already showed is not shown again
            for (int i = 0; i < Invention.NumInventions; i++)
                c.InventionInventedBefore[i] = tutorial.InventionInventedBefore[i];
            for (int i = 0; i < Build.NumBuilds; i++)
                c.BuildingBuiltBefore[i] = tutorial.BuildingBuiltBefore[i];
        }

        public void LoadGame()
        {
            // The world is reset and the front-end controller is left as it is; the popup runs the
            // load list.
            StartMenu();
            // the load menu only gets Update through the pause popup
            PauseMenuPopup p = new PauseMenuPopup(false, false, PauseMenuPopup.FROM_NORMAL_LEVEL);
            p.Load(true);
            MainScreen.PausePopup = p;
            // Without the pause flag MainScreen would not route Update to the PausePopup.
            MainScreen.Flags |= RelativityScreen.Flag_Paused;
        }

        public void PlayMatch()
        {
            StartMenu();
            // PlayMatch, RunHelp and GotoOptions follow the same pattern: an empty world on
            // MainScreen with one menu popup on top.
            MainScreen.AddPopup(new PlayMatchPopup());
        }

        public void RunHelp()
        {
            StartMenu();
            MainScreen.AddPopup(new HelpMenuPopup(true));
        }

        public void GotoOptions()
        {
            StartMenu();
            MainScreen.AddPopup(new OptionsPopup());
        }

        /// <summary>
        /// There is no marketplace: the game stays in trial mode. From the front end this only
        /// re-arms the menu.
        /// </summary>
        public void Purchase()
        {
            // On any other screen this does nothing.
            if (currentScreen == FrontScreen)
                GotoFrontEnd();
        }

        /// <summary>
        /// Wipe the world for a new level; the flow controller and BuildModifier stay.
        /// </summary>
        public void Reset()
        {
            // Empty comes before ResetGods, then the screen is cleared and pointed back at
            // Galaxies[0]; DoLoadGame calls this after making the new controller current.
            Galaxies[0].Empty();
            ResetGods();
            MainScreen.CentralWheelMenu = null;
            MainScreen.Reset();
            MainScreen.EmptyPopupList();
            MainScreen.PausePopup = null;
            MainScreen.CurrentGalaxy = Galaxies[0];
            AIFileName = null;
        }

        public void ResetGods()
        {
            // Index 0 is the Player and index 1 the Squishian; DoLoadGame casts
            // Gods[Planet.GOD_SQUISHIANS] to Squishian, so that constant has to pick the Squishian
            // slot.
            Gods = new God[] { new Player(), new Squishian() };
        }
        #endregion

        #region Options
        private static StorageContainer OpenSettings()
        {
            // Depends on StorageDevice having been set by SelectDevice; all the options and
            // match-parameter files share this "Settings" container.
            return StorageDevice.OpenContainer("Settings");
        }

        public void SaveOptions()
        {
            SaveInts("options.txt", Options);
        }

        public void LoadOptions()
        {
            // On a null result the current Options are kept; otherwise each value is clamped to
            // its range, so a hand-edited file cannot push an option out of bounds.
            int[] o = LoadInts("options.txt", Options.Length);
            if (o == null)
                return;
            for (int i = 0; i < 3; i++)
                Options[i] = Math.Clamp(o[i], 1, 11);
            Options[3] = Math.Clamp(o[3], 1, 2);
            Options[4] = Math.Clamp(o[4], 0, 10);
        }

        public void SaveSingleParamters(int[] parameters)
        {
            SaveInts("singlematch.txt", parameters);
        }

        public void LoadSingleParameters(int[] parameters)
        {
            // The caller's array is filled in place only on success, so its defaults stay when no
            // file is read.
            int[] p = LoadInts("singlematch.txt", parameters.Length);
            if (p != null)
                p.CopyTo(parameters, 0);
        }

        private static void SaveInts(string name, int[] values)
        {
            try
            {
                // Each value goes on its own line in invariant culture; any exception, such as
                // having no storage device, is swallowed, so a failed save changes nothing and
                // reports nothing.
                StorageContainer container = OpenSettings();
                using (StreamWriter sw = new StreamWriter(Path.Combine(container.Path, name)))
                {
                    foreach (int v in values)
                        Write(sw, v);
                }
                container.Dispose();
            }
            catch
            {
            }
        }

        // null when there is no complete file
        private static int[] LoadInts(string name, int count)
        {
            try
            {
                // Reads exactly count lines and leaves any extra lines unread; a parse or IO
                // failure returns null and skips the Dispose below.
                StorageContainer container = OpenSettings();
                int[] values = new int[count];
                using (StreamReader sr = new StreamReader(Path.Combine(container.Path, name)))
                {
                    for (int i = 0; i < count; i++)
                        values[i] = Convert.ToInt32(sr.ReadLine(), CultureInfo.InvariantCulture);
                }
                container.Dispose();
                return values;
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region Save games
        private static string SaveGamePath(StorageDevice device, int slot)
        {
            // The container is opened only to build the path and is closed before the file is
            // used; slot 2, for example, gives savegame2.sav.
            StorageContainer container = device.OpenContainer("SaveGames");
            string path = Path.Combine(container.Path, "savegame" + slot + ".sav");
            container.Dispose();
            return path;
        }

        public static bool DoSaveGame(StorageDevice device, int slot)
        {
            try
            {
                // Layout: the info line, the flow type, where it was started from, the AI file
                // name, the next object index, then the controller, galaxy and screen data;
                // DoLoadGame reads back in this order.
                using (StreamWriter sw = new StreamWriter(SaveGamePath(device, slot)))
                {
                    // first line is what the slot list shows
                    sw.WriteLine(CurrentFlowController.GetSaveInfo());
                    Write(sw, CurrentFlowController.Type);
                    Write(sw, CurrentFlowController.GetFrom());
                    Write(sw, TheGame.AIFileName);
                    // every object index handed out so far is below this one
                    Write(sw, AllocateObjIndex());
                    CurrentFlowController.SaveData(sw);
                    Galaxies[0].SaveData(sw);
                    MainScreen.SaveData(sw);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool DoLoadGame(StorageDevice device, int slot, bool fromMain)
        {
            try
            {
                using (StreamReader sr = new StreamReader(SaveGamePath(device, slot)))
                {
                    // The info line is only for the slot list, so loading skips it.
                    sr.ReadLine();
                    int type = Convert.ToInt32(sr.ReadLine());
                    int from = Convert.ToInt32(sr.ReadLine());
                    string aiFile = sr.ReadLine();
                    int nextIndex = Convert.ToInt32(sr.ReadLine());

                    FlowController controller;
                    // A save made from the preview loads into a PreviewController whatever its
                    // type; anything that is neither intro nor campaign becomes a single match
                    // with zeroed parameters.
                    if (from == PauseMenuPopup.FROM_PREVIEW)
                        controller = new PreviewController();
                    else if (type == FlowController.FlowType_Intro)
                        controller = new IntroductionController();
                    else if (type == FlowController.FlowType_Campaign)
                        controller = new CampaignController();
                    else
                        controller = new SingleMatchController(new int[PlayOneOffPopup.NUM_PARAMS]);

                    // the controller must be current before any planet loads
                    CurrentFlowController = controller;
                    // Reset keeps CurrentFlowController, so the new controller survives while the
                    // world and the gods are rebuilt for the loaded data.
                    TheGame.Reset();
                    controller.LoadData(sr);

                    // The empty line written for a null name means no AI file, and the new
                    // Squishian then keeps its default AI.
                    if (aiFile != "")
                    {
                        TheGame.AIFileName = aiFile;
                        ((Squishian)Gods[Planet.GOD_SQUISHIANS]).LoadAIInfo(aiFile);
                    }

                    // the objects register themselves with the new gods
                    Galaxies[0].LoadData(sr);
                    // Links are fixed only after every object is read, since an object can refer
                    // to one stored later in the file; the controller's links need the galaxy's.
                    Galaxies[0].FixLinks();
                    controller.FixLinks();

                    MainScreen.CurrentGalaxy = Galaxies[0];
                    // The screen's data is last, matching the save order.
                    MainScreen.LoadData(sr);

                    // Moves the counter up to the saved next index: with a counter of 10 and 42
                    // saved, the loop ends when 42 is returned, so the next new object gets 43; a
                    // counter already at or past 42 only steps once.
                    while (AllocateObjIndex() < nextIndex)
                    {
                    }
                }
                // The screen switches only once the whole file has loaded.
                TheGame.currentScreen = MainScreen;
                return true;
            }
            catch
            {
                // On failure, a load from the main game clears the controller, so Update runs
                // neither the flow nor the gods; otherwise the controller is left as it is.
                if (fromMain)
                    CurrentFlowController = null;
                return false;
            }
        }

        public static void Write(StreamWriter sw, int v)
        {
            sw.WriteLine(v.ToString(CultureInfo.InvariantCulture));
        }

        public static void Write(StreamWriter sw, float v)
        {
            // The "R" round-trip format lets ReadFloat get back the exact same float.
            sw.WriteLine(v.ToString("R", CultureInfo.InvariantCulture));
        }

        public static void Write(StreamWriter sw, bool v)
        {
            // Written as True or False.
            sw.WriteLine(v.ToString());
        }

        public static void Write(StreamWriter sw, string v)
        {
            sw.WriteLine(v ?? "");
        }

        public static void Write(StreamWriter sw, Vector2 v)
        {
            // Vectors are written one component per line, X first; ReadVector2 and ReadVector3
            // read them in that order.
            Write(sw, v.X);
            Write(sw, v.Y);
        }

        public static void Write(StreamWriter sw, Vector3 v)
        {
            Write(sw, v.X);
            Write(sw, v.Y);
            Write(sw, v.Z);
        }

        private static float ReadFloat(StreamReader sr)
        {
            // Parsed in invariant culture to match Write, whatever the machine's locale.
            return (float)Convert.ToDouble(sr.ReadLine(), CultureInfo.InvariantCulture);
        }

        public static Vector2 ReadVector2(StreamReader sr)
        {
            // Locals hold the earlier components so each line is read in the order Write stored
            // it.
            float x = ReadFloat(sr);
            return new Vector2(x, ReadFloat(sr));
        }

        public static Vector3 ReadVector3(StreamReader sr)
        {
            float x = ReadFloat(sr);
            float y = ReadFloat(sr);
            return new Vector3(x, y, ReadFloat(sr));
        }
        #endregion

        #region Tables
        private static void AddInvention(int id, string name, string shortName, string description, float time, params int[] preRequisites)
        {
            Invention inv = new Invention();
            inv.Id = id;
            inv.Name = name;
            inv.ShortName = shortName;
            inv.Description = description;
            inv.TimeToInvent = time;
            // NumRequisites follows the params array, so an invention given no prerequisites gets
            // zero; a repeated id overwrites the earlier entry.
            inv.NumRequisites = preRequisites.Length;
            inv.PreRequisiteIds = preRequisites;
            Inventions[id] = inv;
        }

        private static void AddBuild(int id, int type, string name, string shortName, string description, float time)
        {
            Build b = new Build();
            b.Id = id;
            b.Type = type;
            b.Name = name;
            b.ShortName = shortName;
            b.Description = description;
            b.TimeToBuild = time;
            // Stored at its id, so ids must stay within Build.NumBuilds.
            Builds[id] = b;
        }

        // Effects per index are fixed by the code: PlayerPlanet.RecalculateLevels and UpdateBuild,
        // BuildSelectionPopup, HelpInventionsPopup. Ids from Invention.BUILD_ID_START on are builds.
        private static void CreateTables()
        {
            // B plus a build id refers to that build as a prerequisite, so B + 5 is the Temple, B
            // + 6 the Hospital and B + 7 the Defence Laser.
            const int B = Invention.BUILD_ID_START;

            // The three levels of each line take 60000, 120000 and 200000; lasers, terraforming,
            // shields and engines list no prerequisites.
            AddInvention(0, "Lasers Level 1", "Lasers 1", "Ships are armed with lasers.", 60000f);
            AddInvention(1, "Lasers Level 2", "Lasers 2", "Stronger, faster lasers that aim ahead of moving targets.", 120000f);
            AddInvention(2, "Lasers Level 3", "Lasers 3", "The strongest and fastest lasers.", 200000f);
            AddInvention(3, "Terraforming Level 1", "Terraform 1", "Ships can settle planets of habitable level 1.", 60000f);
            AddInvention(4, "Terraforming Level 2", "Terraform 2", "Ships can settle planets of habitable level 2.", 120000f);
            AddInvention(5, "Terraforming Level 3", "Terraform 3", "Ships can settle planets of habitable level 3.", 200000f);
            AddInvention(6, "Ship Shields Level 1", "Shields 1", "Ships get stronger shields.", 60000f);
            AddInvention(7, "Ship Shields Level 2", "Shields 2", "Ships get even stronger shields.", 120000f);
            AddInvention(8, "Ship Shields Level 3", "Shields 3", "The strongest ship shields.", 200000f);
            // Zen 1 needs a Temple, and each later Zen level needs the one before it, so 11 comes
            // after 10, which comes after 9.
            AddInvention(9, "Space/Time Zen 1", "Zen 1", "Understanding of space/time. Planets can build wormholes.", 60000f, B + 5);
            AddInvention(10, "Space/Time Zen 2", "Zen 2", "Deeper understanding of space/time. Planets can build space/time waves.", 120000f, 9);
            AddInvention(11, "Space/Time Zen 3", "Zen 3", "Mastery of space/time. Planets can build space/time bombs.", 200000f, 10);
            AddInvention(12, "Engines Level 1", "Engines 1", "Ships get more fuel and stronger engines.", 60000f);
            AddInvention(13, "Engines Level 2", "Engines 2", "Ships get more fuel and much stronger engines.", 120000f);
            AddInvention(14, "Engines Level 3", "Engines 3", "Ships never run out of fuel.", 200000f);
            // Lifespan follows the same pattern from the Hospital.
            AddInvention(15, "Lifespan Level 1", "Lifespan 1", "The first step to longer-living ship crews.", 60000f, B + 6);
            AddInvention(16, "Lifespan Level 2", "Lifespan 2", "Ship crews live more than twice as long.", 120000f, 15);
            AddInvention(17, "Lifespan Level 3", "Lifespan 3", "Ship crews live almost for ever.", 200000f, 16);
            AddInvention(18, "Planet Defence Level 2", "Defence 2", "Planet defence lasers get stronger.", 120000f, B + 7);
            // Defence 3 lists both Defence 2 and the Defence Laser, so it has two prerequisites.
            AddInvention(19, "Planet Defence Level 3", "Defence 3", "The strongest planet defence.", 200000f, 18, B + 7);

            // Only the ship is Type_Ship, ids 1 to 7 are buildings, and ids 8 to 10 are weapons
            // with their own times.
            AddBuild(0, Build.Type_Ship, "Colony Ship", "Ship", "A ship that carries 100 people to settle or attack a planet.", 20000f);
            AddBuild(1, Build.Type_Building, "Factory", "Factory", "Everything on this planet is built faster.", BUILD_TIME);
            AddBuild(2, Build.Type_Building, "Shield Wall", "Shield Wall", "Fewer people are lost when this planet is attacked.", BUILD_TIME);
            AddBuild(3, Build.Type_Building, "Research Lab", "Research Lab", "Inventions are made faster. The people are happier.", BUILD_TIME);
            AddBuild(4, Build.Type_Building, "Engine Works", "Engine Works", "Ships get stronger engines. The people are happier.", BUILD_TIME);
            AddBuild(5, Build.Type_Building, "Temple", "Temple", "A place to study space/time. The people are happier.", BUILD_TIME);
            AddBuild(6, Build.Type_Building, "Hospital", "Hospital", "A place to study long life. The people are happier.", BUILD_TIME);
            AddBuild(7, Build.Type_Building, "Defence Laser", "Defence", "A laser that shoots at enemy ships near the planet.", BUILD_TIME);
            AddBuild(8, Build.Type_Weapon, "Wormhole", "Wormhole", "A wormhole that moves ships across the galaxy.", 60000f);
            AddBuild(9, Build.Type_Weapon, "Space/Time Wave", "Wave", "A wave in space/time that pushes things away.", 60000f);
            AddBuild(10, Build.Type_Weapon, "Space/Time Bomb", "Bomb", "A ship that explodes into a space/time wave.", 80000f);
        }
        #endregion
    }
}
