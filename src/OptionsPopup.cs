/*
 * Edits the game's stored settings: three volume levels and a text-only introduction toggle, plus
 * a Done row. Values live in RelativityGame.Options as integers from 1 up to a per-row maximum; A
 * steps a value up and Y steps it down, both wrapping, and a separate text popup added to the main
 * screen shows the current values beside the list. B or Done saves the options and returns to the
 * front end.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Relativity
{
    public class OptionsPopup : SelectionPopup
    {
        public const int NUM_PARAMS = 5;

        public const int OPTION_MUSIC_VOLUME = 0;
        public const int OPTION_SFX_VOLUME = 1;
        public const int OPTION_SPEECH_VOLUME = 2;
        public const int OPTION_TEXT_ONLY = 3;
        public const int OPTION_LEVELS_COMPLETED = 4;

        TextPopup infoPop = new TextPopup();

        /// <summary>
        /// Highest stored value per row; stepping past it wraps back to 1. Row 4, Done, keeps 0
        /// because only rows 0 to 3 are ever stepped.
        /// </summary>
        int[] parameterMax = new int[NUM_PARAMS];


        public OptionsPopup()
        {
            title = "Options";
            numSelections = NUM_PARAMS;
            SetNumberOfLines(numSelections);
            infoPop.SetNumberOfLines(numSelections);
            lines[0] = "Music Volume";
            parameterMax[0] = 11;
            lines[1] = "Sfx Volume";
            parameterMax[1] = 11;
            lines[2] = "Speech Volume";
            parameterMax[2] = 11;
            lines[3] = "Text Only Introduction";
            // A maximum of 2 makes the text-only row a toggle between 1 and 2.
            parameterMax[3] = 2;
            lines[4] = "Done";
            // The value column is added to the main screen's popups directly rather than being
            // chained as nextPopup.
            RelativityGame.MainScreen.AddPopup(infoPop);
            infoPop.LineFlags[0] |= TextPopup.TextLineFlag_Title;
            lineFlags[4] |= TextPopup.TextLineFlag_Title;
            infoPop.TextPopupFlags |= TextPopup.TextPopupFlags_SelectionSpacing;
            SetCentreAndMargin(380, 210);

            // LoadOptions must run before FillInfo so the value column shows the loaded settings;
            // with RESET_OPTIONS set, SaveOptions runs first.
            if (RelativityGame.RESET_OPTIONS)
                RelativityGame.TheGame.SaveOptions();

            RelativityGame.TheGame.LoadOptions();
            FillInfo();


            // Two custom button images are placed at fixed screen positions beside the list; each
            // is added before its position is set.
            Button b = new Button(this);
            b.Type = Button.TYPE_CUSTOM;
            b.Image = RelativityGame.AMore;
            AddButton(b);
            b.Position = new Vector2(570, 220);
            b = new Button(this);
            b.Type = Button.TYPE_CUSTOM;
            b.Image = RelativityGame.YLess;
            AddButton(b);
            b.Position = new Vector2(600, 245);
            
        }

        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            // B saves and leaves without reaching the base handler.
            if (button == (int)XInputHelper.ButtonID.B_Button)
            {
                RelativityGame.TheGame.SaveOptions();  

                RelativityGame.TheGame.GotoFrontEnd();
                return false;
            }

            if (numSelections > 0)
            {
                if (button == (int)XInputHelper.ButtonID.A_Button)
                {
                    // Example: music at 11 with A pressed becomes 12, exceeds its maximum and
                    // wraps to 1, shown as 0. The volume change call follows every step, including
                    // the text-only toggle.
                    if (currentSelected < 4)
                    {
                        RelativityGame.Options[currentSelected]++;
                        if (RelativityGame.Options[currentSelected] > parameterMax[currentSelected])
                            RelativityGame.Options[currentSelected] = 1;
                        FillInfo();
                        RelativityGame.SoundManager.ChangeVolume(RelativityGame.STARTING_LOUD_VOLUME);
                    }
                    else if (currentSelected == 4)
                    {
                        RelativityGame.TheGame.SaveOptions();
                        RelativityGame.TheGame.GotoFrontEnd();

                    }
                }
                if (button == (int)XInputHelper.ButtonID.Y_Button)
                {
                    if (currentSelected < 4)
                    {
                        RelativityGame.Options[currentSelected]--;
                        // Y wraps the other way: stepping below 1 gives the row's maximum.
                        if (RelativityGame.Options[currentSelected] < 1)
                            RelativityGame.Options[currentSelected] = parameterMax[currentSelected];
                        FillInfo();
                        RelativityGame.SoundManager.ChangeVolume(RelativityGame.STARTING_LOUD_VOLUME);
                    }
                }
            }
            return base.PassButtonPress(button, gameTime);
        }
        public void FillInfo()
        {
            int info;

            infoPop.Lines[0] = "";
            info = RelativityGame.Options[OPTION_MUSIC_VOLUME] - 1;
            infoPop.Lines[1] = info.ToString();
            info = RelativityGame.Options[OPTION_SFX_VOLUME] - 1;
            infoPop.Lines[2] = info.ToString();
            info = RelativityGame.Options[OPTION_SPEECH_VOLUME] - 1;
            infoPop.Lines[3] = info.ToString();
            if (RelativityGame.Options[OPTION_TEXT_ONLY] == 1)
                infoPop.Lines[4] = "Off";
            else
                infoPop.Lines[4] = "On";
        }

        /// <summary>
        /// Uses the same 0.2 s repeat delay and wrapping as the other selection lists, but refills
        /// the value column after each step; right-stick input is not passed on and the method
        /// returns true for it.
        /// </summary>
        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            if (!bRight)
            {
                if (numSelections > 0)
                {
                    float elapsedSeconds, absY;

                    if (moveTimer > 0)
                    {
                        elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
                        moveTimer -= elapsedSeconds;
                    }
                    else
                    {
                        absY = Math.Abs(Y);
                        if (absY > 0.5f)
                        {
                            if (Y > 0)
                            {
                                currentSelected--;
                                moveTimer = 0.2f;
                                if (currentSelected < 0)
                                    currentSelected = numSelections - 1;
                            }
                            else
                            {
                                currentSelected++;
                                moveTimer = 0.2f;
                                if (currentSelected >= numSelections)
                                    currentSelected = 0;
                            }
                            FillInfo();
                        }
                    }
                    return false;
                }
            }
            return true;
        }

        public override void Update()
        {
            base.Update();
        }

        public override void SetCentreAndMargin(int xmargin, int ymargin)
        {
            int w = RelativityGame.SCREEN_X - 2 * xmargin;
            // The list takes 70% of the inner width, leaving 30% for the value column.
            int listWidth = (int)(0.7f * w);
            rectangle = new Rectangle(xmargin, ymargin, listWidth, RelativityGame.SCREEN_Y - 2 * ymargin);
            infoPop.SetX(xmargin + listWidth);
            infoPop.SetY(ymargin);
            infoPop.SetWidth(w - listWidth);
            infoPop.SetHeight(RelativityGame.SCREEN_Y - 2 * ymargin);
        }
    }
}
