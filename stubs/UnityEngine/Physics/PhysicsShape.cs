// Stand-in helper for the engine's physics queries: the simple world shape of a collider (a sphere,
// an oriented box, a capsule, or a triangle mesh) and the ray, sweep, closest point and overlap
// tests that Physics answers from.
using System.Collections.Generic;

namespace UnityEngine
{
    internal enum PhysicsShapeKind
    {
        Sphere,
        Box,
        Capsule
    }

    internal sealed class PhysicsShape
    {
        public PhysicsShapeKind m_kind;
        /// <summary>Centre of a sphere or box; the middle of a capsule's segment.</summary>
        public Vector3 m_center;
        public Quaternion m_rotation = Quaternion.identity;
        public Vector3 m_halfExtents;
        public float m_radius;
        /// <summary>The ends of a capsule's inner segment.</summary>
        public Vector3 m_p0;
        public Vector3 m_p1;
        /// <summary>World-space triangles of a mesh collider (three points each), tried first by rays.</summary>
        public Vector3[] m_triangles;

        public static PhysicsShape Sphere(Vector3 center, float radius)
        {
            PhysicsShape shape = new PhysicsShape();
            shape.m_kind = PhysicsShapeKind.Sphere;
            shape.m_center = center;
            shape.m_radius = radius;
            shape.m_p0 = center;
            shape.m_p1 = center;
            return shape;
        }

        public static PhysicsShape Box(Vector3 center, Quaternion rotation, Vector3 halfExtents)
        {
            PhysicsShape shape = new PhysicsShape();
            shape.m_kind = PhysicsShapeKind.Box;
            shape.m_center = center;
            shape.m_rotation = rotation;
            shape.m_halfExtents = new Vector3(Mathf.Abs(halfExtents.x), Mathf.Abs(halfExtents.y), Mathf.Abs(halfExtents.z));
            return shape;
        }

        public static PhysicsShape Capsule(Vector3 p0, Vector3 p1, float radius)
        {
            PhysicsShape shape = new PhysicsShape();
            shape.m_kind = PhysicsShapeKind.Capsule;
            shape.m_p0 = p0;
            shape.m_p1 = p1;
            shape.m_center = (p0 + p1) * 0.5f;
            shape.m_radius = radius;
            return shape;
        }

        /// <summary>The world axis-aligned box around the shape.</summary>
        public void GetAabb(out Vector3 min, out Vector3 max)
        {
            if (m_kind == PhysicsShapeKind.Box)
            {
                Vector3 ax = m_rotation * new Vector3(m_halfExtents.x, 0.0f, 0.0f);
                Vector3 ay = m_rotation * new Vector3(0.0f, m_halfExtents.y, 0.0f);
                Vector3 az = m_rotation * new Vector3(0.0f, 0.0f, m_halfExtents.z);
                Vector3 extent = new Vector3(
                    Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                    Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                    Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
                min = m_center - extent;
                max = m_center + extent;
                return;
            }
            Vector3 r = new Vector3(m_radius, m_radius, m_radius);
            min = Vector3.Min(m_p0, m_p1) - r;
            max = Vector3.Max(m_p0, m_p1) + r;
        }

        /// <summary>The point of the shape (surface or inside) closest to the given point.</summary>
        public Vector3 ClosestPoint(Vector3 point)
        {
            if (m_kind == PhysicsShapeKind.Box)
            {
                Quaternion inverse = Quaternion.Inverse(m_rotation);
                Vector3 local = inverse * (point - m_center);
                local = new Vector3(
                    Mathf.Clamp(local.x, -m_halfExtents.x, m_halfExtents.x),
                    Mathf.Clamp(local.y, -m_halfExtents.y, m_halfExtents.y),
                    Mathf.Clamp(local.z, -m_halfExtents.z, m_halfExtents.z));
                return m_center + m_rotation * local;
            }
            Vector3 core = ClosestOnSegment(m_p0, m_p1, point);
            Vector3 offset = point - core;
            float distance = offset.magnitude;
            if (distance <= m_radius)
                return point;
            return core + offset * (m_radius / distance);
        }

        /// <summary>The point of the shape's surface closest to the given point, and the outward normal there.</summary>
        public Vector3 ClosestSurfacePoint(Vector3 point, out Vector3 normal)
        {
            if (m_kind == PhysicsShapeKind.Box)
            {
                Quaternion inverse = Quaternion.Inverse(m_rotation);
                Vector3 local = inverse * (point - m_center);
                bool inside = Mathf.Abs(local.x) <= m_halfExtents.x && Mathf.Abs(local.y) <= m_halfExtents.y && Mathf.Abs(local.z) <= m_halfExtents.z;
                if (inside)
                {
                    // Push out through the nearest face.
                    int axis = 0;
                    float best = float.MaxValue;
                    for (int i = 0; i < 3; i++)
                    {
                        float gap = m_halfExtents[i] - Mathf.Abs(local[i]);
                        if (gap < best)
                        {
                            best = gap;
                            axis = i;
                        }
                    }
                    Vector3 localNormal = Vector3.zero;
                    localNormal[axis] = local[axis] >= 0.0f ? 1.0f : -1.0f;
                    local[axis] = m_halfExtents[axis] * localNormal[axis];
                    normal = m_rotation * localNormal;
                    return m_center + m_rotation * local;
                }
                Vector3 clamped = new Vector3(
                    Mathf.Clamp(local.x, -m_halfExtents.x, m_halfExtents.x),
                    Mathf.Clamp(local.y, -m_halfExtents.y, m_halfExtents.y),
                    Mathf.Clamp(local.z, -m_halfExtents.z, m_halfExtents.z));
                Vector3 world = m_center + m_rotation * clamped;
                normal = (point - world).normalized;
                return world;
            }
            Vector3 core = ClosestOnSegment(m_p0, m_p1, point);
            Vector3 offset = point - core;
            normal = offset.sqrMagnitude > 1e-12f ? offset.normalized : Vector3.up;
            return core + normal * m_radius;
        }

        /// <summary>The distance from the shape to a point; zero inside.</summary>
        public float Distance(Vector3 point)
        {
            return (ClosestPoint(point) - point).magnitude;
        }

        /// <summary>The distance from the shape to a segment, with the segment's nearest point.</summary>
        public float Distance(Vector3 a, Vector3 b, out Vector3 nearest)
        {
            // The distance to a convex shape along a segment is convex: a ternary search finds its least.
            float lo = 0.0f;
            float hi = 1.0f;
            for (int i = 0; i < 40 && (b - a).sqrMagnitude > 1e-12f; i++)
            {
                float m1 = lo + (hi - lo) / 3.0f;
                float m2 = hi - (hi - lo) / 3.0f;
                if (Distance(Vector3.Lerp(a, b, m1)) <= Distance(Vector3.Lerp(a, b, m2)))
                    hi = m2;
                else
                    lo = m1;
            }
            nearest = Vector3.Lerp(a, b, (lo + hi) * 0.5f);
            return Distance(nearest);
        }

        public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 point)
        {
            Vector3 ab = b - a;
            float lengthSq = ab.sqrMagnitude;
            if (lengthSq < 1e-12f)
                return a;
            float t = Mathf.Clamp01(Vector3.Dot(point - a, ab) / lengthSq);
            return a + ab * t;
        }

        /// <summary>
        /// Casts a ray (a sphere of the given radius when radius > 0) at the shape. A ray that starts
        /// inside the shape does not hit it, as in the engine.
        /// </summary>
        public bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, out float distance, out Vector3 point, out Vector3 normal)
        {
            distance = 0.0f;
            point = Vector3.zero;
            normal = Vector3.zero;
            // A sphere cast against a mesh collider tests the sphere, box or capsule here and not
            // its triangles; Unity sweeps the mesh itself.
            if (m_triangles != null && radius <= 0.0f)
                return CastTriangles(origin, direction, maxDistance, out distance, out point, out normal);
            float t;
            bool hit;
            if (m_kind == PhysicsShapeKind.Box)
                hit = RayBox(origin, direction, radius, out t);
            else
                hit = RayCapsule(origin, direction, m_radius + radius, out t);
            if (!hit || t < 0.0f || t > maxDistance)
                return false;
            distance = t;
            Vector3 centre = origin + direction * t;
            if (radius > 0.0f)
            {
                point = ClosestSurfacePoint(centre, out normal);
                normal = (centre - point).sqrMagnitude > 1e-12f ? (centre - point).normalized : -direction;
            }
            else
            {
                ClosestSurfacePoint(centre, out normal);
                point = centre;
            }
            return true;
        }

        private bool RayBox(Vector3 origin, Vector3 direction, float inflate, out float t)
        {
            Quaternion inverse = Quaternion.Inverse(m_rotation);
            Vector3 o = inverse * (origin - m_center);
            Vector3 d = inverse * direction;
            Vector3 h = m_halfExtents + new Vector3(inflate, inflate, inflate);
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            t = 0.0f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < -h[i] || o[i] > h[i])
                        return false;
                    continue;
                }
                float t1 = (-h[i] - o[i]) / d[i];
                float t2 = (h[i] - o[i]) / d[i];
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                tMin = Mathf.Max(tMin, t1);
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax)
                    return false;
            }
            if (tMin < 0.0f)
                return false;
            t = tMin;
            return true;
        }

        private bool RayCapsule(Vector3 origin, Vector3 direction, float radius, out float t)
        {
            t = float.MaxValue;
            if ((ClosestOnSegment(m_p0, m_p1, origin) - origin).magnitude <= radius)
                return false;
            bool found = false;
            float s;
            if (RaySphere(origin, direction, m_p0, radius, out s) && s < t)
            {
                t = s;
                found = true;
            }
            if (RaySphere(origin, direction, m_p1, radius, out s) && s < t)
            {
                t = s;
                found = true;
            }
            Vector3 axis = m_p1 - m_p0;
            float length = axis.magnitude;
            if (length > 1e-6f)
            {
                Vector3 n = axis / length;
                Vector3 oc = origin - m_p0;
                Vector3 dPerp = direction - n * Vector3.Dot(direction, n);
                Vector3 ocPerp = oc - n * Vector3.Dot(oc, n);
                float a = dPerp.sqrMagnitude;
                float b = 2.0f * Vector3.Dot(dPerp, ocPerp);
                float c = ocPerp.sqrMagnitude - radius * radius;
                float disc = b * b - 4.0f * a * c;
                if (a > 1e-12f && disc >= 0.0f && c > 0.0f)
                {
                    float root = (-b - Mathf.Sqrt(disc)) / (2.0f * a);
                    float along = Vector3.Dot(oc + direction * root, n);
                    if (root >= 0.0f && along >= 0.0f && along <= length && root < t)
                    {
                        t = root;
                        found = true;
                    }
                }
            }
            return found;
        }

        private static bool RaySphere(Vector3 origin, Vector3 direction, Vector3 center, float radius, out float t)
        {
            t = 0.0f;
            Vector3 oc = origin - center;
            float b = Vector3.Dot(oc, direction);
            float c = oc.sqrMagnitude - radius * radius;
            if (c <= 0.0f)
                return false;
            float disc = b * b - c;
            if (disc < 0.0f)
                return false;
            t = -b - Mathf.Sqrt(disc);
            return t >= 0.0f;
        }

        private bool CastTriangles(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 point, out Vector3 normal)
        {
            distance = float.MaxValue;
            point = Vector3.zero;
            normal = Vector3.zero;
            bool found = false;
            for (int i = 0; i + 2 < m_triangles.Length; i += 3)
            {
                Vector3 a = m_triangles[i];
                Vector3 e1 = m_triangles[i + 1] - a;
                Vector3 e2 = m_triangles[i + 2] - a;
                Vector3 p = Vector3.Cross(direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Mathf.Abs(det) < 1e-12f)
                    continue;
                float inv = 1.0f / det;
                Vector3 s = origin - a;
                float u = Vector3.Dot(s, p) * inv;
                if (u < 0.0f || u > 1.0f)
                    continue;
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(direction, q) * inv;
                if (v < 0.0f || u + v > 1.0f)
                    continue;
                float t = Vector3.Dot(e2, q) * inv;
                if (t < 0.0f || t > maxDistance || t >= distance)
                    continue;
                Vector3 faceNormal = Vector3.Cross(e1, e2).normalized;
                // Triangles are one-sided: a ray meets only their front.
                if (Vector3.Dot(faceNormal, direction) > 0.0f)
                    continue;
                distance = t;
                point = origin + direction * t;
                normal = faceNormal;
                found = true;
            }
            return found;
        }

        /// <summary>
        /// Whether two shapes overlap; if so, a contact point between them, the normal pointing from
        /// other to this, and the (negative) separation.
        /// </summary>
        public bool Overlaps(PhysicsShape other, out Vector3 point, out Vector3 normal, out float separation)
        {
            point = Vector3.zero;
            normal = Vector3.up;
            separation = 0.0f;
            if (m_kind != PhysicsShapeKind.Box)
                return OverlapCore(this, other, 1.0f, out point, out normal, out separation);
            if (other.m_kind != PhysicsShapeKind.Box)
                return OverlapCore(other, this, -1.0f, out point, out normal, out separation);
            return OverlapBoxes(other, out point, out normal, out separation);
        }

        /// <summary>A sphere or capsule (its segment and radius) against any shape.</summary>
        private static bool OverlapCore(PhysicsShape rounded, PhysicsShape other, float sign, out Vector3 point, out Vector3 normal, out float separation)
        {
            Vector3 nearest;
            float distance;
            if (other.m_kind != PhysicsShapeKind.Box)
            {
                Vector3 a;
                Vector3 b;
                ClosestBetweenSegments(rounded.m_p0, rounded.m_p1, other.m_p0, other.m_p1, out a, out b);
                nearest = a;
                distance = (a - b).magnitude - other.m_radius;
            }
            else
            {
                distance = other.Distance(rounded.m_p0, rounded.m_p1, out nearest);
            }
            separation = distance - rounded.m_radius;
            point = Vector3.zero;
            normal = Vector3.up;
            if (separation > 0.0f)
                return false;
            Vector3 surfaceNormal;
            Vector3 surface = other.ClosestSurfacePoint(nearest, out surfaceNormal);
            point = surface;
            // The normal points from 'other' to 'rounded'; flipped when the caller's order is the reverse.
            normal = surfaceNormal * sign;
            return true;
        }

        private bool OverlapBoxes(PhysicsShape other, out Vector3 point, out Vector3 normal, out float separation)
        {
            Vector3[] axesA = { m_rotation * Vector3.right, m_rotation * Vector3.up, m_rotation * Vector3.forward };
            Vector3[] axesB = { other.m_rotation * Vector3.right, other.m_rotation * Vector3.up, other.m_rotation * Vector3.forward };
            List<Vector3> axes = new List<Vector3>(axesA);
            axes.AddRange(axesB);
            foreach (Vector3 a in axesA)
            {
                foreach (Vector3 b in axesB)
                {
                    Vector3 cross = Vector3.Cross(a, b);
                    if (cross.sqrMagnitude > 1e-8f)
                        axes.Add(cross.normalized);
                }
            }
            Vector3 between = m_center - other.m_center;
            float least = float.MaxValue;
            Vector3 leastAxis = Vector3.up;
            foreach (Vector3 axis in axes)
            {
                float ra = Project(axesA, m_halfExtents, axis);
                float rb = Project(axesB, other.m_halfExtents, axis);
                float d = Vector3.Dot(between, axis);
                float overlap = ra + rb - Mathf.Abs(d);
                if (overlap < 0.0f)
                {
                    point = Vector3.zero;
                    normal = Vector3.up;
                    separation = -overlap;
                    return false;
                }
                if (overlap < least)
                {
                    least = overlap;
                    leastAxis = d >= 0.0f ? axis : -axis;
                }
            }
            separation = -least;
            normal = leastAxis;
            point = (ClosestPoint(other.m_center) + other.ClosestPoint(m_center)) * 0.5f;
            return true;
        }

        private static float Project(Vector3[] axes, Vector3 halfExtents, Vector3 axis)
        {
            return Mathf.Abs(Vector3.Dot(axes[0], axis)) * halfExtents.x
                + Mathf.Abs(Vector3.Dot(axes[1], axis)) * halfExtents.y
                + Mathf.Abs(Vector3.Dot(axes[2], axis)) * halfExtents.z;
        }

        private static void ClosestBetweenSegments(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1;
            Vector3 d2 = q2 - p2;
            Vector3 r = p1 - p2;
            float a = d1.sqrMagnitude;
            float e = d2.sqrMagnitude;
            float f = Vector3.Dot(d2, r);
            float s;
            float t;
            if (a <= 1e-12f && e <= 1e-12f)
            {
                c1 = p1;
                c2 = p2;
                return;
            }
            if (a <= 1e-12f)
            {
                s = 0.0f;
                t = Mathf.Clamp01(f / e);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= 1e-12f)
                {
                    t = 0.0f;
                    s = Mathf.Clamp01(-c / a);
                }
                else
                {
                    float b = Vector3.Dot(d1, d2);
                    float denom = a * e - b * b;
                    s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0.0f;
                    t = (b * s + f) / e;
                    if (t < 0.0f)
                    {
                        t = 0.0f;
                        s = Mathf.Clamp01(-c / a);
                    }
                    else if (t > 1.0f)
                    {
                        t = 1.0f;
                        s = Mathf.Clamp01((b - c) / a);
                    }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }
    }
}
