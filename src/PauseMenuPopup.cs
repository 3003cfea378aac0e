/*
 * Builds the pause or end-of-level menu for the current game state and dispatches its entries. The
 * constructor picks one layout from the preview, intro-finished, finished, failed and plain cases,
 * and stores each action's position in an index field. Actions missing from a layout get indices
 * at or past numSelections, so they never match a selection. Help, load, save and confirmations
 * open a child in nextPopup, which then takes input and is drawn instead of this menu; SureResult
 * receives a confirmation's answer. Each close path unlinks from PreviousPopup, clears
 * MainScreen.PausePopup and clears Flag_Paused.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;


namespace Relativity
{
    public class PauseMenuPopup : SelectionPopup
    {
        /// <summary>
        /// Values for the from argument, which the constructor uses to choose the layout. After a
        /// finished game, FROM_LAST_LEVEL falls into the branch for any value other than normal or
        /// intro.
        /// </summary>
        public const int FROM_NORMAL_LEVEL = 0;
        public const int FROM_LAST_LEVEL = 1;
        public const int FROM_INTRO_LEVEL = 2;
        public const int FROM_INTRO_FINSIHED = 3;
        public const int FROM_PREVIEW = 4;
        
        /// <summary>
        /// The handle from the storage device selector call, checked by Update.
        /// </summary>
        IAsyncResult result;
        /// <summary>
        /// A pending save or load request makes PassButtonPress ignore every button until Update
        /// completes it.
        /// </summary>
        private bool m_bSaveRequested;
        private bool m_bLoadRequested;

        /// <summary>
        /// Each action's position in the current layout, compared with currentSelected in
        /// PassButtonPress.
        /// </summary>
        private int helpIdx;
        private int loadIdx;
        private int saveIdx;
        private int exitIdx;
        private int nextIdx;
        private int continueIdx;
        private int restartIdx;
        private int moveOnIdx;

        protected int from;

        /// <summary>
        /// When set, B and Start do not close the menu, so a failed level can only be left through
        /// an entry.
        /// </summary>
        protected bool bFailed;

        public PauseMenuPopup(bool gameFinished, bool gameFailed, int from)
        {
            // A default that keeps move-on out of reach. Only the tutorial-complete layout makes
            // it selectable, at 0.
            moveOnIdx = 10;
            bFailed = gameFailed;
            // Sounds of the first galaxy stop as soon as the menu is built, whichever layout
            // follows.
            RelativityGame.Galaxies[0].StopAllSounds();
            if (from == PauseMenuPopup.FROM_PREVIEW)
            {
                title = "Paused";
                SetNumberOfLines(3);
                numSelections = 3;
                lines[0] = "Continue Preview";
                lines[1] = "Help";
                lines[2] = "Quit";

                // Save, restart, load and next get 3 to 6, past the three entries, so they cannot
                // be chosen.
                continueIdx = 0;
                helpIdx = 1;
                exitIdx = 2;
                saveIdx = 3;
                restartIdx = 4;
                loadIdx = 5;
                nextIdx = 6;
                SetCentreAndMargin(450, 250);
            }
            else
            {
                if (from == PauseMenuPopup.FROM_INTRO_FINSIHED)
                {
                    title = "Congratulations! Intro Complete!";
                    SetNumberOfLines(2);
                    numSelections = 2;
                    lines[0] = "Move on to the tutorial";
                    lines[1] = "Exit to menu";

                    // Entry 0 maps to continueIdx, so choosing it closes the menu as Continue
                    // does.
                    continueIdx = 0;
                    exitIdx = 1;
                    nextIdx = 2;
                    moveOnIdx = 3;
                    helpIdx = 4;
                    loadIdx = 5;
                    saveIdx = 6;
                    restartIdx = 7;
                    SetCentreAndMargin(350, 280);
                }
                else
                {
                    if (gameFinished)
                    {
                        title = "Congratulations! Level Complete!";

                        // After a finished game, FROM_INTRO_LEVEL gives the tutorial layout and
                        // any other non-normal value gives the campaign layout.
                        if (from != PauseMenuPopup.FROM_NORMAL_LEVEL)
                        {
                            if (from == PauseMenuPopup.FROM_INTRO_LEVEL)
                            {
                                title = "Congratulations! Tutorial Complete!";

                                SetNumberOfLines(6);
                                numSelections = 6;
                                lines[0] = "Move on to the campaign";
                                lines[1] = "Continue playing this level for a bit";
                                lines[2] = "Help";
                                lines[3] = "Load";
                                lines[4] = "Save";
                                lines[5] = "Quit";

                                // nextIdx 7 and restartIdx 6 lie past the six entries. Entry 0
                                // runs MoveOnToCampaign through moveOnIdx.
                                nextIdx = 7;
                                moveOnIdx = 0;
                                continueIdx = 1;
                                helpIdx = 2;
                                loadIdx = 3;
                                saveIdx = 4;
                                exitIdx = 5;
                                restartIdx = 6;

                                SetCentreAndMargin(350, 210);
                            }
                            else
                            {
                                title = "Congratulations! Campaign Complete!";
                                SetNumberOfLines(6);
                                numSelections = 6;
                                lines[0] = "Finish Campaign";
                                lines[1] = "Continue playing this level for a bit";
                                lines[2] = "Help";
                                lines[3] = "Load";
                                lines[4] = "Save";
                                lines[5] = "Quit";
                                // Entry 0 runs GotToNextLevel through nextIdx.
                                nextIdx = 0;
                                continueIdx = 1;
                                helpIdx = 2;
                                loadIdx = 3;
                                saveIdx = 4;
                                exitIdx = 5;
                                restartIdx = 6;

                                SetCentreAndMargin(350, 210);
                            }
                        }
                        else
                        {
                            SetNumberOfLines(6);
                            numSelections = 6;
                            lines[0] = "Move on to the next level";
                            lines[1] = "Continue playing this level for a bit";
                            lines[2] = "Help";
                            lines[3] = "Load";
                            lines[4] = "Save";
                            lines[5] = "Quit";
                            nextIdx = 0;
                            continueIdx = 1;
                            helpIdx = 2;
                            loadIdx = 3;
                            saveIdx = 4;
                            exitIdx = 5;
                            restartIdx = 6;

                            SetCentreAndMargin(350, 210);
                        }
                    }
                    else if (gameFailed)
                    {
                        title = "Level Failed - No Toodians left :(";
                        SetNumberOfLines(5);
                        numSelections = 5;
                        lines[0] = "Restart Level";
                        lines[1] = "Help";
                        lines[2] = "Load";
                        lines[3] = "Save";
                        lines[4] = "Quit";

                        // In this layout restart sits at 0, so it restarts at once, without the
                        // confirmation used when restartIdx is 4.
                        restartIdx = 0;
                        helpIdx = 1;
                        loadIdx = 2;
                        saveIdx = 3;
                        exitIdx = 4;
                        nextIdx = 5;
                        continueIdx = 6;
                        SetCentreAndMargin(350, 220);
                    }
                    else
                    {
                        title = "Paused";
                        SetNumberOfLines(6);
                        numSelections = 6;
                        lines[0] = "Continue Game";
                        lines[1] = "Help";
                        lines[2] = "Load";
                        lines[3] = "Save";
                        lines[4] = "Restart Level";
                        lines[5] = "Quit";

                        // Only this layout makes restart selectable at 4, which PassButtonPress
                        // uses to ask for confirmation first.
                        continueIdx = 0;
                        helpIdx = 1;
                        loadIdx = 2;
                        saveIdx = 3;
                        restartIdx = 4;
                        exitIdx = 5;
                        nextIdx = 6;

                        SetCentreAndMargin(450, 210);
                    }
                }
            }

            m_bSaveRequested = false;
            m_bLoadRequested = false;
        }

        /// <summary>
        /// Opens a LoadSaveMenuPopup as the child. The first argument true matches the load entry
        /// below, while the save entry passes false; bFromMain is passed through.
        /// </summary>
        public void Load(bool bFromMain)
        {
            LoadSaveMenuPopup popup = new LoadSaveMenuPopup(true, bFromMain);
            nextPopup = popup;
            popup.PreviousPopup = this;
        }

        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            if (m_bSaveRequested || m_bLoadRequested)
            {
                return false;
            }

            // With a child open, the base handling takes the press instead of this menu.
            if (nextPopup != null)
            {
                return base.PassButtonPress(button, gameTime);
            }

            if (!bFailed)
            {
                if (button == (int)XInputHelper.ButtonID.B_Button || button == (int)XInputHelper.ButtonID.Start_Button)
                {
                    // close
                    if (PreviousPopup != null)
                    {
                        PreviousPopup.NextPopup = null;
                    }
                    PreviousPopup = null;
                    RelativityGame.MainScreen.PausePopup = null;
                    RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_Paused;
                    return false;
                }
            }

            // Each matching branch returns, so at most one action runs per press. The base
            // handling runs only when A matched nothing or another button was pressed.
            if (numSelections > 0 && button == (int)XInputHelper.ButtonID.A_Button)
            {
                if (currentSelected == loadIdx)
                {
                    // load
                    if (!PlayerIndexExtensions.CanSaveOrLoadGame())
                    {
                        RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_UNAVAIL);
                    }
                    else
                    {
                        LoadSaveMenuPopup popup = new LoadSaveMenuPopup(true, false);
                        nextPopup = popup;
                        popup.PreviousPopup = this;
                    }
                    return false;
                }

                if (currentSelected == saveIdx)
                {
                    // save
                    if (!PlayerIndexExtensions.CanSaveOrLoadGame())
                    {
                        RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_UNAVAIL);
                    }
                    else
                    {
                        LoadSaveMenuPopup popup = new LoadSaveMenuPopup(false, false);
                        nextPopup = popup;
                        popup.PreviousPopup = this;
                    }
                    return false;
                }

                if (currentSelected == helpIdx)
                {
                    // help
                    HelpMenuPopup popup = new HelpMenuPopup(false);
                    nextPopup = popup;
                    popup.PreviousPopup = this;
                    return false;
                }

                // The next level is requested before the menu closes itself.
                if (currentSelected == nextIdx)
                {
                    // next level
                    RelativityGame.CurrentFlowController.GotToNextLevel();

                    // close
                    if (PreviousPopup != null)
                    {
                        PreviousPopup.NextPopup = null;
                    }
                    PreviousPopup = null;
                    RelativityGame.MainScreen.PausePopup = null;
                    RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_Paused;
                    return false;
                }

                if (currentSelected == restartIdx)
                {
                    // restart level
                    if (restartIdx == 4)
                    {
                        // Passing 2 makes SureResult restart the level when the player confirms.
                        SurePopup popup = new SurePopup(this, 2, "Restart Level - Are you sure?");
                        nextPopup = popup;
                        popup.PreviousPopup = this;
                    }
                    else
                    {
                        // Immediate restart for layouts where restart is not at 4; among the
                        // reachable layouts, that is the failed layout at 0.
                        RelativityGame.CurrentFlowController.RestartLevel();

                        // close
                        if (PreviousPopup != null)
                        {
                            PreviousPopup.NextPopup = null;
                        }
                        PreviousPopup = null;
                        RelativityGame.MainScreen.PausePopup = null;
                        RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_Paused;
                    }
                    return false;
                }

                if (currentSelected == continueIdx)
                {
                    // close
                    if (PreviousPopup != null)
                    {
                        PreviousPopup.NextPopup = null;
                    }
                    PreviousPopup = null;
                    RelativityGame.MainScreen.PausePopup = null;
                    RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_Paused;
                    return false;
                }

                if (currentSelected == exitIdx)
                {
                    // quit
                    SurePopup popup = new SurePopup(this, 1, "Quit - Unsaved progress will be lost?");
                    // The SurePopup built above passes 1, so a confirmed quit reaches SureResult
                    // and goes to the front end.
                    nextPopup = popup;
                    popup.PreviousPopup = this;
                    return false;
                }

                if (currentSelected == moveOnIdx)
                {
                    // Only MoveOnToCampaign runs here; the menu is neither closed nor unpaused.
                    RelativityGame.TheGame.MoveOnToCampaign();
                    return false;
                }
            }

            return base.PassButtonPress(button, gameTime);
        }

        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            // A child gets all stick input, and when it returns false, so does this call.
            if (nextPopup != null)
            {
                if (!nextPopup.PassThumbStick(X, Y, bRight, gameTime))
                {
                    return false;
                }
            }
            else
            {
                // left stick
                if (!bRight && numSelections > 0)
                {
                    // Left stick navigation matches the other menus: a 0.2 second moveTimer
                    // throttle, more than half deflection, up moves to the previous entry, and
                    // both ends wrap.
                    if (moveTimer > 0.0f)
                    {
                        // delay next movement
                        float dtime = (float)(gameTime.ElapsedGameTime.TotalSeconds);
                        moveTimer -= dtime;
                    }
                    else
                    {
                        // move up and down the selection list
                        float absY = Math.Abs(Y);
                        if (absY > 0.5f)
                        {
                            if (Y > 0.0f)
                            {
                                currentSelected--;
                                moveTimer = 0.2f;
                                if (currentSelected < 0)
                                {
                                    currentSelected = numSelections - 1;
                                }
                            }
                            else
                            {
                                currentSelected++;
                                moveTimer = 0.2f;
                                if (currentSelected >= numSelections)
                                {
                                    currentSelected = 0;
                                }
                            }
                        }
                    }
                    // Returns false once the left stick has been handled, and true for right stick
                    // input when no child is open.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Completes a pending save or load once result reports completion, then closes the menu.
        /// </summary>
        public override void Update()
        {
            if ((m_bSaveRequested) && (result.IsCompleted))
            {
                //Getting the device.
                result = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);
                // Begin and End run back to back, so End waits for the device selector to finish
                // before the device is stored.
                RelativityGame.StorageDevice = Guide.EndShowStorageDeviceSelector(result);

                if (PlayerIndexExtensions.CanSaveOrLoadGame())
                {
                    // Save and load both use slot 1.
                    RelativityGame.DoSaveGame(RelativityGame.StorageDevice, 1);
                }
                m_bSaveRequested = false;

                // close
                if (PreviousPopup != null)
                {
                    PreviousPopup.NextPopup = null;
                }
                PreviousPopup = null;
                RelativityGame.MainScreen.PausePopup = null;
                RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_Paused;
            }

            if ((m_bLoadRequested) && (result.IsCompleted))
            {
                result = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);
                RelativityGame.StorageDevice = Guide.EndShowStorageDeviceSelector(result);

                // The load checks IsConnected on the chosen device, while the save checks
                // CanSaveOrLoadGame.
                if (RelativityGame.StorageDevice.IsConnected)
                {
                    RelativityGame.DoLoadGame(RelativityGame.StorageDevice, 1, false);
                }
                m_bLoadRequested = false;

                // close
                if (PreviousPopup != null)
                {
                    PreviousPopup.NextPopup = null;
                }
                PreviousPopup = null;
                RelativityGame.MainScreen.PausePopup = null;
                RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_Paused;

                // After loading, the camera is pointed at the star of the player's first planet.
                // The star's 2D position becomes X and Z, with a height of 0.
                Star star = RelativityGame.Gods[Planet.GOD_PLAYER].Planets[0].PlanetStar.AsStar();
                if (star != null)
                {
                    RelativityGame.Camera.CameraLookAt = new Vector3(star.Position.X, 0, star.Position.Y);
                }
            }

            base.Update();
        }

        /// <summary>
        /// While a child is open, only the child is drawn.
        /// </summary>
        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (nextPopup != null)
            {
                nextPopup.Render(spriteBatch, gameTime);
                return;
            }

            base.Render(spriteBatch, gameTime);
        }

        /// <summary>
        /// Centres a rectangle with equal margins on each side. For example, SCREEN_X 1280 and
        /// xmargin 350 give a width of 580.
        /// </summary>
        public override void SetCentreAndMargin(int xmargin, int ymargin)
        {
            int width = RelativityGame.SCREEN_X - 2 * xmargin;
            int height = RelativityGame.SCREEN_Y - 2 * ymargin;
            rectangle = new Rectangle(xmargin, ymargin, width, height);
        }

        /// <summary>
        /// passParam 1 comes from Quit and goes to the front end. 2 comes from Restart Level and
        /// restarts the level, then closes the menu. A false result, or any other value, changes
        /// nothing here.
        /// </summary>
        public override void SureResult(bool bResult, int passParam)
        {
            if (bResult)
            {
                if (passParam == 1)
                {
                    RelativityGame.TheGame.GotoFrontEnd();
                }
                else if (passParam == 2)
                {
                    RelativityGame.CurrentFlowController.RestartLevel();

                    // close
                    if (PreviousPopup != null)
                    {
                        PreviousPopup.NextPopup = null;
                    }
                    PreviousPopup = null;
                    RelativityGame.MainScreen.PausePopup = null;
                    RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_Paused;
                }
            }
        }

    }
}
