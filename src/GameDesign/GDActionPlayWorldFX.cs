/*
 * Plays a world effect through the GDWorldFXSystem singleton, either once for each object the
 * selector picks or once at the context's current position. Each start transform goes through
 * ApplyTransforms, which can replace it with the configured transform, snap it to ground found by
 * a downward raycast and raise it by a fixed offset. A false result from ApplyTransforms skips
 * that play. The ground hit also yields any moving platform under the point, and Play receives it
 * along with the transform.
 */
using Engine;
using System.Collections.Generic;
using UnityEngine;

namespace GameDesign
{
    public class GDActionPlayWorldFX : GDAction
    {
        private enum EDefaultPosition : int
        {
            OnObjects = 0,
            CurrentPosition = 1
        }

        [Tooltip("The World FX to play")]
        [SerializeField] private GDWorldFX m_fx = null;

        [Tooltip("The default position to play the FX on. 'On Objects' uses the 'On Object' field below to select the positions. 'Current Position' represents the CurrentPosition value passed by down the hierarchy.")]
        [SerializeField] private EDefaultPosition m_defaultPosition = EDefaultPosition.OnObjects;

        [Tooltip("The effect will be played once for each of these object, if 'Default Position' is set to 'On Object'.")]
        [SerializeField] private GDObjectSelectorAny m_onObject;

        [Tooltip("The optional transform to apply to the World FX relative to the default position.")]
        [SerializeField] private GDTransform m_transform = null;

        [SerializeField]
        [Tooltip("An additional vertical offset.")]
        private float m_additionalYOffset = 0.0f;

        [SerializeField]
        [Tooltip("Whether the system should try to play the FX on the ground below the object")]
        bool m_findGround = false;

        /// <summary>
        /// Only bit 0 is set, so the ground raycast tests layer 0 and nothing else.
        /// </summary>
        private static readonly LayerMask s_raycastLayerMask = 1<<0;
        private static readonly float s_raycastDistance = 10.0f;
        /// <summary>
        /// The ray starts this far above the point and runs s_raycastDistance plus this bias, so it
        /// spans from 2 above to 10 below; for a point at y 3 it covers y 5 down to y -7.
        /// </summary>
        private static readonly float s_raycastStartBias = 2.0f;

        /// <summary>
        /// Every instance shares this buffer. RaycastNonAlloc writes at most 16 hits into it, and
        /// the hits are read right after the cast, before the next cast reuses it.
        /// </summary>
        private static RaycastHit[] s_raycastHit = new RaycastHit[16];

        // Action Definition
        /////////////////////////////////////
        public override void Execute(ref GDContext context)
        {
            GDWorldFXSystem fxSystem = GDWorldFXSystem.Instance();

            // With no FX system instance, nothing is played and no objects are selected.
            if (fxSystem != null)
            {
                GDMovingPlatform attachedToPlatform;

                if (m_defaultPosition == EDefaultPosition.OnObjects)
                {
                    List<GDObject> objectsForTransform = context.SelectObjects(m_onObject);
                    for (int objectIndex = 0; objectIndex < objectsForTransform.Count; ++objectIndex)
                    {
                        GDObject gdObject = objectsForTransform[objectIndex];

                        // Starts from the object's cached position, rotation and scale.
                        GenericTransform transform = new GenericTransform(gdObject.CachedPosition, gdObject.CachedRotation, gdObject.CachedScale);

                        if (ApplyTransforms(ref transform, ref context, out attachedToPlatform))
                        {
                            fxSystem.Play(m_fx, transform, attachedToPlatform);
                        }
                    }

                    context.ReleaseSelectedObjects(objectsForTransform);
                }
                else
                {
                    // Only the position comes from the context; rotation is identity and scale is
                    // one.
                    GenericTransform transform = new GenericTransform(context.CurrentPosition, Quaternion.identity, Vector3.one);
                    if (ApplyTransforms(ref transform, ref context, out attachedToPlatform))
                    {
                        fxSystem.Play(m_fx, transform, attachedToPlatform);
                    }
                }

            }
        }

        /// <summary>
        /// Returns false only when ground finding is on and the ray hits nothing, and the caller
        /// then skips the FX. attachedToPlatform stays null unless a usable ground hit sets it.
        /// </summary>
        bool ApplyTransforms(ref GenericTransform transform, ref GDContext context, out GDMovingPlatform attachedToPlatform)
        {
            attachedToPlatform = null;
            if (m_transform != null)
            {
                bool transformIsValid = false;
                // A valid result replaces the start transform entirely rather than being combined
                // with it; an invalid one leaves the start transform as it is.
                GenericTransform baseTransform = m_transform.GetTransform(ref context, out transformIsValid);
                if (transformIsValid)
                {
                    transform = baseTransform;
                }
            }

            if (m_findGround)
            {
                int collisionCount = Physics.RaycastNonAlloc(transform.Position + Vector3.up * s_raycastStartBias, Vector3.down, s_raycastHit, s_raycastDistance + s_raycastStartBias, s_raycastLayerMask, QueryTriggerInteraction.Ignore);
                if (collisionCount > 0)
                {
                    // The non-alloc hit buffer is not sorted by distance, so the closest hit has
                    // to be searched for.
                    int closestIndex = GDColliderExtensions.GetClosestIndex(s_raycastHit, collisionCount);
                    // Only fairly flat ground moves the FX: the normal's y must be above 0.7,
                    // which is a slope of roughly 45 degrees or less. A steeper hit keeps the
                    // current transform, and the method still returns true.
                    if (s_raycastHit[closestIndex].normal.y > 0.7f)
                    {
                        transform.Position = s_raycastHit[closestIndex].point;
                        Vector3 normal = s_raycastHit[closestIndex].normal;
                        // Builds a forward vector that lies in the surface. For flat ground with
                        // normal up, cross(up, left) is +Z, so the FX faces +Z with its up along
                        // the normal.
                        Vector3 forward = Vector3.Cross(normal, Vector3.left);
                        transform.Rotation = Quaternion.LookRotation(forward, normal);
                        // Null when the hit collider's object is not a moving platform.
                        attachedToPlatform = s_raycastHit[closestIndex].collider.GetGDObject() as GDMovingPlatform;
                    }
                }
                else
                {
                    return false;
                }
            }

            // The offset is added after ground snapping, so it also raises the FX above a snapped
            // ground point.
            transform.Position += m_additionalYOffset * Vector3.up;

            return true;
        }
    }
}
