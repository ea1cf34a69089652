/*
 * Serializable record of one piece move at a time stamp: visibility, move code, element bytes,
 * shape orientation.
 */
using System;
using DorteNia.GameObjects;
using DorteNia.GameObjects.States;

namespace DorteNia
{
    [Serializable()]
    public struct SaveReplayPieceMoveData
    {
        public int TimeStamp;
        public bool Visible;
        public byte Move;
        public byte[] Elements;
        public byte JobShapeOrientation;
    }
}
