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

        TextPopup infoPop;

        public HelpBuildingsPopup()
            : base()
        {
            SetNumberOfLines(11);
            numSelections = 0;

            infoPop = new TextPopup();
            infoPop.SetNumberOfLines(18);

            nextPopup = infoPop;
            infoPop.PreviousPopup = this;

            SetCentreAndMargin(128, 72);
        }

        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            if (button == (int)GamePadKeys.X || button == (int)GamePadKeys.B)
            {
                if (PreviousPopup != null)
                {
                    PreviousPopup.NextPopup = null;
                }
                PreviousPopup = null;

                if (button == (int)GamePadKeys.X)
                {
                    // Unpause the game
                    RelativityGame.MainScreen.PausePopup = null;
                    RelativityGame.MainScreen.Flags &= ~2;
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
                if (moveTimer > 0)
                {
                    float time = (float)gameTime.ElapsedGameTime.TotalSeconds;
                    moveTimer -= time;
                }
                else
                {
                    float tval = Math.Abs(Y);
                    if (tval > 0.5f)
                    {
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
            int totalx = 1280 - 2 * xmargin;
            int elistx = (int)(0.3f * totalx);

            rectangle = new Rectangle(xmargin, ymargin, elistx, 720 - 2 * ymargin);

            infoPop.SetX(xmargin + elistx);
            infoPop.SetY(ymargin);
            infoPop.SetWidth(totalx - elistx);
            infoPop.SetHeight(720 - 2 * ymargin);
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

            for (int i1 = 0; i1 < infoPop.NumLines; ++i1)
            {
                infoPop.Lines[i1] = null;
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

            numSelections = 0;
            for (int i1 = 0; i1 < numLines; ++i1)
            {
                lines[i1] = null;
            }

            for (int i1 = 0; i1 < 11; i1++)
            {
                lines[numSelections] = RelativityGame.Builds[i1].ShortName;
                numSelections++;
            }
        }

        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            FillList();
            base.Render(spriteBatch, gameTime);
        }
    }
}
