using Engine;
using Multiplayer;
using Gameplay;

public abstract class GameStateCommon : GameState
{
    /// <summary>
    /// Shared by every derived state; the timer is static, so all loading states use the same
    /// value.
    /// </summary>
    public const float c_minimumTimeInLoading = 5.0f;
    protected static float s_loadingTimer = 0.0f;

    #region Callbacks

    protected GameStateCommon()
    {
    }

    /// <summary>
    /// Network quit handling only happens for errors at or above Quit, and only in lobbies other
    /// than local, tutorial or debug.
    /// </summary>
    protected void SendQuitMessage()
    {
        if (GameStateManager.Instance().ErrorId >= GameStateManager.Error.Quit)
        {
            if (LevelLoadingContext.Instance().LobbyType != ELobbyType.Local &&
                LevelLoadingContext.Instance().LobbyType != ELobbyType.Tutorial &&
                LevelLoadingContext.Instance().LobbyType != ELobbyType.Debug)
            {
                MMNetworkManager.HandlePlayerQuitGame();
            }
        }
    }

    #endregion
}
