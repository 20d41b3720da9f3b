/*
 * Serializable containers that let the inspector store UI audio events and parameters as arrays of
 * named groups. UiAudioEventCache walks each group array, then each group's inner array, calling
 * Initialise or Shutdown on every UiAudioEvent or UiAudioParameter it finds. The parameterless
 * constructors start every array at size zero, so an asset with nothing configured leaves the
 * cache's loops with no work.
 */
using System;
using Engine.Audio;
using UnityEngine;

namespace Engine.UI
{ 
  [Serializable]
  public class UiAudioEventArray : ExtendedArray<UiAudioEvent>
  {
    public UiAudioEventArray() : 
      base (0)
    {
    }

    public UiAudioEventArray(int size) : 
      base (size)
    {
    }
  }

  [Serializable]
  public class UiAudioParameterArray : ExtendedArray<UiAudioParameter>
  {
    public UiAudioParameterArray()
      : 
      base (0)
    {
    }

    public UiAudioParameterArray(int size) : 
      base (size)
    {
    }
  }
  
  [Serializable]
  public class UiAudioEventGroup
  {
    /// <summary>
    /// Only a label for the inspector; grouping affects no lookup, since each event is keyed by the
    /// hash of its own name.
    /// </summary>
    [SerializeField]
    [Tooltip("This is for organisation only, not used in code for structure")]
    private string m_name = "<UiAudioGroupName>";

    [SerializeField]
    private UiAudioEventArray m_events = new UiAudioEventArray();

    public UiAudioEventGroup()
    {
    }

    /// <summary>
    /// Returns the stored array instance itself, the same one the cache iterates during Initialise
    /// and Shutdown.
    /// </summary>
    public UiAudioEventArray AudioEventsArray
    {
      get { return this.m_events; }
    }
  }

  [Serializable]
  public class UiAudioParameterGroup
  {
    [SerializeField]
    [Tooltip("This is for organisation only, not used in code for structure")]
    private string m_name = "<UiAudioGroupName>";

    [SerializeField]
    private UiAudioParameterArray m_parameters = new UiAudioParameterArray();

    public UiAudioParameterGroup()
    {
    }

    public UiAudioParameterArray AudioParametersArray
    {
      get { return this.m_parameters; }
    }
  }

  [Serializable]
  public class UiAudioEventGroupArray : ExtendedArray<UiAudioEventGroup>
  {
    public UiAudioEventGroupArray() : 
      base (0)
    {
    }

    public UiAudioEventGroupArray(int size) : 
      base (size)
    {
    }
  }

  [Serializable]
  public class UiAudioParameterGroupArray : ExtendedArray<UiAudioParameterGroup>
  {
    public UiAudioParameterGroupArray() : 
      base (0)
    {
    }

    public UiAudioParameterGroupArray(int size) : 
      base (size)
    {
    }
  }
}
