// Stand-in for the engine's NavMesh. There is no baked navigation mesh here: the walkable surface is
// answered from the world, as the tops (slopes up to 45 degrees) of the solid colliders that no
// rigidbody moves, less what the colliders of carving NavMeshObstacles cover. Every walkable point
// is of area 0 ("Walkable", mask bit 1). Paths are straight where the surface holds all the way,
// else they go by one usable OffMeshLink; otherwise they stop where the surface ends.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class NavMesh
    {
        public const int AllAreas = -1;

        private const int c_walkableMask = 1;
        private const float c_maxSlopeCos = 0.7071f;
        private const float c_probeHeight = 2.0f;
        private const float c_pathStep = 0.5f;
        private const float c_endSnapDistance = 2.0f;

        private sealed class Surface
        {
            public List<PhysicsShape> m_ground = new List<PhysicsShape>();
            public List<PhysicsShape> m_carved = new List<PhysicsShape>();
        }

        private static Surface GatherSurface()
        {
            Surface surface = new Surface();
            foreach (Collider collider in Physics.LiveColliders())
            {
                if (collider.isTrigger)
                    continue;
                PhysicsShape shape = collider.GetShape();
                if (shape == null)
                    continue;
                NavMeshObstacle obstacle = collider.GetComponentInParent<NavMeshObstacle>();
                if (obstacle != null && obstacle.isActiveAndEnabled && obstacle.carving)
                    surface.m_carved.Add(shape);
                else if (collider.attachedRigidbody == null)
                    surface.m_ground.Add(shape);
            }
            return surface;
        }

        /// <summary>The walkable point straight below or above the given point, within reach; false if none.</summary>
        private static bool Probe(Surface surface, Vector3 point, float reach, out Vector3 found, out Vector3 normal)
        {
            found = Vector3.zero;
            normal = Vector3.up;
            Vector3 origin = point + Vector3.up * reach;
            float best = float.MaxValue;
            bool any = false;
            foreach (PhysicsShape shape in surface.m_ground)
            {
                float distance;
                Vector3 hitPoint;
                Vector3 hitNormal;
                if (!shape.Cast(origin, Vector3.down, 0.0f, reach * 2.0f, out distance, out hitPoint, out hitNormal))
                    continue;
                if (hitNormal.y < c_maxSlopeCos || Carved(surface, hitPoint))
                    continue;
                float gap = Mathf.Abs(hitPoint.y - point.y);
                if (gap < best)
                {
                    best = gap;
                    found = hitPoint;
                    normal = hitNormal;
                    any = true;
                }
            }
            return any;
        }

        private static bool Carved(Surface surface, Vector3 point)
        {
            foreach (PhysicsShape shape in surface.m_carved)
            {
                Vector3 nearest;
                if (shape.Distance(point, point + Vector3.up * c_probeHeight, out nearest) <= 0.0f)
                    return true;
            }
            return false;
        }

        private static bool Sample(Surface surface, Vector3 sourcePosition, float maxDistance, out Vector3 found, out Vector3 normal)
        {
            found = Vector3.zero;
            normal = Vector3.up;
            if (maxDistance <= 0.0f)
                return false;
            if (Probe(surface, sourcePosition, maxDistance, out found, out normal) && Vector3.Distance(found, sourcePosition) <= maxDistance)
                return true;
            // Look around the point, ring by ring, for the nearest walkable point within reach.
            bool any = false;
            float best = float.MaxValue;
            int rings = Mathf.Clamp(Mathf.CeilToInt(maxDistance / c_pathStep), 1, 16);
            for (int ring = 1; ring <= rings; ring++)
            {
                float radius = maxDistance * ring / rings;
                for (int k = 0; k < 16; k++)
                {
                    float angle = k * Mathf.PI * 2.0f / 16.0f;
                    Vector3 probe = sourcePosition + new Vector3(Mathf.Cos(angle), 0.0f, Mathf.Sin(angle)) * radius;
                    Vector3 candidate;
                    Vector3 candidateNormal;
                    if (!Probe(surface, probe, maxDistance, out candidate, out candidateNormal))
                        continue;
                    float distance = Vector3.Distance(candidate, sourcePosition);
                    if (distance <= maxDistance && distance < best)
                    {
                        best = distance;
                        found = candidate;
                        normal = candidateNormal;
                        any = true;
                    }
                }
                if (any)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The normal found by Sample is not put in the hit here; Unity's hit carries the surface
        /// normal.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit();
            hit.m_Position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            hit.m_Distance = float.PositiveInfinity;
            if ((areaMask & c_walkableMask) == 0)
                return false;
            Vector3 found;
            Vector3 normal;
            if (!Sample(GatherSurface(), sourcePosition, maxDistance, out found, out normal))
                return false;
            hit.m_Position = found;
            hit.m_Distance = Vector3.Distance(found, sourcePosition);
            hit.m_Hit = true;
            return true;
        }

        /// <summary>The last walkable point on the way from a to b, stepping along the surface; true if b is reached.</summary>
        private static bool Walk(Surface surface, Vector3 a, Vector3 b, out Vector3 last)
        {
            last = a;
            Vector3 flat = new Vector3(b.x - a.x, 0.0f, b.z - a.z);
            int steps = Mathf.Max(1, Mathf.CeilToInt(flat.magnitude / c_pathStep));
            Vector3 current = a;
            for (int i = 1; i <= steps; i++)
            {
                Vector3 next = Vector3.Lerp(a, b, (float)i / steps);
                next.y = current.y;
                Vector3 found;
                Vector3 normal;
                if (!Probe(surface, next, c_probeHeight, out found, out normal))
                    return false;
                current = found;
                last = found;
            }
            return true;
        }

        /// <summary>
        /// Corners here are only the two ends, or four with a link; Unity's paths also bend at
        /// corners around obstacles.
        /// </summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.ClearCorners();
            if ((areaMask & c_walkableMask) == 0)
                return false;
            Surface surface = GatherSurface();
            Vector3 start;
            Vector3 end;
            Vector3 normal;
            if (!Sample(surface, sourcePosition, c_endSnapDistance, out start, out normal))
                return false;
            bool targetOnMesh = Sample(surface, targetPosition, c_endSnapDistance, out end, out normal);
            Vector3 last;
            bool reachedEnd = Walk(surface, start, targetOnMesh ? end : targetPosition, out last);
            if (targetOnMesh && reachedEnd)
            {
                path.m_corners = new[] { start, end };
                path.m_status = NavMeshPathStatus.PathComplete;
                return true;
            }
            Vector3 reached = last;
            if (targetOnMesh)
            {
                foreach (OffMeshLink link in Object.FindObjectsOfType<OffMeshLink>())
                {
                    if (!link.IsUsable)
                        continue;
                    Vector3[] ends = { link.startTransform.position, link.endTransform.position };
                    for (int direction = 0; direction < (link.biDirectional ? 2 : 1); direction++)
                    {
                        Vector3 from;
                        Vector3 to;
                        Vector3 ignored;
                        if (!Sample(surface, ends[direction], c_endSnapDistance, out from, out normal) || !Sample(surface, ends[1 - direction], c_endSnapDistance, out to, out normal))
                            continue;
                        if (Walk(surface, start, from, out ignored) && Walk(surface, to, end, out ignored))
                        {
                            path.m_corners = new[] { start, from, to, end };
                            path.m_status = NavMeshPathStatus.PathComplete;
                            return true;
                        }
                    }
                }
            }
            path.m_corners = new[] { start, reached };
            path.m_status = NavMeshPathStatus.PathPartial;
            return true;
        }

        /// <summary>The nearest point where the walkable surface ends, looking out in 16 directions.</summary>
        public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask)
        {
            // Unity gives the exact nearest edge of its mesh with its normal; here only 16
            // headings within 100 units are tried and the normal is left unset.
            hit = new NavMeshHit();
            hit.m_Position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            hit.m_Distance = float.PositiveInfinity;
            if ((areaMask & c_walkableMask) == 0)
                return false;
            Surface surface = GatherSurface();
            Vector3 start;
            Vector3 normal;
            if (!Sample(surface, sourcePosition, c_endSnapDistance, out start, out normal))
                return false;
            const float searchDistance = 100.0f;
            bool any = false;
            for (int k = 0; k < 16; k++)
            {
                float angle = k * Mathf.PI * 2.0f / 16.0f;
                Vector3 direction = new Vector3(Mathf.Cos(angle), 0.0f, Mathf.Sin(angle));
                Vector3 last;
                if (Walk(surface, start, start + direction * searchDistance, out last))
                    continue;
                float distance = Vector3.Distance(start, last);
                if (distance < hit.m_Distance)
                {
                    hit.m_Position = last;
                    hit.m_Distance = distance;
                            hit.m_Hit = true;
                    any = true;
                }
            }
            return any;
        }
    }
}
