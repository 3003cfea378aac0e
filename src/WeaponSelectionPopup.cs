/*
 * Lists the space/time weapons stocked on the player's planet, and launches the chosen one as a
 * new ship docked with that planet, taking one from the stock. A description panel is linked as
 * nextPopup and fills the right half of the area. Render calls FillList on every frame. FillList
 * reads the three stock counts, fills weaponIdxs with 8, 9 or 10 per row, and writes the
 * description from RelativityGame.Builds at that index.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Relativity
{
    public class WeaponSelectionPopup : SelectionPopup
    {
        protected Planet planet;
        TextPopup infoPop;
        /// <summary>
        /// Holds a weapon id per row: 8 for the wormhole device, 9 for the space/time wave and 10
        /// for the bomb. Each id picks the launch branch in PassButtonPress and indexes
        /// RelativityGame.Builds in FillInfo.
        /// </summary>
        int[] weaponIdxs;

        public Planet Planet
        {
            get { return this.planet; }
            set { this.planet = value; }
        }

        /// <summary>
        /// max sets both the number of rows and the size of weaponIdxs.
        /// </summary>
        public WeaponSelectionPopup(Planet plan, int max)
        {
            this.planet = plan;
            this.SetNumberOfLines(max);
            this.numSelections = 0;
            this.infoPop = new TextPopup();
            this.infoPop.SetNumberOfLines(14);
            this.nextPopup = this.infoPop;
            this.infoPop.PreviousPopup = this;
            this.weaponIdxs = new int[max];

            
        }

        /// <summary>
        /// B closes the popup only if the flow controller allows closing in the weapons menu.
        /// Otherwise the unavailable voice plays and the press continues. A launches the
        /// highlighted weapon, and every press then reaches the base handler.
        /// </summary>
        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            if (button == (int)XInputHelper.ButtonID.B_Button)
            {
                // close popup and reasume game
                if (RelativityGame.CurrentFlowController.ActionAllowed(FlowController.Action_CloseMenu, FlowController.Area_WeaponsMenu))
                {
                    RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_CLOSE, RelativityGame.SOUND_EFFECT_VOLUME);
                    // Clearing the opener's link detaches this popup and its info panel.
                    this.PreviousPopup.NextPopup = null;
                    this.PreviousPopup = null;
                    return false;
                }
                else
                {
                    RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_UNAVAIL);
                }
            }
            if (this.numSelections > 0 && button == (int)XInputHelper.ButtonID.A_Button)
            {
                // A planet without PlayerPlanet data launches nothing.
                PlayerPlanet plPl = this.planet.PlayerPlanet;
                if (plPl != null)
                {
                    // Each branch creates a ship, docks it with the planet, launches it through
                    // the main screen and takes one from the stock. The next Render shows the new
                    // count, and a count of zero drops the row.
                    if (this.weaponIdxs[this.currentSelected] == 9)
                    {
                        // space-time wave
                        // create SpaceTimeWave ship docked with planet
                        Ship wav = new Ship();
                        // Only the type and name are set for the wave. No texture is loaded here,
                        // unlike the bomb and the wormhole.
                        wav.ShipType = Ship.ShipType_Wave;
                        wav.Name = "Space/Time Wave!";
                        this.planet.AddDockedShip(wav);
                        RelativityGame.MainScreen.LaunchShip(wav);
                        plPl.NumSpaceTimeWaves -= 1;
                    }
                    if (this.weaponIdxs[this.currentSelected] == 10)
                    {
                        // space-time bomb
                        // create space-time bomb ship docked with planet
                        Ship bomb = new Ship();
                        bomb.TextureName = "ships/bomb1";
                        bomb.LoadRelativityContent();
                        bomb.ShipType = Ship.ShipType_Bomb;
                        this.planet.AddDockedShip(bomb);
                        RelativityGame.MainScreen.LaunchShip(bomb);
                        // The engine, fuel, timer and shield values are set after LaunchShip on
                        // the same ship object. TimeSpan and TimeRemaining are equal, so the
                        // countdown starts full at 13.
                        bomb.EnginePower = 100.0F;
                        bomb.FuelCapacity = 100000.0F;
                        bomb.Fuel = 100000.0F;
                        bomb.TimeSpan = 13.0f;
                        bomb.TimeRemaining = 13.0f;
                        bomb.Name = "Space/Time Bomb!";
                        bomb.LifespanLevel = 0;
                        bomb.CurrentShield = 10.0f;
                        plPl.NumSpaceTimeBombs -= 1;
                    }
                    if (this.weaponIdxs[this.currentSelected] == 8)
                    {
                        // wormhole device
                        // create wormhole ship docked with planet
                        Ship worm = new Ship();
                        worm.TextureName = "ships/wormhole1";
                        worm.LoadRelativityContent();
                        worm.ShipType = Ship.ShipType_Wormhole;
                        this.planet.AddDockedShip(worm);
                        RelativityGame.MainScreen.LaunchShip(worm);
                        // The wormhole gets more engine power than the bomb, 100 units of fuel,
                        // and a 40-unit countdown.
                        worm.EnginePower = 120.0F;
                        worm.FuelCapacity = 100.0F;
                        worm.Fuel = 100.0F;
                        worm.TimeSpan = 40.0f;
                        worm.TimeRemaining = 40.0f;
                        worm.Name = "Wormhole Device";
                        worm.LifespanLevel = 0;
                        worm.CurrentShield = 10.0f;
                        plPl.NumWormholes -= 1;
                    }
                }

            }
            return base.PassButtonPress(button, gameTime);
        }
        /// <summary>
        /// The left stick moves the highlight with wrap-around and a 0.2 s repeat delay, refreshing
        /// the description after each move. Other input goes to the info panel.
        /// </summary>
        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            if (!bRight && this.numSelections > 0)
            {

                if (this.moveTimer > 0.0F)
                {
                    float elaDelta = (float)gameTime.ElapsedGameTime.TotalSeconds;
                    this.moveTimer -= elaDelta;
                }
                else
                {
                    float absY = Math.Abs(Y);
                    if (absY > 0.5f)
                    {
                        if (Y > 0)
                        {
                            //selected up
                            this.currentSelected -= 1;
                            this.moveTimer = 0.2f; // seconds to move if stick held
                            if (this.currentSelected < 0)
                            {
                                this.currentSelected = this.numSelections - 1;
                            }
                            this.FillInfo();

                        }
                        else
                        {
                            //selected down
                            this.currentSelected += 1;
                            this.moveTimer = 0.2f; // seconds to move if stick held
                            // Moving down past the last row wraps to 0. Moving up from row 0 wraps
                            // to the last row.
                            if (this.currentSelected >= this.numSelections)
                            {
                                this.currentSelected = 0;
                            }
                            this.FillInfo();


                        }
                    }
                }
                return false;
            }
            if (this.nextPopup != null && !this.nextPopup.PassThumbStick(X, Y, bRight, gameTime))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The list takes the left half at full inner height and the info panel the right half. For
        /// example, on a 1280 by 720 screen with margins 100 and 50, the list is 540 by 620 at
        /// (100, 50) and the panel is 540 by 620 at (640, 50).
        /// </summary>
        public override void SetCentreAndMargin(int xmargin, int ymargin)
        {
            int xdelta = RelativityGame.SCREEN_X - 2 * xmargin;
            int xpart = (int)(0.5f * xdelta);

            this.rectangle = new Rectangle(xmargin, ymargin, xpart, RelativityGame.SCREEN_Y - 2 * ymargin);

            this.infoPop.SetX(xmargin + xpart);
            this.infoPop.SetY(ymargin);
            this.infoPop.SetWidth(xdelta - xpart);
            this.infoPop.SetHeight(RelativityGame.SCREEN_Y - 2 * ymargin);
        }
        /// <summary>
        /// The rows are rebuilt before the description because FillInfo reads numSelections and
        /// weaponIdxs.
        /// </summary>
        public void FillList()
        {
            
            this.FillListNoInfo();

            FillInfo();
        }
        /// <summary>
        /// Clears the panel. An empty list shows the "no weapons" text. Otherwise the Builds
        /// description of the highlighted weapon id is shown.
        /// </summary>
        private void FillInfo()
        {
            if (this.infoPop == null)
                return;

            for (int i = 0; i < this.infoPop.NumLines; ++i)
            {
                this.infoPop.Lines[i] = null;
            }

            if (this.numSelections == 0)
            {
                this.infoPop.AddText("No space/time weapons currently avaiable", 0);
                return;
            }

            this.infoPop.AddText(RelativityGame.Builds[this.weaponIdxs[this.currentSelected]].Description, 0);
        }
        /// <summary>
        /// Rows appear in a fixed order (wormhole, wave, bomb) and only for stock counts above
        /// zero. For example, 0 wormholes, 2 waves and 1 bomb give row 0 as the wave (id 9) and row
        /// 1 as the bomb (id 10), with numSelections 2. Each row's text ends with its count.
        /// </summary>
        public void FillListNoInfo()
        {
            int i;
            PlayerPlanet plPl;
            this.Title = "Weapons";
            if (this.planet == null)
                return;
            plPl = this.planet.PlayerPlanet;
            if (plPl == null)
                return;

            this.numSelections = 0;
            for (i = 0; i < numLines; i++)
            {
                this.lines[i] = null;
            }

            if (plPl.NumWormholes > 0)
            {
                this.lines[this.numSelections] = "Wormhole Device:                   "+plPl.NumWormholes;
                this.weaponIdxs[this.numSelections] = 8;
                this.numSelections++;
            }
            if (plPl.NumSpaceTimeWaves > 0)
            {
                this.lines[this.numSelections] = "Space Time Wave:                   " + plPl.NumSpaceTimeWaves;
                this.weaponIdxs[this.numSelections] = 9;
                this.numSelections++;
            }
            if (plPl.NumSpaceTimeBombs > 0)
            {
                this.lines[this.numSelections] = "Space Time Bomb:                   " + plPl.NumSpaceTimeBombs;
                this.weaponIdxs[this.numSelections] = 10;
                this.numSelections++;
            }
        }
        /// <summary>
        /// Rebuilding every frame keeps the counts and rows current after each launch.
        /// </summary>
        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            
            FillList();
            base.Render(spriteBatch, gameTime);
        }


    }
}
