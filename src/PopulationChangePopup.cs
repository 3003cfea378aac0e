/*
 * Shows a population figure that floats beside a planet and counts from a start value to an end
 * value over a set time. Each Render projects the planet into screen space, draws the interpolated
 * number, and then advances the countdown. The popup removes itself from the main screen once the
 * countdown runs out. Pressing B closes the central wheel menu and clears the look-at lock.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Xml.Serialization;

namespace Relativity
{
    public class PopulationChangePopup : Popup
    {
        Object planet;
        Vector2 offset;
        float startPop;
        float endPop;
        /// <summary>
        /// Render counts time down from totalTime, and their ratio drives both the number shown and
        /// its colour.
        /// </summary>
        float totalTime;
        float time;


        public PopulationChangePopup(Object Planet, Vector2 Offset, float start, float end, float t)
            : base()
        {
            rectangle = new Rectangle(540, 260, 260, 150);
            offset = Offset;
            startPop = start;
            endPop = end;
            time = t;
            totalTime = t;
            planet = Planet;
        }

        ~PopulationChangePopup()
        {
        }

        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            // B clears the menu and the lock only when no popup is chained after this one;
            // otherwise the press goes to the base popup.
            if (button == (int)XInputHelper.ButtonID.B_Button && nextPopup == null)
            {
                RelativityGame.MainScreen.CentralWheelMenu = null;
                RelativityGame.MainScreen.Flags &= (~RelativityScreen.Flag_LockLookAt);
                return false;
            }

            return base.PassButtonPress(button, gameTime);
        }

        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            //move to screen space:
            Vector3 position = new Vector3(planet.Position.X, planet.Height, planet.Position.Y);
            Vector3 screenPoint = RelativityGame.Device.Viewport.Project(position, RelativityGame.Camera.CameraProjectionMatrix, RelativityGame.Camera.CameraViewMatrix, Matrix.Identity);
            Vector2 screenPos;
            screenPos.X = (int)(screenPoint.X + offset.X);
            screenPos.Y = (int)(screenPoint.Y + offset.Y);
            float prop = time / totalTime;
            // prop falls from 1 to 0, so the number moves from startPop to endPop; for example,
            // with start 100, end 200 and t 2, after 1.5 s prop is 0.25 and pop is 25 + 150 = 175.
            float pop = prop * startPop + (1.0f - prop) * endPop;
            string popStr = ((int)pop).ToString();
            Vector2 origin = new Vector2(0, 0);
            // The green and blue channels scale with prop, so the text fades from white to red as
            // time runs out.
            spriteBatch.DrawString(RelativityGame.FontVedana14, popStr, screenPos, new Color((byte)255, (byte)(prop * 255), (byte)(prop * 255)), 0.0f, origin, 1.0f, SpriteEffects.None, 0.5f);
            


            base.Render(spriteBatch, gameTime);

            // The countdown advances only while Render is being called.
            float timeElapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            time -= timeElapsed;
            if (time <= 0)
                RelativityGame.MainScreen.RemovePopup(this);
        }

        








    }
}
