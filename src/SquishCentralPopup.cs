/*
 * Shows the central wheel menu as a fixed 380 × 220 panel that follows the main screen's look-at
 * object on screen, and closes it with B when the flow controller allows.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Relativity
{
    public class SquishCentralPopup : Popup
    {
        public SquishCentralPopup()
        {
            this.rectangle = new Microsoft.Xna.Framework.Rectangle(540, 260, 380, 220);
        }

        ~SquishCentralPopup() { }

        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            if (button == (int)XInputHelper.ButtonID.B_Button)
            {
                // B closes the menu only when no nested popup is open and the flow controller
                // permits it; it then plays the close sound, clears CentralWheelMenu and consumes
                // the press. Otherwise the base class handles it.
                if (this.nextPopup == null)
                {
                    if (RelativityGame.CurrentFlowController.ActionAllowed(FlowController.Action_CloseMenu, FlowController.Area_CentralWheel))
                    {
                        RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_CLOSE, RelativityGame.SOUND_EFFECT_VOLUME);
                        RelativityGame.MainScreen.CentralWheelMenu = null;
                        return false;
                    }
                }
            }
            return base.PassButtonPress(button, gameTime);
        }

        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            // Always returns true without acting on the stick.
            return true;
        }

        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // The object's 2D position supplies world X and Z, and its Height supplies Y.
            // Projecting that point and subtracting half the panel size (190, 110) centres the
            // panel on the object each frame.
            Microsoft.Xna.Framework.Vector3 worldPos = new Microsoft.Xna.Framework.Vector3(RelativityGame.MainScreen.LookAtObject.Object.Position.X, RelativityGame.MainScreen.LookAtObject.Object.Height, RelativityGame.MainScreen.LookAtObject.Object.Position.Y);
            Microsoft.Xna.Framework.Vector3 screenPos = RelativityGame.Device.Viewport.Project(worldPos, RelativityGame.Camera.CameraProjectionMatrix, RelativityGame.Camera.CameraViewMatrix, Microsoft.Xna.Framework.Matrix.Identity);
            this.rectangle.X = (int)(screenPos.X - 190f);
            this.rectangle.Y = (int)(screenPos.Y - 110f);
            // The panel is drawn before the base content, so that content is issued on top of it.
            spriteBatch.Draw(RelativityGame.SquishCentral, this.rectangle, Color.White);
            base.Render(spriteBatch, gameTime);
        }
    }
}
