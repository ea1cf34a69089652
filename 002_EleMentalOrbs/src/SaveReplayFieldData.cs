/*
 * Holds one serializable snapshot of field, pieces, gold, score and level at a timestamp.
 */
using System;

namespace EleMental_Orbs
{
    [Serializable]
    public struct SaveReplayFieldData
    {
        public int TimeStamp;
        /// <summary>
        /// Arrays are references, so copying this struct shares Field and Pieces.
        /// </summary>
        public byte[] Field;
        public byte[] Pieces;
        public int Gold;
        public int Score;
        public byte Level;
    }
}
