/*
 * Drives one weapon on a game object: each frame it decides whether a locally controlled weapon
 * should activate or deactivate, runs the weapon asset's scripted actions on those transitions,
 * and sends them to peers. InitialiseComponent must run first; it hooks owner events, locates
 * renderers, projectile system and colliders, and builds the cooldown and targetting instances.
 * StaggeredUpdateComponent precomputes targets and activation conditions, and UpdateComponent
 * reuses that result while it is flagged recent, then clears the flag. UpdateTemporaryDisabling
 * merges manual disabling, object status and modifications, and it forces local deactivation.
 * Copies of the weapon that are not locally controlled only follow Activate, Deactivate and
 * manual-disable messages.
 */
using System;
using UnityEngine;

namespace GameDesign
{
    public class GDWeaponComponent : GDComponent
    {
        #region Public Enum Types

        /// <summary>
        /// Reported through Activatability. Every assignment happens inside UpdateComponent's
        /// locally controlled block, so copies that are not locally controlled keep the initial
        /// CantActivateAbilitiesDisabled. CantActivateAlreadyActive is also set on the frame the
        /// weapon activates.
        /// </summary>
        public enum EActivatability
        {
            CanActivate,
            CantActivateAlreadyActive,
            CantActivateNoTarget,
            CantActivateCooldown,
            CantActivateInvalidConditions,
            CantActivateAbilitiesDisabled,
            CantActivateOwnerDisabled
        } ;
        #endregion

        #region ReliableSendToFunction

        /// <summary>
        /// Set one above GDModificationComponent's order and returned from GetUpdateOrder.
        /// </summary>
        private static readonly int s_updateOrder = GDModificationComponent.UpdateOrder + 1;

        /// <summary>
        /// Cast to uint as the message ID, so the member order sets the values on the wire (0, 1,
        /// 2). Reordering the members changes what peers decode.
        /// </summary>
        private enum ENetMessageType
        {
            Activate,
            Deactivate,
            NotifyManuallyDisabled,
        }

        #endregion

        #region Private Member Variables
        private GDWeapon m_weaponAsset = null;
        private GDWeaponType m_weaponType = GDWeaponType.Primary;
        private GameObject m_weaponModel = null;

        private GDCooldownInstance m_cooldownInstance = null;
        private GDTargettingInstance m_targettingInstance = null;
        private GDProjectileSystemComponent m_projectileSystem = null;

        private MeshRenderer[] m_modelRenderers = null;
        private GDWeaponColliderComponent[] m_colliderComponents = null;

        private UI.UiWeapon m_uiProperties = null;

        /// <summary>
        /// True between ActivateInternal and DeactivateInternal. Both methods check it, so repeated
        /// or networked calls do not run the asset actions twice.
        /// </summary>
        private bool m_isActive = false;
        /// <summary>
        /// Changed only through SetManuallyDisabledInternal, either locally or from a network
        /// message. It feeds UpdateTemporaryDisabling.
        /// </summary>
        private bool m_isManuallyDisabled = false;
        /// <summary>
        /// Recomputed by UpdateTemporaryDisabling on initialisation, on modification and status
        /// changes, and on manual disabling. It is read by UpdateComponent.
        /// </summary>
        private bool m_isTemporarilyDisabled = false;
        /// <summary>
        /// UpdateVisibility writes the renderers only when its result differs from this value.
        /// Because it is reset to true at initialisation, a visible result leaves the renderers
        /// untouched.
        /// </summary>
        private bool m_isVisible = true;
        /// <summary>
        /// Set while the DisallowAbilityUsage modification is on. It blocks the weapon only when
        /// the asset's IsFunctional is false.
        /// </summary>
        private bool m_disallowUsage = false;

        /// <summary>
        /// Grows by DeltaTime on each local update where the inactive weapon is allowed to try
        /// activating. It resets to zero while disabled and is neither increased nor reset while
        /// active.
        /// </summary>
        private float m_weaponEnabledDuration = 0f;

        /// <summary>
        /// Starts as abilities disabled until the first local update decides otherwise.
        /// </summary>
        private EActivatability m_activatability = EActivatability.CantActivateAbilitiesDisabled;

        /// <summary>
        /// Written at the end of each local UpdateComponent as input-or-AI request and not locked.
        /// Subclasses can read it directly.
        /// </summary>
        protected bool m_inputConditionsFulfilled = false;
        /// <summary>
        /// Cached result of ActivationConditionsFulfilled, with the AI fire request OR'ed in. The
        /// staggered update refreshes it while the weapon is inactive; UpdateComponent refreshes it
        /// only for input weapons with input pressed and no recent value. Weapons without input use
        /// the last staggered value as it is.
        /// </summary>
        private bool m_activationConditionsFulfilled = false;
        /// <summary>
        /// Set by the staggered update and cleared at the end of every UpdateComponent, so one
        /// staggered evaluation saves at most one recomputation.
        /// </summary>
        private bool m_areActivationConditionsRecent = false;
        

		#endregion

		#region Member Functions

		#region Public Delegate Declarations

		public delegate void OnWeaponActivatedDelegate(GDWeaponComponent weaponComponent);

		public delegate void OnWeaponDisabledDelegate(GDWeaponComponent weaponComponent);

		public delegate void OnWeaponEnabledDelegate(GDWeaponComponent weaponComponent);

        #endregion

        #region Public Event Declarations

        /// <summary>
        /// The activated, enabled and disabled events store their handlers in private delegate
        /// fields declared at the end of the class.
        /// </summary>
        public event OnWeaponActivatedDelegate OnWeaponActivated
        {
            add { m_onActivatedDelegate += value; }
            remove { m_onActivatedDelegate -= value; }
        }

        public event OnWeaponEnabledDelegate OnWeaponEnabled
        {
            add { m_onEnabledDelegate += value; }
            remove { m_onEnabledDelegate -= value; }
        }

        public event OnWeaponDisabledDelegate OnWeaponDisabled
        {
            add { m_onDisabledDelegate += value; }
            remove { m_onDisabledDelegate -= value; }
        }

        #endregion

        #region Property Accessors

        /// <summary>
        /// Last decision made by UpdateComponent on the locally controlled copy.
        /// </summary>
        public EActivatability Activatability {
            get { return m_activatability; }
        }

        public static int UpdateOrder
        {
            get { return s_updateOrder; }
        }

        public GDWeapon WeaponAsset
        {
            get { return m_weaponAsset; }
            set { m_weaponAsset = value; }
        }

        public GDWeaponType WeaponType
        {
            get { return m_weaponType; }
            set { m_weaponType = value; }
        }

        /// <summary>
        /// If still null when InitialiseComponent runs, it is filled from the owning vehicle's
        /// properties.
        /// </summary>
        public UI.UiWeapon UiProperties
        {
            get
            {
				return m_uiProperties;
            }

            set { m_uiProperties = value; }
        }

        /// <summary>
        /// Must be assigned before InitialiseComponent to change where renderers, the projectile
        /// system and targetting are found. Otherwise this component's own game object is used.
        /// </summary>
        public GameObject WeaponModel
        {
            get { return m_weaponModel; }
            set { m_weaponModel = value; }
        }

        public bool IsActive
        {
            get { return m_isActive; }
        }

        public bool IsTemporarilyDisabled
        {
            get { return m_isTemporarilyDisabled; }
        }

        public bool InputConditionsFulfilled
        {
            get { return m_inputConditionsFulfilled; }
        }

        public GDCooldownInstance Cooldown
        {
            get { return m_cooldownInstance; }
        }

        public GDTargettingInstance Targetting
        {
            get { return m_targettingInstance; }
        }

        public GDProjectileSystemComponent ProjectileSystem
        {
            get { return m_projectileSystem; }
        }

        public float WeaponEnabledDuration
        {
            get { return m_weaponEnabledDuration; }
        }

        #endregion

        public override int GetUpdateOrder()
        {
            return s_updateOrder;
        }

        /// <summary>
        /// Requires WeaponAsset to be assigned, because its fields are read without null checks.
        /// The base call comes first, so the owner reference used in the searches below is already
        /// set.
        /// </summary>
        public override void InitialiseComponent(GDObject self)
        {
            base.InitialiseComponent(self);

            self.OnUpdateComponent += UpdateComponent;
            self.OnModificationEnabled += OnModificationEnabled;
            self.OnModificationDisabled += OnModificationDisabled;
            self.OnIncreaseMegaCharge += OnIncreaseMegaCharge;
            self.OnRestartLevelFlow += OnRestartLevelFlow;
            self.OnKilledObject += OnKilledObject;
            self.OnObjectStatusChanged += OnObjectStatusChanged;

            const int s_staggeredUpdateMultiplier = 1;
            // Each registered staggered update calls StaggeredUpdateComponent, which refreshes
            // targets and cached activation conditions for UpdateComponent.
            self.RegisterStaggeredUpdate(StaggeredUpdateComponent, GDStandardUpdateType.Update, typeof(GDWeaponComponent), s_staggeredUpdateMultiplier);

            GameObject modelGameObject = m_weaponModel != null ? m_weaponModel : gameObject;
            // The default overload skips inactive children, so renderers under disabled objects
            // are never shown or hidden by UpdateVisibility.
            m_modelRenderers = modelGameObject.GetComponentsInChildren<MeshRenderer>();
            m_isVisible = true;

            m_inputConditionsFulfilled = false;

            // The model hierarchy is searched first, then the owner's whole hierarchy. If neither
            // has a projectile system, it stays null and the asset's projectile system is not
            // used.
            if (m_weaponAsset.ProjectileSystem != null)
            {
                m_projectileSystem = modelGameObject.GetComponentInChildren<GDProjectileSystemComponent>();

                if (m_projectileSystem == null)
                {
                    m_projectileSystem = m_self.gameObject.GetComponentInChildren<GDProjectileSystemComponent>();
                }

                if (m_projectileSystem != null)
                {
                    m_projectileSystem.Weapon = this;
                    m_projectileSystem.ProjectileSystemAsset = m_weaponAsset.ProjectileSystem;
                }
            }

            if (m_weaponAsset.Cooldown != null)
            {
                m_cooldownInstance = m_weaponAsset.Cooldown.CreateInstance(this);
            }

            if (m_weaponAsset.Targetting != null)
            {
                m_targettingInstance = new GDTargettingInstance(m_weaponAsset.Targetting, this, m_self, modelGameObject.transform);
            }

            // Collider proxies are added only when the asset has OnWeaponColliderHit actions. The
            // search includes inactive colliders and runs on this component's game object, not on
            // the model. Each collider gets a new GDWeaponColliderComponent that reports back
            // through OnWeaponColliderEnter.
            if (m_weaponAsset.OnWeaponColliderHit.Length > 0)
            {
                Collider[] collidersComponents = GetComponentsInChildren<Collider>(true);
                int arrayLength = collidersComponents.Length;

                if (arrayLength > 0)
                {
                    m_colliderComponents = new GDWeaponColliderComponent[arrayLength];

                    for (int iterator = 0; iterator < arrayLength; ++iterator)
                    {
                        GDWeaponColliderComponent colliderComponent = collidersComponents[iterator].gameObject.AddComponent<GDWeaponColliderComponent>();
                        colliderComponent.Weapon = this;

                        m_colliderComponents[iterator] = colliderComponent;
                    }
                }
            }

            // The vehicle's Weapons array is indexed by the weapon type's enum value.
            // GameModeSpecific weapons and non-vehicle owners keep whatever UI properties were
            // assigned, possibly null.
            if (m_weaponType != GDWeaponType.GameModeSpecific && m_uiProperties == null)
            {
                GDVehicleObject vehicle = self as GDVehicleObject;
                if (vehicle != null)
                {
                    m_uiProperties = vehicle.VehicleProperties.Weapons[(int)m_weaponType];
                }
            }

            // Only used for the AI delay applied when a manually disabled weapon is re-enabled.
            m_aiProperties = Engine.GameAssetSystem.GetAsset<UI.AIProperties>();

            // Applies the current modifications and status right away, instead of waiting for the
            // next change event.
            UpdateVisibility();
            UpdateTemporaryDisabling(m_self.Status);
        }

        /// <summary>
        /// Targets are recalculated with the projectile speed, which is zero when there is no
        /// projectile system. For a locally controlled inactive weapon, the activation conditions
        /// (or an AI fire request) are evaluated here and marked recent for the next
        /// UpdateComponent.
        /// </summary>
        public void StaggeredUpdateComponent()
        {
            if (m_targettingInstance != null)
            {
                float projectileSpeed = m_projectileSystem != null ? m_projectileSystem.ProjectileSpeed : 0f;
                m_targettingInstance.CalculateTarget(projectileSpeed);
            }

            if (IsLocallyControlled)
            {
                if (!m_isActive)
                {
                    GDContext context = GetWeaponContext();
                    bool requestsFire = IsAiFiring();
                    m_activationConditionsFulfilled = ActivationConditionsFulfilled(ref context) || requestsFire;
                    m_areActivationConditionsRecent = true;
                }
            }
        }

        /// <summary>
        /// Ticks cooldown and targetting for every copy. Only the locally controlled copy runs the
        /// decision tree: while inactive it chooses whether to activate and sets Activatability;
        /// while active it chooses whether to deactivate. Each transition runs locally, is sent to
        /// peers when networking exists, and may consume the cooldown.
        /// </summary>
        public void UpdateComponent()
        {
            if (m_cooldownInstance != null)
            {
                m_cooldownInstance.Update();
            }

            if (m_targettingInstance != null)
            {
                m_targettingInstance.Update();
                m_targettingInstance.UpdateDirections(0f);

                // Publishes the weapon's target on the owner's context every frame, even when the
                // weapon is not locally controlled.
                m_self.SetContextCurrentTarget(m_targettingInstance.CurrentTarget);
            }

            if (IsLocallyControlled)
            {
                GDContext context = GetWeaponContext();

                // The short-circuit skips input evaluation for weapons without ActivationInput,
                // which are then treated as having no input.
                bool inputConditionsFulfilled = m_weaponAsset.ActivationInput != null && InputActivationConditionsFulfilled(ref context);

                if (!m_isActive)
                {
                    // Disabled covers temporary disabling, and disallowed usage on a
                    // non-functional asset.
                    if (m_isTemporarilyDisabled || (m_disallowUsage && !WeaponAsset.IsFunctional))
                    {
                        m_weaponEnabledDuration = 0f;
                        m_activatability = EActivatability.CantActivateAbilitiesDisabled;

                        if (m_weaponAsset.ActivationInput != null)
                        {
                            // A button held while the weapon is disabled locks input. Later the
                            // lock holds until release, so a held button never fires the moment
                            // the weapon becomes usable again.
                            m_weaponInputLocked = inputConditionsFulfilled;
                        }
                    }
                    else
                    {
                        // Can't activate decoy armory guns
                        if (m_self.GetObjectType() == GDObjectType.Deployable && m_self.Status != GDObjectStatus.Active)
                        {
                            m_activatability = EActivatability.CantActivateAbilitiesDisabled;
                        }
                        else
                        {
                            // Counts only frames in which activation may be attempted.
                            m_weaponEnabledDuration += Engine.GameTime.DeltaTime;

                            // AI requests are ignored until m_AIEnabledStartTime, which is pushed
                            // forward each time the weapon is manually re-enabled.
                            bool requestsFire = IsAiFiring() && (Engine.GameTime.Time >= m_AIEnabledStartTime);
                            bool shouldActivate = false;

                            // Weapons without input fire automatically once cooldown, target and
                            // the cached conditions all hold. The AI request reaches this path
                            // only through the cached value from the staggered update.
                            if (m_weaponAsset.ActivationInput == null)
                            {
                                bool satisfiesCooldown = CooldownActivationConditionsFulfilled();

                                if (satisfiesCooldown)
                                {
                                    bool satisfiesTargeting = TargettingActivationConditionsFulfilled(ref context);

                                    if (satisfiesTargeting && m_activationConditionsFulfilled)
                                    {
                                        m_activatability = EActivatability.CantActivateAlreadyActive;

                                        shouldActivate = true;
                                    }
                                    else if (!m_activationConditionsFulfilled)
                                    {
                                        m_activatability = EActivatability.CantActivateInvalidConditions;
                                    }
                                    else
                                    {
                                        m_activatability = EActivatability.CantActivateNoTarget;
                                    }
                                }
                                else
                                {
                                    // Runs the cooldown-fail actions on every update while the
                                    // cooldown is not ready, not only once.
                                    m_weaponAsset.OnActivateFailCooldown.Execute(ref context);
                                    m_activatability = EActivatability.CantActivateCooldown;
                                }
                            }
                            else
                            {
                                if (IsControllable)
                                {
                                    // Re-reads the lock from the current input, so it clears on
                                    // the first frame the button is up.
                                    if (m_weaponInputLocked)
                                    {
                                        m_weaponInputLocked = inputConditionsFulfilled;
                                    }

                                    // Parsed as (input and not locked) or AI request. For example,
                                    // with input held and the lock still set, it is false for a
                                    // player but true if the AI requests fire; the AI bypasses the
                                    // lock.
                                    inputConditionsFulfilled = inputConditionsFulfilled && !m_weaponInputLocked || requestsFire;

                                    // Refreshes the cached conditions only when input is pressed
                                    // and the staggered update has not just computed them.
                                    if (inputConditionsFulfilled && !m_areActivationConditionsRecent)
                                    {
                                        m_activationConditionsFulfilled = ActivationConditionsFulfilled(ref context) || requestsFire;
                                    }

                                    bool satisfiesCooldown = CooldownActivationConditionsFulfilled();
                                    bool satisfiesTargeting = TargettingActivationConditionsFulfilled(ref context);

                                    if (satisfiesCooldown && satisfiesTargeting && m_activationConditionsFulfilled)
                                    {
                                        if (inputConditionsFulfilled)
                                        {
                                            m_activatability = EActivatability.CantActivateAlreadyActive;
                                            shouldActivate = true;
                                        }
                                        else
                                        {
                                            // Every condition holds but nothing is pressing fire,
                                            // so the weapon is reported as ready.
                                            m_activatability = EActivatability.CanActivate;
                                        }
                                    }
                                    else if (satisfiesCooldown)
                                    {
                                        if (!m_activationConditionsFulfilled)
                                        {
                                            m_activatability = EActivatability.CantActivateInvalidConditions;
                                        }
                                        else
                                        {
                                            m_activatability = EActivatability.CantActivateNoTarget;
                                        }

                                        // Fail actions run only while fire is requested, so an
                                        // idle weapon on cooldown stays silent.
                                        if (inputConditionsFulfilled)
                                        {
                                            m_weaponAsset.OnActivateFailInvalid.Execute(ref context);
                                        }
                                    }
                                    else
                                    {
                                        m_activatability = EActivatability.CantActivateCooldown;

                                        if (inputConditionsFulfilled)
                                        {
                                            m_weaponAsset.OnActivateFailCooldown.Execute(ref context);
                                        }
                                    }
                                }
                                else
                                {
                                    m_activatability = EActivatability.CantActivateOwnerDisabled;
                                }
                            }

                            if (shouldActivate)
                            {
                                // Local activation runs first, then the peer message. The cooldown
                                // is consumed last, only for UseOnActivation assets.
                                ActivateInternal();

                                if (m_self.Networking != null)
                                {
                                    SendActivate();
                                }

                                if (m_cooldownInstance != null && m_weaponAsset.CooldownUsage == GDWeapon.ECooldownUsage.UseOnActivation)
                                {
                                    m_cooldownInstance.Use();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // While active, the AI request is read without the enable-time gate used when
                    // activating.
                    bool requestsFire = IsAiFiring();
                    bool shouldDeactivate = false;


                    // NPC vehicles stop firing as soon as the AI stops requesting, the weapon is
                    // disabled, or the cooldown is no longer ready. The per-type checks below are
                    // skipped for them.
                    if (this.m_self is GDVehicleObject && (((GDVehicleObject)this.m_self).Entrant.Persona.IsNPC))
                    {
                        // In case of an AI vehicle, it should stop shooting if the AI doesn't request firing (because it's conditions has not been fulfilled, it's dead or it dies)
                        if (!requestsFire
                            || m_isTemporarilyDisabled
                            || (m_disallowUsage && !WeaponAsset.IsFunctional)
                            || !CooldownActivationConditionsFulfilled())
                        {
                            shouldDeactivate = true;
                        }
                    }
                    else
                    {
                        // A deployable that is not in Active status deactivates immediately,
                        // mirroring the activation-side check.
                        if (m_self.GetObjectType() == GDObjectType.Deployable && m_self.Status != GDObjectStatus.Active)
                        {
                            shouldDeactivate = true;
                            m_activatability = EActivatability.CantActivateAbilitiesDisabled;
                        }
                        else if (m_isTemporarilyDisabled || (m_disallowUsage && !WeaponAsset.IsFunctional))
                        {
                            shouldDeactivate = true;
                            m_activatability = EActivatability.CantActivateAbilitiesDisabled;
                        }
                        else if (m_weaponAsset.ActivationInput == null)
                        {
                            // Weapons without input stay active until their deactivation
                            // conditions hold or their required target is lost.
                            bool deactivationConditions = DeactivationConditionsFulfilled(ref context);
                            if (deactivationConditions)
                            {
                                shouldDeactivate = true;
                                m_activatability = EActivatability.CantActivateInvalidConditions;
                            }
                            else
                            {
                                bool deactivationTargetting = TargettingDeactivationConditionsFulfilled(ref context);
                                if (deactivationTargetting)
                                {
                                    shouldDeactivate = true;
                                    m_activatability = EActivatability.CantActivateNoTarget;
                                }
                                else
                                {
                                    m_activatability = EActivatability.CantActivateAlreadyActive;
                                }
                            }
                        }
                        else
                        {
                            if (IsControllable)
                            {
                                bool deactivationConditions = DeactivationConditionsFulfilled(ref context);
                                // When the asset defines deactivation conditions, releasing input
                                // does not stop the weapon; only those conditions do.
                                if (HasDeactivationConditions())
                                {
                                    m_activatability = EActivatability.CantActivateAlreadyActive;

                                    if (deactivationConditions)
                                    {
                                        shouldDeactivate = true;
                                    }
                                }
                                else
                                {
                                    // Without deactivation conditions, an input weapon stops when
                                    // its cooldown is not ready (if the asset asks for that) or
                                    // when its input is released.
                                    if (m_weaponAsset.DeactivateWhenCooldownIsNotReady
                                        && !CooldownActivationConditionsFulfilled())
                                    {
                                        shouldDeactivate = true;
                                        m_activatability = EActivatability.CantActivateCooldown;
                                    }
                                    else
                                    {
                                        m_activatability = EActivatability.CantActivateAlreadyActive;

                                        bool reverseInputConditions = InputDeactivationConditionsFulfilled(ref context);
                                        if (reverseInputConditions)
                                        {
                                            shouldDeactivate = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Losing owner control forces an active input weapon off.
                                shouldDeactivate = true;
                                m_activatability = EActivatability.CantActivateOwnerDisabled;
                            }
                        }
                    }

                    if (shouldDeactivate)
                    {
                        DeactivateInternal();

                        if (m_self.Networking != null)
                        {
                            SendDeactivate();
                        }

                        // Only UseOnDeactivation assets consume the cooldown here.
                        if (m_cooldownInstance != null && m_weaponAsset.CooldownUsage == GDWeapon.ECooldownUsage.UseOnDeactivation)
                        {
                            m_cooldownInstance.Use();
                        }
                    }
                }

                // The lock is applied again, so the exposed input flag stays false while a held
                // button is locked.
                m_inputConditionsFulfilled = inputConditionsFulfilled && !m_weaponInputLocked;
            }

            // Runs for every copy. On copies that are not locally controlled, it clears a flag the
            // staggered update never sets there.
            m_areActivationConditionsRecent = false;
        }

        /// <summary>
        /// Visibility and disabling are recomputed on every modification change. m_disallowUsage is
        /// read only by UpdateComponent, so setting it after the recompute does not affect the
        /// result.
        /// </summary>
        public void OnModificationEnabled(GDModification modification)
        {
            UpdateVisibility();
            UpdateTemporaryDisabling(m_self.Status);

            if (modification == GDModification.DisallowAbilityUsage)
            {
                m_disallowUsage = true;
            }
        }

        public void OnModificationDisabled(GDModification modification)
        {
            UpdateVisibility();
            UpdateTemporaryDisabling(m_self.Status);

            if (modification == GDModification.DisallowAbilityUsage)
            {
                m_disallowUsage = false;
            }
        }

        /// <summary>
        /// Forwarded only when the asset defines a cooldown.
        /// </summary>
        public void OnIncreaseMegaCharge(float amount, ref GDContext context)
        {
            if (m_cooldownInstance != null)
            {
                m_cooldownInstance.IncreaseMegaCharge(amount);
            }
        }

        public void OnRestartLevelFlow()
        {
            if (m_cooldownInstance != null)
            {
                m_cooldownInstance.Reset();
            }
        }

        /// <summary>
        /// Each weapon component whose asset matches the killing weapon in the context runs
        /// OnKillObject. Other weapons on the object ignore the kill.
        /// </summary>
        public void OnKilledObject(ref GDContext context)
        {
			GDWeapon weapon = context.CurrentWeapon;
			if (weapon == this.WeaponAsset)
			{
				// Context passed contains target, position, velocity etc from the killing damage event
				WeaponAsset.OnKillObject.Execute(ref context);            
			}
		}

		/// <summary>
		/// Destroyed and Disabled are reported to the cooldown first. The new status is passed in
		/// explicitly rather than read back from the owner.
		/// </summary>
		public void OnObjectStatusChanged(GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context)
        {
            switch (newStatus)
            {
                case GDObjectStatus.Destroyed:
                case GDObjectStatus.Disabled:
                    if (m_cooldownInstance != null)
                    {
                        m_cooldownInstance.OnObjectDestroyed();
                    }
                    break;
            }

            UpdateTemporaryDisabling(newStatus);
        }

        #region Networking

        public override bool IsNetworkSerializationEnabled()
        {
            return true;
        }

        public override int NetworkSendChannel()
        {
            // Periodic serialization carries only the targetting state on the unreliable
            // peer-to-peer channel. Activation changes travel as component messages.
            return GDNetworkSubsystem.PEER_TO_PEER_UNRELIABLE_CHANNEL;
        }

        public override void OnNetworkDeserialize(NetworkUtils.Reader reader)
        {
            if (m_targettingInstance != null)
            {
                m_targettingInstance.OnNetworkDeserialize(reader);
            }
        }

        public override void OnNetworkSerialize(NetworkUtils.Writer writer)
        {
            if (m_targettingInstance != null)
            {
                m_targettingInstance.OnNetworkSerialize(writer);
            }
        }

        /// <summary>
        /// Activate and Deactivate messages carry no payload. The receiver just runs the matching
        /// internal call, which its own m_isActive check makes idempotent.
        /// </summary>
        public void SendActivate()
        {
            m_self.Networking.SendToComponent(this, (uint)ENetMessageType.Activate);
        }

        public void SendDeactivate()
        {
            m_self.Networking.SendToComponent(this, (uint)ENetMessageType.Deactivate);
        }

        /// <summary>
        /// Writes a single boolean that OnReceiveNotifyManuallyDisabled reads back.
        /// </summary>
        public void SendNotifyManuallyDisabled(bool manuallyDisabled)
        {
            NetworkUtils.Writer writer = m_self.Networking.StartComponentMessage(this, (uint)ENetMessageType.NotifyManuallyDisabled);
            writer.Write(manuallyDisabled);
            m_self.Networking.SendToComponent(writer);
        }

        public void OnReceiveNotifyManuallyDisabled(NetworkUtils.Reader reader)
        {
            bool manuallyDisabled = reader.ReadBoolean();

            // A value equal to the current state is ignored. The internal setter sends nothing, so
            // a received change is not sent back.
            if (manuallyDisabled != m_isManuallyDisabled)
            {
                SetManuallyDisabledInternal(manuallyDisabled);
            }
        }

        /// <summary>
        /// Message IDs outside the enum fall through the switch and are ignored.
        /// </summary>
        public override void OnNetworkReceiveMessage(uint messageTypeID, NetworkUtils.Reader reader)
        {
            var messageType = (ENetMessageType)messageTypeID;
            switch (messageType)
            {
                case ENetMessageType.Activate:
                    ActivateInternal();
                    break;

                case ENetMessageType.Deactivate:
                    DeactivateInternal();
                    break;

                case ENetMessageType.NotifyManuallyDisabled:
                    OnReceiveNotifyManuallyDisabled(reader);
                    break;
            }
        }

        #endregion

        public void OnWeaponColliderEnter(GDObject obj, Vector3 position)
        {
            // A null target filter accepts every other object. The hit object and position replace
            // the context's target and position for OnWeaponColliderHit.
            if (obj != m_self) // Disallow self-damage through weapon collider
            {
                if (m_weaponAsset.WeaponColliderTargetFilter == null || m_weaponAsset.WeaponColliderTargetFilter.TestObject(obj, m_self))
                {
                    var context = GetWeaponContext();
                    context.CurrentTarget = obj;
                    context.CurrentPosition = position;

                    m_weaponAsset.OnWeaponColliderHit.Execute(ref context);
                }
            }
        }

        /// <summary>
        /// Uses the weapon context with only the position overridden, so the target is still the
        /// targetting result.
        /// </summary>
        public void OnCustomHitEvent(Vector3 position)
        {
            var context = GetWeaponContext();
            context.CurrentPosition = position;
            m_weaponAsset.OnCustomHitEvent.Execute(ref context);
        }

        /// <summary>
        /// Only the locally controlled copy may change the flag unless bypassSync is set.
        /// bypassSync also suppresses the network notification, which makes it for changes applied
        /// on every machine separately. Setting the current value again does nothing.
        /// </summary>
        public void SetManuallyDisabled(bool manuallyDisabled, bool bypassSync = false)
        {
            if (IsLocallyControlled || bypassSync)
            {
                if (m_isManuallyDisabled != manuallyDisabled)
                {
                    SetManuallyDisabledInternal(manuallyDisabled);

					if (m_self.Networking != null && !bypassSync)
					{
						SendNotifyManuallyDisabled(manuallyDisabled);
					}
                }
            }
        }

        private void SetManuallyDisabledInternal(bool isManuallyDisabled)
        {
            bool oldValue = m_isManuallyDisabled;

            m_isManuallyDisabled = isManuallyDisabled;
            // Disabling is recomputed before the callbacks run, so handlers already see the new
            // IsTemporarilyDisabled and any forced deactivation.
            UpdateTemporaryDisabling(m_self.Status);

            if (oldValue != m_isManuallyDisabled)
            {
                GDContext context = GetWeaponContext();

                if (m_isManuallyDisabled)
                {
                    m_weaponAsset.OnDisableWeapon.Execute(ref context);

                    if (m_onDisabledDelegate != null)
                    {
                        m_onDisabledDelegate(this);
                    }
                }
                else
                {
                    m_weaponAsset.OnEnableWeapon.Execute(ref context);

                    if (m_onEnabledDelegate != null)
                    {
                        m_onEnabledDelegate(this);
                    }

                    // Re-enabling delays AI fire requests by the configured DelayBeforeNerfUsage,
                    // through the gate in UpdateComponent.
                    m_AIEnabledStartTime = Engine.GameTime.Time + m_aiProperties.Gameplay.DelayBeforeNerfUsage.GetValue();
                }
            }
        }

        #region Private Functions
        private bool ActivationConditionsFulfilled(ref GDContext context)
        {
            // An empty condition list counts as fulfilled.
            return m_weaponAsset.ActivationConditions.Length == 0 || m_weaponAsset.ActivationConditions.AreFulfilled(ref context);
        }

        private bool InputActivationConditionsFulfilled(ref GDContext context)
        {
            return m_weaponAsset.ActivationInput.IsFulfilled(ref context);
        }

        private bool TargettingActivationConditionsFulfilled(ref GDContext context)
        {
            // A target is required only when targetting exists and the asset asks for one. The
            // target comes from the context built by GetWeaponContext.
            if (m_targettingInstance != null)
            {
                if (m_weaponAsset.RequireTargetToActivate)
                {
                    return context.CurrentTarget != null;
                }
            }

            return true;
        }

        private bool CooldownActivationConditionsFulfilled()
        {
            return m_cooldownInstance == null || m_cooldownInstance.IsReady();
        }

        private bool IsAiFiring()
        {
            bool result = false;

			// Only vehicles with AI logic, AI weapons enabled, and a level that allows AI
			// abilities can request fire. The request array is indexed by this weapon's type
			// value.
			if (this.m_self is GDVehicleObject)
            {
                var vehObject = (GDVehicleObject)this.m_self;

                if (vehObject.VehicleAI.AILogic != null && vehObject.VehicleAI.WeaponsEnabled && LevelLoadingContext.Instance().HasAiAbilites)
                {
                    result = vehObject.VehicleAI.AILogic.WeaponsToFire[(int)WeaponType];
                }
            }

            return result;
        }

        #region Deactivation Conditions

        private bool HasDeactivationConditions()
        {
            // True if the activation conditions double as deactivation conditions (non-empty, with
            // DeactivateWhenActivationIsFalse set) or if explicit deactivation conditions exist.
            return (m_weaponAsset.DeactivateWhenActivationIsFalse && m_weaponAsset.ActivationConditions.Length > 0) || m_weaponAsset.DeactivationConditions.Length > 0;
        }

        private bool DeactivationConditionsFulfilled(ref GDContext context)
        {
            // Failing activation conditions count as a reason to deactivate only when the asset
            // opts in.
            if (m_weaponAsset.DeactivateWhenActivationIsFalse && m_weaponAsset.ActivationConditions.Length > 0 && !m_weaponAsset.ActivationConditions.AreFulfilled(ref context))
            {
                return true;
            }

            return (m_weaponAsset.DeactivationConditions.Length > 0 && m_weaponAsset.DeactivationConditions.AreFulfilled(ref context));
        }

        private bool InputDeactivationConditionsFulfilled(ref GDContext context)
        {
            // True only for input weapons whose input is no longer held.
            return (m_weaponAsset.ActivationInput != null && !m_weaponAsset.ActivationInput.IsFulfilled(ref context));
        }

        private bool TargettingDeactivationConditionsFulfilled(ref GDContext context)
        {
            // The inverse of the activation target check: only a weapon that requires a target and
            // has targetting can lose one.
            if (m_targettingInstance != null)
            {
                if (m_weaponAsset.RequireTargetToActivate)
                {
                    return context.CurrentTarget == null;
                }
            }

            return false;
        }

        #endregion

        private void ActivateInternal()
        {
            // The activated handlers run before the OnActivate actions and before m_isActive is
            // set, so they still see IsActive as false. Collider proxies are reset on each
            // activation.
            if (!m_isActive)
            {
                if (m_onActivatedDelegate != null)
                {
                    m_onActivatedDelegate(this);
                }

                GDContext context = GetWeaponContext();
                m_weaponAsset.OnActivate.Execute(ref context);

                if (m_projectileSystem != null)
                {
                    m_projectileSystem.Activate();
                }

                if (m_colliderComponents != null)
                {
                    for (int iterator = 0, arrayLength = m_colliderComponents.Length; iterator < arrayLength; ++iterator)
                    {
                        m_colliderComponents[iterator].ResetCollisions();
                    }
                }

                m_isActive = true;
            }
        }

        private void DeactivateInternal()
        {
            if (m_isActive)
            {
                // The projectile system stops before the OnDeactivate actions run. m_isActive is
                // cleared last.
                if (m_projectileSystem != null)
                {
                    m_projectileSystem.Deactivate();
                }

                GDContext context = GetWeaponContext();
                m_weaponAsset.OnDeactivate.Execute(ref context);

                m_isActive = false;
            }
        }

        /// <summary>
        /// Provides the context of the weapon, which may provide different information that that of the
        /// object. Such as current target
        /// </summary>
        /// <returns>Context of the weapon</returns>
        public GDContext GetWeaponContext()
        {
            // Starts from the owner's context and sets CurrentWeapon. Without targetting,
            // CurrentTarget stays whatever the owner's context holds.
            var context = m_self.Context;
            context.CurrentWeapon = m_weaponAsset;

            if (m_targettingInstance != null)
            {
                context.CurrentTarget = m_targettingInstance.CurrentTarget;
            }

            return context;
        }

        private void UpdateVisibility()
        {
            // HideAbilities or HideVehicle hide every weapon. With no modification component,
            // every weapon is visible.
            bool isVisible = m_self.Modifications == null
							 || !m_self.Modifications.IsEnabled(GDModification.HideAbilities) && !m_self.Modifications.IsEnabled(GDModification.HideVehicle);

            if (isVisible)
            {
                switch (m_weaponType)
                {
                    // Primary is hidden only on request, while AlternativePrimary is shown only
                    // when ShowAlternativePrimaryAbility is on. Other types follow only the global
                    // checks.
                    case GDWeaponType.Primary:
                        isVisible = m_self.Modifications == null || !m_self.Modifications.IsEnabled(GDModification.HidePrimaryAbility);
                        break;

                    case GDWeaponType.AlternativePrimary:
                        isVisible = m_self.Modifications == null || m_self.Modifications.IsEnabled(GDModification.ShowAlternativePrimaryAbility);
                        break;
                }
            }

            if (isVisible != m_isVisible)
            {
                m_isVisible = isVisible;

                // Needs the renderer array from InitialiseComponent, so this must not run before
                // initialisation.
                for (int i = 0, length = m_modelRenderers.Length; i < length; ++i)
                {
                    m_modelRenderers[i].enabled = isVisible;
                }
            }
        }

        private void UpdateTemporaryDisabling(GDObjectStatus status)
        {
            // Status has priority
            if (m_isManuallyDisabled || status == GDObjectStatus.Destroyed || status == GDObjectStatus.Disabled)
            {
                m_isTemporarilyDisabled = true;
            }
            else
            {
                m_isTemporarilyDisabled = false;

                // Modifications are checked only on vehicles. Other object types, or a missing
                // modification component, leave the weapon enabled.
                if (m_self.Modifications != null && m_self.GetObjectType() == GDObjectType.Vehicle)
                {
                    if (!m_self.Modifications.IsEnabled(GDModification.AbilitiesAllowed)
                        || m_self.Modifications.IsEnabled(GDModification.DisableAbilities)
						|| !m_self.Modifications.IsEnabled(GDModification.PlayerControllable))
						{
                        m_isTemporarilyDisabled = true;
                    }
                    else
                    {
                        // Primary to Mega are disabled on request, while GameModeSpecific and
                        // AlternativePrimary need an enabling modification. Weapon types not
                        // listed here stay enabled.
                        switch (m_weaponType)
                        {
                            case GDWeaponType.Primary:
                                m_isTemporarilyDisabled = m_self.Modifications.IsEnabled(GDModification.DisablePrimaryAbility);
                                break;
                            case GDWeaponType.Secondary:
                                m_isTemporarilyDisabled = m_self.Modifications.IsEnabled(GDModification.DisableSecondaryAbility);
                                break;
                            case GDWeaponType.Tertiary:
                                m_isTemporarilyDisabled = m_self.Modifications.IsEnabled(GDModification.DisableTertiaryAbility);
                                break;
                            case GDWeaponType.Mega:
                                m_isTemporarilyDisabled = m_self.Modifications.IsEnabled(GDModification.DisableMegaAbility);
                                break;
							case GDWeaponType.GameModeSpecific:
								m_isTemporarilyDisabled = !m_self.Modifications.IsEnabled(GDModification.EnableGameModeAbility);
								break;
							case GDWeaponType.AlternativePrimary:
								m_isTemporarilyDisabled = !m_self.Modifications.IsEnabled(GDModification.EnableAlternativePrimaryAbility);
								break;
						}
                    }
                }
            }

            // A forced deactivation here runs only locally. It sends no message and does not
            // consume the cooldown.
            if (m_isTemporarilyDisabled && m_isActive)
            {
                DeactivateInternal();
            }
        }

        #region Debugging

        public override void DebugDraw()
        {
            // Skipped until the component is initialised, because the weapon asset and instances
            // are needed.
            if (IsInitialised)
            {
                base.DebugDraw();

                GDContext context = m_self.Context;
                m_weaponAsset.DebugDraw(ref context);

                if (m_targettingInstance != null)
                {
                    m_targettingInstance.DebugDraw();
                }

                if (m_projectileSystem != null)
                {
                    m_projectileSystem.DebugDraw();
                }
            }
        }
        #endregion
		#endregion
		#endregion
		#region Private Member Variables
        /// <summary>
        /// Backing stores for the public events. They are invoked only when non-null.
        /// </summary>
        private OnWeaponActivatedDelegate m_onActivatedDelegate = null;
        private OnWeaponEnabledDelegate m_onEnabledDelegate = null;
        private OnWeaponDisabledDelegate m_onDisabledDelegate = null;
        /// <summary>
        /// Set when input is held while the weapon is disabled. Cleared once input is released; see
        /// the input handling in UpdateComponent.
        /// </summary>
        private bool m_weaponInputLocked = false;

        private UI.AIProperties m_aiProperties = null;

        /// <summary>
        /// Starts at zero, so AI fire requests are accepted immediately until the first manual
        /// re-enable sets a later time.
        /// </summary>
        private double m_AIEnabledStartTime = 0.0;
		#endregion
	}
}
