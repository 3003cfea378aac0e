/*
 * Adds a highlighted cursor to a text popup. The left stick moves the selection up and down with
 * wraparound and a 0.2 second repeat delay. Rendering draws a title, the lines, and a translucent
 * red bar over the selected line. Stick input and rendering are both passed on to nextPopup, so a
 * chain of popups shares one input stream and draws in order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Relativity
{
    public class SelectionPopup : TextPopup
    {
        #region Protected Attributes

        //Title
        protected string title;
        /// <summary>
        /// Index of the highlighted line. Nothing here enforces its range, and BuildSelectionPopup
        /// uses -1 for no selection.
        /// </summary>
        protected int currentSelected;
        /// <summary>
        /// Seconds left before the stick may move the selection again; only PassThumbStick calls
        /// count it down.
        /// </summary>
        protected float moveTimer;
        /// <summary>
        /// Count of selectable lines, used as the wrap bound; it can be lower than NumLines.
        /// </summary>
        protected int numSelections;
        #endregion

        #region Public Attributes

        public string Title
        {
            get { return title; }
            set { title = value; }
        }
        public int CurrentSelected
        {
            get { return currentSelected; }
            set { currentSelected = value; }
        }
        public int NumSelections
        {
            get { return numSelections; }
            set { numSelections = value; }
        }
        #endregion
        public SelectionPopup()
        {
            currentSelected = 0;
            moveTimer = 0;
            numSelections = 0;
        }

        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            if (!bRight)
            {
                if (moveTimer > 0)
                {
                    float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
                    moveTimer -= elapsed;
                }
                else
                {
                    float absY = System.Math.Abs(Y);

                    // The 0.5 dead zone ignores small stick drift. Pushing up (positive Y) moves
                    // to the previous line, and pushing down moves to the next.
                    if (absY > 0.5f)
                    {
                        if (Y > 0)
                        {
                            currentSelected--;
                            moveTimer = 0.2f;

                            if (currentSelected < 0)
                            {
                                currentSelected = numSelections - 1;
                            }
                        }
                        else
                        {
                            currentSelected++;
                            moveTimer = 0.2f;

                            if (currentSelected >= numSelections)
                            {
                                currentSelected = 0;
                            }
                        }
                    }
                }
            }

            // Input is offered to nextPopup even after this popup has moved its selection, and
            // false is returned only if the next popup consumed it.
            if (nextPopup != null && !nextPopup.PassThumbStick(X, Y, bRight, gameTime))
            {
                return false;
            }

            return true;
        }
        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            spriteBatch.Draw(RelativityGame.Background, Rectangle, RelativityGame.POPUP_COLOR);
            DrawBorder(spriteBatch, 10, rectangle);

            Vector2 origin = new Vector2(0, 0);
            int y = Rectangle.Y + 20;

            Vector2 pos = new Vector2(Rectangle.X + 20, y);

            if (title != null)
            {
                spriteBatch.DrawString(RelativityGame.FontVedana22, title, pos, Color.White, 0, origin, 1.0f, SpriteEffects.None, 0.5f);
            }

            // Lines start below the title font's line height plus 20 pixels, even when there is no
            // title.
            y += RelativityGame.FontVedana22.LineSpacing + 20;

            for (int i = 0; i < NumLines; ++i)
            {
                if (lines[i] == null)
                {
                    // An empty line still reserves one line height but skips the 5 pixel gap, so
                    // null entries act as spacers.
                    y += RelativityGame.FontVedana18.LineSpacing;
                    continue;
                }
                // Lines flagged as titles get 10 extra pixels above and the larger font, but
                // afterwards they advance by the same amount as normal lines.
                if ((lineFlags[i] & TextLineFlag_Title) != 0)
                {
                    y += 10;
                }
                pos = new Vector2(Rectangle.X + 20, y);

                if ((lineFlags[i] & TextLineFlag_Title) != 0)
                {
                    spriteBatch.DrawString(RelativityGame.FontVedana22, lines[i], pos, Color.White, 0, origin, 1.0f, SpriteEffects.None, 0.5f);
                }
                else
                {
                    spriteBatch.DrawString(RelativityGame.FontVedana18, lines[i], pos, Color.White, 0, origin, 1.0f, SpriteEffects.None, 0.5f);
                }

                if (currentSelected == i)
                {
                    // The highlight is sized to a normal line height, even on a title line.
                    Rectangle selectRect = new Rectangle(Rectangle.X + 20, y, Rectangle.Width - 40, RelativityGame.FontVedana18.LineSpacing);
                    spriteBatch.Draw(RelativityGame.Background, selectRect, new Color(255, 0, 0, 128));
                }

                y += RelativityGame.FontVedana18.LineSpacing + 5;
            }

            RenderButtons(spriteBatch, gameTime);
            // Drawn last, so chained popups appear after this one.
            if (nextPopup != null)
            {
                nextPopup.Render(spriteBatch, gameTime);
            }
        }
    }
}
