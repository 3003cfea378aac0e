/*
 * Runs the trial as a script of stages 1 to 7. Stage 1 shows intro pictures, and the later stages
 * show captions while space-time bombs launch and four pieces of space junk are kept drifting.
 * Update rebuilds the screen for the current stage whenever bChangeStage is set. Button clicks,
 * bomb explosions and closing the invent popup advance the stage. At stage 7 the bomb countdown
 * ends in a purchase prompt, and Update then stands still until SureResult answers it. SaveData
 * and LoadData persist the stage and junk links in a fixed order.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace Relativity
{
    public class PreviewController : FlowController
    {
        const int NUM_SPACE_JUNK = 4;
        const float INTRO_FADE_TIME = 0.8f;

        /// <summary>
        /// Current script stage, 1 to 7; ChangeState builds the screen for it.
        /// </summary>
        int stage;
        /// <summary>
        /// When true, the next Update calls ChangeState for the current stage. ChangeState clears
        /// it again in every case except 3.
        /// </summary>
        bool bChangeStage;
        bool bLoadedStage;
        /// <summary>
        /// Seconds until the next bomb launch; negative means no countdown is running. Update
        /// counts it down and launches when it reaches zero.
        /// </summary>
        float bombTimer;

        TextPopup pop;

        ImagePlayer imagePlayer;

        /// <summary>
        /// Flips on every launch, so bombs alternate between two spawn points.
        /// </summary>
        bool bSwap;

        /// <summary>
        /// Links to the four junk pieces Update keeps alive; SaveData stores their indices.
        /// </summary>
        ObjectLink[] spaceJunk = new ObjectLink[NUM_SPACE_JUNK];

        public PreviewController()
        {
            RelativityGame.TheGame.Reset();

            stage = 1;
            bChangeStage = true;

            for (int i = 0; i < NUM_SPACE_JUNK; ++i)
                spaceJunk[i] = new ObjectLink(null);

            Type = FlowController.FlowType_Preview;

            bLoadedStage = false;
            bombTimer = -1.0f;

            bSwap = false;
        }

        /// <summary>
        /// Writes the stage, bChangeStage and the four junk indices before the base data. LoadData
        /// reads them back in exactly this order, so the two methods must change together.
        /// </summary>
        public override void SaveData(System.IO.StreamWriter sw)
        {
            RelativityGame.Write(sw, stage);
            RelativityGame.Write(sw, bChangeStage);
            for (int i = 0; i < NUM_SPACE_JUNK; ++i)
            {
                RelativityGame.Write(sw, spaceJunk[i].Index);
            }
            base.SaveData(sw);
        }

        public override void LoadData(System.IO.StreamReader sr)
        {
            String s = sr.ReadLine();
            stage = Convert.ToInt32(s);

            s = sr.ReadLine();
            bChangeStage = Convert.ToBoolean(s);

            for (int i = 0; i < NUM_SPACE_JUNK; ++i)
            {
                s = sr.ReadLine();
                // Only the index is restored here; FixLinks later turns each index back into a
                // link to its object.
                spaceJunk[i].Index = Convert.ToInt32(s);
            }
            base.LoadData(sr);
            // bLoadedStage records whether the saved stage was already on screen. bChangeStage is
            // then forced true, so the first Update after loading rebuilds that stage's screen.
            bLoadedStage = !bChangeStage;
            bChangeStage = true;
        }

        public override int GetFrom()
        {
            return PauseMenuPopup.FROM_PREVIEW;
        }

        public override void FillContextHint(TextPopup infoPop)
        {
            infoPop.AddText("Go buy the game!", 0);
        }

        public override bool SayInventNext()
        {
            return false;
        }

        public override bool ActionAllowed(int action, int area)
        {
            return true;
        }

        /// <summary>
        /// Launches one bomb ship with fuel to spare and 13 units of time, placed at (250, 300) and
        /// (-70, -350) in turn. It becomes the controlled ship with the camera following it, which
        /// keeps Update from starting another countdown until control is released. Its height and
        /// acceleration are computed against galaxy 0's heavy objects after it is added.
        /// </summary>
        void AddShip()
        {
            Ship newBomb = new Ship();
            newBomb.TextureName = "ships/bomb1";

            newBomb.LoadRelativityContent();

            newBomb.ShipType = Ship.ShipType_Bomb;

            newBomb.EnginePower = 100f;
            newBomb.EnginesLevel = 2;
            newBomb.FuelCapacity = 100000f;
            newBomb.Fuel = 100000f;
            newBomb.TimeSpan = 13f;
            newBomb.TimeRemaining = 13f;
            newBomb.Name = "Space/Time Bomb!";

            newBomb.LifespanLevel = 0;
            newBomb.CurrentShield = 10f;

            if (bSwap == false)
                newBomb.Position = new Vector2(250, 300);
            else
                newBomb.Position = new Vector2(-70, -350);
            bSwap = !bSwap;

            // Marks the countdown idle, so Update can arm a new one later.
            bombTimer = -1.0f;

            RelativityGame.Galaxies[0].AddHeavyObject(newBomb);
            RelativityGame.MainScreen.CameraPullObject = new ObjectLink(null);
            RelativityGame.MainScreen.CameraPullRange = 100;
            RelativityGame.MainScreen.ControlledShip = newBomb;
            RelativityGame.MainScreen.CameraFadeInTime = 1.0f;

            newBomb.CalculateHeightAndAccel(RelativityGame.Galaxies[0].HeavyObjectListHead);
            RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_OPEN, RelativityGame.SOUND_EFFECT_VOLUME);

            // Stage increments from explosions take visible effect here: from stage 5 on, each
            // launch reruns ChangeState for the current stage on the next Update.
            if (stage > 4)
                bChangeStage = true;
        }

        public override void SureResult(bool bResult, int passParam)
        {
            // Clears the bit that froze Update while the prompt was open. A refusal launches
            // another bomb, so the prompt returns after the next countdown.
            RelativityGame.MainScreen.Flags &= ~2;
            if (bResult == true)
            {
                RelativityGame.TheGame.Purchase();
            }
            else
                AddShip();
        }

		public override void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // While bit 2 is set, the purchase prompt is open, and the whole update, including the
            // base class, is skipped.
            if ((RelativityGame.MainScreen.Flags & 2) != 0)
                return;

            base.Update(gameTime);
            if (bChangeStage == true)
                ChangeState();

            // From stage 4 on, an idle timer with no controlled ship starts a 5-second countdown
            // to the next bomb.
            if (stage > 3 && bombTimer < 0 && RelativityGame.MainScreen.ControlledShip == null)
                bombTimer = 5.0f;

            if (bombTimer > 0.0f)
            {
                bombTimer -= elapsed;
                if (bombTimer <= 0)
                {
                    // At the last stage the countdown opens the purchase prompt instead of
                    // launching a bomb. Bit 2 then freezes Update until SureResult runs.
                    if (stage == 7)
                    {
                        RelativityGame.MainScreen.EmptyPopupList();
                        RelativityGame.MainScreen.AddPopup(new SurePopup(this, 1, "Buy game now?"));
                        RelativityGame.MainScreen.Flags |= 2;
                        RelativityGame.SoundManager.PlaySFX(3, 1.0f);
                    }
                    else
                        AddShip();
                }
            }

            // Stage 3 moves straight to 4 in ChangeState, so in practice junk appears from stage
            // 4. A slot is refilled when it holds no debris or its debris has begun fading out.
            if (stage > 2)
            {
                for (int i = 0; i < NUM_SPACE_JUNK; ++i)
                {
                    bool bNeed = false;

                    if (spaceJunk[i].AsDebris() == null) bNeed = true;
                    else
                        if (spaceJunk[i].AsDebris().FadeOutTime > 0.0f) bNeed = true;

                    if (bNeed == true)
                    {
                        Debris newDebris = new Debris();
                        float X, Y;
                        // Position is uniform across the galaxy extents, from -Extents to +Extents
                        // on each axis. Velocity is uniform in [-4, 4) on each axis.
                        X = -RelativityGame.Galaxies[0].Extents.X + (float)RelativityGame.GeneralRandom.NextDouble() * 2.0f * RelativityGame.Galaxies[0].Extents.X;
                        Y = -RelativityGame.Galaxies[0].Extents.Y + (float)RelativityGame.GeneralRandom.NextDouble() * 2.0f * RelativityGame.Galaxies[0].Extents.Y;
                        newDebris.Position = new Vector2(X, Y);

                        float maxVel = 4.0f;
                        X = -maxVel + (float)RelativityGame.GeneralRandom.NextDouble() * 2.0f * maxVel;
                        Y = -maxVel + (float)RelativityGame.GeneralRandom.NextDouble() * 2.0f * maxVel;
                        newDebris.Velocity = new Vector2(X, Y);

                        newDebris.Mass = 0.1f;

                        newDebris.SpeedModifier = 2.5f;

                        newDebris.Radius = 2.4f;

                        // Random.Next excludes its upper bound, so the textures range from Junk1
                        // to Junk9.
                        newDebris.TextureName = "SpaceJunk/Junk" + RelativityGame.GeneralRandom.Next(1, 10);

                        // Picks a random angle and turns it into a unit vector for the facing
                        // direction.
                        double ang = RelativityGame.GeneralRandom.NextDouble() * Math.PI * 2;
                        X = (float)Math.Cos(ang);
                        Y = (float)Math.Sin(ang);
                        newDebris.ForwardsDirection = new Vector2(X, Y);

                        RelativityGame.Galaxies[0].AddHeavyObject(newDebris);

                        newDebris.LoadRelativityContent();

                        spaceJunk[i] = new ObjectLink(newDebris);
                    }
                }
            }
        }

        public override void FixLinks()
        {
            for (int i = 0; i < NUM_SPACE_JUNK; ++i)
                spaceJunk[i].FixLink();
        }

        public override void MenuOpened(Popup newMenu)
        {
        }

        public override void InventionQueued(int idx)
        {
        }

        public override void InventionDeQueued(int idx)
        {
        }

        public override void InventionInvented(int idx)
        {
            base.InventionInvented(idx);
        }

        public override void PlanetSelectClosed()
        {
            base.PlanetSelectClosed();
        }

        /// <summary>
        /// Each explosion schedules the next bomb, 20 seconds later or 12 at stage 4, and advances
        /// the stage up to a cap of 7. The new stage's screen is built only when that next bomb
        /// launches.
        /// </summary>
        public override void BombExploded(Ship bomb, SpaceTimeWave wave)
        {
            bombTimer = 20.0f;
            if (stage == 4)
                bombTimer = 12.0f;

            RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_BlockSelection;
            if (stage < 7)
                ++stage;
        }

        /// <summary>
        /// Closing the invent popup advances the stage only up to 6, so stage 7 can only be reached
        /// by a bomb explosion.
        /// </summary>
        public override void DoCloseInventPopup()
        {
            if (stage < 6)
                ++stage;
        }

        public override void ShipUnderControl(Ship ship)
        {
        }

        public override void ShipDestroyed(Ship ship)
        {
            // A bomb, ship type 2, lost before its time ran out gets a tip and an almost immediate
            // replacement. The stage does not advance.
            if (ship.ShipType == Ship.ShipType_Bomb && ship.TimeRemaining > 0)
            {
                RelativityGame.MainScreen.Tip(6);

                bombTimer = 0.001f;  // really quick follow up bomb
                RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_BlockSelection;
            }
        }

        public override void ShipBurnedUp(Ship ship, Planet plan)
        {
            if (ship.ShipType == Ship.ShipType_Bomb && ship.TimeRemaining > 0)
            {
                RelativityGame.MainScreen.Tip(6);

                bombTimer = 0.001f; // really quick follow up bomb
                RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_BlockSelection;
            }
        }

        public override void ShipOutOfFuel(Ship ship)
        {
        }

        public override void ShipOutOfTime(Ship ship)
        {
        }

        public override void LaserDestroyedDebris(Debris deb, Projectile proj)
        {
        }

        public override void ShipLandedOnOwnPlanet(Planet plan, Ship ship)
        {
        }

        public override void PlanetSettled(Planet plan, Ship ship)
        {
        }

        public override void PlanetAttacked(Planet plan, Ship ship)
        {
        }

        /// <summary>
        /// Buttons 0 and 5 advance the stage. The bChangeStage guard stops a second click from
        /// skipping a stage before the first change has been built.
        /// </summary>
        public override void ButtonClicked(int button, Messenger clicker)
        {
            switch (button)
            {
                case (int)XInputHelper.ButtonID.A_Button:
                    if (bChangeStage == false)
                    {
                        bChangeStage = true;
                        ++stage;
                    }
                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_SkipFrameAPress;
                    break;
                case 5:
                    if (bChangeStage == false)
                    {
                        bChangeStage = true;
                        ++stage;
                    }
                    break;
            }
        }

        void ChangeState()
        {
            switch (stage)
            {
                // The image player takes over the screen. Only DEV_SETUP builds add a button that
                // messages this controller.
                case 1:
                    imagePlayer = new ImagePlayer("Preview/PreviewPics", this);
                    imagePlayer.MaxFadeTime = INTRO_FADE_TIME;
                    RelativityGame.MainScreen.EmptyPopupList();
                    RelativityGame.MainScreen.AddPopup(imagePlayer);

                    if (RelativityGame.DEV_SETUP)
                    {
                        Button bb = new Button(imagePlayer);
                        imagePlayer.AddButton(bb);
                        bb.Position = new Vector2(610.0f, 590.0f);
                        bb.Timer = 2.0f;
                        bb.MessageTo = this;
                    }

                    bChangeStage = false;
                    RelativityGame.Camera.CameraLookAt = new Vector3(250, 0, 300);
                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_BlockSelection;
                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_BlockCameraMovement;
                    RelativityGame.SoundManager.PlayIntro(66);
                    break;
                case 2:
                    pop = new TextPopup();
                    RelativityGame.MainScreen.EmptyPopupList();
                    RelativityGame.MainScreen.AddPopup(pop);
                    pop.SetNumberOfLines(10);
                    pop.SetCentreAndMargin(70, 45);
                    pop.SetHeight(130);
                    pop.SetY(525);
                    pop.SetWidth(800);
                    pop.AddTextFrom("content/Preview/Preview2.txt", 0, 0, true);

                    // Clicking this button calls ButtonClicked, which moves the script to stage 3.
                    Button b = new Button(pop);
                    pop.AddButton(b);
                    b.Position = new Vector2(750.0f, 585.0f);
                    b.MessageTo = this;
                    b.Timer = 2.0f;

                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_RenderContinuum;
                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_RenderMap;
                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_BlockSelection;
                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_BlockCameraMovement;

                    bChangeStage = false;
                    RelativityGame.Camera.CameraLookAt = new Vector3(250, 0, 300);
                    RelativityGame.SoundManager.PlayIntro(67);
                    break;
                case 3:
                    // Stage 3 has no screen of its own. bChangeStage stays true here, so the next
                    // Update builds stage 4.
                    ++stage;
                    break;
                case 4:
                    pop = new TextPopup();
                    RelativityGame.MainScreen.EmptyPopupList();
                    RelativityGame.MainScreen.AddPopup(pop);
                    pop.SetNumberOfLines(10);
                    pop.SetCentreAndMargin(70, 45);
                    pop.SetHeight(130);
                    pop.SetY(525);
                    pop.SetWidth(800);
                    pop.AddTextFrom("content/Preview/Preview4.txt", 0, 0, true);

                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_RenderContinuum;
                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_RenderMap;
                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_BlockSelection;
                    RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockCameraMovement;

                    bChangeStage = false;
                    RelativityGame.SoundManager.PlayIntro(69);
                    // Starts an almost immediate countdown, so the first bomb launches right after
                    // the stage 4 caption appears.
                    bombTimer = 0.01f;
                    break;
                case 5:
                    pop = new TextPopup();
                    RelativityGame.MainScreen.EmptyPopupList();
                    RelativityGame.MainScreen.AddPopup(pop);
                    pop.SetNumberOfLines(10);
                    pop.SetCentreAndMargin(70, 45);
                    pop.SetHeight(130);
                    pop.SetY(525);
                    pop.SetWidth(800);
                    pop.AddTextFrom("content/Preview/Preview5.txt", 0, 0, true);

                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_RenderContinuum;
                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_BlockSelection;
                    RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockCameraMovement;

                    bChangeStage = false;
                    RelativityGame.SoundManager.PlayIntro(4);
                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_RenderMap;
                    RelativityGame.SoundManager.PlayIntro(70);

                    // Stage 5 builds a galaxy through CreateGalaxy on top of the caption.
                    CreateGalaxy(12, 0, 0, 20, FlowController.Axis_AllAround, 10000, 10000);
                    break;
                case 6:
                    pop = new TextPopup();
                    RelativityGame.MainScreen.EmptyPopupList();
                    RelativityGame.MainScreen.AddPopup(pop);
                    pop.SetNumberOfLines(10);
                    pop.SetCentreAndMargin(70, 45);
                    pop.SetHeight(130);
                    pop.SetY(525);
                    pop.SetWidth(800);
                    pop.AddTextFrom("content/Preview/Preview6.txt", 0, 0, true);

                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_RenderContinuum;
                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_BlockSelection;
                    RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockCameraMovement;
                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_RenderMap;

                    bChangeStage = false;
                    RelativityGame.SoundManager.PlayIntro(71);
                    break;
                case 7:
                    pop = new TextPopup();
                    RelativityGame.MainScreen.EmptyPopupList();
                    RelativityGame.MainScreen.AddPopup(pop);
                    pop.SetNumberOfLines(10);
                    pop.SetCentreAndMargin(70, 45);
                    pop.SetHeight(130);
                    pop.SetY(525);
                    pop.SetWidth(800);
                    pop.AddTextFrom("content/Preview/Preview7.txt", 0, 0, true);

                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_RenderContinuum;
                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_BlockSelection;
                    RelativityGame.MainScreen.Flags &= ~RelativityScreen.Flag_BlockCameraMovement;
                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_RenderMap;

                    bChangeStage = false;
                    RelativityGame.SoundManager.PlayIntro(72);
                    break;
            }

            // After any stage is built, it no longer counts as restored from a save.
            bLoadedStage = false;
        }
    }
}
