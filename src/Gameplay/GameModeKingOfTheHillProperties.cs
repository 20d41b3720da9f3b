using System;
using UnityEngine;

namespace Gameplay
{
    /// -------------------------------------------------------------------------------------------------
    [Serializable]
    public class GameModeKingOfTheHillProperties : GameModeProperties
    {
    }
}
