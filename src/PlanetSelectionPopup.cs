/*
 * Lists up to a fixed number of planets of one chosen kind, nearest first by distance from the
 * camera's look-at point on the X/Z plane, with an info panel and a galaxy map drawn beside the
 * list. Every Render rebuilds the list through FillList. The rebuild clears the arrays, feeds
 * candidate planets through InsertSorted, clamps the selection and tells the Messenger when the
 * highlighted planet changes. The left thumbstick moves the highlight, and the A and B buttons
 * confirm or close through Messenger.PlanetSelected with different flag sets. Input not handled
 * here goes to the base popup or to nextPopup.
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
    public class PlanetSelectionPopup : SelectionPopup
    {
        public Planet[] Planets
        {
            get { return planets; }
            set { planets = value; }
        }
		
		// the popup can list planets of several types
		public const int SelectType_Toodian 		= 0;
		public const int SelectType_Enemy			= 1;
		public const int SelectType_UnInhabited		= 2;

		/// <summary>
		/// Button codes compared with the value given to PassButtonPress: B closes the popup and A
		/// confirms the highlighted planet.
		/// </summary>
		const int ButtonA = 0;
		const int ButtonB = 3;
		
		public int SelectType
        {
            get { return selectType; }
            set { selectType = value; }
        }

        /// <summary>
        /// max sizes both the text lines and the planets array, and InsertSorted shifts the two
        /// together by index, so they must keep the same length.
        /// </summary>
        public PlanetSelectionPopup(int max, Messenger to)
        {
            SetNumberOfLines(max);
            numSelections = 0;
            map = new GalaxyMap();
            map.DotSize = 2;
            planets = new Planet[max];
            currentPlanet = null;
            messageTo = to;

            Title = "Navigate Toodian Planets";
            infoPop = new TextPopup();
            infoPop.SetNumberOfLines(14);

			selectType = SelectType_Toodian;
		}

        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            // Closing needs the flow controller's permission; it reports a null planet with OK and
            // STOP and returns false, so the base popup never sees this press.
            if(button == ButtonB)
            { 
                if(RelativityGame.CurrentFlowController.ActionAllowed(FlowController.Action_CloseMenu, FlowController.Area_PlanetSelect) == true)
                {
	                RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_CLOSE, RelativityGame.SOUND_EFFECT_VOLUME);
	                int flags = Messenger.SELECT_PLANET_OK;
	                flags |= Messenger.SELECT_PLANET_STOP;
	                messageTo.PlanetSelected(null, flags);
	                return false;
	            }
            }

            // Confirming needs a non-empty list, and the press still falls through to the base
            // popup afterwards.
            if(numSelections >0 && button == ButtonA) // accept selection
			{
				int flags = Messenger.SELECT_PLANET_OK;
                flags |= Messenger.SELECT_PLANET_CONFIRM;
                messageTo.PlanetSelected(planets[currentSelected], flags);
            }

            return base.PassButtonPress(button, gameTime);
        }

        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            if (!bRight && numSelections > 0   )
			{
				// While moveTimer is positive it counts down by elapsed seconds and nothing moves,
				// so a held stick steps the highlight at most once every 0.2 seconds.
				if (moveTimer > 0)
                {
                    float dt = (float) gameTime.ElapsedGameTime.TotalSeconds;
                    moveTimer -= dt;
                }
                else
                {
                    float absY = Math.Abs(Y);
                    
                    // Tilts of 0.5 or less are ignored; pushing up moves toward index 0 and wraps,
                    // so with 5 entries, moving up from 0 lands on 4.
                    if (absY > 0.5f)
                    {
                        if (Y > 0)
                        {
                            currentSelected--;
                            moveTimer = 0.2f;
                            if (currentSelected < 0)
                                currentSelected = numSelections - 1;

                            FillInfo();
                        }
                        else
                        {
                            currentSelected++;
                            moveTimer = 0.2f;
                            if (currentSelected >= numSelections)
                                currentSelected = 0;

                            FillInfo();
                        }
                    }
                }
                // With a non-empty list the left stick is always consumed here.
                return false;
            }

            // Otherwise the input is forwarded, and true is returned only when no popup handled
            // it.
            if (nextPopup != null)
            {
                if (nextPopup.PassThumbStick(X, Y, bRight, gameTime) == false)
                    return false;
            }
            return true;
        }

        public override void SetCentreAndMargin(int xmargin, int ymargin)
        {
            // The list takes the left half of the area inside the margins and the info panel the
            // right half; e.g. a 1280 wide screen with xmargin 40 gives fullWidth 1200, so the
            // list is 600 wide and the panel starts at x 640, with the map inset 10 pixels inside
            // the panel.
            int fullWidth = RelativityGame.SCREEN_X - 2 * xmargin;
            int rectWidth = (int)(0.50f * fullWidth);
            rectangle = new Rectangle(xmargin, ymargin, rectWidth, RelativityGame.SCREEN_Y - 2 * ymargin);
            infoPop.SetX(xmargin + rectWidth);
            infoPop.SetY(ymargin);
            infoPop.SetWidth(fullWidth - rectWidth);
            infoPop.SetHeight(RelativityGame.SCREEN_Y - 2 * ymargin);

            map.SetX(xmargin + rectWidth + 10);
            map.SetY(ymargin + 10);
            map.SetWidth(fullWidth - rectWidth - 20);
            map.SetHeight(RelativityGame.SCREEN_Y - 2 * ymargin - 20);
        }

        public void FillList()
        {
            FillListNoInfo();
            FillInfo();
        }

        /// <summary>
        /// All info lines are blanked; text is written only when the list is empty.
        /// </summary>
        void FillInfo()
        {
            if (infoPop == null)
                return;

            for (int i = 0; i < infoPop.NumLines; i++)
            {
                infoPop.Lines[i] = null;
            }
            if (numSelections == 0)
            {
                infoPop.AddText("No planets of this type currently avaiiable", 0);
                return;
            }
        }

        /// <summary>
        /// Keeps lines, planets and dists sorted by ascending distance; a closer planet shifts the
        /// tail down one slot and the last entry drops off. E.g. with 3 slots and dists 3, 7 and
        /// 1e11, d = 5 stops at slot 1, 7 moves to slot 2, and the result is 3, 5, 7.
        /// </summary>
        public void InsertSorted(Planet plan, float[] dists)
        {
            Vector2 lookAt2D = new Vector2(RelativityGame.Camera.CameraLookAt.X, RelativityGame.Camera.CameraLookAt.Z);
            float d = (plan.Position - lookAt2D).Length();
            if (numSelections < numLines)
                numSelections++;
            for (int i = 0; i < numLines; i++)
            {
                if (d < dists[i])
                {
                    for (int j = numLines - 2; j >= i; j--)
                    {
                        lines[j + 1] = lines[j];
                        planets[j + 1] = planets[j];
                        dists[j + 1] = dists[j];
                    }
                    lines[i] = plan.Name;
                    planets[i] = plan;
                    dists[i] = d;
                    return;
                }
            }
        }


        public void FillListNoInfo()
        {
            numSelections = 0;
            int i;
            float[] dists;

            // The 1e11 fill marks empty slots so that any real distance sorts ahead of them.
            dists = new float[numLines];
            for (i = 0; i < numLines; i++)
            {
                lines[i] = null;
                planets[i] = null;
                dists[i] = 1e11f;
            }

			switch(selectType)
			{
			case SelectType_Toodian:
				for(i=0; i<RelativityGame.Gods[Planet.GOD_PLAYER].NumPlanets; i++)
            		InsertSorted(RelativityGame.Gods[Planet.GOD_PLAYER].Planets[i], dists);
			break;
			
			case SelectType_Enemy:
				for(i=0; i<RelativityGame.Gods[Planet.GOD_SQUISHIANS].NumPlanets; i++)
            		InsertSorted(RelativityGame.Gods[Planet.GOD_SQUISHIANS].Planets[i], dists);
			break;

			// Walks the heavy object list of galaxy 0 and keeps planets with no owner whose
			// habitable level the player's terraform level can reach.
			case SelectType_UnInhabited:	// this traverses all the planets, and searches for the unowned ones
				for(Object ob=RelativityGame.Galaxies[0].HeavyObjectListHead;ob!=null;ob=ob.Next) {
					if(ob.Type == Object.ObjectType_Planet) {
            			Planet plan = (Planet) ob;
            			if(plan.OwnerGod < 0 && plan.HabitableLevel <= RelativityGame.Gods[Planet.GOD_PLAYER].TerraformLevel)	// unowned but terraformable
            				InsertSorted(plan, dists);
            		}
				}
			break;
			}

            // Pulls the selection back onto the last entry when the rebuilt list got shorter.
            if (currentSelected >= numSelections && numSelections > 0)
                currentSelected = numSelections - 1;

            // A change is reported with OK alone, without CONFIRM or STOP. When the list is empty
            // the slot is null, so the change reported is to null.
            if (planets[currentSelected] != currentPlanet)
            {
                int flags = Messenger.SELECT_PLANET_OK;
                currentPlanet = planets[currentSelected];
                messageTo.PlanetSelected(currentPlanet, flags);
            }
        }
        
        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {            
            // Rebuilding every frame keeps the order current as the camera moves and planets
            // change owner.
            FillList();
            base.Render(spriteBatch, gameTime);
            infoPop.Render(spriteBatch, gameTime);
            if (numSelections > 0)
            {
                
                map.RenderGalaxyMap(spriteBatch, gameTime, RelativityGame.MainScreen.CurrentGalaxy, true);
            }
            // Circles the highlighted planet's position on the map with radius 15.
            if (numSelections > 0 && currentSelected < numSelections)
            {
                Vector2 loc = planets[currentSelected].Position;
                map.DrawSelectedCircle(loc, spriteBatch, 15, RelativityGame.MainScreen.CurrentGalaxy);
            }
        }

        /// <summary>
        /// Receives every PlanetSelected message this popup sends.
        /// </summary>
        Messenger messageTo;
        GalaxyMap map;
        TextPopup infoPop;
        Planet[] planets;
        /// <summary>
        /// Last planet reported to messageTo, used to send a highlight message only when it
        /// changes.
        /// </summary>
        Planet currentPlanet;
		int selectType;	// what kind of planets are listed
    }

}
