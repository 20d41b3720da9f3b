/*
 * A post-process logic that keeps the depth-of-field focus on a transform supplied through
 * SetTargetTransform. The settings stack taken from the source logic is adopted only in
 * OnInitialise. Until then m_postProcessSettings is null, so Update returns early. The transform
 * is stored regardless of that state, so it is applied once the logic is initialised and active.
 */
using UnityEngine;

using Engine.Graphics;
using Engine;
using Gameplay;

using GameDesign;

public class PostProcessLogicElimination : PostProcessLogic
{
    private PostProcessStack m_loadedSettingsGroup;
    private PostProcessSetting_DepthOfField m_vehicleFocusedDoF;
    private GenericTransform m_currentFocusTransform;
    private GenericTransform m_lastFocusTransform;

    /// <summary>
    /// Only records the source logic's settings stack here; OnInitialise adopts it.
    /// </summary>
    public PostProcessLogicElimination(PostProcessLogic sourceLogic)
            : base()
    {
        if (sourceLogic != null)
        {
            m_loadedSettingsGroup = sourceLogic.PostProcessSettings;
        }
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

    public override void OnActivate(PostProcessLogic previousLogic)
    {
        base.OnActivate(previousLogic);

        // On activation the current focus is applied only when the base logic's m_target is set
        // and a depth-of-field setting exists.
        if (m_target != null && m_vehicleFocusedDoF != null)
        {
            m_vehicleFocusedDoF.FocusTransform = m_currentFocusTransform;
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
            if (m_vehicleFocusedDoF != null)
            {
                // Each active frame copies the current transform into the last one and reapplies
                // it, so the focus keeps following whatever SetTargetTransform provided.
                m_lastFocusTransform = m_currentFocusTransform;
                m_vehicleFocusedDoF.FocusTransform = m_currentFocusTransform;
            }
            else if (m_vehicleFocusedDoF != null)
            {
                m_vehicleFocusedDoF.FocusTransform = m_lastFocusTransform;
            }
        }
    }

    public override string GetEditorName()
    {
        return "PostProcessElimination";
    }

    public void SetTargetTransform(GenericTransform transform)
    {
        // Stored before the settings check, so a target given before initialisation is still used
        // later.
        m_currentFocusTransform = transform;

        if (m_postProcessSettings == null)
        {
            return;
        }

        if (m_vehicleFocusedDoF != null)
        {
            m_vehicleFocusedDoF.FocusTransform = m_currentFocusTransform;
        }
    }
}
