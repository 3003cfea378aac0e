/*
 * Draws a small square map of the current galaxy: a background panel, a dot for each heavy object
 * in the galaxy's linked list, and a camera marker at the camera's look-at point. Positions map
 * from the galaxy box (TopCorner to TopCorner plus twice Extents) to the panel as 0 to 1 ratios.
 * Points on or beyond an edge are not drawn. Rendering also destroys and removes objects that have
 * drifted well outside the box, so the object list changes during the draw.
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
	/// <summary>
	/// The galaxy map component on the main left hand screen.
	/// </summary>
	public class GalaxyMap : Popup
	{
		/// <summary>
		/// Colour of a planet on the galaxy map.
		/// </summary>
		public static Color PLANET_COLOR = new Color((byte)128, (byte)128, 
		                                             (byte)255, (byte)128);

		/// <summary>
		/// Colour of a star on the galaxy map.
		/// </summary>
		public static Color STAR_COLOR = new Color((byte)255, (byte)255, 
		                                           (byte)0, (byte)128);

		/// <summary>
		/// The size of the dots.
		/// </summary>
		private int dotsize;

		// Updates or Retrieves the dots size
		public int DotSize { get { return dotsize;} set { dotsize = value; }}

		/// <summary>
		/// Constructor.
		/// </summary>
		public GalaxyMap()
		{
			// A fixed 260 by 260 panel at (950, 385).
			rectangle = new Rectangle(950, 385, 260, 260);
			dotsize = 3;
		}

		/// <summary>
		/// Draws the map circle at a position.
		/// </summary>
		/// <param name="Pos">The position.</param>
		/// <param name="spriteBatch">Sprite batch.</param>
		/// <param name="size">The size of the item.</param>
		/// <param name="currentGalaxy">The galaxy object.</param>
		public void DrawSelectedCircle(Vector2 Pos, 
		                               SpriteBatch spriteBatch, int size,
		                               Galaxy currentGalaxy)
		{
			Rectangle rect;
			rect = new Rectangle();
			// An odd-sided square centred on the point: size 3 gives 7 px, shifted back by 3.
			rect.Height = 2 * size + 1;
			rect.Width = 2 * size + 1;
			// Work out what the Pos is as a ratio.
			float xratio = (Pos.X - currentGalaxy.TopCorner.X) / 
				(2.0f * currentGalaxy.Extents.X);
			float yratio = (Pos.Y - currentGalaxy.TopCorner.Y) / 
				(2.0f * currentGalaxy.Extents.Y);
			// Strict bounds, so objects exactly on an edge are not drawn.
			if(xratio > 0 && xratio < 1 && yratio > 0 && yratio < 1)
			{
				rect.X = rectangle.X + (int)(xratio * rectangle.Width) - size;
				rect.Y = rectangle.Y + (int)(yratio * rectangle.Height) - size;
				spriteBatch.Draw(RelativityGame.MapCircle, rect, 
				                 Color.Goldenrod);
			}
		}


		/// <summary>
		/// Renders the galaxy map.
		/// </summary>
		/// <param name="spriteBatch">Sprite batch.</param>
		/// <param name="gameTime">Game time.</param>
		/// <param name="currentGalaxy">Current galaxy.</param>
		/// <param name="big">If set to <c>true</c> big.</param>
		public void RenderGalaxyMap(SpriteBatch spriteBatch, GameTime gameTime,
		                            Galaxy currentGalaxy, bool big)
		{
			// The big map uses the primary popup colour and dots 2 px wider.
			if (big)
			{
				spriteBatch.Draw(RelativityGame.Background, rectangle, 
				                 RelativityGame.POPUP_COLOR);
			}
			else
			{
				spriteBatch.Draw(RelativityGame.Background, rectangle, 
				                 RelativityGame.SECONDARY_POPUP_COLOR);
			}
			Rectangle rect;
			rect = new Rectangle();
			rect.Height = 2 * dotsize + 1;
			rect.Width = 2 * dotsize + 1;
			if (big)
			{
				rect.Height += 2;
				rect.Width += 2;
			}

			// Show the planets first.
			Object obj = currentGalaxy.HeavyObjectListHead;
			while(obj != null)
			{
				// Work out what the Pos is as a ratio.
				float xratio = (obj.Position.X - currentGalaxy.TopCorner.X) / 
					(2.0f * currentGalaxy.Extents.X);
				float yratio = (obj.Position.Y - currentGalaxy.TopCorner.Y) / 
					(2.0f * currentGalaxy.Extents.Y);
				// The next link is read before any removal, so unlinking obj doesn't cut the walk
				// short.
				Object next = obj.Next;
				if(xratio > 0 && xratio < 1 && yratio > 0 && yratio < 1)
				{
					rect.X = rectangle.X + (int)(xratio * rectangle.Width) - 
						dotsize;
					rect.Y = rectangle.Y + (int)(yratio * rectangle.Height) - 
						dotsize;
					spriteBatch.Draw(RelativityGame.Background, rect, 
					                 obj.GetMapColor());
				}
				// Check bounds here and get rid of stuff way outside (i.e.
				// stuff that's made it through the portal).
				else if(xratio < -0.2f || xratio > 1.2f || yratio < -0.2f || 
				        yratio > 1.2f)
				{
					// It's probably left the portal and is no longer needed.
					obj.Destroy(false);
					currentGalaxy.RemoveHeavyObject(obj);
				}
				obj = next;
			}
			// Show the pitch as well.
			int pitchDotSize = 20;
			Rectangle pitchrect;
			pitchrect = new Rectangle();
			// A 40 by 40 marker centred on the look-at point. The map's vertical axis takes world
			// Z, not Y.
			pitchrect.Height = 2 * pitchDotSize;
			pitchrect.Width = 2 * pitchDotSize;
			// Work out what the Pos is as a ratio.
			float lookAtXRatio = (RelativityGame.Camera.CameraLookAt.X -
			                 currentGalaxy.TopCorner.X) / 
				(2.0f * currentGalaxy.Extents.X);
			float lookAtYRatio = (RelativityGame.Camera.CameraLookAt.Z -
			                 currentGalaxy.TopCorner.Y) / 
				(2.0f * currentGalaxy.Extents.Y);
			if(lookAtXRatio > 0 && lookAtXRatio < 1 && lookAtYRatio > 0 && lookAtYRatio < 1)
			{
				pitchrect.X = rectangle.X + (int)(lookAtXRatio * rectangle.Width) - 
					pitchDotSize;
				pitchrect.Y = rectangle.Y + (int)(lookAtYRatio * rectangle.Height) -
					pitchDotSize;
				spriteBatch.Draw(RelativityGame.CameraHud, pitchrect, 
				                 Color.White);
			}
			// The base popup renders after the map content, so it draws on top.
			base.Render(spriteBatch, gameTime);
		}

	}
}
