/*
 * Spawns falling deployables m_spawnAltitude above targets, aimed so that each reaches the
 * target's predicted position after a random fall time. Targets come from a sphere search around
 * Self, from every vehicle with a given state active, or from the current target. When the first
 * two modes find fewer than m_maxNbTargets, the shortfall is filled with unaimed missiles
 * scattered around Self. Deployables come from Self's pool component, and CurrentTarget is set for
 * each spawn and restored afterwards.
 */
using UnityEngine;
using Gameplay;

namespace GameDesign
{
	public class GDActionAirStrike : GDAction
	{
		public enum EAcquireTargetMode
		{
			SearchRadius,
			VehiclesWithStateActive,
			CurrentTarget
		}

		[SerializeField] EAcquireTargetMode m_acquireTargetMode;
		[SerializeField] float m_spawnAltitude = 100.0f;
		[SerializeField] GDRandomFloat m_timeToFall = new GDRandomFloat(0.8f, 1.5f);
		[SerializeField] int m_maxNbTargets = 3;
		[Tooltip("The minimum radius when launching random air strikes")]
		[SerializeField] float m_minRadius = 10.0f;
		[SerializeField] float m_searchRadius = 50.0f;
		[SerializeField] GDObjectFilter m_targetFilter;
		[SerializeField] GDState m_state;
		[SerializeField] GDActionSpawnDeployable m_spawnDeployableAction;

		public float SpawnAltitude { get { return m_spawnAltitude; } }
		public float TimeToFall { get { return m_timeToFall.GetValue(); } }
		public int MaxNbTargets { get { return m_maxNbTargets; } }
		public float MinRadius { get { return m_minRadius; } }
		public float SearchRadius { get { return m_searchRadius; } }
		public GDObjectFilter TargetFilter { get { return m_targetFilter; } } 
		public GDActionSpawnDeployable SpawnDeployableAction { get { return m_spawnDeployableAction; } }

		/// <summary>
		/// Reused sphere for the radius search: its type is set on deserialization, and its centre
		/// and radius on each search.
		/// </summary>
		GDShape m_shape;

		public override void OnAfterDeserialize()
		{
			m_shape.Type = GDShapeType.Sphere;
		}

		public override void Execute(ref GDContext context)
		{
			switch (m_acquireTargetMode)
			{
				case EAcquireTargetMode.SearchRadius:

					m_shape.Position = context.Self.CachedCentre;
					m_shape.Radius = m_searchRadius;
					var gdObjectsFound = GDModule.Instance().AcquireGDObjectList(m_maxNbTargets);
					GDObjectFinder.FindObjectsInShape(gdObjectsFound, m_shape, GDObjectType.Vehicle, m_targetFilter, context.Self);
					// Caps the aimed missiles at m_maxNbTargets. Five found with a cap of 3 gives
					// three aimed missiles and no random ones; one found gives one aimed missile
					// plus two random ones.
					int nbTargets = System.Math.Min(gdObjectsFound.Count, m_maxNbTargets);
					for (int i = 0; i < nbTargets; i++)
					{
						SpawnMissileForTarget(gdObjectsFound[i], ref context);
					}

					if (nbTargets < m_maxNbTargets)
						SpawnRandomMissiles(m_maxNbTargets - nbTargets, ref context);

					GDModule.Instance().ReleaseGDObjectList(gdObjectsFound);

				break;

				case EAcquireTargetMode.VehiclesWithStateActive:
					VehicleSystem vehicleSystem = VehicleSystem.Instance();
					int nbVehicles = vehicleSystem.GetVehicleCount();
					int nbTargetsFound = 0;

					// Every vehicle with the state gets a missile, even beyond m_maxNbTargets;
					// random missiles are added only when fewer than that were found.
					for (int i = 0; i < nbVehicles; i++)
					{
						GDObject vehicle = vehicleSystem.GetVehicle(i);
						GDStatesComponent gdStatesComp = vehicle.GetGameplayComponent<GDStatesComponent>();
						if (gdStatesComp.IsStateActive(m_state))
						{
							++nbTargetsFound;
							SpawnMissileForTarget(vehicle, ref context);
						}
					}

					if (nbTargetsFound < m_maxNbTargets)
						SpawnRandomMissiles(m_maxNbTargets - nbTargetsFound, ref context);
				break;

				case EAcquireTargetMode.CurrentTarget:
					SpawnMissileForTarget(context.CurrentTarget, ref context);
				break;

				default:
				break;
			}
		}

		void SpawnMissileForTarget(GDObject target, ref GDContext context)
		{
			GDObject previousTarget = context.CurrentTarget;
			context.CurrentTarget = target;
			float timeToFall = m_timeToFall.GetValue();
			Vector3 targetCentre = target.CachedCentre;
			Vector3 linearVelocity = target.GetVelocity();
			// Leads the target by its velocity times the fall time, then picks a velocity that
			// covers the straight line from spawn to that point in exactly that time. For a still
			// target with altitude 100 and a fall time of 0.8, the direction is straight down and
			// the speed is 100 / 0.8 = 125.
			Vector3 predictedTargetPosition = targetCentre + linearVelocity * timeToFall;
			Vector3 spawnPosition = targetCentre + Vector3.up * m_spawnAltitude;
			Vector3 spawnDir = (predictedTargetPosition - spawnPosition);
			float spawnDirMagnitude = Vector3.Magnitude(spawnDir);
			Vector3 spawnDirNormalized = spawnDir / spawnDirMagnitude;

			Vector3 spawnVelocity = spawnDirNormalized * (spawnDirMagnitude / timeToFall);
			Quaternion spawnRotation = Quaternion.LookRotation(spawnDirNormalized);

			var deployablePoolComponent = context.Self.GetGameplayComponent<GDDeployablePoolComponent>();

			deployablePoolComponent.ActivateDeployable(m_spawnDeployableAction, Vector3.zero, spawnPosition, spawnRotation, spawnVelocity, ref context);
			context.CurrentTarget = previousTarget;
		}

		void SpawnRandomMissiles(int nbMissiles, ref GDContext context)
		{
			GDObject previousTarget = context.CurrentTarget;
			// Random missiles are activated with no CurrentTarget.
			context.CurrentTarget = null;
			Vector3 targetCentre = context.Self.CachedCentre;
			Vector3 linearVelocity = context.Self.GetVelocity();
			Vector3 spawnPosition = targetCentre + Vector3.up * m_spawnAltitude;

			var deployablePoolComponent = context.Self.GetGameplayComponent<GDDeployablePoolComponent>();

			for (int i = 0; i < nbMissiles; ++i)
			{
				float timeToFall = m_timeToFall.GetValue();
				// Aim comes from Self's position and velocity. The spawn point is then shifted
				// sideways but the velocity is not, so each missile lands at that same offset from
				// Self's predicted position.
				Vector3 predictedTargetPosition = targetCentre + linearVelocity * timeToFall;
				Vector3 spawnDir = (predictedTargetPosition - spawnPosition);
				float spawnDirMagnitude = Vector3.Magnitude(spawnDir);
				Vector3 spawnDirNormalized = spawnDir / spawnDirMagnitude;

				Vector3 spawnVelocity = spawnDirNormalized * (spawnDirMagnitude / timeToFall);
				Quaternion spawnRotation = Quaternion.LookRotation(spawnDirNormalized);

				// The offset lies in the horizontal ZX plane, at a random angle and at a distance
				// between m_minRadius and m_searchRadius.
				float spawnRadius = Random.Range(m_minRadius, m_searchRadius);
				float spawnAngle = Random.Range(0, 360.0f);
				Vector3 offset = Engine.VectorUtils.CreateUnitVectorInZXPlane(spawnAngle) * spawnRadius;

				deployablePoolComponent.ActivateDeployable(m_spawnDeployableAction, Vector3.zero, spawnPosition + offset, spawnRotation, spawnVelocity, ref context);
			}
			context.CurrentTarget = previousTarget;
		}
	}
}
