/*
 * Holds the designer-tuned settings for a projectile weapon: capacity, fire rate, spread, range,
 * speed, physics material values, collision layers, target filtering, action lists for projectile
 * events, and FX names. Every field is private and serialized, and each is exposed through a
 * read-only property, so nothing here computes or changes at run time. The projectile logic
 * classes read these values. The radius override picks the collision radius, Range caps ballistic
 * flight, Bounces, Bounciness, Friction and the drags drive the bouncing physics object, and
 * TargetFilter decides whether a hit counts as a target or a non-target.
 */
namespace GameDesign
{
	using System;
	using UnityEngine;
	using Engine;

	[Serializable]
	public class GDProjectileGameplayData
	{
		/// <summary>
		/// Bit flags: the values are powers of two so they can be combined, e.g. RateOfFire |
		/// ReloadTime = 3 selects both and None = 0 selects neither.
		/// </summary>
		[Flags]
		public enum ERoFModificationAppliesTo
		{
			None = 0,
			RateOfFire = 1,
			ReloadTime = 2
		}

		public enum ESpreadType
		{
			Fan,
			Cone
		}

		/// <summary>
		/// Bit set choosing which of rate of fire and reload time a rate-of-fire modification acts
		/// on; the default is None.
		/// </summary>
		[SerializeField][EnumFlags] private ERoFModificationAppliesTo m_rateOfFireModificationAppliesTo;

		[SerializeField][Tooltip("Max Projectile Count. Requires reloading to apply.")]  private int m_maxProjectileCount = 10;
		/// <summary>
		/// The logic classes use this value when it is &gt;= 0 and fall back to the logic data's
		/// Radius otherwise. The default -1 therefore keeps the art radius, while 0 is a real
		/// override: it makes the ballistic logic switch from a sphere cast to a plain ray cast.
		/// </summary>
		[Tooltip("The Radius of the projectile. Any null or positive value will override the value setup by Art.")]
		[SerializeField]  private float m_projectileRadius = -1;
		/// <summary>
		/// The inspector clamps this to 0.1 to 60 shots per second; the default 5 means one shot
		/// every 0.2 s.
		/// </summary>
		[SerializeField][Range (0.1f, 60)][Tooltip("Number of shots per second.")]  private float m_rateOfFire = 5;
		[SerializeField][Tooltip("Number of projectiles to emit simultaneously in a shot")]  private int m_projectilesInShot = 1;
		/// <summary>
		/// A half-angle: a value of X lets projectiles deviate up to X degrees either side of the
		/// aim direction, and ESpreadType chooses a flat fan or a full cone.
		/// </summary>
		[SerializeField][Tooltip("The angle of the projectile spread, in degrees. 0 = projectiles are emitted in a straight line, X = proejctiles emitted within -X and X degreees of their intended direction.")]  private float m_spreadAngle = 0;
		/// <summary>
		/// The ballistic logic sums the distance of each step against this. The step that would
		/// pass it is shortened to end exactly on the range, and the projectile then expires there
		/// unless that final cast hits something.
		/// </summary>
		[Tooltip("The maximum range of the weapon. ")]
		[SerializeField]  private float m_range = 100;
		[SerializeField][Tooltip("The speed of the projectiles")]  private float m_speed = 100;
		[SerializeField][Tooltip("Type of projectile spreading. Fan = no vertical variation, spread on a flat plane. Cone = full angular variation, shots are within a cone.")]  private ESpreadType m_spreadType = ESpreadType.Fan;
		/// <summary>
		/// Tooltip example: 50 lets the launch speed fall anywhere from 100% to 150% of Speed.
		/// </summary>
		[SerializeField][Tooltip("The percentage variation of the speed at which the projectiles are emitted. 0% = no variation, 50% = speed between 100% and 150%")]  private float m_speedRandomnessPercent = 0;
		/// <summary>
		/// Written once into the bouncing projectile's collider material when its logic is built,
		/// so edits after construction do not reach existing projectiles.
		/// </summary>
		[SerializeField][Tooltip("How much the projectile bounces")][Range (0, 1)]  private float m_bounciness = 0.8f;
		/// <summary>
		/// The bouncing logic expires a projectile on a qualifying collision once this many bounces
		/// have been counted. With 2, the first two collisions bounce and the third expires it;
		/// with 0 the limit check never trips.
		/// </summary>
		[SerializeField][Tooltip("Max number of bounces. Only works if the projectile has been set to bounce by Art. 0 = infinite.")]  private int m_bounces = 0;
		/// <summary>
		/// Copied into the collider material's dynamic friction at construction, alongside
		/// bounciness.
		/// </summary>
		[SerializeField][Tooltip("The friction between the projectile and the ground")]  private float m_friction = .1f;
		/// <summary>
		/// Drag and angular drag are copied onto the bouncing projectile's rigidbody at
		/// construction.
		/// </summary>
		[Tooltip("The drag of rigid body")]
		[SerializeField]  private float m_drag = 0.0f;
		[SerializeField][Tooltip("The angular drag of the rigid body")]  private float m_angularDrag = .1f;
		/// <summary>
		/// Passed as the layer mask to the ballistic sphere and ray casts, so only these layers can
		/// stop the projectile.
		/// </summary>
		[SerializeField][Tooltip("Physics layers the projectile collides with.")]  private LayerMask m_collideWith = GDConstants.DefaultProjectileMask;
		/// <summary>
		/// When null, any hit GDObject counts as a target; otherwise TestObject(hitObject, owner)
		/// must pass. A failing object, or a collider with no GDObject, goes to the non-target
		/// path.
		/// </summary>
		[Tooltip("Optional: objects that will trigger a final collision for the projectile. Leaving it empty will consider all GDObjects as valid targets")]
		[SerializeField]  private GDObjectFilter m_targetFilter;
		/// <summary>
		/// Magnitude of the push applied along the projectile's velocity direction to physical and
		/// fluff objects it hits; 0 or less disables the push.
		/// </summary>
		[SerializeField][Tooltip("The amount of force (impulse) applied to hit physicals")]  private float m_forceAppliedToPhysicals = 10;

		/// <summary>
		/// Each action list starts empty (size 0). Which list runs follows the hit classification
		/// made with TargetFilter.
		/// </summary>
		[Tooltip("Called when a projectile hits a GDObject. Use 'Current Target' in subsequent action to refer to the hit object. " +
			"Use 'Current Position' to refer to the impact position")]
		[SerializeField][ExtendedArrayColour (10214875)]  private GDActionArray m_onProjectileHitTarget = new GDActionArray(0);
		[Tooltip("Called when a projectile hits an invalid GDObject or a non-GDObject collider. Use 'Current Target' in subsequent action to refer "+
			"to the hit object. Use 'Current Position' to refer to the impact position")]
		[SerializeField][ExtendedArrayColour (10214875)] private GDActionArray m_onProjectileHitNonTarget = new GDActionArray(0);
		[SerializeField][ExtendedArrayColour (10214875)][Tooltip("Called when a projectile bounces. Use 'Current Position' to refer to the impact position")]
		private GDActionArray m_onProjectileBounce = new GDActionArray(0);
		[SerializeField][ExtendedArrayColour (10214875)][Tooltip("Called when a projectile expires. Use 'Current Position' to refer to the impact position")]
		private GDActionArray m_onProjectileExpires = new GDActionArray(0);
		[Tooltip("Called when a boomerang projectile starts being pulled back. Use 'Current Position' to refer to the impact position")]
		[SerializeField][ExtendedArrayColour (10214875)]  private GDActionArray m_onProjectileStartsReturning = new GDActionArray(0);
		[SerializeField][ExtendedArrayColour (10214875)][Tooltip("Called when a boomerang projectile has returned. Use 'Current Position' to refer to the impact position")]
		private GDActionArray m_onProjectileReturned = new GDActionArray(0);

		/// <summary>
		/// The FX name lists below refer to this prefab as the Additional FX Prefab; each list
		/// starts empty.
		/// </summary>
		[Tooltip("Attaches a prefab to each projectile")]
		[SerializeField]  private GameObject m_attachedFXPrefab;
		[SerializeField][Tooltip("FX to play on the Additional FX Prefab when the projectile is spawned.")]  private StringArray m_playProjectileFXOnSpawn = new StringArray(0);
		[SerializeField][Tooltip("FX to play on the Additional FX Prefab when the projectile bounces.")]  private StringArray m_playProjectileFXOnBounce = new StringArray(0);
		[Tooltip("FX to stop on the Additional FX Prefab when the projectile is destroyed.")]
		[SerializeField]  private StringArray m_stopProjectileFXOnDestroy = new StringArray(0);
		[SerializeField][Tooltip("FX to play on the Additional FX Prefab when the projectile hits a target.")]  private StringArray m_playProjectileFXOnHitTarget = new StringArray(0);
		[SerializeField][Tooltip("FX to play on the Additional FX Prefab when the projectile hits a non-target.")]  private StringArray m_playProjectileFXOnHitNonTarget = new StringArray(0);
		[Tooltip("FX to play on the Additional FX Prefab when the projectile expires.")]
		[SerializeField]  private StringArray m_playProjectileFXOnExpire = new StringArray(0);

		#region Accessors
		public int MaxProjectileCount { get { return m_maxProjectileCount; } }
		public float ProjectileRadius { get { return m_projectileRadius; } }

		public float RateOfFire { get { return m_rateOfFire; } }
		public ERoFModificationAppliesTo RateOfFireModificationAppliesTo { get { return m_rateOfFireModificationAppliesTo; } }
		public int ProjectilesInShot { get { return m_projectilesInShot; } }
		public float SpreadAngle { get { return m_spreadAngle; } }
		public ESpreadType SpreadType { get { return m_spreadType; } }

		public float Range { get { return m_range; } }
		public float Speed { get { return m_speed; } }
		public float SpeedRandomnessPercent { get { return m_speedRandomnessPercent; } }
		public int Bounces { get {return m_bounces; } }
		public float Bounciness { get { return m_bounciness; } }
		public float Friction { get { return m_friction; } }
		public float Drag { get { return m_drag; } }
		public float AngularDrag { get { return m_angularDrag; } }
		public LayerMask CollideWith { get { return m_collideWith; } }
		public GDObjectFilter TargetFilter { get { return m_targetFilter; } }
		public float ForceAppliedToPhysicals { get { return m_forceAppliedToPhysicals; } }

		public GDActionArray OnProjectileHitTarget { get { return m_onProjectileHitTarget; } }
		public GDActionArray OnProjectileHitNonTarget { get { return m_onProjectileHitNonTarget; } }
		public GDActionArray OnProjectileBounce { get { return m_onProjectileBounce; } }
		public GDActionArray OnProjectileExpires { get { return m_onProjectileExpires; } }
		public GDActionArray OnProjectileStartsReturning { get { return m_onProjectileStartsReturning; } }
		public GDActionArray OnProjectileReturned { get { return m_onProjectileReturned; } }

		public GameObject AttachedFXPrefab { get { return m_attachedFXPrefab; } }
		public StringArray PlayProjectileFXOnSpawn { get { return m_playProjectileFXOnSpawn; } }
		public StringArray PlayProjectileFXOnBounce { get { return m_playProjectileFXOnBounce; } }
		public StringArray StopProjectileFXOnDestroy { get { return m_stopProjectileFXOnDestroy; } }
		public StringArray PlayProjectileFXOnHitTarget { get { return m_playProjectileFXOnHitTarget; } }
		public StringArray PlayProjectileFXOnHitNonTarget { get { return m_playProjectileFXOnHitNonTarget; } }
		public StringArray PlayProjectileFXOnExpire { get { return m_playProjectileFXOnExpire; } }
		#endregion
	}
}
