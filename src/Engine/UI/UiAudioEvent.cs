using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Engine.Audio;
using UnityEngine;

namespace Engine.UI
{ 
  /// <summary>
  /// Serialised entry pairing a lookup name with a sound event description. The name is hashed at
  /// runtime, so two entries with the same name collide.
  /// </summary>
  [Serializable]
  public class UiAudioEvent
  {
    [SerializeField]
    private string m_name = "<UiAudioEventName>";
    [SerializeField]
    private SoundEventDescription m_eventDescription = new SoundEventDescription();

    public UiAudioEvent()
    {
    }

    /// <summary>
    /// Initialise this class. Ensures a given event description is mapped to a given SoundEvent element.
    /// </summary>
    public void Initialise(Dictionary<int, SoundEvent> eventCache)
    {
      // The cache is keyed by this hash, and GetSoundEvent(string) hashes the same way. Names that
      // are equal, or whose hashes are equal, map to one key.
      int nameHash = HashUtils.HashString(m_name);
      SoundEvent element = null;
      // An invalid description yields no element, so the name stays absent from the cache and
      // lookups for it return null.
      if (m_eventDescription.IsValid())
      {
        element = UiAudio.CreateUISoundEvent(m_eventDescription);
      }
      else
      {
      }

      if (element != null)
      {
        // Dictionary.Add throws on an existing key: a duplicate name, or a second Initialise
        // without Shutdown in between.
        eventCache.Add(nameHash, element);
      }
    }

    /// <summary>
    /// Removes the event from the given dictionary.
    /// </summary>
    public void Shutdown(Dictionary<int, SoundEvent> eventCache)
    {
      int nameHash = HashUtils.HashString(m_name);
      // Entries never cached (invalid description) are simply skipped here.
      if (eventCache.ContainsKey(nameHash))
      {
        eventCache.Remove(nameHash);
      }
    }
  }
}
