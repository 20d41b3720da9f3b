/*
 * A free-fly debug camera. While active, it reads the Debug input axes each frame and scales them
 * by a speed axis; holding the right mouse button hands aiming to the mouse, and the result moves
 * and turns the logic's own camera data. On activation it starts from the previous logic's data.
 * It reports itself as being in debug camera rotation.
 */
using UnityEngine;


namespace Engine
{
    public class CameraLogicDebug : CameraLogic
    {
        /// <summary>
        /// Units per second at full axis deflection. The speed axis can multiply this by up to
        /// s_moveSpeedup or divide it by the same amount.
        /// </summary>
        private const float s_moveSpeed = 5.0f;
        private const float s_rotateSpeed = 100.0f;
        private const float s_moveSpeedup = 3.0f;
        /// <summary>
        /// At 1.0, the rotation lerps below always yield 1, so the speed axis changes movement
        /// only, not turning.
        /// </summary>
        private const float s_rotateSpeedup = 1.0f;


        public override bool InDebugCameraRotation
        {
            get { return true; }
        }


        public override string GetEditorName()
        {
            return "Debug";
        }


        public override void OnInitialise()
        {
        }


        public override void OnActivate(CameraLogic previousLogic)
        {
            base.OnActivate(previousLogic);

            // Inherit the end state of the last camera so it doesn't jump
            if (previousLogic != null)
            {
                m_data = previousLogic.Data;
            }
        }


        public override void Update()
        {
            if (IsActive)
            {
                // Get motion input
                float forward = Input.GetAxis("Debug Move") * s_moveSpeed;
                // Each of these axis names must be defined in the project's input settings for the
                // reads to work.
                float lateral = Input.GetAxis("Debug Strafe") * s_moveSpeed;
                float yaw = Input.GetAxis("Debug Yaw") * s_rotateSpeed;
                float pitch = Input.GetAxis("Debug Pitch") * s_rotateSpeed;

                // Example: with a forward axis of 1, a speed axis of 1 gives Lerp(1, 3, 1) = 3, so
                // 15 units per second. A speed axis of -0.5 gives a divisor of Lerp(1, 3, 0.5) =
                // 2, so 2.5 units per second.
                float speedAxis = Input.GetAxis("Debug Move Speed");
                if (speedAxis > 0.0f)
                {
                    float speedUp = Mathf.Lerp(1.0f, s_moveSpeedup, speedAxis);
                    float rotateSpeedUp = Mathf.Lerp(1.0f, s_rotateSpeedup, speedAxis);
                    forward *= speedUp;
                    lateral *= speedUp;
                    yaw *= rotateSpeedUp;
                    pitch *= rotateSpeedUp;
                }
                else if (speedAxis < 0.0f)
                {
                    float speedUp = Mathf.Lerp(1.0f, s_moveSpeedup, -speedAxis);
                    float rotateSpeedUp = Mathf.Lerp(1.0f, s_rotateSpeedup, -speedAxis);
                    forward /= speedUp;
                    lateral /= speedUp;
                    yaw /= rotateSpeedUp;
                    pitch /= rotateSpeedUp;
                }

                // Aim look with the mouse
                if (Input.GetMouseButton(1))
                {
                    // Mouse aim replaces the keyed yaw and pitch outright, after the speed
                    // scaling, so the speed axis never affects it.
                    yaw = Input.GetAxis("Mouse X") * s_rotateSpeed;
                    pitch = Input.GetAxis("Mouse Y") * s_rotateSpeed;
                }

                m_data.Transform.Position += Time.deltaTime * m_data.Transform.Forward * forward;
                m_data.Transform.Position += Time.deltaTime * m_data.Transform.Right * lateral;
                // Yaw is pre-multiplied, turning about the world up axis, while pitch is
                // post-multiplied, turning about the camera's own right axis, so repeated turns do
                // not build up roll.
                m_data.Transform.Rotation = Quaternion.Euler(0.0f, Time.deltaTime * yaw, 0.0f) * m_data.Transform.Rotation;
                m_data.Transform.Rotation = m_data.Transform.Rotation * Quaternion.Euler(Time.deltaTime * pitch, 0.0f, 0.0f);

                // The audio listener follows the camera transform exactly.
                m_data.AudioTransform = m_data.Transform;
            }
        }
    }
}
