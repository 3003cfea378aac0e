/*
 * Shows a five-entry autopilot menu for one ship, with a TextPopup info panel linked as nextPopup
 * beneath it that describes the highlighted entry. Attack, Colonise and Land chain a
 * PlanetSelectionPopup after the info panel, hide the map through Flag_RenderMap and set
 * selectionMenuOpen. Stick input and rendering then go to that picker until it calls
 * PlanetSelected back with bit 0 of selFlags set. Defend needs no target: it raises the player's
 * drone count and sets the autopilot near the ship at once. Closing means unlinking from
 * PreviousPopup, and each input and render entry point first runs CheckClose, so a destroyed ship
 * takes the menu out of the chain.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Relativity
{
    public class AutoPilotMenuPlanet : SelectionPopup
    {
        /// <summary>
        /// The ship whose autopilot is set. Its DockedWith planet is refused as a target and gives
        /// the Defend position.
        /// </summary>
        private Ship ship;
        /// <summary>
        /// The last planet passed to PlanetSelected without bit 0 of selFlags set; it starts as
        /// null.
        /// </summary>
        private Planet curPlanet;
        /// <summary>
        /// True while a planet picker hangs off infoPop. It redirects thumbstick and render
        /// handling, and it makes PassButtonPress skip the menu's own actions.
        /// </summary>
        private bool selectionMenuOpen;

        /// <summary>
        /// Created in the field initializer, so it exists before the constructor calls
        /// SetCentreAndMargin, whose override positions this panel.
        /// </summary>
        private TextPopup infoPop = new TextPopup();

        public AutoPilotMenuPlanet(Ship s)
        {
            // The lines must be allocated before the lines[] assignments below. Their order, 0 to
            // 4, is the order PassButtonPress and FillInfo use for currentSelected.
            SetNumberOfLines(5);
            numSelections = 5;

            infoPop.SetNumberOfLines(5);
            // The link runs both ways. Pickers are later attached to infoPop.NextPopup rather than
            // to this popup's own nextPopup.
            nextPopup = infoPop;
            infoPop.PreviousPopup = this;

            selectionMenuOpen = false;

            title = "Auto Pilot Menu";
            lines[0] = "Auto Attack";
            lines[1] = "Auto Colonise";
            lines[2] = "Auto Defend";
            lines[3] = "Auto Land";
            lines[4] = "Back";
            SetCentreAndMargin(450, 170);

            ship = s;
            curPlanet = null;

            // Fills the panel for whatever currentSelected holds at construction, so the first
            // draw already has text.
            FillInfo();
        }

        public void Load()
        {

        }

        /// <summary>
        /// Returns true once the ship is destroyed, after cutting the links on both sides so the
        /// menu drops out of the popup chain; callers then return without acting. The info panel is
        /// detached from this popup first, then this popup from whatever opened it.
        /// </summary>
        private bool CheckClose()
        {
            if (ship.bShipDestroyed)
            {
                if (NextPopup != null)
                {
                    NextPopup.PreviousPopup = null;
                    NextPopup = null;
                }
                if (PreviousPopup != null)
                {
                    PreviousPopup.NextPopup = null;
                }
                PreviousPopup = null;

                return true;
            }

            return false;
        }

        // When the player selects a planet from the popup menu
        public override void PlanetSelected(Planet planet, int selFlags)
        {
            if(CheckClose())
            {
                return;
            }

            // Bit 0 set is treated as the final choice from the picker. Without it, the call only
            // records the highlighted planet in curPlanet.
            if ((selFlags & 1) != 0)
            {
                // The map was hidden when the picker opened, so it is shown again on both outcomes
                // below.
                RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_RenderMap;

                // No planet, or the planet the ship is docked with, backs out to this menu. The
                // picker is detached from the info panel and selectionMenuOpen is cleared, so
                // input returns to the menu entries.
                if (planet == null || (ship.DockedWith != null && ship.DockedWith == planet))
                {
                    selectionMenuOpen = false;
                    if (infoPop.NextPopup != null)
                    {
                        infoPop.NextPopup.PreviousPopup = null;
                        infoPop.NextPopup = null;
                    }
                }
                else
                {
                    // A valid target starts the autopilot and closes the whole menu by unlinking
                    // it from its opener.
                    ship.SetAutoPilot(planet);
                    if (PreviousPopup != null)
                    {
                        PreviousPopup.NextPopup = null;
                    }
                    PreviousPopup = null;
                }
                RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_CLOSE, RelativityGame.SOUND_EFFECT_VOLUME);
            }
            else if (planet != null)
            {
                curPlanet = planet;
            }
        }

        /// <summary>
        /// While a picker is open, only the base handling runs. Otherwise B or Start closes the
        /// menu and A runs the highlighted entry. The base handling then runs in every case except
        /// a destroyed ship.
        /// </summary>
        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            if(CheckClose())
            {
                return false;
            }

            if (selectionMenuOpen)
            {
                return base.PassButtonPress(button, gameTime);
            }

            // Closing does not return early. The A checks below cannot match B or Start, so only
            // the base call follows.
            if(button == (int)XInputHelper.ButtonID.B_Button || button == (int)XInputHelper.ButtonID.Start_Button)
            {
                RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_CLOSE, RelativityGame.SOUND_EFFECT_VOLUME);
                if (PreviousPopup != null)
                {
                    PreviousPopup.NextPopup = null;
                }
                PreviousPopup = null;
            }

            // Each picker entry builds a new PlanetSelectionPopup with this popup as its callback
            // target, replacing any earlier picker on infoPop.
            if (numSelections > 0 && button == (int)XInputHelper.ButtonID.A_Button)
            {
                // Auto Attack
                if (currentSelected == 0)
                {
                    RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_OPEN, RelativityGame.SOUND_EFFECT_VOLUME);
                    PlanetSelectionPopup popup = new PlanetSelectionPopup(10, this);
                    infoPop.NextPopup = popup;
                    popup.PreviousPopup = infoPop;
                    popup.SetCentreAndMargin(200, 130);
                    popup.Title = "Auto Attack";
                    popup.SelectType = PlanetSelectionPopup.SelectType_Enemy;

                    // Clearing Flag_RenderMap hides the map while the player picks; PlanetSelected
                    // sets it again.
                    RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_RenderMap;
                    selectionMenuOpen = true;
                }

                // Auto Colonise
                if (currentSelected == 1)
                {
                    RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_OPEN, RelativityGame.SOUND_EFFECT_VOLUME);
                    PlanetSelectionPopup popup = new PlanetSelectionPopup(10, this);
                    infoPop.NextPopup = popup;
                    popup.PreviousPopup = infoPop;
                    popup.SetCentreAndMargin(200, 130);
                    popup.Title = "Auto Colonise";
                    popup.SelectType = PlanetSelectionPopup.SelectType_UnInhabited;

                    RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_RenderMap;
                    selectionMenuOpen = true;
                }

                // Auto Defend
                if (currentSelected == 2)
                {
                    // add another drone for defending
                    if (RelativityGame.Gods[Planet.GOD_PLAYER].NumDefenceDrones < RelativityGame.MAX_PLAYER_DEFENCE_DRONES)
                    {
                        // The drone is counted only while the count is below
                        // MAX_PLAYER_DEFENCE_DRONES. At the cap, the else branch plays the
                        // unavailable voice and the menu stays open.
                        RelativityGame.Gods[Planet.GOD_PLAYER].NumDefenceDrones++;
                        Vector2 targetPos = ship.Position;
                        // When the ship is docked, the guard point is the docked planet's position
                        // rather than the ship's own.
                        if (ship.DockedWith != null)
                        {
                            targetPos = ship.DockedWith.Position;
                        }
                        // jitter a bit
                        ship.SetAutoPilot(targetPos + new Vector2(0.1f, 0.1f));

                        if (PreviousPopup != null)
                        {
                            PreviousPopup.NextPopup = null;
                        }
                        PreviousPopup = null;

                        RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_CLOSE, RelativityGame.SOUND_EFFECT_VOLUME);
                    }
                    else
                    {
                        RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_UNAVAIL);
                    }
                }

                // Auto Land
                if (currentSelected == 3)
                {
                    RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_OPEN, RelativityGame.SOUND_EFFECT_VOLUME);
                    PlanetSelectionPopup popup = new PlanetSelectionPopup(10, this);
                    infoPop.NextPopup = popup;
                    popup.PreviousPopup = infoPop;
                    popup.SetCentreAndMargin(200, 130);
                    // Unlike Attack and Colonise, no SelectType is set here, so the picker keeps
                    // whatever filter it starts with.
                    popup.Title = "Auto Land";

                    RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_RenderMap;
                    selectionMenuOpen = true;
                }

                // Back
                if (currentSelected == 4)
                {
                    // Back closes the menu by unlinking it, the same way B and Start do, followed
                    // by the close sound.
                    if (PreviousPopup != null)
                    {
                        PreviousPopup.NextPopup = null;
                    }

                    PreviousPopup = null;
                    RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_CLOSE, RelativityGame.SOUND_EFFECT_VOLUME);
                }
            }

            return base.PassButtonPress(button, gameTime);
        }

        /// <summary>
        /// Returns false after handling the left stick, or when a forwarded call returns false, and
        /// true otherwise. With a picker open, input goes to nextPopup, which is infoPop.
        /// </summary>
        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            if(CheckClose())
            {
                return false;
            }

            if(selectionMenuOpen)
            {
                if(nextPopup != null)
                {
                    if (!nextPopup.PassThumbStick(X, Y, bRight, gameTime))
                    {
                        return false;
                    }
                }
                return true;
            }

            if (!bRight && numSelections > 0)
            {
                // moveTimer throttles scrolling. Each step sets it to 0.2 seconds, and frames
                // where it is still positive only count it down, so holding the stick steps about
                // five entries a second.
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
                    // The stick must be pushed more than half its travel. Up (positive Y) moves to
                    // the previous entry and wraps, for example from entry 0 to entry 4 with five
                    // entries; down wraps from 4 to 0. FillInfo refreshes the panel after each
                    // step.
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
                            FillInfo();
                        }
                        else
                        {
                            currentSelected++;
                            moveTimer = 0.2f;
                            if (currentSelected >= numSelections)
                            {
                                currentSelected = 0;
                            }
                            FillInfo();
                        }
                    }
                }
                return false;
            }
            else
            {
                // Right stick input skips the menu and goes straight to the info panel.
                if (nextPopup != null)
                {
                    if (!nextPopup.PassThumbStick(X, Y, bRight, gameTime))
                    {
                        return false;
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// With a picker open, only the picker is drawn, not this menu or the info panel. Otherwise
        /// the base draws the menu.
        /// </summary>
        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if(CheckClose())
            {
                return;
            }

            if (selectionMenuOpen)
            {
                if (infoPop.NextPopup != null)
                {
                    infoPop.NextPopup.Render(spriteBatch, gameTime);
                }
                return;
            }

            base.Render(spriteBatch, gameTime);
        }

        public void FillInfo()
        {
            if (infoPop != null)
            {
                for (int i = 0; i < infoPop.NumLines; i++)
                {
                    infoPop.Lines[i] = null;
                }
                switch (currentSelected)
                {
                    case 0:
                        {
                            infoPop.AddText("Select from enemy planets to attack.", 0);
                        }
                        break;

                    case 1:
                        {
                            infoPop.AddText("Select from habitable planets to colonise.", 0);
                        }
                        break;

                    case 2:
                        {
                            infoPop.AddText("Stay here are defend this bit of space.", 0);
                        }
                        break;

                    case 3:
                        {
                            infoPop.AddText("Select from Toodian planets to land on.", 0);
                        }
                        break;
                    case 4:
                        {
                            infoPop.AddText("Back to the ships menu.", 0);
                        }
                        break;
                    default:
                        {
                            infoPop.AddText("Invalid selection text", 0);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Splits the vertical space between the margins: the menu gets the top 73 percent and the
        /// info panel the rest, both at the same x and width. For example, with SCREEN_Y at 720 and
        /// ymargin at 170, height is 380 and infoheight is (int)277.4 = 277, so the panel starts at
        /// y 447 with height 103.
        /// </summary>
        public override void SetCentreAndMargin(int xmargin, int ymargin)
        {
            int height = RelativityGame.SCREEN_Y - 2 * ymargin;
            int infoheight = (int)((float)height * 0.73f);
            rectangle = new Rectangle(xmargin, ymargin, RelativityGame.SCREEN_X - 2 * xmargin, infoheight);

            // The panel is positioned here as well, so calling this again moves both parts
            // together.
            infoPop.SetX(xmargin);
            infoPop.SetY(ymargin + infoheight);
            infoPop.SetWidth(RelativityGame.SCREEN_X - 2 * xmargin);
            infoPop.SetHeight(height - infoheight);
        }
    }
}
