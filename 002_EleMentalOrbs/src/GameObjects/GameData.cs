/*
 * Holds per-player score, gold and piece-fall start times in two-slot arrays, plus shared level,
 * clear count and elapsed game time; Reset restores the values a new game starts from.
 */
using System;

using Microsoft.Xna.Framework;

namespace EleMental_Orbs.GameObjects
{
    public class GameData
    {
        int goldStartValue;
        public int GoldStartValue { get { return goldStartValue; } set { goldStartValue = value; } }
        public int Level = 1;

        public int[] Score = new int[2];

        public int[] Gold = new int[2];
        public int Clears = 0;
        
        public double Gametime = 0;
        
        public DateTime[] StartOfPieceFall = new DateTime[] { DateTime.Now, DateTime.Now };

        public void Reset()
        {
            Level = 1;
            Clears = 0;
            Score = new int[2];
            // Both players restart with GoldStartValue, so set it before calling Reset.
            Gold = new int[2] { goldStartValue, goldStartValue };
            Gametime = 0;
        }
    }
}
