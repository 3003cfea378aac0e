/*
 * Shows a nine-slot load or save menu and carries out the chosen load or save one frame later in
 * Update. The constructor sets a list request, and the first Update reads slot labels from the
 * storage device. Pressing A either sets a request flag directly or opens a SurePopup whose answer
 * comes back through SureResult. Update then runs the save or load, unlinks this popup, unpauses
 * the main screen and shows a result message. Button and stick input is ignored while any request
 * flag is set and is routed to a child popup when one is open.
 */
#region Using Directives

using System;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

#endregion

namespace Relativity
{
	public class LoadSaveMenuPopup : SelectionPopup
	{
		// Member Variables
        bool m_bSaveRequested, m_bLoadRequested, m_bListRequested;

        /// <summary>
        /// True when the menu is opened from the front end. B or Start then returns to the front
        /// end, a load skips the confirmation, and the value is passed on to DoLoadGame.
        /// </summary>
        bool m_bFromMain;

        /// <summary>
        /// Slot index 0 to 8 used by the pending save or load. It is copied from currentSelected
        /// when the request is made and read in Update.
        /// </summary>
        int slot;

        /// <summary>
        /// Chooses load behaviour (only non-empty slots, confirm unless from main) or save
        /// behaviour (every slot, always confirm).
        /// </summary>
        bool loadmenu;

        /// <summary>
        /// One flag per slot, true until FillList finds that slot's save file. In load mode,
        /// pressing A on an empty slot does nothing here.
        /// </summary>
        bool[] slotEmpty;


		public LoadSaveMenuPopup(bool load, bool bMain)
		{
            m_bFromMain = bMain;

            loadmenu = load;

            if (loadmenu)
                title = "Load Game";
            else
                title = "Save Game";

            // The count of nine must match the size of slotEmpty and the savegame0 to savegame8
            // file names read by FillList.
            SetNumberOfLines(9);
            numSelections = 9;

            slotEmpty = new bool[9];

            // Insets the popup rectangle by 315 on the left and right and 152 on the top and
            // bottom; see SetCentreAndMargin.
            SetCentreAndMargin(315, 152);

            m_bSaveRequested = m_bLoadRequested = false;
            // Reading the list is deferred to the first Update. Until then, input is blocked by
            // the check in PassButtonPress.
            m_bListRequested = true;

            // Placeholder labels stay in place if storage is unavailable or FillList fails.
            FillListEmpty();

            slot = 0;
        }

        /// <summary>
        /// Only sets the flag. The slot keeps its current value, which is 0 unless a selection has
        /// already been made.
        /// </summary>
        public void Load()
        {
            m_bLoadRequested = true;
        }

        public void FillListEmpty()
        {
            for (int i = 0; i < numSelections; i++)
            {
                lines[i] = "Slot " + (i + 1) + " - Empty";
                slotEmpty[i] = true;
            }
        }
        /// <summary>
        /// Opens the "SaveGames" container and checks for savegameN.sav for each slot. Index 2, for
        /// example, maps to savegame2.sav and is shown as "Slot 3 - " followed by that file's first
        /// line. Slots with no file are left as they were, not reset to empty. Any exception ends
        /// the scan silently, so labels already set stay and the rest keep their old text.
        /// </summary>
        public void FillList(StorageDevice device)
        {
            

            try
            {
                // Open a storage container.
                using StorageContainer container = device.OpenContainer("SaveGames");

                for (int i = 0; i < numSelections; i++)
                {
                    // Check file exists
                    string filename = "savegame" + i + ".sav";
                    string filepath = Path.Combine(container.Path, filename);

                    if (File.Exists(filepath))
                    {
                        // The "Full" label remains only if reading the file throws, and that
                        // exception also ends the loop.
                        lines[i] = "Slot " + (i + 1) + " - Full";
                        slotEmpty[i] = false;

                        // Get the save date
                        using (StreamReader sr = new StreamReader(filepath))
                        {
                            string saveDate = sr.ReadLine();

                            lines[i] = "Slot " + (i + 1) + " - " + saveDate;
                        }
                        
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Load is chosen when passParam is 1, and save for any other value; here 1 is used for the
        /// load confirmation and 2 for save. A negative answer leaves every flag unchanged. The
        /// slot is taken from currentSelected at the moment of the answer.
        /// </summary>
        public override void SureResult(bool bResult, int passParam)
        {
            // Depending on what passParam is, it is a load request or a save request
            if (bResult)
            {
                if (passParam == 1)
                {
                    // Do load
                    m_bLoadRequested = true;
                    slot = currentSelected;
                }
                else
                {
                    // Do Save
                    m_bSaveRequested = true;
                    slot = currentSelected;
                }
            }
        }

		public override bool PassButtonPress(int button, GameTime gameTime)
		{
            // Dont bother if we are saving or loading or listing

            if (m_bSaveRequested || m_bLoadRequested || m_bListRequested)
                return false;

 			// While a child popup is open, the base class handles the press, which keeps the
 			// menu's own actions from firing underneath it.
 			if (nextPopup != null)		
				return base.PassButtonPress(button, gameTime);


			if (button == (int)XInputHelper.ButtonID.B_Button || button == (int)XInputHelper.ButtonID.Start_Button)
			{
                // From the front end, leaving returns there. Otherwise this popup is removed from
                // the chain by clearing both links.
                if (m_bFromMain)
                {
                    RelativityGame.TheGame.GotoFrontEnd();
                }
                else
                {
                    // Wind back popups
                    if (PreviousPopup != null)
                        PreviousPopup.NextPopup = null;
                    PreviousPopup = null;
                }
                return false;
			}

            // If ive pressed confirm ive selected
            if (numSelections > 0)
            {
                if (button == (int)XInputHelper.ButtonID.A_Button)
                {
                    if (loadmenu)
                    {
                        // Pressing A on an empty slot in load mode falls through to the base
                        // handler.
                        if (!slotEmpty[currentSelected])
                        {
                            // From the front end there is no current game to lose, so the load is
                            // requested without asking.
                            if (m_bFromMain)
                            {
                                m_bLoadRequested = true;
                                slot = currentSelected;
                            }
                            else
                            {
                                // Put up a sure request
                                SurePopup pop = new SurePopup(this, 1, "Load Game - Unsaved progress will be lost?");
                                nextPopup = pop;
                                pop.PreviousPopup = this;

                                return false;
                            }
                        }
                    }
                    else
                    {
                        // Put up a sure request
                        SurePopup pop = new SurePopup(this, 2, "Save Game - Overwrite slot?");
                        nextPopup = pop;
                        pop.PreviousPopup = this;

                        return false;
                    }
                }
            }


			return base.PassButtonPress(button, gameTime);		

		}

        /// <summary>
        /// An open child popup sees the stick first; if it returns false, this menu does nothing
        /// more. The left stick moves the selection vertically and wraps around: from index 0,
        /// pushing up gives -1, which becomes 8. The right stick is left unhandled and returns
        /// true.
        /// </summary>
        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
		{
            if (nextPopup != null)
            {
                if (nextPopup.PassThumbStick(X, Y, bRight, gameTime) == false)
                {
                    return false;
                }
            }

            // This is for moving the current selected
            if (!bRight && numSelections > 0)
            {
                // Control Left Thumb Stick Vertically to adjust pause menu
                if (moveTimer > 0)
                {
                    // While the repeat timer is positive, the stick only counts the timer down, so
                    // a held stick moves the selection at most once every 0.2 seconds.
                    float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
                    moveTimer -= seconds;
                }
                else
                {
                    float absY = Math.Abs(Y);

                    // Deflection of 0.5 or less is treated as centred.
                    if (absY > 0.5f)
                    {
                        // A positive Y (up) lowers the index, moving the selection up the list.
                        if (Y > 0)
                        {
                            currentSelected--;
                            moveTimer = 0.2f;
                            if (currentSelected < 0)
                                currentSelected = numSelections - 1;

                        }
                        else
                        {
                            currentSelected++;
                            moveTimer = 0.2f;
                            if (currentSelected >= numSelections)
                                currentSelected = 0;
                        }
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles the deferred requests in the order list, save, load. Each one runs only when the
        /// storage check passes, but its flag is cleared either way. A list request with no storage
        /// is therefore never retried.
        /// </summary>
        public override void Update()
        {
            // Check for list request
            if (m_bListRequested)
            {
                if (PlayerIndexExtensions.CanSaveOrLoadGame())
                {
                    FillList(RelativityGame.StorageDevice);
                }

                m_bListRequested = false;
            }

            // Check for save request

            if (m_bSaveRequested)
            {
                // This stays false when storage is unavailable, so the user sees "Save Failed".
                bool result = false;

                if (PlayerIndexExtensions.CanSaveOrLoadGame())
                {
                    // Do the save
                   result = RelativityGame.DoSaveGame(RelativityGame.StorageDevice, slot);
                }

                m_bSaveRequested = false;

                // Whatever the result, the menu leaves the popup chain and the main screen drops
                // its pause popup and pause flag before the message is shown.
                if (PreviousPopup != null)
                    PreviousPopup.NextPopup = null;
                PreviousPopup = null;

                RelativityGame.MainScreen.PausePopup = null;
                RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_Paused;

                if (result)
                    RelativityGame.MainScreen.AddInfoPausePopup("Game Saved", 250, 280, 1.5f, false);
                else
                    RelativityGame.MainScreen.AddInfoPausePopup("Save Failed", 250, 280, 1.5f, false);
            }


            // Check for load  request

            if (m_bLoadRequested)
            {
                // As with saving, a load with no storage available reports "Load Failed".
                bool result = false;

                if (PlayerIndexExtensions.CanSaveOrLoadGame())
                {
                    // Do the load
                    result = RelativityGame.DoLoadGame(RelativityGame.StorageDevice, slot, m_bFromMain);
                }

                m_bLoadRequested = false;

                if (PreviousPopup != null)
                    PreviousPopup.NextPopup = null;
                PreviousPopup = null;

                RelativityGame.MainScreen.PausePopup = null;
                RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_Paused;

                if (result)
                {
                    // Move the camera to a planet

                    if (RelativityGame.Gods[Planet.GOD_PLAYER].NumPlanets > 0)
                    {
                        // The star's 2D position maps to X and Z of the camera target, with Y set
                        // to 0.
                        Star planStar = RelativityGame.Gods[Planet.GOD_PLAYER].Planets[0].PlanetStar.AsStar();

                        if (planStar != null)
                            RelativityGame.Camera.CameraLookAt = new Vector3(planStar.Position.X, 0, planStar.Position.Y);
                    }

                    if (RelativityGame.MainScreen.ControlledShip != null)
                    {
                        // Move camera towards ship
                        RelativityGame.Camera.CameraLookAt = new Vector3(RelativityGame.MainScreen.ControlledShip.Position.X, 0, RelativityGame.MainScreen.ControlledShip.Position.Y);
                    }
                    

                    RelativityGame.MainScreen.AddInfoPausePopup("Game Loaded", 250, 280, 1.5f, true);
                }
                else
                    RelativityGame.MainScreen.AddInfoPausePopup("Load Failed", 250, 280, 1.5f, true);
            }

            base.Update();
        }

        /// <summary>
        /// Builds a rectangle inset by the margins on both sides. With xmargin 315, the width is
        /// SCREEN_X minus 630, and the height is SCREEN_Y minus twice ymargin.
        /// </summary>
        public override void SetCentreAndMargin(int xmargin, int ymargin)
        {
            int width = RelativityGame.SCREEN_X - 2 * xmargin;
            

            rectangle = new Rectangle(xmargin, ymargin, width, RelativityGame.SCREEN_Y - 2 * ymargin);

        }

        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // An open child popup, such as the confirmation, is drawn in place of this menu rather
            // than on top of it.
            if (nextPopup != null)
            {
                nextPopup.Render(spriteBatch, gameTime);
                return;
            }

            base.Render(spriteBatch, gameTime);
        }
	}
}
