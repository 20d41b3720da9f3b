/*
 * Abstract camera component that forwards Unity's per-camera render callbacks to
 * PostProcessManager, tagged with the effect stage a subclass returns from GetEffectStage. Each
 * callback picks a settings stack, preferring a PostProcessGameCameraAttachment's current settings
 * over a PostProcessStack on the same object, and does nothing when there is no stack, no Camera
 * or no manager instance. The quality profile is looked up from Unity's current quality level in
 * Awake and again at the start of OnRenderImageInternal; the cull and render callbacks reuse
 * whichever profile was cached last, which may be null.
 */
using UnityEngine;
using System.Diagnostics;

namespace Engine.Graphics.PostProcessing
{
  public abstract class PostProcessCameraBinding : MonoBehaviour
  {
    private Camera  m_camera = null;
    private PostProcessGameCameraAttachment m_postProcessGameCameraAttachment = null;
    private PostProcessStack m_postProcessSceneCameraStack = null;

    /// <summary>
    /// -1 matches no real level, so the first check always performs a lookup.
    /// </summary>
    private int m_lastQualitySettingIndex = -1;
    private QualityProfile m_currentQualityProfile = null;

    private VFXCameraAttachment m_vfxAttachment = null;

    protected PostProcessCameraBinding() {}

    #region -- Unity Methods --

    private void Awake()
    {
      m_camera = GetComponent<Camera>();
      m_postProcessGameCameraAttachment = GetComponent<PostProcessGameCameraAttachment>();
      m_postProcessSceneCameraStack = GetComponent<PostProcessStack>();
      m_vfxAttachment = GetComponent<VFXCameraAttachment>();
      
      // The component stays enabled only in the editor outside play mode; in builds and in play
      // mode it is disabled straight after Awake.
      if (!Application.isEditor || Application.isPlaying)
      {
        enabled = false;
      }

      // Called here because it needs to be called during Awake-time so the m_vfxAttachment gets filled with valid data. Everything's just created.
      CheckForQualitySettingsChange();
    }

    private void OnDestroy()
    {
      if (m_camera != null)
      {
        PostProcessManager postProcessManager = PostProcessManager.Instance();
        if (postProcessManager != null)
        {
          // Tells the manager which stage and camera are going away; skipped when no Camera was
          // found or no manager exists.
          postProcessManager.OnCameraDestroy(GetEffectStage(), m_camera);
        }
      }
    }

    #endregion

    /// <summary>
    /// Replaces the attachment found in Awake; it then takes precedence for both the settings stack
    /// and the VFX attachment, and passing null falls back to this object's own components.
    /// </summary>
    public void SetPostProcessGameCameraAttachment(PostProcessGameCameraAttachment ppAttachment)
    {
      m_postProcessGameCameraAttachment = ppAttachment;
    }

    /// <summary>
    /// The stage sent with every call to the manager.
    /// </summary>
    protected abstract EStage GetEffectStage();

    private void CheckForQualitySettingsChange()
    {
      int currentQualitySettingIndex = QualitySettings.GetQualityLevel();
      // With no QualityManager the index is not stored, so a later call retries the lookup.
      if ((currentQualitySettingIndex != m_lastQualitySettingIndex) || (m_currentQualityProfile == null))
      {
        if (QualityManager.Instance() != null)
        {
          string currentQualitySettingName = QualitySettings.names[currentQualitySettingIndex];
          m_currentQualityProfile = QualityManager.Instance().GetQualityProfileByName(currentQualitySettingName);
          m_lastQualitySettingIndex = currentQualitySettingIndex;
        }
      }
    }

    private void OnPreCull()
    {
      if (m_camera != null)
      {
        PostProcessManager postProcessManager = PostProcessManager.Instance();
        if (postProcessManager != null)
        {
          PostProcessStack ppStack;
          GetSettingGroups(out ppStack);
          if (ppStack != null)
          {
            postProcessManager.OnCameraPreCull(GetEffectStage(), ppStack, m_currentQualityProfile, m_camera);
          }
        }
      }
    }

    private void OnPreRender()
    {
      if (m_camera != null)
      {
        PostProcessManager postProcessManager = PostProcessManager.Instance();
        if (postProcessManager != null)
        {
          PostProcessStack ppStack;
          GetSettingGroups(out ppStack);
          if (ppStack != null)
          {
            postProcessManager.OnCameraPreRender(GetEffectStage(), ppStack, m_currentQualityProfile, m_camera);
          }
        }
      }
    }

    private void OnPostRender()
    {
      if (m_camera != null)
      {
        PostProcessManager postProcessManager = PostProcessManager.Instance();
        if (postProcessManager != null)
        {
          PostProcessStack ppStack;
          GetSettingGroups(out ppStack);
          if (ppStack != null)
          {
            // The game camera attachment's VFX attachment wins when one is set; otherwise this
            // object's own.
            VFXCameraAttachment vfxAttachment = ((m_postProcessGameCameraAttachment != null) ? m_postProcessGameCameraAttachment.VFXAttachment : m_vfxAttachment);
            postProcessManager.OnCameraPostRender(GetEffectStage(), ppStack, m_currentQualityProfile, m_camera, vfxAttachment);
          }
        }
      }
    }

    /// <summary>
    /// Renders the stage's effects from src into dest; with no Camera or no manager nothing is
    /// written to dest at all.
    /// </summary>
    protected void OnRenderImageInternal(RenderTexture src, RenderTexture dest)
    {
      if (m_camera != null)
      {
        PostProcessManager postProcessManager = PostProcessManager.Instance();
        if (postProcessManager != null)
        {
          // Refreshed per image, so a quality level change takes effect before these effects
          // render.
          CheckForQualitySettingsChange();

          PostProcessStack ppStack;
          GetSettingGroups(out ppStack);
          if (ppStack == null)
          {
            // None stage still needs to blit src to dest
            UnityEngine.Graphics.Blit(src, dest);
          }
          else
          {
            VFXCameraAttachment vfxAttachment = ((m_postProcessGameCameraAttachment != null) ? m_postProcessGameCameraAttachment.VFXAttachment : m_vfxAttachment);
            postProcessManager.RenderEffects(GetEffectStage(), ppStack, m_currentQualityProfile, m_camera, vfxAttachment, src, dest);
          }
        }
      }
    }

    /// <summary>
    /// Always assigns ppStack; the attachment's CurrentPostProcessSettings may itself be null,
    /// which callers treat as having no stack.
    /// </summary>
    private void GetSettingGroups(out PostProcessStack ppStack)
    {
      if(m_postProcessGameCameraAttachment != null)
      {
        ppStack = m_postProcessGameCameraAttachment.CurrentPostProcessSettings;
      }
      else if(m_postProcessSceneCameraStack != null)
      {
        ppStack = m_postProcessSceneCameraStack;
      }
      else
      {
        ppStack = null;
      }
    }

    #region -- Editor Callbacks --

    // Often need these things to happen in edit mode before in the editor (and so see the results without pushing start). Also helps ensure the state is nearly right so don't get serialisation mitigation.
    [Conditional("UNITY_EDITOR")]
    private void EditorOnlyVariableFill(bool performUpdate = false)
    {
      // Conditional strips every call outside UNITY_EDITOR builds, and this check also limits it
      // to edit mode; only fields that are still null are filled, so the attachments are never
      // refilled here.
      if (Application.isEditor && !Application.isPlaying)
      {
        if (m_camera == null)
        {
          m_camera = GetComponent<Camera>();
        }
        if (m_postProcessSceneCameraStack == null)
        {
          m_postProcessSceneCameraStack = GetComponent<PostProcessStack>();
        }

        if(performUpdate)
        {
          // Runs the manager's LateUpdate once, after the fields are filled.
          PostProcessManager.Instance().LateUpdate();
        }
      }
    }

    #endregion
  }
}
