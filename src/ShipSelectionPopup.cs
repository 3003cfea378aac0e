/*
 * Lists the ships docked at one planet and lets the player launch a ship or open an autopilot menu
 * for it. A ShipInfoPopup chained as nextPopup shows the selected ship; once that pane's next
 * popup has a popup of its own, which is where the autopilot menu is attached, input and rendering
 * go to that menu instead of the list. Each action is first checked with the current flow
 * controller, and a refused one plays a voice cue. The list is rebuilt from the planet's
 * docked-ship chain each time it renders.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Relativity
{
    public class ShipSelectionPopup : SelectionPopup
    {
        protected Planet planet;
        /// <summary>
        /// Parallel to lines: ships[i] is the ship shown in row i, so currentSelected indexes both.
        /// </summary>
        protected Ship[] ships;

        private ShipInfoPopup infoPop;

        public Planet Planet { get { return planet; } set { planet = value; } }

        public ShipSelectionPopup(Planet plan, int max)
        {
            planet = plan;
            SetNumberOfLines(max);

            ships = new Ship[max];
            numSelections = 0;

            infoPop = new ShipInfoPopup(this);
            nextPopup = infoPop;
            infoPop.PreviousPopup = this;


            Button b = new Button(this);
            b.Type = Button.TYPE_CUSTOM;
            b.Image = RelativityGame.ALaunchButton;
            AddButton(b);
            b.Position = new Vector2(320, 145);
            b = new Button(this);
            b.Type = Button.TYPE_CUSTOM;
            b.Image = RelativityGame.YAutoButton;
            AddButton(b);
            b.Position = new Vector2(350, 170);
        }

        public override bool PassButtonPress(int button, GameTime gameTime)
        {


            // While an autopilot menu is open it takes every press, so none of the checks below
            // run.
            if (infoPop.NextPopup != null && infoPop.NextPopup.NextPopup != null)
            {
                return infoPop.NextPopup.NextPopup.PassButtonPress(button, gameTime);
            };

            if (button == (int)XInputHelper.ButtonID.B_Button)
            {
                // Closing needs the flow controller's permission; a refused close plays the
                // unavailable cue and then falls through to the checks below.
                if (RelativityGame.CurrentFlowController.ActionAllowed(FlowController.Action_CloseMenu, FlowController.Area_ShipsMenu))
                {
                    RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_CLOSE, RelativityGame.SOUND_EFFECT_VOLUME);
                    PreviousPopup.NextPopup = null;
                    PreviousPopup = null;
                    return false;
                }
                else
                {
                    RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_UNAVAIL);
                }
            }

            if (numSelections > 0)
            {
                if (button == (int)XInputHelper.ButtonID.A_Button)
                {
                    if (RelativityGame.CurrentFlowController.ActionAllowed(FlowController.Action_LaunchShip, FlowController.Area_ShipsMenu))
                    {
                        RelativityGame.MainScreen.LaunchShip(ships[currentSelected]);
                    }
                    else
                        RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_UNAVAIL);
                }
                if (button == (int)XInputHelper.ButtonID.Y_Button)
                {
                    // Autopilot needs both permission and a population above MIN_POP_LAUNCH. A
                    // population at or below the minimum gives the not-enough cue even when
                    // permission is also missing; otherwise a refusal gives the unavailable cue.
                    if (RelativityGame.CurrentFlowController.ActionAllowed(FlowController.Action_AutoPilotShip, FlowController.Area_ShipsMenu)
                        && planet.PlayerPlanet.Population > RelativityGame.MIN_POP_LAUNCH)
                    {
                        AutoPilotMenuPlanet ap = new AutoPilotMenuPlanet(ships[currentSelected]);
                        // The new menu is attached two steps below the info pane, and only when
                        // the info pane already has a next popup; otherwise it is not shown.
                        if (infoPop.NextPopup != null)
                        {
                            infoPop.NextPopup.NextPopup = ap;
                            ap.PreviousPopup = infoPop.NextPopup;
                        }
                    }
                    else if(planet.PlayerPlanet.Population <= RelativityGame.MIN_POP_LAUNCH)
                        RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_NOTENOUGH);
                    else
                        RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_UNAVAIL);
                }
            }
            return base.PassButtonPress(button, gameTime);
        }

        private void FillInfo()
        {
            // With no rows the info pane gets a null ship, so it never indexes an empty list.
            if (numSelections == 0)
            {
                infoPop.CurrentShip = null;
            }
            else
            {
                infoPop.CurrentShip = ships[currentSelected];
            }
            infoPop.FillInfo();
        }

        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            // Same routing as for buttons: an open autopilot menu gets the stick first. The left
            // stick moves and wraps the selection with a 0.2 s repeat delay and refreshes the info
            // pane; right-stick input goes to the info pane.
            if (infoPop.NextPopup != null && infoPop.NextPopup.NextPopup != null)
            {
                return infoPop.NextPopup.NextPopup.PassThumbStick(X, Y, bRight, gameTime);
            };

            if (!bRight && numSelections > 0)
            {
                float elapsedSeconds, absY;

                if (moveTimer > 0)
                {
                    elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
                    moveTimer -= elapsedSeconds;
                }
                else
                {
                    absY = Math.Abs(Y);
                    if (absY > 0.5f)
                    {
                        if (Y > 0)
                        {
                            currentSelected--;
                            moveTimer = 0.2f;
                            if (currentSelected < 0)
                                currentSelected = numSelections - 1;
                            FillInfo();
                        }
                        else
                        {
                            currentSelected++;
                            moveTimer = 0.2f;
                            if (currentSelected >= numSelections)
                                currentSelected = 0;
                            FillInfo();
                        }
                    }
                }
                return false;
            }
            if (nextPopup != null)
            {
                if (nextPopup.PassThumbStick(X, Y, bRight, gameTime) == false)
                    return false;
            }
            return true;
        }

        public override void SetCentreAndMargin(int xmargin, int ymargin)
        {
            int w = RelativityGame.SCREEN_X - 2 * xmargin;
            // The list takes 40% of the inner width and the info pane the other 60% to its right.
            int listWidth = (int)(0.4f * w);
            rectangle = new Rectangle(xmargin, ymargin, listWidth, RelativityGame.SCREEN_Y - 2 * ymargin);
            infoPop.SetX(xmargin + listWidth);
            infoPop.SetY(ymargin);
            infoPop.SetWidth(w - listWidth);
            infoPop.SetHeight(RelativityGame.SCREEN_Y - 2 * ymargin);
        }
        public void FillList()
        {
            FillListNoInfo();
            FillInfo();

        }
        public void FillListNoInfo()
        {
            Title = "Ships";

            // Returns with the old rows untouched if the planet or its player planet is missing;
            // the title is set either way.
            if (planet == null)
                return;

            PlayerPlanet pp = planet.PlayerPlanet;

            if (pp == null)
                return;

            int ii;

            numSelections = 0;
            for (ii=0; ii<numLines; ii++)
                lines[ii] = null;

            // Walks the docked chain until it ends or every row is filled, skipping ships still
            // fading out (FadeOutTime above 0) and updating each listed ship's levels from the
            // player planet first.
            for (Ship s = planet.DockedListHead; s != null && numSelections < numLines; s = s.NextDocked)
            {
                if (s.FadeOutTime <= 0)
                {
                    pp.UpdateShipLevels(s);
                    
                    ships[numSelections] = s;

                    lines[numSelections] = s.Name;

                    numSelections++;
                }
            }

            // Keeps the selection on a valid row after the list shrinks: with row 2 selected and
            // only two ships left, it moves to row 1. An empty list leaves currentSelected as it
            // was.
            if (currentSelected >= numSelections && numSelections > 0)
                currentSelected = numSelections - 1;
        }
        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (infoPop.NextPopup != null && infoPop.NextPopup.NextPopup != null)
            {
                infoPop.NextPopup.NextPopup.Render(spriteBatch, gameTime);
                return;
            }

            // Refilling on every render keeps the rows in step with ships docking and leaving
            // between frames.
            FillList();
            base.Render(spriteBatch, gameTime);
        }
    }
}
