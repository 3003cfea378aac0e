/*
 * Lists the campaign levels the player has unlocked and starts a campaign at the chosen one. The
 * left thumbstick moves the highlight with a short repeat delay and wraps at both ends. Button 0
 * starts the campaign and button 3 closes the menu. Once Load has attached a load/save child
 * popup, input and drawing go to that child instead.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Relativity
{
    public class PlayCampaignLevelPopup : SelectionPopup
    {
        public PlayCampaignLevelPopup()
        {
            title = "Play campaign level";

            // Options[4] sets how many levels are listed, and SINGLEMATCH_FORCE overrides it to
            // all ten. Each name below is filled only when its index is within that count, so a
            // count of 3 shows just the first three names.
            numSelections = RelativityGame.Options[OptionsPopup.OPTION_LEVELS_COMPLETED];
            if (RelativityGame.SINGLEMATCH_FORCE)
                numSelections = CampaignController.NumLevels;
            SetNumberOfLines(numSelections);
            if (numSelections > 0) lines[0] = "OPEN SPACE";
            if (numSelections > 1) lines[1] = "THE SQUISHIANS";
            if (numSelections > 2) lines[2] = "THE LASER NON-PROLIFERATION TREATY";
            if (numSelections > 3) lines[3] = "THE SQUISHIANS ARE EVOLVING";
            if (numSelections > 4) lines[4] = "SHOOTOUT";
            if (numSelections > 5) lines[5] = "RIDE THE WAVES";
            if (numSelections > 6) lines[6] = "NO HOLDS BARRED";
            if (numSelections > 7) lines[7] = "THE ONE SHIP";
            if (numSelections > 8) lines[8] = "ONSLAUGHT";
            if (numSelections > 9) lines[9] = "THE FINAL SHOWDOWN";

            SetCentreAndMargin(350, 135);
        }

        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            // While a child popup opened by Load is present, this menu's own handling is skipped
            // and the press goes straight to the base class.
            if (nextPopup != null) return base.PassButtonPress(button, gameTime);
            if (button == (int)XInputHelper.ButtonID.B_Button)
            {
                RelativityGame.MainScreen.RemovePopup(this);
                return false;
            }

            // The list is zero-based and campaign levels are one-based, so selection 0 starts
            // level 1. All 11 building flags and 20 invention flags are marked as done before. The
            // press still reaches the base class afterwards.
            if (numSelections > 0 && button == (int)XInputHelper.ButtonID.A_Button)
            {
                CampaignController cont = RelativityGame.TheGame.StartCampaign();
                cont.Level = currentSelected + 1;
                for (int i = 0; i < Build.NumBuilds; i++)
                    cont.BuildingBuiltBefore[i] = true;

                for (int i = 0; i < Invention.NumInventions; i++)
                    cont.InventionInventedBefore[i] = true;
            }
            return base.PassButtonPress(button, gameTime);
        }

        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            if (nextPopup != null)
            {
                if (!nextPopup.PassThumbStick(X, Y, bRight, gameTime))
                    return false;
            }
            else
            {
                if (bRight == false && numSelections > 0)
                {
                    // After each move, stick input is ignored until 0.2 seconds of game time have
                    // counted down, so a held stick steps once per interval.
                    if (moveTimer > 0.0f)
                    {
                        float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
                        moveTimer -= elapsed;
                    }
                    else
                    {
                        float absY = Math.Abs(Y);
                        // Only a deflection past 0.5 counts. Up (positive Y) moves the highlight
                        // up, and at entry 0 with ten entries it wraps to 9. Down wraps from 9
                        // back to 0.
                        if (absY > 0.5f)
                        {
                            if (Y > 0.0f)
                            {
                                --currentSelected;
                                moveTimer = 0.2f;

                                if (currentSelected < 0)
                                    currentSelected = numSelections - 1;
                            }
                            else
                            {
                                ++currentSelected;
                                moveTimer = 0.2f;

                                if (currentSelected >= numSelections)
                                    currentSelected = 0;
                            }
                        }
                    }
                    return false;
                }
            }
            // True is returned only when neither the child popup nor the left-stick branch took
            // the input.
            return true;
        }

        /// <summary>
        /// The child records this menu as its PreviousPopup. While nextPopup is set, Render draws
        /// only the child and button presses bypass this menu.
        /// </summary>
        public void Load(bool bFromMain)
        {
            LoadSaveMenuPopup lgPop = new LoadSaveMenuPopup(true, bFromMain);
            nextPopup = lgPop;
            lgPop.PreviousPopup = this;
        }

        public override void Update()
        {
            base.Update();
        }

        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (nextPopup != null)
            {
                nextPopup.Render(spriteBatch, gameTime);
                return;
            }
            base.Render(spriteBatch, gameTime);
        }


        /// <summary>
        /// With the constructor's margins (350, 135) on the 1280x720 screen, the panel becomes the
        /// rectangle (350, 135, 580, 450).
        /// </summary>
        public override void SetCentreAndMargin(int xmargin, int ymargin)
        {
            int width = RelativityGame.SCREEN_X - 2 * xmargin;
            rectangle = new Rectangle(xmargin, ymargin,
                                              width, RelativityGame.SCREEN_Y - 2 * ymargin);
        }
    }
}
