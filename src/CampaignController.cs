/*
 * Runs the ten-level campaign. Level is set after construction, so the constructor builds
 * nothing: bChangeLevel is already raised by FlowController, and the first Update calls
 * ChangeLevel. Each level reads its settings from content/Levels/level<N>.txt (15 pairs of a
 * comment line and a value line); StartMapPopup skips the first 56 lines and shows the rest, title
 * first, as the briefing. Each Update checks the level goal (hold a number of planets, or leave the
 * Squishians none) and failure (the player holds none).
 */
using System;
using Microsoft.Xna.Framework;
using System.IO;

namespace Relativity
{
    /// <summary>
    /// The level state it resets and fills (timePlayed, inventionFlags, numInventionQueue,
    /// inventionWorkDone, bChangeLevel and the IsLevel flags) is inherited; this class decides when
    /// a level is rebuilt and when it counts as won or lost.
    /// </summary>
    public class CampaignController : FlowController
    {
        public const int NumLevels = 10;
        /// <summary>
        /// ReadSettings takes two lines per setting, so a level file must start with 30 lines, each
        /// a comment followed by a value, in the order of the Set_ indices below.
        /// </summary>
        public const int NumSettings = 15;

        // Indices into settings, in the order of the level file.
        public const int Set_GalaxyNumber = 0;
        public const int Set_AIFile = 1;
        public const int Set_PlayerPlanets = 2;
        public const int Set_SquishianPlanets = 3;
        public const int Set_Axis = 4;
        public const int Set_MaxStars = 5;
        public const int Set_StartShips = 6;
        public const int Set_GoalPlanets = 7;
        public const int Set_HiddenInventions = 8;
        public const int Set_KnownInventions = 9;
        public const int Set_UnavailableBuilds = 10;
        public const int Set_AITechLimit = 11;
        public const int Set_AIUpperLimitIncrease = 12;
        public const int Set_BriefingTime = 13;
        public const int Set_Music = 14;

        private int level = 1;
        /// <summary>
        /// Null until ReadSettings runs. FillContextHint, the flag fillers and AIInfoLoaded check
        /// for null; Update reads it only once bChangeLevel is clear, after ChangeLevel or LoadData
        /// has filled it.
        /// </summary>
        private int[] settings;
        private string levelFile;

        public int Level
        {
            get { return level; }
            // Setting the number builds nothing; it is used at the next ChangeLevel, or by
            // ReadSettings in LoadData.
            set { level = value; }
        }

        public CampaignController()
            : base()
        {
            Type = FlowType_Campaign;

            // A game-wide static, overwritten on every construction: 1 normally, 100000 on a
            // development setup.
            RelativityGame.BuildModifier = 1.0f;
            if (RelativityGame.DEV_SETUP)
            {
                RelativityGame.BuildModifier = 100000.0f;
            }
        }

        // 0 offers "Move on to the next level", 1 on the last level "Finish Campaign"
        public override int GetFrom()
        {
            if (level < NumLevels)
                return PauseMenuPopup.FROM_NORMAL_LEVEL;
            return PauseMenuPopup.FROM_LAST_LEVEL;
        }

        public override void SaveData(StreamWriter sw)
        {
            // The level number is written first, so LoadData must read it before handing the rest
            // of the reader to the base class.
            RelativityGame.Write(sw, level);
            base.SaveData(sw);
        }

        public override void LoadData(StreamReader sr)
        {
            level = Convert.ToInt32(sr.ReadLine());
            // Only the level number is saved; the settings come again from the level file, so a
            // loaded game uses that file as it is now.
            ReadSettings();
            base.LoadData(sr);
        }

        public override void FillContextHint(TextPopup infoPop)
        {
            // A goal of 5 gives "Goal: settle until you hold 5 planets."; 0, a negative value or
            // no settings yet give the take-every-planet text.
            if (settings != null && settings[Set_GoalPlanets] > 0)
                infoPop.AddText("Goal: settle until you hold " + settings[Set_GoalPlanets] + " planets.", 0);
            else
                infoPop.AddText("Goal: take every planet from the Squishians.", 0);
        }

        public override string GetSaveInfo()
        {
            string text = "Campaign Level " + level;
            text += "   Time Played: " + RelativityGame.TimeToString(timePlayed);
            return text;
        }

        public override void GotToNextLevel()
        {
            // Options[4] counts the levels completed; it unlocks replays and Single Match.
            if (RelativityGame.Options[4] < level)
            {
                // The count only rises: finishing level 2 after level 5 leaves it at 5, and the
                // options are saved only when it changes.
                RelativityGame.Options[4] = level;
                RelativityGame.TheGame.SaveOptions();
            }

            // On the last level the number stays at NumLevels and the game is told the campaign is
            // finished.
            if (level < NumLevels)
            {
                level++;
                RestartLevel();
            }
            else
            {
                RelativityGame.TheGame.FinishCampaign();
            }
        }

        public override void RestartLevel()
        {
            IsLevelFailed = false;
            IsLevelComplete = false;
            // Nothing is rebuilt here; the next Update sees the flag and calls ChangeLevel, which
            // reads the current level's file, so after level++ the next level loads.
            bChangeLevel = true;
        }

        // Every set bit n of the unavailable-builds setting marks build n unavailable.
        public override void GetStartBuildFlags(int[] buildFlags)
        {
            for (int i = 0; i < Build.NumBuilds; i++)
            {
                // Entries are cleared first so nothing carries over; a setting of 5 (binary 101)
                // makes builds 0 and 2 unavailable.
                buildFlags[i] = 0;
                if (settings != null && (settings[Set_UnavailableBuilds] & (1 << i)) != 0)
                {
                    buildFlags[i] |= PlayerPlanet.BuildFlags_UnAvailiable;
                }
            }
        }

        // Bit n of the known setting starts invention n invented; bit n of the hidden setting hides
        // it, and hidden wins.
        public override void GetStartInventionFlags(int[] inventionFlags)
        {
            for (int i = 0; i < Invention.NumInventions; i++)
            {
                inventionFlags[i] = 0;
                if (settings != null)
                {
                    if ((settings[Set_KnownInventions] & (1 << i)) != 0)
                    {
                        // Flags are assigned, not combined, so each entry ends as 0, invented or
                        // unavailable: known 6 and hidden 4 leave invention 0 at 0, 1 invented, 2
                        // unavailable.
                        inventionFlags[i] = InventionFlags_Invented;
                    }
                    if ((settings[Set_HiddenInventions] & (1 << i)) != 0)
                    {
                        inventionFlags[i] = InventionFlags_UnAvailiable;
                    }
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Skipped while a level change waits and once the level is complete, so the fanfare
            // and menu come once per level.
            if (!bChangeLevel && !IsLevelComplete)
            {
                bool bVictory;
                // With a goal of 8 the level is won on the frame the player holds an eighth
                // planet; with 0 it is won when the Squishians hold none.
                if (settings[Set_GoalPlanets] > 0)
                    bVictory = RelativityGame.Gods[Planet.GOD_PLAYER].NumPlanets >= settings[Set_GoalPlanets];
                else
                    bVictory = RelativityGame.Gods[Planet.GOD_SQUISHIANS].NumPlanets == 0;

                if (bVictory)
                {
                    RelativityGame.MainScreen.PausePopup = new PauseMenuPopup(true, false, GetFrom());
                    RelativityGame.SoundManager.PlaySFX(SoundManager.SFX_FANFARE, 1.0f);
                    RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_Paused;
                    IsLevelComplete = true;
                }
            }

            // Opened once; the failed menu itself offers restart, load and quit.
            if (!bChangeLevel && !IsLevelFailed && RelativityGame.Gods[Planet.GOD_PLAYER].NumPlanets < 1)
            {
                RelativityGame.MainScreen.PausePopup = new PauseMenuPopup(false, true, GetFrom());
                RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_Paused;
                IsLevelFailed = true;
            }

            // ChangeLevel runs after the checks, and both checks are skipped while bChangeLevel is
            // set, so nothing is judged between a restart request and the rebuild.
            if (bChangeLevel)
            {
                ChangeLevel();
            }
        }

        // The briefing's button closed it: bring the music back up and stop the commentary.
        public override void DoCloseInventPopup()
        {
            RelativityGame.MainScreen.Flags |= RelativityScreen.Flag_SkipFrameAPress;
            RelativityGame.SoundManager.ChangeVolume(0.45f);
            RelativityGame.SoundManager.StopCommentry();
        }

        public override void AIInfoLoaded(Squishian squish)
        {
            if (settings == null)
                return;

            // Only capped, never raised: 7 with a limit of 4 becomes 4, while 2 stays 2.
            if (squish.TechLevel > settings[Set_AITechLimit])
            {
                squish.TechLevel = settings[Set_AITechLimit];
            }

            for (int i = 0; i < squish.NumAIInfos; i++)
            {
                // Every AI info's upper limit moves by the same amount; a negative setting lowers
                // it.
                squish.AIInfo[i].UPPER_LIMIT += settings[Set_AIUpperLimitIncrease];
            }
        }

        private void ReadSettings()
        {
            settings = new int[NumSettings];
            levelFile = "content/Levels/level" + level + ".txt";
            using (StreamReader sr = new StreamReader(levelFile))
            {
                for (int i = 0; i < NumSettings; i++)
                {
                    sr.ReadLine();
                    // The comment line is dropped; a value that is not an integer throws, and a
                    // file ending early makes ReadLine return null, which Convert.ToInt32 turns
                    // into 0.
                    settings[i] = Convert.ToInt32(sr.ReadLine());
                }
            }
        }

        private void ChangeLevel()
        {
            timePlayed = 0.0f;
            int i, m;
            ReadSettings();

            // Nothing queued or half-invented carries over from the previous level.
            numInventionQueue = 0;
            for (i = 0; i < Invention.NumInventions; i++)
            {
                inventionWorkDone[i] = 0.0f;
            }

            int galaxyNumber = settings[Set_GalaxyNumber];
            string aiFile = "content/Levels/singleAI" + settings[Set_AIFile] + ".txt";
            bool bLoaded = false;
            // Each attempt starts from a full Reset and reloads the AI, so nothing from a failed
            // attempt is kept; a failed CreateGalaxy moves to the next galaxy number (3, then 4)
            // with no limit on attempts.
            while (!bLoaded)
            {
                RelativityGame.TheGame.Reset();
                Squishian AI = (Squishian)RelativityGame.Gods[Planet.GOD_SQUISHIANS];
                AI.LoadAIInfo(aiFile);
                RelativityGame.TheGame.AIFileName = aiFile;

                // Set again on every attempt, after the Reset.
                GetStartInventionFlags(inventionFlags);
                bLoaded = CreateGalaxy(galaxyNumber, 0, settings[Set_PlayerPlanets], settings[Set_SquishianPlanets],
                    settings[Set_Axis], 10000000, settings[Set_MaxStars]);
                if (!bLoaded)
                {
                    galaxyNumber++;
                }
            }

            // Only the player's planets get starting ships: two planets and a setting of 3 give
            // six ships.
            for (i = 0; i < RelativityGame.Gods[Planet.GOD_PLAYER].NumPlanets; i++)
            {
                for (m = 0; m < settings[Set_StartShips]; m++)
                {
                    RelativityGame.Gods[Planet.GOD_PLAYER].Planets[i].PlayerPlanet.AddNewShip();
                }
            }
            RelativityGame.MainScreen.EmptyPopupList();

            // Needs at least one player planet. The star's 2D position maps to world X and Z with
            // Y 0: a star at (120, 40) aims the camera at (120, 0, 40).
            Star star = RelativityGame.Gods[Planet.GOD_PLAYER].Planets[0].PlanetStar.AsStar();
            if (star != null)
            {
                RelativityGame.Camera.CameraLookAt = new Vector3(star.Position.X, 0.0f, star.Position.Y);
            }

            RelativityGame.MainScreen.ShowLevelInfo(level, levelFile, settings[Set_BriefingTime]);

            // Cleared only once the new galaxy and briefing exist, so the goal and failure checks
            // start next frame against the new level.
            bChangeLevel = false;
            IsLevelComplete = false;
            IsLevelFailed = false;

            RelativityGame.SoundManager.PlayBackground(settings[Set_Music], 1.0f, 0.1f);
        }
    }
}
