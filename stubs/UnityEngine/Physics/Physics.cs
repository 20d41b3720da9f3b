// Stand-in for the engine's Physics: queries (rays, sphere sweeps, overlaps) answered from the
// colliders that exist, by their simple world shapes; and Simulate, the engine's step after each
// fixed update, which moves the bodies by their velocities and sends the trigger and collision
// messages for the pairs of colliders that overlap. No contacts are solved: a body goes where its
// velocity takes it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        private static readonly HashSet<long> s_ignoredPairs = new HashSet<long>();
        private static Dictionary<long, ContactState> s_contacts = new Dictionary<long, ContactState>();

        private sealed class ContactState
        {
            public Collider m_a;
            public Collider m_b;
            public bool m_trigger;
        }

        public static Vector3 gravity { get; set; } = new Vector3(0.0f, -9.81f, 0.0f);

        #region The world

        /// <summary>The live colliders of the loaded scenes.</summary>
        internal static List<Collider> LiveColliders()
        {
            List<Collider> colliders = new List<Collider>(Object.FindObjectsOfType<Collider>());
            colliders.RemoveAll(collider => !collider.IsLive);
            return colliders;
        }

        private static bool Accepts(Collider collider, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            if ((layerMask & (1 << collider.gameObject.layer)) == 0)
                return false;
            // UseGlobal always counts triggers here. The engine follows
            // Physics.queriesHitTriggers, which is true by default.
            return !collider.isTrigger || queryTriggerInteraction != QueryTriggerInteraction.Ignore;
        }

        private static long PairKey(Collider a, Collider b)
        {
            int x = a.GetInstanceID();
            int y = b.GetInstanceID();
            if (x > y)
            {
                int swap = x;
                x = y;
                y = swap;
            }
            return ((long)x << 32) | (uint)y;
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (collider1 == null || collider2 == null)
                return;
            if (ignore)
                s_ignoredPairs.Add(PairKey(collider1, collider2));
            else
                s_ignoredPairs.Remove(PairKey(collider1, collider2));
        }

        #endregion

        #region Rays and sweeps

        /// <summary>Every hit of a ray (radius 0) or sphere sweep, nearest first.</summary>
        private static List<RaycastHit> CastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            float length = direction.magnitude;
            if (length < 1e-9f)
                return hits;
            direction /= length;
            foreach (Collider collider in LiveColliders())
            {
                if (!Accepts(collider, layerMask, queryTriggerInteraction))
                    continue;
                PhysicsShape shape = collider.GetShape();
                if (shape == null)
                    continue;
                float distance;
                Vector3 point;
                Vector3 normal;
                if (!shape.Cast(origin, direction, radius, maxDistance, out distance, out point, out normal))
                    continue;
                RaycastHit hit = new RaycastHit();
                hit.m_Point = point;
                hit.m_Normal = normal;
                hit.m_Distance = distance;
                hit.m_Collider = collider;
                hits.Add(hit);
            }
            // Hits are always sorted nearest first here. The engine's multi-hit queries give no
            // set order.
            hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            return hits;
        }

        private static int CopyHits(List<RaycastHit> hits, RaycastHit[] results)
        {
            int count = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++)
                results[i] = hits[i];
            return count;
        }

        private static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
            return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(CastAll(origin, 0.0f, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CopyHits(CastAll(origin, 0.0f, direction, maxDistance, layerMask, queryTriggerInteraction), results);
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CopyHits(CastAll(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction), results);
        }

        #endregion

        #region Overlaps

        private static List<Collider> OverlapAll(PhysicsShape query, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider collider in LiveColliders())
            {
                if (!Accepts(collider, layerMask, queryTriggerInteraction))
                    continue;
                PhysicsShape shape = collider.GetShape();
                Vector3 point;
                Vector3 normal;
                float separation;
                if (shape != null && query.Overlaps(shape, out point, out normal, out separation))
                    found.Add(collider);
            }
            return found;
        }

        private static int CopyColliders(List<Collider> found, Collider[] results)
        {
            int count = Math.Min(found.Count, results.Length);
            for (int i = 0; i < count; i++)
                results[i] = found[i];
            return count;
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CopyColliders(OverlapAll(PhysicsShape.Sphere(position, radius), layerMask, queryTriggerInteraction), results);
        }

        #endregion

        #region Messages

        /// <summary>
        /// Steps the physics world: moves each active body by its velocities, then finds the pairs
        /// of colliders that overlap and sends OnTriggerEnter/Stay/Exit and
        /// OnCollisionEnter/Stay/Exit to the scripts of both sides, as the engine does after each
        /// fixed step.
        /// </summary>
        public static void Simulate(float step)
        {
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
                body.Step(step);
            List<Collider> colliders = LiveColliders();
            List<PhysicsShape> shapes = colliders.ConvertAll(c => c.GetShape());
            List<Vector3> mins = new List<Vector3>();
            List<Vector3> maxs = new List<Vector3>();
            foreach (PhysicsShape shape in shapes)
            {
                Vector3 min = Vector3.zero;
                Vector3 max = Vector3.zero;
                if (shape != null)
                    shape.GetAabb(out min, out max);
                mins.Add(min);
                maxs.Add(max);
            }
            Dictionary<long, ContactState> current = new Dictionary<long, ContactState>();
            List<KeyValuePair<ContactState, Collision[]>> entered = new List<KeyValuePair<ContactState, Collision[]>>();
            List<KeyValuePair<ContactState, Collision[]>> stayed = new List<KeyValuePair<ContactState, Collision[]>>();
            for (int i = 0; i < colliders.Count; i++)
            {
                if (shapes[i] == null)
                    continue;
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    if (shapes[j] == null || !AabbsOverlap(mins[i], maxs[i], mins[j], maxs[j]))
                        continue;
                    Collider a = colliders[i];
                    Collider b = colliders[j];
                    bool trigger;
                    if (!CanTouch(a, b, out trigger))
                        continue;
                    Vector3 point;
                    Vector3 normal;
                    float separation;
                    if (!shapes[i].Overlaps(shapes[j], out point, out normal, out separation))
                        continue;
                    long key = PairKey(a, b);
                    ContactState state;
                    bool known = s_contacts.TryGetValue(key, out state) && state.m_trigger == trigger;
                    if (!known)
                    {
                        state = new ContactState();
                        state.m_a = a;
                        state.m_b = b;
                        state.m_trigger = trigger;
                    }
                    current[key] = state;
                    Collision[] collisions = trigger ? null : MakeCollisions(a, b, point, normal);
                    (known ? stayed : entered).Add(new KeyValuePair<ContactState, Collision[]>(state, collisions));
                }
            }
            Dictionary<long, ContactState> previous = s_contacts;
            s_contacts = current;
            foreach (KeyValuePair<long, ContactState> pair in previous)
            {
                if (current.ContainsKey(pair.Key))
                    continue;
                ContactState state = pair.Value;
                // A pair whose collider was destroyed or switched off gets no exit message.
                if (!state.m_a.IsLive || !state.m_b.IsLive)
                    continue;
                Collision[] collisions = state.m_trigger ? null : MakeCollisions(state.m_a, state.m_b, Vector3.zero, Vector3.zero, false);
                SendPair(state, collisions, "Exit");
            }
            foreach (KeyValuePair<ContactState, Collision[]> pair in entered)
                SendPair(pair.Key, pair.Value, "Enter");
            foreach (KeyValuePair<ContactState, Collision[]> pair in stayed)
                SendPair(pair.Key, pair.Value, "Stay");
        }

        private static bool AabbsOverlap(Vector3 minA, Vector3 maxA, Vector3 minB, Vector3 maxB)
        {
            return minA.x <= maxB.x && maxA.x >= minB.x && minA.y <= maxB.y && maxA.y >= minB.y && minA.z <= maxB.z && maxA.z >= minB.z;
        }

        /// <summary>Whether the engine would report this pair, and whether as a trigger.</summary>
        private static bool CanTouch(Collider a, Collider b, out bool trigger)
        {
            // Layers are not checked here. The engine also drops pairs whose layers are set not to
            // collide with each other.
            trigger = a.isTrigger || b.isTrigger;
            Rigidbody bodyA = a.attachedRigidbody;
            Rigidbody bodyB = b.attachedRigidbody;
            if (bodyA == null && bodyB == null)
                return false;
            if (bodyA == bodyB)
                return false;
            if ((bodyA != null && !bodyA.detectCollisions) || (bodyB != null && !bodyB.detectCollisions))
                return false;
            if (s_ignoredPairs.Contains(PairKey(a, b)))
                return false;
            if (!trigger)
            {
                // A collision needs at least one body that the solver moves.
                bool dynamicA = bodyA != null && !bodyA.isKinematic;
                bool dynamicB = bodyB != null && !bodyB.isKinematic;
                if (!dynamicA && !dynamicB)
                    return false;
            }
            return true;
        }

        /// <summary>The Collision that each side receives: [0] for a, [1] for b.</summary>
        private static Collision[] MakeCollisions(Collider a, Collider b, Vector3 point, Vector3 normal, bool withContact = true)
        {
            Rigidbody bodyA = a.attachedRigidbody;
            Rigidbody bodyB = b.attachedRigidbody;
            Vector3 velocityA = bodyA != null ? bodyA.GetPointVelocity(point) : Vector3.zero;
            Vector3 velocityB = bodyB != null ? bodyB.GetPointVelocity(point) : Vector3.zero;
            float inverseMassA = bodyA != null && !bodyA.isKinematic ? 1.0f / bodyA.mass : 0.0f;
            float inverseMassB = bodyB != null && !bodyB.isKinematic ? 1.0f / bodyB.mass : 0.0f;
            // The impulse that would stop the bodies closing along the normal (no bounce).
            Vector3 impulse = Vector3.zero;
            float closing = Vector3.Dot(velocityA - velocityB, normal);
            if (withContact && closing < 0.0f && inverseMassA + inverseMassB > 0.0f)
                impulse = normal * (-closing / (inverseMassA + inverseMassB));

            Collision forA = new Collision();
            forA.m_Collider = b;
            forA.m_RelativeVelocity = velocityA - velocityB;
            forA.m_Impulse = impulse;
            Collision forB = new Collision();
            forB.m_Collider = a;
            forB.m_RelativeVelocity = velocityB - velocityA;
            forB.m_Impulse = -impulse;
            if (withContact)
            {
                ContactPoint contactA = new ContactPoint();
                contactA.m_Point = point;
                contactA.m_Normal = normal;
                ContactPoint contactB = contactA;
                contactB.m_Normal = -normal;
                forA.m_Contacts = new[] { contactA };
                forB.m_Contacts = new[] { contactB };
            }
            return new[] { forA, forB };
        }

        private static void SendPair(ContactState state, Collision[] collisions, string phase)
        {
            if (state.m_trigger)
            {
                SendTo(state.m_a, "OnTrigger" + phase, state.m_b);
                SendTo(state.m_b, "OnTrigger" + phase, state.m_a);
            }
            else
            {
                SendTo(state.m_a, "OnCollision" + phase, collisions[0]);
                SendTo(state.m_b, "OnCollision" + phase, collisions[1]);
            }
        }

        /// <summary>Sends a message to the scripts of the collider's object and of its body's object.</summary>
        private static void SendTo(Collider receiver, string methodName, object argument)
        {
            if (receiver == null || receiver.gameObject == null)
                return;
            List<GameObject> targets = new List<GameObject>();
            targets.Add(receiver.gameObject);
            Rigidbody body = receiver.attachedRigidbody;
            if (body != null && body.gameObject != receiver.gameObject)
                targets.Add(body.gameObject);
            foreach (GameObject target in targets)
            {
                foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
                {
                    if (!behaviour.m_destroyed)
                        EngineLoop.Send(behaviour, methodName, argument);
                }
            }
        }

        #endregion
    }
}
