/*
 * Shows a planet's build queue as a selectable list next to a BuildSelectionPopup parent, with a
 * borderless TextPopup column inside it giving the estimated time left for each entry. FillList
 * rebuilds the list and buildIds from the planet's queue, refreshes the parent's info area and
 * then calls FillTime. Pressing A removes the highlighted entry and has the parent refresh.
 * Pushing the left stick left hands control back to the parent through QueueInControl.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Relativity
{
    public class BuildQueuePopup : SelectionPopup
    {
        /// <summary>
        /// The owner of this list. It supplies the planet through Planet.PlayerPlanet and receives
        /// the QueueInControl, CurrentSelected and FillInfo calls.
        /// </summary>
        private BuildSelectionPopup parentPop; 
        // list of time each build takes
        private TextPopup timeList;

        // copy of build ids in queue
        int[] buildIds;

        /// <summary>
        /// The ids are compacted: entry i belongs to list line i, not to queue slot i, because
        /// FillList skips negative queue slots.
        /// </summary>
        public int[] BuildIds
        {
            get { return buildIds; }
            set { buildIds = value; }
        }
        public BuildQueuePopup(BuildSelectionPopup parent, int max)
        {
            parentPop = parent;

            // max sizes both lines and buildIds, so FillList assumes the queue holds no more than
            // max non-negative entries.
            SetNumberOfLines(max);
            numSelections = 0;             // no lines yet

            buildIds = new int[max];

            timeList = new TextPopup();
            timeList.SetNumberOfLines(30);
            timeList.LineFlags[0] |= TextPopup.TextLineFlag_Title;
            timeList.TextPopupFlags |= TextPopup.TextPopupFlags_SelectionSpacing;
            timeList.TextPopupFlags |= TextPopup.TextPopupFlags_NoBackGround;
            timeList.TextPopupFlags |= TextPopup.TextPopupFlags_NoBorder;
            nextPopup = timeList;
            timeList.PreviousPopup = this;
        }

        /// <summary>
        /// Right-aligns a column of the given width inside rectangle, so it must be called after
        /// SetCentreAndMargin. For example, rectangle X 350 and width 290 with a width of 120 puts
        /// the column at x 520.
        /// </summary>
        public void SetTimeListDimensions(int width)
        {
            timeList.SetX(rectangle.X + (rectangle.Width - width));
            timeList.SetY(rectangle.Y);
            timeList.SetWidth(width);
            timeList.SetHeight(rectangle.Height);
        }

        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            // remove the selected build from the queue
            if (numSelections > 0 && button == (int)XInputHelper.ButtonID.A_Button && parentPop != null)
            {
                // Removal passes the list position and the stored build id. After control has
                // moved to the parent, currentSelected is -1, which the check below skips.
                PlayerPlanet planet = parentPop.Planet.PlayerPlanet;
                if (planet != null)
                {
                    // get browsing selection
                    if(currentSelected >= 0)
                    {
                        planet.RemoveFromBuildQueue(currentSelected, buildIds[currentSelected]);
                    }
                }

                // The parent's FillList runs even when nothing was removed.
                parentPop.FillList();
            }

            return base.PassButtonPress(button, gameTime);
        }

        // pass left or right stick across to parent 
        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            // The left stick uses the same 0.2 second moveTimer throttle as the other menus. Right
            // stick input goes to the time column in the else branch.
            if (!bRight && parentPop != null)
            {
                if (moveTimer > 0.0f)
                {
                    // delay next movement
                    float dtime = (float)(gameTime.ElapsedGameTime.TotalSeconds);
                    moveTimer -= dtime;
                }
                else if (X < -0.7f && parentPop.NumSelections > 0)
                {
                    // left, off build screen
                    currentSelected = -1;
                    // Setting currentSelected to -1 leaves nothing highlighted, and an A press
                    // here then removes nothing. The parent takes over at its first entry, but
                    // only when the parent has entries.
                    parentPop.QueueInControl = false;
                    parentPop.CurrentSelected = 0;
                    parentPop.FillInfo();
                }
                else if(numSelections > 0)
                {
                    // move up and down the selection list
                    if (Y > 0.5f)
                    {
                        // Up (Y above 0.5) moves to the previous entry and wraps to the last; down
                        // wraps from the last entry to 0. The parent's FillInfo updates the info
                        // area on each step.
                        currentSelected--;
                        moveTimer = 0.2f;
                        if (currentSelected < 0)
                        {
                            currentSelected = numSelections - 1;
                        }
                        parentPop.FillInfo();
                    }
                    else if (Y < -0.5f)
                    {
                        currentSelected++;
                        moveTimer = 0.2f;
                        if (currentSelected >= numSelections)
                        {
                            currentSelected = 0;
                        }
                        parentPop.FillInfo();
                    }
                }
                return false;
            }
            else
            {
                if (nextPopup != null)
                {
                    if (!nextPopup.PassThumbStick(X, Y, bRight, gameTime))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The list takes the left half of the width between the margins. For example, SCREEN_X
        /// 1280 and xmargin 100 give a width of 1080 and a list 540 wide.
        /// </summary>
        public override void SetCentreAndMargin(int xmargin, int ymargin)
        {
            int width = RelativityGame.SCREEN_X - 2 * xmargin;
            int twidth = (int)(width * 0.5f);
            rectangle = new Rectangle(xmargin, ymargin, twidth, RelativityGame.SCREEN_Y - 2 * ymargin);
        }

        public void FillList()
        {
            Title = "Build queue";

            // Counting restarts at zero, and every line is cleared first so names past the new
            // count do not remain.
            numSelections = 0;             // no lines yet

            int j;
            PlayerPlanet planet = parentPop.Planet.PlayerPlanet;
            for (j = 0; j < numLines; j++)
            {
                lines[j] = null;
            }

            if (planet != null)
            {
                for (j = 0; j < planet.NumBuildQueue; j++)
                {
                    if (planet.BuildQueue[j] >= 0)
                    {
                        // found one in queue, add it
                        buildIds[numSelections] = planet.BuildQueue[j];
                        lines[numSelections] = RelativityGame.Builds[planet.BuildQueue[j]].ShortName;
                        numSelections++;
                    }
                }
            }

            // An empty queue hands control back to the parent.
            if (numSelections == 0)
            {
                // back onto build panel
                parentPop.QueueInControl = false;
            }
            // Keeps the highlight in range after removals. With an empty list it becomes -1, which
            // PassButtonPress treats as no selection.
            if (currentSelected >= numSelections)
            {
                currentSelected = numSelections - 1;
            }

            parentPop.FillInfo();                               // also need to fill information area

            FillTime();
        }

        /// <summary>
        /// Each entry's time is the remaining work divided by a production rate: (TimeToBuild -
        /// work done) / ((min(population, 8000) + 2000) * (0.8, plus 0.4 when BuildFlags[1] is
        /// built) * happiness adjust). For example, TimeToBuild 20000, work done 4000, population
        /// 12000 and a happiness adjust of 1 give 16000 / (10000 * 0.8) = 2.
        /// </summary>
        public void FillTime()
        {
            timeList.AddText("", 0);

            int i;
            PlayerPlanet planet = parentPop.Planet.PlayerPlanet;
            // Without a player planet, the time lines keep their previous text.
            if (planet == null)
            {
                return;
            }
            for (i = 0; i < timeList.NumLines - 1; i++)
            {
                string str = "";
                if (i < numSelections)
                {
                    float bvalue = RelativityGame.Builds[buildIds[i]].TimeToBuild;
                    float wvalue = planet.BuildWorkDone[buildIds[i]];
                    if (i > 0 && RelativityGame.Builds[buildIds[i]].IsRepeatable)
                    {
                        // repeatable buildings: the 0 entry does work on all others, all other entries don't get work done!
                        wvalue = 0.0f;
                    }

                    float pvalue = planet.Population;

                    // prod adjust to pop 8000; add 2000 to pop calc for overall work done
                    if (pvalue > 8000.0f)
                    {
                        pvalue = 8000.0f;
                    }
                    pvalue += 2000.0f;

                    float padjust = 0.8f;
                    // build rate improved if HiSpeedBuild
                    if ((planet.BuildFlags[1] & PlayerPlanet.BuildFlags_Built) != 0)
                    {
                        padjust += 0.4f;
                    }

                    padjust *= planet.GetHappinessAdjust();

                    pvalue *= padjust;

                    float timesecs = (bvalue - wvalue) / pvalue;

                    str += RelativityGame.TimeToString(timesecs);
                }
                // Lines past the end of the queue are overwritten too, so times from an earlier,
                // longer queue do not remain.
                timeList.Lines[i + 1] = str;
            }
        }
    }
}
