/*
 * Lists the inventions the player can start researching and queues the chosen one, with a queue
 * panel and a description panel on the right. The constructor links the chain list → infoPop →
 * queuePopup in both directions. Render calls FillList on every frame. FillList rebuilds the list
 * from the flow controller's invention flags, each invention's prerequisites, and the build flags
 * of every player planet, then refreshes the queue and the description. queueInControl decides
 * whether the left stick moves through this list or goes down the chain, and which selection
 * FillInfo describes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Relativity
{
    public class InventionSelectionPopup : SelectionPopup
    {
        /// <summary>
        /// FillList builds nothing unless this planet has PlayerPlanet data.
        /// </summary>
        protected Planet planet;
        TextPopup infoPop;
        /// <summary>
        /// Maps each list row to its index in RelativityGame.Inventions. It has max entries, the
        /// same as the line count.
        /// </summary>
        int[] inventionIds;
        InventionQueuePopup queuePopup;
        /// <summary>
        /// When true, this list ignores the left stick and A. FillInfo then describes the queue's
        /// highlighted entry instead.
        /// </summary>
        bool queueInControl;

        public Planet Planet
        {
            get { return this.planet; }
            set { this.planet = value; }
        }
        public bool QueueInControl
        {
            get { return queueInControl; }
            set { queueInControl = value; }
        }
        public int[] InventionIds
        {
            get { return this.inventionIds; }
            set { this.inventionIds = value; }
        }

        /// <summary>
        /// max sets both the number of rows and the size of inventionIds. The flow controller's
        /// InventionPopOpen is set here and cleared when B closes the popup.
        /// </summary>
        public InventionSelectionPopup(Planet plan, int max)
        {
            this.planet = plan;
            this.SetNumberOfLines(max);
            this.numSelections = 0;
            this.infoPop = new TextPopup();
            this.infoPop.SetNumberOfLines(30);
            this.inventionIds = new int[max];
            this.queuePopup = new InventionQueuePopup(this, 20);
            
            this.nextPopup = this.infoPop;
            this.infoPop.PreviousPopup = this;
            this.infoPop.NextPopup = this.queuePopup;
            this.queuePopup.PreviousPopup = this.infoPop;

            this.queueInControl = false;
            // The queue starts with no highlight, so FillInfo describes the list selection first.
            this.queuePopup.CurrentSelected = -1;

            RelativityGame.CurrentFlowController.InventionPopOpen = true;
            
        }

        /// <summary>
        /// B closes the popup only if the flow controller allows closing in the inventions menu.
        /// Otherwise the unavailable voice plays and the press continues to the A check and the
        /// base handler. A queues the highlighted invention only while the list has focus.
        /// </summary>
        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            if (button == (int)XInputHelper.ButtonID.B_Button)
            {
                // close popup and reasume game
                if (RelativityGame.CurrentFlowController.ActionAllowed(FlowController.Action_CloseMenu, FlowController.Area_InventionsMenu))
                {
                    RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_CLOSE, RelativityGame.SOUND_EFFECT_VOLUME);
                    // Clearing the opener's link detaches the whole chain. InventionPopOpen is
                    // reset to match.
                    this.PreviousPopup.NextPopup = null;
                    this.PreviousPopup = null;
                    RelativityGame.CurrentFlowController.InventionPopOpen = false;
                    return false;
                }
                else
                {
                    RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_UNAVAIL);
                }
            }
            if (this.numSelections > 0 && button == (int)XInputHelper.ButtonID.A_Button && !this.queueInControl)
            {
                // This guards the -1 highlight that the list is left with after focus moved to the
                // queue.
                if (this.currentSelected >= 0)
                {
                    // add to invention queue
                    RelativityGame.CurrentFlowController.AddToInventionQueue(this.inventionIds[this.currentSelected]);
                    // The list is rebuilt at once so its rows reflect the flow controller's state
                    // after queuing.
                    FillList();

                    return false;
                }
            }
            return base.PassButtonPress(button, gameTime);
        }
        /// <summary>
        /// Clears the panel, then describes either the queue's highlighted invention or the list's.
        /// The panel stays blank when nothing is highlighted or the chosen side is empty.
        /// </summary>
        public void FillInfo()
        {
            if (this.infoPop == null)
                return;

            for (int i = 0; i < this.infoPop.NumLines; ++i)
            {
                this.infoPop.Lines[i] = null;
            }

            if (this.queueInControl && this.queuePopup.CurrentSelected >= 0)
            {
                // An empty queue leaves the panel blank even while it has focus.
                if (this.queuePopup.NumSelections == 0)
                    return;
                this.infoPop.AddText(RelativityGame.Inventions[this.queuePopup.InventionIds[this.queuePopup.CurrentSelected]].Description, 0);
            }
            else
            {
                if (this.currentSelected < 0)
                    return;
                if (this.numSelections == 0)
                    return;
                this.infoPop.AddText(RelativityGame.Inventions[this.inventionIds[this.currentSelected]].Description, 0);
            } 
        }
        /// <summary>
        /// With the list in focus, a rightward push above 0.7 hands focus to the queue if it has
        /// entries. Up or down moves the highlight with wrap-around. The 0.2 s repeat delay also
        /// blocks the focus switch. Otherwise the stick goes to the next popup in the chain.
        /// </summary>
        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            if (!bRight && this.numSelections > 0 && !this.queueInControl)
            {

                if (this.moveTimer > 0.0F)
                {
                    float elaDelta = (float)gameTime.ElapsedGameTime.TotalSeconds;
                    this.moveTimer -= elaDelta;
                }
                else if (X > 0.7f && this.queuePopup.NumSelections > 0)
                {
                    // The list highlight goes to -1 and the queue's to its first entry, so exactly
                    // one side shows a selection.
                    this.currentSelected = -1;
                    this.queuePopup.CurrentSelected = 0;
                    this.queueInControl = true;
                    this.FillInfo();
                }
                else if (Y > 0.5f)
                {
                    //selected up
                    this.currentSelected -= 1;
                    this.moveTimer = 0.2f; // seconds to move if stick held
                    if (this.currentSelected < 0)
                    {
                        this.currentSelected = this.numSelections - 1;
                    }
                    this.FillInfo();

                }
                else if (Y < -0.5f)
                {
                    //selected down
                    this.currentSelected += 1;
                    this.moveTimer = 0.2f; // seconds to move if stick held
                    if (this.currentSelected >= this.numSelections)
                    {
                        this.currentSelected = 0;
                    }
                    this.FillInfo();


                }
                return false;
            }
            if (this.nextPopup != null && !this.nextPopup.PassThumbStick(X, Y, bRight, gameTime))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The list takes the left half at full inner height. The right half stacks the 330-high
        /// queue above the info panel. For example, on a 1280 by 720 screen with margins 100 and
        /// 50, the list is 540 by 620 at (100, 50), the queue is 540 by 330 at (640, 50) and the
        /// info panel is 540 by 290 at (640, 380).
        /// </summary>
        public override void SetCentreAndMargin(int xmargin, int ymargin)
        {
            int queueHeight = 330;
            int xdelta = RelativityGame.SCREEN_X - 2 * xmargin;
            int xpart = (int)(0.5f * xdelta);

            this.rectangle = new Rectangle(xmargin, ymargin, xpart, RelativityGame.SCREEN_Y - 2 * ymargin);

            this.infoPop.SetX(xmargin + xpart);
            this.infoPop.SetY(ymargin+queueHeight);
            this.infoPop.SetWidth(xdelta - xpart);
            this.infoPop.SetHeight(RelativityGame.SCREEN_Y - 2 * ymargin-queueHeight);

            this.queuePopup.SetX(xmargin + xpart);
            this.queuePopup.SetY(ymargin);
            this.queuePopup.SetWidth(xdelta - xpart);
            this.queuePopup.SetHeight(queueHeight);
            this.queuePopup.SetTimeListDimensions(140);
        }
        /// <summary>
        /// Rebuilds the rows from the current game state, refreshes the queue, clamps the highlight
        /// and redraws the description. It returns early, leaving the old rows in place, when there
        /// is no planet or no PlayerPlanet.
        /// </summary>
        public void FillList()        
        {
            this.Title = "Available Inventions";
            if (this.planet == null)
                return;
            PlayerPlanet plPl = this.planet.PlayerPlanet;
            if (plPl == null)
                return;

            this.numSelections = 0;
            for (int i = 0; i < this.numLines; i++)
            {
                this.lines[i] = null;
            }
            for (int i = 0; i < Invention.NumInventions; i++)
            {
                // Only inventions whose flag word has no bits set are candidates.
                if (RelativityGame.CurrentFlowController.InventionFlags[i] == 0)
                {
                    bool inventable = true;
                    for (int j = 0; j < RelativityGame.Inventions[i].NumRequisites; j++)
                    {
                        int preReqInvent = RelativityGame.Inventions[i].PreRequisiteIds[j];
                        // Ids below BUILD_ID_START refer to inventions. Larger ids refer to
                        // buildings, offset by BUILD_ID_START, so an id of BUILD_ID_START + 3
                        // means building 3.
                        if (preReqInvent < Invention.BUILD_ID_START)
                        {
                            // invention
                            if ((RelativityGame.CurrentFlowController.InventionFlags[preReqInvent] & FlowController.InventionFlags_Invented) == 0 && (RelativityGame.CurrentFlowController.InventionFlags[preReqInvent] & FlowController.InventionFlags_UnAvailiable) == 0)
                            {
                                //not got this invention READY, or btw, yet
                                inventable = false;
                            }
                        }
                        else
                        {
                            // A building prerequisite is met if any player planet has the building
                            // flagged Built or UnAvailiable. The loop keeps scanning after a
                            // match.
                            preReqInvent -= Invention.BUILD_ID_START;
                            // building
                            bool found = false;
                            for (int l = 0; l < RelativityGame.Gods[Planet.GOD_PLAYER].NumPlanets; l++)
                            {
                                if ((RelativityGame.Gods[Planet.GOD_PLAYER].Planets[l].PlayerPlanet.BuildFlags[preReqInvent] & PlayerPlanet.BuildFlags_Built) != 0 ||(RelativityGame.Gods[Planet.GOD_PLAYER].Planets[l].PlayerPlanet.BuildFlags[preReqInvent] & PlayerPlanet.BuildFlags_UnAvailiable) != 0)
                                {
                                    found = true;
                                }
                            }
                            if (!found)
                            {
                                //no suitable building
                                inventable = false;
                            }
                        }
                    }
                    // Rows are packed densely, so numSelections is both the count and the next
                    // free row. inventionIds records which invention each row stands for.
                    if (inventable)
                    {
                        // we meet all the pre-reqs
                        this.lines[this.numSelections] = RelativityGame.Inventions[i].Name;
                        this.inventionIds[this.numSelections] = i;
                        this.numSelections++;
                    }
                }
            } 
           // With nothing to invent, focus moves to the queue.
           if (this.numSelections == 0)
           {
               this.queueInControl = true;
           }
           this.queuePopup.FillList();

           // This clamps a highlight left past a shrunken list. For example, if 5 rows shrink to 3
           // with row 4 highlighted, it becomes 2. With no rows it becomes -1, which FillInfo
           // treats as nothing selected.
           if (this.currentSelected >= this.numSelections)
           {
               this.currentSelected = this.numSelections - 1;
           }
           this.FillInfo();
        }


        /// <summary>
        /// Rebuilding every frame keeps the rows, the queue and the description in step with
        /// research that finishes while the popup is open.
        /// </summary>
        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            FillList();
            
            base.Render(spriteBatch, gameTime);
        }


    }
}
