using UnityEngine;
using Engine;

namespace GameDesign
{
	/// <summary>
	/// Description: Destroys the game object that enters the bounds of this colider.
	/// </summary>
	[RequireComponent(typeof (Collider))]
	public class GDDestroyObjectComponent : GDContraptionObject
	{
		[SerializeField][EnumFlags] [Tooltip("The category of objects to exclude")] GDObjectCategory m_destroyObjectCategory = GDObjectCategory.Vehicle | GDObjectCategory.AbilityItem | GDObjectCategory.GameModeItem | GDObjectCategory.PhysicalObject | GDObjectCategory.FluffObject;
		[SerializeField] GDKillMarker m_killMarker = null;
		[SerializeField] GDKillScreenGraphic m_killScreenGraphic = null;

		[Tooltip("The category of objects to exclude")]
		[SerializeField][EnumFlags] GDObjectCategory m_excludeObjectCategory = 0;

		[Tooltip("The location at which an excluded object will be placed if dropped inside this zone")]
		[SerializeField] GameObject m_safeDropPoint = null;

		[SerializeField] bool m_overrideCurrentAggressor = false;

		[Tooltip("The actions to run when an object is destroyed. The object can be referenced as CurrentAggressor or CurrentTarget in subsequent actions. CurrentPosition is set to the object's position")]
		[SerializeField] GDActionArray m_onDestroyObject = new GDActionArray();

		[SerializeField][Tooltip("The type of destruction")] GDStatusChangeType m_statusChangeType = GDStatusChangeType.OutOfBounds;

		public GameObject SafeDropPoint { get { return m_safeDropPoint; } }
		public override GDKillMarker KillMarkerAsset { get { return m_killMarker; } }
		public override GDKillScreenGraphic KillScreenGraphicAsset { get { return m_killScreenGraphic; } }

		public override GDObjectCategory GetObjectCategory()
		{
			return GDObjectCategory.ExclusionZone;
		}

		public override void OnObjectTriggerEnter(GDObject obj)
		{
			base.OnObjectTriggerEnter(obj);
			// Only the controlling peer acts, so a networked object is destroyed or thrown once
			// rather than by every client.
			if (obj.IsLocallyControlled)
			{
				// When a replacment has been deployed, we want to know it is not its original category that we should use, but the vehicle replacement category.
				// Note: This has been done so that we dont need many checks in the react to object trigger for every single game mode.
				GDObjectCategory obj_category;
				// Deployables acting as vehicle replacements are treated as VehicleReplacement, so
				// each game mode does not need to check for them separately.
				if (obj.Modifications != null && obj.Modifications.IsEnabled(GDModification.BehaveAsVehicleReplacement))
				{
					obj_category = GDObjectCategory.VehicleReplacement;
				}
				else
				{
					obj_category = obj.GetObjectCategory();
				}

				// The destroy mask is checked before the exclusion mask, so a category present in
				// both is destroyed.
				if ((m_destroyObjectCategory & obj_category) != (GDObjectCategory)0)
				{
					DestroyObject(obj);
				}
				else if ((m_excludeObjectCategory & obj_category) != (GDObjectCategory)0)
				{
					Rigidbody objBody = obj.GetRigidBody();
					// Without a safe drop point, or without a rigidbody, an excluded object is
					// destroyed instead.
					if (m_safeDropPoint != null && objBody != null)
					{
						// This gives a one-second ballistic arc to the drop point.
						Vector3 speed = CalculateThrowSpeed(objBody.transform.position, m_safeDropPoint.transform.position, 1f);
						if (obj_category == GDObjectCategory.VehicleReplacement)
						{
							GDDeployableObject deployableToApplyVelocity = obj as GDDeployableObject;
							if (deployableToApplyVelocity != null)
							{
								deployableToApplyVelocity.ApplyExclusionVelocity(speed);
							}
							else
							{
								objBody.velocity = speed;
							}
						}
						else
						{
							GDDeployableObject checkDeployableCanBeBumped = obj as GDDeployableObject;
							if (checkDeployableCanBeBumped != null)
							{
								// Note: if an object should not be moved by the exclusion zone, this is normally because it is needed somewhere so dont throw it.
								if (checkDeployableCanBeBumped.DeployableAsset.CanBeBumpedByExclusionZones == true)
								{
									objBody.velocity = speed;
								}
							}
							else
							{
								objBody.velocity = speed;
							}
						}
					}
					else
					{
						DestroyObject(obj);
					}
				}
			}
		}

		protected override GDEntrantObject GetNetworkOwnerEntrant()
		{
			// Cannot be shot
			return null;
		}

		void DestroyObject(GDObject obj)
		{

			GDObject originalAggressor = obj.GetLastRecentAggressor();

			GDContext context;
			// Kill credit goes to the object's last recent aggressor, with this zone as proxy,
			// unless an override is set or there is no aggressor.
			if (originalAggressor == null || m_overrideCurrentAggressor)
			{
				context = m_context;
			}
			else
			{
				context = originalAggressor.Context;
				// This writes into a copy of the aggressor's Context struct, assuming GDContext is
				// a struct, so the stored context is not altered.
				context.ProxiedAggressor = this;
			}
			context.CurrentTarget = obj;
			context.CurrentPosition = obj.transform.position;
			// CurrentAggressor is set to the victim itself, matching the tooltip that the object
			// can be referenced by either name.
			context.CurrentAggressor = obj;

			obj.SetStatus(GDObjectStatus.Destroyed, m_statusChangeType, GDRemoteAffectMode.LocalAffectsLocal | GDRemoteAffectMode.RemoteAffectsLocal, ref context);
		}

		public override void NotifyKilledObject(ref GDContext context)
		{
			// Actions run both for direct kills and for kills credited through a proxy aggressor.
			m_onDestroyObject.Execute(ref context);
			base.NotifyKilledObject(ref context);
		}

		public override void NotifyProxiedKillObject(ref GDContext context)
		{
			m_onDestroyObject.Execute(ref context);
			base.NotifyProxiedKillObject(ref context);
		}

		// Calculates the speed required for the object to land at target from origin
		Vector3 CalculateThrowSpeed(Vector3 origin, Vector3 target, float timeToTarget)
		{
			// Define the distance x and y first
			Vector3 distance = target - origin;
			Vector3 distanceXZ = distance;
			distanceXZ.y = 0.0f;
			float distanceY = distance.y;
			float horizontalDistance = distanceXZ.magnitude;

			float time = timeToTarget;

			// Calculate initial velocities :
			// Vx = Dx/T
			// Vy = (Dy + ½gT²)/T
			float velocityY = (distanceY / time) + 0.5f * Physics.gravity.magnitude * time;
			float velocityXZ = horizontalDistance / time;

			Vector3 velocity = distanceXZ.normalized;
			velocity *= velocityXZ;
			velocity.y = velocityY;

			return velocity;
		}

		/// <summary>
		/// These check only the exclusion mask. The object overload uses the raw category and
		/// ignores vehicle-replacement behaviour.
		/// </summary>
		public bool IsExclusionZoneFor(GDObjectCategory category)
		{
			return (m_excludeObjectCategory & category) != (GDObjectCategory)0;
		} 

		public bool IsExclusionZoneFor(GDObject other)
		{
			return (m_excludeObjectCategory & other.GetObjectCategory()) != (GDObjectCategory)0;
		} 
	}
}
