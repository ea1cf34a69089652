/*
 * Holds per-game values, with the arrays indexed by player 0 or 1; Reset restores all of them
 * except StartOfPieceFall.
 */
using System;
using Microsoft.Xna.Framework;

namespace DorteNia.GameObjects
{
	public class GameData
	{
		public int Level = 1;
		public int[] Score = new int[2];
		public int[] Gold = new int[2];
		public int Clears = 0;
		public DateTime[] StartOfPieceFall = new DateTime[] { DateTime.Now, DateTime.Now };
		public double Gametime = 0;

		int goldStartValue = 0;

		public int GoldStartValue
		{
			get
			{
				return goldStartValue;
			}
			set
			{
				goldStartValue = value;
			}
		}

		public void Reset()
		{
			Level = 1;
			Clears = 0;
			Score = new int[2] { 0,0 };
			// Uses GoldStartValue, so set it before calling Reset.
			Gold = new int[2] { goldStartValue,goldStartValue };
			Gametime = 0;
		}
	}
}
