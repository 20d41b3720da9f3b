/*
 * Holds startup-loaded assets that describe the controls settings menu and its keybinding rows,
 * each as a set of SettingsElement entries keyed by an enum. SettingsValuesElement pairs an
 * integer ID with a float value and a localisation tag for display. The array wrappers exist so
 * Unity can serialize lists of these elements. Both assets expose their data only through
 * read-only getters.
 */
using System;
using Engine;
using UnityEngine;

namespace UI
{
  /// <summary>
  /// One selectable option: the ID identifies it, a float value is stored beside it, and
  /// DisplayLocTag names the localised text to show for it.
  /// </summary>
  [Serializable]
  public class SettingsValuesElement
  {
    [SerializeField]
    private int m_id;
    [SerializeField]
    private float m_value;
    [SerializeField]
    private string m_displayLocTag = string.Empty;

    public int ID
    {
      get { return this.m_id; }
    }

    public float Value
    {
      get { return this.m_value; }
    }

    public string DisplayLocTag
    {
      get { return this.m_displayLocTag; }
    }
  }

  [Serializable]
  public class SettingsElementArray : ExtendedArray<SettingsElement>
  {
    public SettingsElementArray(int size) : 
      base (size)
    {
    }
  }

  [Serializable]
  public class SettingsValuesElementArray : ExtendedArray<SettingsValuesElement>
  {
    public SettingsValuesElementArray(int size) : 
      base (size)
    {
    }
  }

  [GameAsset(FriendlyName = "Controls Keybindings Settings Properties", LoadAtStartup = true)]
  public class ControlsKeybindingsSettingsProperties : ScriptableObject
  {
    [Serializable]
    public class ControlsKeybindingsSettings : EnumeratedProperties<EControlsKeybindingsSettings, SettingsElement>
    {
    }

    /// <summary>
    /// Each member keys one keybinding entry in ControlsKeybindingsSettings, so adding a bindable
    /// action means adding a member here.
    /// </summary>
    public enum EControlsKeybindingsSettings
    {
      Accelerate,
      Brake,
      SteerLeft,
      SteerRight,
      Ability1,
      Ability2,
      Ability3,
      Ability4,
      Emotes1,
      Emotes2,
      Emotes3,
      Emotes4
    }

    [SerializeField]
    private ControlsKeybindingsSettingsProperties.ControlsKeybindingsSettings m_ControlsKeybindingsSettings = new ControlsKeybindingsSettingsProperties.ControlsKeybindingsSettings();

    public ControlsKeybindingsSettingsProperties.ControlsKeybindingsSettings ControlsKeybindingsSettingsArray
    {
      get
      {
        return this.m_ControlsKeybindingsSettings;
      }
    }
  }

  [GameAsset(FriendlyName = "Controls Settings Properties", LoadAtStartup = true)]
  public class ControlsSettingsProperties : ScriptableObject
  {
    [Serializable]
    public class ControlsSettings : EnumeratedProperties<EControlsSettings, SettingsElement>
    {
    }

    /// <summary>
    /// Each member keys one entry in ControlsSettings, reached through ControlsSettingsArray.
    /// </summary>
    public enum EControlsSettings
    {
      Vibration,
      JoypadConfiguration,
      KeyBindings
    }

    [SerializeField]
    private ControlsSettingsProperties.ControlsSettings m_ControlsSettings = new ControlsSettingsProperties.ControlsSettings();

    public ControlsSettingsProperties.ControlsSettings ControlsSettingsArray
    {
      get
      {
        return this.m_ControlsSettings;
      }
    }
  }
}
