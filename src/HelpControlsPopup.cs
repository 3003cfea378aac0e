/*
 * Shows RelativityGame.ControllerPicture inside a border on top of the popup that opened it.
 * Buttons 3 and 4 close it by unlinking it from the previous popup, button 4 also clears the pause
 * popup and bit 2 of the screen flags, and all thumbstick input is swallowed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Relativity
{
    public class HelpControlsPopup : Popup
    {
        public HelpControlsPopup()
            : base()
        {
            SetCentreAndMargin(128, 72);
        }


        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            if (button == (int)XInputHelper.ButtonID.B_Button || button == (int)XInputHelper.ButtonID.Start_Button)
            {
                if (PreviousPopup != null)
                {
                    // Clearing the previous popup's NextPopup is what removes this popup from the
                    // chain, so it is no longer rendered or given input.
                    PreviousPopup.NextPopup = null;
                }
                PreviousPopup = null;
                if (button == (int)XInputHelper.ButtonID.Start_Button)
                {
                    RelativityGame.MainScreen.PausePopup = null;
                    RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_Paused;
                }
                return false;
            }

            return base.PassButtonPress(button, gameTime);
        }


        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            return false;
        }


        public override void SetCentreAndMargin(int xmargin, int ymargin)
        {
            // Margins 128 and 72 give a 1024 by 576 box at (128, 72).
            int width = (RelativityGame.SCREEN_X - (2 * xmargin));
            this.rectangle = new Rectangle(xmargin, ymargin, width, RelativityGame.SCREEN_Y - 2 * ymargin);
        }


        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            DrawBorder(spriteBatch, 10, this.rectangle);
            // The picture sits 10 inside the border on every side and is drawn with alpha 200, so
            // what lies behind shows faintly through it.
            Rectangle image = new Rectangle(this.rectangle.X + 10, this.rectangle.Y + 10, this.rectangle.Width - 20, this.rectangle.Height - 20);
            spriteBatch.Draw(RelativityGame.ControllerPicture, image, new Color((byte)255, (byte)255, (byte)255, (byte)200));
            base.Render(spriteBatch, gameTime);
        }
    }
}
