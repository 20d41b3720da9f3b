/*
 * Provides a fixed serialized float that is always valid; other types stay invalid.
 */
using UnityEngine;

namespace GameDesign
{
    public class GDValueConstantFloat : GDValue
    {
        [SerializeField]
        private float m_value;

        public override float GetValueFloat(ref GDContext context, out bool isValid)
        {
            isValid = true;

            return m_value;
        }
    }
}
