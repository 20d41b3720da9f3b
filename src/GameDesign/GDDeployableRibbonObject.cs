/*
 * Lays a trail behind the owning vehicle as a chain of nodes and covers each finished stretch with
 * a pooled trigger box, so objects along the trail are detected. While attached, UpdateObject
 * moves the last node to the vehicle each frame through UpdateRibbon. Once that node is a full
 * segment length from the node before it, FreezeLastSegment places a box over the stretch and a
 * new tip node starts. Leaving Disabled resets the nodes, timer and life, and entering Disabled
 * returns every placed box to the stack. Trigger events are counted per object so the base class
 * sees one enter and one exit for each contact.
 */
using Gameplay;
using UnityEngine;
using System.Collections.Generic;

namespace GameDesign
{
    public class GDDeployableRibbonObject : GDDeployableObject
    {
        /// <summary>
        /// One point of the ribbon: its world position, the owner's up vector there, and the path
        /// length from the first node, summed along the trail.
        /// </summary>
        public struct Node
        {
            public Vector3 Point;
            public Vector3 Normal;
            public float Distance;
        }

        //=====================================================================
        // Internal Instance State
        //=====================================================================
        private GDDeployableRibbon                      m_ribbonAsset;
        private DeployableRibbonObjectRender            m_ribbonRender;

        /// <summary>
        /// Holds at least two entries once deployed: the last is the moving tip and the one before
        /// it is the latest fixed point.
        /// </summary>
        private List<Node>                              m_nodes;
        /// <summary>
        /// Inactive boxes ready for reuse; m_segments holds the ones placed along the ribbon, and a
        /// box moves from one to the other and back.
        /// </summary>
        private Stack<GameObject>                       m_availableSegments;
        private List<GameObject>                        m_segments;
        /// <summary>
        /// Squared so UpdateRibbon can compare against a squared distance without a square root; a
        /// segment length of 2 gives 4.
        /// </summary>
        private float                                   m_segmentLengthSq;
        /// <summary>
        /// Number of segment boxes each object currently overlaps, so touching several adjacent
        /// boxes counts as one contact.
        /// </summary>
        private Dictionary<GDObject, int>               m_collisionCount;

        /// <summary>
        /// Seconds left before the ribbon detaches; counts down only while attached.
        /// </summary>
        private float                                   m_attachedCountdownTimer;
        private bool                                    m_attached;
        /// <summary>
        /// Set to 1 on deployment, then in Inactive or Destroyed falls from 1 to 0 over
        /// DeactivationDuration.
        /// </summary>
        private float                                   m_lifeTween;

        public GDDeployableRibbonObject()
        {
            m_ribbonRender              = null;
            m_segments                  = null;
            m_segmentLengthSq           = 0.0f;

            m_attachedCountdownTimer    = 0.0f;
            m_attached                  = false;
            m_lifeTween                 = 0.0f;
        }

        public List<Node> Nodes
        {
            get { return m_nodes; }
        }

        public float LifeTween
        {
            get { return m_lifeTween; }
        }

        //=====================================================================
        // GDObject Implementation
        //=====================================================================

        public override void InitialiseSpawnedDeployable(GDObject parent, GameObject prefab, GDDeployablePoolComponent poolComponent)
        {
            base.InitialiseSpawnedDeployable(parent, prefab, poolComponent);

            m_ribbonAsset = m_deployableAsset as GDDeployableRibbon;

            // The capacity is only a starting size; UpdateRibbon keeps appending nodes without
            // checking MaxSegmentCount.
            m_nodes = new List<Node>(m_ribbonAsset.MaxSegmentCount);
            m_segmentLengthSq = m_ribbonAsset.SegmentLength * m_ribbonAsset.SegmentLength;
            m_collisionCount = new Dictionary<GDObject, int>();

            m_ribbonRender = new DeployableRibbonObjectRender(this, m_ribbonAsset.RibbonRenderData);

            // A fixed set of 64 boxes is built once per spawned object and reused across
            // deployments.
            int segmentCount = 64;
            m_segments = new List<GameObject>(segmentCount);
            m_availableSegments = new Stack<GameObject>(segmentCount);
            for (int i = 0; i < segmentCount; i++)
            {
                GameObject segment = new GameObject("Segment");
                segment.layer = GDConstants.WeaponColliderLayer;
                segment.transform.SetParent(this.transform, true);
                m_availableSegments.Push(segment);

                // Each box is a trigger on the weapon layer, and its broadcast component is handed
                // this object as its owner.
                BoxCollider collider = segment.AddComponent<BoxCollider>();
                collider.isTrigger = true;

                GDCollisionBroadcastComponent collisionBroadcastComponent = segment.AddComponent<GDCollisionBroadcastComponent>();
                collisionBroadcastComponent.InitialiseComponent(this);

                // Boxes start switched off and are only switched on when FreezeLastSegment places
                // them.
                segment.SetActive(false);
            }
        }

        public override void OnDestroy()
        {
            m_ribbonRender.OnDestroy();

            base.OnDestroy();
        }

        public override void UpdateObject()
        {
            base.UpdateObject();

            switch (Status)
            {
                case GDObjectStatus.Active:
                {
                    if (m_attached)
                    {
                        // Detaches early if the owner vehicle is no longer active or has its
                        // abilities disabled; otherwise it waits for the timer to run out.
                        if ((m_context.OwnerVehicle.Status != GDObjectStatus.Active) || m_context.OwnerVehicle.Modifications.IsEnabled(GDModification.DisableAbilities))
                        {
                            Detach();
                        }
                        else if (m_attachedCountdownTimer <= 0.0f)
                        {
                            Detach();
                        }
                        else
                        {
                            m_attachedCountdownTimer -= Time.deltaTime;
                        }

                        // Checked again because Detach may have just cleared the flag, so the tip
                        // stops following the vehicle on the frame it detaches.
                        if (m_attached)
                        {
                            UpdateRibbon();
                        }
                    }
                    break;
                }
                case GDObjectStatus.Inactive:
                case GDObjectStatus.Destroyed:
                {
                    if (m_deployableAsset.DeactivationDuration > 0.0f)
                    {
                        // Fraction of the deactivation period left; 0.5 s remaining out of 2 s
                        // gives 0.25.
                        m_lifeTween = m_generalPurposeCountdownTimer / m_deployableAsset.DeactivationDuration;

                        // In this method the countdown only decreases for objects that are not
                        // locally controlled.
                        if (!IsLocallyControlled)
                        {
                            m_generalPurposeCountdownTimer -= Time.deltaTime;
                        }
                    }
                    else
                    {
                        // With no deactivation period the life value drops straight to 0.
                        m_lifeTween = 0.0f;
                    }
                    break;
                }
            }

            // Runs in every status, so the renderer also tracks LifeTween while the ribbon fades.
            m_ribbonRender.Update(this);
        }

        protected override void OnStatusChanged(GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context)
        {
            base.OnStatusChanged(previousStatus, newStatus, statusChangeType, ref context);

            // Leaving Disabled means a fresh deployment, so the trail restarts at the parent's
            // spawn offset with empty collision counts.
            if (previousStatus == GDObjectStatus.Disabled)
            {
                m_nodes.Clear();
                m_collisionCount.Clear();

                GDObject parent = m_context.Parent;

                Node node;
                node.Point = parent.transform.TransformPoint(m_ribbonAsset.SpawnOffset);
                node.Normal = parent.transform.up;
                node.Distance = 0.0f;
                m_nodes.Add(node);
                // Added twice to give a zero-length fixed point and tip, because UpdateRibbon and
                // FreezeLastSegment both read the last two nodes.
                m_nodes.Add(node);

                m_attachedCountdownTimer = m_ribbonAsset.AttachedDuration;
                m_attached = true;
                m_lifeTween = 1.0f;
            }

            switch (newStatus)
            {
                case GDObjectStatus.Inactive:
                case GDObjectStatus.Destroyed:
                {
                    // Closes off the stretch the tip was still drawing, so it also gets a box
                    // while the ribbon fades; the countdown set next drives LifeTween.
                    FreezeLastSegment();
                    m_generalPurposeCountdownTimer = m_deployableAsset.DeactivationDuration;
                    break;
                }
                case GDObjectStatus.Disabled:
                {
                    // Switches off each placed box and pushes it back onto the stack for the next
                    // deployment.
                    for (int i = 0, count = m_segments.Count; i < count; i++)
                    {
                        GameObject segment = m_segments[i];
                        segment.SetActive(false);
                        m_availableSegments.Push(segment);
                    }
                    m_segments.Clear();
                    break;
                }
            }
        }
        
        public override void OnObjectTriggerEnter(GDObject obj)
        {
            int count;
            // Only the first box to touch an object reaches the base class: touching two adjacent
            // boxes gives enter (count 1, forwarded), then enter (count 2, not forwarded).
            if (m_collisionCount.TryGetValue(obj, out count))
            {
                m_collisionCount[obj] = count + 1;
            }
            else
            {
                m_collisionCount.Add(obj, 1);
                base.OnObjectTriggerEnter(obj);
            }
        }

        public override void OnObjectTriggerExit(GDObject obj)
        {
            int count;
            if (m_collisionCount.TryGetValue(obj, out count))
            {
                // Forwards the exit only when the last box is left: continuing the example, one
                // exit leaves a count of 1, and the next removes the entry and reaches the base
                // class. Exits for objects with no count are ignored.
                if (count <= 1)
                {
                    m_collisionCount.Remove(obj);
                    base.OnObjectTriggerExit(obj);
                }
                else
                {
                    m_collisionCount[obj] = count - 1;
                }
            }
        }
        
        //=====================================================================
        // Internals
        //=====================================================================

        private void Detach()
        {
            // Guarded so that OnRibbonDetached runs once per attachment.
            if (m_attached)
            {
                m_attached = false;
                m_ribbonAsset.OnRibbonDetached.Execute(ref m_context);
            }
        }

        private void UpdateRibbon()
        {
            Node node;
            node.Point = m_context.OwnerVehicle.transform.TransformPoint(m_ribbonAsset.SpawnOffset);
            node.Normal = m_context.OwnerVehicle.transform.up;

            // Index of the latest fixed node; lastIndex + 1 is the tip.
            int lastIndex = m_nodes.Count - 2;
            Vector3 vector = (node.Point - m_nodes[lastIndex].Point);
            float distanceSq = Vector3.SqrMagnitude(vector);

            // Once the vehicle is a full segment length from the fixed node, the current tip is
            // frozen in place and a new tip is appended.
            if (distanceSq >= m_segmentLengthSq)
            {
                FreezeLastSegment();

                float distance = Vector3.Magnitude(node.Point - m_nodes[lastIndex + 1].Point);
                // The distance continues from the old tip; an old tip at 7.5 with the vehicle 0.6
                // further on gives 8.1.
                node.Distance = m_nodes[lastIndex + 1].Distance + distance;

                m_nodes.Add(node);
            }
            else
            {
                // Otherwise the tip moves in place and its distance is measured straight from the
                // fixed node; 6 + 1.5 gives 7.5.
                node.Distance = m_nodes[lastIndex].Distance + Mathf.Sqrt(distanceSq);
                m_nodes[lastIndex + 1] = node;
            }
        }

        private void FreezeLastSegment()
        {
            int count = m_nodes.Count;
            Node node0 = m_nodes[count - 2];
            Node node1 = m_nodes[count - 1];

            Vector3 vector = node1.Point - node0.Point;
            float length = vector.magnitude;

            // The box centre sits midway along the segment and is raised by half PhysicsHeight
            // along the fixed node's normal, so the box sits on top of the trail line rather than
            // being centred on it.
            Vector3 position = node0.Point + 0.5f * (vector + node0.Normal * m_ribbonAsset.PhysicsHeight);
            Quaternion rotation = Quaternion.LookRotation(vector, node0.Normal);

            // When all 64 boxes are in use, the stretch gets no box.
            if (m_availableSegments.Count > 0)
            {
                GameObject segment = m_availableSegments.Pop();
                segment.transform.position = position;
                segment.transform.rotation = rotation;
                // A BoxCollider's default size is one unit, so this scale alone sets the box's
                // width, height and segment length.
                segment.transform.localScale = new Vector3(m_ribbonAsset.PhysicsWidth, m_ribbonAsset.PhysicsHeight, length);
                segment.SetActive(true);
                m_segments.Add(segment);
            }
        }
    }
}
