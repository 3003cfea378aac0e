/*
 * Shows the builds a player's planet can start as a selectable list, with a description panel and
 * a build queue panel beside it. Every render rebuilds the list from the build table, the player's
 * build flags and the flow controller's invention flags, and keeps the build indices in buildIds
 * parallel to the visible lines. Focus is either in this list or in the queue, tracked by
 * queueInControl. Pushing the stick right hands focus to the queue, and the description panel
 * follows whichever side has focus. The popups are chained as list, then info panel, then queue.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Relativity
{
    public class BuildSelectionPopup : SelectionPopup
    {
        #region Protected Attributes

        protected Planet planet;

        #endregion

        #region Public Attributes

        //planet
        public Planet Planet
        {
            get { return planet; }
            set { planet = value; }
        }

        #endregion
        #region Private Attributes

        //info popup
        private TextPopup infoPop;
        private BuildQueuePopup queuePopup;
        /// <summary>
        /// Maps each visible line index to its index in RelativityGame.Builds, so buildIds[i] is
        /// the build shown on lines[i].
        /// </summary>
        private int[] buildIds;

        /// <summary>
        /// True while the queue panel has focus: A no longer queues builds, stick input goes down
        /// the chain, and FillInfo describes the queue's selected entry.
        /// </summary>
        private bool queueInControl;

        public bool QueueInControl
        {
            get { return queueInControl; }
            set { queueInControl = value; }
        }
        public int[] BuildIds
        {
            get { return buildIds; }
            set { buildIds = value; }
        }


        #endregion

        /// <summary>
        /// max sets both the list's line count and the size of buildIds, so it must cover every
        /// build that can be available at once.
        /// </summary>
        public BuildSelectionPopup(Planet plan, int max)
        {
            planet = plan;
            SetNumberOfLines(max);
            numSelections = 0;

            infoPop = new TextPopup();
            infoPop.SetNumberOfLines(30);

            buildIds = new int[max];

            queuePopup = new BuildQueuePopup(this, 20);
            nextPopup = infoPop;

            infoPop.PreviousPopup = this;
            infoPop.NextPopup = queuePopup;

            queuePopup.PreviousPopup = infoPop;

            queueInControl = false;
            queuePopup.CurrentSelected = -1;
        }
        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            // B closes the menu when the flow controller permits it, by unlinking this popup from
            // the one that opened it. When that is refused, a voice cue plays and the press
            // carries on to the checks below.
            if (button == (int)XInputHelper.ButtonID.B_Button)
            {
                if (RelativityGame.CurrentFlowController.ActionAllowed(FlowController.Action_CloseMenu, FlowController.Area_BuildMenu))
                {
                    RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_CLOSE, RelativityGame.SOUND_EFFECT_VOLUME);
                    PreviousPopup.NextPopup = null;
                    PreviousPopup = null;
                    return false; //stop passing
                }
                else
                {
                    RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_UNAVAIL);
                }
            }
            // A queues the highlighted build only while the list has focus and something is
            // selected, then refills the list so the change shows at once.
            if (numSelections > 0 && button == (int)XInputHelper.ButtonID.A_Button)
            {
                PlayerPlanet player = planet.PlayerPlanet;

                if (player != null && !queueInControl && currentSelected >= 0)
                {
                    player.AddToBuildQueue(buildIds[currentSelected]);

                    FillList();

                    return false; //stop passing
                }
            }

            return base.PassButtonPress(button, gameTime);
        }


        /// <summary>
        /// Clears every info line, then writes the description of the build highlighted on
        /// whichever side has focus. With no selection or an empty list on that side, the panel
        /// stays blank.
        /// </summary>
        public void FillInfo()
        {
            if (infoPop == null)
            {
                return;
            }

            for (int i = 0; i < infoPop.NumLines; ++i)
            {
                infoPop.Lines[i] = null;
            }

            if (queueInControl && queuePopup.CurrentSelected >=0)
            {
                if (queuePopup.NumSelections == 0)
                {
                    return;
                }

                infoPop.AddText(RelativityGame.Builds[queuePopup.BuildIds[queuePopup.CurrentSelected]].Description, 0);
            }
            else
            {
                if (currentSelected >= 0)
                {
                    if (numSelections == 0)
                    {
                        return;
                    }
                    infoPop.AddText(RelativityGame.Builds[(buildIds[currentSelected])].Description, 0);
                }
            }
        }
        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            if (!bRight && numSelections > 0 && !queueInControl)
            {
                // While the 0.2 second repeat delay runs, stick input only counts it down, so a
                // held stick steps one line every 0.2 s.
                if (moveTimer > 0)
                {
                    float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
                    moveTimer -= elapsed;
                }
                else if (X > 0.7f && queuePopup.NumSelections > 0)
                {
                    // A push right past 0.7 moves focus to the first queue entry, but only when
                    // the queue has entries; the list highlight is cleared to -1.
                    currentSelected = -1;
                    queuePopup.CurrentSelected = 0;
                    queueInControl = true;
                    FillInfo();
                }
                else if (Y > 0.5f)
                {
                    // Up and down wrap around the ends. For example, with 5 items, up from 0 lands
                    // on 4 and down from 4 lands on 0.
                    currentSelected--;
                    moveTimer = 0.2f;

                    if (currentSelected < 0)
                    {
                        currentSelected = numSelections - 1;
                    }

                    FillInfo();
                }
                else if (Y < -0.5f)
                {
                    currentSelected++;
                    moveTimer = 0.2f;

                    if (currentSelected >= numSelections)
                    {
                        currentSelected = 0;
                    }

                    FillInfo();
                }
                return false;
            }

            if (nextPopup != null && !nextPopup.PassThumbStick(X, Y, bRight, gameTime))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Splits the area inside the margins into halves. The list takes the left half at full
        /// height, the queue takes the top 330 pixels of the right half, and the info panel takes
        /// the rest below it. For example, a 1280 wide screen with xmargin 40 gives a width of 1200
        /// and a 600 wide list, with both side panels starting at x 640.
        /// </summary>
        public override void SetCentreAndMargin(int xmargin, int ymargin)
        {
            int queueHeight = 330;

            int screenWidth = RelativityGame.SCREEN_X;
            int width = screenWidth - 2 * xmargin;
            int selectionWidth = (int)(0.5f * width);

            rectangle = new Rectangle(xmargin, ymargin, selectionWidth, RelativityGame.SCREEN_Y - 2 * ymargin);
            infoPop.SetX(xmargin + selectionWidth);
            infoPop.SetY(ymargin + queueHeight);
            infoPop.SetWidth(width - selectionWidth);
            infoPop.SetHeight(RelativityGame.SCREEN_Y - 2 * ymargin - queueHeight);

            queuePopup.SetX(xmargin + selectionWidth);
            queuePopup.SetY(ymargin);
            queuePopup.SetWidth(width - selectionWidth);
            queuePopup.SetHeight(queueHeight);
            queuePopup.SetTimeListDimensions(140);
        }

        /// <summary>
        /// Rebuilds the list from scratch: it clears the lines, then tests each build in table
        /// order and appends the available ones, so lines and buildIds stay packed from index 0.
        /// </summary>
        public void FillList()
        {
            title = "Available Builds";
            if (planet == null)
                return;

            numSelections = 0;
            int count;

            PlayerPlanet player = planet.PlayerPlanet;

            if (player == null)
            {
                return;
            }

            for (count = 0; count < NumLines; ++count)
            {
                lines[count] = null;
            }

            for (count = 0; count < Build.NumBuilds; ++count)
            {
                bool available = false;

                // Ships are shown unless their unavailable bit is set. Buildings are shown only
                // when their flag value is exactly zero, so any set bit hides them.
                switch (RelativityGame.Builds[count].Type)
                {
                    case Build.Type_Ship:
                        {
                            if ((player.BuildFlags[count] & PlayerPlanet.BuildFlags_UnAvailiable) == 0)
                            {
                                available = true;
                            }
                            break;
                        }
                    case Build.Type_Building:
                        {
                            if (player.BuildFlags[count] == 0)
                            {
                                available = true;
                            }
                            break;
                        }
                    default:
                        {
                            // Other build types are shown only for build indices 8, 9 and 10, each
                            // when invention slot 9, 10 or 11 respectively has the invented bit.
                            // The unavailable bit still hides them.
                            if (count == 8)
                            {
                                if ((RelativityGame.CurrentFlowController.InventionFlags[9] & FlowController.InventionFlags_Invented) != 0)
                                {
                                    available = true;
                                }
                            }
                            if (count == 9)
                            {
                                if ((RelativityGame.CurrentFlowController.InventionFlags[10] & FlowController.InventionFlags_Invented) != 0)
                                {
                                    available = true;
                                }
                            }
                            if (count == 10)
                            {
                                if ((RelativityGame.CurrentFlowController.InventionFlags[11] & FlowController.InventionFlags_Invented) != 0)
                                {
                                    available = true;
                                }
                            }

                            if ((player.BuildFlags[count] & PlayerPlanet.BuildFlags_UnAvailiable) != 0)
                            {
                                available = false;
                            }
                            break;
                        }
                }

                if (available)
                {
                    lines[numSelections] = RelativityGame.Builds[count].Name;
                    buildIds[numSelections] = count;
                    numSelections++;
                }
            }

            if (numSelections == 0)
            {
                queueInControl = true; //hack
            }
            queuePopup.FillList();

            // Clamps the highlight after the list shrinks. With an empty list it becomes -1, which
            // FillInfo and the A handler treat as no selection.
            if (currentSelected >= numSelections)
            {
                currentSelected = numSelections - 1;
            }

            FillInfo();
        }

        /// <summary>
        /// Refills every frame, so the list tracks flag changes and queue additions without
        /// separate refresh calls; the base render then draws this list and the chain.
        /// </summary>
        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            FillList();
            base.Render(spriteBatch,gameTime);
        }
    }

}
