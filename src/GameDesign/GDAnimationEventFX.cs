/*
 * Forwards animation-event calls that name an effect either to the GDFX components in this
 * object's hierarchy or to a sound event from the shared UI audio cache, depending on the
 * serialized context. Each call hashes the name with HashUtils.HashString and matches effects by
 * that hash, so the animation clip's string has to hash the same way as the effect's NameHash. The
 * game path relies on the GDFX array cached in Start. The UI path looks up the cache asset on
 * every call.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
    public class GDAnimationEventFX : MonoBehaviour
    {
        private enum EAudioContext
        {
            Game,
            UI
        }

        #region Private Member Variables

        [Tooltip("Game plays FX from the attached GDAudioFX components, UI plays FX from the UI Audio Cache")]
        [SerializeField] private EAudioContext m_audioContext = EAudioContext.Game;

        /// <summary>
        /// Filled only in Start and only for the Game context. It stays null before Start and in
        /// the UI context, so the game play and stop helpers then do nothing.
        /// </summary>
        private GDFX[] m_fx = null;
        #endregion

        #region Private Functions
        /// <summary>
        /// Passing true also collects inactive children, so effects that are disabled when Start
        /// runs are still found.
        /// </summary>
        void Start()
        {
            if (m_audioContext == EAudioContext.Game)
            {
                // Do the get components here as its disabled at start up
                // and GDFX.OnEnabled calls don't seem to get called
                m_fx = GetComponentsInChildren<GDFX>(true);
            }
        }

        /// <summary>
        /// Meant as an animation event target, so the string argument comes from the clip. The hash
        /// is recomputed on every event.
        /// </summary>
        public void AnimationEventPlayFX(string fxName)
        {
            int fxNameHash = HashUtils.HashString(fxName);
            switch (m_audioContext)
            {
                case EAudioContext.Game:
                    PlayGameAudio(fxNameHash);
                    break;
                case EAudioContext.UI:
                    PlayUiAudio(fxNameHash);
                    break;
            }
        }

        /// <summary>
        /// Mirrors the play handler and picks the stop path by the same context.
        /// </summary>
        public void AnimationEventStopFX(string fxName)
        {
            int fxNameHash = HashUtils.HashString(fxName);
            switch (m_audioContext)
            {
                case EAudioContext.Game:
                    StopGameAudio(fxNameHash);
                    break;
                case EAudioContext.UI:
                    StopUiAudio(fxNameHash);
                    break;
            }
        }

        /// <summary>
        /// Every GDFX whose hash matches is played, not only the first, so several effects with the
        /// same name all fire together.
        /// </summary>
        private void PlayGameAudio(int fxNameHash)
        {
            if (m_fx != null)
            {
                for (int i = 0, arrayLength = m_fx.Length; i < arrayLength; ++i)
                {
                    var fx = m_fx[i];
                    if (fx.NameHash == fxNameHash)
                    {
                        fx.Play();
                    }
                }
            }
        }

        private void StopGameAudio(int fxNameHash)
        {
            if (m_fx != null)
            {
                for (int i = 0, arrayLength = m_fx.Length; i < arrayLength; ++i)
                {
                    var fx = m_fx[i];
                    if (fx.NameHash == fxNameHash)
                    {
                        fx.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// If the cache has no event for the hash, nothing plays and no error is raised.
        /// </summary>
        private void PlayUiAudio(int fxNameHash)
        {
            UI.UiAudioEventCache audioEventCache = GameAssetSystem.GetAsset<UI.UiAudioEventCache>();
            Engine.Audio.SoundEvent soundEvent = audioEventCache.GetSoundEvent(fxNameHash);
            if (soundEvent != null)
            {
                soundEvent.Play();
            }
        }

        /// <summary>
        /// Same lookup as the UI play path. A missing event is skipped silently.
        /// </summary>
        private void StopUiAudio(int fxNameHash)
        {
            UI.UiAudioEventCache audioEventCache = GameAssetSystem.GetAsset<UI.UiAudioEventCache>();
            Engine.Audio.SoundEvent soundEvent = audioEventCache.GetSoundEvent(fxNameHash);
            if (soundEvent != null)
            {
                soundEvent.Stop(true);
            }
        }
        #endregion
    } // GDAnimationEventFX
} // Game Design
