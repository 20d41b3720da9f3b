using Game;
using UnityEngine;
using Engine;

namespace GameDesign
{
    [DebugLogOptions(0xFF2B91, typeof(GDHealth),
        ShowLog = DebugEntryManager.ShowLogMode.On,
        ShowTimeStamp = false,
        ShowHierarchyIndicator = true,
        ShowPropertyLayout = true)]
    public class GDHealthComponent : GDComponent
    {
        #region 'Types, Constants & Delegates'
        /// <summary>
        /// The internal state of the vehicle.
        /// </summary>
        private enum EState
        {
            /// <summary>
            /// Normal health.
            /// </summary>
            NormalHealth = 0,

            /// <summary>
            /// Low health.
            /// </summary>
            LowHealth,

            /// <summary>
            /// Very low health.
            /// </summary>
            VeryLowHealth,

            /// <summary>
            /// Dead.
            /// </summary>
            Dead,
        }

        /// <summary>
        /// The types of message we send/receive.
        /// </summary>
        private enum ENetMessageType
        {
            /// <summary>
            /// Deal damage.
            /// </summary>
            DealDamage = 0,

            /// <summary>
            /// Heal.
            /// </summary>
            Heal = DealDamage + 1,
        }

        /// <summary>
        /// Called when a relevant Hp change occurs after damage is taken or healing received.
        /// </summary>
        /// <param name="deltaHp">Delta of previous Hp compared with new Hp (positive increases, negative decreases).</param>
        public delegate void OnHpChanged(float deltaHp);

        /// <summary>
        /// Called when any damage is dealt after shields (so even a bit of damage shows when shield reaches 0).
        /// </summary>
        /// <param name="context">Context of damage dealt.</param>
        /// <param name="hpLoss">Hp lost.</param>
        public delegate void OnDamageDealt(ref GDContext context, float hpLoss);
        #endregion
        
        #region 'Events'
        /// <summary>
        /// Invoked when a relevant Hp change occurs after damage is taken or healing received.
        /// </summary>
        public event OnHpChanged OnHpChangedDelegate
        {
            add { this.m_onHpChangedDelegate += value; }
            remove { this.m_onHpChangedDelegate -= value; }
        }

        /// <summary>
        /// Invoked when any damage is dealt after shields (so even a bit of damage shows when shield reaches 0).
        /// </summary>
        public event OnDamageDealt OnDamageDealtDelegate
        {
            add { this.m_onDamageDealtDelegate += value; }
            remove { this.m_onDamageDealtDelegate -= value; }
        }
        #endregion

        #region 'Member Variables'
        /// <summary>
        /// The health asset containing the initial data.
        /// </summary>
        [SerializeField]
        private GDHealth m_healthAsset = null;

        /// <summary>
        /// The health level during the previous frame.
        /// </summary>
        private float m_previousHP = 0.0f;

        /// <summary>
        /// The vehicle's internal current health level.
        /// </summary>
        private float m_currentHP = 0.0f; //Game Proper Value

        /// <summary>
        /// The vehicle's internal max health level.
        /// </summary>
        private float m_maxHP = 0.0f;

        /// <summary>
        /// The HP threshold needed before the vehicle transitions to LowHealth - initially set from HealthAsset but may change as modifications are applied.
        /// </summary>
        private float m_lowHealthThreshold;

        /// <summary>
        /// The HP threshold needed before the vehicle transitions to VeryLowHealth - initially set from HealthAsset but may change as modifications are applied.
        /// </summary>
        private float m_veryLowHealthThreshold;

        /// <summary>
        /// Current health, possibly modified by damage/heal prediction.
        /// </summary>
        private float m_simulatedHP = 0.0f;

        /// <summary>
        /// Is m_simulatedHP valid.
        /// </summary>
        bool m_isHPSimulated = false;
        
        /// <summary>
        /// Tracks the last aggressor of the damage on this vehicle, persistent after destruction.
        /// </summary>
        private GDObject m_lastAggressor;

        /// <summary>
        /// Tracks the last aggressor's weapon of the damage on this vehicle, persistent after destruction.
        /// </summary>
        private GDWeapon m_lastAggressorWeapon;

        /// <summary>
        /// The health state(s) this component is in.
        /// </summary>
        private EState m_state = EState.NormalHealth;

        /// <summary>
        /// Whether damage is not allowed (useful for scripted cutscenes).
        /// </summary>
        private bool m_isDamageDisabled = false;

        /// <summary>
        /// The delay in seconds from the start of the timer after taking damage before the HP regenerates (0 = never).
        /// </summary>
        private float m_regenerateHealthDelay = 0.0f;

        /// <summary>
        /// The time in seconds until health should regenerate.
        /// </summary>
        private float m_refillHealthCountdownTimer = 0.0f;

        /// <summary>
        /// A delegate fo when HP Changes.
        /// </summary>
        OnHpChanged m_onHpChangedDelegate = null;

        /// <summary>
        /// A delegate for when any damage is dealt after shields (so only shows damages that reach the vehicle).
        /// </summary>
        OnDamageDealt m_onDamageDealtDelegate = null;
        #endregion

        #region 'Properties'
        /// <summary>
        /// Gets a value indicating the order in which this component's update should be called in the object's updates, where lower values are called earlier.
        /// </summary>
        public static int UpdateOrder
        {
            get { return 500; }
        }

        /// <summary>
        /// A health asset containing the initial data.
        /// </summary>
        public GDHealth HealthAsset
        {
            get { return this.m_healthAsset; }
            set { this.m_healthAsset = value; }
        }

        /// <summary>
        /// The health level during the previous frame.
        /// </summary>
        public float PreviousHP
        {
            get { return this.m_previousHP; }
        }

        /// <summary>
        /// The vehicle's current health level.
        /// </summary>
        public float CurrentHP
        {
            // Reads return the predicted value while a prediction is pending, but writes always go
            // to the authoritative value.
            get { return m_isHPSimulated ? m_simulatedHP : m_currentHP; }
            set { this.m_currentHP = value; }
        }

        /// <summary>
        /// The vehicle's max health level.
        /// </summary>
        public float MaxHP
        {
            get { return this.m_maxHP; }
            set
            {
                SetMaxHP(value);
            }
        }

        /// <summary>
        /// The HP threshold needed before the vehicle transitions to LowHealth - initially set from HealthAsset but may change as modifications are applied.
        /// </summary>
        public float LowHealthThreshold
        {
            get { return m_lowHealthThreshold; }
        }

        /// <summary>
        /// The HP threshold needed before the vehicle transitions to VeryLowHealth - initially set from HealthAsset but may change as modifications are applied.
        /// </summary>
        public float VeryLowHealthThreshold
        {
            get { return m_veryLowHealthThreshold; }
        }

        /// <summary>
        /// Whether damage is not allowed (useful for scripted cutscenes).
        /// </summary>
        public bool IsDamageDisabled
        {
            get { return this.m_isDamageDisabled; }
            set { this.m_isDamageDisabled = value; }
        }
        #endregion

        #region 'Public Methods'
        /// <summary>
        /// Recalculates max HP + thresholds based on provided value.
        /// </summary>
        public void SetMaxHP(float amount)
        {
            if (m_self.GetObjectType() == GDObjectType.Vehicle)
            {
                // For vehicles the base amount is scaled by the level's VehicleHealthModifier
                // mutator, e.g. 200 with a mutator of 1.5 gives 300. Other object types keep the
                // amount as given.
                m_maxHP = amount * LevelLoadingContext.Instance().GetMutator(Gameplay.Mutator.MutatorType.VehicleHealthModifier);
            }
            else
            {
                m_maxHP = amount;
            }
            // Thresholds are ratios of the scaled max, so they are recomputed here on every max
            // change. With max 300 and a ratio of 0.25, low health starts at 75 HP.
            m_lowHealthThreshold = m_healthAsset.LowHealthThresholdRatio * m_maxHP;
            m_veryLowHealthThreshold = m_healthAsset.VeryLowHealthThresholdRatio * m_maxHP;
        }
        
        /// <summary>
        /// Gets the order in which this component's update is called.
        /// </summary>
        public override int GetUpdateOrder()
        {
            return GDHealthComponent.UpdateOrder;
        }

        /// <summary>
        /// Initialise the GDComponent, sub-classed components should override this to perform what they need to last after all initialisation is complete.
        /// </summary>
        /// <param name="self">GDObject we're being called to initialise as part of.</param>
        public override void InitialiseComponent(GDObject self)
        {
            base.InitialiseComponent(self);

            self.OnUpdateComponent += new GDObject.UpdateDelegate(this.UpdateComponent);
            self.OnObjectDestroyed += new GDObject.ObjectDestroyedDelegate(this.OnDestroyObject);
            self.OnObjectUndestroyed += new GDObject.ObjectUndestroyedDelegate(this.OnUndestroyObject);
            self.OnDealDamage += new GDObject.DealDamageDelegate(this.OnDealDamage);
            self.OnHeal += new GDObject.HealDelegate(this.OnHeal);
            self.OnRestartLevelFlow += new GDObject.OnRestartLevelFlowDelegate(this.OnRestartLevelFlow);
            
            // The health asset is only assigned for vehicles and deployables. Any other type must
            // have it set in the inspector, because SetMaxHP below dereferences it.
            switch (m_self.GetObjectType())
            {
                case GDObjectType.Vehicle:
                    GDVehicleObject vehicle = self as GDVehicleObject;
                    if (vehicle != null)
                    {
                        this.m_healthAsset = vehicle.VehicleAsset.Health;

                        var gameMode = LevelLoadingContext.Instance().GameMode;
                        // The regeneration delay is indexed by game mode. A delay of 0 disables
                        // regeneration in UpdateComponent.
                        this.m_regenerateHealthDelay = vehicle.CommonProperties.HealthRegenerationDelay[(int)gameMode];

                    }
                    break;
                case GDObjectType.Deployable:
                    GDDeployableObject deployable = self as GDDeployableObject;
                    if (deployable)
                    {
                        this.m_healthAsset = deployable.DeployableAsset.Health;
                    }
                    break;

                default:
                    break;
            }
            
            // Racing uses the race health value instead of the normal one.
            if (LevelLoadingContext.Instance().GameArchetype == Gameplay.EGameArchetype.Racing)
            {
                SetMaxHP(this.m_healthAsset.HealthInRace);
            }
            else
            {
                SetMaxHP(this.m_healthAsset.Health);
            }
            // This must run after SetMaxHP, otherwise current, previous and simulated HP would all
            // reset to the old max.
            this.ResetToMaxHP();
        }
        
        /// <summary>
        /// Called once at the start of each frame after the main GDObject->script update has completed.
        /// </summary>
        public void UpdateComponent()
        {
            //If regenerating HP.
            if (IsLocallyControlled && this.m_regenerateHealthDelay > 0)
            {
                //If timer has expired.
                if(this.m_refillHealthCountdownTimer <= 0)
                {
                    //If still need to regen health.
                    if (this.m_currentHP < this.m_maxHP)
                    {
                        GDContext context = this.m_self.Context;
                        // Healing by the full max refills to max in a single step, because
                        // HealInternal clamps the result to m_maxHP.
                        this.HealInternal(this.m_maxHP, ref context, false, null);
                    }
                }
                else
                {
                    // Only after the countdown reaches zero does regeneration begin. Any
                    // authoritative damage resets the countdown to the full delay.
                    this.m_refillHealthCountdownTimer -= Time.deltaTime;
                }
            }

            //Handle HP Change.
            HandleHPChange();
        }
        
        /// <summary>
        /// Revive or reset the object
        /// </summary>
        /// <param name="statusChangeType">Revive, Reset or Undestroy.</param>
        /// <param name="transform">The new position and rotation of the object (if needed).</param>
        /// <param name="context">The context of the event.</param>
        public void OnUndestroyObject(GDStatusChangeType statusChangeType, ref GenericTransform transform, ref GDContext context)
        {
            //Make sure health states are reset.
            ResetToMaxHP();
            // The weapon of the last aggressor is kept here; only the aggressor is cleared.
            this.m_lastAggressor = null;
        }

        /// <summary>
        /// Destroy the object
        /// </summary>
        /// <param name="statusChangetype">Damage or actual destruction.</param>
        /// <param name="context">The context of the event.</param>
        public void OnDestroyObject(GDStatusChangeType statusChangetype, ref GDContext context)
        {
            //Leave any low health states.
            SetState(EState.NormalHealth);
        }
        
        /// <summary>
        /// Called when an object deals any amount of damage to this object.
        /// </summary>
        /// <param name="amount">The amount of damage being dealt.</param>
        /// <param name="affectMode">Defines which instance of this object should be affected if predicted remotely.</param>
        /// <param name="context">The context of the event.</param>
        /// <param name="callback">Called when damage dealing completes - sends information from recipient to dealer.</param>
        public void OnDealDamage(float amount, GDRemoteAffectMode affectMode, ref GDContext context, IGDCallback callback)
        {
            // While damage is disabled every path is skipped, including prediction and the message
            // to the owner.
            if (m_isDamageDisabled)
            {
                return;
            }
            // The owning instance applies damage authoritatively. A remote instance only predicts
            // into the simulated HP and forwards the damage to the owner, which later sends the
            // real value back.
            if (IsLocallyControlled)
            {
                if (context.CurrentAggressor == null || context.CurrentAggressor.IsLocallyControlled)
                {
                    //Local effect - depends on if we are affecting local instances.
                    if ((affectMode & GDRemoteAffectMode.LocalAffectsLocal) != 0)
                    {
                        this.DealDamageInternal(amount, ref context, false, callback);
                    }
                }
                else
                {
                    //Remote effect - depends on if we are affecting local instance (the instance we need to update to remote), but not predicting.
                    if ((affectMode & GDRemoteAffectMode.RemoteAffectsLocal) != 0)
                    {
                        this.DealDamageInternal(amount, ref context, false, callback);
                    }
                }
            }
            else if (this.m_self.Networking != null)
            {
                //If locally controlled.
                if (context.CurrentAggressor != null && context.CurrentAggressor.IsLocallyControlled)
                {
                    //Local effect - depends on if we are affecting remote instance (the instance we need to predict), and not not the best remote of the remote instances.
                    if ((affectMode & GDRemoteAffectMode.LocalAffectsRemote) != 0)
                    {
                        // Prediction is applied before the message is sent, so the local display
                        // reacts immediately. The callback only goes to the owner, never to the
                        // local prediction.
                        this.DealDamageInternal(amount, ref context, true, null);
                        this.SendDealDamage(amount, ref context, callback);
                    }
                }
                else
                {
                    //Remote effect - depends on if we are affecting remote instance, and not not the best remote of the remote instances. (making us the best remote).
                    if ((affectMode & GDRemoteAffectMode.RemoteAffectsRemote) != 0)
                    {
                        //This instance now becomes the best remote instance, and won't predict locally, so we will receive the authoratitve response.
                        this.DealDamageInternal(amount, ref context, true, null);
                        this.SendDealDamage(amount, ref context, callback);
                    }
                }
            }
        }
        
        /// <summary>
        /// Called when an object deals any amount of healing to this object.
        /// </summary>
        /// <param name="amount">The amount of health being healed.</param>
        /// <param name="affectMode">Defines which instance of this object should be affected if predicted remotely.</param>
        /// <param name="context">The context of the event.</param>
        /// <param name="callback">Called when healing completes - sends information from recipient to dealer.</param>
        public void OnHeal(float amount, GDRemoteAffectMode affectMode, ref GDContext context, IGDCallback callback)
        {
            //Check if instance is locally controlled.
            if (IsLocallyControlled)
            {
                if (context.CurrentAggressor == null || context.CurrentAggressor.IsLocallyControlled)
                {
                    //Local effect - depends on if we are affecting local instances.
                    if ((affectMode & GDRemoteAffectMode.LocalAffectsLocal) != 0)
                    {
                        this.HealInternal(amount, ref context, false, callback);
                    }
                }
                else
                {
                    //Remote effect - depends on if we are affecting local instance (the instance we need to update to remote), but not predicting.
                    if ((affectMode & GDRemoteAffectMode.RemoteAffectsLocal) != 0)
                    {
                        this.HealInternal(amount, ref context, false, callback);
                    }
                }
            }
            else if (this.m_self.Networking != null)
            {
                //If locally controlled.
                if (context.CurrentAggressor != null && context.CurrentAggressor.IsLocallyControlled)
                {
                    //Local effect - depends on if we are affecting remote instance (the instance we need to predict), and not not the best remote of the remote instances.
                    if ((affectMode & GDRemoteAffectMode.LocalAffectsRemote) != 0)
                    {
                        this.HealInternal(amount, ref context, true, null);
                        this.SendHeal(amount, ref context, callback);
                    }
                }
                else
                {
                    //Remote effect - depends on if we are affecting remote instance, and not not the best remote of the remote instances. (making us the best remote).
                    if ((affectMode & GDRemoteAffectMode.RemoteAffectsRemote) != 0)
                    {
                        //This instance now becomes the best remote instance, and won't predict locally, so we will receive the authoratative response.
                        this.HealInternal(amount, ref context, true, null);
                        this.SendHeal(amount, ref context, callback);
                    }
                }
            }
        }

        /// <summary>
        /// Called once at the restart of the level flow after the level intro.
        /// </summary>
        public void OnRestartLevelFlow()
        {
            this.m_lastAggressor = null;
            this.ResetToMaxHP();
        }

        /// <summary>
        /// Whether this type of network serialization is enabled. By default the owner is registered to blob transform updates and component messages
        /// </summary>
        public override bool IsNetworkSerializationEnabled()
        {
            return true;
        }

        /// <summary>
        /// The network channel to send network information from this component on.
        /// </summary>
        public override int NetworkSendChannel()
        {
            // The channel is unreliable, so a lost update is replaced by the next serialized
            // value.
            return GDNetworkSubsystem.PEER_TO_PEER_UNRELIABLE_CHANNEL;
        }

        /// <summary>
        /// Deserialize network update.
        /// </summary>
        /// <param name="reader">The reader containing data.</param>
        public override void OnNetworkDeserialize(NetworkUtils.Reader reader)
        {
            // This overwrites the authoritative HP with the owner's value. HandleHPChange then
            // drops any prediction if the value differs from the previous frame.
            this.m_currentHP = reader.ReadPackedSingle();
            
            //Handle HP Change.
            HandleHPChange();
        }

        /// <summary>
        /// Serialize a network update.
        /// </summary>
        /// <param name="writer">The writer storing data.</param>
        public override void OnNetworkSerialize(NetworkUtils.Writer writer)
        {
            writer.WritePackedFloat(this.m_currentHP);
        }
        
        /// <summary>
        /// Send deal damage message to owner.
        /// </summary>
        private void SendDealDamage(float amount, ref GDContext context, IGDCallback callback)
        {
            NetworkUtils.Writer writer = this.m_self.Networking.StartComponentMessage(this, (uint)ENetMessageType.DealDamage);
            context.Serialize(writer);
            writer.WritePackedFloat(amount);
            writer.Write(callback);
            
            this.m_self.Networking.SendToComponentOwner(writer, 0);
        }

        /// <summary>
        /// Send heal message to owner.
        /// </summary>
        private void SendHeal(float amount, ref GDContext context, IGDCallback callback)
        {
            NetworkUtils.Writer writer = this.m_self.Networking.StartComponentMessage(this, (uint)ENetMessageType.Heal);
            context.Serialize(writer);
            writer.WritePackedFloat(amount);
            writer.Write(callback);
            
            this.m_self.Networking.SendToComponentOwner(writer, 0);
        }
        
        /// <summary>
        /// Called when we receive a custom message from the network system.
        /// </summary>
        /// <param name="messageTypeID">8 bit message type ID.</param>
        /// <param name="reader">Reader stream setup to parse 'size' worth of data,</param>
        public override void OnNetworkReceiveMessage(uint messageTypeID, NetworkUtils.Reader reader)
        {
            // The message layout must match SendDealDamage and SendHeal: context, then a packed
            // float amount, then the callback. Everything is read before the switch so the stream
            // is consumed even for an unknown type.
            ENetMessageType messageType = (ENetMessageType)messageTypeID;

            // Read common elements.
            GDContext context;
            context = new GDContext();
            context.Deserialize(reader);
            float amount = reader.ReadPackedSingle();
            IGDCallback callback = reader.ReadIGDCallback();

            switch (messageType)
            {
                case ENetMessageType.DealDamage:
                    // Messages from remote instances are applied authoritatively here, since only
                    // the owner receives them.
                    this.DealDamageInternal(amount, ref context, false, callback);
                    break;

                case ENetMessageType.Heal:
                    this.HealInternal(amount, ref context, false, callback);
                    break;

                default:
                    break;
            }
        }
        #endregion

        #region 'Private Methods'
        /// <summary>
        /// Reset to max HP and clear dynamic states.
        /// </summary>
        private void ResetToMaxHP()
        {
            //Reset any Health States.
            m_currentHP = m_maxHP;
            // Previous HP is set equal to current, so the next HandleHPChange sees no change and
            // fires no HP-change notification for the reset.
            m_previousHP = m_maxHP;
            m_simulatedHP = m_maxHP;
            m_isHPSimulated = false;

            m_refillHealthCountdownTimer = 0.0f;
            
            //Setup normal health states.
            SetState(EState.NormalHealth);
        }

        /// <summary>
        /// Deals <paramref name="amount"/> damage.
        /// </summary>
        /// <param name="amount">The damage amount to deal.</param>
        /// <param name="context">The context of the damage.</param>
        /// <param name="isPredicted">Whether this damage is being performed by a remote instance to predict state.</param>
        /// <param name="callback">Optional callback.</param>
        private void DealDamageInternal(float amount, ref GDContext context, bool isPredicted, IGDCallback callback)
        {
            // Amounts of zero or below are ignored entirely, and the last aggressor is not
            // recorded for them.
            if (amount > 0)
            {
                if ((m_self.Modifications != null) && (m_self.Modifications.IsEnabled(GDModification.Invulnerable)))
                {
                    // Cant be hurt.
                    return;
                }
                else if (isPredicted)
                {
                    //Apply damage to simulated - prediction
                    this.m_simulatedHP = Mathf.Max(0.0f, this.m_simulatedHP - amount);
                    this.m_isHPSimulated = true;
                }
                else
                {
                    float preDamageHP = m_currentHP;

                    //Apply damage to CurrentHP - authoratitive
                    this.m_currentHP = Mathf.Max(0.0f, this.m_currentHP - amount);

                    // This is the HP actually lost after clamping at 0. For example, 30 damage on
                    // 10 HP gives 10, so events and callbacks never report overkill.
                    float dmgAmount = preDamageHP - m_currentHP;

                    if(dmgAmount > 0)
                    {
                        //Callback delegates - we dealt damage.
                        if(m_onDamageDealtDelegate != null)
                        {
                            m_onDamageDealtDelegate(ref context, dmgAmount);
                        }

                        //Register Event - Dealt damage.
                        var eventSystem = GDEventSystem.Instance();
                        eventSystem.RegisterTakeDamageEvent(dmgAmount, ref context);

                        //Handle Damage Refill timer.
                        this.m_refillHealthCountdownTimer = m_regenerateHealthDelay;

                        //Callback.
                        if (callback != null && (context.CurrentAggressor != null))
                        {
                            GDObject callbackObject = context.SelectObject(callback.GetCallbackTarget());
                            if (callbackObject != null)
                            {
                                callbackObject.Callback(callback, dmgAmount, ref context);
                            }
                        }
                    }
                }

                // The aggressor is recorded even for predicted damage. It is not recorded when the
                // target is invulnerable, because of the early return.
                if (context.CurrentAggressor != null)
                {
                    this.m_lastAggressor = context.CurrentAggressor;
                    this.m_lastAggressorWeapon = context.CurrentWeapon;
                    this.m_self.SetLastAggressor(this.m_lastAggressor, context.CurrentWeapon);
                }
            }
        }
        
        /// <summary>
        /// Heal by <paramref name="amount"/>.
        /// </summary>
        /// <param name="amount">The heal amount to apply.</param>
        /// <param name="context">The context of the heal.</param>
        /// <param name="isPredicted">Whether this healing is being performed by a remote instance to predict state.</param>
        /// <param name="callback">Optional callback.</param>
        private void HealInternal(float amount, ref GDContext context, bool isPredicted, IGDCallback callback)
        {
            if (amount > 0)
            {
                if (isPredicted)
                {
                    //Apply heal to predicted.
                    this.m_simulatedHP = Mathf.Min(this.m_maxHP, this.m_simulatedHP + amount);
                    this.m_isHPSimulated = true;
                }
                else
                {
                    float preHealHP = m_currentHP;

                    //Apply heal to CurrentHP.
                    this.m_currentHP = Mathf.Min(this.m_maxHP, this.m_currentHP + amount);

                    // This is the HP actually restored after clamping. A heal of 50 at 90 of 100
                    // reports 10, and a heal at full HP reports nothing.
                    float healAmount = m_currentHP - preHealHP;

                    if(healAmount > 0)
                    {
                        //Register Event - recieved healing.
                        var eventSystem = GDEventSystem.Instance();
                        eventSystem.RegisterReceiveHealingEvent(healAmount, ref context);

                        //Callback.
                        if (callback != null && (context.CurrentAggressor != null))
                        {
                            GDObject callbackObject = context.SelectObject(callback.GetCallbackTarget());
                            if (callbackObject != null)
                            {
                                callbackObject.Callback(callback, healAmount, ref context);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handle changes to HP resulting from damage, healing or destroy.
        /// </summary>
        private void HandleHPChange()
        {
            //We've found our m_currentHP was re-initialised to a higher value by the netcontroller, so reset.
            if (this.m_previousHP <= 0.0f)
            {
                //Assign current health.
                m_currentHP = this.m_previousHP;
                m_simulatedHP = this.m_previousHP;
                m_isHPSimulated = false;
            }
            else if (this.m_previousHP != m_currentHP)
            {
                //Damage taken - change state accordingly.
                if (this.m_currentHP <= 0.0f)
                {
                    //Just died! - We have zero HP so destroy object.
                    if (IsLocallyControlled && this.m_currentHP <= 0.0f)
                    {
                        GDContext context = this.m_self.Context;
                        context.CurrentAggressor = this.m_lastAggressor;
                        context.CurrentWeapon = this.m_lastAggressorWeapon;
                        // Only the controlling instance destroys the object. Remote instances just
                        // enter the Dead state and wait for the status change to arrive over the
                        // network.
                        this.m_self.SetStatus(GDObjectStatus.Destroyed, GDStatusChangeType.OutOfHealth, ref context);
                    }

                    SetState(EState.Dead);
                }
                else if (this.m_currentHP <= this.VeryLowHealthThreshold)
                {
                    SetState(EState.VeryLowHealth);
                }
                else if (this.m_currentHP <= this.LowHealthThreshold)
                {
                    SetState(EState.LowHealth);
                }
                else
                {
                    //Normal HP.
                    SetState(EState.NormalHealth);
                }

                //Makes sense to notify at this point so that OnHpChanged is called once only per group of changes to HP per frame; 
                //as this plays to show damage HUD indications, that will only be one update animation per frame.
                if(this.m_onHpChangedDelegate != null)
                {
                    m_onHpChangedDelegate(this.m_currentHP - this.m_previousHP);
                }
                
                // Prediction is discarded once a real change has been processed. The authoritative
                // value replaces any simulated HP.
                this.m_previousHP = this.m_currentHP;
                this.m_simulatedHP = this.m_currentHP;
                this.m_isHPSimulated = false;
            }
        }

        /// <summary>
        /// Sets the internal vehicle state.
        /// </summary>
        private void SetState(EState state)
        {
            //Whether this instance has changed states.
            if (state != m_state)
            {
                // Start and stop actions run with the last aggressor and weapon, so effects can
                // refer to whoever caused the change.
                GDContext context = this.m_self.Context;
                context.CurrentAggressor = this.m_lastAggressor;
                context.CurrentWeapon = this.m_lastAggressorWeapon;
                
                //Leaving event.
                switch (this.m_state)
                {
                    // The stop action of the old state always runs before the start action of the
                    // new one. Moving from low to very low runs OnLowHealthStop and then
                    // OnVeryLowHealthStart.
                    case EState.LowHealth:
                        {
                            this.m_healthAsset.OnLowHealthStop.Execute(ref context);
                        }
                        break;
                    case EState.VeryLowHealth:
                        {
                            this.m_healthAsset.OnVeryLowHealthStop.Execute(ref context);
                        }
                        break;
                }
                
                //Update state to new state.
                this.m_state = state;
                
                //Entering event
                switch (state)
                {
                    case EState.LowHealth:
                        {
                            this.m_healthAsset.OnLowHealthStart.Execute(ref context);
                        }
                        break;
                    case EState.VeryLowHealth:
                        {
                            this.m_healthAsset.OnVeryLowHealthStart.Execute(ref context);
                        }
                        break;
                    case EState.Dead:
                        {
                        }
                        break;
                }
            }
        }
        #endregion
    }
}
