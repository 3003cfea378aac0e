/*
 * Shows a two-pane hint browser: a list on the left and a text pane on the right, chained as this
 * popup's next popup. The list is rebuilt on every render: row 0 is a fixed "What next?" entry and
 * rows 1 to 4 take their titles from the first line of numbered hint files. Moving the left stick
 * changes the selection and refills the text pane, from the flow controller's context hint for row
 * 0 or from the whole hint file for the other rows. B or Start closes the popup by unlinking it
 * from its parent.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Relativity
{
    public class HelpHintsPopup : SelectionPopup
    {
        private const int NUM_HINTS = 4;

        TextPopup infoPop;

        /// <summary>
        /// The text pane must exist before SetCentreAndMargin runs, because the override positions
        /// it beside the list.
        /// </summary>
        public HelpHintsPopup()
        {
            SetNumberOfLines(15);
            numSelections = 0;
            infoPop = new TextPopup();
            infoPop.SetNumberOfLines(18);
            nextPopup = infoPop;
            infoPop.PreviousPopup = this;
            SetCentreAndMargin(128, 72);
        }

        /// <summary>
        /// B and Start unlink this popup from its parent in both directions; Start also clears the
        /// pause popup and the paused flag so the game resumes at once. Returning false marks the
        /// press as handled.
        /// </summary>
        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            if (button == (int)XInputHelper.ButtonID.B_Button || button == (int)XInputHelper.ButtonID.Start_Button)
            {
                if (PreviousPopup != null)
                    PreviousPopup.NextPopup = null;
                PreviousPopup = null;
                if (button == (int)XInputHelper.ButtonID.Start_Button)
                {
                    RelativityGame.MainScreen.PausePopup = null;
                    RelativityGame.MainScreen.Flags &= (~RelativityScreen.Flag_Paused);
                    //unpause
                }
                return false;
            }
            return base.PassButtonPress(button, gameTime);
        }



        /// <summary>
        /// The left stick steps the selection once per 0.2 s while held past half deflection; up
        /// moves to the previous row and wraps from row 0 to the last. While moveTimer is positive
        /// the stick is ignored and the timer only counts down. Right-stick input goes on to the
        /// text pane.
        /// </summary>
        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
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


        /// <summary>
        /// The list takes 30% of the width inside the margins and the text pane the other 70%,
        /// directly to its right with the same top and height.
        /// </summary>
        public override void SetCentreAndMargin(int xmargin, int ymargin)
        {
            int w = RelativityGame.SCREEN_X - 2 * xmargin;
            int listWidth = (int)(0.3f * w);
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

        void FillInfo()
        {
            int ii;

            if (infoPop == null)
                return;

            // Every line of the text pane is cleared before new text is added, so no text from the
            // previous selection remains.
            for (ii = 0; ii < infoPop.NumLines; ii++)
                infoPop.Lines[ii] = null;

            if (numSelections == 0)
            {
                infoPop.AddText("No buildings currently avaiable", 0);
            }
            else
            {
                // Row 0 shows the flow controller's context hint; with no controller the pane
                // stays blank.
                if (currentSelected == 0)
                {
                    if (RelativityGame.CurrentFlowController != null)
                        RelativityGame.CurrentFlowController.FillContextHint(infoPop);
                }
                else
                {
                    string fName;
                    // Rows below 10 get a leading zero, so row 3 reads
                    // "content/Inventions/HintText03.txt".
                    fName = "content/Inventions/HintText0" + currentSelected + ".txt";
                    if (currentSelected > 9)
                        fName = "content/Inventions/HintText" + currentSelected + ".txt";
                    infoPop.AddTextFrom(fName, 0, 1, true);
                }
            }
        }
        public void FillListNoInfo()
        {
            int ii;
            string fName;

            Title = "Hints";
            numSelections = 0;
            for (ii = 0; ii < numLines; ii++)
                lines[ii] = null;

            lines[numSelections] = "What next?";
            numSelections++;

            // Each hint file is opened only long enough to read its first line as the row title;
            // row n uses HintText0n.txt, so rows 1 to 4 map to files 01 to 04.
            for (ii=0; ii<NUM_HINTS; ii++)
            {

                fName = "content/Inventions/HintText0" + numSelections + ".txt";
                if(currentSelected > 9)
                    fName = "content/Inventions/HintText" + numSelections + ".txt";

                using (StreamReader hintFile = new StreamReader(fName))
                {
                    lines[numSelections] = hintFile.ReadLine();
                }
                numSelections++;
            }

        }
        /// <summary>
        /// Rebuilding here refills the list and pane, and rereads the four hint files, on every
        /// frame this popup renders.
        /// </summary>
        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            FillList();
            base.Render(spriteBatch, gameTime);
        }
    }
}
