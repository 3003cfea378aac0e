/*
 * Draws a full-screen galaxy map that shows campaign progress. A black base and the front-end
 * background, faded by the screen's fade level, sit under the galaxies picture. A small flag marks
 * every galaxy before the current level, and a large marker sits below the current one. The
 * inherited text popup, titled with the level name, is drawn last, on top.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Relativity
{
    public class StartMapPopup : TextPopup
    {
        /// <summary>
        /// One-based level number; it indexes galPositions as level - 1, so it must be between 1
        /// and 10.
        /// </summary>
        int level;

        /// <summary>
        /// Anchor point of each galaxy in 1280x720 screen pixels; index i belongs to level i + 1.
        /// </summary>
        Vector2[] galPositions = new Vector2[CampaignController.NumLevels];

        public StartMapPopup(int lev, string levName)
        {
            SetCentreAndMargin(70, 45);
            SetHeight(300);

            SetNumberOfLines(30);
            LineFlags[0] |= TextPopup.TextLineFlag_Title;
            AddTextFrom(levName, 0, 56, true);

            level = lev;

            galPositions[0] = new Vector2(175, 429);
            galPositions[1] = new Vector2(275, 504);
            galPositions[2] = new Vector2(396, 473);
            galPositions[3] = new Vector2(513, 434);
            galPositions[4] = new Vector2(640, 472);
            galPositions[5] = new Vector2(733, 444);
            galPositions[6] = new Vector2(824, 498);
            galPositions[7] = new Vector2(926, 446);
            galPositions[8] = new Vector2(1032, 498);
            galPositions[9] = new Vector2(1115, 427);
        }

        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // The 0..1 fade level is scaled to a byte alpha, so 0.5 gives 127 after truncation.
            byte alpha = (byte)((RelativityGame.MainScreen.BackgroundfadeLevel) * 255.0f);

            Rectangle full = new Rectangle(0, 0, RelativityGame.SCREEN_X, RelativityGame.SCREEN_Y);

            spriteBatch.Draw(RelativityGame.BlackImage, full, new Color(255, 255, 255, 255));
            spriteBatch.Draw(RelativityGame.FrontEndBlank, full, new Color((byte)255, (byte)255, (byte)255, alpha));

            spriteBatch.Draw(RelativityGame.GalaxiesPic, full, new Color(255, 255, 255, 255));

            float flagWidth = 28, flagHeight = 50;
            Rectangle flagRect;
            Vector2 flagCentre;

            // Only finished levels get a flag: at level 4, flags go on galaxies 0, 1 and 2. Each
            // 28x50 flag has its bottom centre on the anchor, so galaxy 0 gets the rectangle (161,
            // 379, 28, 50).
            for (int i = 0; i < level - 1; ++i)
            {
                flagCentre = galPositions[i];
                flagRect = new Rectangle((int)(flagCentre.X - (0.5f * flagWidth)), (int)(flagCentre.Y - flagHeight), (int)flagWidth, (int)flagHeight);
                spriteBatch.Draw(RelativityGame.FlagImage, flagRect, new Color(255, 255, 255, 255));
            }

            flagWidth = 120;
            flagHeight = 120;
            // The 120x120 marker is centred 100 pixels below the anchor. For level 1 its centre is
            // (175, 529), giving the rectangle (115, 469, 120, 120).
            flagCentre = galPositions[level - 1];
            flagCentre.Y += 100;
            flagRect = new Rectangle((int)(flagCentre.X - (0.5f * flagWidth)), (int)(flagCentre.Y - (0.5f * flagHeight)), (int)flagWidth, (int)flagHeight);
            spriteBatch.Draw(RelativityGame.YouAreHere, flagRect, new Color(255, 255, 255, 255));

            base.Render(spriteBatch, gameTime);
        }

        public override void SetCentreAndMargin(int xmargin, int ymargin)
        {
            int width = RelativityGame.SCREEN_X - 2 * xmargin;
            rectangle = new Rectangle(xmargin, ymargin,
                                              width, RelativityGame.SCREEN_Y - 2 * ymargin);
        }
    }
}
