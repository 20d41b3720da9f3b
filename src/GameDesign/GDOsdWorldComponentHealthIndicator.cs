/*
 * Supplies the per-frame data that a floating health widget shows above a vehicle or deployable,
 * including its position, colours, health fraction, low-health and targeting highlights, name, and
 * a flattened direction to an objective. When the component is initialised, a nested strategy
 * object is picked from the concrete type of the owning object, and most visual queries are passed
 * to it. RegisterWithOSD caches the health and emote components, hooks the HP-changed event and
 * initialises the strategy, and it registers with the base class only when a health component
 * exists. UnregisterWithOSD undoes those steps under the same conditions. Negative HP changes are
 * re-raised through OnReceiveDamageDelegate.
 */
using System.Collections.Generic;
using Engine;
using UI;
using UnityEngine;

namespace GameDesign
{
  public class GDOsdWorldComponentHealthIndicator : GDOsdWorldComponent
  {
    /// <summary>
    /// Prefab for the UI widget. Its Unity instance id is returned by GetPrefabInstanceId, and that
    /// method returns -1 while no prefab is assigned.
    /// </summary>
    [SerializeField]
    private UiWorldComponentHealthIndicator m_prefab;

    /// <summary>
    /// This field and the emotes field are filled in RegisterWithOSD and set back to null in
    /// UnregisterWithOSD, so they are null outside a registration.
    /// </summary>
    private GDHealthComponent m_healthComponent;
    private GDEmotesComponent m_emotesComponent;
    /// <summary>
    /// Strategy chosen in InitialiseComponent. It stays null when the owner is neither a vehicle
    /// nor a deployable, and every getter then falls back to zero, false or null.
    /// </summary>
    private HealthComponentLogic m_logic;

    /// <summary>
    /// SetTargetObjective and SetTargetPosition keep these fields mutually exclusive: either an
    /// objective object is set, or this flag is true together with a fixed position.
    /// </summary>
    private bool m_useTargetPosition;
    private Vector3 m_targetPosition = Vector3.zero;
    private GameObject m_targetObjective;
    private GDContraptionObjectiveObject.ETeamAffiliation m_objectiveTeamAffiliation = GDContraptionObjectiveObject.ETeamAffiliation.eNone;

    public delegate void OnReceiveDamage( float hpDelta );
    /// <summary>
    /// Raised only from OnHpChanged, and only for HP decreases. Handlers receive the negative
    /// delta.
    /// </summary>
    public event OnReceiveDamage OnReceiveDamageDelegate
    {
      add { m_onReceiveDamageDelegates += value; }
      remove { m_onReceiveDamageDelegates -= value; }
    }
    private OnReceiveDamage m_onReceiveDamageDelegates = null;

    /// <summary>
    /// Returns one more than the health component's update order value, which orders this component
    /// relative to the health component.
    /// </summary>
    public override int GetUpdateOrder()
    {
      return GDHealthComponent.UpdateOrder + 1;
    }

    /// <summary>
    /// Clears any fixed position so that GetObjectiveDirection follows the live transform of the
    /// given object.
    /// </summary>
    public void SetTargetObjective( GameObject targetObjective, GDContraptionObjectiveObject.ETeamAffiliation objectiveTeamId )
    {
      m_useTargetPosition = false;
      m_targetPosition = Vector3.zero;
      m_targetObjective = targetObjective;
      m_objectiveTeamAffiliation = objectiveTeamId;
    }

    /// <summary>
    /// Nulls the objective object. Otherwise GetObjectiveDirection would still prefer that object
    /// over this fixed position.
    /// </summary>
    public void SetTargetPosition( Vector3 targetPosition, GDContraptionObjectiveObject.ETeamAffiliation objectiveTeamId )
    {
      m_targetObjective = null;
      m_useTargetPosition = true;
      m_targetPosition = targetPosition;
      m_objectiveTeamAffiliation = objectiveTeamId;
    }

    /// <summary>
    /// If the owner matches neither cast, m_logic keeps its current value. The deployable check
    /// runs second, so a deployable strategy replaces a vehicle strategy when both casts succeed.
    /// </summary>
    public override void InitialiseComponent( GDObject self )
    {
      base.InitialiseComponent( self );

      GDVehicleObject vehicle = self as GDVehicleObject;
      if ( vehicle != null )
      {
        m_logic = new HealthComponentLogicVehicle( vehicle );
      }

      GDDeployableObject deployable = self as GDDeployableObject;
      if ( deployable != null )
      {
        m_logic = new HealthComponentLogicDeployable( deployable );
      }
    }

    public override int GetPrefabInstanceId()
    {
      int instanceId = -1;
      if ( m_prefab != null )
      {
        instanceId = m_prefab.GetInstanceID();
      }
      return instanceId;
    }

    /// <summary>
    /// The new widget is linked back to this component so that it can poll the public getters
    /// below.
    /// </summary>
    public override UIWorldComponent InstantiatePrefab()
    {
      UiWorldComponentHealthIndicator indicator = GameObject.Instantiate<UiWorldComponentHealthIndicator>( m_prefab );
      if ( indicator != null )
      {
        indicator.LinkWorldObjectComponent( this );
      }

      return indicator;
    }

    /// <summary>
    /// The object is hidden once it is destroyed or no longer Active, or when the HideVehicleInUI
    /// modification is enabled. A null Modifications set counts as not hidden.
    /// </summary>
    public bool IsVisible()
    {
      bool shouldShow = false;
      if ( !m_self.IsDestroyed && m_self.Status == GDObjectStatus.Active && ( m_self.Modifications == null || !m_self.Modifications.IsEnabled( GDModification.HideVehicleInUI ) ) )
      {
        shouldShow = true;
      }
      return shouldShow;
    }

    /// <summary>
    /// Adds the strategy's offset to the cached world position. With no strategy, the raw position
    /// is returned.
    /// </summary>
    public Vector3 GetCurrentPosition()
    {
      Vector3 offset = m_logic != null ? m_logic.GetPostionOffset() : Vector3.zero;
      return m_self.CachedPosition + offset;
    }

    public Transform GetCurrentTransform()
    {
      return m_self.Transform;
    }

    /// <summary>
    /// Without a strategy, both colour getters return default Color(), which has every channel at
    /// zero.
    /// </summary>
    public Color GetIndicatorPrimaryColor()
    {
      Color color = m_logic != null ? m_logic.GetPrimaryColor() : new Color();
      return color;
    }

    public Color GetIndicatorSecondaryColor()
    {
      Color color = m_logic != null ? m_logic.GetSecondaryColor() : new Color();
      return color;
    }

    /// <summary>
    /// The health bar appears only in the Battle game archetype, and only while a health component
    /// is cached and the object is Active.
    /// </summary>
    public bool ShowHealthBar()
    {
      bool shouldShow = false;

      LevelLoadingContext context = LevelLoadingContext.Instance();
      Gameplay.EGameArchetype gameArchetype = context.GameArchetype;
      switch ( gameArchetype )
      {
        case Gameplay.EGameArchetype.Battle:
          shouldShow = true;
          break;
        default:
          break;
      }

      shouldShow = shouldShow && m_healthComponent != null && m_self.Status == GDObjectStatus.Active;
      return shouldShow;
    }

    /// <summary>
    /// Health is returned as a fraction clamped to 0..1. For example, 30 HP of 120 gives 0.25, and
    /// an overheal of 130/120 is clamped to 1.
    /// </summary>
    public float GetHealthRemaining()
    {
      float healthRemaining = 0;
      if ( m_healthComponent != null )
      {
        healthRemaining = GenericUtils.Clamp( ( m_healthComponent.CurrentHP / m_healthComponent.MaxHP ), 0f, 1f );
      }
      return healthRemaining;
    }

    public bool ShowHealthHighlight()
    {
      bool shouldShowHighlight = false;
      if ( m_logic != null )
      {
        shouldShowHighlight = m_logic.ShowHealthHighlight();
      }
      return shouldShowHighlight;
    }

    /// <summary>
    /// The comparison is inclusive, so HP exactly at LowHealthThreshold already triggers the
    /// warning.
    /// </summary>
    public bool ShowLowHealthWarning()
    {
      bool shouldShowWarning = false;
      if ( m_healthComponent != null )
      {
        shouldShowWarning = m_healthComponent.CurrentHP <= m_healthComponent.LowHealthThreshold;
      }
      return shouldShowWarning;
    }

    public bool GetEmotesPlaying()
    {
      bool isEmotePlaying = false;
      if ( m_emotesComponent != null )
      {
        isEmotePlaying = m_emotesComponent.IsPlayingEmote();
      }
      return isEmotePlaying;
    }

    public bool ShouldShowName()
    {
      return m_logic != null ? m_logic.ShowName() : false;
    }

    /// <summary>
    /// Returns null when there is no strategy or the strategy hides names. The vehicle strategy
    /// returns an empty string when its owner has no persona.
    /// </summary>
    public string GetName()
    {
      string name = null;
      if ( m_logic != null && m_logic.ShowName() )
      {
        name = m_logic.GetName();
      }
      return name;
    }

    public bool ShouldShowObjectiveIndicator()
    {
      return m_logic != null ? m_logic.ShowObjectiveIndicator() : false;
    }

    /// <summary>
    /// A live objective object takes priority. A Unity-destroyed object compares equal to null
    /// here, and with no fixed position set the result is then the zero vector.
    /// </summary>
    public Vector3 GetObjectiveDirection()
    {
      Vector3 objectiveDirection = Vector3.zero;
      if ( m_targetObjective != null )
      {
        objectiveDirection = GetObjectiveDirection( m_targetObjective.transform.position );
      }
      else if ( m_useTargetPosition )
      {
        objectiveDirection = GetObjectiveDirection( m_targetPosition );
      }
      return objectiveDirection;
    }

    /// <summary>
    /// The height difference is dropped before normalising, so the direction lies in the horizontal
    /// plane. For example, target (10,5,0) from (4,0,0) gives (6,0,0) and then (1,0,0).
    /// Vector3.Normalize returns zero for a near-zero offset.
    /// </summary>
    public Vector3 GetObjectiveDirection( Vector3 targetPosition )
    {
      Vector3 objectiveDirection = targetPosition - GetCurrentPosition();
      objectiveDirection.y = 0;
      objectiveDirection = Vector3.Normalize( objectiveDirection );
      return objectiveDirection;
    }

    public GDContraptionObjectiveObject.ETeamAffiliation GetObjectiveTeamAffiliation()
    {
      return m_objectiveTeamAffiliation;
    }

    /// <summary>
    /// Components are fetched fresh on every registration because UnregisterWithOSD nulls them.
    /// Without a health component, nothing is registered with the base class.
    /// </summary>
    protected override void RegisterWithOSD()
    {
      m_healthComponent = m_self.GetGameplayComponent<GDHealthComponent>();
      m_emotesComponent = m_self.GetGameplayComponent<GDEmotesComponent>();
      if ( m_healthComponent != null )
      {
        if ( m_logic != null )
        {
          m_healthComponent.OnHpChangedDelegate += OnHpChanged;
          m_logic.Initialise();
        }
        base.RegisterWithOSD();
      }
    }

    /// <summary>
    /// Each condition matches one in RegisterWithOSD, so the handler and the base registration are
    /// removed only when they were added.
    /// </summary>
    protected override void UnregisterWithOSD()
    {
      if ( m_logic != null && m_healthComponent != null )
      {
        m_healthComponent.OnHpChangedDelegate -= OnHpChanged;
      }
      if ( m_healthComponent != null )
      {
        base.UnregisterWithOSD();
      }
      m_healthComponent = null;
      m_emotesComponent = null;
    }

    /// <summary>
    /// Healing is filtered out. A delta of -15 reaches the subscribers, but +10 does not.
    /// </summary>
    private void OnHpChanged( float deltaHp )
    {
      if ( deltaHp < 0 && m_onReceiveDamageDelegates != null )
      {
        m_onReceiveDamageDelegates( deltaHp );
      }
    }

    /// <summary>
    /// Base strategy whose defaults hide the name, highlight and objective arrow, and return a zero
    /// offset and zero colours. Subclasses override only what differs.
    /// </summary>
    private abstract class HealthComponentLogic
    {
      public virtual void Initialise()
      {
      }
      public virtual bool ShowHealthHighlight()
      {
        return false;
      }
      public virtual bool ShowObjectiveIndicator()
      {
        return false;
      }
      public virtual Vector3 GetPostionOffset()
      {
        return Vector3.zero;
      }
      public virtual Color GetPrimaryColor()
      {
        return new Color();
      }
      public virtual Color GetSecondaryColor()
      {
        return new Color();
      }
      public virtual bool ShowName()
      {
        return false;
      }
      public virtual string GetName()
      {
        return null;
      }
      /// <summary>
      /// Falls back to TeamB when there is no local lead entrant. Otherwise it returns that
      /// entrant's team id.
      /// </summary>
      protected Gameplay.TeamManager.TeamID GetLocalTeamId()
      {
        Gameplay.TeamManager.TeamID localTeamID = Gameplay.TeamManager.TeamID.TeamB;
        GDEntrantObject localEntrant = Gameplay.EntrantSystem.Instance().LocalLeadEntrant;
        if ( localEntrant != null && localEntrant.Team.ID != localTeamID )
        {
          localTeamID = localEntrant.Team.ID;
        }
        return localTeamID;
      }
    }

    /// <summary>
    /// Strategy for vehicles. Initialise must run before the getters, because it sets the local
    /// flag, the colours and the ground offset.
    /// </summary>
    private class HealthComponentLogicVehicle : HealthComponentLogic
    {
      public HealthComponentLogicVehicle( GDVehicleObject vehicle )
      {
        m_vehicle = vehicle;
      }

      public override void Initialise()
      {
        base.Initialise();

        GDEntrantObject entrant = m_vehicle != null ? m_vehicle.Entrant : null;
        Player.Persona persona = entrant != null ? entrant.Persona : null;

        //----------------------------------------------------------------------------------
        // Check if player is local player
        //----------------------------------------------------------------------------------
        m_isLocal = false;
        // A vehicle counts as local only when its entrant is locally controlled and its persona is
        // not an NPC. This flag drives the objective arrow and the highlight.
        if ( persona != null && entrant.IsLocallyControlled && !persona.IsNPC )
        {
          m_isLocal = true;
        }

        //----------------------------------------------------------------------------------
        // Colours
        //----------------------------------------------------------------------------------
        m_primaryColor = persona != null ? persona.GetColorFromGameModeProperties() : m_primaryColor;
        // The secondary colour is the persona colour at half alpha. If there is no persona, the
        // primary colour keeps its green default.
        m_secondaryColor = m_primaryColor;
        m_secondaryColor.a = 0.5f;

        //----------------------------------------------------------------------------------
        // Other
        //----------------------------------------------------------------------------------
        UiProperties uiProperties = GameUiModule.Instance().UIProperties;
        // Read once here from the UI properties. GetPostionOffset uses it on every call.
        m_groundOffset = uiProperties.HealthbarGroundOffset;
      }

      public override bool ShowObjectiveIndicator()
      {
        return m_isLocal;
      }

      /// <summary>
      /// Local vehicles, and every vehicle in LocalDeathmatch, are always highlighted. Other
      /// vehicles are highlighted only while a local human targets them.
      /// </summary>
      public override bool ShowHealthHighlight()
      {
        bool shouldShowHighlight = false;
        if ( m_isLocal || LevelLoadingContext.Instance().GameMode == Gameplay.EGameMode.LocalDeathmatch )
        {
          shouldShowHighlight = true;
        }
        else
        {
          shouldShowHighlight = IsBeingTargeted();
        }
        return shouldShowHighlight;
      }

      /// <summary>
      /// Computes up × (groundOffset − (extents.y − center.y)) in the vehicle's own up direction.
      /// For example, an offset of 3 with extents.y 1 and center.y 0.2 gives up × 2.2.
      /// </summary>
      public override Vector3 GetPostionOffset()
      {
        return ( m_vehicle.Transform.up * m_groundOffset ) - ( m_vehicle.Transform.up * ( m_vehicle.Bounds.extents.y - m_vehicle.Bounds.center.y ) );
      }

      public override Color GetPrimaryColor()
      {
        return m_primaryColor;
      }

      public override Color GetSecondaryColor()
      {
        return m_secondaryColor;
      }

      public override bool ShowName()
      {
        return true;
      }

      public override string GetName()
      {
        // Resetting Length reuses the builder's 32-character buffer, so each call starts from an
        // empty string.
        m_stringBuilder.Length = 0;

        GDEntrantObject entrant = m_vehicle != null ? m_vehicle.Entrant : null;
        Player.Persona persona = entrant != null ? entrant.Persona : null;
        if ( persona != null )
        {
          m_stringBuilder.Append( persona.GetName() );
        }
        return m_stringBuilder.ToString();
      }

      /// <summary>
      /// Scans the objects that target this vehicle, and stops at the first one owned by a local,
      /// non-NPC entrant for which TargetedByValidWeapon passes. It always returns false for a
      /// local vehicle.
      /// </summary>
      private bool IsBeingTargeted()
      {
        bool shouldShowHighlight = false;
        if ( !m_isLocal )
        {
          TargetTrackingSubsystem targetTrackingSubsystem = TargetTrackingSubsystem.Instance();
          if ( targetTrackingSubsystem != null )
          {
            TargetTrackingSubsystem.TargetingEntry entry = targetTrackingSubsystem.GetTargetingInfo( m_vehicle );
            if ( entry != null )
            {
              var tracking = entry.Keys;
              int count = tracking.Count;
              if ( count > 0 )
              {
                var enumerator = tracking.GetEnumerator();
                while ( enumerator.MoveNext() )
                {
                  GDObject targetingVehicle = enumerator.Current;
                  GDEntrantObject targetingEntrant = targetingVehicle.Context.Owner;
                  // targeted by local player?
                  if ( targetingEntrant != null && targetingEntrant.IsLocal && !targetingEntrant.Persona.IsNPC )
                  {
                    var weaponsByEntrant = entry.Values;
                    bool hasValidWeapon = TargetedByValidWeapon( weaponsByEntrant );
                    if ( hasValidWeapon )
                    {
                      shouldShowHighlight = true;
                      break;
                    }
                  }
                }
              }
            }
          }
        }
        return shouldShowHighlight;
      }

      /// <summary>
      /// The check succeeds as soon as any weapon set in the collection contains a Primary weapon.
      /// An empty collection gives false.
      /// </summary>
      private bool TargetedByValidWeapon( Dictionary<GDEntrantObject, HashSet<GDWeaponComponent>>.ValueCollection weaponSets )
      {
        bool isValidTarget = false;
        int count = weaponSets.Count;
        if ( count > 0 )
        {
          var enumerator = weaponSets.GetEnumerator();
          while ( enumerator.MoveNext() )
          {
            HashSet<GDWeaponComponent> weapons = enumerator.Current;
            // are we using the main/rocket/primary weapon?
            bool hasPrimaryWeapon = TargetedByPrimaryWeapon( weapons );
            if ( hasPrimaryWeapon )
            {
              isValidTarget = true;
              break;
            }
          }
        }
        return isValidTarget;
      }

      private bool TargetedByPrimaryWeapon( HashSet<GDWeaponComponent> weapons )
      {
        bool isValidTarget = false;
        HashSet<GDWeaponComponent>.Enumerator enumerator = weapons.GetEnumerator();
        while ( enumerator.MoveNext() )
        {
          GDWeaponComponent weapon = enumerator.Current;
          // The result is true if any weapon in the set is of type Primary.
          if ( weapon.WeaponType == GDWeaponType.Primary )
          {
            isValidTarget = true;
          }
        }
        return isValidTarget;
      }

      private GDVehicleObject m_vehicle;
      private bool m_isLocal = false;
      private float m_groundOffset = 0.0f;
      /// <summary>
      /// These defaults remain in use when Initialise finds no persona.
      /// </summary>
      private Color m_primaryColor = Color.green;
      private Color m_secondaryColor = Color.grey;

      private System.Text.StringBuilder m_stringBuilder = new System.Text.StringBuilder( 32 );
    }

    /// <summary>
    /// Strategy for deployables. It never shows a name or an objective arrow.
    /// </summary>
    private class HealthComponentLogicDeployable : HealthComponentLogic
    {
      public HealthComponentLogicDeployable( GDDeployableObject deployable )
      {
        m_deployable = deployable;
      }

      public override void Initialise()
      {
        base.Initialise();

        GDEntrantObject entrant = m_deployable != null ? m_deployable.Context.Owner : null;
        Player.Persona persona = entrant != null ? entrant.Persona : null;

        //----------------------------------------------------------------------------------
        // Colours
        //----------------------------------------------------------------------------------
        m_primaryColor = persona != null ? persona.GetColorFromGameModeProperties() : m_primaryColor;
        // Unlike the vehicle strategy, the secondary colour keeps full alpha.
        m_secondaryColor = m_primaryColor;
      }

      public override bool ShowHealthHighlight()
      {
        return IsBeingTargeted();
      }

      public override Vector3 GetPostionOffset()
      {
        // This is a fixed world-space lift of half a unit, and it does not depend on rotation or
        // bounds.
        return new Vector3( 0, 0.5f, 0 );
      }

      public override Color GetPrimaryColor()
      {
        return m_primaryColor;
      }

      public override Color GetSecondaryColor()
      {
        return m_secondaryColor;
      }

      /// <summary>
      /// Any local, non-NPC owner among the targeting objects is enough to highlight a deployable,
      /// whatever weapon it uses.
      /// </summary>
      private bool IsBeingTargeted()
      {
        bool shouldShowHighlight = false;
        TargetTrackingSubsystem targetTrackingSubsystem = TargetTrackingSubsystem.Instance();
        if ( targetTrackingSubsystem != null )
        {
          TargetTrackingSubsystem.TargetingEntry entry = targetTrackingSubsystem.GetTargetingInfo( m_deployable );
          if ( entry != null )
          {
            var tracking = entry.Keys;
            int count = tracking.Count;
            if ( count > 0 )
            {
              var enumerator = tracking.GetEnumerator();
              while ( enumerator.MoveNext() )
              {
                GDObject targetingVehicle = enumerator.Current;
                GDEntrantObject targetingEntrant = targetingVehicle.Context.Owner;
                if ( targetingEntrant != null && targetingEntrant.IsLocal && !targetingEntrant.Persona.IsNPC )
                {
                  shouldShowHighlight = true;
                  break;
                }
              }
            }
          }
        }
        return shouldShowHighlight;
      }

      private GDDeployableObject m_deployable;
      private Color m_primaryColor = Color.green;
      private Color m_secondaryColor = Color.grey;
    }
  }
}
