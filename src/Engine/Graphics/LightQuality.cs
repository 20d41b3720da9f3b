/*
 * Per-light settings, serialised with their owner, that LightManager reads to decide whether a
 * Unity Light is on and how it casts shadows. Initialise binds the Light and registers; Shutdown
 * unregisters; OnLightManagerUpdate applies the manager's verdict.
 */
using UnityEngine;

namespace Engine.Graphics
{
  [System.Serializable]
  public sealed class LightQuality 
  {
    /// <summary>
    /// Declaration order matters: LightManager sorts on and compares these values numerically, so
    /// earlier entries rank higher.
    /// </summary>
    public enum EPriority
    {
      AlwaysShow,
      High,
      Medium,
      Low,
      AlwaysOff
    }

    public enum EShadowMode
    {
      AlwaysSoft,
      AlwaysHard,
      SoftIfPossible,
      HardIfPossible,
      Never,
    }

    [SerializeField] private EPriority m_priority = EPriority.Medium;
    [SerializeField] private EShadowMode m_shadowMode = EShadowMode.SoftIfPossible;
    [SerializeField] private int m_priorityAdjustment = 0;

    [System.NonSerialized] private Light m_lightComponent = null;
    /// <summary>
    /// The owner's wish for the light to be on; the manager can only switch off what this allows.
    /// </summary>
    [System.NonSerialized] private bool  m_lightEnabled = false;

    public LightQuality(){}

    public EPriority Priority { get { return m_priority; } set { m_priority = value; } }
    public int PriorityAdjusment { get { return m_priorityAdjustment; } set { m_priorityAdjustment = value; } }
    public EShadowMode ShadowMode { get { return m_shadowMode; } set { m_shadowMode = value; } }
    public bool LightEnabled { get { return m_lightEnabled; } set { m_lightEnabled = value; } }

    public void Initialise(Light lightComponent)
    {
      // With no manager the component is not stored either, so later updates do nothing.
      if (LightManager.Instance() == null)
        return;

      m_lightComponent = lightComponent;

      LightManager.Instance().RegisterLight(this);
    }

    public void Shutdown()
    {
      if (LightManager.Instance() == null)
        return;

      LightManager.Instance().UnregisterLight(this);
    }

    public void OnLightManagerUpdate(bool allowLight, LightShadows shadows)
    {
      if (m_lightComponent == null)
        return;

      // Shadows are written only when the light ends up on; a disabled light keeps its previous
      // shadow setting.
      m_lightComponent.enabled = LightEnabled && allowLight;
      if (LightEnabled && allowLight)
      {
        m_lightComponent.shadows = shadows;
      }
    }
  }
}
