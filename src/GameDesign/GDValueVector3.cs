/*
 * Provides a fixed serialized vector that is always valid; other types stay invalid.
 */
using UnityEngine;

namespace GameDesign
{
    public class GDValueVector3 : GDValue
    {
        [SerializeField]
        private Vector3 m_value = Vector3.zero;

        public override Vector3 GetValueVector3(ref GDContext context, out bool isValid)
        {
            isValid = true;
            return m_value;
        }
    }
}
