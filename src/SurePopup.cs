/*
 * Asks a yes/no question and reports the answer to a Messenger through SureResult, handing back
 * the passParam given at construction unchanged. Each answer, including B, unlinks the popup from
 * its parent in both directions. Load attaches a load/save menu as the next popup; while it
 * exists, stick input and rendering go to it and button presses go straight to the base handler.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Relativity
{
    public class SurePopup : SelectionPopup
    {
        int passParam;

        Messenger messageTo;

        public SurePopup(Messenger mTo, int pass, string t)
        {
            messageTo = mTo;
            passParam = pass;
            title = t;

            SetNumberOfLines(2);
            numSelections = 2;
            lines[0] = "Yes";
            lines[1] = "No";

            SetCentreAndMargin(280, 265);
        }

        public void Load(bool bFromMain)
        {
            // bFromMain is passed straight to the new menu along with a fixed true.
            LoadSaveMenuPopup popup = new LoadSaveMenuPopup(true, bFromMain);
            nextPopup = popup;
            popup.PreviousPopup = this;
        }

        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            // With a child menu open none of the yes/no handling runs.
            if (nextPopup != null)
            {
                return base.PassButtonPress(button, gameTime);
            }

            // B counts as No: the messenger gets false before the popup unlinks itself.
            if (button ==  (int)XInputHelper.ButtonID.B_Button)
            {
                messageTo.SureResult(false, passParam);
                if (PreviousPopup != null)
                    PreviousPopup.NextPopup = null;
                PreviousPopup = null;
                return false;
            }
            if (numSelections > 0)
            {
                if (button == (int)XInputHelper.ButtonID.A_Button)
                {
                    // Row 0 is Yes and row 1 is No; both report before unlinking and return false
                    // to mark the press handled.
                    if (currentSelected == 0)
                    {
                        messageTo.SureResult(true, passParam);
                        if (PreviousPopup != null)
                            PreviousPopup.NextPopup = null;
                        PreviousPopup = null;
                        return false;
                    }
                    else if (currentSelected == 1)
                    {
                        messageTo.SureResult(false, passParam);
                        if (PreviousPopup != null)
                            PreviousPopup.NextPopup = null;
                        PreviousPopup = null;
                        return false;
                    }
                }
            }
            return base.PassButtonPress(button, gameTime);
        }

        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            // With a child menu present only it sees the stick, and the result is true unless it
            // handles the input. Otherwise the left stick moves between Yes and No with a 0.2 s
            // repeat delay, wrapping at either end.
            if (nextPopup != null)
            {
                if (nextPopup.PassThumbStick(X, Y, bRight, gameTime) == false)
                    return false;
            }
            else if (!bRight)
            {
                if (numSelections > 0)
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
            }
            return true;
        }
        public override void Update()
        {

            base.Update();
        }
        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // The child menu is drawn instead of the question, not on top of it.
            if (nextPopup != null)
            {
                nextPopup.Render(spriteBatch, gameTime);
                return;
            }

            base.Render(spriteBatch, gameTime);
        }
        public override void SetCentreAndMargin(int xmargin, int ymargin)
        {
            // A centred box spanning the full width inside the margins; this popup has no side
            // pane to position.
            int w = RelativityGame.SCREEN_X - 2 * xmargin;
            rectangle = new Rectangle(xmargin, ymargin, w, RelativityGame.SCREEN_Y - 2 * ymargin);
        }
    }
}
