/*
 * Startup-loaded asset listing the race mutator options, a MutatorSettingsElement for each of
 * LapCountModifier and WeaponPickups.
 */
using System;
using Engine;
using UnityEngine;

namespace UI
{
  [GameAsset(FriendlyName = "Race Mutator Settings Properties", LoadAtStartup = true)]
  public class RaceMutatorSettingsProperties : ScriptableObject
  {
    [Serializable]
    public class RaceMutatorSettings : EnumeratedProperties<ERaceMutatorSettings, MutatorSettingsElement>
    {
    }

    /// <summary>
    /// Each member keys one entry of RaceMutatorSettings, read through RaceMutators.
    /// </summary>
    public enum ERaceMutatorSettings
    {
      LapCountModifier,
      WeaponPickups
    }

    [SerializeField]
    private RaceMutatorSettingsProperties.RaceMutatorSettings m_raceMutatorsSettings = new RaceMutatorSettingsProperties.RaceMutatorSettings();

    public RaceMutatorSettingsProperties.RaceMutatorSettings RaceMutators
    {
      get
      {
        return this.m_raceMutatorsSettings;
      }
    }
  }
}
