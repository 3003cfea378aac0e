using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Relativity
{
	/// <summary>
	/// The screen where the main game gameplay occurs
	/// </summary>
	public class RelativityScreen : Screen
	{
		public const int Flag_RenderContinuum =	1;
		public const int Flag_Paused =			2;
		public const int Flag_PopupTakingInput =4;
		public const int Flag_LockLookAt =		8;
		public const int Flag_BlockSelection =	16;
		public const int Flag_RenderMap =		32;
		public const int Flag_BlockSelectedPull=64;
		public const int Flag_BlockCameraMovement=128;
		public const int Flag_SkipFrameAPress =	256;
		public const int Flag_NoLookDisk =		256;

		/// <summary>
		/// The object to be looked at, the continuum pulls towards the objects 
		/// spacetime value if control is relinquished
		/// </summary>
		protected ObjectLink lookAtObject;
		public ObjectLink LookAtObject { get { return lookAtObject; } set { lookAtObject = value; } }

		protected TextPopup inventedPopup;
		public TextPopup InventedPopup { get { return inventedPopup; } set { inventedPopup = value; } }

		/// <summary>
		/// The object the camera pull is currently applied to
		/// </summary>
		protected ObjectLink cameraPullObject;
		public ObjectLink CameraPullObject { get { return cameraPullObject; } set { cameraPullObject = value; } }

		/// <summary>
		/// Camera will pull towards the object till its within this range.
		/// </summary>
		protected float cameraPullRange;
		public float CameraPullRange { get { return cameraPullRange; } set { cameraPullRange = value; } }

		/// <summary>
		/// Background fade level, draws a white screen over the gameplay with this level, to
		/// make it fade to white for transitioning to other game screens.
		/// </summary>
		protected float backgroundfadeLevel;
		public float BackgroundfadeLevel { get { return backgroundfadeLevel; } set { backgroundfadeLevel = value; } }

		/// <summary>
		/// The continuum that is being rendered
		/// </summary>
		protected Continuum continuum;
		public Continuum Continuum { get { return continuum; } set { continuum = value; } }

		/// <summary>
		/// Everything on the mainscreen has a cameraMovement value that its draw
		/// position is multiplied with to adjust for using a standard camera
		/// (0 values, 1 is max with a quasi lerp slowing towards the end of the camera movement)
		/// </summary>
		protected float cameraMovement;
		public float CameraMovement { get { return cameraMovement; } set { cameraMovement = value; } }

		/// <summary>
		/// Time for cameraMovement to reach 1 after its been 0
		/// (-1 means it won't slow down at the end, each animation can include its own )
		/// </summary>
		protected float cameraFadeInTime;
		public float CameraFadeInTime { get { return cameraFadeInTime; } set { cameraFadeInTime = value; } }

		/// <summary>
		/// Time elapsed so far in the current camera fade in
		/// </summary>
		protected float cameraCurrentFadeInTime;
		public float CameraCurrentFadeInTime { get { return cameraCurrentFadeInTime; } set { cameraCurrentFadeInTime = value; } }

		/// <summary>
		/// If the player is in control of a ship this is the ship being controlled,
		/// this affects the graphics options available for display.
		/// </summary>
		protected ObjectLink controlledShip;

		public Ship ControlledShip
		{
			get { return controlledShip == null? null: controlledShip.AsShip(); }

			set
			{
				controlledShip = new ObjectLink(value);

				if (controlledShip.Object == null)
				{
					cameraPullObject = new ObjectLink(null);

					fuelGauge = null;
					timeGauge = null;

					cameraMovement = 0;
					cameraFadeInTime = 3.0f;
				}
				else
				{
					cameraPullObject = new ObjectLink(value);
					cameraPullRange = 10;

					fuelGauge  = new GaugePopup();
					fuelGauge.Title = "Fuel";
					fuelGauge.Rectangle = new Rectangle(1090, 80, 60, 200);

					timeGauge = new GaugePopup();
					timeGauge.Title = "Time";
					timeGauge.Rectangle = new Rectangle(1000, 80, 60, 200);
				}
			}
		}

		/// <summary>
		/// The galaxy being displayed on this screen
		/// </summary>
		protected Galaxy currentGalaxy;
		public Galaxy CurrentGalaxy { get { return currentGalaxy; } set { currentGalaxy = value; } }

		/// <summary>
		/// RelativityScreen Flags, further described by the member variable description
		/// </summary>
		protected int flags;
		public int Flags { get { return flags; } set { flags = value; } 
		}

		/// <summary>
		/// I don't like the popup implementation, but the old way was much worse,
		/// this is a linked list of popup screens that recieve control and are rendered
		/// in order
		/// </summary>
		protected Popup popupListHead;
		public Popup PopupListHead { get { return popupListHead; } set { popupListHead = value; } }

		/// <summary>
		/// The last popup screen in the linked list
		/// </summary>
		protected Popup popupListTail;
		public Popup PopupListTail { get { return popupListTail; } set { popupListTail = value; } }

		/// <summary>
		/// A popup centred over look at object, the central wheel that displays options
		/// that are more relevant to the lookAtObject
		/// </summary>
		protected Popup centralWheelMenu;
		public Popup CentralWheelMenu { get { return centralWheelMenu; }
			set 
			{
				if (value == null && centralWheelMenu != null && RelativityGame.CurrentFlowController != null) {
					RelativityGame.CurrentFlowController.InventionPopOpen = false;

					RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_RenderMap;
					RelativityGame.MainScreen.Flags &= ~Flag_LockLookAt;
					RelativityGame.MainScreen.Flags &= ~Flag_BlockSelection;
				}

				centralWheelMenu = value;
			}
		}

		/// <summary>
		/// Pause menu, the pause menu shows up when a player presses the start button
		/// </summary>
		protected PauseMenuPopup pausePopup;
		public PauseMenuPopup PausePopup { get { return pausePopup; } set { pausePopup = value; } }

		/// <summary>
		/// The fuel gauge that shows the fuel of the ship the player is controlling
		/// moved into this shortcut here since its useful to close this 
		/// quickly on DeselectShip
		/// </summary>
		protected GaugePopup fuelGauge;
		public GaugePopup FuelGauge { get { return fuelGauge; } set { fuelGauge = value; } }

		/// <summary>
		/// The time gauge that shows time remaining for the ship the player is controlling 
		/// moved into this shortcut here since its useful to close this 
		/// quickly on DeselectShip
		/// </summary>
		protected GaugePopup timeGauge;
		public GaugePopup TimeGauge { get { return timeGauge; } set { timeGauge = value; } }

		/// <summary>
		/// Used for footer popup
		/// </summary>
		protected GalaxyMap galaxyMap = new GalaxyMap();

		/// <summary>
		/// Construct a relativity screen
		/// </summary>
		/// <param name="game"></param>
		public RelativityScreen(Game game)
			: base(game)
		{
			continuum = new Continuum(game);
			backgroundfadeLevel = 0;

			Reset();
		}

		/// <summary>
		/// Reset everything, called when user hits escape etc
		/// </summary>
		public void Reset()
		{
			flags = 0;
			cameraPullRange		= 100;
			LookAtObject		= new ObjectLink(null);
			cameraPullObject	= new ObjectLink(null);
			ControlledShip		= null;
			cameraMovement		= 1;
			cameraFadeInTime	= -1;
			cameraCurrentFadeInTime = 0;
			inventedPopup = null;
			RelativityGame.SoundManager.ResumeCommentry();
			inventedrenderPop = false;
			oneUpdate = false;
		}

		/// <summary>
		/// Used for saving game state
		/// </summary>
		/// <param name="sw"></param>
		public void SaveData(System.IO.StreamWriter sw)
		{
			RelativityGame.Write(sw, flags);

			RelativityGame.Write(sw, lookAtObject.Index);
			RelativityGame.Write(sw, cameraPullObject.Index);
			RelativityGame.Write(sw, controlledShip.Index);
		}

		/// <summary>
		/// Used for loading game state
		/// </summary>
		/// <param name="sr"></param>
		public void LoadData(System.IO.StreamReader sr)
		{
			string text = sr.ReadLine();
			flags = Convert.ToInt32(text);

			text = sr.ReadLine();
			lookAtObject.Index = Convert.ToInt32(text);
			lookAtObject.FixLink();

			text = sr.ReadLine();
			cameraPullObject.Index = Convert.ToInt32(text);
			cameraPullObject.FixLink();

			text = sr.ReadLine();
			controlledShip.Index = Convert.ToInt32(text);
			controlledShip.FixLink();

			if (controlledShip.Object != null)
				ControlledShip = controlledShip.AsShip();
			else
				flags &= ~(RelativityScreen.Flag_BlockSelection | RelativityScreen.Flag_LockLookAt);

			EmptyPopupList();
			CentralWheelMenu = null;
		}

		/// <summary>
		/// The minimum point in world space to draw something
		/// </summary>
		/// <returns></returns>
		public Vector2 DrawMin()
		{
			Vector2 temp = new Vector2(RelativityGame.Camera.CameraLookAt.X - 
				Continuum.LEFT_GRIDSQUARES * continuum.GridSize * 1.1f,
				RelativityGame.Camera.CameraLookAt.Z - 
				Continuum.UP_GRIDSQUARES * continuum.GridSize * 1.3f);
			return temp;
		}

		/// <summary>
		/// The maximum point in world space to draw something.
		/// </summary>
		/// <returns></returns>
		public Vector2 DrawMax()
		{
			Vector2 temp = new Vector2(RelativityGame.Camera.CameraLookAt.X + 
				Continuum.RIGHT_GRIDSQUARES * continuum.GridSize * 1.1f,
				RelativityGame.Camera.CameraLookAt.Z + 
				Continuum.DOWN_GRIDSQUARES * continuum.GridSize * 1.2f);
			return temp;
		}

		/// <summary>
		/// Call before first use
		/// </summary>
		public override void Init()
		{
			continuum.Initialize();
		}

		private ImagePlayer fadeImagePlayer;

		/// <summary>
		/// Do fade in of images for a coupla seconds
		/// </summary>
		public void DoFadeIn()
		{
			fadeImagePlayer = new ImagePlayer("FrontMenu/FadeInPics", this);
			AddPopup(fadeImagePlayer);
			fadeImagePlayer.timer = 1.4f;
            fadeImagePlayer.Update();
		}

        public void DoStarFadeIn()
        {
            fadeImagePlayer = new ImagePlayer("FrontMenu/StarFadeInPics", this);
            AddPopup(fadeImagePlayer);
            fadeImagePlayer.timer = 1.4f;
            fadeImagePlayer.Update();
        }

		/// <summary>
		/// Add an independent popup to be rendered over the game
		/// </summary>
		/// <param name="newPop"></param>
		public void AddPopup(Popup newPop)
		{
			if (popupListHead == null) {
				popupListHead = newPop;
				popupListTail = newPop;
			} else {
				popupListTail.NextPopup = newPop;
				newPop.PreviousPopup = popupListTail;
				popupListTail = newPop;
			}
		}

		/// <summary>
		/// Remove an independent popup from the rendering linked list
		/// </summary>
		/// <param name="remPop"></param>
		public void RemovePopup(Popup remPop)
		{
			if (popupListHead == remPop)
				popupListHead = remPop.NextPopup;
			if (popupListTail == remPop)
				popupListTail = remPop.PreviousPopup;
			if (remPop.NextPopup != null)
				remPop.NextPopup.PreviousPopup = remPop.PreviousPopup;
			if (remPop.PreviousPopup != null)
				remPop.PreviousPopup.NextPopup = remPop.NextPopup;
		}

		/// <summary>
		/// Remove independent popups, also clears the central wheel menu,
		/// and clears up all the blocking flags
		/// </summary>
		public void ClearAllMenus()
		{
			EmptyPopupList();
			CentralWheelMenu = null;
			flags &= ~RelativityScreen.Flag_LockLookAt;
			flags &= ~RelativityScreen.Flag_BlockSelection;
		}

		/// <summary>
		/// Empty the rendering linked list, independent popups will no longer be rendered
		/// </summary>
		public void EmptyPopupList()
		{
			Popup pop = popupListHead;
			Popup tempPop;
			while (pop != null)
			{
				tempPop = pop.NextPopup;
				pop.PreviousPopup = null;
				pop.NextPopup = null;

				pop = tempPop;
			}

			popupListHead = popupListTail = null;
		}

		/// <summary>
		/// Launch a ship from its docked spacetime.
		/// If the player doesnt have enough colonists to launch a ship that
		/// needs them, then this pushes out a warning and no ship is launched.
		/// </summary>
		/// <param name="ship"></param>
		public void LaunchShip(Ship ship)
		{
			PlayerPlanet docked = ship.DockedWith.PlayerPlanet;

			if (ship.ShipType == Ship.ShipType_PlayerShip) {
				if (docked.Population <= RelativityGame.MIN_POP_LAUNCH) {
					RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_NOTENOUGH);
					return;
				}

				docked.Population -= 100;
			}

			ship.Position = ship.DockedWith.Position;
			docked.UpdateShipLevels(ship);

			ship.Launched();
			centralWheelMenu = null;
			ControlledShip = ship;
			RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_BlockSelection;

			RelativityGame.CurrentFlowController.ShipUnderControl(ship);
		}

		/// <summary>
		/// Load content for the game screen
		/// </summary>
		public override void LoadRelativityContent()
		{
			continuum.LoadRelativityContent();
		}

		//handle button messages from our popups
		//(mostly messages about closing them, supports only pop ups communicaitng to one place
		//Galaxy Scren, for the moment)
		public override void ButtonClicked(int button, Messenger clicker)
		{
			if(button == (int)XInputHelper.ButtonID.A_Button)
			{
				if(inventedPopup != null)
				{
					inventedPopup = null;
					//go back to galaxy screen if required
					if(RelativityGame.CurrentFlowController != null)
					{
						RelativityGame.CurrentFlowController.DoCloseInventPopup();
					}
					else
					{
						RelativityGame.TheGame.GotoFrontEnd();
					}
					flags &= ~RelativityScreen.Flag_Paused;
					inventedrenderPop = false;
					oneUpdate = false;
				}
			}
		}

		//show a tip 
		public void Tip(int num)
		{
			inventedPopup = new TextPopup();

			//turn off commentary
			RelativityGame.SoundManager.PauseCommentry();

			inventedPopup.SetNumberOfLines(30);
			inventedPopup.SetCentreAndMargin(70, 45);

			string s = "content/Introduction/tip0" + num + ".txt";

			float timeToShow = 1.0f;

			//get parameter for time to hang around 
			//(read in this way to force US localisation, 
			//otherwise '.' might be used depending on 
			//your machine settings)
			using(System.IO.StreamReader file = new System.IO.StreamReader(s))
			{
                string line = file.ReadLine();
				timeToShow = (float)System.Convert.ToDouble(line, 
						System.Globalization.
							CultureInfo.InvariantCulture);
            };

			inventedPopup.AddTextFrom(s, 0, 1, true);
			
			inventedPopup.LineFlags[0] |= TextPopup.TextLineFlag_Title;

			flags |= RelativityScreen.Flag_Paused;

			Button bu = new Button(inventedPopup);
            inventedPopup.AddButton(bu);
            bu.Position = new Vector2(RelativityGame.SCREEN_X/2-30, 590);
            bu.Timer = timeToShow;
			bu.MessageTo = this;
		}

		//first time idx invention created, show this
		public void FirstTimeInvented(int idx)
		{
			inventedPopup = new TextPopup();

			//turn off commentary
			RelativityGame.SoundManager.PauseCommentry();

			inventedPopup.SetNumberOfLines(30);
			inventedPopup.SetCentreAndMargin(70, 45);

			string s = "content/Inventions/InventedText0" + idx + ".txt";
			if(idx > 9)
				s = "content/Inventions/InventedText" + idx + ".txt";

			float timeToShow = 1.0f;

			//get parameter for time to hang around 
			//(read in this way to force US localisation, 
			//otherwise '.' might be used depending on 
			//your machine settings)
			using(System.IO.StreamReader file = new System.IO.StreamReader(s))
			{
                string line = file.ReadLine();
				timeToShow = (float)System.Convert.ToDouble(line, 
						System.Globalization.
							CultureInfo.InvariantCulture);
            };

			inventedPopup.AddTextFrom(s, 0, 1, true);
			
			inventedPopup.LineFlags[0] |= TextPopup.TextLineFlag_Title;

			flags |= RelativityScreen.Flag_Paused;

			Button bu = new Button(inventedPopup);
            inventedPopup.AddButton(bu);
            bu.Position = new Vector2(RelativityGame.SCREEN_X/2-30, 590);
            bu.Timer = timeToShow;
			bu.MessageTo = this;
		}

		//"invention" screen, shows level information
		//again it waits for a while before you can close it
		public void ShowLevelInfo(int level, string levelName,
				float timeToShow)
		{
			inventedPopup = new StartMapPopup(level, levelName);

			//turn off commentary
			RelativityGame.SoundManager.StopCommentry();
			RelativityGame.SoundManager.PlayIntro(80+level);
			RelativityGame.SoundManager.ChangeVolume(0.1f);

			flags |= RelativityScreen.Flag_Paused;

			Button bu = new Button(inventedPopup);
            inventedPopup.AddButton(bu);
            bu.Position = new Vector2(RelativityGame.SCREEN_X-150, 270);
            bu.Timer = timeToShow;
			bu.MessageTo = this;
		}

		//advanced handle with callbacks for text info popups
		//allows you to input string, centering, delay, and if 
		//background renders
		public void AddInfoPausePopup(string st, 
				int xmargin, int ymargin,
				float delay,
				bool renderPopupsBehind)
		{
			inventedPopup = new TextPopup();

			//turn off commentary
			RelativityGame.SoundManager.PauseCommentry();

			inventedPopup.SetNumberOfLines(30);
			inventedPopup.SetCentreAndMargin(xmargin, ymargin);

			inventedPopup.AddText(st, 0);
			
			inventedPopup.LineFlags[0] |= TextPopup.TextLineFlag_Title;
			inventedPopup.LineFlags[1] |= TextPopup.TextLineFlag_Title;
			inventedPopup.LineFlags[2] |= TextPopup.TextLineFlag_Title;
			inventedPopup.LineFlags[3] |= TextPopup.TextLineFlag_Title;
			inventedPopup.LineFlags[4] |= TextPopup.TextLineFlag_Title;
			inventedPopup.LineFlags[5] |= TextPopup.TextLineFlag_Title;
			inventedPopup.LineFlags[6] |= TextPopup.TextLineFlag_Title;

			flags |= RelativityScreen.Flag_Paused;

			Button bu = new Button(inventedPopup);
            inventedPopup.AddButton(bu);
			
            bu.Position = new Vector2(RelativityGame.SCREEN_X/2-30, 
					RelativityGame.SCREEN_Y-ymargin-80);
			
			bu.Timer = delay;
			bu.MessageTo = this;

			inventedrenderPop = renderPopupsBehind;
			oneUpdate = renderPopupsBehind;
		}

		//first time planet build popped 
		public void FirstTimeBuilt(int idx)
		{
			inventedPopup = new TextPopup();

			//turn off commentary
			RelativityGame.SoundManager.PauseCommentry();

			inventedPopup.SetNumberOfLines(30);
			inventedPopup.SetCentreAndMargin(70, 45);

			string s = "content/Inventions/BuildText0" + idx + ".txt";
			if(idx > 9)
				s = "content/Inventions/BuildText" + idx + ".txt";

			float timeToShow = 1.0f;

			//get parameter for time to hang around 
			//(read in this way to force US localisation, 
			//otherwise '.' might be used depending on 
			//your machine settings)
			using(System.IO.StreamReader file = new System.IO.StreamReader(s))
			{
                string line = file.ReadLine();
				timeToShow = (float)System.Convert.ToDouble(line, 
						System.Globalization.
							CultureInfo.InvariantCulture);
            };

			inventedPopup.AddTextFrom(s, 0, 1, true);
			
			inventedPopup.LineFlags[0] |= TextPopup.TextLineFlag_Title;

			flags |= RelativityScreen.Flag_Paused;

			Button bu = new Button(inventedPopup);
            inventedPopup.AddButton(bu);
            bu.Position = new Vector2(RelativityGame.SCREEN_X/2-30, 590);
            bu.Timer = timeToShow;
			bu.MessageTo = this;
		}

		public override void PlanetSelected(Planet planet, int selFlags)
		{
			if (planet != null) {
				lookAtObject = new ObjectLink(planet);
				flags |= RelativityScreen.Flag_LockLookAt;
				CentralWheelPopup cwp = new CentralWheelPopup();
				centralWheelMenu = cwp;

				if ((selFlags & (int)RelativityGame.SelectionFlags.UserInitiated) != 0)
					flags &= ~RelativityScreen.Flag_BlockSelectedPull;
				else
					flags |= RelativityScreen.Flag_BlockSelectedPull;

			} else {
				flags &= ~RelativityScreen.Flag_LockLookAt;
				lookAtObject = new ObjectLink(null);
				centralWheelMenu = null;
			}

			if ((selFlags & (int)RelativityGame.SelectionFlags.UserInitiated) != 0)
			{
				EmptyPopupList();

				flags |= Flag_RenderMap;
				flags &= ~Flag_BlockSelection;
				flags &= ~Flag_BlockSelectedPull;

				cameraFadeInTime = 2.0f;

				RelativityGame.CurrentFlowController.PlanetSelectClosed();
			}
		}
		
		void UpdateUserInput(GameTime gameTime, Game game)
		{
			if (XInputHelper.GamePads[RelativityGame.ControllerIdx].IsConnected()) 
			{
				float moveX = cameraMovement * 2.0f * 
					XInputHelper.GamePads[RelativityGame.ControllerIdx].ThumbStickLeftX;
				float moveY = cameraMovement * -2.0f * 
					XInputHelper.GamePads[RelativityGame.ControllerIdx].ThumbStickLeftY;
	
				//handle scrolling	
				if ((flags & Flag_Paused) == 0 && 
						(flags & RelativityScreen.Flag_BlockCameraMovement)==0
						&& controlledShip.Object == null
						&& centralWheelMenu == null)
				{
					RelativityGame.Camera.CameraLookAt += 
						new Vector3(moveX*2.5f, 0, moveY*2.5f);
				}

				Vector3 tempLook = RelativityGame.Camera.CameraLookAt;
				if(tempLook.X < RelativityGame.MainScreen.CurrentGalaxy
						.TopCorner.X + 10)
					tempLook.X = RelativityGame.MainScreen.CurrentGalaxy
						.TopCorner.X + 10;
				if(tempLook.Z < RelativityGame.MainScreen.CurrentGalaxy
						.TopCorner.Y + 10)
					tempLook.Z = RelativityGame.MainScreen.CurrentGalaxy
						.TopCorner.Y + 10;
				if(tempLook.X > RelativityGame.MainScreen.CurrentGalaxy
						.BottomCorner.X - 10)
					tempLook.X = RelativityGame.MainScreen.CurrentGalaxy
						.BottomCorner.X - 10;
				if(tempLook.Z > RelativityGame.MainScreen.CurrentGalaxy
						.BottomCorner.Y - 10)
					tempLook.Z = RelativityGame.MainScreen.CurrentGalaxy
						.BottomCorner.Y - 10;
				RelativityGame.Camera.CameraLookAt = tempLook;

				RelativityGame.Camera.CameraPosition = 
					RelativityGame.Camera.CameraLookAt +
						new Vector3(0, 45, 55);
						
				RelativityGame.Camera.CameraViewMatrix = 
					Matrix.CreateLookAt(
						RelativityGame.Camera.CameraPosition, 
						RelativityGame.Camera.CameraLookAt,
						Vector3.Up);
				
				RelativityGame.Camera.CameraProjectionMatrix = 
					Matrix.CreatePerspectiveFieldOfView(
						MathHelper.ToRadians(45.0f), 
						RelativityGame.Device.Viewport.AspectRatio, 
						1.0f,
						10000.0f);

				//find closest HeavyObject (to the cameras line of sight)
				//to look at
				Vector3 lookFrom = RelativityGame.Camera.CameraPosition;
				Vector3 lookDir = RelativityGame.Camera.CameraLookAt -
					RelativityGame.Camera.CameraPosition;
				lookDir.Normalize();
				float minDist = 1e10f;
				if ((flags & Flag_LockLookAt) == 0) {
					for (Object obj = currentGalaxy.HeavyObjectListHead; obj != null; obj = obj.Next) {
						if ((obj.ObjectFlags & Object.ObjFlag_Selectable) != 0) {
							float dist = obj.FindDistance(lookFrom, lookDir);
							if (dist < minDist) {
								minDist = dist;
								lookAtObject = new ObjectLink(obj);
							}
						}
					}
				}

				if (pausePopup != null) {
					pausePopup.PassThumbStick(XInputHelper.GamePads[RelativityGame.ControllerIdx].ThumbStickLeftX, XInputHelper.GamePads[RelativityGame.ControllerIdx].ThumbStickLeftY, false, gameTime);
					pausePopup.PassThumbStick(XInputHelper.GamePads[RelativityGame.ControllerIdx].ThumbStickRightX, XInputHelper.GamePads[RelativityGame.ControllerIdx].ThumbStickRightY, true, gameTime);
					if (XInputHelper.GamePads[RelativityGame.ControllerIdx].APressed)
						pausePopup.PassButtonPress((int)XInputHelper.ButtonID.A_Button, gameTime);
					if (XInputHelper.GamePads[RelativityGame.ControllerIdx].StartPressed)
						pausePopup.PassButtonPress((int)XInputHelper.ButtonID.Start_Button, gameTime);
					if (XInputHelper.GamePads[RelativityGame.ControllerIdx].BPressed)
						pausePopup.PassButtonPress((int)XInputHelper.ButtonID.B_Button, gameTime);
				}
				else if(inventedPopup != null)
				{
					//invention popups
					if (XInputHelper.GamePads[RelativityGame.ControllerIdx].APressed)
						inventedPopup.PassButtonPress(
							(int)XInputHelper.ButtonID.A_Button, 
							gameTime);
				}
				else
				{
					if (XInputHelper.GamePads[RelativityGame.ControllerIdx].StartPressed &&
							RelativityGame.CurrentFlowController != null) {

						//bring up the pause menu that allows user to quit, restart, resume
						pausePopup = new PauseMenuPopup(
								RelativityGame.CurrentFlowController.IsLevelComplete,
								RelativityGame.CurrentFlowController.IsLevelFailed,
								RelativityGame.CurrentFlowController.GetFrom());
						pausePopup = new PauseMenuPopup(
								RelativityGame.CurrentFlowController.IsLevelComplete,
								RelativityGame.CurrentFlowController.IsLevelFailed,
								RelativityGame.CurrentFlowController.GetFrom());

						flags |= RelativityScreen.Flag_Paused;
						return;
					}

					//deal with user input supplied as joystick inputs
					if (controlledShip.Object != null) {
						controlledShip.Object.PassThumbStick(XInputHelper.GamePads[RelativityGame.ControllerIdx].ThumbStickLeftX, XInputHelper.GamePads[RelativityGame.ControllerIdx].ThumbStickLeftY, false, gameTime);
						if (controlledShip.Object != null)
							controlledShip.Object.PassThumbStick(XInputHelper.GamePads[RelativityGame.ControllerIdx].ThumbStickRightX, XInputHelper.GamePads[RelativityGame.ControllerIdx].ThumbStickRightY, true, gameTime);

						if (XInputHelper.GamePads[RelativityGame.ControllerIdx].APressed && controlledShip.Object != null)
							controlledShip.Object.PassButtonPress((int)XInputHelper.ButtonID.A_Button, gameTime);
						if (XInputHelper.GamePads[RelativityGame.ControllerIdx].BPressed && controlledShip.Object != null)
							controlledShip.Object.PassButtonPress((int)XInputHelper.ButtonID.B_Button, gameTime);
						if (XInputHelper.GamePads[RelativityGame.ControllerIdx].YPressed && controlledShip.Object != null)
							controlledShip.Object.PassButtonPress((int)XInputHelper.ButtonID.Y_Button, gameTime);
					} else {
						if (XInputHelper.GamePads[RelativityGame.ControllerIdx].APressed) {
		
							if (popupListHead != null) {
								//not allowed to display any more popups for the moment
								if(!popupListHead.PassButtonPress((int)XInputHelper.ButtonID.A_Button,
											gameTime))
								{
									//the A button has been handled by the current popup,
									//and lookat object is now a ship, so dont try to show
									//central popup for docked, and on pad popup, also
									//the A button press will make the menu go into use
									//the next time, player have to press again
									flags |= Flag_SkipFrameAPress;
								}
							}
							
							if((flags & Flag_SkipFrameAPress) != 0)
							{
								flags &= ~Flag_SkipFrameAPress;
							}
							else
							{
								if ((flags & Flag_BlockSelection) == 0 && (flags & Flag_LockLookAt) == 0 && lookAtObject.Object != null && (lookAtObject.Object.ObjectFlags & Object.ObjFlag_Selectable) != 0) {
									if (lookAtObject.Object.Type == Object.ObjectType_Planet) {
										if (lookAtObject.Object.OwnerGod == Planet.GOD_PLAYER) {
											CentralWheelPopup cwp = new CentralWheelPopup();
											RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_OPEN, RelativityGame.SOUND_EFFECT_VOLUME);
											centralWheelMenu = cwp;
											RelativityGame.MainScreen.Flags |= Flag_LockLookAt;
										}
										else
										{
											SquishCentralPopup cwp = new SquishCentralPopup();
											centralWheelMenu = cwp;
											RelativityGame.MainScreen.Flags |= Flag_LockLookAt;
										}		
									} else {
										Ship s = lookAtObject.AsShip();

										if (s.FadeOutTime <= 0) {
											RelativityGame.MainScreen.ControlledShip = s;
		
											//ok we have control over the ship, if it has
											//a defence drone, hide it, as requested...
											s.CheckRemovedDefenceDrone();
		
											s.OnAutoPilot = false;
		
											RelativityGame.MainScreen.Flags |= Flag_LockLookAt;
											RelativityGame.MainScreen.Flags |= Flag_BlockSelection;
										}
									}
								}
		
								if (centralWheelMenu != null && (flags & Flag_BlockSelection) == 0) {
									centralWheelMenu.PassButtonPress((int)XInputHelper.ButtonID.A_Button, gameTime);
								}
						}
					}

					if (XInputHelper.GamePads[RelativityGame.ControllerIdx].BPressed) {
						if (popupListHead != null) {
							popupListHead.PassButtonPress((int)XInputHelper.ButtonID.B_Button, gameTime);
						}
		
						if (centralWheelMenu != null && (flags & Flag_BlockSelection) == 0) {
							centralWheelMenu.PassButtonPress((int)XInputHelper.ButtonID.B_Button, gameTime);
						}
					}
					if (XInputHelper.GamePads[RelativityGame.ControllerIdx].YPressed) {
						if (popupListHead != null) {
							popupListHead.PassButtonPress((int)XInputHelper.ButtonID.Y_Button, gameTime);
						}
		
						if (centralWheelMenu != null && (flags & Flag_BlockSelection) == 0) {
							centralWheelMenu.PassButtonPress((int)XInputHelper.ButtonID.Y_Button, gameTime);
						}
					}
						
					if (popupListHead != null) {
						popupListHead.PassThumbStick(XInputHelper.GamePads[RelativityGame.ControllerIdx].ThumbStickLeftX, XInputHelper.GamePads[RelativityGame.ControllerIdx].ThumbStickLeftY, false, gameTime);
						popupListHead.PassThumbStick(XInputHelper.GamePads[RelativityGame.ControllerIdx].ThumbStickRightX, XInputHelper.GamePads[RelativityGame.ControllerIdx].ThumbStickRightY, true, gameTime);
						
					}

					if (centralWheelMenu != null && (flags & Flag_BlockSelection) == 0) {
						centralWheelMenu.PassThumbStick(XInputHelper.GamePads[RelativityGame.ControllerIdx].ThumbStickLeftX, XInputHelper.GamePads[RelativityGame.ControllerIdx].ThumbStickLeftY, false, gameTime);
						centralWheelMenu.PassThumbStick(XInputHelper.GamePads[RelativityGame.ControllerIdx].ThumbStickRightX, XInputHelper.GamePads[RelativityGame.ControllerIdx].ThumbStickRightY, true, gameTime);
					}

					if (XInputHelper.GamePads[RelativityGame.ControllerIdx].XPressed) {
						if (RelativityGame.CurrentFlowController != null && 
								RelativityGame.CurrentFlowController.ActionAllowed(FlowController.Action_OpenMenu, FlowController.Area_PlanetSelect)) {
				
							RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_OPEN, RelativityGame.SOUND_EFFECT_VOLUME);
							OpenPlanetNavigateMenu();
						}
						else
						{
							RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_UNAVAIL);
						}		
					}	
					}
				}
			}
		}

		/// <summary>
		/// Open the planet navigate menu which picks a planet that should be
		/// fastforwarded to.
		/// </summary>
		public void OpenPlanetNavigateMenu()
		{
			EmptyPopupList();
			CentralWheelMenu = null;
			popupListHead = new PlanetSelectionPopup(10, this);
			popupListTail = popupListHead;
			popupListHead.SetCentreAndMargin(200, 130);
			flags &= ~Flag_RenderMap;
			flags |= Flag_LockLookAt;
			flags |= Flag_BlockSelection;
			cameraMovement = 0;
			cameraFadeInTime = -1;
		}

		protected bool inventedrenderPop;
		protected bool oneUpdate;

		/// <summary>
		/// Update the Relativity screen
		/// </summary>
		/// <param name="gameTime"></param>
		/// <param name="game"></param>
		/// <returns></returns>
		public override bool Update(GameTime gameTime, Game game)
		{
			float timeDiff = (float)gameTime.ElapsedGameTime.TotalSeconds;

			if ((flags & RelativityScreen.Flag_RenderContinuum) != 0 && backgroundfadeLevel > 0)
				backgroundfadeLevel -= timeDiff*0.4f;
		
			if ((flags & Flag_Paused) == 0 &&
						XInputHelper.GamePads[RelativityGame.ControllerIdx].IsConnected() ||
						((flags & Flag_Paused) != 0 && oneUpdate)) {
		oneUpdate = false;
			RelativityGame.SoundManager.NearestBattle = 1000;

				for (Object o = CurrentGalaxy.HeavyObjectListHead; o != null; o = o.Next)
					o.Update(CurrentGalaxy.HeavyObjectListHead, gameTime);

				for (Projectile o = CurrentGalaxy.ProjectileListHead; o != null; o = o.Next)
					o.Update(CurrentGalaxy.HeavyObjectListHead, gameTime);

				//slowly pull camera towards an object
				Object targetPull = null;
				float range = cameraPullRange;
				bool tightPull = false;
				if (centralWheelMenu != null && lookAtObject.Object != null) {
					if ((flags & Flag_BlockSelectedPull) == 0) {
						targetPull = lookAtObject.Object;
						range = 10;
						tightPull = true;
					}
				} else
					targetPull = cameraPullObject.Object;

				if (targetPull != null) {
					if (controlledShip.Object != null)
						tightPull = true;
		
					Vector3 currentLookAt = RelativityGame.Camera.CameraLookAt;
					Vector3 targetLookAt = new Vector3(targetPull.Position.X, 0, targetPull.Position.Y + 25);
					Vector3 gapDiff = targetLookAt - currentLookAt;

					float maxMove = 90 * timeDiff;

					if (tightPull)
						maxMove *= 3;

					float lookAtGap = gapDiff.Length();
					if (lookAtGap > range) {
						float maxGap = lookAtGap - range;
						if (maxGap > maxMove)
							maxGap = maxMove;

						gapDiff.Normalize();
						currentLookAt = currentLookAt + maxGap * gapDiff;
						RelativityGame.Camera.CameraLookAt = currentLookAt;

						//target very far away, snap to it
						if (tightPull && lookAtGap > 200)
							RelativityGame.Camera.CameraLookAt = currentLookAt + (lookAtGap - 150) * gapDiff;
					}
				}

				//camera fade in
				if (cameraFadeInTime > 0) {
					float frac = cameraCurrentFadeInTime / cameraFadeInTime;
					if (frac < 1) {
						cameraMovement = frac;
						cameraCurrentFadeInTime += timeDiff;
					} else {
						cameraCurrentFadeInTime = 0;
						cameraFadeInTime = -1;
						cameraMovement = 1;
					}
				}

				if (controlledShip.Object != null) {
					if (fuelGauge != null) {
						fuelGauge.MaxLevel = controlledShip.AsShip().FuelCapacity;
						fuelGauge.CurrentLevel = controlledShip.AsShip().Fuel;
					}
					if (timeGauge != null) {
						timeGauge.MaxLevel = controlledShip.AsShip().TimeSpan;
						timeGauge.CurrentLevel = controlledShip.AsShip().TimeRemaining;
						timeGauge.GaugeColor = RelativityGame.GetTimeColourFromGamma(controlledShip.AsShip().Gamma);
					}
				}
			}

			RelativityGame.SoundManager.UpdateBattleNoise();

			if (pausePopup != null)
				pausePopup.Update();

			XInputHelper.Update(game);
			UpdateUserInput(gameTime, game);		

			//don't want to ever leave this game screen
			return false;
		}

		/// <summary>
		/// Render the relativity screen
		/// </summary>
		/// <param name="gameTime"></param>
		public override void Draw(GameTime gameTime)
		{
			if (backgroundfadeLevel > 0) {
				batch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
				byte alph = (byte)(backgroundfadeLevel * 255.0f);
				Rectangle screenRect = new Rectangle(0, 0, RelativityGame.SCREEN_X, RelativityGame.SCREEN_Y);
				batch.Draw(RelativityGame.FrontEndBlank, screenRect, new Color((byte)255, (byte)255, (byte)255, alph));
				batch.End();
			}

			if ((flags & RelativityScreen.Flag_RenderContinuum) != 0)
				continuum.Render(gameTime, CurrentGalaxy.HeavyObjectListHead);

if (RelativityGame.CurrentFlowController != null
		&& RelativityGame.CurrentFlowController.GetFrom() != PauseMenuPopup.FROM_PREVIEW) { 
			if (controlledShip.Object == null && lookAtObject.Object != null)
				lookAtObject.Object.RenderSelectedDisk();
}
			if (controlledShip.Object != null &&
				controlledShip.AsShip().DockedWith != null &&
				lookAtObject.Object != null)
			{
				lookAtObject.Object.RenderLaunchDisk();
			}

			RelativityGame.BoosterParticles.Render(gameTime);

			batch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

			//find min and max screen bounds to check if objects are within view
			Vector2 min = RelativityGame.MainScreen.DrawMin();
			Vector2 max = RelativityGame.MainScreen.DrawMax();

			//Renders spacetime objects in galaxy
			for (Object obj = CurrentGalaxy.HeavyObjectListHead; obj != null; obj = obj.Next)
				if (obj.Position.X > min.X && obj.Position.X < max.X &&
					obj.Position.Y > min.Y && obj.Position.Y < max.Y)
					obj.Render();

			for (Projectile obj = CurrentGalaxy.ProjectileListHead; obj != null; obj = obj.Next)
				if (obj.Position.X > min.X && obj.Position.X < max.X && 
					obj.Position.Y > min.Y && obj.Position.Y < max.Y)
					obj.RenderLineProjectile();

			RelativityGame.ExplosionParticles.Render(gameTime);
			RelativityGame.HabitableParticles.Render(gameTime);
		
			//render galaxy map if flag set
			if ((flags & Flag_RenderMap) != 0) {
				galaxyMap.RenderGalaxyMap(batch, gameTime, currentGalaxy, false);
			}

			//overlay popup menus
			if (pausePopup == null) {
				if(inventedPopup == null)
				{
					if (centralWheelMenu != null) {
						centralWheelMenu.Render(batch, gameTime);

						Object lookAt = RelativityGame.MainScreen.LookAtObject.Object;
						if (lookAt != null && lookAt.Type == Object.ObjectType_Planet) {
							Planet pl = (Planet)lookAt;
							if (pl.PlayerPlanet != null)
								pl.PlayerPlanet.RenderSelectedHUD(batch, gameTime);
						}
					}
					
					if (controlledShip.Object != null) {
						controlledShip.AsShip().RenderSelectedHUD(batch, gameTime);
						if (fuelGauge != null)
							fuelGauge.Render(batch, gameTime);
						if (timeGauge != null)
							timeGauge.Render(batch, gameTime);
					}
					

					if (popupListHead != null)
						popupListHead.Render(batch, gameTime);
				}
				else
				{
					if(inventedrenderPop)
						if (popupListHead != null)
							popupListHead.Render(batch, gameTime);
					inventedPopup.Render(batch, gameTime);
				}
			}
			else
				pausePopup.Render(batch, gameTime);

			batch.End();
		}
	}
}
