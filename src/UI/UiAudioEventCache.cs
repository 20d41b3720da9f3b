/*
 * Builds the UI's sound events and parameters and serves them by name. Initialise walks every
 * group of UiAudioEvent and UiAudioParameter entries; each entry with a valid description creates
 * its sound object and stores it in a dictionary under the hash of its name. GetSoundEvent and
 * GetSoundParameter hash a name the same way and return the stored object or null. Shutdown
 * removes every entry and clears both dictionaries, so Initialise can run again afterwards.
 */
using System.Collections.Generic;
using Engine;
using Engine.UI;
using UnityEngine;
using Engine.Audio;

namespace UI
{
  [GameAsset(FriendlyName = "UI Audio Events", LoadAtStartup = true)]
  public class UiAudioEventCache : ScriptableObject
  {
    [SerializeField]
    private UiAudioEventGroupArray m_audioEventGroups = new UiAudioEventGroupArray();

    [SerializeField]
    private UiAudioParameterGroupArray m_audioParameterGroups = new UiAudioParameterGroupArray();
    
    /// <summary>
    /// Runtime-only lookup tables: they are private without SerializeField, and Unity does not
    /// serialize dictionaries anyway, so they stay empty until Initialise fills them.
    /// </summary>
    private Dictionary<int, SoundEvent> m_soundEventDictionary = new Dictionary<int, SoundEvent>();

    private Dictionary<int, SoundParameter> m_soundParameterDictionary = new Dictionary<int, SoundParameter>();
    /// <summary>
    /// Call at application startup to activate your UISounds.
    /// </summary>
    public void Initialise()
    {
      // Each entry adds itself with Dictionary.Add, which throws on a key already present, so two
      // events whose names hash alike, or a second Initialise without Shutdown in between, raise
      // an exception partway through.
      for (int groupIndex = 0, groupCount = m_audioEventGroups.Length; groupIndex < groupCount; groupIndex++)
      {
        UiAudioEventArray eventArray = m_audioEventGroups[groupIndex].AudioEventsArray;
        for (int eventIndex = 0, eventCount = eventArray.Length; eventIndex < eventCount; eventIndex++)
        {
          eventArray[eventIndex].Initialise(m_soundEventDictionary);
        }
      }

      // Parameters go into their own dictionary, so an event and a parameter may share a name.
      for (int groupIndex = 0, groupCount = m_audioParameterGroups.Length; groupIndex < groupCount; groupIndex++)
      {
        UiAudioParameterArray paramArray = m_audioParameterGroups[groupIndex].AudioParametersArray;
        for (int eventIndex = 0, eventCount = paramArray.Length; eventIndex < eventCount; eventIndex++)
        {
          paramArray[eventIndex].Initialise(m_soundParameterDictionary);
        }
      }
    }

    /// <summary>
    /// Call at application shutdown to remove your UISounds.
    /// This is important for cleanliness, but also ensures that this class is safe
    /// if it is reinitialised more than once.
    /// </summary>
    public void Shutdown()
    {
      for (int groupIndex = 0, groupCount = m_audioEventGroups.Length; groupIndex < groupCount; groupIndex++)
      {
        UiAudioEventArray eventArray = m_audioEventGroups[groupIndex].AudioEventsArray;
        for (int eventIndex = 0, eventCount = eventArray.Length; eventIndex < eventCount; eventIndex++)
        {
          eventArray[eventIndex].Shutdown(m_soundEventDictionary);
        }
      }
      // Clearing after the per-entry removals also empties any key that no current entry's name
      // produces.
      m_soundEventDictionary.Clear();

      for (int groupIndex = 0, groupCount = m_audioParameterGroups.Length; groupIndex < groupCount; groupIndex++)
      {
        UiAudioParameterArray paramArray = m_audioParameterGroups[groupIndex].AudioParametersArray;
        for (int eventIndex = 0, eventCount = paramArray.Length; eventIndex < eventCount; eventIndex++)
        {
          paramArray[eventIndex].Shutdown(m_soundParameterDictionary);
        }
      }
      m_soundParameterDictionary.Clear();
    }

    /// <summary>
    /// Returns an audio event with the name you are after.
    /// </summary>
    public SoundEvent GetSoundEvent(string name)
    {
      int nameHash = HashUtils.HashString(name);
      return this.GetSoundEvent(nameHash);
    }

    /// <summary>
    /// Returns an audio event with the nameHash you are after.
    /// </summary>
    public SoundEvent GetSoundEvent(int nameHash)
    {
      // Returns null both for unknown names and for events whose description was invalid at
      // Initialise, since those were never stored.
      SoundEvent element = null;
      if (m_soundEventDictionary.ContainsKey(nameHash))
      {
        element = m_soundEventDictionary[nameHash];
      }
      else
      {
      }

      return element;
    }

    /// <summary>
    /// Hashes with the same function UiAudioParameter uses for its key, then looks that hash up.
    /// </summary>
    public SoundParameter GetSoundParameter(string name)
    {
      int nameHash = HashUtils.HashString(name);
      return this.GetSoundParameter(nameHash);
    }

    public SoundParameter GetSoundParameter(int nameHash)
    {
      SoundParameter element = null;
      if (m_soundParameterDictionary.ContainsKey(nameHash))
      {
        element = m_soundParameterDictionary[nameHash];
      }
      else
      {
      }

      return element;
    }
  }
}
