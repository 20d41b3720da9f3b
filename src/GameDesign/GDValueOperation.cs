/*
 * Combines two nested values with one arithmetic operator. The second operand is evaluated only
 * after the first is valid, and either one being invalid gives invalid zero. Each getter reads
 * both operands as its own type, so an operand that only produces floats makes the int result
 * invalid.
 */
using UnityEngine;

namespace GameDesign
{
    public class GDValueOperation : GDValue
    {
        private enum Operator
        {
            Plus,
            Minus,
            MultipliedBy,
            DividedBy
        }

        [SerializeField]
        private GDValue m_value1;
        [SerializeField]
        private Operator m_operator;
        [SerializeField]
        private GDValue m_value2;

        public override Vector3 GetValueVector3(ref GDContext context, out bool isValid)
        {
            bool v1IsValid;
            Vector3 v1 = m_value1.GetValueVector3(ref context, out v1IsValid);

            if (v1IsValid)
            {
                bool v2IsValid;
                Vector3 v2 = m_value2.GetValueVector3(ref context, out v2IsValid);
                if (v2IsValid)
                {
                    isValid = true;
                    // For vectors only addition and subtraction give a result; the other two
                    // operators leave the switch and reach the invalid return.
                    switch (m_operator)
                    {
                        case Operator.Plus: return v1 + v2;
                        case Operator.Minus: return v1 - v2;
                        case Operator.MultipliedBy:
                        case Operator.DividedBy:
                            //not implemented
                            break;
                    }
                }
            }

            isValid = false;
            return Vector3.zero;
        }

        public override float GetValueFloat(ref GDContext context, out bool isValid)
        {
            bool v1IsValid;
            float v1 = m_value1.GetValueFloat(ref context, out v1IsValid);

            if (v1IsValid)
            {
                bool v2IsValid;
                float v2 = m_value2.GetValueFloat(ref context, out v2IsValid);
                if (v2IsValid)
                {
                    isValid = true;
                    // An operator value outside the four listed leaves the switch and ends in the
                    // invalid return.
                    switch (m_operator)
                    {
                        case Operator.Plus: return v1 + v2;
                        case Operator.Minus: return v1 - v2;
                        case Operator.MultipliedBy: return v1 * v2;
                        // Float division follows IEEE rules, so a zero divisor gives infinity or
                        // NaN and is still reported valid.
                        case Operator.DividedBy: return v1 / v2;
                    }
                }
            }

            isValid = false;
            return 0.0f;
        }

        public override int GetValueInt(ref GDContext context, out bool isValid)
        {
            bool v1IsValid;
            int v1 = m_value1.GetValueInt(ref context, out v1IsValid);

            if (v1IsValid)
            {
                bool v2IsValid;
                int v2 = m_value2.GetValueInt(ref context, out v2IsValid);
                if (v2IsValid)
                {
                    isValid = true;
                    switch (m_operator)
                    {
                        case Operator.Plus: return v1 + v2;
                        case Operator.Minus: return v1 - v2;
                        case Operator.MultipliedBy: return v1 * v2;
                        // Integer division truncates toward zero, e.g. 7 / 2 gives 3 and -7 / 2
                        // gives -3, and a zero divisor throws DivideByZeroException.
                        case Operator.DividedBy: return v1 / v2;
                    }
                }
            }

            isValid = false;
            return 0;
        }
    }
}
