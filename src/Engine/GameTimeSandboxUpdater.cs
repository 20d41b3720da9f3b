using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Constructs GameTime without calling Initialise, so the timing baselines and queues stay
    /// unset unless something else initialises it.
    /// </summary>
    public class GameTimeSandboxUpdater : MonoBehaviour
    {
        private GameTime m_gameTime;

        #region MonoBehaviour Callbacks
        private void Awake()
        {
            m_gameTime = new GameTime();
        }

        private void Update()
        {
            m_gameTime.Update();
        }
        #endregion
    }
}
