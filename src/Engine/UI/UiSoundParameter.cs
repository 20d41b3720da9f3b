/*
 * Drives a UI sound parameter from the value changes of a sibling component. Awake creates the
 * parameter at once if the audio system is ready, or defers creation until game assets have
 * loaded, and subscribes to the controller's ValueChanged event. OnDestroy undoes both steps and
 * unlinks the parameter.
 */
using Engine.Audio;
using UnityEngine;

namespace Engine.UI
{
    public class UiSoundParameter : MonoBehaviour
    {
        [ShowInUiEditor]
        public SoundParameterId m_parameterId;

        protected SoundParameter        m_soundParameter;
        protected ISoundParameterController m_parameterController;

        public virtual void Awake()
        {
            // With no valid id, the component neither creates a parameter nor subscribes to a
            // controller.
            if (m_parameterId != null && m_parameterId.IsValid())
            {
                AudioSystem audioSystem = AudioSystem.Instance();
                if (audioSystem != null && audioSystem.Initialised)
                {
                    Initialise();
                }
                else
                {
                    // Until this deferred call runs, OnValueSet ignores values because
                    // m_soundParameter is still null.
                    GameAssetSystem.AfterGameAssetsLoadedTriggered += Initialise;
                }
                
            }
            else
            {
                return;
            }
            
            m_parameterController = GetComponent<ISoundParameterController>();
            if (m_parameterController != null)
            {
                m_parameterController.ValueChanged += OnValueSet;
            }
        }

        /// <summary>
        /// Forwards each controller value to the parameter once the parameter exists and is valid.
        /// </summary>
        protected virtual void OnValueSet(float value)
        {
            if (m_soundParameter != null && m_soundParameter.Description.IsValid())
            {
                m_soundParameter.Set(value);
            }
        }

        protected virtual void Initialise()
        {
            m_soundParameter = CreateSoundParameter(m_parameterId);
        }

        /// <summary>
        /// Unlinks the parameter and removes the controller subscription and the deferred Initialise
        /// hook.
        /// </summary>
        public virtual void OnDestroy()
        {
            // Removing a handler that was never added has no effect, so this step runs in every
            // case.
            GameAssetSystem.AfterGameAssetsLoadedTriggered -= Initialise;
            if (m_parameterController != null)
            {
                m_parameterController.ValueChanged -= OnValueSet;
            }
            if (m_soundParameter != null)
            {
                m_soundParameter.Unlink();
                m_soundParameter = null;
            }
        }

        /// <summary>
        /// Returns null when the audio system is not ready or the id is invalid; otherwise it links
        /// a new parameter to an audio object from the UI category.
        /// </summary>
        protected static SoundParameter CreateSoundParameter(SoundParameterId parameterId)
        {
            SoundParameter soundParameter = null;
            AudioSystem audioSystem = AudioSystem.Instance();
            if (audioSystem != null && audioSystem.Initialised)
            {
                if (parameterId.IsValid())
                {
                    AudioObject audioObject = audioSystem.m_audioObjectManager.UseObject(AudioObjectCategory.Ui);
                    soundParameter = new SoundParameter(parameterId);
                    soundParameter.Link(audioObject);
                }
            }

            return soundParameter;
        }
    }
}
