/*
 * Startup-loaded asset listing global mutator options, one MutatorSettingsElement per
 * EGlobalMutatorSettings member; each element also carries visibility flags for the skirmish race,
 * deathmatch and elimination setups.
 */
using System;
using Engine;
using UnityEngine;

namespace UI
{
  [GameAsset(FriendlyName = "Global Mutator Settings Properties", LoadAtStartup = true)]
  public class GlobalMutatorSettingsProperties : ScriptableObject
  {
    [Serializable]
    public class GlobalMutatorSettings : EnumeratedProperties<EGlobalMutatorSettings, MutatorSettingsElement>
    {
    }

    /// <summary>
    /// Each of the nine members keys one entry of GlobalMutatorSettings, read through
    /// GlobalMutators.
    /// </summary>
    public enum EGlobalMutatorSettings
    {
      XpScaler,
      RandomSpawn,
      UltimateChargeTimerModifier,
      NormalAbilities,
      PrimaryGun,
      AdjustedRespawnTime,
      AdjustedRespawnTimeFromFalls,
      VehicleHealthModifier,
      HealthPickUps,
    }

    [SerializeField]
    private GlobalMutatorSettingsProperties.GlobalMutatorSettings m_globalMutatorsSettings = new GlobalMutatorSettingsProperties.GlobalMutatorSettings();

    public GlobalMutatorSettingsProperties.GlobalMutatorSettings GlobalMutators
    {
      get
      {
        return this.m_globalMutatorsSettings;
      }
    }
  }
}
