/*
 * Preallocates pools of deployable objects, one per prefab, from this component's serialised list
 * and, for vehicles, also from the vehicle asset. The context overload of ActivateDeployable finds
 * spawn objects and their model nodes. It computes a velocity in ActivateDeployableWithVelocity
 * and passes each spawn to the position overload, which adjusts the transform, applies the spawn
 * mode, then queues or activates. Queued spawns are activated only after every spawn point has
 * been processed. ReleaseDeployable returns instances to the pool for their prefab, and owner
 * destruction or invalidation destroys or detaches handed-out instances.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;

namespace GameDesign
{
	public class GDDeployablePoolComponent : GDEntrantComponent
	{
		struct Entry
		{
			/// <summary>
			/// Holds the preallocated instances for one prefab; its Used collection enumerates
			/// those currently handed out.
			/// </summary>
			public GDObjectPool<GDDeployableObject>	Pool;
		}
		
		/// <summary>
		/// Each serialised entry supplies a prefab and how many instances to create for it.
		/// </summary>
		[SerializeField]
		GDDeployablePoolArray		m_deployables = new GDDeployablePoolArray( 0 );
		
		/// <summary>
		/// Keyed by prefab, so activation and release find pools by prefab; a prefab listed twice
		/// makes Dictionary.Add throw in CreatePools.
		/// </summary>
		Dictionary<GameObject, Entry>		m_deployablePools;
		/// <summary>
		/// Every instance created by SpawnDeployable across all pools, used for detaching, context
		/// updates and network IDs.
		/// </summary>
		List<GDDeployableObject>			m_deployableInstances;

		/// <summary>
		/// Scratch list for overlap queries in ActivateDeployableInternal, cleared before each
		/// query.
		/// </summary>
		List<GDObject>					m_intersectingDeployables;
		
		/// <summary>
		/// Combined with the owner's UniqueID to give each networked instance a distinct ID; both
		/// SpawnDeployable and OnNetworkInitialised advance it, so an instance can be given a
		/// second ID with a later counter value.
		/// </summary>
		int								m_spawnCounter;

		/// <summary>
		/// A spawn whose transform and velocity have already passed the spawn mode checks, waiting
		/// to be activated.
		/// </summary>
		struct SpawnEntry {
			public GDActionSpawnDeployable 	Action;
			public Vector3					Position;
			public Quaternion				Rotation;
			public Vector3					Velocity;
		};
		
		List<SpawnEntry>				m_spawnTempList;
		/// <summary>
		/// While true, the position overload of ActivateDeployable queues into m_spawnTempList
		/// instead of activating.
		/// </summary>
		bool							m_queueSpawning;


		/// <summary>
		/// Static, so one parent object is shared by the deployables of every instance of this
		/// component; the first component to initialise creates it.
		/// </summary>
		static GameObject s_deployableRootObject;
		
		public GDDeployablePoolArray	Deployables		{ get { return m_deployables; } set { m_deployables=value; } }


		#region GDComponent
		
		public override void InitialiseComponent (GDObject self)
		{
			base.InitialiseComponent (self);
			
			m_self.OnObjectDestroyed += OnObjectDestroyed;
			
			m_deployablePools = new Dictionary<GameObject, Entry>();
			
			m_deployableInstances = new List<GDDeployableObject>( 16 );

			m_intersectingDeployables = new List<GDObject>( 32 );
			
			m_spawnTempList = new List<SpawnEntry>( 3 );
			
			LevelManager	levelManager = LevelManager.Instance();
			
			// The root object and all pool instances are created between these two level manager
			// calls.
			levelManager.BeginAddGameObjectsToLevel();
			{
				if (s_deployableRootObject == null)
				{
					s_deployableRootObject = new GameObject("Deployables");
				}
				Transform	rootTransform = s_deployableRootObject.transform;
			
				CreatePools( m_deployables, rootTransform );
				
				// Vehicles get extra pools from their asset in addition to the serialised ones.
				GDVehicleObject	vehicle = self as GDVehicleObject;
				if (vehicle != null)
				{
					GDDeployablePoolArray	vehicleDeployables = vehicle.VehicleAsset.DeployablePools;
					CreatePools( vehicleDeployables, rootTransform );
				}
				
			}
			levelManager.EndAddGameObjectsToLevel();
		}
		
		public override void OnBecomeInvalid ()
		{
			// Detach spawned deployables
			for(int i=0, count=m_deployableInstances.Count; i < count; ++i)
			{
				GDDeployableObject	deployableObject = m_deployableInstances[i];
				
				// Destroyed Unity objects compare equal to null, so stale entries are skipped.
				if ( deployableObject != null && deployableObject.gameObject != null )
				{
					deployableObject.DetachFromParent ();
				}
			}

			base.OnBecomeInvalid ();
		}

		public override void OnSetVehicle (GDVehicleObject vehicle)
		{
			base.OnSetVehicle (vehicle);

			// Update Context for each spawned deployable with this new vehicle instance
			for(int i = 0, count = m_deployableInstances.Count; i < count; ++i)
			{
				// Keeps each instance's context owner vehicle matched to the vehicle this
				// component is now set on.
				m_deployableInstances[i].SetContextOwnerVehicle (vehicle);
			}
		}

		#endregion

		#region Event
	
		public void OnObjectDestroyed ( GDStatusChangeType changeType, ref GDContext context )
		{
			var poolsEnum = m_deployablePools.GetEnumerator();
			while (poolsEnum.MoveNext())
			{
				// Only instances currently handed out are visited; idle pooled ones are left
				// alone.
				var usedEnum = poolsEnum.Current.Value.Pool.Used.GetEnumerator();
				while (usedEnum.MoveNext())
				{
					var deployableObj = usedEnum.Current;
					
					// Only deployables whose asset asks for it are destroyed, and only from
					// Spawning or Active, so ones already inactive or destroyed are not set again.
					if ( deployableObj.DeployableAsset.DestoyWithOwner)
					{
						GDObjectStatus	objectStatus = deployableObj.Status;
						
						if (objectStatus == GDObjectStatus.Spawning ||
							objectStatus == GDObjectStatus.Active)
						{
							deployableObj.SetStatus( GDObjectStatus.Destroyed, ref context );
						}
					}
				}
			}
		}
	
		#endregion
		
		#region Public Methods

		/// <summary>
		/// Static scratch list filled by GetModelNodes and shared by all instances of this
		/// component.
		/// </summary>
		static List<ModelNode>	s_scrathModelNodesList = new List<ModelNode>(4);

		public void ActivateDeployable (GDActionSpawnDeployable spawnDeployableAction, ref GDContext context)
		{

			if (context.Self.IsLocallyControlled)
			{
				// Spawns collected during the loop below are held until the selected objects have
				// been released.
				m_spawnTempList.Clear();
				m_queueSpawning = true;
	
				List<GDObject>	selectedObjects = context.SelectObjects (spawnDeployableAction.SpawnRelativeTo);
				for(int i = 0, objectCount = selectedObjects.Count; i < objectCount; ++i)
				{
						GDObject	spawnVehicle = selectedObjects[i];
						
						// An object without the named spawn nodes spawns once at its cached
						// position and rotation instead.
						spawnVehicle.GetModelNodes(spawnDeployableAction.SpawnPointModelNode, s_scrathModelNodesList);
						int	count = s_scrathModelNodesList.Count;
						if (count > 0)
						{
							Vector3	offsetFromOriginIfUsingNodes = Vector3.zero;
							if (spawnDeployableAction.TestRearCollisions &&
								spawnDeployableAction.RearCollisionsTestMode == GDActionSpawnDeployable.ERearTestMode.Group)
							{
								// Group mode averages the node positions, e.g. nodes at x=1 and
								// x=3 give x=2. FixSpawnOrigin corrects that average once from the
								// object's centre, and the same offset moves every node so the
								// group keeps its shape.
								Vector3	fixedOrigin = Vector3.zero;
								for(int j = 0; j < count; ++j)
								{
									fixedOrigin += s_scrathModelNodesList[j].Transform.position;
								}
								fixedOrigin /= count;
								
								offsetFromOriginIfUsingNodes = spawnDeployableAction.FixSpawnOrigin(spawnVehicle.CachedCentre, fixedOrigin) - fixedOrigin;
							}
												
							for(int j = 0; j < count; ++j)
							{
								Transform	modelNodeTransform = s_scrathModelNodesList[j].Transform;
								
								ActivateDeployableWithVelocity (
									spawnDeployableAction,
									spawnVehicle,
									modelNodeTransform.position + offsetFromOriginIfUsingNodes,
									modelNodeTransform.rotation,
									ref context);
							}					
						}
						else
						{
							ActivateDeployableWithVelocity (
								spawnDeployableAction,
								spawnVehicle,
								spawnVehicle.CachedPosition,
								spawnVehicle.CachedRotation,
								ref context);
						}
				}
				// The selection list is handed back to the context before the queued spawns run.
				context.ReleaseSelectedObjects (selectedObjects);
				
				m_queueSpawning = false;
				// Queued spawns are activated in the order they were added.
				for(int i = 0, count = m_spawnTempList.Count; i < count; ++i)
				{
					SpawnEntry	spawnEntry = m_spawnTempList[i];
					
					ActivateDeployableInternal(
						spawnEntry.Action,
						spawnEntry.Position,
						spawnEntry.Rotation,
						spawnEntry.Velocity,
						ref context);	
				}
			}
		}
		
		/// <summary>
		/// Activates the deployable.
		/// </summary>
		/// <param name='originPosition'>
		/// Origin of the spawn - used for validity checks.
		/// </param>
		/// <param name='position'>
		/// Position of the object.
		/// </param>
		/// <param name='rotation'>
		/// Rotation of the object.
		/// </param>
		/// <param name='velocity'>
		/// Velocity of the object. This is supplied from the caller as conversion from transform and velocity can 
		/// vary depending on what triggers the spawn.
		/// </param>
		/// <param name='context'>
		/// Context from the caller.
		/// </param>
		public void ActivateDeployable (
			GDActionSpawnDeployable spawnDeployableAction,
			Vector3 originPosition,
			Vector3 position,
			Quaternion rotation,
			Vector3 velocity,
			ref GDContext context)
		{
			// Calls on objects that are not locally controlled do nothing.
			if (IsLocallyControlled)
			{
				
				// Individual mode corrects each spawn position separately from its own origin,
				// unlike the group offset in the other overload.
				if (spawnDeployableAction.TestRearCollisions &&
					spawnDeployableAction.RearCollisionsTestMode == GDActionSpawnDeployable.ERearTestMode.Individual)
				{
					position = spawnDeployableAction.FixSpawnOrigin(originPosition, position);
				}
				
				// Flattens the rotation to a yaw by zeroing the forward vector's y and rebuilding
				// it with LookRotation; FaceCamera first replaces forward with the top-down
				// camera's pan direction when level properties exist.
				if (spawnDeployableAction.MakeSpawnTransformHorizontal)
				{
					Vector3	forward = rotation * Vector3.forward;
					
					if ( spawnDeployableAction.FaceCamera )
					{
						var levelProperties = (LevelProperties)Engine.LevelManager.Instance().GetCurrentLevelProperties();
						if (levelProperties != null)
						{
							var	panAngle = levelProperties.CameraProperties.TopDown.PanAngle;
							forward = VectorUtils.CreateUnitVectorInZXPlane (panAngle);
						}
					}
					
					forward.y = 0.0f;
					
					rotation = Quaternion.LookRotation (forward);
				}
				
				bool	blockSpawn = false;
				// AtLocation keeps the position; AtLocationIfAllowed blocks on a failed test but
				// keeps the original position; OnTheGroundIfAllowed moves to the tested position;
				// CurrentTransform takes position and rotation from the context, overriding the
				// horizontal adjustment.
				switch (spawnDeployableAction.SpawnMode)
				{
				case GDActionSpawnDeployable.ESpawnMode.AtLocation:
					break;
									
					case GDActionSpawnDeployable.ESpawnMode.AtLocationIfAllowed:
					{
						Vector3	testedPosition;
						if (!spawnDeployableAction.CanSpawnAtPosition( position, originPosition, out testedPosition))
						{
							blockSpawn = true;
						}
						break;
					}
				
				case GDActionSpawnDeployable.ESpawnMode.OnTheGroundIfAllowed:
					{
						Vector3	testedPosition;
						if (spawnDeployableAction.CanSpawnAtPosition( position, originPosition, out testedPosition))
						{
							position = testedPosition;
						}
						else
						{
							blockSpawn = true;
						}
						break;
					}
					
				case GDActionSpawnDeployable.ESpawnMode.CurrentTransform:
					position = context.CurrentPosition;
					rotation = context.CurrentRotation;
					break;
				}
				
				
				if (!blockSpawn)
				{
					// Only the context overload sets queueing, so direct callers activate
					// immediately.
					if (m_queueSpawning)
					{
						SpawnEntry	spawnEntry;
						
						spawnEntry.Action = spawnDeployableAction;
						spawnEntry.Position = position;
						spawnEntry.Rotation = rotation;
						spawnEntry.Velocity = velocity;
						
						m_spawnTempList.Add (spawnEntry);
					}
					else
					{
						ActivateDeployableInternal (
							spawnDeployableAction,
							position,
							rotation,
							velocity,
							ref context);
					}
				}
			}
		}
		
		public void ReleaseDeployable (GDDeployableObject obj)
		{
			// A prefab with no pool here is ignored.
			if (IsLocallyControlled)
			{
				Entry entry;
				if ( m_deployablePools.TryGetValue(obj.Prefab, out entry))
				{
					entry.Pool.ReleaseObject (obj);
				}
			}
		}
		#endregion
		
		
		
		#region Private Methods
		
		void CreatePools (GDDeployablePoolArray vehicleDeployables, Transform parentTransform)
		{
			// Every instance for each pool is created up front; later activation only draws from
			// these.
			for(int i=0, entryCount=vehicleDeployables.Length; i < entryCount; ++i)
			{
				GDDeployablePool	deployableEntry = vehicleDeployables[i];
				
				Entry	entry;
				entry.Pool = new GDObjectPool<GDDeployableObject>( deployableEntry.InstanceCount );
				
				for(int j = 0; j < deployableEntry.InstanceCount; ++j)
				{
					GDDeployableObject	deployableObject = SpawnDeployable( deployableEntry.Prefab, parentTransform );
					
					entry.Pool.Add( deployableObject );
				}
				
				m_deployablePools.Add( deployableEntry.Prefab, entry );
			}
		}
		
		GDDeployableObject	SpawnDeployable (GameObject prefab, Transform parentTransform)
		{
			GameObject		deployableGameObj = Instantiate( prefab ) as GameObject;
			deployableGameObj.transform.SetParent( parentTransform, false );
			// Names the instance after its owner and prefab, e.g. "Tank's Mine".
			deployableGameObj.name = string.Format( "{0}'s {1}", m_self.name, prefab.name );
			
			GDDeployableObject	deployableObj = deployableGameObj.GetComponent<GDDeployableObject>();
			// Binds the instance to its owner, prefab and this pool component, which it uses to
			// release itself.
			deployableObj.InitialiseSpawnedDeployable (m_self, prefab, this );
			
			// If we are a networked object, generate a new GUID for this deployable instance we're creating
			GDVehicleAndDeployableNetworking	vehicleNetworking = deployableGameObj.GetComponent<GDVehicleAndDeployableNetworking>();
			if (vehicleNetworking != null)
			{
				int	spawnGUID = HashUtils.CombineHashCodes( m_self.UniqueID, m_spawnCounter++ );	
				
				vehicleNetworking.InitialiseSpawnedDeployableNetworking( spawnGUID );
			}
			
			m_deployableInstances.Add( deployableObj );
			return deployableObj;	
		}
		
		/// <summary>
		/// Gives every networked instance a new ID, continuing the counter from where
		/// SpawnDeployable left it.
		/// </summary>
		public override void OnNetworkInitialised ()
		{
			base.OnNetworkInitialised ();
			
			for(int i = 0, count = m_deployableInstances.Count; i < count; ++i)
			{
				// If we are a networked object, generate a new GUID for this deployable instance we've created
				GDVehicleAndDeployableNetworking	vehicleNetworking = m_deployableInstances[i].GetComponent<GDVehicleAndDeployableNetworking>();
				if (vehicleNetworking != null)
				{
					int	spawnGUID = HashUtils.CombineHashCodes( m_self.UniqueID, m_spawnCounter++ );	
					
					vehicleNetworking.InitialiseSpawnedDeployableNetworking( spawnGUID );
				}
			}

		}
		
		void ActivateDeployableWithVelocity (
			GDActionSpawnDeployable spawnDeployableAction,
			GDObject originObject,
			Vector3 position,
			Quaternion rotation,
			ref GDContext context)
		{
			// The spawning object's centre is passed on as the origin for spawn validity checks.
			Vector3	origin = originObject.CachedCentre;

			Vector3	velocity = Vector3.zero;
			// The base velocity is the rigidbody's point velocity at the spawn position, which
			// includes rotation, or otherwise the object's velocity. A defined direction adds
			// SpawnSpeed along it, and InheritVelocity then scales the sum. E.g. a base of
			// (0,0,10), direction (0,1,0), speed 5 and InheritVelocity 0.5 give (0,2.5,5).
			Rigidbody	gdObjectRigidBody = originObject.GetRigidBody();
			if (gdObjectRigidBody != null)
			{
				velocity =  gdObjectRigidBody.GetPointVelocity(position);
				if (spawnDeployableAction.SpawnVelocityDirection != null)
				{
					bool	directionIsDefined;
					Vector3	direction = spawnDeployableAction.SpawnVelocityDirection.GetDirection( ref context, out directionIsDefined );
					
					if (directionIsDefined)
					{
						velocity += direction * spawnDeployableAction.SpawnSpeed;
					}
				}
			}
			else
			{
				velocity = originObject.GetVelocity();
				if (spawnDeployableAction.SpawnVelocityDirection != null)
				{
					bool	directionIsDefined;
					Vector3	direction = spawnDeployableAction.SpawnVelocityDirection.GetDirection( ref context, out directionIsDefined );
					
					if (directionIsDefined)
					{
						velocity += direction * spawnDeployableAction.SpawnSpeed;
					}
				}
			}
			
			velocity = spawnDeployableAction.InheritVelocity * velocity;

			ActivateDeployable (
				spawnDeployableAction,
				origin,
				position,
				rotation,
				velocity,
				ref context);
		}
		
		void ActivateDeployableInternal ( 
			GDActionSpawnDeployable spawnDeployableAction,
			Vector3 position,
			Quaternion rotation,
			Vector3 velocity,
			ref GDContext context)
		{
			// Deployables found in a sphere of SpawnTestSphereRadius around the spawn point are
			// destroyed only if they are fluff or physical objects.
			if (spawnDeployableAction.DestroyPhysicalsOnSpawn)
			{
				GDShape shape = GDShape.CreateSphere (position, spawnDeployableAction.SpawnTestSphereRadius);
				
				m_intersectingDeployables.Clear();
				GDObjectFinder.FindObjectsInShape (m_intersectingDeployables, shape, GDObjectType.Deployable, null, m_self);
				int deployableCount = m_intersectingDeployables.Count;
				for (int i=0; i<deployableCount; ++i)
				{
					GDObject deployable = m_intersectingDeployables[i];
					GDObjectCategory	objectCategory = deployable.GetObjectCategory ();
					if (objectCategory == GDObjectCategory.FluffObject ||
						objectCategory == GDObjectCategory.PhysicalObject)
					{
						deployable.SetStatus (GDObjectStatus.Destroyed, ref context);
					}
				}
			}
			
			
			Entry	entry;
			if ( m_deployablePools.TryGetValue(spawnDeployableAction.DeployablePrefab, out entry))
			{
				// Null when every instance of this prefab is in use, in which case the spawn is
				// silently dropped.
				GDDeployableObject	deployableObj = entry.Pool.GetAvailableObject ();
				
				if ( deployableObj != null)
				{
					// Scale comes from the instance's own BaseScale, not from the spawn point.
					GenericTransform	transform = new GenericTransform( position, rotation, deployableObj.BaseScale );
					
					deployableObj.ActivateSpawnedDeployable (
						ref transform,
						context.CurrentTarget,
						spawnDeployableAction.Lifetime,
						velocity,
						spawnDeployableAction.DisableCollisions);
				}
			}
		}
		
		#endregion
	}
}
