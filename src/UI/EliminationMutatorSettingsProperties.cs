/*
 * Startup-loaded asset listing the mutator options for elimination games, one
 * MutatorSettingsElement per EEliminationMutatorSettings member, whose single member is Airstrike.
 */
using System;
using Engine;
using UnityEngine;

namespace UI
{
  [GameAsset(FriendlyName = "Elimination Mutator Settings Properties", LoadAtStartup = true)]
  public class EliminationMutatorSettingsProperties : ScriptableObject
  {
    [Serializable]
    public class EliminationMutatorSettings : EnumeratedProperties<EEliminationMutatorSettings, MutatorSettingsElement>
    {
    }

    /// <summary>
    /// Each member keys one entry of EliminationMutatorSettings, read through EliminationMutators.
    /// </summary>
    public enum EEliminationMutatorSettings
    {
      Airstrike,
    }

    [SerializeField]
    private EliminationMutatorSettingsProperties.EliminationMutatorSettings m_eliminationMutatorsSettings = new EliminationMutatorSettingsProperties.EliminationMutatorSettings();

    public EliminationMutatorSettingsProperties.EliminationMutatorSettings EliminationMutators
    {
      get
      {
        return this.m_eliminationMutatorsSettings;
      }
    }
  }
}
