/*
 * Serializable entry that says whether to play or stop a named FX; Stop is 0.
 */
using System;
using UnityEngine;

namespace GameDesign
{
    public enum GDFXAction
    {
        Stop,
        Play
    }

    [Serializable]
    public struct GDFXActionEntry
    {
        public GDFXAction Action;
        public string     FX;
    }
}
