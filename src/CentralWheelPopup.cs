/*
 * Shows a four-way radial menu centred on the screen position of the object the main screen is
 * looking at. Pushing the left stick firmly in one direction on a planet opens a build, ship,
 * invention or weapon selection popup as nextPopup. Each choice is allowed only if the current
 * flow controller permits it. While a child popup is open, stick input is forwarded to it. Button
 * 3 closes the wheel by clearing MainScreen.CentralWheelMenu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Relativity
{
    public class CentralWheelPopup : Popup
    {
        private VertexPositionColor[] vertices = new VertexPositionColor[8];
        private short[] lineIndices = new short[8];


        public CentralWheelPopup()
        {
            // 380 by 220 is the wheel's drawn size. Render later recentres it on the object each
            // frame, so the starting X and Y are replaced.
            rectangle = new Rectangle(540, 260, 380, 220);
            for (int i = 0; i < 4; i++)
            {
                lineIndices[i] = (short)i;
                vertices[i].Position = new Vector3(0.0f, 0.0f, 0.0f);
                vertices[i].Color = new Color(100, 58, 250, 255);
            }
        }

        ~CentralWheelPopup()
        {

        }

        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            // Button 3 closes the wheel only when no child popup is open and the flow controller
            // allows action (2, 1). Otherwise the press goes to the base popup handling.
            if(button == (int)XInputHelper.ButtonID.B_Button && nextPopup==null && RelativityGame.CurrentFlowController.ActionAllowed(FlowController.Action_CloseMenu,FlowController.Area_CentralWheel)==true)
            {
                RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_CLOSE,RelativityGame.SOUND_EFFECT_VOLUME);
                RelativityGame.MainScreen.CentralWheelMenu = null;
                return false;
            }

            return base.PassButtonPress(button, gameTime);
        }

        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            // Only the left stick opens menus, and only while no child popup is open.
            if (bRight == false && nextPopup == null)
            {
                float len = (float)(Math.Sqrt(X * X + Y * Y));
                // Dead zone on stick magnitude. For example, (0.6, 0.7) has a length of about 0.92
                // and counts, while (0.5, 0.5) at about 0.71 is ignored.
                if (len > 0.8f)
                {
                    // Menus open only for objects of type 1, which are cast to Planet.
                    if (RelativityGame.MainScreen.LookAtObject.Object.Type == Object.ObjectType_Planet)
                    {
                        Planet planet = (Planet)(RelativityGame.MainScreen.LookAtObject.Object);
                        // The dominant axis picks the direction: right opens build, left opens
                        // ships, up opens inventions, and down opens weapons. On an exact tie
                        // between |X| and |Y|, the vertical branch is taken, and Y of 0 counts as
                        // down.
                        if (Math.Abs(X) > Math.Abs(Y))
                        {
                            if (X > 0.0f)
                            {
                                if (RelativityGame.CurrentFlowController.ActionAllowed(FlowController.Action_OpenMenu, FlowController.Area_BuildMenu)==true)
                                {
                                    // Each child is sized, filled, linked back to this wheel
                                    // through PreviousPopup, and reported to the flow controller
                                    // with MenuOpened. The ship popup is the only one built with
                                    // 10 rather than 15.
                                    BuildSelectionPopup b = new BuildSelectionPopup(planet, 15);
                                    b.SetCentreAndMargin(200, 130);
                                    b.FillList();
                                    nextPopup = b;
                                    b.PreviousPopup = this;
                                    RelativityGame.CurrentFlowController.MenuOpened(b);
                                    RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_OPEN,RelativityGame.SOUND_EFFECT_VOLUME);
                                }
                            }
                            else
                            {
                                if (RelativityGame.CurrentFlowController.ActionAllowed(FlowController.Action_OpenMenu, FlowController.Area_ShipsMenu)==true)
                                {
                                    RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_OPEN,RelativityGame.SOUND_EFFECT_VOLUME);
                                    ShipSelectionPopup s = new ShipSelectionPopup(planet, 10);
                                    s.SetCentreAndMargin(200, 130);
                                    s.FillList();
                                    nextPopup = s;
                                    s.PreviousPopup = this;
                                    RelativityGame.CurrentFlowController.MenuOpened(s);
                                }
                            }
                        }
                        else
                        {
                            if (Y > 0.0f)
                            {
                                if (RelativityGame.CurrentFlowController.ActionAllowed(FlowController.Action_OpenMenu, FlowController.Area_InventionsMenu)==true)
                                {
                                    RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_OPEN,RelativityGame.SOUND_EFFECT_VOLUME);
                                    InventionSelectionPopup i = new InventionSelectionPopup(planet, 15);
                                    i.SetCentreAndMargin(200, 130);
                                    i.FillList();
                                    nextPopup = i;
                                    i.PreviousPopup = this;
                                    RelativityGame.CurrentFlowController.MenuOpened(i);
                                }
                            }
                            else
                            {
                                if (RelativityGame.CurrentFlowController.ActionAllowed(FlowController.Action_OpenMenu, FlowController.Area_WeaponsMenu)==true)
                                {
                                    RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_OPEN,RelativityGame.SOUND_EFFECT_VOLUME);
                                    WeaponSelectionPopup w = new WeaponSelectionPopup(planet, 15);
                                    w.SetCentreAndMargin(200, 130);
                                    w.FillList();
                                    nextPopup = w;
                                    w.PreviousPopup = this;
                                    RelativityGame.CurrentFlowController.MenuOpened(w);
                                }
                            }
                        }
                    }
                }
            }

            // A popup opened just above also gets this same stick deflection in the same call. A
            // false result from the child is passed back up as false.
            if (nextPopup != null)
            {
                if (nextPopup.PassThumbStick(X, Y, bRight, gameTime) == false)
                {
                    return false;
                }
            }
            return true;
        }

        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            Vector3 pos = new Vector3(RelativityGame.MainScreen.LookAtObject.Object.Position.X, RelativityGame.MainScreen.LookAtObject.Object.Height, RelativityGame.MainScreen.LookAtObject.Object.Position.Y);
            // Viewport.Project maps the object's world point to screen pixels. The object's 2D
            // position lies on the X/Z plane, with Height as the world Y.
            Vector3 pos4 = RelativityGame.Device.Viewport.Project(pos, RelativityGame.Camera.CameraProjectionMatrix, RelativityGame.Camera.CameraViewMatrix, Matrix.Identity);

            // 190 and 110 are half of the 380 by 220 rectangle, so the wheel image is centred on
            // the projected point.
            rectangle.X = (int)(pos4.X - 190.0f);
            rectangle.Y = (int)(pos4.Y - 110.0f);

            spriteBatch.Draw(RelativityGame.CentralWheel, rectangle, Color.White);

            base.Render(spriteBatch, gameTime);
        }
    }
}
