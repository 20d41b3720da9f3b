/*
 * A depth-of-field post-process logic that keeps the focus on the target entrant's vehicle, using
 * the vehicle's cached centre and rotation. The settings stack from the source logic is adopted in
 * OnInitialise. SetTargetEntrant and OnActivate snap the focus to the vehicle. Update then follows
 * whichever vehicle the entrant's player camera is targeting. The focus state is protected so that
 * derived logics such as the fade-to-blur can reuse and extend it.
 */
using UnityEngine;

using Engine.Graphics;
using Engine;

public class PostProcessLogicTopDown : PostProcessLogic
{
    /// <summary>
    /// Only keeps the source logic's settings stack; OnInitialise adopts it.
    /// </summary>
    public PostProcessLogicTopDown(PostProcessLogic sourceLogic)
            : base()
    {
        if (sourceLogic != null)
        {
            m_loadedSettingsGroup = sourceLogic.PostProcessSettings;
        }
    }

    public override string GetEditorName()
    {
        // Builds the editor label from the target object's name, or "no target".
        return "PostProcessTopDown (" + (m_target == null ? "no target" : m_target.name) + ")";
    }

    public override void OnInitialise()
    {
        base.OnInitialise();

        if (m_loadedSettingsGroup != null)
        {
            m_postProcessSettings = m_loadedSettingsGroup;
            m_vehicleFocusedDoF = m_loadedSettingsGroup.DepthOfField;
        }
    }

    public void SetTargetEntrant(GameDesign.GDEntrantObject targetEntrant)
    {
        m_targetEntrant = targetEntrant;
        // A null entrant clears m_targetEntrant but leaves the previous m_target unchanged.
        if (m_targetEntrant != null)
        {
            m_target = m_targetEntrant.GameObject;
        }

        // The entrant is stored before this check, so a target set before initialisation is used
        // on activation and in Update.
        if (m_postProcessSettings == null)
        {
            return;
        }

        if (m_targetEntrant != null && m_targetEntrant.Vehicle != null)
        {
            if (m_vehicleFocusedDoF != null)
            {
                GameDesign.GDVehicleObject targetVehicle = m_targetEntrant.Vehicle;
                m_lastFocusTransform.Position = targetVehicle.CachedCentre;
                m_lastFocusTransform.Rotation = targetVehicle.CachedRotation;
                m_vehicleFocusedDoF.FocusTransform = m_lastFocusTransform;
            }
        }
    }

    public override void OnActivate(PostProcessLogic previousLogic)
    {
        base.OnActivate(previousLogic);

        if (m_targetEntrant != null && m_targetEntrant.Vehicle != null)
        {
            if (m_vehicleFocusedDoF != null)
            {
                GameDesign.GDVehicleObject targetVehicle = m_targetEntrant.Vehicle;
                m_lastFocusTransform.Position = targetVehicle.CachedCentre;
                m_lastFocusTransform.Rotation = targetVehicle.CachedRotation;
                m_vehicleFocusedDoF.FocusTransform = m_lastFocusTransform;
            }
        }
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
            if (m_targetEntrant != null)
            {
                CameraLogic playerCamera = m_targetEntrant.PlayerFlow.PlayerCameraLogic;
                if (playerCamera != null)
                {
                    // Follows the player camera's target rather than the entrant's own Vehicle. If
                    // that target is not a vehicle, the last focus position is kept.
                    GameDesign.GDVehicleObject targetVehicle = playerCamera.Target as GameDesign.GDVehicleObject;
                    if (targetVehicle != null)
                    {
                        m_lastFocusTransform.Position = targetVehicle.CachedCentre;
                        m_lastFocusTransform.Rotation = targetVehicle.CachedRotation;
                    }
                }
            }

            if (m_vehicleFocusedDoF != null)
            {
                m_vehicleFocusedDoF.FocusTransform = m_lastFocusTransform;
            }
        }
    }

    protected PostProcessStack m_loadedSettingsGroup;
    protected PostProcessSetting_DepthOfField m_vehicleFocusedDoF;
    
    protected GameDesign.GDEntrantObject m_targetEntrant;

    /// <summary>
    /// Starts as identity so the focus transform is defined before any target is set.
    /// </summary>
    protected GenericTransform m_lastFocusTransform = GenericTransform.Identity;
}
