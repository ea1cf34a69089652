// Stand-in for the Xbox 360 controllers, which are not here. XBCInput's unqualified GamePad calls find this
// class before MonoGame's (a type of the enclosing namespace wins over using directives), so XBCInput stays
// as written. Pads One and Two are read from the keyboard (the keys are listed in README); a real pad that
// is connected is handed on to MonoGame's GamePad; a test may set a pad's state.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DorteNia.Utilities
{
    public static class GamePad
    {
        static readonly GamePadState?[] testStates = new GamePadState?[4];

        // Per pad: A B X Y Start Back BigButton LB RB right-stick click, D-pad up down left right,
        // left stick up down left right, LT RT.
        static readonly Keys[][] keys = new Keys[][]
        {
            new Keys[] { Keys.A, Keys.B, Keys.X, Keys.Y, Keys.Enter, Keys.Back, Keys.F1, Keys.Q, Keys.E, Keys.R,
                         Keys.Up, Keys.Down, Keys.Left, Keys.Right, Keys.I, Keys.K, Keys.J, Keys.L, Keys.D1, Keys.D3 },
            new Keys[] { Keys.NumPad0, Keys.NumPad5, Keys.NumPad7, Keys.NumPad9, Keys.Add, Keys.Subtract, Keys.F2, Keys.NumPad1, Keys.NumPad3, Keys.Decimal,
                         Keys.NumPad8, Keys.NumPad2, Keys.NumPad4, Keys.NumPad6, Keys.T, Keys.G, Keys.F, Keys.H, Keys.Insert, Keys.PageUp }
        };

        static readonly Buttons[] buttons = new Buttons[]
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Start, Buttons.Back, Buttons.BigButton,
            Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.RightStick
        };

        /// <summary>For tests only: the state pad reads from now on, or null to read the keyboard again.</summary>
        internal static void SetTestState(PlayerIndex index, GamePadState? state)
        {
            testStates[(int)index] = state;
        }

        public static GamePadState GetState(PlayerIndex index)
        {
            GamePadState real = Microsoft.Xna.Framework.Input.GamePad.GetState(index);
            if (real.IsConnected) return real;
            if (testStates[(int)index].HasValue) return testStates[(int)index].Value;
            if ((int)index > 1) return real;

            KeyboardState keyboard = Keyboard.GetState();
            Keys[] pad = keys[(int)index];
            Buttons down = 0;
            for (int i = 0; i < buttons.Length; i++)
            {
                if (keyboard.IsKeyDown(pad[i])) down |= buttons[i];
            }
            // MonoGame's GamePadState reports LT and RT as buttons only when they are among its buttons.
            if (keyboard.IsKeyDown(pad[18])) down |= Buttons.LeftTrigger;
            if (keyboard.IsKeyDown(pad[19])) down |= Buttons.RightTrigger;
            GamePadDPad dPad = new GamePadDPad(Pressed(keyboard, pad[10]), Pressed(keyboard, pad[11]), Pressed(keyboard, pad[12]), Pressed(keyboard, pad[13]));
            Vector2 stick = new Vector2((keyboard.IsKeyDown(pad[17]) ? 1f : 0f) - (keyboard.IsKeyDown(pad[16]) ? 1f : 0f),
                                        (keyboard.IsKeyDown(pad[14]) ? 1f : 0f) - (keyboard.IsKeyDown(pad[15]) ? 1f : 0f));
            GamePadTriggers triggers = new GamePadTriggers(keyboard.IsKeyDown(pad[18]) ? 1f : 0f, keyboard.IsKeyDown(pad[19]) ? 1f : 0f);
            return new GamePadState(new GamePadThumbSticks(stick, Vector2.Zero), triggers, new GamePadButtons(down), dPad);
        }

        public static bool SetVibration(PlayerIndex index, float leftMotor, float rightMotor)
        {
            return Microsoft.Xna.Framework.Input.GamePad.SetVibration(index, leftMotor, rightMotor);
        }

        static ButtonState Pressed(KeyboardState keyboard, Keys key)
        {
            return keyboard.IsKeyDown(key) ? ButtonState.Pressed : ButtonState.Released;
        }
    }
}
