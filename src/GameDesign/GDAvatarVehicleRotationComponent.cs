/*
 * Yaws the object each update while active and valid. The right stick X axis of the lead local
 * persona's UI gamepad (0 when there is none) accelerates a signed turn speed, clamped to
 * ±m_maxSpeed, and that speed is applied as degrees per second about the Y axis.
 */
using Engine;
using Player;
using UnityEngine;
using UnityEngine.UI;

namespace GameDesign
{
    public class GDAvatarVehicleRotationComponent : GDComponent
    {
        private const float c_minSpeed = 5.0f;

        private bool m_active = false;
        private float m_currentSpeed;

        [SerializeField]
        private float m_maxSpeed = 50.0f;
        [SerializeField]
        private float m_acceleration = 5.0f;
        
        public bool Active => m_active;

        public override void InitialiseComponent(GDObject self)
        {
            base.InitialiseComponent(self);

            self.OnUpdateComponent += UpdateComponent;
        }

        public void Activate()
        {
            m_active = true;
        }

        public void Deactivate()
        {
            m_active = false;
        }

        private void UpdateComponent()
        {
            if (m_active && m_self.IsValid)
            {
                float input = 0.0f;
                Persona leadPersona = PersonaManager.Instance().LocalLeadPersona;
                if (leadPersona != null && leadPersona.InputCollector.UiGamePad != null)
                {
                    input = leadPersona.InputCollector.UiGamePad.GetAxisValue(CommonGamePad.CommonAxes.AXIS_RIGHT_STICK_X);
                }

                float speedNorm = m_currentSpeed / m_maxSpeed;
                float squaredSpeedNorm = speedNorm * Mathf.Abs(speedNorm);

                // Both terms are added once per update, not scaled by time. The input term fades
                // as speed nears the limit, and the sin term always pulls against the current
                // speed. With max 50, acceleration 5, speed 25 and input 1, speedNorm is 0.5 and
                // the squared value 0.25, so the cos term is -4.62 and the sin term -3.54, giving
                // a new speed of 16.84.
                float accelerationCos = Mathf.Cos(squaredSpeedNorm * Mathf.PI / 2) * -input * m_acceleration;
                float accelerationSin = Mathf.Sin(-speedNorm * Mathf.PI / 2) * m_acceleration;
                float totalAcceleration = accelerationCos + accelerationSin;

                m_currentSpeed = GenericUtils.Clamp(m_currentSpeed + totalAcceleration, -m_maxSpeed, m_maxSpeed);

                // Inside the ±0.1 stick dead zone, any speed strictly between -5 and 5 snaps to
                // zero.
                if (input < 0.1f && input > -0.1f && m_currentSpeed < c_minSpeed && m_currentSpeed > -c_minSpeed)
                {
                    m_currentSpeed = 0.0f;
                }

                m_self.Rotation *= Quaternion.Euler(0.0f, m_currentSpeed * Time.deltaTime, 0.0f);
            }
        }
    }
}
