using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Engine.Audio;
using UnityEngine;

namespace Engine.UI
{
  /// <summary>
  /// Serialised entry pairing a lookup name with a sound parameter id. It mirrors UiAudioEvent but
  /// fills a separate parameter cache.
  /// </summary>
  [Serializable]
  public class UiAudioParameter
  {
    [SerializeField]
    private string m_name = "<UiAudioEventName>";
    [SerializeField]
    private SoundParameterId m_parameterDescription = new SoundParameterId();

    public UiAudioParameter()
    {
    }

    /// <summary>
    /// Initialise this class. Ensures a given parameter description is mapped to a given SoundParameter element.
    /// </summary>
    public void Initialise(Dictionary<int, SoundParameter> parameterCache)
    {
      // Hashed the same way as GetSoundParameter(string), so that lookups by name find this entry.
      int nameHash = HashUtils.HashString(m_name);
      SoundParameter element = null;
      // An invalid id leaves the name uncached, and lookups for it return null.
      if (m_parameterDescription.IsValid())
      {
        element = UiAudio.CreateUISoundParameter(m_parameterDescription);
      }
      else
      {
      }

      if (element != null)
      {
        // Throws if the key already exists, either from a duplicate name or from Initialise
        // running twice without Shutdown.
        parameterCache.Add(nameHash, element);
      }
    }

    /// <summary>
    /// Removes the parameter from the given dictionary.
    /// </summary>
    public void Shutdown(Dictionary<int, SoundParameter> parameterCache)
    {
      int nameHash = HashUtils.HashString(m_name);
      // Parameters that were never cached are skipped.
      if (parameterCache.ContainsKey(nameHash))
      {
        parameterCache.Remove(nameHash);
      }
    }
  }
}
