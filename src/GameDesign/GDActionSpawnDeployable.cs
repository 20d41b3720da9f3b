/*
 * Spawns deployables and decides where they may appear. Execute only finds the owner's
 * GDDeployablePoolComponent and hands it this action, whose public getters expose the settings.
 * CanSpawnDeployable(context) tries each selected object and each matching model node, optionally
 * pulling points back from walls with FixSpawnOrigin. The per-point test depends on the spawn mode
 * and combines a downward ray in CanSpawnAtPosition with a sphere overlap in
 * IntersectsWithObstacles. OnEnable must run first, because it sets the category and the set of
 * blocking deployables.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;

namespace GameDesign
{
    public class GDActionSpawnDeployable : GDAction
    {
        /// <summary>
        /// AtLocation and CurrentTransform are tested only when forceCheck is set, and
        /// AtLocationIfAllowed is always tested. OnTheGroundIfAllowed is also tested and
        /// additionally needs ground under the point.
        /// </summary>
        public enum ESpawnMode : int
        {
            AtLocation,
            AtLocationIfAllowed,
            OnTheGroundIfAllowed,
            CurrentTransform
        }

        /// <summary>
        /// Individual corrects each spawn point against walls on its own. Group corrects the
        /// average of all model nodes once and shifts every node by that same amount.
        /// </summary>
        public enum ERearTestMode : int
        {
            Individual,
            Group
        }

        [SerializeField]
        GDObjectSelectorSingle m_deployableOwner = GDObjectSelectorSingle.Owner;

        [SerializeField]
        [Tooltip("The prefab of the deployable. It will be instantiated when the deployable is spawned with GDActionSpawnDeployable")]
        GameObject m_deployablePrefab;

        [SerializeField]
        [Tooltip("The object to use to decide where to spawn the deployable. If multiple objects are specified, a deployable will be spawned for each.")]
        private GDObjectSelectorAny m_spawnRelativeTo;

        [SerializeField]
        [Tooltip("The spawn mode. 'At Location' = always spawn at the location specified. 'At Location If Allowed' tests if the spawn location is valid.")]
        ESpawnMode m_spawnMode = ESpawnMode.AtLocation;

        [SerializeField]
        bool m_faceCamera = false;

        [SerializeField]
        bool m_testRearCollisions = false;

        [SerializeField]
        ERearTestMode m_rearCollisionsTestMode = ERearTestMode.Individual;

        [SerializeField]
        bool m_makeSpawnTransformHorizontal = false;

        /// <summary>
        /// FixSpawnOrigin ignores a wall hit closer than this plus the sphere radius and leaves the
        /// point where it is.
        /// </summary>
        [SerializeField]
        float m_rearMinDistance = 4.0f;

        [SerializeField]
        [Tooltip("The duration the deployable stays active for")]
        float m_lifetime = 0;

        [Tooltip("The size of the sphere used in the spherecast to test for obstacles/exclusion boxes when using an 'If Allowed' mode or when testing rear collisions")]
        [SerializeField]
        float m_spawnTestSphereRadius = 1;


        [SerializeField]
        [Tooltip("The length of the ray used when testing if the spawn is allowed")]
        float m_spawnTestDepth = 50.0f;

        [Tooltip("Whether the deployable should spawn with its collision disabled. One can use GDActionChangeRigidbody to re-enable the collision afterwards.")]
        [SerializeField]
        bool m_disableCollisions = false;

        [SerializeField]
        [Tooltip("How much of the object's velocity the deployable is spawned with. The value is a multiplier of the original velocity.")]
        [Range(0, 1)]
        float m_inheritVelocity = 0;
        
        [Tooltip("Optional: The direction to use to give the deployable an initial velocity")]
        [SerializeField] 
        GDDirection m_spawnVelocityDirection = null;

        [SerializeField]
        [Tooltip("Optional: The magnitude of the initial velocity, if Spawn Velocity Direction is set")]
        float m_spawnSpeed = 0;

        [SerializeField]
        bool m_destroyPhysicalsOnSpawn = false;

        [SerializeField]
        [Tooltip("The model node used to calculate the spawn location. If no model node is found matching the name, the object is spawned at the object centre. If multiple model nodes are found ,a depployable will be spawned for each.")]
        string m_spawnPointModelNode = string.Empty;
        /// <summary>
        /// Scratch list that GetModelNodes fills for each object, reused to avoid allocating on
        /// every check.
        /// </summary>
        List<ModelNode> m_scrathModelNodesList = new List<ModelNode>(4);

        /// <summary>
        /// Hit buffer shared by FixSpawnOrigin and CanSpawnAtPosition. Each cast reports at most 16
        /// hits, and each result is read before the next cast overwrites it.
        /// </summary>
        RaycastHit[] m_raycatHit = new RaycastHit[16];
        /// <summary>
        /// OnEnable overwrites this with the prefab's category, and exclusion zones are tested
        /// against it.
        /// </summary>
        GDObjectCategory m_category = GDObjectCategory.AbilityItem;

        /// <summary>
        /// Overlap buffer for IntersectsWithObstacles; overlaps beyond 8 colliders are not
        /// reported.
        /// </summary>
        Collider[] m_overlapResults = new Collider[8];

        /// <summary>
        /// Name hashes of the deployables whose presence stops this one from spawning, filled in
        /// OnEnable.
        /// </summary>
        HashSet<int> m_blockedByDeployables = new HashSet<int>();

        public GameObject DeployablePrefab { get { return m_deployablePrefab; } }
        
        public GDObjectSelectorAny SpawnRelativeTo { get { return m_spawnRelativeTo; } }

        public string SpawnPointModelNode { get { return m_spawnPointModelNode; } }

        public ESpawnMode SpawnMode { get { return m_spawnMode; } }

        public bool FaceCamera { get { return m_faceCamera; } }

        public bool TestRearCollisions { get { return m_testRearCollisions; } }

        public ERearTestMode RearCollisionsTestMode { get { return m_rearCollisionsTestMode; } }

        public float SpawnTestSphereRadius { get { return m_spawnTestSphereRadius; } }


        public float SpawnTestDepth { get { return m_spawnTestDepth; } }

        public bool MakeSpawnTransformHorizontal { get { return m_makeSpawnTransformHorizontal; } }

        public float Lifetime { get { return m_lifetime; } }

        public bool DisableCollisions { get { return m_disableCollisions; } }

        public float InheritVelocity { get { return m_inheritVelocity; } }
        public GDDirection SpawnVelocityDirection { get { return m_spawnVelocityDirection; } }
        public float SpawnSpeed { get { return m_spawnSpeed; } }
        public bool DestroyPhysicalsOnSpawn { get { return m_destroyPhysicalsOnSpawn; } }

        /// <summary>
        /// Does no spawning itself. It logs an error when there is no owner or the owner lacks a
        /// pool component; otherwise the pool component spawns with this action as its settings.
        /// </summary>
        public override void Execute(ref GDContext context)
        {
            GDObject deployableOwner = context.SelectObject(m_deployableOwner);
            if (deployableOwner != null)
            {
                GDDeployablePoolComponent deployableComponent = deployableOwner.GetGameplayComponent<GDDeployablePoolComponent>();

                if (deployableComponent != null)
                {
                    deployableComponent.ActivateDeployable(this, ref context);
                }
                else
                {
                    Engine.DebugLog.LogErrorChannel("Design", "GDActionSpawnDeployable: The selected deployable owner " + deployableOwner.ToString() + " does not have a GDDeployablePoolComponent (can only happen for AbilityItems).");
                }
            }
            else
            {
                Engine.DebugLog.LogErrorChannel("Design", "GDActionSpawnDeployable: No deployable owner was selected.");   
            }
        }

        /// <summary>
        /// Needs a prefab carrying both a GDObject and a GDDeployableObject that has a deployable
        /// asset. The blocking set is replaced rather than merged, so each enable reflects the
        /// asset's current list.
        /// </summary>
        public override void OnEnable()
        {
            base.OnEnable();
            GDObject deployableObject = m_deployablePrefab.GetComponent<GDObject>();
            m_category = deployableObject.GetObjectCategory();

            GDDeployableObject deployableComponent = m_deployablePrefab.GetComponent<GDDeployableObject>();
            GDDeployable owner = deployableComponent.DeployableAsset;

            m_blockedByDeployables = new HashSet<int>();
            int otherDeployablesCount = owner.SpawningPreventedByDeployables.Length;
            for (int i = 0; i < otherDeployablesCount; ++i)
            {
                m_blockedByDeployables.Add(HashUtils.HashString(owner.SpawningPreventedByDeployables[i].Name));
            }
        }

        /// <summary>
        /// Returns true as soon as one candidate point passes, so the remaining objects and nodes
        /// are not tested. An object with no node named SpawnPointModelNode is tested at its cached
        /// position, and every test measures from the object's cached centre.
        /// </summary>
        public bool CanSpawnDeployable(ref GDContext context, bool forceCheck = false)
        {
            List<GDObject> objects = context.SelectObjects(m_spawnRelativeTo);

            bool canSpawn = false;
            for (int i = 0; i < objects.Count; i++)
            {
                GDObject o = objects[i];

                o.GetModelNodes(SpawnPointModelNode, m_scrathModelNodesList);
                int modelNodesCount = m_scrathModelNodesList.Count;

                if (modelNodesCount > 0)
                {
                    Vector3 rearTestDelta = Vector3.zero;
                    // Group example: nodes at x 0 and x 2 average to x 1. If FixSpawnOrigin moves
                    // that average to x 0.5, the delta of -0.5 is added to both nodes, which keeps
                    // their spacing.
                    if (TestRearCollisions && RearCollisionsTestMode == ERearTestMode.Group)
                    {
                        Vector3 averagePosition = Vector3.zero;
                        for(int j = 0; j< modelNodesCount; ++j)
                        {
                            averagePosition += m_scrathModelNodesList[j].Transform.position;
                        }

                        averagePosition /= modelNodesCount;
                        Vector3 correctedPosition = FixSpawnOrigin(o.CachedCentre, averagePosition);
                        rearTestDelta = correctedPosition - averagePosition;
                    }

                    for (int j = 0; j < modelNodesCount; ++j)
                    {
                        Transform spawnPointModelNode = m_scrathModelNodesList[j].Transform;
                        // In group mode the shared delta is added here. In individual mode the
                        // delta is zero, and the overload corrects each point itself.
                        if (CanSpawnDeployable(o.CachedCentre, spawnPointModelNode.position + rearTestDelta, forceCheck) == true)
                        {
                            canSpawn = true;
                            break;
                        }

                    }

                    if (canSpawn)
                    {
                        break;
                    }
                }
                else
                {
                    if (CanSpawnDeployable(o.CachedCentre, o.CachedPosition, forceCheck))
                    {
                        canSpawn = true;
                        break;
                    }

                }
            }

            // Reached on every path, because the loops only break and never return.
            context.ReleaseSelectedObjects(objects);

            return canSpawn;
        }

        /// <summary>
        /// Casts from rayStart toward rayEnd for the segment length plus the sphere radius. On a
        /// far enough hit it returns a point one radius short of the hit; otherwise it returns
        /// rayEnd unchanged. Example with start at 0, end at 10, radius 1 and minimum 4: the ray
        /// runs 11. A hit at 8 returns the point at 7, a hit at 10.5 pulls the end back to 9.5, and
        /// a hit at 4 is under 5, so the end stays at 10.
        /// </summary>
        public Vector3 FixSpawnOrigin(Vector3 rayStart, Vector3 rayEnd)
        {
            Vector3 rayDiff = rayEnd - rayStart;
            float rayDiffDistance = rayDiff.magnitude;
            Vector3 rayDir = rayDiff / rayDiffDistance;

            int collisionCount = Physics.RaycastNonAlloc(rayStart, rayDir, m_raycatHit, rayDiffDistance + SpawnTestSphereRadius, GDConstants.SpawnDeployableCollisionMask, QueryTriggerInteraction.Ignore);

            if (collisionCount > 0)
            {
                // The custom closest search also takes the blocking-deployable hashes; a result of
                // -1 means it found no hit to use.
                int closestHitIndex = GDColliderExtensions.GetClosestIndexCustom(m_raycatHit, collisionCount, m_blockedByDeployables);

                if(closestHitIndex == -1)
                {
                    return rayEnd;
                }

                // A hit this close is ignored rather than pulling the point almost onto the
                // origin.
                if(m_raycatHit[closestHitIndex].distance < (SpawnTestSphereRadius + m_rearMinDistance))
                {
                    return rayEnd;
                }

                //The sphere will clip around the corner. This is a problem when spawning on the roof of a tunnel. To
                //prevent that, subtract the sphere radius from the hit distance and spawn the deployable there.
                return rayStart + rayDir * (m_raycatHit[closestHitIndex].distance - SpawnTestSphereRadius);
            }

            return rayEnd;
        }

        /// <summary>
        /// Casts down from 10 above the point, including triggers. A trigger hit above the nearest
        /// solid hit blocks if it is an exclusion zone for this category. In OnTheGroundIfAllowed
        /// mode it also blocks if it is any destroy-object component. That mode then needs a solid
        /// hit and tests the sphere at the ground point, which it writes to groundPosition. Other
        /// modes test the sphere at the given point, even when the ray hits nothing.
        /// </summary>
        public bool CanSpawnAtPosition(Vector3 position, Vector3 originPosition, out Vector3 groundPosition)
        {
            groundPosition = Vector3.zero;
            // With the default depth of 50, the ray runs 60, from y + 10 down to y - 50.
            int collisionCount = Physics.RaycastNonAlloc(position + Vector3.up * 10.0f, Vector3.down, m_raycatHit, SpawnTestDepth + 10.0f, 1, QueryTriggerInteraction.Collide);

            if (collisionCount > 0)
            {
                int nearestNonTrigger = GDColliderExtensions.GetClosestNonTriggerIndex(m_raycatHit, collisionCount);
                float nearestNonTriggerDistance = 0;
                // Stays 0 when there is no solid hit, and the index check below then lets every
                // trigger through.
                if (nearestNonTrigger >= 0)
                {
                    nearestNonTriggerDistance = m_raycatHit[nearestNonTrigger].distance;
                }

                for (int i = 0; i < collisionCount; ++i)
                {
                    if (!m_raycatHit[i].collider.isTrigger)
                    {
                        continue;
                    }

                    // Triggers at or below the ground are ignored.
                    if (nearestNonTrigger >= 0 && m_raycatHit[i].distance >= nearestNonTriggerDistance)
                    {
                        continue;
                    }

                    GDObject gdObject = m_raycatHit[i].collider.GetGDObject();
                    if (gdObject != null)
                    {
                        GDDestroyObjectComponent destroyObjectComponent = gdObject as GDDestroyObjectComponent;
                        if (destroyObjectComponent != null)
                        {
                            if (destroyObjectComponent.IsExclusionZoneFor(m_category) || m_spawnMode == ESpawnMode.OnTheGroundIfAllowed)
                            {
                                return false;
                            }
                        }
                    }
                }

                if (m_spawnMode == ESpawnMode.OnTheGroundIfAllowed)
                {
                    if (nearestNonTrigger >= 0)
                    {
                        groundPosition = m_raycatHit[nearestNonTrigger].point;
                        return !IntersectsWithObstacles(groundPosition, originPosition);
                    }
                    else
                    {
                        return false;
                    }
                }

                return !IntersectsWithObstacles(position, originPosition);
            }

            // No hits at all means no ground, and only OnTheGroundIfAllowed requires ground.
            if (m_spawnMode == ESpawnMode.OnTheGroundIfAllowed)
            {
                return false;
            }

            return !IntersectsWithObstacles(position, originPosition);
        }

        /// <summary>
        /// Returns true unless the mode's check fails. In individual rear testing, the point is
        /// first pulled back with FixSpawnOrigin. AtLocation and CurrentTransform pass untested
        /// unless forceCheck is true.
        /// </summary>
        public bool CanSpawnDeployable(Vector3 originPosition, Vector3 position, bool forceCheck)
        {
            if(TestRearCollisions && RearCollisionsTestMode == ERearTestMode.Individual)
            {
                position = FixSpawnOrigin(originPosition, position);
            }

            bool blocked = false;
            switch (m_spawnMode)
            {
                case ESpawnMode.AtLocation:
                    {
                        Vector3 groundPosition;
                        if (forceCheck && !CanSpawnAtPosition(position, originPosition, out groundPosition))
                        {
                            blocked = true;
                        }
                        break;
                    }
                case ESpawnMode.CurrentTransform:
                    {
                        Vector3 groundPosition;
                        if (forceCheck && !CanSpawnAtPosition(position, originPosition, out groundPosition))
                        {
                            blocked = true;
                        }
                        break;
                    }
                case ESpawnMode.AtLocationIfAllowed:
                    {
                        Vector3 groundPosition;
                        if (!CanSpawnAtPosition(position, originPosition, out groundPosition))
                        {
                            blocked = true;
                        }
                        break;
                    }
                case ESpawnMode.OnTheGroundIfAllowed:
                    {
                        Vector3 groundPosition;
                        if (CanSpawnAtPosition(position, originPosition, out groundPosition))
                        {
                            position = groundPosition;
                        }
                        else
                        {
                            blocked = true;
                        }
                        break;
                    }
            }

            return !blocked;
        }

        /// <summary>
        /// Overlaps a sphere of SpawnTestSphereRadius at the point, with triggers included, and
        /// returns true at the first blocking collider. Exclusion zones for this category and
        /// deployables in the blocking set block, while other deployables and other triggers are
        /// ignored. A solid collider blocks only if one of three rays from the origin hits a steep
        /// face on it, with normal y below 0.7; floor-like hits do not block.
        /// </summary>
        bool IntersectsWithObstacles(Vector3 position, Vector3 originPosition)
        {
            int overlapCount = Physics.OverlapSphereNonAlloc(position, SpawnTestSphereRadius, m_overlapResults, GDConstants.SpawnDeployableCollisionMask, QueryTriggerInteraction.Collide);

            for (int i = 0; i < overlapCount; ++i)
            {
                Collider c = m_overlapResults[i];
                GDObject gdObject = c.GetGDObject();
                GDDestroyObjectComponent destroyComponent = gdObject != null ? gdObject as GDDestroyObjectComponent : null;

                if (destroyComponent != null && destroyComponent.IsExclusionZoneFor(m_category))
                {
                    return true;
                }

                GDDeployableObject deployableObject = gdObject as GDDeployableObject;
                if(deployableObject != null)
                {
                    if(m_blockedByDeployables.Contains(deployableObject.DeployableAsset.NameHash))
                    {
                        return true;
                    }
                    else
                    {
                        continue; //let deployables intersect eachother
                    }
                }

                if (!c.isTrigger)
                { 
                    RaycastHit hit;
                    Vector3 delta = position - originPosition;
                    // The horizontal direction of travel. A purely vertical delta normalizes to
                    // zero, and then all three rays aim straight at the point.
                    Vector3 direction = Vector3.Normalize(new Vector3(delta.x, 0, delta.z));
                    // The first ray aims 0.9 radius past the point. Example: radius 1 and delta
                    // (10, 2, 0) give a target of (10.9, 2, 0) from the origin.
                    Vector3 deltaSideways = direction * (SpawnTestSphereRadius * 0.9f);
                    Vector3 diff = delta + deltaSideways; //let deployables intersect centers of other deployables
                    float distance = diff.magnitude;
                    if (distance > Mathf.Epsilon)
                    { 
                        // Collider.Raycast tests only this one collider, out to the target
                        // distance.
                        if(c.Raycast(new Ray(originPosition, diff / distance), out hit, distance))
                        {
                            if(hit.normal.y < 0.7f)
                            {
                                return true;
                            }
                        }
                    }

                    // Rotates the offset 90 degrees in the horizontal plane, so the next two rays
                    // aim 0.9 radius to each side; in the example, at (10, 2, 0.9) and (10, 2,
                    // -0.9).
                    deltaSideways = new Vector3(-deltaSideways.z, 0, deltaSideways.x);
                    diff = delta + deltaSideways; //let deployables intersect centers of other deployables
                    distance = diff.magnitude;
                    if (distance > Mathf.Epsilon)
                    { 
                        if (c.Raycast(new Ray(originPosition, diff / distance), out hit, distance))
                        {
                            if(hit.normal.y < 0.7f)
                            {
                                return true;
                            }
                        }
                    }

                    diff = delta - deltaSideways; //let deployables intersect centers of other deployables
                    distance = diff.magnitude;
                    if (distance > Mathf.Epsilon)
                    { 
                        if (c.Raycast(new Ray(originPosition, diff / distance), out hit, distance))
                        {
                            if(hit.normal.y < 0.7f)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
