/*
 * Draws a vertical gauge inside a bordered box that fills from the bottom in proportion to
 * currentLevel over maxLevel. It adds an optional title centred below the box, then the popup's
 * buttons.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Relativity
{
    public class GaugePopup : Popup
    {
        /// <summary>
        /// A bit flag value, so it is tested with a bitwise and against a line's flag bits.
        /// </summary>
        public static int TextLineFlag_Title = 1; //1<<0

        #region Protected Attributes

        protected string title;
        protected float maxLevel;
        protected float currentLevel;
        protected Color gaugeColor;

        #endregion

        #region Public Attributes

        public Color GaugeColor
        {
            get { return gaugeColor; }
            set { gaugeColor = value; }
        }
        public string Title
        {
            get { return title; }
            set { title = value; }
        }
        public float MaxLevel
        {
            get { return maxLevel; }
            set { maxLevel = value; }
        }
        public float CurrentLevel
        {
            get { return currentLevel; }
            set { currentLevel = value; }
        }
        #endregion

        /// <summary>
        /// With these defaults, a new gauge shows 24 percent in half-transparent orange until its
        /// levels are set.
        /// </summary>
        public GaugePopup()
        {
            maxLevel = 100;
            currentLevel = 24;
            gaugeColor = new Color(255, 100, 0, 128);
        }


        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            DrawBorder(spriteBatch, 10, rectangle);

            //gauge

            int height = rectangle.Height - 2 * 10;
            // The fill height scales the area inside the 10 pixel border. For example, a box 220
            // tall leaves 200, and a level of 24 out of 100 gives 48 pixels, which start 152
            // pixels below the inner top so the fill sits on the bottom.
            float fheight = height * (currentLevel / maxLevel);
            int iheight = (int)fheight;

            if (iheight > 0)
            {
                Rectangle gaugeRect = new Rectangle(rectangle.X + 10, rectangle.Y + 10 + (height - iheight), rectangle.Width - 2 * 10, iheight);
                spriteBatch.Draw(RelativityGame.Background, gaugeRect, gaugeColor);
            }


            if (title != null)
            {
                SpriteFont font = RelativityGame.FontVedana14;

                Vector2 sizeVec = font.MeasureString(title);

                Vector2 origin = new Vector2(0,0);
                Vector2 pos = new Vector2(rectangle.X + 0.5f * rectangle.Width - 0.5f * sizeVec.X, rectangle.Y + rectangle.Height + 0.5f * sizeVec.Y);

                spriteBatch.DrawString(RelativityGame.FontVedana14, title, pos, Color.White, 0, origin, 1.0f, SpriteEffects.None, 0.5f);
            }

            RenderButtons(spriteBatch, gameTime);
            base.Render(spriteBatch, gameTime);
        }
    }
}
