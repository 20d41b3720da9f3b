/*
 * Asset settings for placing a locator relative to a selected object (the owner by default), with
 * an offset transform that starts as identity. CreateInstance hands this asset to a new
 * GDLocatorAttachedInstance, which reads these values on every query.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
    public class GDLocatorAttached : GDLocator
    {
        [SerializeField] private GDTransformType m_transformType;
        [SerializeField] private GDObjectSelectorSingle m_attachTo = GDObjectSelectorSingle.Owner;
        [SerializeField] private GenericTransform m_transform = GenericTransform.Identity;

        public GDObjectSelectorSingle AttachTo { get { return m_attachTo; } }
        public GDTransformType TransformType { get { return m_transformType; } }
        public GenericTransform Transform { get { return m_transform; } }

        public override GDLocatorInstance CreateInstance() { return new GDLocatorAttachedInstance(this); }
    }
}
