/*
 * Serializable concrete form of FixedArray for sign-in pills; the constructor only passes the size
 * on.
 */
using System;
using UnityEngine;
using Engine;
using Engine.UI;

namespace UI
{
    [System.Serializable]
    public class PlayerSignInFixedArray : FixedArray<PlayerSignInPill>
    {
        public PlayerSignInFixedArray(Int32 size) : base(size)
        {

        }
    }
}
