/*
 * Drives an ability indicator from an air-strike targeting controller in the elimination game
 * mode. The constructor caches the mode's properties and weapon icon, and Initialise pulls the
 * joypad layout from the owner's player options. Each Update watches for a change of targeting
 * state and, when the controller returns to idle, fires the targeting-stopped event action before
 * running the base update. Every visibility, enablement, lock-on, state, tween and recharge query
 * is answered from the controller's current TargetingState, so the indicator is hidden while idle
 * or activating.
 */
using GameDesign;
using Gameplay;
using Player;
using System;

namespace UI
{
  public class UiAbilityLogicAirStike : UiAbilityLogic
  {
    private GDOsdEliminationTargetController m_airStrikeController;
    private GameModeEliminationProperties m_eliminationProperties;
    /// <summary>
    /// Targeting state seen on the previous Update; it starts at the enum's default value, so a
    /// different state on the first frame counts as a change.
    /// </summary>
    private EliminationAirStrikeTarget.ETargetingState m_targetingStateLastFrame;
    private UnityEngine.Sprite m_cachedWeaponSprite;

    public UiAbilityLogicAirStike(UiAbilityIndicator indicator, GDOsdEliminationTargetController airStrikeController)
      : base(indicator)
    {
      m_airStrikeController = airStrikeController;
      // Outside the elimination mode the properties stay null, and the null-conditional below then
      // leaves the cached weapon sprite null.
      if (GameModeSpecificProperties.GetCurrentGameModeProperties() is GameModeEliminationProperties)
        m_eliminationProperties = GameModeSpecificProperties.GetCurrentGameModeProperties() as GameModeEliminationProperties;
      m_cachedWeaponSprite = m_eliminationProperties?.AirStrike.WeaponIcon;
    }

    public override void Initialise()
    {
      base.Initialise();
      // Each lookup returns early on null, so the persona, options and joypad layout fields are
      // set only as far as the chain resolves.
      if (!(m_airStrikeController != null))
        return;
      m_persona = m_airStrikeController.Object.Context.Owner.Persona;
      if (m_persona == null)
        return;
      m_options = m_persona.GetDAO<DAOPlayerOptions>();
      if (!(m_options != null))
        return;
      m_joypadLayout = m_options.joypadConfigurationID;
    }

    public override void Update()
    {
      EliminationAirStrikeTarget.ETargetingState targetingState = m_airStrikeController.TargetingState;
      // The last-frame state is stored only inside this block, so the stop event fires once per
      // transition into idle rather than on every idle frame.
      if (targetingState != m_targetingStateLastFrame)
      {
        if (targetingState == EliminationAirStrikeTarget.ETargetingState.eIdle)
        {
          // Copied into a local because the event action takes the context by reference.
          GDContext context = m_airStrikeController.Object.Context;
          m_eliminationProperties.EventActions.AirStrikeTargetingStopped.Execute(ref context);
        }
        m_targetingStateLastFrame = targetingState;
      }
      base.Update();
    }

    protected override bool ShouldBeVisible()
    {
      bool visible = m_airStrikeController != null && base.ShouldBeVisible();
      if (visible)
      {
        // Idle and Activating hide the indicator even when the base rules would show it; every
        // other state keeps the base result.
        switch (m_airStrikeController.TargetingState)
        {
          case EliminationAirStrikeTarget.ETargetingState.eIdle:
          case EliminationAirStrikeTarget.ETargetingState.eActivating:
            visible = false;
            break;
        }
      }
      return visible;
    }

    protected override bool GetAbilityEnabled()
    {
      bool abilityEnabled = false;
      if (m_airStrikeController != null)
      {
        // Idle and Activating fall through to false; the three targeting states, vehicle targeting
        // and the cooldown count as enabled.
        switch (m_airStrikeController.TargetingState)
        {
          case EliminationAirStrikeTarget.ETargetingState.eSeekingTarget:
          case EliminationAirStrikeTarget.ETargetingState.eLockingOn:
          case EliminationAirStrikeTarget.ETargetingState.eLockedOn:
          case EliminationAirStrikeTarget.ETargetingState.eTargetingVehicle:
          case EliminationAirStrikeTarget.ETargetingState.eCooldown:
            abilityEnabled = true;
            break;
        }
      }
      return abilityEnabled;
    }

    protected override bool AreInputConditionsFulfilled()
    {
      bool firePressed = false;
      if (m_airStrikeController != null)
        firePressed = m_airStrikeController.GetFirePressed();
      return firePressed;
    }

    protected override UiAbilityLogic.EState GetAbilityState()
    {
      UiAbilityLogic.EState eState = UiAbilityLogic.EState.Active;
      // Only the cooldown state shows as reloading; with no controller the ability reads as
      // active.
      if (m_airStrikeController != null && m_airStrikeController.TargetingState == EliminationAirStrikeTarget.ETargetingState.eCooldown)
        eState = UiAbilityLogic.EState.Reloading;
      return eState;
    }

    protected override float GetAbilityTween()
    {
      float tween = 1f;
      if (m_airStrikeController != null && m_airStrikeController.TargetingState == EliminationAirStrikeTarget.ETargetingState.eCooldown)
        tween = m_airStrikeController.TargetingStateTween;
      return tween;
    }

    protected override int GetRechargeTimeRemaining()
    {
      int rechargeTimeRemaining = 0;
      // Tween times duration, truncated toward zero: a tween of 0.45 over a 10-second state gives
      // 4.
      if (m_airStrikeController != null && m_airStrikeController.TargetingState == EliminationAirStrikeTarget.ETargetingState.eCooldown)
        rechargeTimeRemaining = (int) ((double) m_airStrikeController.TargetingStateTween * (double) m_airStrikeController.TargetingStateDuration);
      return rechargeTimeRemaining;
    }

    protected override bool IsLockedOn()
    {
      bool lockedOn = false;
      if (m_airStrikeController != null)
      {
        // Both a firm lock and a vehicle target count as locked on.
        switch (m_airStrikeController.TargetingState)
        {
          case EliminationAirStrikeTarget.ETargetingState.eLockedOn:
          case EliminationAirStrikeTarget.ETargetingState.eTargetingVehicle:
            lockedOn = true;
            break;
        }
      }
      return lockedOn;
    }

    protected override Engine.UI.UiKeyIconData GetButtonSpriteData()
    {
      GDEntrantObject owner = m_airStrikeController.Object.Context.Owner;
      // A missing owner passes a null persona to the icon lookup.
      Persona persona = owner != null ? owner.Persona : null;
      return Engine.UI.UiInputProperties.GetButtonIcon(persona, m_airStrikeController.FireButton, true);
    }

    protected override UnityEngine.Sprite GetWeaponSprite()
    {
      return m_cachedWeaponSprite;
    }
  }
}
