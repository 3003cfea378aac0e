/*
 * State of one controller, updated once a frame: the A, B, X, Y and Start flags are true only on
 * the frame the button goes down, the thumbsticks give -1..1 with Y up positive. PlayerIndex.One
 * also reads the keyboard through a Keymap (Enter = Start, keys A/B/X/Y = the buttons, arrow keys =
 * left stick, I/J/K/L = right stick) and so always counts as connected.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Relativity
{
    /// <summary>
    /// Update must run once per frame before the properties are read, because a pressed flag
    /// compares this frame's state with the one kept from the previous Update.
    /// </summary>
    public class GamePadHelper
    {
        PlayerIndex player;
        /// <summary>
        /// Null for every controller but PlayerIndex.One; KeyDown then returns false, so those
        /// controllers ignore the keyboard.
        /// </summary>
        Keymap keymap;

        GamePadState padState;
        KeyboardState keyState;
        /// <summary>
        /// Indices 0 to 4 are A, B, X, Y and Start, matching the properties and the UpdateButton
        /// calls; down keeps each button's state from the last Update, pressed the new-press edge.
        /// </summary>
        bool[] down = new bool[5];
        bool[] pressed = new bool[5];
        Vector2 leftStick;
        Vector2 rightStick;

        public bool APressed
        {
            get { return pressed[0]; }
        }


        public bool BPressed
        {
            get { return pressed[1]; }
        }


        public bool XPressed
        {
            get { return pressed[2]; }
        }


        public bool YPressed
        {
            get { return pressed[3]; }
        }


        public bool StartPressed
        {
            get { return pressed[4]; }
        }


        public float ThumbStickLeftX
        {
            get { return leftStick.X; }
        }


        public float ThumbStickLeftY
        {
            get { return leftStick.Y; }
        }


        public float ThumbStickRightX
        {
            get { return rightStick.X; }
        }


        public float ThumbStickRightY
        {
            get { return rightStick.Y; }
        }


        public GamePadHelper(PlayerIndex player)
        {
            this.player = player;
            if (player == PlayerIndex.One)
            {
                keymap = new Keymap();
                keymap.Add(GamePadKeys.Start, Keys.Enter);
                keymap.Add(GamePadKeys.A, Keys.A);
                keymap.Add(GamePadKeys.B, Keys.B);
                keymap.Add(GamePadKeys.X, Keys.X);
                keymap.Add(GamePadKeys.Y, Keys.Y);
                keymap.Add(GamePadKeys.ThumbstickLeftXMin, Keys.Left);
                keymap.Add(GamePadKeys.ThumbstickLeftXMax, Keys.Right);
                keymap.Add(GamePadKeys.ThumbstickLeftYMin, Keys.Down);
                keymap.Add(GamePadKeys.ThumbstickLeftYMax, Keys.Up);
                keymap.Add(GamePadKeys.ThumbstickRightXMin, Keys.J);
                keymap.Add(GamePadKeys.ThumbstickRightXMax, Keys.L);
                keymap.Add(GamePadKeys.ThumbstickRightYMin, Keys.K);
                keymap.Add(GamePadKeys.ThumbstickRightYMax, Keys.I);
            }
        }


        public bool IsConnected()
        {
            // Before the first Update padState is the default state, which is not connected, so
            // only player one counts as connected then.
            return keymap != null || padState.IsConnected;
        }


        public void Update(Game game)
        {
            padState = GamePad.GetState(player);
            if (keymap != null)
            {
                keyState = Keyboard.GetState();
            }

            UpdateButton(0, padState.Buttons.A, GamePadKeys.A);
            UpdateButton(1, padState.Buttons.B, GamePadKeys.B);
            UpdateButton(2, padState.Buttons.X, GamePadKeys.X);
            UpdateButton(3, padState.Buttons.Y, GamePadKeys.Y);
            UpdateButton(4, padState.Buttons.Start, GamePadKeys.Start);

            leftStick = ReadStick(padState.ThumbSticks.Left, GamePadKeys.ThumbstickLeftXMin, GamePadKeys.ThumbstickLeftXMax,
                GamePadKeys.ThumbstickLeftYMin, GamePadKeys.ThumbstickLeftYMax);
            rightStick = ReadStick(padState.ThumbSticks.Right, GamePadKeys.ThumbstickRightXMin, GamePadKeys.ThumbstickRightXMax,
                GamePadKeys.ThumbstickRightYMin, GamePadKeys.ThumbstickRightYMax);
        }


        bool KeyDown(GamePadKeys gk)
        {
            return keymap != null && keyState.IsKeyDown(keymap.Get(gk));
        }


        void UpdateButton(int i, ButtonState state, GamePadKeys gk)
        {
            // A button is down if the pad or its key is down, so holding A on the pad and then
            // pressing the A key gives no new press. Held for three frames, pressed reads true,
            // false, false; a release and new press give true again.
            bool now = state == ButtonState.Pressed || KeyDown(gk);
            pressed[i] = now && !down[i];
            down[i] = now;
        }


        Vector2 ReadStick(Vector2 pad, GamePadKeys xMin, GamePadKeys xMax, GamePadKeys yMin, GamePadKeys yMax)
        {
            // Keys win over the pad; a diagonal is scaled to length 1 like a stick at full tilt.
            Vector2 keys = Vector2.Zero;
            // Opposite keys cancel: Left and Right together give X 0, and if both axes cancel the
            // pad's stick is used.
            if (KeyDown(xMin)) keys.X -= 1.0f;
            if (KeyDown(xMax)) keys.X += 1.0f;
            if (KeyDown(yMin)) keys.Y -= 1.0f;
            if (KeyDown(yMax)) keys.Y += 1.0f;
            if (keys == Vector2.Zero)
            {
                return pad;
            }
            // Left and Up give (-1, 1), normalized to about (-0.707, 0.707).
            keys.Normalize();
            return keys;
        }
    }
}
