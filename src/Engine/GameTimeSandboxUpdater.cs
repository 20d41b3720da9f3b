using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Runs GameTime on its own, for sandbox mode where no GameManager registers it.
    /// </summary>
    public class GameTimeSandboxUpdater : MonoBehaviour
    {
        private GameTime m_gameTime;

        #region MonoBehaviour Callbacks
        private void Awake()
        {
            m_gameTime = new GameTime();
            m_gameTime.Initialise();
        }

        private void Update()
        {
            m_gameTime.Update();
        }
        #endregion
    }
}
