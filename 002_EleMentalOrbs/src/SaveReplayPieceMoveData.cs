/*
 * Records one serializable piece move at a timestamp, with visibility, elements and orientation.
 */
using System;

namespace EleMental_Orbs
{
    [Serializable]
    public struct SaveReplayPieceMoveData
    {
        public int TimeStamp;
        public bool Visible;
        public byte Move;
        public byte[] Elements;
        public byte JobShapeOrientation;
    }
}
