/*
 * Shows a five-entry autopilot menu for one ship and turns the chosen entry into an order for that
 * ship. A text panel under the list describes the highlighted entry. Attack, colonise and land
 * open a PlanetSelectionPopup, and the planet choice comes back through PlanetSelected. While that
 * picker is open, selectionMenuOpen reroutes button, stick and render calls away from this list.
 * Defend and manual control act on the ship at once. FillInfo has to run after every change of
 * currentSelected so the panel text follows the highlight.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Relativity
{
    public class AutoPilotMenuShip : SelectionPopup
    {
        /// <summary>
        /// The ship that every order from this menu applies to. It is set once in the constructor.
        /// </summary>
        Ship ship;
        /// <summary>
        /// The planet most recently highlighted in an open planet picker. Render uses it only to
        /// draw that planet's HUD while the picker is open.
        /// </summary>
        Planet curPlanet;
        /// <summary>
        /// The description panel under the list. It is created by the field initializer, so it
        /// already exists when the constructor calls SetCentreAndMargin and FillInfo.
        /// </summary>
        TextPopup infoPop = new TextPopup();
        /// <summary>
        /// Set when a planet picker is opened. PlanetSelected clears it when a null planet or the
        /// ship's docked planet is confirmed.
        /// </summary>
        bool selectionMenuOpen;
        public AutoPilotMenuShip(Ship s)
        {
            // The line count, numSelections and the five entries below must all agree with the
            // cases handled in PassButtonPress and FillInfo.
            SetNumberOfLines(5);
            
            this.numSelections = 5;

            // The panel is linked both ways as the next popup in the chain. Its five lines hold
            // the text written by FillInfo.
            this.infoPop.SetNumberOfLines(5);
            this.nextPopup = this.infoPop;
            this.infoPop.PreviousPopup = this;

            this.selectionMenuOpen = false;

            title = "Auto Pilot Menu";
            this.lines[0] = "Auto Attack";
            this.lines[1] = "Auto Colonise";
            this.lines[2] = "Auto Defend";
            this.lines[3] = "Auto Land";
            this.lines[4] = "Manual Control";
           
            // Lays out both the list and the info panel, so it must run after the info panel is
            // linked.
            SetCentreAndMargin(450, 170);
            this.ship = s;
            curPlanet = null;
            FillInfo();
        }
        public void Load()
        {
            
        }
        /// <summary>
        /// Bit 1 of selFlags marks a confirmed choice. Without it, the call only records the
        /// highlighted planet for Render. A confirmed planet that is neither null nor the docked
        /// planet becomes the autopilot target, and the popup list is emptied. In both confirmed
        /// cases the close sound plays.
        /// </summary>
        public override void PlanetSelected(Planet planet, int selFlags)
        {
            if ((selFlags & 1) != 0)
            {
                RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_RenderMap; // close popup and remove HUD

                // A null planet, or the planet the ship is already docked with, gives no new
                // destination, so only the popups are dismissed.
                if (planet == null || (this.ship.DockedWith != null && this.ship.DockedWith == planet))
                {
                    // just close popup
                    this.selectionMenuOpen = false;
                    // The popup linked after the info panel is removed first, then the info panel
                    // itself.
                    if (this.nextPopup != null)
                    {
                        if (this.nextPopup.NextPopup != null)
                        {
                            RelativityGame.MainScreen.RemovePopup(this.nextPopup.NextPopup);
                        }
                        RelativityGame.MainScreen.RemovePopup(this.nextPopup);
 
                        
                    }
                }
                else
                {
                    // move ship in closer
                    this.ship.SetAutoPilot(planet);
                    
                    // Lifting the look-at lock and the selection block and emptying the popup list
                    // hands control back to the main screen with the ship under autopilot.
                    RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_LockLookAt;
                    RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
                    RelativityGame.MainScreen.EmptyPopupList();
                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_SkipFrameAPress;
                }
                RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_CLOSE, RelativityGame.SOUND_EFFECT_VOLUME);
            }
            else
            {
                if (planet != null)
                {
                    this.curPlanet = planet;
                }

            }
        }

        /// <summary>
        /// While a picker is open, the press goes only to the base handler and its result is
        /// returned. Otherwise B or Start and then A are checked in turn, the base handler still
        /// sees the press, and false is returned.
        /// </summary>
        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            if (this.selectionMenuOpen)
            {
                return base.PassButtonPress(button, gameTime);
            }
            // This switches the ship to manual control but does not return. The press still
            // reaches the A check and the base handler below.
            if (button == (int)XInputHelper.ButtonID.B_Button || button == (int)XInputHelper.ButtonID.Start_Button)
            {
                //manual control
                RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_CLOSE, RelativityGame.SOUND_EFFECT_VOLUME);
                this.ship.SetManualControl();

            }
            // The entries are separate if blocks, but only one can match because currentSelected
            // does not change inside them.
            if (this.numSelections > 0 && button == (int)XInputHelper.ButtonID.A_Button)
            {
                if (this.currentSelected == 0)
                {
                    RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_OPEN, RelativityGame.SOUND_EFFECT_VOLUME);
                    // attack select
                    PlanetSelectionPopup popup = new PlanetSelectionPopup(10, this);
                    RelativityGame.MainScreen.AddPopup(popup);
                    popup.SetCentreAndMargin(200, 130);
                    popup.Title = "Auto Attack";
                    popup.SelectType = PlanetSelectionPopup.SelectType_Enemy; //attack
                    RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_RenderMap; // don't remove HUD
                    // From here on, presses, stick input and rendering take the picker-open paths.
                    this.selectionMenuOpen = true;
                }
                if (this.currentSelected == 1)
                {
                    RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_OPEN, RelativityGame.SOUND_EFFECT_VOLUME); // auto colonise
                    // auto colonise
                    PlanetSelectionPopup popup = new PlanetSelectionPopup(10, this);
                    RelativityGame.MainScreen.AddPopup(popup);
                    popup.SetCentreAndMargin(200, 130);
                    popup.Title = "Auto Colonise";
                    // The SelectType is set here, as it is for attack.
                    popup.SelectType = PlanetSelectionPopup.SelectType_UnInhabited; //colonise
                    RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_RenderMap; // don't remove HUD
                    this.selectionMenuOpen = true;
                }
                // Defend needs no picker. Below MAX_PLAYER_DEFENCE_DRONES, the player's drone
                // count goes up by one and the ship is sent 0.1 units along each axis from its
                // current position, so it stays almost where it is. At the limit, only the
                // unavailable voice plays and the menu stays open.
                if (this.currentSelected == 2)
                {
                    // auto defend
                    if (RelativityGame.Gods[Planet.GOD_PLAYER].NumDefenceDrones < RelativityGame.MAX_PLAYER_DEFENCE_DRONES)
                    {
                        RelativityGame.Gods[Planet.GOD_PLAYER].NumDefenceDrones += 1;
                        this.ship.SetAutoPilot(this.ship.Position + new Vector2(0.1f, 0.1f));
                        RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_LockLookAt;
                        RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockSelection;
                        RelativityGame.MainScreen.EmptyPopupList();
                        RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_CLOSE, RelativityGame.SOUND_EFFECT_VOLUME);
                    }
                    else
                    {
                        RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_UNAVAIL); // no more
                    }
                }
                if (this.currentSelected == 3)
                {
                    RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_OPEN, RelativityGame.SOUND_EFFECT_VOLUME);
                    // autoland select
                    PlanetSelectionPopup popup = new PlanetSelectionPopup(10, this);
                    RelativityGame.MainScreen.AddPopup(popup);
                    popup.SetCentreAndMargin(200, 130);
                    popup.Title = "Auto Land";
                    RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_RenderMap; // don't remove HUD
                    this.selectionMenuOpen = true;
                }
                // This switches the ship to manual control without playing a sound or closing any
                // popups.
                if (this.currentSelected == 4)
                {
                    this.ship.SetManualControl();
                }
            }
            
            // The base handler sees every press, including ones already acted on above. Its return
            // value is ignored.
            base.PassButtonPress(button, gameTime);
            return false;
        }
        /// <summary>
        /// With a picker open, all stick input goes to the next popup in the chain. The input
        /// counts as consumed when that popup returns false. Otherwise the left stick moves the
        /// highlight and the right stick goes down the chain.
        /// </summary>
        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            if (this.selectionMenuOpen)
            {
                if (this.nextPopup != null && !this.nextPopup.PassThumbStick(X, Y, bRight, gameTime))
                {
                    return false;
                }
                return true;
            }
            if (!bRight && this.numSelections > 0)
            {
                
                // While the repeat delay runs, each call subtracts the frame time and ignores the
                // stick. At 60 frames a second, the 0.2 s delay lasts about 12 calls.
                if (this.moveTimer > 0.0F)
                {
                    float elaDelta = (float)gameTime.ElapsedGameTime.TotalSeconds;
                    this.moveTimer -= elaDelta;
                }
                else
                {
                    float absY = Math.Abs(Y);
                    // Deflection of 0.5 or less on the vertical axis is ignored.
                    if (absY > 0.5f)
                    {
                        if (Y > 0)
                        {
                            //selected up
                            this.currentSelected -= 1;
                            this.moveTimer = 0.2f; // seconds to move if stick held
                            // Moving up from entry 0 gives -1, which wraps to numSelections - 1,
                            // here 4.
                            if (this.currentSelected < 0)
                            {
                                this.currentSelected = this.numSelections - 1;
                            }
                            this.FillInfo();

                        }
                        else
                        {
                            //selected down
                            this.currentSelected += 1;
                            this.moveTimer = 0.2f; // seconds to move if stick held
                            // Moving down from entry 4 gives 5, which wraps to 0.
                            if (this.currentSelected >= this.numSelections)
                            {
                                this.currentSelected = 0;
                            }
                            this.FillInfo();


                        }
                    }
                }
                // Left-stick input is reported as consumed even when the highlight did not move.
                return false;
            }
            // Right-stick input goes down the chain and is passed on as unconsumed unless the next
            // popup consumes it.
            if (this.nextPopup != null && !this.nextPopup.PassThumbStick(X, Y, bRight, gameTime))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// With a picker open, only the info panel and the highlighted planet's HUD are drawn. The
        /// HUD is drawn only when the planet has PlayerPlanet data. Otherwise the ship's HUD is
        /// drawn first and the list over it.
        /// </summary>
        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (this.selectionMenuOpen)
            {

                if (this.nextPopup != null)
                {
                    this.nextPopup.Render(spriteBatch, gameTime);
                }
                if (this.curPlanet != null)
                {
                    if (this.curPlanet.PlayerPlanet != null)
                    {
                        this.curPlanet.PlayerPlanet.RenderSelectedHUD(spriteBatch, gameTime);
                    }
                }
            }
            else
            {
                this.ship.RenderSelectedHUD(spriteBatch, gameTime);
                base.Render(spriteBatch, gameTime);
            }
            
        }
        public void FillInfo()
        {
            if (this.infoPop == null)
                return;

            // Every line is nulled first so no text from an earlier highlight is left.
            for (int i = 0; i < this.infoPop.NumLines; ++i)
            {
                this.infoPop.Lines[i] = null;
            }

            switch (this.currentSelected)
            {
                case 0:
                    this.infoPop.AddText("Select from enemy planets to attack.", 0);
                    break;
                case 1:
                    this.infoPop.AddText("Select from habitable planets to colonise.", 0);
                    break;
                case 2:
                    this.infoPop.AddText("Stay here are defend this bit of space.", 0);
                    break;
                case 3:
                    this.infoPop.AddText("Select from Toodian planets to land on.", 0);
                    break;
                case 4:
                    this.infoPop.AddText("Dont use autopilot - take back control yourself.", 0);
                    break;
                default:
                    this.infoPop.AddText("Invalid selection text", 0);
                    break;
            }
        }  
        /// <summary>
        /// Splits the area inside the margins vertically at full inner width: the list gets 73% and
        /// the panel the rest. For example, with SCREEN_Y 720 and ymargin 170, ydelta is 380. The
        /// list is (int)(0.73 * 380) = 277 high, and the panel starts at y 447 with height 103.
        /// </summary>
        public override void SetCentreAndMargin(int xmargin, int ymargin)
        {
            int ydelta = RelativityGame.SCREEN_Y - 2 * ymargin;
            int ypart = (int)(0.73f * (float)ydelta);

            this.rectangle = new Rectangle(xmargin, ymargin, RelativityGame.SCREEN_X - 2 * xmargin, ypart);

            this.infoPop.SetX(xmargin);
            this.infoPop.SetY(ymargin + ypart);
            this.infoPop.SetWidth(RelativityGame.SCREEN_X - 2 * xmargin);
            this.infoPop.SetHeight(ydelta - ypart);
        }
    }
}
