/*
 * Returns a serialized numerical value through whichever getter matches its stored type; any other
 * getter gives invalid with zero or false and does no conversion.
 */
using UnityEngine;

namespace GameDesign
{
    public class GDValueConstant : GDValue
    {
        [SerializeField]
        private GDNumericalValue m_value = new GDNumericalValue();

        public override int GetValueInt(ref GDContext context, out bool isValid)
        {
            // The type must match exactly: a Float of 2.5 read through GetValueInt is invalid
            // rather than 2, and the same holds for every pairing.
            if (m_value.Type == GDNumericalValue.EType.Int)
            {
                isValid = true;
                return m_value.IntValue;
            }

            isValid = false;
            return 0;
        }

        public override float GetValueFloat(ref GDContext context, out bool isValid)
        {
            if (m_value.Type == GDNumericalValue.EType.Float)
            {
                isValid = true;
                return m_value.FloatValue;
            }

            isValid = false;
            return 0.0f;
        }

        public override bool GetValueBool(ref GDContext context, out bool isValid)
        {
            if (m_value.Type == GDNumericalValue.EType.Bool)
            {
                isValid = true;
                return m_value.BoolValue;
            }

            isValid = false;
            return false;
        }
    }
}
