/*
 * Shows a two-pane menu, with a selectable list of invention short names on the left and, in a
 * linked TextPopup on the right, text loaded from a file for the highlighted entry. Render
 * rebuilds the list and the info pane every frame through FillList, so both follow the needsUnlock
 * flag and the current selection. Vertical left-stick input moves the selection with wraparound
 * and a repeat delay, then refreshes the info pane. Other stick input is forwarded to the info
 * popup. B or Start closes the popup, and Start also unpauses the main screen.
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
	public class HelpInventionsPopup : SelectionPopup
	{
		TextPopup infoPop = null;

		/// <summary>
		/// Maps each list row to its invention index, sized to the 13 lines set in the constructor.
		/// </summary>
		int[] inventIdxs;

		bool needsUnlock = false;

		public HelpInventionsPopup( bool unlock )
		{
			int numLinesToUse = 13;
			SetNumberOfLines( numLinesToUse );
			numSelections = 0;

			infoPop = new TextPopup();
			infoPop.SetNumberOfLines(18);
			// Linking both directions lets forwarded input reach the info pane and lets the pane
			// refer back to this list.
			nextPopup = infoPop;
			infoPop.PreviousPopup = this;

			SetCentreAndMargin( 128, 72 );

			inventIdxs = new int[ numLinesToUse ];

			needsUnlock = unlock;
		}

		// either backs out or exits the game
		public override bool PassButtonPress( int button, GameTime gameTime )
		{
			// back
			if( button == (int)XInputHelper.ButtonID.B_Button || button == (int)XInputHelper.ButtonID.Start_Button )
			{
				// Unlinks this popup from its parent before the reference is dropped.
				if( PreviousPopup != null )
				{
					PreviousPopup.NextPopup = null;
				}
				PreviousPopup = null;

				// back from main menu
				if( button == (int)XInputHelper.ButtonID.Start_Button )
				{
					RelativityGame.MainScreen.PausePopup = null;
					RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_Paused;
				}
				
				return false;
			}

			return base.PassButtonPress( button, gameTime );
		}

		public override bool PassThumbStick( float X, float Y, bool bRight, GameTime gameTime )
		{
			if( !bRight && numSelections > 0 )
			{
				// After each move, 0.2 seconds of game time must count down before the selection
				// can step again.
				if( moveTimer > 0 )
				{
					float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
					moveTimer -= elapsed;
				}
				else
				{
					float absY = Math.Abs( Y );
					if( absY > 0.5f )
					{
						if( Y > 0.0f )
						{
							currentSelected--;
							moveTimer = 0.2f;
							if( currentSelected < 0 )
							{
								// Moving up from the first row wraps to the last row.
								currentSelected = numSelections - 1;
							}

							FillInfo();
						}
						else
						{
							currentSelected++;
							moveTimer = 0.2f;
							if( currentSelected >= numSelections )
							{
								currentSelected = 0;
							}

							FillInfo();
						}
					}
				}

				return false;
			}
			else
			{
				if( nextPopup != null &&
					!nextPopup.PassThumbStick( X, Y, bRight, gameTime ) )
				{
					return false;
				}
			}

			return true;
		}

		// Invention popup is bigger to accomodate long ship text
		// - left part is normal list
		// - rest is used to display invention text
		public override void SetCentreAndMargin( int xmargin, int ymargin )
		{
			int totalWidth = RelativityGame.SCREEN_X - 2 * xmargin;

			// For example, if SCREEN_X were 1280 with a margin of 128, the total would be 1024,
			// the list would get 307 and the info pane the remaining 717.
			int listWidth = (int)( 0.3f * totalWidth );

			rectangle = new Rectangle( xmargin, ymargin,
				listWidth, RelativityGame.SCREEN_Y - 2 * ymargin );

			infoPop.SetX( xmargin + listWidth );
			infoPop.SetY( ymargin );
			infoPop.SetWidth( totalWidth - listWidth );

			infoPop.SetHeight( RelativityGame.SCREEN_Y - 2 * ymargin );
		}

		public void FillList()
		{
			FillListNoInfo();
			FillInfo();
		}

		private void FillInfo()
		{
			// The lines are cleared and the buttons removed first, so text from the previous
			// selection does not remain.
			if( infoPop == null ) return;

			for( int i=0; i<infoPop.NumLines; i++ )
			{
				infoPop.Lines[ i ] = null;
			}
			infoPop.RemoveAllButtons();

			if( numSelections == 0 )
			{
				infoPop.AddText( "No inventions currently avaiable", 0 );
				return;
			}

			// Indices below 10 are padded to two digits, so index 3 gives InventedText03.txt and
			// index 12 gives InventedText12.txt.
			string s = "content/Inventions/InventedText0" + inventIdxs[currentSelected] + ".txt";
			if( inventIdxs[currentSelected] > 9 )
			{
				s = "content/Inventions/InventedText" + inventIdxs[currentSelected] + ".txt";
			}

			// cheaty for now, only have writings for some files
			if( inventIdxs[currentSelected] == 0 )
			{
				infoPop.AddTextFrom( s, 0, 5, true );
			}
			else
			{
				infoPop.AddTextFrom( s, 0, 3, true );
			}
		}

		public void FillListNoInfo()
		{
			Title = "Inventions";

			numSelections = 0;
			for( int i=0; i<numLines; i++ )
			{
				lines[ i ] = null;
			}

			for( int i=0; i<Invention.NumInventions; i++ )
			{
				// at moment only important for negative experiments
				bool show = false;
				// Because && binds tighter than ||, this reads as i <= 8, or i from 12 to 14, so
				// those indices are shown by default.
				if( i <= 8 ||
					i >= 12 &&
					i <= 14 )
				{
					show = true;
				}


				// With needsUnlock the set is inverted, listing only indices 9 to 11 and 15
				// onward.
				if( needsUnlock ) show = !show;
				
				if( show )
				{
					lines[ numSelections ] = RelativityGame.Inventions[i].ShortName;
					inventIdxs[ numSelections ] = i;
					numSelections++;
				}
			}
		}

		public override void Render( SpriteBatch spriteBatch, GameTime gameTime )
		{
			// Rebuilding on every frame keeps the list and the info pane in step with the current
			// selection and flags.
			FillList();

			base.Render( spriteBatch, gameTime );
		}
	}
}
