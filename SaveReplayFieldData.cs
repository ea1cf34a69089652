/*
 * Serializable snapshot of one field at a time stamp: field and piece bytes, gold, score, level.
 */
using System;
using DorteNia.GameObjects;
using DorteNia.GameObjects.States;

namespace DorteNia
{
    [Serializable()]
    public struct SaveReplayFieldData
    {
        public int TimeStamp;
        public byte[] Field;
        public byte[] Pieces;
        public int Gold;
        public int Score;
        public byte Level;
    }
}
