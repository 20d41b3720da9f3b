/*
 * Collects general UI settings in one startup-loaded asset: team and player colours, a colour per
 * local player, a default avatar, a health bar ground offset, elimination score icons, and an icon
 * and localisation tag per tracked player action. Nested serializable classes group related
 * fields, and the outer asset exposes each group through a read-only property.
 */
using System;
using Engine;
using Engine.UI;
using GameDesign;
using UnityEngine;

namespace UI
{
  [GameAsset(FriendlyName = "UI Properties", LoadAtStartup = true)]
  public class UiProperties : ScriptableObject
  {
    [Serializable]
    public class UiColourProperties
    {
      [SerializeField]
      private Color m_friendlyTeamColor;

      [SerializeField]
      private Color m_enemyTeamColor;
      
      [SerializeField]
      private Color m_neutralColor;
      
      [SerializeField]
      private Color m_localPlayerColor;

      public Color FriendlyTeamColor
      {
        get { return this.m_friendlyTeamColor; }
      }
      public Color EnemyTeamColor
      {
        get { return this.m_enemyTeamColor; }
      }
      public Color NeutralColor
      {
        get { return this.m_neutralColor; }
      }

      public Color LocalPlayerColor
      {
        get { return this.m_localPlayerColor; }
      }
    }

    [Serializable]
    public class UiEliminationProperties
    {
      [Serializable]
      public class ScoreIcons : EnumeratedProperties<EPointsIncremements, Sprite>
      {
      }

      /// <summary>
      /// Order matters: GetScoreIcon indexes m_scoreIcons by position, so NegativeThree must stay
      /// at 0 and PositiveThree at 6.
      /// </summary>
      public enum EPointsIncremements
      {
        NegativeThree,
        NegativeTwo,
        NegativeOne,
        NoChange,
        PositiveOne,
        PositiveTwo,
        PositiveThree
      }
 
      [SerializeField]
      private ScoreIcons m_scoreIcons = new ScoreIcons();

      /// <summary>
      /// Maps a score change from -3 to 3 onto icon indices 0 to 6, in effect adding 3; any other
      /// increment returns null. For example, -1 selects index 2, the NegativeOne icon, and 4
      /// returns null.
      /// </summary>
      public Sprite GetScoreIcon(int increment)
      {
        Sprite selectedIcon =  null;
        switch (increment)
        {
        case -3:
          selectedIcon = this.m_scoreIcons[0];
          break;
        
        case -2:
          selectedIcon = this.m_scoreIcons[1];
          break;
        
        case -1:
          selectedIcon = this.m_scoreIcons[2];
          break;
        
        case 0:
          selectedIcon = this.m_scoreIcons[3];
          break;
        
        case 1:
          selectedIcon = this.m_scoreIcons[4];
          break;
        
        case 2:
          selectedIcon = this.m_scoreIcons[5];
          break;
        
        case 3:
          selectedIcon = this.m_scoreIcons[6];
          break;
        
        default:
          break;
        }

        return selectedIcon;
      }
    }

    [Serializable]
    public class PlayerActionEntry
    {
      [SerializeField]
      private Sprite m_icon;

      [SerializeField]
      private string m_loctag = string.Empty;

      public string Loctag
      {
        get { return this.m_loctag; }
      }

      public Sprite Icon
      {
        get { return this.m_icon; }
      }
    }

    /// <summary>
    /// Holds one PlayerActionEntry per ActionTrackingSystem.ActionType member.
    /// </summary>
    [Serializable]
    public class PlayerActionProperties : EnumeratedProperties<ActionTrackingSystem.ActionType, PlayerActionEntry>
    {
      /// <summary>
      /// Returns null for every index instead of constructing a PlayerActionEntry.
      /// </summary>
      protected override PlayerActionEntry CreateInstance(int enumIndex)
      {
        return null;
      }
    }

    /// <summary>
    /// Sizes m_localColors, giving one colour slot per local player.
    /// </summary>
    private const int c_maxLocalPlayerCount = 6;

    [SerializeField]
    private Sprite m_defaultPersonaAvatar;
    
    [SerializeField]
    private UiEliminationProperties m_eliminationProperties;

    [SerializeField]
    private UiProperties.UiColourProperties m_colorProperties;
    
    [SerializeField]
    private PlayerActionProperties m_playerActionProperties;

    /// <summary>
    /// Read through HealthbarGroundOffset; the 0.5 default applies only until the asset saves its
    /// own value.
    /// </summary>
    [SerializeField]
    private float m_healthbarGroundOffset = 0.5f;

    /// <summary>
    /// Created with c_maxLocalPlayerCount entries, so a fresh asset has six colours, one per local
    /// player.
    /// </summary>
    [SerializeField]
    private ColorArray m_localColors = new ColorArray(c_maxLocalPlayerCount);

    public Sprite DefaultPersonaAvatar
    {
      get { return this.m_defaultPersonaAvatar; }
    }

    public float HealthbarGroundOffset
    {
      get { return this.m_healthbarGroundOffset; }
    }

    public UiColourProperties ColorProperties
    {
      get { return this.m_colorProperties; }
    }

    public UiEliminationProperties EliminationProperties
    {
      get { return this.m_eliminationProperties; }
    }

    public ColorArray LocalColors
    {
      get { return this.m_localColors; }
    }

    public PlayerActionProperties PlayerActionPropertiesArray
    {
      get
      {
        return m_playerActionProperties;
      }
    }
  }
}
