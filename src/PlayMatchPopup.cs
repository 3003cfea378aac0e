using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Relativity
{
    public class PlayMatchPopup : SelectionPopup
    {
        #region Constructor
        public PlayMatchPopup()
            : base()
        {
            title = "Play single match";
            SetNumberOfLines(3);
            this.numSelections = 3;
            this.lines[0] = "Campaign levels";
            this.lines[1] = "One off match";
            this.lines[2] = "Back to main menu";

            this.SetCentreAndMargin(360, 260);
        }
        #endregion

        #region Loading
        public void Load(bool bFromMain)
        {
            // The next popup is going to be the load/save popup.
            LoadSaveMenuPopup nextp = new LoadSaveMenuPopup(true, bFromMain);
            this.nextPopup = nextp;
            nextp.PreviousPopup = this;
        }
        #endregion

        #region Input
        /// <summary>
        /// take the button from the gamepad since this is a menu state
        /// </summary>
        /// <param name="button">The button that is to be processed</param>
        /// <returns>True if passing onto next state required, this method could return false
        /// indicating that a new popup has been put on the screen</returns>
        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            if (nextPopup != null)
                return base.PassButtonPress(button, gameTime);

            if (button == (int)XInputHelper.ButtonID.B_Button)
            {
                RelativityGame.TheGame.GotoFrontEnd();
                return false;
            }

            if ((numSelections > 0) && (button == (int)XInputHelper.ButtonID.A_Button))
            {
                if (currentSelected == 0)
                {
                    PlayCampaignLevelPopup nextp = new PlayCampaignLevelPopup();
                    RelativityGame.MainScreen.AddPopup(nextp);

                    return false;
                }
                else if (currentSelected == 1)
                {
                    PlayOneOffPopup nextp = new PlayOneOffPopup();
                    RelativityGame.MainScreen.AddPopup(nextp);

                    return false;
                }
                else if (currentSelected == 2)
                {
                    RelativityGame.TheGame.GotoFrontEnd();
                    return false;
                }
            }

            return base.PassButtonPress(button, gameTime);
        }

        /// <summary>
        /// A thumb stick has been pressed on the gamepad since this is a menu state
        /// </summary>
        /// <param name="X">X coordinate of direction</param>
        /// <param name="Y">Y corrdinate of direciton</param>
        /// <returns>True if passing onto next state required, false if the input was consumed here</returns>
        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            if (nextPopup != null)
            {
                if (!nextPopup.PassThumbStick(X, Y, bRight, gameTime))
                    return false;
            }
            else
            {
                if ((!bRight) && (numSelections > 0))
                {
                    if (moveTimer > 0.0f)
                    {
                        float ellapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds; ;
                        moveTimer -= ellapsedTime;
                    }
                    else
                    {
                        float absY = Math.Abs(Y);
                        if (absY > 0.5f)
                        {
                            if (Y > 0.0f)
                            {
                                this.currentSelected--;
                                moveTimer = 0.2f;
                                if (currentSelected < 0)
                                    currentSelected = numSelections - 1;
                            }
                            else
                            {
                                this.currentSelected++;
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
        #endregion

        #region Updating
        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Draw the next popup if there is one, otherwise this popup
        /// </summary>
        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (nextPopup != null)
                nextPopup.Render(spriteBatch, gameTime);
            else
                base.Render(spriteBatch, gameTime);
        }
        #endregion

        #region Helper Functions
        public override void SetCentreAndMargin(int xmargin, int ymargin)
        {
            int width = RelativityGame.SCREEN_X - 2 * xmargin;
            int height = RelativityGame.SCREEN_Y - 2 * ymargin;


            this.rectangle = new Rectangle(xmargin, ymargin, width, height);
        }

        #endregion
    }

}
