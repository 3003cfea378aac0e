using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#if !NETFX_CORE
using Microsoft.Xna.Framework.Storage;
#endif


namespace Relativity
{
	public class IntroductionController : FlowController
	{
		const int NUM_SPACE_JUNK = 35;

		private const float INTRO_FADE_TIME = 0.8f;

		private int stage;
		private bool bChangeStage, bLoadedStage;
		
		private int junkToDestroy;
		
        private float				 completeTimer;
		
        private bool bPlayed12;

		protected float finishTimer;

		private ObjectLink homePlanet, habitablePlanet, habitablePlanet2, squishianPlanet;
		
		private ObjectLink[] spaceJunk = new ObjectLink[NUM_SPACE_JUNK];
		
		private ImagePlayer imagePlayer;
		
		private TextPopup pop, childPop;
		
		/// <summary>
		/// Constructor
		/// </summary>
		public IntroductionController()
		{
			RelativityGame.TheGame.Reset();

			stage = 1;
			bChangeStage = true;
			
			homePlanet =   new ObjectLink(null);
			habitablePlanet = new ObjectLink(null);
			habitablePlanet2 = new ObjectLink(null);
			squishianPlanet = new ObjectLink(null);
			
			for(int i = 0; i < NUM_SPACE_JUNK; i++)
				spaceJunk[i] = new ObjectLink(null);
			
			Type = FlowType_Intro;
			
			RelativityGame.BuildModifier = 4f;
			
			bLoadedStage = false;

			junkToDestroy = 5;

			finishTimer = 10f;
			
			completeTimer = -1f;
			
			bPlayed12 = false;
		}
		
		public override void SaveData(StreamWriter sw)
		{			
			RelativityGame.Write(sw, stage);
			RelativityGame.Write(sw, bChangeStage);
			
			RelativityGame.Write(sw, homePlanet.Index);				
			RelativityGame.Write(sw, habitablePlanet.Index);			
			RelativityGame.Write(sw, habitablePlanet2.Index);			
			RelativityGame.Write(sw, squishianPlanet.Index);		
			
			for(int i = 0; i < NUM_SPACE_JUNK; i++)			
				RelativityGame.Write(sw, spaceJunk[i].Index);
				
			base.SaveData(sw);
		}
		
		public override void LoadData(StreamReader sr)
		{
			string line = sr.ReadLine();
			stage = Convert.ToInt32(line);
			line = sr.ReadLine();
			bChangeStage = Convert.ToBoolean(line);
			
			line = sr.ReadLine();
			homePlanet.Index = Convert.ToInt32(line);
			line = sr.ReadLine();
			habitablePlanet.Index = Convert.ToInt32(line);
			line = sr.ReadLine();
			habitablePlanet2.Index = Convert.ToInt32(line);
			line = sr.ReadLine();
			squishianPlanet.Index = Convert.ToInt32(line);
			
			for(int i = 0; i < NUM_SPACE_JUNK; i++)
			{
				line = sr.ReadLine();
				spaceJunk[i].Index = Convert.ToInt32(line);
			}
			
			base.LoadData(sr);
			
			bLoadedStage = !bChangeStage;
			
			bChangeStage = true;
		}
		
		public void SetTutorial()
		{
			int restrictHabitable = 100000;
			CreatePlanetarySystem(new Vector2(-400f, 300), 5, 0, ref restrictHabitable);
			
			Object currObject = RelativityGame.Galaxies[0].HeavyObjectListHead;
			for(int i = 0; i < 3; i++)
				currObject = currObject.Next;
					
			homePlanet = new ObjectLink(currObject);
			currObject = currObject.Next;
			habitablePlanet =   new ObjectLink(currObject);

			homePlanet.AsPlanet().Mass = 4;
			homePlanet.AsPlanet().Radius = 4;
			homePlanet.AsPlanet().TextureName = "planet22";
			homePlanet.AsPlanet().AddInTime = 0;
			
			homePlanet.AsPlanet().LoadRelativityContent();
			
			homePlanet.AsPlanet().SetPlayerPlanet();

			habitablePlanet.AsPlanet().Mass = 3;
			habitablePlanet.AsPlanet().Radius = 4;
			habitablePlanet.AsPlanet().TextureName = "planet23";
			habitablePlanet.AsPlanet().LoadRelativityContent();
			habitablePlanet.AsPlanet().HabitableLevel = 0;
			
			homePlanet.AsPlanet().PlayerPlanet.BuildFlags[4] |= PlayerPlanet.BuildFlags_Built;
			homePlanet.AsPlanet().PlayerPlanet.BuildFlags[5] |= PlayerPlanet.BuildFlags_Built;
			homePlanet.AsPlanet().PlayerPlanet.BuildFlags[6] |= PlayerPlanet.BuildFlags_Built;
			
			stage = 35;
		}
		
		public override void DoCloseInventPopup()
		{
			RelativityGame.SoundManager.ResumeCommentry();
		}
		
		public override int GetFrom()
		{
			return PauseMenuPopup.FROM_INTRO_LEVEL;
		}
		
		public override void RestartLevel()
		{
			if(stage < 10)
				RelativityGame.TheGame.StartIntroduction();
			else
				RelativityGame.TheGame.StartTutorial();
		}
		
		public override string GetSaveInfo()
		{
			if(stage < 10)
				return "Introduction           Time Played: " + RelativityGame.TimeToString(timePlayed);
			
			return "Tutorial                  Time Played: " + RelativityGame.TimeToString(timePlayed);
		}

		public override void FillContextHint(TextPopup infoPop)
		{
			infoPop.AddText("This is the introduction - just be good and do what your told and you should be fine", 0);
		}
		
		public override bool SayInventNext()
		{
			return false;
		}
		
		public override bool ActionAllowed(int action, int area)
		{
			if(action == Action_PlayVoice)
				return false;
			
			if((stage == 13) && (action == Action_CloseMenu))
				return false;
			
			if((stage == 13) && (action == Action_OpenMenu) &&
			   (area != Area_ShipsMenu))
				return false;
			
			if((stage == 14) && (action == Action_CloseMenu))
				return false;
			
			if((stage == 14) && (action == Action_AutoPilotShip))
				return false;
			
			if((stage == 23) && (action == Action_CloseMenu))
				return false;
			
			if((stage == 23) && (action == Action_OpenMenu) &&
			   (area != Area_InventionsMenu))
				return false;
			
			if((stage == 25) && (action == Action_CloseMenu))
				return false;
			
			if((stage >= 140) && (stage <= 190) &&
			   ((area == Area_AutoPilotMenu) || (area == Area_PlanetSelect)))
				return false;
			
			if((stage >= 140) && (stage <= 190) &&
			   (action == Action_OpenMenu) &&
			   ((area != Area_ShipsMenu) &&
			    (area != Area_CentralWheel)))
				return false;
			
			if((stage == 42) && (action == Action_OpenMenu))
				return false;
			
			if((area == Area_PlanetSelect) && (stage < 41))
				return false;
			
			if( (stage == 41) && (action == Action_CloseMenu))
				return false;
			
			if((stage == 41) && (action == Action_OpenMenu) &&
			   (area != Area_PlanetSelect))
				return false;
			
			if((stage == 42) && (completeTimer > 0) &&
			   (action == Action_CloseMenu))
				return false;
			
			if((stage > 50) && (stage < 59) &&
			   (action == Action_LaunchShip))
				return false;
			
			if((area == Area_AutoPilotMenu) && (stage <= 50))
				return false;
			
			if((area == Area_AutoPilotMenu) &&
			   (stage >= 59) && (stage < 240))
				return false;
			
			return true;
		}
		
		public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
			float timeElapsed = (float) gameTime.ElapsedGameTime.TotalSeconds;
			
			if((RelativityGame.MainScreen.Flags & RelativityScreen.Flag_Paused) != 0)
				return;
			
			if((stage == 12) && (!bPlayed12))
			{
				RelativityGame.SoundManager.PlayIntro(12);

				bPlayed12 = true;	
			}
			
			if(completeTimer > 0)
			{
				if((stage == 60) || (stage == 61))
				{
					completeTimer -= timeElapsed;
					if(completeTimer < 0)
					{
						bChangeStage = true;
						stage = 62;
					}
				}
			}
			
			if((completeTimer > 0) && (stage == 42))
			{
				completeTimer -= timeElapsed;
				if(completeTimer < 0)
				{
					pop.AddTextFrom("content/Introduction/introduction42b.txt", 12, 0, true);
				}
			}
			
			base.Update(gameTime);
						
            switch(stage)
			{
				case (12):
					if((RelativityGame.MainScreen.LookAtObject.Object == homePlanet.Object) &&
					   ((RelativityGame.MainScreen.Flags & RelativityScreen.Flag_LockLookAt) != 0))
					{
						bChangeStage = true;
						stage++;
					}
					break;
				case (42):
					if(RelativityGame.MainScreen.CentralWheelMenu == null)
					{
						bChangeStage = true;
						stage++;
					}
					break;
				case (44):
					if(junkToDestroy < 1)
					{
						bChangeStage = true;
						stage++;
					}
					else if(RelativityGame.MainScreen.PopupListHead == null)
					{
						pop = new TextPopup();
						RelativityGame.MainScreen.EmptyPopupList();
						RelativityGame.MainScreen.AddPopup(pop);
						pop.SetNumberOfLines(10);
				        pop.SetCentreAndMargin(70, 45);
						pop.SetWidth(700);
						pop.SetHeight(130);
						pop.SetY(525);
				
						pop.AddText("Use your ships lasers to destroy " + junkToDestroy + " pieces of space junk. Press the right stick in the direction you want to fire.", 0);
					}
					break;
				case (52):
					if(RelativityGame.MainScreen.PopupListHead == null)
					{
						pop = new TextPopup();
						RelativityGame.MainScreen.EmptyPopupList();
						RelativityGame.MainScreen.AddPopup(pop);
						pop.SetNumberOfLines(10);
				        pop.SetCentreAndMargin(70, 45);
						pop.SetWidth(700);
						pop.SetHeight(130);
						pop.SetY(525);
						
						
						pop.AddTextFrom("content/Introduction/introduction52.txt", 0, 0, true);
						
						RelativityGame.SoundManager.PlayIntro(52);
					}
					break;
				case (61):
					if(RelativityGame.MainScreen.PopupListHead == null)
					{
						pop = new TextPopup();
						RelativityGame.MainScreen.AddPopup(pop);
						pop.SetNumberOfLines(10);
				        pop.SetCentreAndMargin(70, 45);
						pop.SetWidth(700);
						pop.SetHeight(130);
						pop.SetY(525);
						
						pop.AddTextFrom("content/Introduction/introduction61.txt", 0, 0, true);
						
						RelativityGame.SoundManager.PlayIntro(61);
					}
					break;
			}
			
			if(bChangeStage)
				ChangeState();
			
			if((homePlanet.Object != null) && (homePlanet.AsPlanet().CountDockedShips() < 3) &&
			   (homePlanet.AsPlanet().PlayerPlanet != null))
				homePlanet.AsPlanet().PlayerPlanet.AddNewShip();
			if((habitablePlanet.Object != null) && (habitablePlanet.AsPlanet().CountDockedShips() < 3) &&
			   (habitablePlanet.AsPlanet().PlayerPlanet != null))
				habitablePlanet.AsPlanet().PlayerPlanet.AddNewShip();
			if((habitablePlanet2.Object != null) && (habitablePlanet2.AsPlanet().CountDockedShips() < 3) &&
			   (habitablePlanet2.AsPlanet().PlayerPlanet != null))
				habitablePlanet2.AsPlanet().PlayerPlanet.AddNewShip();
			
			if((stage == 60) || (stage == 61) || (stage > 290))
			{
				if((homePlanet.Object != null) && (homePlanet.AsPlanet().PlayerPlanet != null) && (homePlanet.AsPlanet().PlayerPlanet.NumSpaceTimeBombs < 2))
					homePlanet.AsPlanet().PlayerPlanet.NumSpaceTimeBombs++;
							if((habitablePlanet.Object != null) && (habitablePlanet.AsPlanet().PlayerPlanet != null) && (habitablePlanet.AsPlanet().PlayerPlanet.NumSpaceTimeBombs < 2))
					habitablePlanet.AsPlanet().PlayerPlanet.NumSpaceTimeBombs++;
							if((habitablePlanet2.Object != null) && (habitablePlanet2.AsPlanet().PlayerPlanet != null) && (habitablePlanet2.AsPlanet().PlayerPlanet.NumSpaceTimeBombs < 2))
					habitablePlanet2.AsPlanet().PlayerPlanet.NumSpaceTimeBombs++;
            		if((squishianPlanet.Object != null) && (squishianPlanet.AsPlanet().PlayerPlanet != null) && (squishianPlanet.AsPlanet().PlayerPlanet.NumSpaceTimeBombs < 2))
					squishianPlanet.AsPlanet().PlayerPlanet.NumSpaceTimeBombs++;
			}
			
			if((stage > 42) && (stage < 100))
			{
				Debris newDebris;
				float newX, newY;
				bool bChange;
				for(int spaceJunkIndex = 0; spaceJunkIndex < NUM_SPACE_JUNK; spaceJunkIndex++)
				{
					bChange = false;
					if(spaceJunk[spaceJunkIndex].AsDebris() == null)
						bChange = true;
					else if(spaceJunk[spaceJunkIndex].AsDebris().FadeOutTime > 0)
						bChange = true;
					
					if(bChange)
					{
						newDebris = new Debris();
						
						newX = -RelativityGame.Galaxies[0].Extents.X + (float)RelativityGame.GeneralRandom.NextDouble() * 2 * RelativityGame.Galaxies[0].Extents.X;
						newY = -RelativityGame.Galaxies[0].Extents.Y + (float)RelativityGame.GeneralRandom.NextDouble() * 2 * RelativityGame.Galaxies[0].Extents.Y;
						newDebris.Position = new Vector2(newX, newY);
						
						float maxSpeed = 4;
						newX = -maxSpeed + (float)RelativityGame.GeneralRandom.NextDouble() * 2 * maxSpeed;
						newY = -maxSpeed + (float)RelativityGame.GeneralRandom.NextDouble() * 2 * maxSpeed;
						newDebris.Velocity = new Vector2(newX, newY);
						
						newDebris.Mass = 0.1f;
						newDebris.SpeedModifier = 2.5f;
						newDebris.Radius = 2.4f;
						
						newDebris.TextureName = "SpaceJunk/Junk" + RelativityGame.GeneralRandom.Next(1, 10);
						
						double angle = RelativityGame.GeneralRandom.NextDouble() * Math.PI * 2;
						float x = (float)Math.Cos(angle);
						float y = (float)Math.Sin(angle);
						
						newDebris.ForwardsDirection = new Vector2(x, y);
						
						RelativityGame.Galaxies[0].AddHeavyObject(newDebris);
				
						newDebris.LoadRelativityContent();
						
						spaceJunk[spaceJunkIndex] = new ObjectLink(newDebris);
					}
				}
			}
		}
		
		public override void FixLinks()
		{
			homePlanet.FixLink();
			habitablePlanet.FixLink();
			habitablePlanet2.FixLink();			
			squishianPlanet.FixLink();
			
			for(int i = 0; i < NUM_SPACE_JUNK; i++)
				spaceJunk[i].FixLink();
		}
		
		public override void MenuOpened(Popup newMenu)
		{
			if(stage == 13)
			{
				childPop = null;
				
				if(pop != null)
					pop.NextPopup = null;
				
				bChangeStage = true;
				stage++;

				return;
			}
			
			if((stage > 13) && (stage < 20))
			{
				childPop = null;
				
				if(pop != null)
					pop.NextPopup = null;
				
				RelativityGame.MainScreen.EmptyPopupList();
				pop = null;
				
				return;
			}
			
			if(stage == 23)
			{
				childPop = null;
				
				if(pop != null)
					pop.NextPopup = null;
				
				bChangeStage = true;
				stage++;
			}
		}
		
		public override void InventionQueued(int idx)
		{
			if((stage == 25) && (idx == 12))
			{
				bChangeStage = true;
				stage++;
			}
		}
		
		public override void InventionDeQueued(int idx)
		{
			if((stage == 26) && (idx == 1))
			{
				bChangeStage = true;
				stage++;
			}
		}
		
		public override void InventionInvented(int idx)
		{
			if((stage == 26) || (stage == 27))
			{
				if(idx == 12)
				{
					bChangeStage = true;
					stage = 28;
				}
			}
			
			base.InventionInvented(idx);
		}
		
		public override void PlanetSelectClosed()
		{
			if(stage == 41)
			{
				bChangeStage = true;
				stage = 42;
			}
			
			if(stage == 43)
			{
				bChangeStage = true;
				stage = 44;
			}
			
			if(stage == 45)
			{
				bChangeStage = true;
				stage = 46;
			}
			
			if(stage == 60)
			{
				bChangeStage = true;
				stage = 61;
			}
			
			if(stage == 50)
			{
				bChangeStage = true;
				stage = 51;
			}
			
			base.PlanetSelectClosed();
		}
		
		public override void BombExploded(Ship bomb, SpaceTimeWave wave)
		{
			if((stage == 60) || (stage == 61))
			{
				completeTimer =	8;
			}
		}
		
		public override void ShipUnderControl(Ship ship)
		{			
			if(stage == 21)
			{
				RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_LockLookAt;
			}
			
			if((stage == 29) || (stage == 13) || (stage == 14) || (stage == 46) ||
			   (stage == 150) || (stage == 160) || (stage == 170) || (stage == 180) ||
			   (stage == 190))
			{
				bChangeStage = true;
				stage = 140;
				RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_LockLookAt;
			}
		}
		
		public override void ShipDestroyed(Ship ship)
		{							
			if((stage == 140) || (stage == 150) || (stage == 160) ||
			   (stage == 170) || (stage == 180) || (stage == 190))
			{
				bChangeStage = true;
				stage = 150;
				RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
				RelativityGame.MainScreen.CameraPullRange = 100;
			}
			
			if(stage == 21)
			{
				bChangeStage = true;
				stage = 22;
				RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
				RelativityGame.MainScreen.CameraPullRange = 100;
			}
		}
		
		public override void ShipOutOfFuel(Ship ship)
		{
			if((stage == 140) || (stage == 150) || (stage == 160) ||
			   (stage == 170) || (stage == 180) || (stage == 190))
			{
				bChangeStage = true;
				stage = 160;
				RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
				RelativityGame.MainScreen.CameraPullRange = 100;
			}
			
			if(stage == 21)
			{
				bChangeStage = true;
				stage = 22;
				RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
				RelativityGame.MainScreen.CameraPullRange = 100;
			}
		}
		
		public override void ShipOutOfTime(Ship ship)
		{			
			if((stage == 140) || (stage == 150) || (stage == 160) ||
			   (stage == 170) || (stage == 180) || (stage == 190))
			{
				bChangeStage = true;
				stage = 180;
				RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
				RelativityGame.MainScreen.CameraPullRange = 100;
			}
			
			if(stage == 21)
			{
				bChangeStage = true;
				stage = 22;
				RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
				RelativityGame.MainScreen.CameraPullRange = 100;
			}
		}
		
		public override void ShipBurnedUp(Ship ship, Planet plan)
		{			
			if((stage == 140) || (stage == 150) || (stage == 160) ||
			   (stage == 170) || (stage == 180) || (stage == 190))
			{
				bChangeStage = true;
				
				if((plan == habitablePlanet.AsPlanet()) || (plan == habitablePlanet2.AsPlanet()) ||
				   (plan == squishianPlanet.AsPlanet()))
					stage = 170;
				else
					stage = 150;
				
				RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
				RelativityGame.MainScreen.CameraPullRange = 100;
			}
			
			if(stage == 21)
			{
				bChangeStage = true;
				stage = 22;
				RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
				RelativityGame.MainScreen.CameraPullRange = 100;
			}
		}
		
		public override void LaserDestroyedDebris(Debris deb, Projectile proj)
		{
			if(stage == 44)
			{
				junkToDestroy--;
				RelativityGame.MainScreen.EmptyPopupList();
			}
		}
		
		public override void ShipLandedOnOwnPlanet(Planet plan, Ship ship)
		{
			if((stage == 140) || (stage == 150) || (stage == 160) ||
			   (stage == 170) || (stage == 180) || (stage == 190))
			{
				bChangeStage = true;
				stage = 190;
				RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
				RelativityGame.MainScreen.CameraPullRange = 100;
			}
		}
		
		public override void PlanetSettled(Planet plan, Ship ship)
		{
			if((habitablePlanet != null) && (plan == habitablePlanet.AsPlanet()))
			{
				bChangeStage = true;
				stage = 19;
				RelativityGame.MainScreen.CameraPullObject = new ObjectLink(habitablePlanet.Object);
				RelativityGame.MainScreen.CameraPullRange = 100;
			}
			
			if((habitablePlanet != null) && (plan == habitablePlanet2.AsPlanet()))
			{
				bChangeStage = true;
				stage = 40;
				RelativityGame.MainScreen.CameraPullObject = new ObjectLink(habitablePlanet2.Object);
				RelativityGame.MainScreen.CameraPullRange = 100;
			}
			
			if((squishianPlanet != null) && (plan == squishianPlanet.AsPlanet()))
			{
				bChangeStage = true;
				stage = 60;
			}
		}
		
		public override void PlanetAttacked(Planet plan, Ship ship)
		{
			if(plan == squishianPlanet.Object)
			{
				if((stage == 46) || ((stage > 130) && (stage < 200)))
				{
					bChangeStage = true;
					stage = 50;
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(squishianPlanet.Object);
					RelativityGame.MainScreen.CameraPullRange = 30;
				}
			}
		}
		
		public override void ButtonClicked(int button, Messenger clicker)
		{
            switch(button)
            {
            	case (int)XInputHelper.ButtonID.A_Button:
          			if(!bChangeStage)
            		{
            			bChangeStage = true;
            			stage++;
            			
            			if(stage == 63)
  						{
  							stage = 300;
  						}
            			
            			if(stage == 10)
  						{
  							RelativityGame.MainScreen.PausePopup = new PauseMenuPopup(false, false, PauseMenuPopup.FROM_INTRO_FINSIHED);
  							RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_Paused;
  							
  							RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_FANFARE, 1.0f);
  							
  							RelativityGame.SoundManager.StopCommentry();
  						}
            		}
            		RelativityGame.MainScreen.Flags |= 256;
            		break;
            	case 5:
            		if(!bChangeStage)
            		{
            			bChangeStage = true;
            			stage++;
            		}
            		break;
            	case 1:
            		if(!bChangeStage && stage == 10)
            		{
            			bChangeStage = true;
            			stage++;
            		}
            		break;
            }
		}
		
		private void ChangeState()
		{
			Button nextButton;
			
			switch(stage)
			{
				case 1:
					if(RelativityGame.Options[OptionsPopup.OPTION_TEXT_ONLY] == 2)
					{
						pop = new TextPopup();
					
						RelativityGame.MainScreen.EmptyPopupList();
						RelativityGame.MainScreen.AddPopup(pop);
						pop.SetNumberOfLines(30);
				        pop.SetCentreAndMargin(70, 45);
						pop.LineFlags[0] |= TextPopup.TextLineFlag_Title;
						pop.AddTextFrom("content/Introduction/introduction01.txt", 0, 0, true);
						nextButton = new Button(pop);
						pop.AddButton(nextButton);
						nextButton.Position = new Vector2(610, 590);
						nextButton.Timer = 4;
						nextButton.MessageTo = this;	
          			}
          			else
          			{
          				imagePlayer = new ImagePlayer("Introduction/Intro1pics", this);
          				imagePlayer.MaxFadeTime = INTRO_FADE_TIME;
          				
          				RelativityGame.MainScreen.EmptyPopupList();
            			RelativityGame.MainScreen.AddPopup(imagePlayer);	
            			
						if(RelativityGame.DEV_SETUP)
						{
							nextButton = new Button(imagePlayer);
							imagePlayer.AddButton(nextButton);
							nextButton.Position = new Vector2(610, 590);
							nextButton.Timer = 2;
							nextButton.MessageTo = this;
						}
          			}
          			
          			bChangeStage = false;
					RelativityGame.Camera.CameraLookAt = new Vector3(0, 0, 15);
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_BlockSelection | RelativityScreen.Flag_BlockCameraMovement);
					
					RelativityGame.SoundManager.PlayIntro(1);
					break;
				case 2:
					if(RelativityGame.Options[OptionsPopup.OPTION_TEXT_ONLY] == 2)
					{
						pop = new TextPopup();
					
						RelativityGame.MainScreen.EmptyPopupList();
						RelativityGame.MainScreen.AddPopup(pop);
						pop.SetNumberOfLines(30);
				        pop.SetCentreAndMargin(70, 45);
						pop.LineFlags[0] |= TextPopup.TextLineFlag_Title;
						pop.AddTextFrom("content/Introduction/introduction02.txt", 0, 0, true);
						nextButton = new Button(pop);
						pop.AddButton(nextButton);
						nextButton.Position = new Vector2(610, 590);
						nextButton.MessageTo = this;
						nextButton.Timer = 4;
          			}
          			else
          			{
          				imagePlayer = new ImagePlayer("Introduction/Intro2pics", this);
          				imagePlayer.MaxFadeTime = INTRO_FADE_TIME;
          				
          				RelativityGame.MainScreen.EmptyPopupList();
            			RelativityGame.MainScreen.AddPopup(imagePlayer);
            			
						if(RelativityGame.DEV_SETUP)
						{
							nextButton = new Button(imagePlayer);
							imagePlayer.AddButton(nextButton);
							nextButton.Position = new Vector2(610, 590);
							nextButton.Timer = 2;
							nextButton.MessageTo = this;
						}
          			}
          			
          			bChangeStage = false;
					RelativityGame.Camera.CameraLookAt = new Vector3(0, 0, 15);
					
					RelativityGame.SoundManager.PlayIntro(2);
					break;
				case 3:
					if(RelativityGame.Options[OptionsPopup.OPTION_TEXT_ONLY] == 2)
					{
						pop = new TextPopup();
					
						RelativityGame.MainScreen.EmptyPopupList();
						RelativityGame.MainScreen.AddPopup(pop);
						pop.SetNumberOfLines(30);
				        pop.SetCentreAndMargin(70, 45);
						pop.LineFlags[0] |= TextPopup.TextLineFlag_Title;
						pop.AddTextFrom("content/Introduction/introduction03.txt", 0, 0, true);
						nextButton = new Button(pop);
						pop.AddButton(nextButton);
						nextButton.Position = new Vector2(610, 590);
						nextButton.MessageTo = this;
						nextButton.Timer = 4;
          			}
          			else
          			{
          				imagePlayer = new ImagePlayer("Introduction/Intro3pics", this);
          				imagePlayer.MaxFadeTime = INTRO_FADE_TIME;
          				
          				RelativityGame.MainScreen.EmptyPopupList();
            			RelativityGame.MainScreen.AddPopup(imagePlayer);
            			
						if(RelativityGame.DEV_SETUP)
						{
							nextButton = new Button(imagePlayer);
							imagePlayer.AddButton(nextButton);
							nextButton.Position = new Vector2(610, 590);
							nextButton.Timer = 2;
							nextButton.MessageTo = this;
						}
          			}
          			
          			bChangeStage = false;
					RelativityGame.Camera.CameraLookAt = new Vector3(0, 0, 15);
					
					RelativityGame.SoundManager.PlayIntro(3);
					break;
				case 4:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(5);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(120);
					pop.LineFlags[0] |= TextPopup.TextLineFlag_Title;
					pop.AddTextFrom("content/Introduction/introduction04.txt", 0, 0, true);
					nextButton = new Button(pop);
					pop.AddButton(nextButton);
					nextButton.Position = new Vector2(1050, 55);
					nextButton.MessageTo = this;
					nextButton.Timer = 4;
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_BlockSelection |
					                                    RelativityScreen.Flag_BlockCameraMovement);
					
					bChangeStage = false;
					RelativityGame.Camera.CameraLookAt = new Vector3(0, 0, 15);
					
					RelativityGame.SoundManager.PlayIntro(4);
					break;
				case 5:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.AddPopup(pop);
					
					if(pop.PreviousPopup != null)
						pop.PreviousPopup.RemoveNonImageButtons();
					
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(192);
					pop.SetY(465);
					pop.AddTextFrom("content/Introduction/introduction05.txt", 0, 0, true);
					nextButton = new Button(pop);
					pop.AddButton(nextButton);
					nextButton.Position = new Vector2(1050, 592);
					nextButton.MessageTo = this;
					nextButton.Timer = 15;
					if(!bLoadedStage)
					{
						homePlanet = new ObjectLink(new Planet());

						homePlanet.AsPlanet().Position = new Vector2(0, 0);
						homePlanet.AsPlanet().Mass = 4;
						homePlanet.AsPlanet().Radius = 4;
						homePlanet.AsPlanet().TextureName = "planet22";
						
						RelativityGame.Galaxies[0].AddHeavyObject(homePlanet.AsPlanet());
						homePlanet.AsPlanet().LoadRelativityContent();
					}
					
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_BlockSelection | RelativityScreen.Flag_BlockCameraMovement |
					                                    RelativityScreen.Flag_RenderContinuum);
					RelativityGame.Camera.CameraLookAt = new Vector3(0, 0, 15);
					bChangeStage = false;
					
					RelativityGame.SoundManager.PlayIntro(5);
					break;
				case 6:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(1);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(80);
					pop.Lines[0] = "Poor petunias....";
					nextButton = new Button(pop);
					pop.AddButton(nextButton);
					nextButton.Position = new Vector2(1050, 55);
					nextButton.MessageTo = this;
					nextButton.Timer = 2;
					
					if(!bLoadedStage)
					{
						Debris newDebris = new Debris();
						
						newDebris.Position = new Vector2(-17, 0);
						newDebris.Mass = 0.001f;
						newDebris.SpeedModifier = 2.5f;
						newDebris.Radius = 2;
						
						newDebris.TextureName = "SpaceJunk/Junk1";
						
						RelativityGame.Galaxies[0].AddHeavyObject(newDebris);
				
						newDebris.LoadRelativityContent();
					}
					
					RelativityGame.Camera.CameraLookAt = new Vector3(0, 0, 15);
					
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_BlockSelection |
					                                    RelativityScreen.Flag_BlockCameraMovement);
					bChangeStage = false;
					
					RelativityGame.SoundManager.PlayIntro(6);
					break;
				case 7:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.AddPopup(pop);
					
					if(pop.PreviousPopup != null)
						pop.PreviousPopup.RemoveNonImageButtons();
					
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(160);
					pop.SetY(495);
					pop.AddTextFrom("content/Introduction/introduction07.txt", 0, 0, true);
					nextButton = new Button(pop);
					pop.AddButton(nextButton);
					nextButton.Position = new Vector2(1050, 592);
					nextButton.MessageTo = this;
					nextButton.Timer = 8;
					
					if(homePlanet.Object != null)
						RelativityGame.Camera.CameraLookAt = new Vector3(homePlanet.Object.Position.X, 0, homePlanet.Object.Position.Y + 15);
					
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_BlockSelection | RelativityScreen.Flag_BlockCameraMovement);
					bChangeStage = false;
					
					RelativityGame.SoundManager.PlayIntro(7);
					break;
				case 8:				
					pop = new TextPopup();
					if(!bLoadedStage && (homePlanet.Object != null))
						homePlanet.AsPlanet().SetPlayerPlanet();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(80);
					pop.AddTextFrom("content/Introduction/introduction08.txt", 0, 0, true);
					nextButton = new Button(pop);
					pop.AddButton(nextButton);
					nextButton.Position = new Vector2(1050, 55);
					nextButton.MessageTo = this;
					nextButton.Timer = 2;
					
					if(homePlanet.Object != null)
						RelativityGame.Camera.CameraLookAt = new Vector3(homePlanet.Object.Position.X, 0, homePlanet.Object.Position.Y + 15);
					
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_BlockSelection | RelativityScreen.Flag_BlockCameraMovement);
					
					RelativityGame.SoundManager.PlayIntro(8);
					bChangeStage = false;                                          
					break;
				case 9:				
					if(!bLoadedStage)
					{
						homePlanet.AsPlanet().SetUninhabitedPlanet();
						
						RelativityGame.Galaxies[0].ClearHeavyObjectList();
						
						RelativityGame.TheGame.ResetGods();
						
						int restrictHabitable = 100000;
						CreatePlanetarySystem(new Vector2(-400f, 300), 5, 0, ref restrictHabitable);
						
						Object currObject = RelativityGame.Galaxies[0].HeavyObjectListHead;
						for(int i = 0; i < 3; i++)
							currObject = currObject.Next;
						
						homePlanet = new ObjectLink(currObject);
						currObject = currObject.Next;
						habitablePlanet =   new ObjectLink(currObject);

						homePlanet.AsPlanet().Mass = 4;
						homePlanet.AsPlanet().Radius = 4;
						homePlanet.AsPlanet().TextureName = "planet22";
						homePlanet.AsPlanet().AddInTime = 0;
						
						homePlanet.AsPlanet().LoadRelativityContent();
						
						homePlanet.AsPlanet().SetPlayerPlanet();

						habitablePlanet.AsPlanet().Mass = 3;
						habitablePlanet.AsPlanet().Radius = 4;
						habitablePlanet.AsPlanet().TextureName = "planet23";
						habitablePlanet.AsPlanet().LoadRelativityContent();
						habitablePlanet.AsPlanet().HabitableLevel = 0;

						homePlanet.AsPlanet().PlayerPlanet.BuildFlags[4] |= PlayerPlanet.BuildFlags_Built;
						homePlanet.AsPlanet().PlayerPlanet.BuildFlags[5] |= PlayerPlanet.BuildFlags_Built;
						homePlanet.AsPlanet().PlayerPlanet.BuildFlags[6] |= PlayerPlanet.BuildFlags_Built;
					}
					
					pop = new TextPopup();
				
					RelativityGame.MainScreen.AddPopup(pop);
					
					if(pop.PreviousPopup != null)
						pop.PreviousPopup.RemoveNonImageButtons();
					
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(160);
					pop.SetY(495);
					pop.AddTextFrom("content/Introduction/introduction09.txt", 0, 0, true);
					nextButton = new Button(pop);
					pop.AddButton(nextButton);
					nextButton.Position = new Vector2(1050, 592);
					nextButton.MessageTo = this;
					nextButton.Timer = 13;
					
					RelativityGame.Camera.CameraLookAt = new Vector3(homePlanet.Object.Position.X, 0, homePlanet.Object.Position.Y + 15);
					RelativityGame.MainScreen.CameraPullRange = 100;
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
					
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_BlockSelection | RelativityScreen.Flag_BlockCameraMovement);
					bChangeStage = false;
					
					RelativityGame.SoundManager.PlayIntro(9);
					break;
				case 10:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(100);
					pop.AddTextFrom("content/Introduction/introduction10.txt", 0, 0, true);
					Button movieButton = new Button(pop);
					pop.AddButton(movieButton);
					movieButton.Type = 1;
					movieButton.MessageTo = this;
					movieButton.Timer = 4;
					
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
					RelativityGame.MainScreen.CameraPullRange = 100;
				
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap);
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockCameraMovement;
					bChangeStage = false;
					
					RelativityGame.SoundManager.PlayIntro(10);
					break;	
				case 11:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.AddPopup(pop);
					
					if(pop.PreviousPopup != null)
						pop.PreviousPopup.RemoveNonImageButtons();
					
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(160);
					pop.SetY(495);
					pop.AddTextFrom("content/Introduction/introduction11.txt", 0, 0, true);
					nextButton = new Button(pop);
					pop.AddButton(nextButton);
					nextButton.Position = new Vector2(1050, 592);
					nextButton.MessageTo = this;
					nextButton.Timer = 8;
				
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(habitablePlanet.Object);
					RelativityGame.MainScreen.CameraPullRange = 10;
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_BlockSelection | RelativityScreen.Flag_RenderContinuum);
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_RenderMap;
					bChangeStage = false;
					
					RelativityGame.SoundManager.PlayIntro(11);
					break;
				case 12:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(140);
					pop.AddTextFrom("content/Introduction/introduction12.txt", 0, 0, true);
					
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
					RelativityGame.MainScreen.CameraPullRange = 20;
					
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap);
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
					bChangeStage = false;
					
					RelativityGame.CurrentFlowController.BuildFinished(0);
					
					RelativityGame.SoundManager.PlayIntro(12);
					break;
				case 13:				
					childPop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(childPop);
					
					if(!bLoadedStage)
					{
						homePlanet.AsPlanet().PlayerPlanet.AddNewShip();
						homePlanet.AsPlanet().PlayerPlanet.AddNewShip();
						homePlanet.AsPlanet().PlayerPlanet.AddNewShip();
						homePlanet.AsPlanet().PlayerPlanet.AddNewShip();
						homePlanet.AsPlanet().PlayerPlanet.AddNewShip();
					}
					
					childPop.SetNumberOfLines(10);
			        childPop.SetCentreAndMargin(70, 45);
					childPop.SetHeight(140);
					childPop.SetY(515);
					childPop.AddTextFrom("content/Introduction/introduction13.txt", 0, 0, true);
					
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(null);
					RelativityGame.MainScreen.CameraPullRange = 30;
					habitablePlanet.AsPlanet().HabitableLevel = 0;
					RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_RenderContinuum;
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_RenderMap;
					bChangeStage = false;
					
					RelativityGame.SoundManager.PlayIntro(13);
					break;
				case 14:				
					RelativityGame.MainScreen.EmptyPopupList();
					pop = new TextPopup();
					
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(140);
					pop.SetY(515);
					pop.AddTextFrom("content/Introduction/introduction14.txt", 0, 0, true);
					
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderMap | RelativityScreen.Flag_RenderContinuum);
					bChangeStage = false;
					
					RelativityGame.SoundManager.PlayIntro(14);
					
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
				
					break;
				case 19:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(113);
					pop.AddTextFrom("content/Introduction/introduction19.txt", 0, 0, true);
					nextButton = new Button(pop);
					pop.AddButton(nextButton);
					nextButton.Position = new Vector2(1050, 88);
					nextButton.MessageTo = this;
					nextButton.Timer = 3;
					
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(habitablePlanet.Object);
					RelativityGame.MainScreen.CameraPullRange = 20;
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap | RelativityScreen.Flag_BlockSelection);
					bChangeStage = false;
					
					RelativityGame.SoundManager.PlayIntro(19);
					break;
				case 20:				
					pop = new TextPopup();
					if(!bLoadedStage)
					{
						int restrictHabitable = 100000;
						Object currObject = CreatePlanetarySystem(new Vector2(400, 200), 3, 0, ref restrictHabitable);
						for(int i = 0; i < 4; i++)
							currObject = currObject.Next;
						habitablePlanet2 = new ObjectLink(currObject);
						habitablePlanet2.AsPlanet().HabitableLevel = 0;
					}
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(165);
					nextButton = new Button(pop);
					pop.AddButton(nextButton);
					nextButton.Position = new Vector2(1050, 145);
					nextButton.MessageTo = this;
					nextButton.Timer = 10;
					
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
					RelativityGame.MainScreen.CameraPullRange = 20;
					
					pop.AddTextFrom("content/Introduction/introduction20.txt", 0, 0, true);
					
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap);
					bChangeStage = false;
					
					RelativityGame.SoundManager.PlayIntro(20);
					RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_BlockSelection;
					break;
				case 21:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(300);
					nextButton = new Button(pop);
					pop.AddButton(nextButton);
					nextButton.Position = new Vector2(1140, 283);
					nextButton.MessageTo = this;
					nextButton.Timer = 10;
					
					pop.AddTextFrom("content/Introduction/introduction21.txt", 0, 0, true);
					
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap);
					bChangeStage = false;
					
					RelativityGame.SoundManager.PlayIntro(21);
					RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_BlockSelection;
					
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
					RelativityGame.MainScreen.CameraPullRange = 20;
					break;
				case 22:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(280);
					nextButton = new Button(pop);
					pop.AddButton(nextButton);
					nextButton.Position = new Vector2(1120, 253);
					nextButton.MessageTo = this;
					nextButton.Timer = 10;
					
					pop.AddTextFrom("content/Introduction/introduction22.txt", 0, 0, true);
					
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap);
					bChangeStage = false;
					
					RelativityGame.SoundManager.PlayIntro(22);
					RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_BlockSelection;
					
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
					RelativityGame.MainScreen.CameraPullRange = 20;
					break;
				case 23:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(220);
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(120);
					pop.SetY(535);
					pop.AddTextFrom("content/Introduction/introduction23.txt", 0, 0, true);
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderMap | RelativityScreen.Flag_RenderContinuum);
					bChangeStage = false;
					
					RelativityGame.SoundManager.PlayIntro(23);
					
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
					
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
					RelativityGame.MainScreen.CameraPullRange = 20;
				
					break;
				case 24:				
					stage++;
					break;
				case 25:				
					RelativityGame.MainScreen.EmptyPopupList();
					pop = new TextPopup();
					
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(140);
					pop.SetY(515);
					pop.AddTextFrom("content/Introduction/introduction25.txt", 0, 0, true);
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderMap | RelativityScreen.Flag_RenderContinuum);
					bChangeStage = false;
					RelativityGame.SoundManager.PlayIntro(25);
					
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
					
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
					RelativityGame.MainScreen.CameraPullRange = 30;
				
					break;
				case 26:				
					stage++;
					break;
				case 27:				
					RelativityGame.MainScreen.EmptyPopupList();
					pop = new TextPopup();
					
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(140);
					pop.SetY(515);
					pop.AddTextFrom("content/Introduction/introduction27.txt", 0, 0, true);
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderMap | RelativityScreen.Flag_RenderContinuum);
					bChangeStage = false;
					RelativityGame.SoundManager.PlayIntro(27);
					
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
					
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
					RelativityGame.MainScreen.CameraPullRange = 100;
				
					break;
				case 28:				
					RelativityGame.MainScreen.EmptyPopupList();
					pop = new TextPopup();
					
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(200);
					pop.AddTextFrom("content/Introduction/introduction28.txt", 0, 0, true);
					nextButton = new Button(pop);
					pop.AddButton(nextButton);
					nextButton.Position = new Vector2(1140, 183);
					nextButton.MessageTo = this;
					nextButton.Timer = 14;
					
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderMap | RelativityScreen.Flag_RenderContinuum);
					bChangeStage = false;
					RelativityGame.SoundManager.PlayIntro(28);
					
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_LockLookAt;
					
					RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_BlockSelection;
					
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
					RelativityGame.MainScreen.CameraPullRange = 30;
					RelativityGame.MainScreen.CentralWheelMenu = null;
					break;				
				case 29:				
					RelativityGame.MainScreen.EmptyPopupList();
					pop = new TextPopup();
					
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
					pop.SetCentreAndMargin(70, 45);
					pop.SetWidth(700);
					pop.SetHeight(125);
					pop.SetY(525);
			        pop.AddTextFrom("content/Introduction/introduction29.txt", 0, 0, true);
					
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderMap | RelativityScreen.Flag_RenderContinuum);
					bChangeStage = false;
					RelativityGame.SoundManager.PlayIntro(29);
					
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_LockLookAt;
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
					
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
					RelativityGame.MainScreen.CameraPullRange = 30;
					RelativityGame.MainScreen.CentralWheelMenu = null;
					
					break;
					
				case 35:				
					RelativityGame.MainScreen.EmptyPopupList();
					pop = new TextPopup();
					
					RelativityGame.MainScreen.AddPopup(pop);
					
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(160);
					pop.SetY(495);
					pop.AddTextFrom("content/Introduction/introduction35.txt", 0, 0, true);
					nextButton = new Button(pop);
					pop.AddButton(nextButton);
					nextButton.Position = new Vector2(1050, 592);
					nextButton.MessageTo = this;
					nextButton.Timer = 6;
					
					if(homePlanet.Object != null)
					{
						RelativityGame.Camera.CameraLookAt = new Vector3(homePlanet.Object.Position.X, 0, homePlanet.Object.Position.Y + 15);
						RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
					}
			
					RelativityGame.MainScreen.CameraPullRange = 10;
					RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_RenderContinuum;
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_RenderMap;
					RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_BlockSelection;
					bChangeStage = false;
					
					RelativityGame.SoundManager.PlayIntro(35);
					break;
					
				case 36:
					stage = 10;
					break;
					
				case 40:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(150);
					pop.AddTextFrom("content/Introduction/introduction40.txt", 0, 0, true);
					nextButton = new Button(pop);
					pop.AddButton(nextButton);
					nextButton.Position = new Vector2(1050, 135);
					nextButton.MessageTo = this;
					nextButton.Timer = 10;
					
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap | RelativityScreen.Flag_BlockSelection);
					bChangeStage = false;
					
					RelativityGame.SoundManager.PlayIntro(40);
					break;	
				case 41:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetWidth(700);
					pop.SetHeight(125);
					pop.SetY(525);
			        pop.AddTextFrom("content/Introduction/introduction41.txt", 0, 0, true);
					
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap | RelativityScreen.Flag_BlockSelection);
					bChangeStage = false;
					RelativityGame.SoundManager.PlayIntro(41);
					break;
				case 42:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(15);
					pop.SetCentreAndMargin(230, 130);
			        pop.AddTextFrom("content/Introduction/introduction42.txt", 0, 0, true);
					
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap);
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
					bChangeStage = false;
					RelativityGame.SoundManager.PlayIntro(42);
					
					completeTimer = 12;
					break;
				case 43:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(150);
					pop.AddTextFrom("content/Introduction/introduction43.txt", 0, 0, true);
					nextButton = new Button(pop);
					pop.AddButton(nextButton);
					nextButton.Position = new Vector2(1050, 135);
					nextButton.MessageTo = this;
					nextButton.Timer = 8;
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap | RelativityScreen.Flag_BlockSelection);
					bChangeStage = false;
					RelativityGame.SoundManager.PlayIntro(43);
					
					RelativityGame.CurrentFlowController.InventionFlags[0] |= InventionFlags_Invented;
					RelativityGame.CurrentFlowController.InventionFlags[1] |= InventionFlags_Invented;
					RelativityGame.CurrentFlowController.InventionFlags[2] |= InventionFlags_Invented;
					RelativityGame.CurrentFlowController.InventionFlags[6] |= InventionFlags_Invented;
					RelativityGame.CurrentFlowController.InventionFlags[7] |= InventionFlags_Invented;
					RelativityGame.CurrentFlowController.InventionFlags[8] |= InventionFlags_Invented;
					RelativityGame.CurrentFlowController.InventionFlags[12] |= InventionFlags_Invented;
					RelativityGame.CurrentFlowController.InventionFlags[13] |= InventionFlags_Invented;
					RelativityGame.CurrentFlowController.InventionFlags[14] |= InventionFlags_Invented;
					RelativityGame.CurrentFlowController.InventionFlags[15] |= InventionFlags_Invented;
					RelativityGame.CurrentFlowController.InventionFlags[16] |= InventionFlags_Invented;
					RelativityGame.CurrentFlowController.InventionFlags[17] |= InventionFlags_Invented;
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(null);
					
					break;
				case 44:
					junkToDestroy = 5;
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap);
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
					
					bChangeStage = false;
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(null);
					break;
				case 45:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(250);
					pop.AddTextFrom("content/Introduction/introduction45.txt", 0, 0, true);
					
					if(!bLoadedStage)
					{
						int restrictHabitable = 100000;
						Object currObject = CreatePlanetarySystem(new Vector2(200, -400), 19, 0, ref restrictHabitable);
						for(int i = 0; i < 4; i++)
						{
							currObject = currObject.Next;
							((Planet) currObject).HabitableLevel = 4;
						}
						squishianPlanet = new ObjectLink(currObject);
						squishianPlanet.AsPlanet().SetSquishianPlanet();
					}
					
					nextButton = new Button(pop);
					pop.AddButton(nextButton);
					nextButton.Position = new Vector2(1080, 225);
					nextButton.MessageTo = this;
					nextButton.Timer = 12;
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap);
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_LockLookAt;
					bChangeStage = false;
					RelativityGame.SoundManager.PlayIntro(45);
					RelativityGame.MainScreen.ControlledShip = null;
					break;				
				case 46:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
					pop.SetCentreAndMargin(70, 45);
					pop.SetWidth(700);
					pop.SetHeight(125);
					pop.SetY(525);
					pop.AddTextFrom("content/Introduction/introduction140b.txt", 0, 0, true);
					
					bChangeStage = false;
					
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_LockLookAt;
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(null);
					break;
				case 50:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(160);
					pop.SetY(495);
					pop.AddTextFrom("content/Introduction/introduction50.txt", 0, 0, true);
					RelativityGame.SoundManager.PlayIntro(50);
					nextButton = new Button(pop);
					pop.AddButton(nextButton);
					nextButton.Position = new Vector2(1050, 592);
					nextButton.MessageTo = this;
					nextButton.Timer = 10;
					
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap | RelativityScreen.Flag_BlockSelection);
					bChangeStage = false;
					RelativityGame.MainScreen.ControlledShip = null;
					
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(squishianPlanet.Object);
					break;
				case 51:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(190);
					pop.AddTextFrom("content/Introduction/introduction51.txt", 0, 0, true);
					
					RelativityGame.SoundManager.PlayIntro(51);
					
					nextButton = new Button(pop);
					pop.AddButton(nextButton);
					nextButton.Position = new Vector2(1110, 173);
					nextButton.MessageTo = this;
					nextButton.Timer = 14;
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap);
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
					bChangeStage = false;
					RelativityGame.MainScreen.ControlledShip = null;
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(null);
				
					break;
				case 52:				
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap);
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
					bChangeStage = false;
					
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(null);
					break;
				case 60:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.ClearAllMenus();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(250);
					pop.AddTextFrom("content/Introduction/introduction60.txt", 0, 0, true);
					RelativityGame.SoundManager.PlayIntro(60);
					nextButton = new Button(pop);
					pop.AddButton(nextButton);
					nextButton.Position = new Vector2(1050, 231);
					nextButton.MessageTo = this;
					nextButton.Timer = 15;
					
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap);
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
					bChangeStage = false;
					RelativityGame.MainScreen.ControlledShip = null;
	
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(null);
					break;
				case 61:
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap);
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
					bChangeStage = false;
	
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(null);
					
					RelativityGame.MainScreen.FirstTimeBuilt(10);
	
					RelativityGame.SoundManager.StopCommentry();
					break;
				case 62:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
			        pop.SetCentreAndMargin(70, 45);
					pop.SetHeight(250);
					pop.AddTextFrom("content/Introduction/introduction62.txt", 0, 0, true);
					RelativityGame.SoundManager.PlayIntro(62);
					nextButton = new Button(pop);
					pop.AddButton(nextButton);
					nextButton.Position = new Vector2(1050, 231);
					nextButton.MessageTo = this;
					nextButton.Timer = 8;
					
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap);
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
					bChangeStage = false;
					RelativityGame.MainScreen.ControlledShip = null;
	
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(null);
					break;
				case 140:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
					pop.SetCentreAndMargin(70, 45);
					pop.SetWidth(700);
					pop.SetHeight(125);
					pop.SetY(525);
					if((squishianPlanet != null) && (squishianPlanet.Object != null))
			        	pop.AddTextFrom("content/Introduction/introduction140b.txt", 0, 0, true);
					else
			        	pop.AddTextFrom("content/Introduction/introduction140.txt", 0, 0, true);
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap);
					bChangeStage = false;
					
					if((squishianPlanet != null) && (squishianPlanet.Object != null))
						RelativityGame.SoundManager.PlayIntro(80);
					else
						RelativityGame.SoundManager.PlayIntro(74);
					break;
				case 150:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
					pop.SetCentreAndMargin(70, 45);
					pop.SetWidth(700);
					pop.SetHeight(125);
					pop.SetY(525);
			        pop.AddTextFrom("content/Introduction/introduction150.txt", 0, 0, true);
					RelativityGame.SoundManager.PlayIntro(75);
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
					RelativityGame.MainScreen.CameraPullRange = 20;
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap);
					bChangeStage = false;
					break;	
				case 160:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
					pop.SetCentreAndMargin(70, 45);
					pop.SetWidth(700);
					pop.SetHeight(125);
					pop.SetY(525);
					
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
					RelativityGame.MainScreen.CameraPullRange = 20;
					
			        pop.AddTextFrom("content/Introduction/introduction160.txt", 0, 0, true);
					RelativityGame.SoundManager.PlayIntro(76);
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap);
					bChangeStage = false;
					break;
				case 170:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
					pop.SetCentreAndMargin(70, 45);
					pop.SetWidth(700);
					pop.SetHeight(125);
					pop.SetY(525);
					
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
					RelativityGame.MainScreen.CameraPullRange = 20;
					
			        pop.AddTextFrom("content/Introduction/introduction170.txt", 0, 0, true);
					RelativityGame.SoundManager.PlayIntro(77);
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap);
					bChangeStage = false;
					break;
				case 180:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
					pop.SetCentreAndMargin(70, 45);
					pop.SetWidth(720);
					pop.SetHeight(125);
					pop.SetY(525);
					
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
					RelativityGame.MainScreen.CameraPullRange = 20;
					
			        pop.AddTextFrom("content/Introduction/introduction180.txt", 0, 0, true);
					RelativityGame.SoundManager.PlayIntro(78);
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap);
					bChangeStage = false;
					break;				
				case 190:				
					pop = new TextPopup();
					
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.AddPopup(pop);
					pop.SetNumberOfLines(10);
					pop.SetCentreAndMargin(70, 45);
					pop.SetWidth(700);
					pop.SetHeight(125);
					pop.SetY(525);
					
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(homePlanet.Object);
					RelativityGame.MainScreen.CameraPullRange = 20;
					
			        pop.AddTextFrom("content/Introduction/introduction190.txt", 0, 0, true);
					RelativityGame.SoundManager.PlayIntro(79);
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap);
					bChangeStage = false;
					break;
					
				case 300:
					RelativityGame.MainScreen.EmptyPopupList();
					RelativityGame.MainScreen.Flags |= (RelativityScreen.Flag_RenderContinuum | RelativityScreen.Flag_RenderMap);
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
					bChangeStage = false;
					
					RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_FANFARE, 1.0f);
					
					IsLevelComplete = true;
					RelativityGame.MainScreen.CameraPullObject = new ObjectLink(null);
					
					RelativityGame.MainScreen.PausePopup = new PauseMenuPopup(RelativityGame.CurrentFlowController.IsLevelComplete, RelativityGame.CurrentFlowController.IsLevelFailed,
					                                                          RelativityGame.CurrentFlowController.GetFrom());
					RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_Paused;
					break;
				
				default:
					break;
			}
			
			bLoadedStage = false;            			                          		
		}
	}	// IntroductionController
}	// namespace Relativity
