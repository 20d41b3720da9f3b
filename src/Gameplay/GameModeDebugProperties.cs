using System;

namespace Gameplay
{
    /// -------------------------------------------------------------------------------------------------
    [Serializable]
    public class GameModeDebugProperties : GameModeProperties
    {
    }
}
