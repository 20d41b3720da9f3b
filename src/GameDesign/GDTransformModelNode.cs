/*
 * Resolves the transform of a named model node on a selected object, looking the node up by a hash
 * of its name. The hash is only computed after deserialization, so the name must come in through
 * serialized data for lookups to match.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
    public class GDTransformModelNode : GDTransform
    {
        [SerializeField]
        private GDObjectSelectorSingle m_whichObject;
        [SerializeField]
        private string m_nodeName = string.Empty;

        private int m_nodeHash;

        public override GenericTransform GetTransform(ref GDContext context, out bool isValid)
        {
            GDObject go = context.SelectObject(m_whichObject);
            if (go != null)
            {
                ModelNode node = go.GetModelNode(m_nodeHash);
                if (node != null)
                {
                    isValid = true;
                    return new GenericTransform(node.transform);
                }
            }

            isValid = false;
            return new GenericTransform();
        }

        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();

            // Caching the hash spares a string hash on every GetTransform call; changing the name
            // without a new deserialization leaves the old hash.
            m_nodeHash = HashUtils.HashString(m_nodeName);
        }

        public override void OnBeforeSerialize()
        {
            base.OnBeforeSerialize();
        }
    }
}
