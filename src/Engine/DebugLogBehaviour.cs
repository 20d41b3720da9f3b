/*
 * Drives DebugLog's network logging from a Unity component: Start sets it up, OnDestroy shuts it
 * down, and Update calls DebugLog.Broadcast roughly every three seconds.
 */
namespace Engine {
  using UnityEngine;

  public class DebugLogBehaviour : MonoBehaviour {

    #region Constants
    private const float c_broadcastTimeMax = 3.0f;
    #endregion

    private float m_broadcastTime;

    [System.Diagnostics.Conditional("ENABLE_DEBUG_LOG")]
    public void Start() {
      DebugLog.InitialiseNetworkLogging();
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG_LOG")]
    public void OnDestroy() {
      DebugLog.ShutdownNetworkLogging();
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG_LOG")]
    public void Update() {
      m_broadcastTime += UnityEngine.Time.deltaTime;

      // The timer must exceed 3 s and is reset to zero, so leftover time is dropped rather than
      // carried over.
      if (m_broadcastTime > c_broadcastTimeMax) {
        m_broadcastTime = 0.0f;
        DebugLog.Broadcast();
      }
    }
  }
}
