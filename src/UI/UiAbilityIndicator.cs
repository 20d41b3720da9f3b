/*
 * Holds the inspector-set references for one on-screen ability slot and picks the UiAbilityLogic
 * subclass that drives it. The slot's controls include icons, text, a notification, an animator,
 * particle effects and two sets of cooldown fill widgets. GetLogic fetches the weapon component
 * for this slot's weapon type. For primary, secondary and tertiary weapons, the cooldown instance
 * type decides the logic, and the projectile system type decides it when there is no cooldown;
 * mega and game-mode-specific weapons get fixed logic. The new logic keeps a reference to this
 * indicator and reads its exposed controls, and it is initialised before it is returned, so
 * callers get a ready object or null.
 */
using Engine;
using Engine.UI;
using GameDesign;
using UI;
using UnityEngine;

namespace UI
{
//======================================================================================================================
public class UiAbilityIndicator : UiControl
{
	//-------------------------------------------------------------------------
	[SerializeField]
	private GDWeaponType m_weaponType = GDWeaponType.Primary;
	/// <summary>
	/// Root object of the whole indicator, exposed through RootObject for callers to place or
	/// toggle.
	/// </summary>
	[SerializeField]
	private GameObject   m_indicatorRoot = null;
	[SerializeField]
	private UiText       m_text = null;

    /// <summary>
    /// One set of cooldown widgets. A root's scale shows or hides the set, an ammo fill can ease
    /// toward its target, and a recharge fill is shown or hidden through its alpha. Both fills are
    /// multiplied by m_maxFill, so a tween of 1 fills only up to that fraction.
    /// </summary>
    [System.Serializable]
    public class AbilityCooldownObjects
    {
		[SerializeField]
		private Transform m_rootTransform = null;
		[SerializeField]
		private UiImage   m_ammoFill = null;
		[SerializeField]
		private UiImage   m_rechargeFill = null;
		[SerializeField]
		private float m_ammoSpeed = 5.0f;
		[SerializeField]
		private float m_maxFill = 1.0f;

		/// <summary>
		/// Whether the previous SetAmmoTween call asked for smoothing. Plain smoothing only eases
		/// on the second consecutive smoothed call, so the first such call snaps straight to the
		/// target.
		/// </summary>
		private bool m_startedAmmoSmothing = false;
		/// <summary>
		/// Last fill value written by SetAmmoTween, used as the start of the next eased step.
		/// </summary>
		private float m_smoothingAmmoTween = 1.0f;
		
		private readonly Vector3 c_activeScale = Vector3.one;
		private readonly Vector3 c_inactiveScale = Vector3.zero;

		/// <summary>
		/// Hides the set by scaling its root to zero rather than deactivating the object; does
		/// nothing when no root is assigned.
		/// </summary>
		public void SetActive(bool active)
		{
			if (m_rootTransform != null)
			{
				Vector3 targetScale = active ? c_activeScale : c_inactiveScale;
                m_rootTransform.localScale = targetScale;
			}
		}

		/// <summary>
		/// Eases from the previous value when forceSmoothing is set, or when withSmoothing is set
		/// on both this call and the previous one; otherwise it jumps to tween times m_maxFill. The
		/// result, eased or not, becomes the next starting point.
		/// </summary>
		public void SetAmmoTween(float tween, bool withSmoothing = false, bool forceSmoothing = false)
		{
			float targetValue = tween * m_maxFill;

			if ((withSmoothing && m_startedAmmoSmothing) || forceSmoothing)
			{
				targetValue = Tween.FramerateCompensatedTween(m_smoothingAmmoTween, targetValue, m_ammoSpeed, Time.deltaTime);
			}

			m_startedAmmoSmothing = withSmoothing;
			m_smoothingAmmoTween = targetValue;

			// Skips the write when the fill already holds this value.
			if (m_ammoFill.fillAmount != targetValue)
			{
				m_ammoFill.fillAmount = targetValue;
			}
		}

		/// <summary>
		/// Toggles only the alpha and keeps the image's RGB; the fill amount is left as it was.
		/// </summary>
		public void SetRechargeActive(bool active)
		{
            Color rechargeColour = m_rechargeFill.color;
			rechargeColour.a = active ? 1.0f : 0.0f;
            m_rechargeFill.color = rechargeColour;
		}

		/// <summary>
		/// No easing here: the recharge fill jumps straight to tween times m_maxFill.
		/// </summary>
		public void SetRechargeTween(float tween)
		{
            float targetValue = tween * m_maxFill;
			if (m_rechargeFill.fillAmount != targetValue)
			{
				m_rechargeFill.fillAmount = targetValue;
			}
		}
    }

    /// <summary>
    /// Used when the logic does not use the tri-state cooldown; UiAbilityLogic.Initialise shows
    /// exactly one of these two sets.
    /// </summary>
    [SerializeField]
    private AbilityCooldownObjects m_standardCooldownObjects = new AbilityCooldownObjects();
    [SerializeField]
    private AbilityCooldownObjects m_multiChargeCooldownObjects = new AbilityCooldownObjects();

    //-------------------------------------------------------------------------
    public GDWeaponType WeaponType
	{
		get { return m_weaponType; }
	}

	public GameObject RootObject
	{
		get { return m_indicatorRoot; }
	}

    //-------------------------------------------------------------------------
    [System.Serializable]
    public class EnabledStateProperties
	{
        /// <summary>
        /// The logic sets the icon sprites and button text, and it activates each icon only when it
        /// has a sprite to show.
        /// </summary>
        [SerializeField]
        private UiImage m_abilityIconControl = null;
        [SerializeField]
        private UiImage m_buttonIconControl = null;
        [SerializeField]
        private UiText m_buttonIconTextControl = null;

		public UiImage AbilityIconControl { get { return m_abilityIconControl; } }
		public UiImage ButtonIconControl { get { return m_buttonIconControl; } }
		public UiText ButtonIconTextControl { get { return m_buttonIconTextControl; } }
	}

    [SerializeField]
    private EnabledStateProperties m_enabledStateProperties = new EnabledStateProperties();

	/// <summary>
	/// Shortcuts into m_enabledStateProperties for the logic classes.
	/// </summary>
	public UiImage AbilityIcon { get { return m_enabledStateProperties.AbilityIconControl; } }
	public UiImage ButtonIcon { get { return m_enabledStateProperties.ButtonIconControl; } }
	public UiText ButtonIconText { get { return m_enabledStateProperties.ButtonIconTextControl; } }

	public UiText Text { get { return m_text; } }

    [SerializeField]
	GameObject m_notificationRoot = null;
    [SerializeField]
    private UiText m_notificationText = null;

	public GameObject NotificationRoot { get { return m_notificationRoot; } }
	public UiText NotificationText { get { return m_notificationText; } }

	/// <summary>
	/// Driven by UiAbilityLogic through bool parameters and triggers, and written only once it
	/// reports isInitialized.
	/// </summary>
	[SerializeField]
	private Animator m_stateAnimator = null;	
	public Animator	StateAnimator { get { return m_stateAnimator; } }

	/// <summary>
	/// Particle effects played while the weapon is buffed or debuffed; the logic moves them to a
	/// hidden layer while the car-select page is open.
	/// </summary>
	[SerializeField]
	private GDParticlesFX m_buffAnimator = null;
	[SerializeField]
	private GDParticlesFX m_debuffAnimator = null;

	public GDParticlesFX BuffAnimator { get { return m_buffAnimator; } }
	public GDParticlesFX DebuffAnimator { get { return m_debuffAnimator; } }

    public AbilityCooldownObjects StandardCooldownObjects { get { return m_standardCooldownObjects; } }
    public AbilityCooldownObjects MultiChargeCooldownObjects { get { return m_multiChargeCooldownObjects; } }

    //-------------------------------------------------------------------------
	public UiAbilityLogic GetLogic(GDOsdAbilityIndicator abilityInterface)
	{
		UiAbilityLogic newLogic = null;

		GDWeaponComponent cachedWeaponComponent = abilityInterface.GetWeaponComponent(m_weaponType);


		if(cachedWeaponComponent != null)
		{
			switch(m_weaponType)
			{
			case GDWeaponType.Primary:
			case GDWeaponType.Secondary:
			case GDWeaponType.Tertiary:

				GDCooldownInstance cachedCooldownInstance = cachedWeaponComponent.Cooldown;
				if(cachedCooldownInstance != null)
				{
					// The three named cooldown types are tested in this order, and any other
					// cooldown instance gets the powerup-cooldown logic.
					if (cachedCooldownInstance is GDCooldownPowerupTimeBankInstance)
                    {
                        newLogic = new UiAbilityLogicTimeBankCooldown(this, abilityInterface);
                    }
                    else if (cachedCooldownInstance is GDCooldownHeatMeterInstance)
                    {
                        newLogic = new UiAbilityLogicStandardLaser(this, abilityInterface);
                    }
                    else if(cachedCooldownInstance is GDCooldownStandardInstance)
					{
						newLogic = new UiAbilityLogicStandardCooldown(this, abilityInterface);
					}
					else
					{
						newLogic = new UiAbilityLogicStandardPowerupCooldown(this, abilityInterface);
					}
				}
				else if (cachedWeaponComponent.ProjectileSystem != null)
                {
                    // Reached only when the weapon has no cooldown. Projectile and shape systems
                    // get their own logic, and any other projectile system is drawn as a beam.
                    if(cachedWeaponComponent.ProjectileSystem is GDProjectileSystemProjectileComponent)
                    {
                        newLogic = new UiAbilityLogicStandardProjectile(this, abilityInterface);
                    }
                    else if(cachedWeaponComponent.ProjectileSystem is GDProjectileSystemShapeComponent)
                    {
                        newLogic = new UiAbilityLogicShapeProjectile(this, abilityInterface);
                    }
                    else
                    { 
                        // weapons only using a beam
                        newLogic = new UiAbilityLogicStandardLaser(this, abilityInterface);
                    }
                }
				break;
			// Mega and game-mode-specific logic ignores the cooldown but is still created only
			// when a weapon component exists.
			case GDWeaponType.Mega:
				newLogic = new UiAbilityLogicMega(this, abilityInterface);
				break;
            case GDWeaponType.GameModeSpecific:
                newLogic = new UiAbilityLogicHoldToCharge(this, abilityInterface);
                break;
			}
		}

		// Initialise runs after construction, so subclass constructors have already cached their
		// weapon and cooldown references.
		if (newLogic != null)
		{
			newLogic.Initialise();
		}

		return newLogic;
	}

	/// <summary>
	/// Overload for the elimination-target controller. It ignores m_weaponType and returns null
	/// only when the controller is null.
	/// </summary>
	public UiAbilityLogic GetLogic(GDOsdEliminationTargetController airStrikeController)
	{
		UiAbilityLogic newLogic = null;


		if(airStrikeController != null)
		{
			newLogic = new UiAbilityLogicAirStike(this, airStrikeController);

			if (newLogic != null)
			{
				newLogic.Initialise();
			}
		}

		return newLogic;
	}
}
}
