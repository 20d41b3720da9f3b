/*
 * Reads the owner's gamepad and rescales stick input beyond a deadzone. Setting both axis fields
 * to the same axis selects single-axis mode, which keeps the sign; otherwise the two axes form a
 * vector and its length is used. Input inside the deadzone, or a missing owner or gamepad, gives
 * invalid zero.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
    public class GDValuePadAxis : GDValue
    {
        [SerializeField]
        private CommonGamePad.CommonAxes m_xAxis = CommonGamePad.CommonAxes.AXIS_RIGHT_STICK_X;
        [SerializeField]
        private CommonGamePad.CommonAxes m_yAxis = CommonGamePad.CommonAxes.AXIS_RIGHT_STICK_Y;
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float m_deadzone = 0.2f;

        private GameInputModule m_inputModule;

        public override float GetValueFloat(ref GDContext context, out bool isValid)
        {
            if (m_inputModule == null) {
                m_inputModule = GameManager.Instance().GetGameModule<GameInputModule>();
            }

            GDEntrantObject owner = context.Owner;
            isValid = false;
            if (owner != null)
            {
                CommonGamePad gamePad = owner.GameplayGamePad();
                if (gamePad != null)
                {
                    float x = gamePad.GetAxisValue(m_xAxis);
                    float y = gamePad.GetAxisValue(m_yAxis);

                    // In single-axis mode y is ignored so the test uses x alone; two axes at (0.6,
                    // 0.8) give a squared length of 1.0.
                    float magnitudeSqr = (m_xAxis == m_yAxis) ? x * x : x * x + y * y;

                    // Comparing squares avoids a root for rejected input. With deadzone 0.2, a
                    // length of 0.19 is rejected and 0.6 maps to (0.6 - 0.2) / 0.8 = 0.5.
                    if (magnitudeSqr >= m_deadzone * m_deadzone)
                    {
                        isValid = true;
                        if (m_xAxis == m_yAxis)
                        {
                            //single axis mode
                            if (x > 0.0f)
                            {
                                //great than zero
                                return ((x - m_deadzone) / (1.0f - m_deadzone));
                            }
                            else
                            {
                                //less than zero
                                return ((x + m_deadzone) / (1.0f - m_deadzone));
                            }
                        }
                        else
                        {
                            //two axis mode
                            return ((Mathf.Sqrt(magnitudeSqr) - m_deadzone) / (1.0f - m_deadzone));
                        }
                    }
                }
            }

            return 0.0f;
        }
    }
}
