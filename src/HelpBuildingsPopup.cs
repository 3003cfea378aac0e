/*
 * Shows a two-pane help screen: a selection list of build short names on the left and a TextPopup
 * on the right with the text file for the highlighted build. The constructor links the text pane
 * as this popup's nextPopup and sets this popup as its PreviousPopup, then lays out both panes.
 * Every Render rebuilds the list from RelativityGame.Builds and refills the text for
 * currentSelected. The left stick moves the selection and any other stick input is forwarded to
 * the text pane. Start or B closes the screen by unlinking it from its previous popup, and Start
 * also unpauses the game.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;


namespace Relativity
{
    public class HelpBuildingsPopup : SelectionPopup
    {

        /// <summary>
        /// Right-hand pane; it is also nextPopup, which receives forwarded stick input.
        /// </summary>
        TextPopup infoPop;

        public HelpBuildingsPopup()
            : base()
        {
            // One line per build; numSelections stays zero until FillListNoInfo counts the
            // entries.
            SetNumberOfLines(Build.NumBuilds);
            numSelections = 0;

            infoPop = new TextPopup();
            infoPop.SetNumberOfLines(18);

            nextPopup = infoPop;
            infoPop.PreviousPopup = this;

            SetCentreAndMargin(128, 72);
        }

        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            // Unlinking from the previous popup closes this screen, and returning false marks the
            // press as handled. Every other button goes to the base class.
            if (button == (int)XInputHelper.ButtonID.Start_Button || button == (int)XInputHelper.ButtonID.B_Button)
            {
                if (PreviousPopup != null)
                {
                    PreviousPopup.NextPopup = null;
                }
                PreviousPopup = null;

                if (button == (int)XInputHelper.ButtonID.Start_Button)
                {
                    // Unpause the game
                    RelativityGame.MainScreen.PausePopup = null;
                    RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_Paused;
                }

                return false;
            }
            else
            {
                return base.PassButtonPress(button, gameTime);
            }
        }

        public override bool PassThumbStick(float X, float Y, Boolean bRight, GameTime gameTime)
        {
            // do my normal stuff if it's the left one
            if (!bRight && numSelections > 0)
            {
                // After a move, moveTimer counts down by frame time, and a new move is only read
                // once it reaches zero. Holding the stick therefore steps about five entries a
                // second (0.2 s each).
                if (moveTimer > 0)
                {
                    float time = (float)gameTime.ElapsedGameTime.TotalSeconds;
                    moveTimer -= time;
                }
                else
                {
                    float absY = Math.Abs(Y);
                    // Tilts of 0.5 or less are ignored as dead zone.
                    if (absY > 0.5f)
                    {
                        // Up (positive Y) moves toward index 0 and wraps from 0 to the last entry;
                        // down wraps from the last entry back to 0.
                        if (Y > 0)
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
                return false;   // we use this
            }
            else
            {
                // and if not passed on
                if (nextPopup != null && !nextPopup.PassThumbStick(X, Y, bRight, gameTime))
                {
                    return false;
                }
            }

            return true;    // we don't need it, so pass it on
        }

        public override void SetCentreAndMargin(int xmargin, int ymargin)
        {
            int totalWidth = RelativityGame.SCREEN_X - 2 * xmargin;
            // Example with a margin of 128 on a screen 1280 wide: total width is 1024, the list
            // gets 307, and the text pane starts at x 435 with width 717. Both panes share the
            // same height.
            int listWidth = (int)(0.3f * totalWidth);

            rectangle = new Rectangle(xmargin, ymargin, listWidth, RelativityGame.SCREEN_Y - 2 * ymargin);

            infoPop.SetX(xmargin + listWidth);
            infoPop.SetY(ymargin);
            infoPop.SetWidth(totalWidth - listWidth);
            infoPop.SetHeight(RelativityGame.SCREEN_Y - 2 * ymargin);
        }

        public void FillList()
        {
            FillListNoInfo();    // this refills the list completely

            FillInfo();
        }


        private void FillInfo()
        {
            // fill the TextPopup

            if (infoPop == null)
            {
                return;
            }

            // Old lines and buttons are cleared first so text from the previous selection does not
            // linger.
            for (int i = 0; i < infoPop.NumLines; ++i)
            {
                infoPop.Lines[i] = null;
            }
            infoPop.RemoveAllButtons();

            if (numSelections == 0)
            {
                infoPop.AddText("No buildings currently avaiable", 0);
                return;
            }

            // the current list is from the Game class
            string fName = "content/Inventions/BuildText0" + currentSelected + ".txt";
            if (currentSelected > 9)
            {
                fName = "content/Inventions/BuildText" + currentSelected + ".txt";
            }
            infoPop.AddTextFrom(fName, 0, 3, true);
        }

        public void FillListNoInfo()
        {
            // fill the SelectionPopup

            Title = "Builds";

            // numSelections ends equal to Build.NumBuilds, which matches the line count set in the
            // constructor.
            numSelections = 0;
            for (int i = 0; i < numLines; ++i)
            {
                lines[i] = null;
            }

            for (int i = 0; i < Build.NumBuilds; i++)
            {
                lines[numSelections] = RelativityGame.Builds[i].ShortName;
                numSelections++;
            }
        }

        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // Both panes are rebuilt on each render, so they follow changes to
            // RelativityGame.Builds and to currentSelected without separate update calls.
            FillList();
            base.Render(spriteBatch, gameTime);
        }
    }
}
