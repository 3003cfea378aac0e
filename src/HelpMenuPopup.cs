/*
 * Shows a six-entry help menu. Its first entry either returns to the front end or resumes the
 * game, depending on where the menu was opened from. Entries 1 to 5 each build a new help popup,
 * fill it, and link it as nextPopup with this menu as its PreviousPopup. While a popup is linked,
 * button, stick and render calls go to it instead of this list. Leaving the menu detaches it from
 * its opener. Start, or the first entry, also clears the pause popup and the paused flag.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Relativity
{
    public class HelpMenuPopup : SelectionPopup
    {
        /// <summary>
        /// Set once in the constructor. It decides whether B, Start and entry 0 go to the front end
        /// or back to the game.
        /// </summary>
        bool bFromFrontEnd;

        public HelpMenuPopup(bool fromFrontEnd)
            
        {
            

            this.title = "Help Menu";
            // The line count and numSelections must both match the six entries filled in below.
            this.SetNumberOfLines(6);
            
            this.numSelections = 6;
            
            this.bFromFrontEnd = fromFrontEnd;
            if (fromFrontEnd)
            {
                this.lines[0] = "Return To Main Menu";
            }
            else
            {
                this.lines[0] = "Continue Game";
            }
            this.lines[1] = "Hints";
            this.lines[2] = "Things to build";
            this.lines[3] = "Inventions availiable at start";
            this.lines[4] = "Inventions unlocked by buildings";
            this.lines[5] = "Controls";
            

            // With a 350 by 210 margin, the list takes only the area inside those margins.
            this.SetCentreAndMargin(350, 210);

        }
         /// <summary>
         /// Returns false when the press was consumed. While a help popup is linked, every press
         /// goes to the base handler instead of this list.
         /// </summary>
         public override bool PassButtonPress(int button, GameTime gameTime)
        {
            if (this.nextPopup != null)
            {
                return base.PassButtonPress(button, gameTime);
            }
            // From the front end, B and Start both go back to the main menu. In game, both detach
            // the menu, but only Start also unpauses.
            if (button == (int)XInputHelper.ButtonID.B_Button || button == (int)XInputHelper.ButtonID.Start_Button)
            {
                if (this.bFromFrontEnd)
                {
                    RelativityGame.TheGame.GotoFrontEnd();
                    return false;
                }
                else
                {
                    // close popup and reasume game
                    if (this.PreviousPopup != null)
                    {
                        // Clearing the opener's NextPopup detaches this menu from it.
                        // PreviousPopup is then cleared so the menu keeps no link back.
                        this.PreviousPopup.NextPopup = null;
                    }
                    this.PreviousPopup = null;
                    if (button == (int)XInputHelper.ButtonID.Start_Button)
                    {
                        RelativityGame.MainScreen.PausePopup = null;
                        RelativityGame.MainScreen.Flags = RelativityGame.MainScreen.Flags & ~RelativityScreen.Flag_Paused;
                    }
                    return false;
                }
            }
            if (this.numSelections > 0 && button == (int)XInputHelper.ButtonID.A_Button)
            {

                // In game, choosing this entry always unpauses, unlike B, which only detaches the
                // menu.
                if (this.currentSelected == 0)
                {
                    if (this.bFromFrontEnd)
                    {
                        RelativityGame.TheGame.GotoFrontEnd();
                        return false;
                    }
                    else
                    {
                        // close popup and reasume game
                        if (this.PreviousPopup != null)
                        {
                            this.PreviousPopup.NextPopup = null;
                        }
                        this.PreviousPopup = null;
                        RelativityGame.MainScreen.PausePopup = null;
                        RelativityGame.MainScreen.Flags = RelativityGame.MainScreen.Flags & ~RelativityScreen.Flag_Paused;
                        return false;
                    }
                }
                // Each help entry creates a new popup on every press. FillList fills it before it
                // is linked.
                if (this.currentSelected == 1)
                {
                    HelpHintsPopup popup = new HelpHintsPopup();
                    popup.FillList();
                    this.nextPopup = popup;
                    popup.PreviousPopup = this;                 
                    return false;
                }
                if (this.currentSelected == 2)
                {
                    HelpBuildingsPopup popup = new HelpBuildingsPopup();
                    popup.FillList();
                    this.nextPopup = popup;
                    popup.PreviousPopup = this;
                    return false;
                }
                if (this.currentSelected == 3)
                {
                    // The boolean picks between the two invention lists shown as entries 3 and 4:
                    // false here for entry 3, true below for entry 4.
                    HelpInventionsPopup popup = new HelpInventionsPopup(false);
                    popup.FillList();
                    this.nextPopup = popup;
                    popup.PreviousPopup = this;
                    return false;
                }
                if (this.currentSelected == 4)
                {
                    HelpInventionsPopup popup = new HelpInventionsPopup(true);
                    popup.FillList();
                    this.nextPopup = popup;
                    popup.PreviousPopup = this;
                    return false;
                }
                if (this.currentSelected == 5)
                {
                    // The controls popup is linked without a FillList call.
                    HelpControlsPopup popup = new HelpControlsPopup();
                    
                    this.nextPopup = popup;
                    popup.PreviousPopup = this;
                    return false;
                }
                
            }
            // Every other button, and A on no matching entry, goes to the base handler.
            return base.PassButtonPress(button, gameTime);
        }   
        /// <summary>
        /// A linked help popup gets all stick input, and the input counts as consumed if it returns
        /// false. Otherwise the left stick moves the highlight, with wrap-around and a 0.2 s repeat
        /// delay. There is no description panel to refresh. Right-stick input with no linked popup
        /// is returned as unconsumed.
        /// </summary>
        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            
            if (this.nextPopup != null)
            {
                if (!this.nextPopup.PassThumbStick(X, Y, bRight, gameTime))
                {
                    return false;
                }
            }
            else if (!bRight && this.numSelections > 0)
            {

                // While the repeat delay runs, the frame time counts it down and the stick is
                // ignored.
                if (this.moveTimer > 0.0F)
                {
                    float elaDelta = (float)gameTime.ElapsedGameTime.TotalSeconds;
                    this.moveTimer -= elaDelta;
                }
                else
                {
                    float absY = Math.Abs(Y);
                    if (absY > 0.5f)
                    {
                        if (Y > 0)
                        {
                            //selected up
                            this.currentSelected -= 1;
                            this.moveTimer = 0.2f; // seconds to move if stick held
                            // Moving up from entry 0 wraps to entry 5. Moving down from entry 5
                            // wraps to 0.
                            if (this.currentSelected < 0)
                            {
                                this.currentSelected = this.numSelections - 1;
                            }

                        }
                        else
                        {
                            //selected down
                            this.currentSelected += 1;
                            this.moveTimer = 0.2f; // seconds to move if stick held
                            if (this.currentSelected >= this.numSelections)
                            {
                                this.currentSelected = 0;
                            }

                        }
                    }
                }
                return false;
            }
            
            return true;
        }     
        public override void Update()
        {
            base.Update();
        }
       
        /// <summary>
        /// A linked help popup is drawn in place of this list.
        /// </summary>
        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (this.nextPopup != null)
            {
                this.nextPopup.Render(spriteBatch, gameTime);
            }
            else
            {
                base.Render(spriteBatch, gameTime);
                
            }

        }
        /// <summary>
        /// There is no side panel, so the list takes the whole area inside the margins. For
        /// example, on a 1280 by 720 screen with margins 350 and 210, the rectangle is 580 by 300
        /// at (350, 210).
        /// </summary>
        public override void SetCentreAndMargin(int xmargin, int ymargin)
        {
            int xdelta = RelativityGame.SCREEN_X - 2 * xmargin;
            
            this.rectangle = new Rectangle(xmargin, ymargin, xdelta, RelativityGame.SCREEN_Y - 2 * ymargin);

            

           
        }


    }
}
