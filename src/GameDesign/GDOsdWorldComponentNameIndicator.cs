/*
 * Gathers, for a UI name tag, the data that the owner's gameplay update recomputes each frame:
 * visibility, distance to the main game camera, whether a local human is targeting the object, and
 * which pad button that targeter would press. Friendliness, lobby colour index, game mode and
 * lobby type are captured once in InitialiseComponent, which also subscribes GameplayUpdate to the
 * owner's update event. OnDestroyComponent removes that subscription. Targeters are kept across
 * frames in a list, and the most recently added one supplies the prompt. The public accessors are
 * virtual, so derived indicators can replace the constant defaults.
 */
using Engine;
using System.Collections.Generic;
using UnityEngine;

namespace GameDesign
{
  public class GDOsdWorldComponentNameIndicator : GDOsdWorldComponent
  {
    [SerializeField]
    private UI.UiWorldComponentNameIndicator m_prefab;

    /// <summary>
    /// Returned by GetNameState for the widget.
    /// </summary>
    public enum ENameState
    {
      Standard,
      Highlight,
    }

    /// <summary>
    /// These protected flags are read back through the virtual accessors at the end of the class.
    /// </summary>
    protected bool m_isLocal = false;
    protected bool m_isVisible = false;
    protected bool m_isNameVisible = false;
    protected bool m_isArrowVisible = false;
    protected bool m_beingTargeted = false;
    protected bool m_isFriendly = false;
    protected bool m_showHighlight = false;
    /// <summary>
    /// Taken from the owner's lobby DAO and exposed as GetColorIndex. It stays 0 when the owner or
    /// its persona is missing.
    /// </summary>
    protected int m_lobbyIndex = 0;
    protected float m_distanceToCamera = 0;
    protected string m_name = string.Empty;
    protected ENameState m_nameState = ENameState.Standard;
    protected GDEntrantObject m_targetingEntrant = null;
    /// <summary>
    /// BUTTON_MAX is the "no prompt" value here and in GetButtonPrompt.
    /// </summary>
    protected CommonGamePad.CommonButtons m_buttonPrompt = CommonGamePad.CommonButtons.BUTTON_MAX;
    protected Gameplay.EGameMode m_gameMode = Gameplay.EGameMode.Debug;
    protected Gameplay.ELobbyType m_lobbyType;

    public override void InitialiseComponent( GDObject self )
    {
      base.InitialiseComponent( self );

      m_distanceToCamera = 0;

      LevelLoadingContext context = LevelLoadingContext.Instance();
      GDEntrantObject localEntrant = m_self.Context.Owner;
      m_gameMode = context.GameMode;
      m_lobbyType = context.LobbyType;
      m_isFriendly = false;

      // With teams enabled, friendliness comes from the owner's team. Without teams, only the
      // object owned by the local lead entrant counts as friendly.
      if ( context.TeamsEnabled )
      {
        m_isFriendly = m_self.Context.Owner != null && m_self.Context.Owner.Team.IsFriendly();
      }
      else
      {
        GDEntrantObject activeEntrant = Gameplay.EntrantSystem.Instance().LocalLeadEntrant;
        if ( localEntrant == activeEntrant )
        {
          m_isFriendly = true;
        }
      }

      m_lobbyIndex = 0;
      if ( m_self.Context.Owner != null )
      {
        if ( m_self.Context.Owner.Persona != null )
        {
          m_lobbyIndex = m_self.Context.Owner.Persona.GetDAO<Player.DAOLobby>().LobbyIndex;
        }
      }
      
      // GameplayUpdate runs only while this subscription stands. OnDestroyComponent removes it.
      m_self.OnUpdateComponent += GameplayUpdate;
    }

    public override void OnDestroyComponent()
    {
      base.OnDestroyComponent();

      m_self.OnUpdateComponent -= GameplayUpdate;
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

    public override UI.UIWorldComponent InstantiatePrefab()
    {
      UI.UiWorldComponentNameIndicator indicator = GameObject.Instantiate<UI.UiWorldComponentNameIndicator>( m_prefab );
      if ( indicator != null )
      {
        indicator.LinkWorldObjectComponent( this );
      }

      return indicator;
    }

    /// <summary>
    /// Pairs a targeting entrant with the pad button its target-requiring weapon uses.
    /// </summary>
    private class TargetingPair
    {
      public TargetingPair( GDEntrantObject entrant, CommonGamePad.CommonButtons button )
      {
        TargetingEntrant = entrant;
        TargetingButton = button;
      }
      public GDEntrantObject TargetingEntrant = null;
      public CommonGamePad.CommonButtons TargetingButton = CommonGamePad.CommonButtons.BUTTON_MAX;
    }
    /// <summary>
    /// The pairs persist between frames in the order they were first seen. m_missingPairs is
    /// per-frame scratch holding the pairs that have not yet been seen again.
    /// </summary>
    private List<TargetingPair> m_targetingPairs = new List<TargetingPair>();
    private List<TargetingPair> m_missingPairs = new List<TargetingPair>();

    /// <summary>
    /// For example, if A targets in frame 1, the list is [A]. If A and B target in frame 2, the
    /// list is [A,B] and B's prompt is shown. If only A targets in frame 3, B remains in the
    /// missing list and is removed, so A's prompt is shown again.
    /// </summary>
    protected virtual void GameplayUpdate()
    {
      // Uses the same visibility rule as the health indicator: not destroyed, Active, and not
      // hidden by HideVehicleInUI.
      m_isVisible   = !m_self.IsDestroyed && m_self.Status == GDObjectStatus.Active && ( m_self.Modifications == null || !m_self.Modifications.IsEnabled( GDModification.HideVehicleInUI ) );
      m_distanceToCamera = 0;

      Engine.CameraManager cameraManager = Engine.CameraManager.Instance();
      if ( cameraManager != null )
      {
        Engine.CameraDirector camera = cameraManager.GetCameraDirector( Engine.CameraID.GameCamera0 );
        if ( camera != null && camera.IsEnabled )
        {
          // The distance is measured from the sampled GameCamera0 position. It stays 0 when that
          // camera is missing or disabled.
          Engine.CameraLogicData SampledCameraData = Engine.CameraLogicData.Default;
          camera.GetCurrentState( out SampledCameraData );

          Vector3 cameraPosition = SampledCameraData.Transform.Position;
          Vector3 offset = cameraPosition - m_self.CachedPosition;
          m_distanceToCamera = offset.magnitude;
        }
      }

      m_beingTargeted = false;

      //----------------------------------------------------------------------------------
      // This vehicle's owner
      //----------------------------------------------------------------------------------
      GDEntrantObject ourOwner = m_self.Context.Owner;
      Player.Persona ourPersona = ourOwner ? ourOwner.Persona : null;

      //----------------------------------------------------------------------------------
      // Check if this vehicle is being locked on
      //----------------------------------------------------------------------------------
      m_missingPairs.Clear();
      // Every known pair starts as missing. Pairs seen again this frame are taken out below, and
      // those left over are dropped.
      for ( int missingIndex = m_targetingPairs.Count, missingScan = 0; missingScan < missingIndex; ++missingScan )
      {
        m_missingPairs.Add( m_targetingPairs[ missingScan ] );
      }
      if ( ourPersona != null )
      {
        // Targeting is tracked only when this object is not owned by a local human, except in
        // LocalDeathmatch. In other cases every stored pair ends up removed.
        if ( !ourPersona.IsLocal || ourPersona.IsNPC || m_gameMode == Gameplay.EGameMode.LocalDeathmatch )
        {
          //----------------------------------------------------------------------------------
          // Singleton that holds records about who is targeting the vehicle
          //----------------------------------------------------------------------------------
          TargetTrackingSubsystem targetTrackingSubsystem = TargetTrackingSubsystem.Instance();
          if ( targetTrackingSubsystem != null )
          {
            TargetTrackingSubsystem.TargetingEntry entry = targetTrackingSubsystem.GetTargetingInfo( m_self );
            if ( entry != null )
            {
              //----------------------------------------------------------------
              // track who is targeting us and which button they use
              //----------------------------------------------------------------
              var tracking = entry.Keys;
              int count = tracking.Count;
              if ( count > 0 )
              {
                var enumerator = tracking.GetEnumerator();
                while ( enumerator.MoveNext() )
                {
                  GDEntrantObject targetingEntrant = enumerator.Current;
                  if ( targetingEntrant != null && targetingEntrant.IsLocal && !targetingEntrant.Persona.IsNPC )
                  {
                    var weaponsByEntrant = entry.Values;
                    // The Primary-weapon check decides the highlight. The prompt below is chosen
                    // separately from this entrant's own weapons.
                    bool hasValidWeapon = TargetedByValidWeapon( weaponsByEntrant );
                    if ( hasValidWeapon )
                    {
                      m_beingTargeted = true;
                    }

                    CommonGamePad.CommonButtons prompt = CommonGamePad.CommonButtons.BUTTON_MAX;
                    HashSet<GDWeaponComponent> targetingWeapons = entry[ targetingEntrant ];
                    if ( GetButtonPrompt( targetingWeapons, ref prompt ) )
                    {
                      // An entrant not yet in the missing list is new and is appended. One already
                      // listed is kept and its stored button is left unchanged.
                      int missingPairIndex = GetMissingPairIndex( targetingEntrant );
                      if ( missingPairIndex == -1 )
                      {
                        m_targetingPairs.Add( new TargetingPair( targetingEntrant, prompt ) );
                      }
                      else
                      {
                        m_missingPairs.RemoveAt( missingPairIndex );
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
      // The pairs still missing had no usable prompt this frame, so they are removed from the
      // persistent list.
      for ( int clearMissingPairIndex = m_missingPairs.Count, clearMissingPairScan = 0; clearMissingPairScan < clearMissingPairIndex; ++clearMissingPairScan )
      {
        m_targetingPairs.Remove( m_missingPairs[ clearMissingPairScan ] );
      }

      // The last element is the most recently added targeter still present.
      int pairIndex = m_targetingPairs.Count;
      if ( pairIndex > 0 )
      {
        TargetingPair pair = m_targetingPairs[ pairIndex - 1 ];
        m_targetingEntrant = pair.TargetingEntrant;
        m_buttonPrompt = pair.TargetingButton;
      }
      else
      {
        m_targetingEntrant = null;
        m_buttonPrompt = CommonGamePad.CommonButtons.BUTTON_MAX;
      }

      //----------------------------------------------------------------------------------
      // Check Game mode stuff
      //----------------------------------------------------------------------------------
      m_showHighlight = false;

      // LocalDeathmatch always highlights. Elimination also highlights every object in a local
      // lobby. Other modes need a primary-weapon lock or the local flag.
      switch ( m_gameMode )
      {
        case Gameplay.EGameMode.LocalDeathmatch:
          m_showHighlight = true;
          break;
        case Gameplay.EGameMode.Elimination:
          m_showHighlight = m_beingTargeted || m_isLocal || ( m_lobbyType == Gameplay.ELobbyType.Local );
          break;
        default:
          m_showHighlight = m_beingTargeted || m_isLocal;
          break;
      }
    }

    //----------------------------------------------------------------------------------
    // Gets the button for this weapon
    //----------------------------------------------------------------------------------
    private bool GetButtonPrompt( HashSet<GDWeaponComponent> targetingWeapons, ref CommonGamePad.CommonButtons prompt )
    {
      // The scan stops at the first weapon, in set enumeration order, that requires a target and
      // is activated by a pad-button condition. It returns true only if such a button was found.
      prompt = CommonGamePad.CommonButtons.BUTTON_MAX;
      
      if ( targetingWeapons != null )
      {
        HashSet<GDWeaponComponent>.Enumerator weaponIt = targetingWeapons.GetEnumerator();
        while ( weaponIt.MoveNext() && prompt == CommonGamePad.CommonButtons.BUTTON_MAX )
        {
          GDWeaponComponent weapon = weaponIt.Current;
          if ( weapon != null && weapon.WeaponAsset.RequireTargetToActivate )
          {
            GDConditionPadButton trigger = weapon.WeaponAsset.ActivationInput as GDConditionPadButton;
            if ( trigger != null )
            {
              prompt = trigger.Button;
            }
          }
        }
      }
      return prompt != CommonGamePad.CommonButtons.BUTTON_MAX;
    }

    /// <summary>
    /// Succeeds as soon as any weapon set in the collection holds a Primary weapon. An empty
    /// collection gives false.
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

    /// <summary>
    /// Every weapon in the set is visited. The result is true if at least one of them is Primary.
    /// </summary>
    private bool TargetedByPrimaryWeapon( HashSet<GDWeaponComponent> weapons )
    {
      bool isValidTarget = false;
      HashSet<GDWeaponComponent>.Enumerator enumerator = weapons.GetEnumerator();
      while ( enumerator.MoveNext() )
      {
        GDWeaponComponent weapon = enumerator.Current;
        if ( weapon.WeaponType == GDWeaponType.Primary )
        {
          isValidTarget = true;
        }
      }
      return isValidTarget;
    }

    /// <summary>
    /// Linear search by entrant reference. It returns -1 when the entrant is not among the pairs
    /// still missing this frame.
    /// </summary>
    private int GetMissingPairIndex( GDEntrantObject targetingEntrant )
    {
      int missingPairIndex = -1;
      for ( int missingIndex = m_missingPairs.Count, missingScan = 0; missingScan < missingIndex; ++missingScan )
      {
        if ( m_missingPairs[ missingScan ].TargetingEntrant == targetingEntrant )
        {
          missingPairIndex = missingScan;
          break;
        }
      }
      return missingPairIndex;
    }

    //----------------------------------------------------------------------------------
    // Accessors
    //----------------------------------------------------------------------------------
    public virtual bool IsVisible() { return m_isVisible; }
    public virtual float GetDistanceToCamera() { return m_distanceToCamera; }
    public virtual bool IsArrowVisible() { return m_isArrowVisible; }
    public virtual bool IsNameVisible() { return m_isNameVisible; }
    public virtual ENameState GetNameState() { return m_nameState; }
    public virtual bool ShowArrowHighLight() { return m_showHighlight; }
    public virtual bool IsFriendly() { return m_isFriendly; }
    public virtual Vector3 GetCurrentPosition() { return m_self.Transform.localPosition; }
    public virtual int GetColorIndex() { return m_lobbyIndex; }
    public virtual string GetName() { return string.Empty; }
    /// <summary>
    /// The position, progress and turret accessors return constant defaults at this level: false or
    /// 0.
    /// </summary>
    public virtual bool ShowPositionInfo()
    {
      bool shouldShow = false;
      return shouldShow;
    }
    public virtual int GetRacingPosition() { return 0; }
    public virtual float GetCurrentProgress() { return 0; }
    /// <summary>
    /// Returns BUTTON_MAX while no local targeter with a usable button is recorded.
    /// </summary>
    public virtual CommonGamePad.CommonButtons GetTargetedButtonPrompt() { return m_buttonPrompt; }
    public virtual GDEntrantObject GetTargetingEntrant() { return m_targetingEntrant; }
    public virtual bool IsTurretBuffActive() { return false; }
    public virtual bool IsTurretActive() { return false; }
  }
}
