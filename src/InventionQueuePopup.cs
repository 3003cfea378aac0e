/*
 * Shows the flow controller's invention queue as a selectable list on the left half of the screen,
 * with a borderless text popup chained after it that gives an estimated time left for each queued
 * entry. FillList rebuilds the names and ids from the queue, skipping negative entries, then
 * refreshes the parent's info panel and calls FillTime. Button 0 removes the selected invention
 * and makes the parent refill, while pushing the left stick left hands selection back to the
 * parent list. The parent and its Planet must be set before FillList or FillTime runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Relativity
{
	/// <summary>
	/// The invention queue popup.
	/// </summary>
	public class InventionQueuePopup : SelectionPopup
	{
		/// <summary>
		/// The parent popup.
		/// </summary>
		private InventionSelectionPopup parentPop;

		/// <summary>
		/// The list of times of things in the queue.
		/// </summary>
		private TextPopup timeList;

		/// <summary>
		/// The invention IDs.
		/// </summary>
		private int[] inventionIds;

		/// <summary>
		/// Updates or Retrieves the invention ids.
		/// </summary>
		public int[] InventionIds
		{
			get { return inventionIds;  }
			set { inventionIds = value; }
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="parent">Parent.</param>
		/// <param name="max">Max.</param>
		public InventionQueuePopup(InventionSelectionPopup parent, int max)
		{
			parentPop = parent;
			// The same max sizes both the line array and inventionIds. FillList writes one slot
			// per non-negative queue entry, so the queue's valid entries must fit within max.
			SetNumberOfLines(max);
			numSelections = 0;
			inventionIds = new int[max];
			timeList = new TextPopup();
			timeList.SetNumberOfLines(30);
			timeList.LineFlags[0] |= TextPopup.TextLineFlag_Title;
			timeList.TextPopupFlags |= TextPopup.TextPopupFlags_SelectionSpacing;
			timeList.TextPopupFlags |= TextPopup.TextPopupFlags_NoBackGround;
			timeList.TextPopupFlags |= TextPopup.TextPopupFlags_NoBorder;
			// Links the time list after this popup and back, so it joins the popup chain and gets
			// the right-stick input that PassThumbStick passes on.
			nextPopup = timeList;
			timeList.PreviousPopup = this;
		}

		/// <summary>
		/// Sets the time list dimensions.
		/// </summary>
		/// <param name="width">Width.</param>
		public void SetTimeListDimensions(int width)
		{
			// Right-aligns the time list inside this popup's rectangle, e.g. X 100, Width 540 and
			// width 150 give X 490. It reads rectangle, so call it after SetCentreAndMargin.
			timeList.SetX(rectangle.X + (rectangle.Width - width));
			timeList.SetY(rectangle.Y);
			timeList.SetWidth(width);
			timeList.SetHeight(rectangle.Height);
		}

		/// <summary>
		/// Passes button presses.
		/// </summary>
		/// <returns><c>true</c>, if button press was passed, <c>false</c> otherwise.</returns>
		/// <param name="button">Button.</param>
		/// <param name="gameTime">Game time.</param>
		public override bool PassButtonPress(int button, GameTime gameTime)
		{
			// The list is refilled even when currentSelected is -1 (control is with the parent
			// list); only the removal is skipped.
			if (numSelections > 0 && button == (int)XInputHelper.ButtonID.A_Button && parentPop != null)
			{
				if (currentSelected >= 0)
				{
					RelativityGame.CurrentFlowController.RemoveFromInventionQueue(
						inventionIds[currentSelected]);
				}
				parentPop.FillList();
			}
			return base.PassButtonPress(button, gameTime);
		}

		/// <summary>
		/// Passes the thumb stick.
		/// </summary>
		/// <returns><c>true</c>, if thumb stick was passed, <c>false</c> otherwise.</returns>
		/// <param name="X">The x coordinate.</param>
		/// <param name="Y">The y coordinate.</param>
		/// <param name="bRight">If set to <c>true</c> b right (right stick).</param>
		/// <param name="gameTime">Game time.</param>
		public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
		{
			if (!bRight && parentPop != null)
			{
				// After each move, 0.2 s must run down before the next one; while it counts, all
				// left-stick input is swallowed.
				if (moveTimer > 0.0f)
				{
					float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
					moveTimer -= elapsed;
				}
				else if (X < -0.7f && parentPop.NumSelections > 0)
				{
					// Hand control back to the parent list.
					currentSelected = -1;
					// Control leaves only when the parent list has entries to select.
					parentPop.QueueInControl = false;
					parentPop.CurrentSelected = 0;
					parentPop.FillInfo();
				}
				// Otherwise, change our own selection.
				else if (numSelections > 0)
				{
					if(Y > 0.5f)
					{
						currentSelected--;
						moveTimer = 0.2f;
						if(currentSelected < 0)
						{
							currentSelected = numSelections - 1;
						}
						parentPop.FillInfo();
					}
					else if(Y < -0.5f)
					{
						currentSelected++;
						moveTimer = 0.2f;
						if(currentSelected >= numSelections)
						{
							currentSelected = 0;
						}
						parentPop.FillInfo();
					}
				}
				// Left-stick input is always consumed here while a parent exists.
				return false;
			}

			// Otherwise let any popups that lie below us take over.
			if (nextPopup != null && 
			    !nextPopup.PassThumbStick(X, Y, bRight, gameTime)) 
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sets the popup rectangle using the supplied margins.
		/// </summary>
		/// <param name="xmargin">The width of the x margin.</param>
		/// <param name="ymargin">The height of the y margin.</param>
		public override void SetCentreAndMargin(int xmargin, int ymargin)
		{
			// Assumes a 1280 by 720 layout: xmargin 100 and ymargin 50 give width 1080, so the
			// rectangle is (100, 50, 540, 620), the left half.
			int width = RelativityGame.SCREEN_X - (2 * xmargin);
			int half = (int)(width * 0.5f);
			rectangle = new Rectangle(xmargin, ymargin, half, RelativityGame.SCREEN_Y - 
			                          (2 * ymargin));
		}

		/// <summary>
		/// Fills the list.
		/// </summary>
		public void FillList()
		{
			Title = "Invention queue";
			numSelections = 0;
			PlayerPlanet pp = parentPop.Planet.PlayerPlanet;
			// Erase current info.
			for (int i = 0; i < numLines; i++)
			{
				// Clears every line so names from a longer earlier queue don't linger.
				lines[i] = null;
			}
			if (pp != null)
			{
				for (int i = 0; i < RelativityGame.CurrentFlowController.
				     NumInventionQueue; i++) 
				{
					// Negative queue entries are skipped, so ids and lines are packed: a queue of
					// [3, -1, 7] gives ids [3, 7] and numSelections 2.
					if(RelativityGame.CurrentFlowController.
					   InventionQueue[i] >= 0)
					{
						inventionIds[numSelections] = 
							RelativityGame.CurrentFlowController.
							InventionQueue[i];
						lines[numSelections] = RelativityGame.Inventions
							[RelativityGame.CurrentFlowController.
							 InventionQueue[i]].ShortName;
						numSelections++;
					}
				}
			}
			if (numSelections == 0)
			{
				// An empty queue hands control back to the parent.
				parentPop.QueueInControl = false;
			}
			// Keeps the selection in range; with an empty list it becomes -1.
			if(currentSelected >= numSelections)
			{
				currentSelected = numSelections - 1;
			}
			parentPop.FillInfo();
			FillTime();
		}

		/// <summary>
		/// Fills the time list.
		/// </summary>
		public void FillTime()
		{
			timeList.AddText("", 0);

			PlayerPlanet pp = parentPop.Planet.PlayerPlanet;
			if(pp == null)
			{
				return;
			}
			// Get the amount of research being done
			for(int i = 0; i < timeList.NumLines - 1; i++)
			{
				string str = "";
				// Row i+1 takes listed entry i; rows past the list are left as empty
				// strings.
				if (i < numSelections) 
				{
					float totalInvention = RelativityGame.
						Inventions[inventionIds[i]].TimeToInvent;
					float soFar = 
						RelativityGame.CurrentFlowController.
						InventionWorkDone[inventionIds[i]];
					// Uses the largest population among Gods[0]'s player planets, not the sum.
					float population = 0;
					for(int j = 0; j < RelativityGame.Gods[Planet.GOD_PLAYER].NumPlanets;
					    j++)
					{
						if(RelativityGame.Gods[Planet.GOD_PLAYER].Planets[j].PlayerPlanet !=
						   null && RelativityGame.Gods[Planet.GOD_PLAYER].Planets[j].
						   PlayerPlanet.Population > population)
						{
							population = RelativityGame.Gods[Planet.GOD_PLAYER].
								Planets[j].PlayerPlanet.Population;
						}
					}
					// Go no higher than 8000
					float factor = population;
					// Caps population at 8000 and adds 2000, so the rate base runs from 2000 to
					// 10000.
					if(factor > 8000.0f)
					{
						factor = 8000.0f;
					}
					factor += 2000.0f;
					// Get a research factor.
					int research = RelativityGame.Gods[Planet.GOD_PLAYER].CountResearch();
					if(research > 5)
					{
						research = 5;
					}
					// Research is capped at 5, giving a multiplier from 0.75 to 1.5. For example,
					// population 12000 gives 10000, research 3 gives 1.2, so the rate is 12000,
					// and 24000 work left takes 2.
					float researchFactor = 0.75f + 0.15f * research;
					factor *= researchFactor;
					float time = (totalInvention - soFar) / factor;
					str += RelativityGame.TimeToString(time);
				}
				timeList.Lines[i + 1] = str;
			}
		}
	}
}
