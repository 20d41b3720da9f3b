/*
 * Extends SettingsElement with three flags saying whether a mutator is shown in the skirmish race,
 * deathmatch and elimination setups. The global, race and elimination mutator assets store this
 * type, and the array wrapper lets lists of it serialize.
 */
using System;
using Engine;
using UnityEngine;

namespace UI
{
  [Serializable]
  public class MutatorSettingsElement : SettingsElement
  {
    [SerializeField]
    private bool m_visibleInSkirmishRace;
    [SerializeField]
    private bool m_visibleInSkirmishDeathmatch;
    [SerializeField]
    private bool m_visibleInSkirmishElimination;

    public bool VisibleInSkirmishRace
    {
      get { return this.m_visibleInSkirmishRace; }
    }

    public bool VisibleInSkirmishDeathmatch
      {
        get { return this.m_visibleInSkirmishDeathmatch; }
      }

      public bool VisibleInSkirmishElimination
    {
      get { return this.m_visibleInSkirmishElimination; }
    }
  }

  [Serializable]
  public class MutatorSettingsElementArray : ExtendedArray<MutatorSettingsElement>
  {
    public MutatorSettingsElementArray(int size) : 
      base (size)
    {
    }
  }
}
