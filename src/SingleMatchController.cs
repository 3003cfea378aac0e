/*
 * Runs one single-match game built from an eleven-entry settings array. The constructor stores the
 * settings and derives invention flags from them. RestartLevel only raises bChangeLevel, and the
 * next Update calls ChangeLevel. ChangeLevel rebuilds the galaxy until CreateGalaxy succeeds,
 * hands out starting ships and shows an intro popup whose button reports back through
 * ButtonClicked. AIInfoLoaded and the invention and build flag methods read the same settings by
 * index, so those indices must stay in step with SaveData and LoadData. Each Update checks for
 * victory when Gods[1] has no planets and for failure when Gods[0] has none.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;

namespace Relativity
{
    public class SingleMatchController : FlowController
    {
        /// <summary>
        /// Eleven settings read by index: 0 to 2 form the galaxy letters and number, 3 picks the AI
        /// file, 4 and 5 are the starting player and enemy planets, 6 is the max star systems, and
        /// 7 to 10 gate inventions, build flags and AI limits.
        /// </summary>
        private int[] parameters;
        private TextPopup pop;

        public SingleMatchController(int[] param)
            : base()
        {
            parameters = param;
            // parameters must be assigned before this call, because GetStartInventionFlags reads
            // it and leaves every flag at zero when it is null.
            GetStartInventionFlags(inventionFlags);
            Type = FlowController.FlowType_SingleMatch;

            // BuildModifier is a static, so it is set on every construction rather than left over
            // from an earlier match; DEV_SETUP raises it to 100000.
            RelativityGame.BuildModifier = 1.0f;
            if (RelativityGame.DEV_SETUP)
            {
                RelativityGame.BuildModifier = 100000.0f;
            }
        }

        // this tells render screen that it is gameplay and not intro up
        public override int GetFrom() { return PauseMenuPopup.FROM_LAST_LEVEL; }

        public override void SaveData(StreamWriter sw)
        {
            // Exactly eleven values are written, one per call, ahead of the base data; LoadData
            // reads them back in the same order, so the count and position must match.
            for (int i = 0; i < PlayOneOffPopup.NUM_PARAMS; i++)
            {
                RelativityGame.Write(sw, parameters[i]);
            }

            base.SaveData(sw);
        }


        public override void LoadData(StreamReader sr)
        {
            for (int i = 0; i < PlayOneOffPopup.NUM_PARAMS; i++)
            {
                // One setting per line; Convert.ToInt32 throws on a non-numeric line, and the
                // values overwrite the array given to the constructor, which therefore needs at
                // least eleven entries.
                parameters[i] = Convert.ToInt32(sr.ReadLine());
            }
            base.LoadData(sr);
        }


        public override void FillContextHint(TextPopup infoPop)
        {
            infoPop.AddText("No help in single match mode. If you want to learn the game play the introduction and the campaign.", 0);

        }


        public override string GetSaveInfo()
        {
            string text = "Single Match ";
            text += GetGalaxyName();
            text += "   Time Played: " + RelativityGame.TimeToString(timePlayed);
            return text;
        }


        public override void RestartLevel()
        {
            IsLevelFailed = false;
            IsLevelComplete = false;
            if (!bChangeLevel)
            {
                bChangeLevel = true;
            }
        }


        /// <summary>
        /// Turns the first three settings into letters by adding 64 to each, so 1 becomes 'A'; for
        /// example settings 1, 2 and 3 give "ABC". The same three settings also form galaxyNumber
        /// in ChangeLevel.
        /// </summary>
        public string GetGalaxyName()
        {
            string text = "";
            string letter = "";
            letter += (char)(parameters[0] + 64);
            text += letter;
            letter = "";
            letter += (char)(parameters[1] + 64);
            text += letter;
            letter = "";
            letter += (char)(parameters[2] + 64);
            text += letter;

            return text;
        }

        // this creates the inventions that you start the game with
        public override void GetStartBuildFlags(int[] buildFlags)
        {
            // All eleven entries are cleared first, so the only bit ever set is bit 2 of entry 7,
            // and only when setting 8 is exactly 1.
            for (int i = 0; i < Build.NumBuilds; i++)
            {
                buildFlags[i] = 0;
            }

            if (parameters != null && parameters[8] == 1)
            {
                buildFlags[7] |= PlayerPlanet.BuildFlags_UnAvailiable;
            }
        }


        // once an invention has been invented, these say whether the next invention can be
        // invented, 1 means shows but disabled (can't invent) or 2 means not shown at all
        // 0 means can invent
        public override void GetStartInventionFlags(int[] inventionFlags)
        {
            // Each flag is built in order and later checks overwrite earlier ones, so a 2 (hidden)
            // always wins over a 1 (disabled). Setting 10 disables whole tiers: above 1 it
            // disables 0, 3, 6, 9, 12 and 15, above 2 also 1, 4, 7, 10, 13, 16 and 18, and above 3
            // all twenty. For example with setting 10 at 3 and setting 8 at 2, flag 1 is first set
            // to 1 by the tier check and then to 2 by the setting 8 check.
            int i;
            for (i = 0; i < Invention.NumInventions; i++)
            {
                inventionFlags[i] = 0;
                if (parameters != null)
                {
                    if (parameters[10] > 1)
                    {
                        if (i == 0 || i == 3 || i == 6 ||
                            i == 9 || i == 12 || i == 15)
                        {
                            inventionFlags[i] = FlowController.InventionFlags_Invented;
                        }
                    }
                    if (parameters[10] > 2)
                    {
                        if (i == 1 || i == 4 || i == 7 ||
                            i == 10 || i == 13 || i == 16 ||
                            i == 18)
                        {
                            inventionFlags[i] = FlowController.InventionFlags_Invented;
                        }
                    }
                    if (parameters[10] > 3)
                    {
                        inventionFlags[i] = FlowController.InventionFlags_Invented;
                    }

                    // Setting 7 equal to 1 hides 9 and 10; AIInfoLoaded uses the same setting to
                    // cap the AI tech level at 1.
                    if (parameters[7] == 1)
                    {
                        if (i == 9 || i == 10)
                        {
                            inventionFlags[i] = FlowController.InventionFlags_UnAvailiable;
                        }
                    }

                    // The setting 8 checks are cumulative: below 4 hides 2 and 19, below 3 also 1
                    // and 18, and below 1 also 0, so a setting of 0 hides all six.
                    if (parameters[8] < 4)
                    {
                        if (i == 2 || i == 19)
                        {
                            inventionFlags[i] = FlowController.InventionFlags_UnAvailiable;
                        }
                    }

                    if (parameters[8] < 3)
                    {
                        if (i == 1 || i == 18)
                        {
                            inventionFlags[i] = FlowController.InventionFlags_UnAvailiable;
                        }
                    }

                    if (parameters[8] < 1 && i == 0)
                    {
                        inventionFlags[i] = FlowController.InventionFlags_UnAvailiable;
                    }

                    // Setting 9 works the same way: below 3 hides 13 and 14, below 2 also 12.
                    if (parameters[9] < 3)
                    {
                        if (i == 13 || i == 14)
                        {
                            inventionFlags[i] = FlowController.InventionFlags_UnAvailiable;
                        }
                    }

                    if (parameters[9] < 2)
                    {
                        if (i == 12)
                        {
                            inventionFlags[i] = FlowController.InventionFlags_UnAvailiable;
                        }
                    }
                }
            }
        }


        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            bool bVictory = false;

            // Victory means Gods[1] holds no planets; the popup, sound and flag are raised only
            // once because IsLevelComplete is set in the same step.
            if (RelativityGame.Gods[Planet.GOD_SQUISHIANS].NumPlanets == 0)
            {
                bVictory = true;
            }

            // Skipped while bChangeLevel is set, so no end-of-match popup opens in the frame a
            // rebuild runs.
            if (!bChangeLevel && !IsLevelComplete)
            {
                if (bVictory)
                {
                    RelativityGame.MainScreen.PausePopup = new PauseMenuPopup(true, false, PauseMenuPopup.FROM_LAST_LEVEL);
                    RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_FANFARE, 1.0f);
                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_Paused;
                    IsLevelComplete = true;
                }
            }

            // Failure is checked apart from victory, so both can be raised if both sides run out
            // of planets in the same frame.
            if (!bChangeLevel && !IsLevelFailed && RelativityGame.Gods[Planet.GOD_PLAYER].NumPlanets < 1)
            {
                RelativityGame.MainScreen.PausePopup = new PauseMenuPopup(false, true, PauseMenuPopup.FROM_NORMAL_LEVEL);
                RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_Paused;
                IsLevelFailed = true;
            }

            // While the match stays failed, a closed pause popup is created again on each Update,
            // so closing the failure popup only lasts until the next frame.
            if (IsLevelFailed)
            {
                if (RelativityGame.MainScreen.PausePopup == null)
                {
                    RelativityGame.MainScreen.PausePopup = new PauseMenuPopup(false, true, PauseMenuPopup.FROM_NORMAL_LEVEL);
                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_Paused;
                }
            }

            // RestartLevel only sets the flag; the rebuild happens here, after the end checks, and
            // ChangeLevel clears the flag and both result flags when done.
            if (bChangeLevel)
            {
                ChangeLevel();
            }
        }


        public override void FixLinks()
        {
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


        public override void ShipUnderControl(Ship ship)
        {
        }


        public override void ShipDestroyed(Ship ship)
        {
        }


        public override void ShipOutOfFuel(Ship ship)
        {
        }


        public override void ShipOutOfTime(Ship ship)
        {
        }


        public override void ShipBurnedUp(Ship ship, Planet plan)
        {
        }


        public override void PlanetSettled(Planet plan, Ship ship)
        {
        }


        public override void PlanetAttacked(Planet plan, Ship ship)
        {
        }


        public override void ButtonClicked(int button, Messenger clicker)
        {
            switch (button)
            {
                // Button 0 closes every popup, sets bit 256 on the main screen flags, lowers the
                // volume to 0.45 and stops commentary; the intro popup's button in ChangeLevel
                // routes here because its MessageTo is this controller.
                case (int)XInputHelper.ButtonID.A_Button:
                    RelativityGame.MainScreen.EmptyPopupList();
                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_SkipFrameAPress;
                    RelativityGame.SoundManager.ChangeVolume(0.45f);
                    RelativityGame.SoundManager.StopCommentry();
                    break;
            }
        }


        public override void AIInfoLoaded(Squishian squish)
        {
            int i;
            float increase = 0.0f;
            // Setting 10 values 0, 1 and 2 add 800, 550 and 300 to every AI entry's UPPER_LIMIT;
            // any other value adds nothing. For example a setting of 1 turns an UPPER_LIMIT of
            // 1000 into 1550.
            if (parameters[10] == 0)
            {
                increase = 800.0f;
            }
            if (parameters[10] == 1)
            {
                increase = 550.0f;
            }
            if (parameters[10] == 2)
            {
                increase = 300.0f;
            }
            if (parameters[7] == 1)
            {
                if (squish.TechLevel > 1)
                {
                    squish.TechLevel = 1;
                }
            }

            for (i = 0; i < squish.NumAIInfos; i++)
            {
                squish.AIInfo[i].UPPER_LIMIT += increase;
            }
        }


        private void ChangeLevel()
        {
            timePlayed = 0.0f;
            // startNumRangers is the number of ships each player planet gets after the build;
            // axis starts at 1 and is cleared after the first failed build.
            int i, m, startNumRangers = 1, maxStars = parameters[6], axis = FlowController.Axis_LeftRight;
            int playerPlanets = parameters[4], enemyPlanets = parameters[5];
            string aiFile;
            // Packs the three galaxy settings into one number, two decimal digits each: settings
            // 1, 2 and 3 give 1000000 + 20000 + 300 = 1020300. Values up to 99 keep the digits
            // apart, and the lowest two digits start at zero and are what galaxyNumber++ below
            // advances.
            int galaxyNumber = parameters[0] * 1000000 + parameters[1] * 10000 + parameters[2] * 100;
            aiFile = "content/Levels/singleAI";
            // Setting 3 selects the AI file, so a value of 2 loads content/Levels/singleAI2.txt.
            aiFile += parameters[3] + ".txt";
            int restrictHabitable = 10000000;
            bool bLoaded = false;
            // need to set up galaxy
            while (!bLoaded)
            {
                RelativityGame.TheGame.Reset();
                Squishian AI = (Squishian)RelativityGame.Gods[Planet.GOD_SQUISHIANS];
                AI.LoadAIInfo(aiFile);
                RelativityGame.TheGame.AIFileName = aiFile;

                GetStartInventionFlags(inventionFlags);
                bLoaded = CreateGalaxy(galaxyNumber, 0, playerPlanets, enemyPlanets, axis, restrictHabitable, maxStars);
                if (!bLoaded)
                {
                    // The first failure only retries with axis cleared and nothing else
                    // changed.
                    if (axis == FlowController.Axis_LeftRight)
                    {
                        axis = FlowController.Axis_AllAround;
                    }
                    else
                    {
                        // Later failures loosen both planet counts before changing the galaxy.
                        // With maxStars below 3 and either value above 4, each value above 3
                        // drops by one per retry; for example 6 and 4 become 5 and 3, then 4 and
                        // 3, after which this branch stops applying.
                        if (maxStars < 3)
                        {
                            if (enemyPlanets > 4 || playerPlanets > 4)
                            {
                                if (enemyPlanets > 3)
                                {
                                    enemyPlanets--;
                                }
                                if (playerPlanets > 3)
                                {
                                    playerPlanets--;
                                }
                                continue;
                            }
                        }
                        // With maxStars below 2 the same happens down to a floor of 1 while
                        // either value is above 2; only when neither branch applies is
                        // galaxyNumber advanced to try the next galaxy.
                        if (maxStars < 2)
                        {
                            if (enemyPlanets > 2 || playerPlanets > 2)
                            {
                                if (enemyPlanets > 1)
                                {
                                    enemyPlanets--;
                                }
                                if (playerPlanets > 1)
                                {
                                    playerPlanets--;
                                }
                                continue;
                            }
                        }
                        galaxyNumber++;
                    }
                }
            }
            // do starting ships and music here
            for (i = 0; i < RelativityGame.Gods[Planet.GOD_PLAYER].NumPlanets; i++)
            {
                // Every planet Gods[0] owns after the build gets startNumRangers new ships.
                for (m = 0; m < startNumRangers; m++)
                {
                    RelativityGame.Gods[Planet.GOD_PLAYER].Planets[i].PlayerPlanet.AddNewShip();
                }
            }
            RelativityGame.MainScreen.EmptyPopupList();

            // Planets[0] must exist here; the star's 2D position maps onto the XZ plane with Y at
            // zero, the same mapping the projectiles use.
            Star star = RelativityGame.Gods[Planet.GOD_PLAYER].Planets[0].PlanetStar.AsStar();
            if (star != null)
            {
                RelativityGame.Camera.CameraLookAt = new Vector3(star.Position.X, 0.0f, star.Position.Y);
            }

            pop = new TextPopup();
            RelativityGame.MainScreen.AddPopup(pop);
            // SetHeight runs after SetCentreAndMargin, so it overrides the height the margins
            // produced and leaves the popup 300 high.
            pop.SetNumberOfLines(30);
            pop.SetCentreAndMargin(70, 45);
            pop.SetHeight(300);
            pop.LineFlags[0] |= TextPopup.TextLineFlag_Title;
            string text = "Single Match ";
            text += GetGalaxyName();
            text += " Galaxy";
            pop.AddText(text, 0);
            pop.AddTextFrom("content/Levels/singleText.txt", 1, 0, true);

            RelativityGame.SoundManager.PlayIntro(91);
            Button but = new Button(pop);
            pop.AddButton(but);
            but.Position = new Vector2(1110, 260);
            but.Timer = 1.0f;
            // MessageTo sends this button's click to ButtonClicked on this controller.
            but.MessageTo = this;

            // Cleared last so the next Update neither runs ChangeLevel again nor keeps a result
            // from before the rebuild.
            bChangeLevel = false;
            IsLevelComplete = false;
            IsLevelFailed = false;

            // Random.Next excludes its upper bound, so the background track is 1, 2 or 3.
            RelativityGame.SoundManager.PlayBackground(RelativityGame.GeneralRandom.Next(1,
                4), 1.0f, 0.1f);
        }
    }
}
