/*
 * Class-level attribute holding a group's display settings: a colour, plus flags that default to
 * logging on and hierarchy indicator, timestamp and property layout off. Its constructor registers
 * the given type with DebugEntryManager, which in .NET happens only when the attribute is
 * instantiated through reflection, not when the class loads.
 */
namespace Engine {
  using System;
  using UnityEngine;

  [AttributeUsage(AttributeTargets.Class)]
  public class DebugLogOptions : Attribute {

    public DebugLogOptions(int color, System.Type type) {
      this.FriendlyColor = ColorUtils.MakeColorRGB(color);
      this.ShowLog = DebugEntryManager.ShowLogMode.On;
      this.ShowHierarchyIndicator = false;
      this.ShowTimeStamp = false;
      this.ShowPropertyLayout = false;

      DebugEntryManager.Instance().Register(type);
    }

    /// <summary>
    /// Takes the colour as an enum value (DebugLogType, DebugFilterType, DebugManager_Log.EEntry...)
    /// whose number is the 0xRRGGBB colour.
    /// </summary>
    public DebugLogOptions(object color, System.Type type)
      : this(System.Convert.ToInt32(color), type) {
    }

    public Color FriendlyColor {
      get;
      set;
    }

    public DebugEntryManager.ShowLogMode ShowLog {
      get;
      set;
    }

    public bool ShowHierarchyIndicator {
      get;
      set;
    }

    public bool ShowTimeStamp {
      get;
      set;
    }

    public bool ShowPropertyLayout {
      get;
      set;
    }
  }
}
