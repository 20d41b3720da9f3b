/*
 * Screen effect values: a white-out amount, plus a vignette switch, colour, radius, spread and
 * falloff.
 */
using UnityEngine;

namespace Game
{
    public struct PostProcessScreenEffectValues
    {
        public float WhiteOutValue;
        public bool VignetteEnabled;
        public Color VignetteColour;
        public float VignetteRadius;
        public float VignetteSpread;
        public float VignetteFalloff;
    }
}
