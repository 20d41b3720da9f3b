/*
 * Ties the serialised LightQuality to the Light on the same GameObject: Awake binds and registers
 * it, OnDestroy unregisters it.
 */
using UnityEngine;
using Engine.Graphics.PostProcessing;
using System;
using Engine.Graphics;

namespace Engine.Graphics
{
  [RequireComponent(typeof(Light))]
  public sealed class NonFXLightQuality : MonoBehaviour, ILightQualityOwner
  {
    [SerializeField] private LightQuality m_lightQuality;
    [System.NonSerialized] private Light m_lightComponent = null;

    public NonFXLightQuality() {}

    public LightQuality GetLightQuality()
    {
      return m_lightQuality;
    }

    #region -- Unity Methods --

    private void Awake()
    {
      m_lightComponent = GetComponent<Light>();
      // Captures the light's authored enabled state before the manager starts toggling it.
      m_lightQuality.LightEnabled = m_lightComponent.enabled;
      m_lightQuality.Initialise(m_lightComponent);
    }

    private void OnDestroy()
    {
      m_lightQuality.Shutdown();
    }

    #endregion
  }
}
