/*
 * Base for contraptions whose position and rotation map straight onto their transform. Awake fills
 * the object context with itself as Self and no owner. Start runs Initialise, and while the object
 * is valid UpdateObject calls Tick at a fixed interval. Initialise builds an optional weapon,
 * collects off-mesh links and bounds, and sets the status to Active before settling validity.
 */
using Engine;
using UnityEngine;
namespace GameDesign {
	public abstract class GDContraptionObject : GDObject {
		protected float m_tickCountdownTimer;
		protected OffMeshLink[] m_offmeshLinks;
		public override Vector3 Position {
			get {
				return this.m_transform.position;
			}
			set {
				this.m_transform.position = value;
			}
		}
		public override Quaternion Rotation {
			get {
				return this.m_transform.rotation;
			}
			set {
				this.m_transform.rotation = value;
			}
		}
		public OffMeshLink[] OffMeshLinks {
			get {
				return this.m_offmeshLinks;
			}
		}
		public virtual GDContraption ContraptionAsset {
			get {
				return null;
			}
		}
		public override GDObjectType GetObjectType() {
			return GDObjectType.Contraption;
		}
		public override bool IsTargetableBy(GDObject obj) {
			return false;
		}
		public override bool IsFindableBy(GDObject obj) {
			return false;
		}
		public override Vector3 GetVelocity() {
			if (this.m_rigidBody != null) {
				return this.m_rigidBody.velocity;
			}
			return Vector3.zero;
		}
		public override void Awake() {
			base.Awake();
			this.m_context.Self = this;
			this.m_context.Owner = null;
			this.m_context.OwnerVehicle = null;
		}
		public override void Start() {
			base.Start();
			this.Initialise();
		}
		public override void UpdateObject() {
			base.UpdateObject();
			if (this.IsValid) {
				// Adding the interval instead of resetting keeps the overshoot. With a 0.1 s
				// interval and the timer at -0.02, Tick runs and the timer becomes 0.08, so ticks
				// average one interval apart even with uneven frames.
				if (this.m_tickCountdownTimer <= 0f) {
					this.Tick();
					this.m_tickCountdownTimer += GDConstants.TickInterval;
				}
				this.m_tickCountdownTimer -= Time.deltaTime;
			}
		}
		public override void Initialise() {
			this.InitialiseObject();
			GDWeaponEntry weaponEntry = this.GetWeaponEntry();
			if (weaponEntry != null && weaponEntry.Weapon != null) {
				// A weapon supplied by a subclass is built under new child GameObjects named
				// Gameplay and Weapon, parented so it follows this object's transform.
				GameObject gameplayObject = new GameObject("Gameplay");
				gameplayObject.transform.SetParent(base.transform, false);
				GameObject weaponObject = new GameObject("Weapon");
				weaponObject.transform.SetParent(gameplayObject.transform, false);
				weaponEntry.Create(this, weaponObject, null);
			}
			// Links are gathered after the weapon hierarchy is added, so any links under it are
			// included.
			this.m_offmeshLinks = base.GetComponentsInChildren<OffMeshLink>();
			this.InitialiseGameplayComponents();
			this.CalculateObjectBounds(base.transform);
			this.CalculateHitboxBounds();
			this.SetInitialStatus(GDObjectStatus.Active);
			// Validity is settled last, so an override of InitialiseValidity, such as the loot
			// box's, sees status and bounds already in place.
			this.InitialiseValidity();
		}
		protected override GDEntrantObject GetNetworkOwnerEntrant() {
			return null;
		}
		public override void UpdateCachedPositionalData(bool force) {
			// Immobile contraptions skip the refresh unless forced, and the base call always
			// receives false.
			if (this.IsMobile || force) {
				base.UpdateCachedPositionalData(false);
			}
		}
		public virtual void OnTriggerEnter(Collider collider) {
			this.OnTriggerEnterInternal(collider);
		}
		public virtual void OnTriggerStay(Collider collider) {
			this.OnTriggerStayInternal(collider);
		}
		public virtual void OnTriggerExit(Collider collider) {
			this.OnTriggerExitInternal(collider);
		}
		public virtual bool IsMobile {
			get {
				return false;
			}
		}
		public virtual void Tick() {
		}
		protected virtual GDWeaponEntry GetWeaponEntry() {
			return null;
		}
		public override bool CanChangeStatusTo(GDObjectStatus status, GDStatusChangeType statusChangeType, ref GDContext context) {
			// A contraption can never be moved to Destroyed. Other changes follow the base rules.
			return status != GDObjectStatus.Destroyed && base.CanChangeStatusTo(status, statusChangeType, ref context);
		}
	}
}
