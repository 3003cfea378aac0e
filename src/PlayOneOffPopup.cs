/*
 * Presents a selection list of eleven match parameters plus a final Play Match line, with a
 * companion TextPopup to its right that shows each parameter's current value in words. The
 * constructor seeds defaults, lets the game overwrite them from saved settings, registers the info
 * popup on the main screen and lays both out. A and Y step the selected value up or down with
 * wrap-around, the left stick moves the selection, and FillInfo rewrites the info text after each
 * change. A on the last line saves the parameters and starts the match.
 */
using System;
using Microsoft.Xna.Framework;

namespace Relativity
{
    public class PlayOneOffPopup : SelectionPopup
    {
        public const int NUM_PARAMS = 11;

        private TextPopup infoPop = new TextPopup();

        /// <summary>
        /// Each parameter stays between 1 and its parameterMax; stepping past either end wraps to
        /// the other.
        /// </summary>
        private int[] parameters = new int[NUM_PARAMS];

        private int[] parameterMax = new int[NUM_PARAMS];

        public PlayOneOffPopup()
        {
            this.title = "Play one off match";
            // Twelve lines: parameters 0 to 10, then Play Match at index NUM_PARAMS.
            this.numSelections = 12;
            this.SetNumberOfLines(this.numSelections);
            this.infoPop.SetNumberOfLines(this.numSelections);
            this.lines[0] = "Galaxy Letter 1";
            this.parameters[0] = 15;
            this.parameterMax[0] = 26;
            this.lines[1] = "Galaxy Letter 2";
            this.parameters[1] = 14;
            this.parameterMax[1] = 26;
            this.lines[2] = "Galaxy Letter 3";
            this.parameters[2] = 5;
            this.parameterMax[2] = 26;
            this.lines[3] = "Difficulty";
            this.parameters[3] = 3;
            this.parameterMax[3] = 5;
            this.lines[4] = "Starting Player Planets";
            this.parameters[4] = 1;
            this.parameterMax[4] = 6;
            this.lines[5] = "Starting Ememy Planets";
            this.parameters[5] = 1;
            this.parameterMax[5] = 6;
            this.lines[6] = "Max Star Systems";
            this.parameters[6] = 3;
            this.parameterMax[6] = 5;
            this.lines[7] = "Space/Time Weapons";
            this.parameters[7] = 2;
            this.parameterMax[7] = 2;
            this.lines[8] = "Available Lasers";
            this.parameters[8] = 4;
            this.parameterMax[8] = 4;
            this.lines[9] = "Available Engines";
            this.parameters[9] = 3;
            this.parameterMax[9] = 3;
            this.lines[10] = "Starting Tech";
            this.parameters[10] = 2;
            this.parameterMax[10] = 4;
            this.lines[NUM_PARAMS] = "Play Match";
            // This runs after the defaults, so saved values can replace them; FillInfo below then
            // shows whatever was loaded.
            RelativityGame.TheGame.LoadSingleParameters(this.parameters);
            RelativityGame.MainScreen.AddPopup(this.infoPop);
            this.infoPop.LineFlags[0] |= TextPopup.TextLineFlag_Title;
            this.lineFlags[NUM_PARAMS] |= TextPopup.TextLineFlag_Title;
            this.infoPop.TextPopupFlags |= TextPopup.TextPopupFlags_SelectionSpacing;
            this.FillInfo();
            this.SetCentreAndMargin(250, 95);
            Button button = new Button(this);
            button.Type = Button.TYPE_CUSTOM;
            button.Image = RelativityGame.AMore;
            // Two custom buttons show the A and Y prompts; each position is set after AddButton.
            AddButton(button);
            button.Position = new Microsoft.Xna.Framework.Vector2(550f, 105f);
            button = new Button(this);
            button.Type = Button.TYPE_CUSTOM;
            button.Image = RelativityGame.YLess;
            AddButton(button);
            button.Position = new Microsoft.Xna.Framework.Vector2(580f, 130f);
        }

        public void StartMatch()
        {
            RelativityGame.TheGame.SaveSingleParamters(this.parameters);
            RelativityGame.TheGame.StartSingleMatch(this.parameters);
        }

        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            if (button == (int)XInputHelper.ButtonID.B_Button)
            {
                // B removes the info popup as well as this one, because the info popup was added
                // to the main screen separately.
                RelativityGame.MainScreen.RemovePopup(this.infoPop);
                RelativityGame.MainScreen.RemovePopup(this);
                return false;
            }
            if (this.numSelections > 0)
            {
                if (button == (int)XInputHelper.ButtonID.A_Button)
                {
                    if (this.currentSelected < NUM_PARAMS)
                    {
                        // E.g. difficulty at its maximum of 5 goes to 1 on A, and on Y a 1 wraps
                        // back to 5. Parameters whose default equals the maximum, such as lasers
                        // at 4, wrap to 1 on the first A press.
                        this.parameters[this.currentSelected]++;
                        if (this.parameters[this.currentSelected] > this.parameterMax[this.currentSelected])
                        {
                            this.parameters[this.currentSelected] = 1;
                        }
                        this.FillInfo();
                    }
                    else
                    {
                        // On the Play Match line, A saves the parameters before starting the match
                        // with them.
                        this.StartMatch();
                    }
                }
                if (button == (int)XInputHelper.ButtonID.Y_Button && this.currentSelected < NUM_PARAMS)
                {
                    this.parameters[this.currentSelected]--;
                    if (this.parameters[this.currentSelected] < 1)
                    {
                        this.parameters[this.currentSelected] = this.parameterMax[this.currentSelected];
                    }
                    this.FillInfo();
                }
            }
            // Every press other than B, including the A and Y presses handled above, still goes on
            // to the base class.
            return base.PassButtonPress(button, gameTime);
        }

        public void FillInfo()
        {
            string galaxyName = "Galaxy ";
            string letter1 = "";
            // Adding 64 maps 1 to 'A' and 26 to 'Z' in ASCII capitals.
            letter1 += (char)(this.parameters[0] + 64);
            string letter2 = "";
            letter2 += (char)(this.parameters[1] + 64);
            string letter3 = "";
            letter3 += (char)(this.parameters[2] + 64);
            galaxyName = galaxyName + letter1 + letter2 + letter3;
            this.infoPop.Lines[0] = galaxyName;
            this.infoPop.Lines[1] = letter1;
            this.infoPop.Lines[2] = letter2;
            this.infoPop.Lines[3] = letter3;
            // Each enumerated parameter becomes a word; a value without a matching case leaves the
            // previous text in place.
            if (this.parameters[3] == 1)
            {
                this.infoPop.Lines[4] = "Walkover";
            }
            if (this.parameters[3] == 2)
            {
                this.infoPop.Lines[4] = "Easy";
            }
            if (this.parameters[3] == 3)
            {
                this.infoPop.Lines[4] = "Medium";
            }
            if (this.parameters[3] == 4)
            {
                this.infoPop.Lines[4] = "Hard";
            }
            if (this.parameters[3] == 5)
            {
                this.infoPop.Lines[4] = "Extreme";
            }
            this.infoPop.Lines[5] = Convert.ToString(this.parameters[4]);
            this.infoPop.Lines[6] = Convert.ToString(this.parameters[5]);
            this.infoPop.Lines[7] = Convert.ToString(this.parameters[6]);
            if (this.parameters[7] == 1)
            {
                this.infoPop.Lines[8] = "Unavailable";
            }
            if (this.parameters[7] == 2)
            {
                this.infoPop.Lines[8] = "Available";
            }
            if (this.parameters[8] == 1)
            {
                this.infoPop.Lines[9] = "None";
            }
            if (this.parameters[8] == 2)
            {
                this.infoPop.Lines[9] = "Weak";
            }
            if (this.parameters[8] == 3)
            {
                this.infoPop.Lines[9] = "Medium";
            }
            if (this.parameters[8] == 4)
            {
                this.infoPop.Lines[9] = "Powerful";
            }
            if (this.parameters[9] == 1)
            {
                this.infoPop.Lines[10] = "Weak";
            }
            if (this.parameters[9] == 2)
            {
                this.infoPop.Lines[10] = "Medium";
            }
            if (this.parameters[9] == 3)
            {
                this.infoPop.Lines[10] = "Strong";
            }
            if (this.parameters[10] == 1)
            {
                this.infoPop.Lines[NUM_PARAMS] = "None";
            }
            if (this.parameters[10] == 2)
            {
                this.infoPop.Lines[NUM_PARAMS] = "Some";
            }
            if (this.parameters[10] == 3)
            {
                this.infoPop.Lines[NUM_PARAMS] = "Most";
            }
            if (this.parameters[10] == 4)
            {
                this.infoPop.Lines[NUM_PARAMS] = "All";
            }
        }

        public override bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            if (!bRight)
            {
                if (this.numSelections > 0)
                {
                    // moveTimer gives a 0.2 s repeat delay; it counts down first, and the stick is
                    // read only after it reaches 0 or less.
                    if (this.moveTimer > 0f)
                    {
                        float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
                        this.moveTimer -= elapsed;
                    }
                    else
                    {
                        float absY = Math.Abs(Y);
                        if (absY > 0.5f)
                        {
                            // Up moves to the previous line and down to the next, wrapping between
                            // 0 and 11; FillInfo runs after each move.
                            if (Y > 0f)
                            {
                                this.currentSelected--;
                                this.moveTimer = 0.2f;
                                if (this.currentSelected < 0)
                                {
                                    this.currentSelected = this.numSelections - 1;
                                }
                            }
                            else
                            {
                                this.currentSelected++;
                                this.moveTimer = 0.2f;
                                if (this.currentSelected >= this.numSelections)
                                {
                                    this.currentSelected = 0;
                                }
                            }
                            this.FillInfo();
                        }
                    }
                    // Left-stick input is consumed here; right-stick input, or any input when
                    // there are no selections, returns true.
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
            // The area inside the margins is split 60/40: the selection list takes the left 60 %
            // and the info popup the rest, both with the same top and height. E.g. with margins
            // 250 and 95 the usable width is SCREEN_X − 500.
            int width = RelativityGame.SCREEN_X - 2 * xmargin;
            int selectionWidth = (int)(0.6f * width);
            this.rectangle = new Microsoft.Xna.Framework.Rectangle(xmargin, ymargin, selectionWidth, RelativityGame.SCREEN_Y - 2 * ymargin);
            this.infoPop.SetX(xmargin + selectionWidth);
            this.infoPop.SetY(ymargin);
            this.infoPop.SetWidth(width - selectionWidth);
            this.infoPop.SetHeight(RelativityGame.SCREEN_Y - 2 * ymargin);
        }
    }
}
