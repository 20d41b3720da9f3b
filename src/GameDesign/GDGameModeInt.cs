using System;
using Gameplay;

namespace GameDesign
{
    /// <summary>
    /// One whole number for each game mode, indexed by the mode.
    /// </summary>
    [Serializable]
    public class GDGameModeInt : Engine.EnumeratedValues<EGameMode, int>
    {
    }
}
