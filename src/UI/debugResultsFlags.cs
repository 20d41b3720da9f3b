/*
 * Single-bit flags combined by bitwise OR; basic is zero, so HasFlag(basic) is always true.
 */
using System;

namespace UI
{
    [Flags]
    public enum debugResultsFlags
    {
        basic = 0,
        rank = 1,
        level = 2,
        prestige = 4,
        promotion = 8,
        elite = 16,
        team = 32,
        race = 64,
        elimination = 128,
        relegated=256,
        unlocked=512,
    }
}
