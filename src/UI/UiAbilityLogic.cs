/*
 * Drives one ability indicator each frame from gameplay state. UiAbilityLogic.Update reads
 * visibility, state, a 0 to 1 tween, recharge time, lock-on, buff, debuff and notification state
 * through virtual hooks with neutral defaults. It then pushes them into the indicator's fills,
 * text, particle effects and animator parameters. UiAbilityLogicWeapon fills those hooks from a
 * weapon component and the GDOsdAbilityIndicator interface. UiAbilityLogicStandardCooldown adds
 * cooldown-based state, including a three-charge mode whose fills are set after the base pass.
 * Initialise must run before the first Update so that persona, options and icons are in place.
 */
using Engine;
using Engine.UI;
using Player;
using GameDesign;
using System.Collections.Generic;
using UnityEngine;
using System.Text;

namespace UI
{
public abstract class UiAbilityLogic
{
    /// <summary>
    /// Active drives the ammo fill and Reloading the recharge fill; Mixed leaves both fills to the
    /// subclass.
    /// </summary>
    protected enum EState
    {
        Active = 0,
        Reloading,
        Mixed,
    }

    protected UiAbilityIndicator m_indicator;
	protected bool               m_visible = true;
    protected GDWeaponComponent  m_weaponComponent;
    /// <summary>
    /// A value of -1 means nothing is cached, so the next value compared against it is always
    /// written.
    /// </summary>
    protected int                m_cachedRechargeTimeRemaining = -1;
    protected int                m_cachedNotificationCount = -1;
    /// <summary>
    /// Layer last applied to the buff effect hierarchy. Starting at the OSD layer means the
    /// hierarchy is relayered only once the target layer differs from it.
    /// </summary>
    protected int				 m_cachedBuffLayer = GDConstants.OsdLayer;
	protected int				 m_cachedDebuffLayer = GDConstants.OsdLayer;
	protected GDWeaponType		 m_cachedWeaponType;
    /// <summary>
    /// Stays false until the animator reports isInitialized; until then Update retries
    /// InitialiseStateAnimator every frame.
    /// </summary>
    private bool m_animatorInitialised = false;
	/// <summary>
	/// State from the previous Update, used to spot the Reloading-to-Active transition.
	/// </summary>
	private EState               m_previousState = EState.Active;
	/// <summary>
	/// Reused list filled by GetComponentsInChildren when relayering the buff and debuff effects.
	/// </summary>
	protected List<Transform> 	 m_gameObjectCache = new List<Transform>();
	private StringBuilder m_commonStringBuilder = new StringBuilder(32);
    protected Persona m_persona;
    protected DAOPlayerOptions m_options;
    /// <summary>
    /// Joypad configuration used for the current button icon; it stays -1 when no player options
    /// were found.
    /// </summary>
    protected int m_joypadLayout = -1;
    /// <summary>
    /// Input provider seen at the last button icon refresh; a different provider triggers a
    /// refresh.
    /// </summary>
    private InputProvider m_inputProviderLastFrame;

    public UiAbilityLogic(UiAbilityIndicator indicator)
	{ 
		m_indicator = indicator;
		m_cachedWeaponType = m_indicator.WeaponType;
    }

    /// <summary>
    /// Parameter and trigger names on the indicator's state animator. c_multiCharge holds one
    /// trigger per charge count from 1 to 3, indexed by the count minus one.
    /// </summary>
    static protected class AnimationParameters
    {
        public const string c_initialised = "Initialised";
        public const string c_visible = "Visible";
        public const string c_enabled = "Enabled";
        public const string c_notificationActive = "NotificationVisible";
        public const string c_airStrikeLockon = "AirStrikeLockedOn";
		public const string c_standardCharge = "StandardCharge";
		public const string c_megaCharged = "MegaCharged";
        public const string c_pressed = "InputConditionsFulfilled";
        public const string c_cooldownActive = "CooldownActive";
        public static readonly string[] c_multiCharge = new string[] {"MultiCharge0", "MultiCharge1", "MultiCharge2"};
    }


    public bool IsVisible
	{
		get { return m_visible; }
		set { m_visible = value; }
	}

	/// <summary>
	/// Resets caches and state, then sets the button and ability icons and shows exactly one of the
	/// two cooldown widget sets. Persona and options are looked up through the weapon's owner only
	/// when m_weaponComponent is set, which UiAbilityLogicWeapon does in its constructor.
	/// </summary>
	virtual public void Initialise()
	{ 
		m_visible = ShouldBeVisible();
		m_previousState = EState.Active;

        m_cachedNotificationCount = -1;
		m_cachedRechargeTimeRemaining = -1;

        if (m_weaponComponent != null)
        {
            m_persona = m_weaponComponent.Object.Context.Owner.Persona;
            if (m_persona != null)
            {
                m_options = m_persona.GetDAO<DAOPlayerOptions>();
                if (m_options != null)
                {
                    m_joypadLayout = m_options.joypadConfigurationID;
                }
            }
        }
        // Runs after the persona lookup because a missing or NPC persona gets no button icon.
        RefreshButtonIcon();

        Sprite abilitySprite = GetWeaponSprite();
        m_indicator.AbilityIcon._SetActive(abilitySprite != null);
        m_indicator.AbilityIcon.sprite = abilitySprite;

        bool usesTriStateCooldown = GetUsesTriStateCooldown();
        m_indicator.StandardCooldownObjects.SetActive(!usesTriStateCooldown);
        m_indicator.MultiChargeCooldownObjects.SetActive(usesTriStateCooldown);
    }

	virtual public void Shutdown(GDWeaponComponent weaponComponent){}

	/// <summary>
	/// Animator bools are written only when they differ from the animator's current value. While
	/// the indicator is hidden only the Visible flag is updated, so fills, text and effects keep
	/// their last values.
	/// </summary>
	virtual public void Update()
	{
		if (!m_animatorInitialised)
		{
			InitialiseStateAnimator();
		}

		m_visible = ShouldBeVisible();

        SetAnimationParameter(AnimationParameters.c_visible, m_visible);
		
		if (m_visible)
		{
			float tween = 0.0f;
            // m_persona is non-null whenever m_options is, because options are only read from a
            // persona in Initialise.
            if ((m_options != null) && ((m_joypadLayout != m_options.joypadConfigurationID) || (m_persona.LastInput != m_inputProviderLastFrame)))
            {
                RefreshButtonIcon();
                m_joypadLayout = m_options.joypadConfigurationID;
                m_inputProviderLastFrame = m_persona.LastInput;
            }

            tween = GetAbilityTween();

			EState currentState = GetAbilityState();

			switch(currentState)
			{
			// For non-mega weapons with recharge active, StandardCharge fires on the first Active
			// frame after Reloading. Both widget sets get the same values even though only one is
			// shown. Smoothing is forced while recharge is inactive.
			case EState.Active:
				SetAnimationParameter(AnimationParameters.c_cooldownActive, false);
				if(m_indicator.WeaponType == GDWeaponType.Mega)
				{
					SetAnimationParameter(AnimationParameters.c_megaCharged, true);
				}
                if ((m_previousState == EState.Reloading) && (m_indicator.WeaponType != GDWeaponType.Mega) && GetRechargeActive())
                {
                    SetAnimationTrigger(AnimationParameters.c_standardCharge);
                }
                bool withSmoothing = AmmoSmoothingEnabled();
                bool forceSmoothing = !GetRechargeActive();
                m_indicator.StandardCooldownObjects.SetAmmoTween(tween, withSmoothing, forceSmoothing);
                m_indicator.MultiChargeCooldownObjects.SetAmmoTween(tween, withSmoothing, forceSmoothing);
                m_indicator.StandardCooldownObjects.SetRechargeTween(0.0f);
                m_indicator.MultiChargeCooldownObjects.SetRechargeTween(0.0f);
            break;
			// The ammo fill snaps to zero. The recharge fill shows the tween and is hidden through
			// its alpha when recharge is inactive.
			case EState.Reloading:
				SetAnimationParameter(AnimationParameters.c_cooldownActive, true);
				if (m_indicator.WeaponType == GDWeaponType.Mega)
				{
					SetAnimationParameter(AnimationParameters.c_megaCharged, false);
				}
				m_indicator.StandardCooldownObjects.SetAmmoTween(0.0f, false, false);
                m_indicator.MultiChargeCooldownObjects.SetAmmoTween(0.0f, false, false);
                bool rechargeActive = GetRechargeActive();
                m_indicator.StandardCooldownObjects.SetRechargeActive(rechargeActive);
                m_indicator.StandardCooldownObjects.SetRechargeTween(tween);
                m_indicator.MultiChargeCooldownObjects.SetRechargeActive(rechargeActive);
                m_indicator.MultiChargeCooldownObjects.SetRechargeTween(tween);
                break;
            // Handled by subclasses after base.Update, as UiAbilityLogicStandardCooldown does.
            case EState.Mixed:
			break;
			default:
				break;
			}

			m_previousState = currentState;
	
			// The text is rewritten only when the whole-second value changes, and it is cleared on
			// every frame where the value is 0 or less. With the standard cooldown, a timer of 2.4
			// shows 3 and changes to 2 once the timer drops below 2.
			if(m_indicator.Text != null)
			{	
                int rechargeTimeRemaining = GetRechargeTimeRemaining();
                if (rechargeTimeRemaining > 0)
                {
                    if(rechargeTimeRemaining != m_cachedRechargeTimeRemaining)
                    {
                        m_commonStringBuilder.Length = 0;
                        m_commonStringBuilder.Concat(rechargeTimeRemaining); 
                        m_indicator.Text.text = m_commonStringBuilder.ToString();
                        m_cachedRechargeTimeRemaining = rechargeTimeRemaining;
                    }
                }
                else
                {
                    m_indicator.Text.text = string.Empty;
                }
			}


            bool lockedOn = IsLockedOn();
            SetAnimationParameter(AnimationParameters.c_airStrikeLockon, lockedOn);

			// Handled only while the effect's object is active. Play or Stop is called only when
			// the playing state differs from the buffed state.
			if(m_indicator.BuffAnimator != null && m_indicator.BuffAnimator.gameObject.activeSelf)
			{
				bool buffed = IsBuffed();
				if(m_indicator.BuffAnimator.IsPlaying != buffed)
				{
					if(buffed)
					{
						m_indicator.BuffAnimator.Play();
					}
					else
					{
						m_indicator.BuffAnimator.Stop();
					}
				}

				// While buffed, the effect and all its children move to the hidden layer when the
				// car-select page is open and back to the OSD layer otherwise. The cached layer
				// limits this to frames where the target layer changes.
				if(buffed)
				{
					int appliedLayer = GDConstants.OsdLayer;
					if(Engine.UI.OverlaySystem.Instance().IsPageOpen(OP_CarSelect.c_pageId))
					{
						appliedLayer = GDConstants.HiddenObjectsLayer;
					}

					if(m_cachedBuffLayer != appliedLayer)
					{
                        m_gameObjectCache.Clear();
                        m_indicator.BuffAnimator.transform.GetComponentsInChildren<Transform>(m_gameObjectCache);
						m_indicator.BuffAnimator.gameObject.layer = appliedLayer;

						int count = m_gameObjectCache.Count;
                        for (int i = 0; i < count; ++i)
						{
							m_gameObjectCache[i].gameObject.layer = appliedLayer;
						}

						m_cachedBuffLayer = appliedLayer;
					}
				}
			}

			// Same handling as the buff effect, with its own cached layer.
			if(m_indicator.DebuffAnimator != null && m_indicator.DebuffAnimator.gameObject.activeSelf)
			{
				bool debuffed = IsDebuffed();
				if(m_indicator.DebuffAnimator.IsPlaying != debuffed)
				{
					if(debuffed)
					{
						m_indicator.DebuffAnimator.Play();
					}
					else
					{
						m_indicator.DebuffAnimator.Stop();
					}
				}

				if(debuffed)
				{
					int appliedLayer = GDConstants.OsdLayer;
					if(Engine.UI.OverlaySystem.Instance().IsPageOpen(OP_CarSelect.c_pageId))
					{
						appliedLayer = GDConstants.HiddenObjectsLayer;
					}

					if(m_cachedDebuffLayer != appliedLayer)
					{
                        m_gameObjectCache.Clear();
                        m_indicator.DebuffAnimator.transform.GetComponentsInChildren<Transform>(m_gameObjectCache);
						m_indicator.DebuffAnimator.gameObject.layer = appliedLayer;

						int count = m_gameObjectCache.Count;
						for (int i = 0; i < count; ++i)
						{
							m_gameObjectCache[i].gameObject.layer = appliedLayer;
						}

						m_cachedDebuffLayer = appliedLayer;
					}
				}
			}


            // The count text is rewritten only when the count changes. Resetting the cache to -1
            // when no notification is needed makes the next count show even if it equals the old
            // one.
            int notificationCount = 0;
            bool notificationRequired = IsNotificationRequired(tween, ref notificationCount);

            if (m_indicator.NotificationText != null)
            {
                if (notificationRequired)
                {
                    if(m_cachedNotificationCount != notificationCount)
                    {
                        m_indicator.NotificationText.text = notificationCount.ToString();
	                    m_cachedNotificationCount = notificationCount;
                    }
                }
                else
                {
	                m_cachedNotificationCount = -1;
                    m_indicator.NotificationText.text = string.Empty;
                }
            }
			SetAnimationParameter(AnimationParameters.c_notificationActive, notificationRequired);

            bool enabled = GetAbilityEnabled();
            SetAnimationParameter(AnimationParameters.c_enabled, enabled);

            bool inputPressed = AreInputConditionsFulfilled();
            SetAnimationParameter(AnimationParameters.c_pressed, inputPressed);
		}

    }

    /// <summary>
    /// Virtual hooks with neutral defaults: visible, enabled, not pressed, Active with a tween of
    /// 0, recharge active, no time left, no lock-on or effects, no notification, no icons,
    /// single-set cooldown and smoothing on.
    /// </summary>
    virtual protected bool ShouldBeVisible()
    {
		bool visible = true;

        return visible;
    }

    virtual protected bool GetAbilityEnabled()
    {
        return true;
    }

    virtual protected bool AreInputConditionsFulfilled()
    {
        return false;
    }

    virtual protected EState GetAbilityState()
    {
        return EState.Active;
    }

    virtual protected float GetAbilityTween()
	{
        return 0.0f;
	}

    virtual protected bool GetRechargeActive()
    {
        return true;
    }
    virtual protected int GetRechargeTimeRemaining()
    {
        return 0;
    }

    virtual protected bool IsLockedOn()
    {
        return false;
    }
    virtual protected bool IsBuffed()
    {
        return false;
    }
    virtual protected bool IsDebuffed()
    {
        return false;
    }
    virtual protected bool IsNotificationRequired(float currentCharge, ref int notificationCount)
	{
        notificationCount = 0;
        return false;
    }

    virtual protected UiKeyIconData GetButtonSpriteData()
    {
        return null;
    }

    virtual protected Sprite GetWeaponSprite()
    {
        return null;
    }

    virtual protected bool GetUsesTriStateCooldown()
    {
        return false;
    }

    virtual protected bool AmmoSmoothingEnabled()
    {
        return true;
    }

    virtual protected GDWeaponComponent GetWeaponComponent()
    {
        return null;
    }

    //-------------------------------------------------------------------------
    private void RefreshButtonIcon()
    {
        // A missing or NPC persona gets no key data, so the button icon is hidden and its text
        // cleared.
        UiKeyIconData keyIconData = null;
        if (m_persona != null && !m_persona.IsNPC)
        {
            keyIconData = GetButtonSpriteData();
        }

        Sprite buttonSprite = null;
        string buttonString = string.Empty;
        if (keyIconData != null)
        {
            buttonSprite = keyIconData.IconSprite;
            buttonString = keyIconData.ButtonString;
        }

        m_indicator.ButtonIcon._SetActive(buttonSprite != null);
        m_indicator.ButtonIcon.sprite = buttonSprite;
        m_indicator.ButtonIconText.text = buttonString;
    }

    //-------------------------------------------------------------------------
    private void InitialiseStateAnimator()
	{
		// Seeds key animator bools with SetBool and marks the animator ready. When the animator is
		// absent or not initialised, the flag stays false and this runs again next frame. Playing
		// effects are stopped each time this runs, and Update restarts them only while buffed or
		// debuffed.
		if (m_indicator.StateAnimator != null && m_indicator.StateAnimator.isInitialized)
		{
            m_indicator.StateAnimator.SetBool(AnimationParameters.c_notificationActive, false);
            m_indicator.StateAnimator.SetBool(AnimationParameters.c_enabled, GetAbilityEnabled());
			m_indicator.StateAnimator.SetBool(AnimationParameters.c_visible, ShouldBeVisible());
			m_indicator.StateAnimator.SetBool(AnimationParameters.c_airStrikeLockon, IsLockedOn());

			m_animatorInitialised = true;
		}

		if(m_indicator.BuffAnimator != null && m_indicator.BuffAnimator.gameObject.activeSelf 
		   && m_indicator.BuffAnimator.IsPlaying)
		{
			m_indicator.BuffAnimator.Stop();
		}
		if(m_indicator.DebuffAnimator != null && m_indicator.DebuffAnimator.gameObject.activeSelf
		   && m_indicator.DebuffAnimator.IsPlaying)
		{
			m_indicator.DebuffAnimator.Stop();
		}
	}

	/// <summary>
	/// Reads the current bool and writes only on change; a missing or uninitialised animator is
	/// ignored.
	/// </summary>
	protected void SetAnimationParameter(string parameter, bool value)
	{
		if (m_indicator.StateAnimator != null && m_indicator.StateAnimator.isInitialized 
		    && m_indicator.StateAnimator.GetBool(parameter) != value)
		{
			m_indicator.StateAnimator.SetBool(parameter, value);
		}
	}

    /// <summary>
    /// Sets the trigger whenever the animator is ready, since a trigger has no stored value to
    /// compare against.
    /// </summary>
    protected void SetAnimationTrigger(string triggerName)
    {
        if (m_indicator.StateAnimator != null && m_indicator.StateAnimator.isInitialized)
        {
            m_indicator.StateAnimator.SetTrigger(triggerName);
        }
    }
}

/// <summary>
/// Fills the hooks from the weapon component of this indicator's weapon type, which the constructor
/// fetches once from the interface.
/// </summary>
public abstract class UiAbilityLogicWeapon : UiAbilityLogic
{
    protected GDOsdAbilityIndicator m_abilityInterface;
    protected GDDeployable			m_ownedDeployablesToCount;
    /// <summary>
    /// Replaced by the level's game mode in Initialise.
    /// </summary>
    protected Gameplay.EGameMode	m_cachedGameMode = Gameplay.EGameMode.Debug;

    public UiAbilityLogicWeapon(UiAbilityIndicator indicator, GDOsdAbilityIndicator abilityInterface) : base(indicator)
    {
        m_indicator = indicator;
        m_abilityInterface = abilityInterface;
        m_weaponComponent = abilityInterface.GetWeaponComponent(m_cachedWeaponType);
    }

    override public void Initialise()
    { 
        base.Initialise();

        // When a deployable type is configured, IsNotificationRequired shows the count of owned
        // deployables of that type.
        m_ownedDeployablesToCount = null;
        if(m_weaponComponent != null && m_weaponComponent.UiProperties != null)
        {
			m_ownedDeployablesToCount = m_weaponComponent.UiProperties.OwnedDeployableToCount;
        }

        m_cachedGameMode = LevelLoadingContext.Instance().GameMode;
    }

    /// <summary>
    /// In the tutorial battle before the QuitOrContinue stage, every weapon type follows
    /// IsWeaponEnabled. Elsewhere only mega and game-mode-specific weapons follow it, and the rest
    /// stay visible, as does everything past that tutorial stage.
    /// </summary>
    override protected bool ShouldBeVisible()
    {
        bool visible = base.ShouldBeVisible();
        if(visible)
        {
	        if(m_cachedGameMode == Gameplay.EGameMode.TutorialBattle)
	        {
		        Tutorials.TutorialModule.ETutorialStage tuteStage = Tutorials.TutorialModule.Instance().GetCurrentTutorialStageId();
		        if(tuteStage < Tutorials.TutorialModule.ETutorialStage.QuitOrContinue)
		        {
			        visible = m_abilityInterface.IsWeaponEnabled(m_indicator.WeaponType);
		        }
	        }
			else if(m_cachedWeaponType == GDWeaponType.Mega || m_cachedWeaponType == GDWeaponType.GameModeSpecific)
	        {
	        	visible = m_abilityInterface.IsWeaponEnabled(m_cachedWeaponType);
	        }
        }

        return visible;
    }

    /// <summary>
    /// Enabled unless activatability is one of the four listed cannot-activate reasons; any other
    /// value counts as enabled. Without a weapon component the ability is disabled.
    /// </summary>
    override protected bool GetAbilityEnabled()
    {
        bool abilityEnabled = false;
        if (base.GetAbilityEnabled() && m_weaponComponent != null)
        {
            GDWeaponComponent.EActivatability activatability = m_weaponComponent.Activatability;
            abilityEnabled = (activatability != GDWeaponComponent.EActivatability.CantActivateInvalidConditions
            && activatability != GDWeaponComponent.EActivatability.CantActivateAbilitiesDisabled 
            && activatability != GDWeaponComponent.EActivatability.CantActivateOwnerDisabled 
			&& activatability != GDWeaponComponent.EActivatability.CantActivateNoTarget);
        }
        return abilityEnabled;
    }

    override protected bool AreInputConditionsFulfilled()
    {
        bool inputConditionsFulfilled = false;
        if (m_weaponComponent != null)
        {
            inputConditionsFulfilled = m_weaponComponent.InputConditionsFulfilled;
        }
        return inputConditionsFulfilled;
    }

    override protected bool IsBuffed()
    {
        return m_abilityInterface.IsBuffed(m_cachedWeaponType);
    }

    override protected bool IsDebuffed()
    {
        return m_abilityInterface.IsDebuffed(m_cachedWeaponType);
    }

    /// <summary>
    /// The interface is asked only when fully charged (tween of at least 1). If that yields false
    /// and a deployable type is set, the notification shows the owned count, even when that count
    /// is zero.
    /// </summary>
    override protected bool IsNotificationRequired(float currentCharge, ref int notificationCount)
    {
		var ret = (currentCharge >= 1.0f
			&& m_abilityInterface.IsNotificationRequired(m_cachedWeaponType, ref notificationCount));

		if (!ret && m_ownedDeployablesToCount != null)
		{
			ret = true;
            notificationCount = m_abilityInterface.CountOwnedObjectsOfType(m_ownedDeployablesToCount);
        }
        return ret;
    }

    /// <summary>
    /// Button data comes from the weapon component's input binding, or is null when there is no
    /// weapon component.
    /// </summary>
    override protected UiKeyIconData GetButtonSpriteData()
    {
        UiKeyIconData keyData = null;
        if (m_weaponComponent != null)
        {
            keyData = UiInputHelper.GetButtonSprite(m_weaponComponent);
        }
        return keyData;
    }

    /// <summary>
    /// Null when there is no weapon component or UI properties, which hides the ability icon in
    /// Initialise.
    /// </summary>
    override protected Sprite GetWeaponSprite()
    {
        Sprite weaponSprite = null;
        if (m_weaponComponent != null && m_weaponComponent.UiProperties != null)
        {
            weaponSprite = m_weaponComponent.UiProperties.OsdSprite;
        }
        return weaponSprite;
    }
}

/// <summary>
/// Logic for GDCooldownStandardInstance cooldowns. An asset with more than one charge switches to
/// MultiCharge, which this class draws as exactly three charges on the tri-state widget set.
/// </summary>
public class UiAbilityLogicStandardCooldown : UiAbilityLogicWeapon
{
    private enum ECooldownType
    {
        Standard = 0,
        MultiCharge
    }

    private ECooldownType m_cooldownType;
    private GDCooldownStandardInstance m_cachedStandardCooldownInstance = null;
    private GDCooldownStandard m_cachedStandardCooldownAsset = null;
    /// <summary>
    /// Charge count from the previous UpdateMixedState. Starting at 3 means no charge trigger fires
    /// on the first frame.
    /// </summary>
    private int m_chargesLastFrame = 3;

    public UiAbilityLogicStandardCooldown(UiAbilityIndicator indicator, GDOsdAbilityIndicator abilityInterface) : base(indicator, abilityInterface)
    {
        m_cooldownType = ECooldownType.Standard;

        m_cachedStandardCooldownInstance = GetStandardCooldownInstance();
        if (m_cachedStandardCooldownInstance != null)
        {
            m_cachedStandardCooldownAsset = m_cachedStandardCooldownInstance.CooldownAsset as GDCooldownStandard;

            if(m_cachedStandardCooldownAsset != null && m_cachedStandardCooldownAsset.Charges > 1)
            {
                m_cooldownType = ECooldownType.MultiCharge;
            }
        }
    }

    /// <summary>
    /// In MultiCharge, GetAbilityState returns Mixed and the base switch leaves the fills alone, so
    /// they are set here after the base pass.
    /// </summary>
    override public void Update()
    {
        base.Update();

        if (m_abilityInterface != null && m_visible)
        {
            EState abilityState = GetAbilityState();
            if (abilityState == EState.Mixed)
            {
                UpdateMixedState();
            }
        }
    }

    /// <summary>
    /// MultiCharge is always Mixed. Standard is Active only when the instance reports ready, and
    /// Reloading otherwise, including when no instance was found.
    /// </summary>
    override protected EState GetAbilityState()
    {
        EState state = EState.Reloading;
        switch (m_cooldownType)
        {
            case ECooldownType.MultiCharge:
                state = EState.Mixed;
                break;
            case ECooldownType.Standard:
                if (m_cachedStandardCooldownInstance != null && m_cachedStandardCooldownInstance.IsReady())
                {
                    state = EState.Active;
                }
                break;
        }
        return state;
    }

    /// <summary>
    /// Returns 1 when ready or when the instance or asset is missing, and otherwise 1 minus timer
    /// over duration times charges. With duration 4 and timer 3 in Standard, the result is 1 - 3/4
    /// = 0.25. A total of zero or less gives 0.
    /// </summary>
    override protected float GetAbilityTween()
    {
        float tween = 1.0f;
        if (m_cachedStandardCooldownInstance != null && !m_cachedStandardCooldownInstance.IsReady() && m_cachedStandardCooldownAsset != null)
        {
            float duration = m_cachedStandardCooldownInstance.CooldownDuration;
            float currentTimer = m_cachedStandardCooldownInstance.CurrentTimer;
            int charges = (m_cooldownType == ECooldownType.MultiCharge) ? 3 : 1;

            float totalDuration = duration * charges;
            if (totalDuration > 0)
            {
                tween = 1.0f - ((currentTimer) / totalDuration);
            }
            else
            {
                tween = 0.0f;
            }
        }
        return tween;
    }

    /// <summary>
    /// Truncated timer plus one, so 2.4 gives 3 and 0.3 gives 1. Mega weapons and ready cooldowns
    /// return 0, and in MultiCharge a value is returned only when no charge is left.
    /// </summary>
    override protected int GetRechargeTimeRemaining()
    {
        int value = 0; 
        if (m_indicator.WeaponType != GDWeaponType.Mega && m_cachedStandardCooldownInstance != null && !(m_cachedStandardCooldownInstance.IsReady()))
        {
            int charges = m_cachedStandardCooldownInstance.AvailableCharges;
            float currentTimer = m_cachedStandardCooldownInstance.CurrentTimer;

            if(m_cooldownType == ECooldownType.MultiCharge)
            {
                if (charges <= 0)
                {
                    value = ((int)currentTimer) + 1;
                }
            }
            else
            {
                value = ((int)currentTimer) + 1;
            }
        }
        return value;
    }

    override protected bool GetUsesTriStateCooldown()
    {
        return m_cooldownType == ECooldownType.MultiCharge;
    }

    /// <summary>
    /// Looks the weapon up again by the indicator's type; a cooldown of any other type casts to
    /// null.
    /// </summary>
    private GDCooldownStandardInstance GetStandardCooldownInstance()
    {
        GDWeaponComponent wpn = m_abilityInterface.GetWeaponComponent(m_indicator.WeaponType);

        return wpn == null ? null : wpn.Cooldown as GDCooldownStandardInstance;
    }

    /// <summary>
    /// Fires the MultiCharge trigger for the new count when charges rise, clamped to index 0 to 2.
    /// On any change it sets CooldownActive to whether no charge remains. The charge fraction goes
    /// to the ammo fill and the continuous progress to the recharge fill.
    /// </summary>
    private void UpdateMixedState()
    {
        float ammoTween = 0;
        float rechargeTween = 0;
        if (m_cachedStandardCooldownInstance != null 
            && m_cachedStandardCooldownAsset != null)
        {
			float duration = m_cachedStandardCooldownInstance.CooldownDuration;
            int availableCharges = m_cachedStandardCooldownInstance.AvailableCharges;

            if(availableCharges > m_chargesLastFrame)
            {
                int chargeIndex = Engine.GenericUtils.Clamp(availableCharges - 1, 0, 2);
                SetAnimationTrigger(AnimationParameters.c_multiCharge[chargeIndex]);
            }


            if (m_chargesLastFrame != availableCharges)
            {
                m_chargesLastFrame = availableCharges;
				SetAnimationParameter(AnimationParameters.c_cooldownActive, availableCharges <= 0);
			}


            int charges = 3;
            float totalChargeDuration = (duration * charges);

            if (totalChargeDuration > 0)
            {
                // Progress across all three charges is full charges times duration plus the
                // recharged part of the current one. With duration 5, one charge and timer 2, that
                // gives (5 + 3) / 15 ≈ 0.53, and the charge fraction is 1/3.
                float elapsedCooldown = availableCharges * duration;
                if (availableCharges < charges)
                {	
                    elapsedCooldown += duration - m_cachedStandardCooldownInstance.CurrentTimer;
                }

                ammoTween = elapsedCooldown / totalChargeDuration;
                rechargeTween = availableCharges / (float)charges;
            }
        }

        m_indicator.MultiChargeCooldownObjects.SetAmmoTween(rechargeTween, false, false);
        m_indicator.MultiChargeCooldownObjects.SetRechargeTween(ammoTween);
	}
}
}
