using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Engine
{
    /// <summary>
    /// GameModule that listens for when the game window gets focus or loses it.
    /// The GameState's are then paused or unpaused unless the BootConfig's DisablePauseOnLostFocus setting is on.
    /// </summary>
    public class PauseOnFocus : GameModule
    {
        private Callback<GameOverlayActivated_t> m_steamOverlayCallback;

        public PauseOnFocus() : base()
        {
        }

        public override void Initialise()
        {
            // Kept in a field so the callback object stays referenced for the module's lifetime.
            m_steamOverlayCallback = Callback<GameOverlayActivated_t>.Create(OnSteamOverlayChanged);
        }

        public bool IsOverlayActive { get; private set; }
        private void OnSteamOverlayChanged(GameOverlayActivated_t details)
        {
            IsOverlayActive = (details.m_bActive == 1);
            // The overlay opening requests a pause and closing it requests an unpause, regardless
            // of the DisablePauseOnLostFocus setting.
            GameStateManager.RequestPauseState(details.m_bActive == 1);
        }
        
        public override void OnApplicationFocus(bool focus)
        {
            //If the game window got focus, unpause all game states
            //If the game window lost focus, pause all game states
            if (!(Application.isEditor))
            {
                // A missing BootConfig is treated as pausing being enabled.
                if (BootConfig.Instance == null || !BootConfig.Instance.DisablePauseOnLostFocus)
                {
                    GameStateManager.RequestPauseState(!focus);
                }
            }
        }

        private void _FlagAsUsed()
        {
            if (m_steamOverlayCallback != null)
            { }
        }
    }
}
