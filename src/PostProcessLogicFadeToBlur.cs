/*
 * Blurs the view during an arena outro by moving the depth-of-field focus point from the target's
 * vehicle towards the game camera. Activation restarts a countdown from the outro's
 * BlurTransitionDuration. Each active frame shortens the countdown and maps the elapsed fraction
 * through BlurTransitionCurve. That factor, scaled by FinalBlurFocusOffset, sets how far the focus
 * point moves towards the camera.
 */
using UnityEngine;

using Engine.Graphics;
using Engine;

public class PostProcessLogicFadeToBlur : PostProcessLogicTopDown
{
    protected float m_countdownTimer;
    private OutroCameraPropertiesArena m_properties;

    public PostProcessLogicFadeToBlur(PostProcessLogic sourceLogic)
        : base(sourceLogic)
    {
        m_properties = Engine.GameAssetSystem.GetAsset<CameraProperties>().Outro.Arena;
    }

    public override void OnActivate(PostProcessLogic previousLogic)
    {
        base.OnActivate(previousLogic);

        // The countdown restarts on every activation.
        m_countdownTimer = m_properties.BlurTransitionDuration;
    }

    public override void Update()
    {
        base.Update();

        if (m_postProcessSettings == null)
        {
            return;
        }

        if (IsActive == true)
        {
            // Clamped at zero so the elapsed fraction below never exceeds 1.
            m_countdownTimer = Mathf.Max(0.0f, m_countdownTimer - Time.deltaTime);
            CameraLogic currentCameraLogic = CameraManager.Instance().GetCurrentCameraLogic(CameraID.GameCamera0);
            GenericTransform cameraTransform = currentCameraLogic.Data.Transform;

            // This is the elapsed fraction. For example, a duration of 2 with 0.5 s remaining
            // gives 1 - 0.25 = 0.75 before the curve is applied.
            float outroFocusInterpFactor = 1.0f - (m_countdownTimer / m_properties.BlurTransitionDuration);
            outroFocusInterpFactor = m_properties.BlurTransitionCurve.Evaluate(outroFocusInterpFactor);

            if (m_targetEntrant != null && m_targetEntrant.Vehicle != null)
            {
                if (m_vehicleFocusedDoF != null)
                {
                    // While the target has a vehicle, the start point is re-read from it every
                    // frame. Otherwise the lerp starts from the previous frame's focus position.
                    m_lastFocusTransform = (GenericTransform)m_targetEntrant.Vehicle.transform;
                }
            }

            // The lerp weight is the curve value times FinalBlurFocusOffset. For example, 1.0 ×
            // 0.5 puts the focus halfway to the camera. Vector3.Lerp clamps the weight to 0..1.
            m_lastFocusTransform.Position = Vector3.Lerp(m_lastFocusTransform.Position, cameraTransform.Position, outroFocusInterpFactor * m_properties.FinalBlurFocusOffset);
            if (m_vehicleFocusedDoF != null)
            {
                m_vehicleFocusedDoF.FocusTransform = m_lastFocusTransform;
            }
        }
    }
}
