/*
 * Bit flags combined with bitwise OR; basic is zero and sets no bit.
 */
using System;

namespace UI
{
    [Flags]
    public enum debugFinishFlags
    {
        basic = 0,
        race = 1,
        team = 2,
        local = 4,
        one=8,
        two=16,
        three=32,
        four=64,
        twelve=128,
    }
}
