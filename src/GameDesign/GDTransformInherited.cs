/*
 * Builds a transform from a selected object plus a serialized offset position and rotation, either
 * in the object's local space or around its world position. When no object is selected, a default
 * transform comes back marked invalid.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
    public class GDTransformInherited : GDTransform
    {
        [SerializeField]
        private GDObjectSelectorSingle m_object;
        [SerializeField]
        private GDTransformType m_transformType = GDTransformType.Local;
        [SerializeField]
        private Vector3 m_offset = Vector3.zero;
        [SerializeField]
        private Vector3 m_rotation = Vector3.zero;

        /// <summary>
        /// Local mode puts the offset in the object's local space. Otherwise the offset transform
        /// is applied to the object's world position. Scale is always the offset scale of one.
        /// </summary>
        public override GenericTransform GetTransform(ref GDContext context, out bool isTransformValid)
        {
            GDObject obj = context.SelectObject(m_object);
            if (obj != null)
            {
                isTransformValid = true;
                GenericTransform handOffset = new GenericTransform(m_offset, Quaternion.Euler(m_rotation), Vector3.one);

                if (m_transformType == GDTransformType.Local)
                {
                    // Local: the offset point goes through the object's transform and the offset
                    // rotation is applied after the object's, so an offset of (0,0,1) on an object
                    // facing +X lands one unit along +X.
                    Vector3 handPosition = obj.CachedTransformPoint(handOffset.Position);
                    Quaternion handRotation = obj.CachedRotation * handOffset.Rotation;

                    return new GenericTransform(handPosition, handRotation, handOffset.Scale);
                }
                else
                {
                    // Otherwise the object's world position is passed through the offset transform
                    // and the offset rotation is applied outside the object's, in world terms.
                    Vector3 handPosition = handOffset.TransformPoint(obj.CachedPosition);
                    Quaternion handRotation = handOffset.Rotation * obj.CachedRotation;

                    return new GenericTransform(handPosition, handRotation, handOffset.Scale);
                }
            }

            isTransformValid = false;
            return new GenericTransform();
        }
    }
}
