/*
 * Static gamepad input for the four controllers and two player slots. Initialize allocates the
 * state arrays. Update, called once per frame, moves each controller's current snapshot to
 * previous and reads a new one. A "triggered" query therefore means down now and up in the
 * previous frame, while a plain query means down now. Named actions map to button lists, and
 * two-button actions work as combos with a held modifier first and the new press last. The player
 * slots map controllers to player numbers 0 and 1 with names, and Update stops timed rumble when a
 * slot's countdown runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DorteNia.Utilities
{
    public static class XBCInput
    {
        /// <summary>
        /// Indexed by controller, 0 to 3. The player argument of the query methods indexes these
        /// arrays directly, so out-of-range values throw IndexOutOfRangeException.
        /// </summary>
        static GamePadState[] curGamePadState;
        static GamePadState[] prevGamePadState;

        /// <summary>
        /// player1 starts as PlayerIndex.One. player2 has no initializer, so it also holds
        /// PlayerIndex.One, the enum's zero value, until it is set.
        /// </summary>
        static PlayerIndex player1;
        static PlayerIndex player2;
        /// <summary>
        /// Controllers registered through Player1 and Player2, in order of first assignment; only
        /// RemovePlayer takes entries out.
        /// </summary>
        static List<int> players = new List<int>();
        static string[] playerNames = new string[2];

        static Game1 game;

        /// <summary>
        /// Remaining rumble time per player number, in the same units as the elapsed time passed to
        /// Update.
        /// </summary>
        static float[] vibrationCountdown = new float[2];

        static Buttons[] AllButtons = new Buttons[] {    
                                                Buttons.A, 
                                                Buttons.B,
                                                Buttons.X,
                                                Buttons.Y,
                                                Buttons.BigButton,
                                                Buttons.Back,
                                                Buttons.Start,
                                                Buttons.DPadDown,
                                                Buttons.DPadUp,
                                                Buttons.DPadLeft,
                                                Buttons.DPadRight,
                                                Buttons.LeftShoulder,
                                                Buttons.LeftStick,
                                                Buttons.LeftTrigger,
                                                Buttons.RightShoulder,
                                                Buttons.RightStick,
                                                Buttons.RightTrigger
        };

        static Dictionary<string, List<Buttons>> xbcMap = new Dictionary<string, List<Buttons>>();

        public static PlayerIndex Player1 
        {
            get { return player1; }
            set 
            {
                // Registers the controller only once; the slot's previous controller stays in
                // players.
                if (!players.Contains((int)value))
                {
                    players.Add((int)value);
                }
                player1 = value; 
            }
        }

        public static PlayerIndex Player2 
        {
            get { return player2; }
            set 
            {
                if (!players.Contains((int)value))
                {
                    players.Add((int)value);
                }
                player2 = value; 
            }
        }

        public static string Player1Name
        {
            get { return playerNames[0]; }
            set { playerNames[0] = value; }
        }

        public static string Player2Name
        {
            get { return playerNames[1]; }
            set { playerNames[1] = value; }
        }

        public static string PlayerName(int player)
        {
            return playerNames[player];
        }

        public static PlayerIndex? PlayerIndexNum(int player)
        {
            // Maps a player number to a controller; any other number gives null, which SetMotors
            // and StartMotorsQueue ignore.
            switch (player)
            {
                case 1: return player2;
                case 0: return player1;
                default: return null;
            }
        }

        public static int PlayerNameToPlayer(string name)
        {
            // A name equal to Player2Name maps through player2, and any other name through
            // player1. While player2 still equals player1, both map to 0, since PlayerNumber
            // checks player1 first.
            return PlayerNumber((int)(Player2Name == name ? player2 : player1));
        }

        public static List<int> PlayersList()
        {
            // Mutates the shared list: if player1's controller is first, the order is reversed.
            // With players [0, 2] and player1 One, this gives [2, 0]; a later call leaves it
            // alone, since 2 is now first.
            if (players.Count > 0 && (int)player1 == players[0])
            {
                players.Reverse();
            }
            // With exactly one registered controller and an empty first name, slot 2's name and
            // controller move into slot 1.
            if (players.Count == 1 && playerNames[0] == "")
            {
                playerNames[0] = playerNames[1];
                playerNames[1] = String.Empty;
                player1 = player2;
            }

            return new List<int>(players);
        }

        public static int PlayerNumber(int controller)
        {
            // Maps a controller to a player number: 0, 1, or -1 for neither. player1 wins when
            // both slots hold the same controller.
            if (controller == (int)player1) return 0;
            if (controller == (int)player2) return 1;
            return -1;
        }
         
        static XBCInput()
        {
            player1 = PlayerIndex.One;
            xbcMap.Add("A", new List<Buttons>()); xbcMap["A"].Add(Buttons.A);
            xbcMap.Add("B", new List<Buttons>()); xbcMap["B"].Add(Buttons.B);
            xbcMap.Add("X", new List<Buttons>()); xbcMap["X"].Add(Buttons.X);
            xbcMap.Add("Y", new List<Buttons>()); xbcMap["Y"].Add(Buttons.Y);

            // Button A serves "A", InstantDrop and BuyAcid, so pressing A with RightTrigger held
            // satisfies all three; each query checks only its own list.
            xbcMap.Add("InstantDrop", new List<Buttons>());
            xbcMap.Add("Hold/Release", new List<Buttons>());
            xbcMap["InstantDrop"].Add(Buttons.A);
            xbcMap["Hold/Release"].Add(Buttons.B);

            xbcMap.Add("D", new List<Buttons>());
            xbcMap.Add("L", new List<Buttons>());
            xbcMap.Add("R", new List<Buttons>());
            xbcMap.Add("U", new List<Buttons>());
            xbcMap["D"].Add(Buttons.DPadDown);
            xbcMap["L"].Add(Buttons.DPadLeft);
            xbcMap["R"].Add(Buttons.DPadRight);
            xbcMap["U"].Add(Buttons.DPadUp);

            xbcMap.Add("LSD", new List<Buttons>());
            xbcMap.Add("LSL", new List<Buttons>());
            xbcMap.Add("LSR", new List<Buttons>());
            xbcMap.Add("LSU", new List<Buttons>());
            xbcMap["LSD"].Add(Buttons.LeftThumbstickDown);
            xbcMap["LSL"].Add(Buttons.LeftThumbstickLeft);
            xbcMap["LSR"].Add(Buttons.LeftThumbstickRight);
            xbcMap["LSU"].Add(Buttons.LeftThumbstickUp);

            xbcMap.Add("RB", new List<Buttons>());
            xbcMap.Add("LB", new List<Buttons>());
            xbcMap["RB"].Add(Buttons.RightShoulder);
            xbcMap["LB"].Add(Buttons.LeftShoulder);

            xbcMap.Add("SpinRight", new List<Buttons>());
            xbcMap.Add("SpinLeft", new List<Buttons>());
            xbcMap.Add("Buy", new List<Buttons>());
            xbcMap["SpinRight"].Add(Buttons.RightShoulder);
            xbcMap["SpinLeft"].Add(Buttons.LeftShoulder);
            xbcMap["Buy"].Add(Buttons.RightTrigger);

            xbcMap.Add("BuyFire", new List<Buttons>());
            xbcMap.Add("BuyAcid", new List<Buttons>());
            xbcMap.Add("BuyWater", new List<Buttons>());
            xbcMap.Add("BuyBomb", new List<Buttons>());
            xbcMap.Add("BuyQuake", new List<Buttons>());
            xbcMap.Add("BuyDeath", new List<Buttons>());
            // In each Buy combo RightTrigger comes first as the held modifier and the face button
            // or stick comes last as the new press. IsGamePadActionTriggered depends on this
            // order.
            xbcMap["BuyFire"].Add(Buttons.RightTrigger); xbcMap["BuyFire"].Add(Buttons.Y);
            xbcMap["BuyAcid"].Add(Buttons.RightTrigger); xbcMap["BuyAcid"].Add(Buttons.A);
            xbcMap["BuyWater"].Add(Buttons.RightTrigger); xbcMap["BuyWater"].Add(Buttons.X);
            xbcMap["BuyBomb"].Add(Buttons.RightTrigger); xbcMap["BuyBomb"].Add(Buttons.B);
            xbcMap["BuyQuake"].Add(Buttons.RightTrigger); xbcMap["BuyQuake"].Add(Buttons.RightStick);
            xbcMap["BuyDeath"].Add(Buttons.RightTrigger); xbcMap["BuyDeath"].Add(Buttons.LeftTrigger);

            xbcMap.Add("Back", new List<Buttons>());
            xbcMap.Add("Start", new List<Buttons>());
            xbcMap["Back"].Add(Buttons.Back);
            xbcMap["Start"].Add(Buttons.Start);

            xbcMap.Add("XBox", new List<Buttons>());
            xbcMap["XBox"].Add(Buttons.BigButton);

            xbcMap.Add("RT", new List<Buttons>());
            xbcMap.Add("LT", new List<Buttons>());
            xbcMap["RT"].Add(Buttons.RightTrigger);
            xbcMap["LT"].Add(Buttons.LeftTrigger);
        }

        public static void Initialize()
        {
            // Must run before Update or any query, since the arrays start null. Each slot holds a
            // default GamePadState, which reports not connected until the first Update.
            curGamePadState = new GamePadState[4];
            prevGamePadState = new GamePadState[4];
        }

        public static void Update(double ElapsedTime)
        {
            for (int i = 0; i <= 3; i = i + 1)
            {
                // The copy into prev must come before the new read. Reversing the two would make
                // prev equal cur, and every triggered check would be false.
                prevGamePadState[i] = curGamePadState[i];
                curGamePadState[i] = GamePad.GetState((PlayerIndex)i);
            }

            // The countdown is kept per player number, but the motors are stopped on whichever
            // controller the slot holds at that moment.
            if (vibrationCountdown[0] > 0)
            {
                vibrationCountdown[0] -= (float)ElapsedTime;
                if (vibrationCountdown[0] <= 0)
                {
                    SetMotors(player1, 0f, 0f);
                }
            }
            if (vibrationCountdown[1] > 0)
            {
                vibrationCountdown[1] -= (float)ElapsedTime;
                if (vibrationCountdown[1] <= 0)
                {
                    SetMotors(player2, 0f, 0f);
                }
            }
        }

        public static bool IsConnected(int player)
        {
            return curGamePadState[player].IsConnected;
        }

        public static bool IsDownPressed(int player, bool triggered)
        {
            // Checks the left stick or the D-pad, and triggered applies to each source on its own.
            // A new stick press while the D-pad is held still counts.
            return IsGamePadButton(player, triggered, Buttons.LeftThumbstickDown) || IsGamePadButton(player, triggered, Buttons.DPadDown);
        }

        public static bool IsRightPressed(int player, bool triggered)
        {
            return IsGamePadButton(player, triggered, Buttons.LeftThumbstickRight) || IsGamePadButton(player, triggered, Buttons.DPadRight);
        }

        public static bool IsUpPressed(int player, bool triggered)
        {
            return IsGamePadButton(player, triggered, Buttons.LeftThumbstickUp) || IsGamePadButton(player, triggered, Buttons.DPadUp);
        }

        public static bool IsLeftPressed(int player, bool triggered)
        {
            return IsGamePadButton(player, triggered, Buttons.LeftThumbstickLeft) || IsGamePadButton(player, triggered, Buttons.DPadLeft);
        }

        public static float LeftTriggerValue(int player)
        {
            return curGamePadState[player].Triggers.Left;
        }

        public static float RightTriggerValue(int player)
        {
            return curGamePadState[player].Triggers.Right;
        }

        public static bool IsAnyButtonPressed(int player)
        {
            if (curGamePadState[player].IsConnected)
            {
                foreach (Buttons btn in AllButtons)
                {
                    // Reads a fresh state instead of the Update snapshot, so it reflects the
                    // moment of the call; the snapshot only decides whether the controller counts
                    // as connected.
                    if (GamePad.GetState((PlayerIndex)player).IsButtonDown(btn))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static int IsAnyoneTriggering(string action)
        {
            // Returns the lowest connected controller index that triggers the action, or -1. An
            // action name missing from xbcMap throws KeyNotFoundException once any controller is
            // connected.
            for (int i = 0; i < 4; i++)
            {
                if (curGamePadState[i].IsConnected &&
                    IsGamePadActionTriggered(i, action))
                {
                    return i;
                }
            }
            return -1;
        }

        public static bool IsActionTriggered(int player, string action)
        {
            if (curGamePadState[player].IsConnected &&
                IsGamePadActionTriggered(player, action))
            {
                return true;
            }
            return false;
        }
        public static bool IsActionPressed(int player, string action)
        {
            if (curGamePadState[player].IsConnected &&
                IsGamePadActionPressed(player, action))
            {
                return true;
            }
            return false;
        }

        private static bool IsGamePadActionTriggered(int player, string action)
        {
            // Only the first and last entries are read. For two buttons, the first must be held
            // and the last newly pressed. RightTrigger held from earlier plus Y going down now
            // triggers BuyFire, as does pressing both in the same frame; Y down first with
            // RightTrigger added later does not. For one button, first and last are the same and
            // only the edge test applies.
            if (xbcMap[action].Count > 1 && !IsGamePadButton(player, false, xbcMap[action].First()))
            {
                return false;
            }
            if (IsGamePadButton(player, true, xbcMap[action].Last()))
            {
                return true;
            }

            return false;
        }

        private static bool IsGamePadActionPressed(int player, string action)
        {
            // Every listed button must be down this frame, with no edge test; an empty list
            // returns true.
            foreach (Buttons btn in xbcMap[action])
            {
                if (!IsGamePadButton(player, false, btn))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsGamePadButton(int player, bool triggered, Buttons button)
        {
            // The flag is inverted so that true means no edge is needed. Asked with triggered
            // true, the button must be down now and up in the previous snapshot; asked with false,
            // being down now is enough.
            triggered = !triggered;
            return (curGamePadState[player].IsButtonDown(button)
                && (triggered || prevGamePadState[player].IsButtonUp(button)));
        }

        public static void SetMotors(PlayerIndex? player, float leftSpeed, float rightSpeed)
        {
            if (player != null)
            {
                GamePad.SetVibration((PlayerIndex)player, leftSpeed, rightSpeed);
            }
        }
        public static void StartMotorsQueue(PlayerIndex? player, float leftSpeed, float rightSpeed, float countdown)
        {
            if (player != null)
            {
                GamePad.SetVibration((PlayerIndex)player, leftSpeed, rightSpeed);
                // The slot is found by PlayerNumber, so the controller must be player1 or player2;
                // any other controller gives -1 and the index throws IndexOutOfRangeException.
                // Update stops the motors once the countdown has elapsed.
                vibrationCountdown[XBCInput.PlayerNumber((int)player)] = countdown;
            }
        }

        internal static void RemovePlayer(int controller)
        {
            // -1 empties players and both names, but player1 and player2 keep their controller
            // values.
            if (controller == -1)
            {
                players.Clear();
                Player1Name = String.Empty;
                Player2Name = String.Empty;
                return;
            }

            // Removing player1 moves slot 2's name and controller into slot 1. player2 keeps its
            // value, so both slots now hold the same controller and PlayerNumber reports it as 0.
            if (controller == (int)player1)
            {
                Player1Name = Player2Name;
                Player2Name = String.Empty;
                player1 = player2;
            }
            else if (controller == (int)player2)
            {
                Player2Name = String.Empty;
                player2 = PlayerIndex.One;
            }
            players.Remove(controller);
        }
    }
}
