/*
 * Serializable start-sequence time, measured from the sequence's start or from its end depending
 * on Offset.
 */
using System;
using UnityEngine;
using Engine;

namespace Gameplay
{
    [Serializable]
    public struct StartSequenceTimeEntry
    {
        public float Time;
        public ETimeOffset Offset;
        public enum ETimeOffset
        {
            FromStart,
            FromEnd
        }
    }
}
