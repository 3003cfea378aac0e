/*
 * Shows one ship in a panel on the left half of the screen. A child TextPopup, set as nextPopup
 * and drawn last, carries the ship's name and Info text. The ship's picture sits in the top-right
 * corner, and rows of bars below show the engine, laser, shield and lifespan levels. FillInfo
 * copies this panel's rectangle, so SetCentreAndMargin must run first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Relativity
{
    public class ShipInfoPopup : Popup
    {
        ShipSelectionPopup parentPop;
        Ship currentShip;

        public Ship CurrentShip
        {
            get { return currentShip; }
            set { currentShip = value; }
        }

        TextPopup infoPop;

        public ShipInfoPopup(ShipSelectionPopup parent)
        {
            parentPop = parent;
            currentShip = null;

            infoPop = new TextPopup();
            nextPopup = infoPop;
            infoPop.PreviousPopup = this;
        }

        /// <summary>
        /// The panel takes half the usable width: with an xmargin of 100, the usable width is 1080,
        /// and the panel is 540 wide starting at x = 100.
        /// </summary>
        public override void SetCentreAndMargin(int xmargin, int ymargin)
        {
            int width = RelativityGame.SCREEN_X - 2 * xmargin;
            int halfWidth = (int)(0.5f * width);
            rectangle = new Rectangle(xmargin, ymargin,
                                              halfWidth, RelativityGame.SCREEN_Y - 2 * ymargin);
        }

        public void FillInfo()
        {
            infoPop.SetX(rectangle.X);
            infoPop.SetY(rectangle.Y + 20);
            infoPop.SetWidth(rectangle.Width);
            infoPop.SetHeight(200);
            infoPop.SetNumberOfLines(5);

            infoPop.LineFlags[0] |= TextPopup.TextLineFlag_Title;
            infoPop.TextPopupFlags |= TextPopup.TextPopupFlags_NoBorder;
            infoPop.TextPopupFlags |= TextPopup.TextPopupFlags_NoBackGround;
            infoPop.TextPopupFlags |= TextPopup.TextPopupFlags_SelectionSpacing;

            if (currentShip == null)
            {
                infoPop.AddText("No ships currently docked at this planet", 1);
                return;
            }

            infoPop.AddText(currentShip.Name, 0);
            infoPop.AddText(currentShip.Info, 1);
        }

        /// <summary>
        /// Draws a label, then one 70x20 red bar per level, starting 170 right of x and spaced 95
        /// apart. Level 3 puts bars at x+170, x+265 and x+360, and level 0 draws only the label. y
        /// advances by 53 through the ref, so successive calls stack rows.
        /// </summary>
        public void DrawLevel(SpriteBatch spriteBatch, int x, ref int y, String text, int level)
        {
            int j;
            Vector2 pos = new Vector2(x, y);
            Vector2 centre = new Vector2(0, 0);
            spriteBatch.DrawString(RelativityGame.FontVedana22, text, pos, Color.White, 0.0f, centre, 1.0f, SpriteEffects.None, 0.5f);
            for (j = 0; j < level; ++j)
            {
                Rectangle rect;
                rect = new Rectangle();
                rect.X = x + 170 + j * 95;
                rect.Y = y + 10;
                rect.Width = 70;
                rect.Height = 20;
                spriteBatch.Draw(RelativityGame.Background, rect, new Color(255, 0, 0, 150));
            }
            y += 53;
        }

        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            spriteBatch.Draw(RelativityGame.Background, rectangle, RelativityGame.POPUP_COLOR);
            DrawBorder(spriteBatch, 10, rectangle);

            if (currentShip != null)
            {
                int x = rectangle.X + 20;
                // Rows start 240 below the top, just under the 200-high text area placed 20 down.
                int y = rectangle.Y + 220 + 20;
                Rectangle rect = new Rectangle();
                // An 80x80 ship picture, inset 10 from the panel's top-right corner.
                rect.X = rectangle.X + rectangle.Width - 90;
                rect.Y = rectangle.Y + 10;
                rect.Width = 80;
                rect.Height = 80;

                spriteBatch.Draw(currentShip.Texture, rect, new Color(255, 255, 255, 200));

                DrawLevel(spriteBatch, x, ref y, "Engines:", currentShip.EnginesLevel);
                DrawLevel(spriteBatch, x, ref y, "Lasers:", currentShip.LasersLevel);
                DrawLevel(spriteBatch, x, ref y, "Shields:", currentShip.ShipShieldingLevel);
                DrawLevel(spriteBatch, x, ref y, "Lifespans:", currentShip.LifespanLevel);
            }

            RenderButtons(spriteBatch, gameTime);
            if (nextPopup != null)
                nextPopup.Render(spriteBatch, gameTime);
        }

    }
}
