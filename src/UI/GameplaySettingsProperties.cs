/*
 * Startup-loaded asset holding the gameplay settings menu entries, keyed by EGameplaySettings,
 * together with two inactivity time thresholds.
 */
using System;
using Engine;
using UnityEngine;

namespace UI
{
  [GameAsset(FriendlyName = "Gameplay Settings Properties", LoadAtStartup = true)]
  public class GameplaySettingsProperties : ScriptableObject
  {
    [Serializable]
    public class GameplaySettings : EnumeratedProperties<EGameplaySettings, SettingsElement>
    {
    }

    public enum EGameplaySettings
    {
      KillFeed,
      ReplayTutorial,
      Practice
    }
    /// <summary>
    /// Defaults to 10, half of m_inactivityKickTime's default of 20, so the warning threshold comes
    /// before the kick threshold unless one of them is edited.
    /// </summary>
    [SerializeField]
    private float m_inactivityWarningTime = 10f;
    [SerializeField]
    private float m_inactivityKickTime = 20f;

    [SerializeField]
    private GameplaySettingsProperties.GameplaySettings m_GameplaySettings = new GameplaySettingsProperties.GameplaySettings();

    public float InactivityWarningTime
    {
      get { return this.m_inactivityWarningTime; }
    }

    public float InactivityKickTime
    {
      get { return this.m_inactivityKickTime; }
    }

    public GameplaySettingsProperties.GameplaySettings GameplaySettingsArray
    {
      get
      {
        return this.m_GameplaySettings;
      }
    }
  }
}
