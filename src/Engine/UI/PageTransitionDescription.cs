/*
 * Holds the inspector-set settings for how a page opens and closes: the kind of transition,
 * full-screen fade options with start offsets, open and close sound overrides, an animator
 * controller, and camera animation offsets. GetTransitionInstance turns the kind into a new
 * transition object and passes this description to it. That object then reads these settings when
 * it runs, for example the fade flags in StandardPageTransition or the controller in
 * EditorPageTransition.
 */
using System;
using UnityEngine;

namespace Engine.UI
{
    [Serializable]
    public class PageTransitionDescription
    {
        /// <summary>
        /// eNone still yields a StandardPageTransition, not an absence of transition.
        /// </summary>
        protected enum ETransitionType
        {
            eNone,
            eEditor,
            eScript
        }

        [SerializeField]
        protected ETransitionType m_type;

        [SerializeField]
        private bool m_fullScreenFadeOffWithOpen;

        [SerializeField]
        private float m_fullScreenFadeOffWithOpenStartOffset;

        [SerializeField]
        private bool m_fullScreenFadeOnWithClose;

        [SerializeField]
        private float m_fullScreenFadeOnWithCloseStartOffset;

        /// <summary>
        /// Starts out tied to the page-open sound event, and the close override to the page-close
        /// event, until the serialized data replaces them.
        /// </summary>
        [SerializeField]
        UiSoundOverride m_openAudioOverride = new UiSoundOverride(UiAudio.ESoundEvent.PageOpen);

        [SerializeField]
        UiSoundOverride m_closeAudioOverride = new UiSoundOverride(UiAudio.ESoundEvent.PageClose);

        /// <summary>
        /// EditorPageTransition reads this. With it left null, that transition runs only its base
        /// behaviour.
        /// </summary>
        [SerializeField]
        private RuntimeAnimatorController m_animatorController;

        [SerializeField]
        private float m_cameraOpenAnimationOffset;

        [SerializeField]
        private float m_cameraCloseAnimationOffset;

        public bool FullScreenFadeOffWithOpen
        {
            get { return m_fullScreenFadeOffWithOpen; }
            set { m_fullScreenFadeOffWithOpen = value; }
        }

        public float FullScreenFadeOffWithOpenStartOffset
        {
            get { return m_fullScreenFadeOffWithOpenStartOffset; }
            set { m_fullScreenFadeOffWithOpenStartOffset = value; }
        }

        public bool FullScreenFadeOnWithClose
        {
            get { return m_fullScreenFadeOnWithClose; }
            set { m_fullScreenFadeOnWithClose = value; }
        }

        public float FullScreenFadeOnWithCloseStartOffset
        {
            get { return m_fullScreenFadeOnWithCloseStartOffset; }
            set { m_fullScreenFadeOnWithCloseStartOffset = value; }
        }

        public UiSoundOverride OpenAudioOverride
        {
            get { return m_openAudioOverride; }
            set { m_openAudioOverride = value; }
        }

        public UiSoundOverride CloseAudioOverride
        {
            get { return m_closeAudioOverride; }
            set { m_closeAudioOverride = value; }
        }

        public RuntimeAnimatorController AnimatorController
        {
            get { return m_animatorController; }
            set { m_animatorController = value; }
        }

        public float CameraOpenAnimationOffset
        {
            get { return m_cameraOpenAnimationOffset; }
            set { m_cameraOpenAnimationOffset = value; }
        }

        public float CameraCloseAnimationOffset
        {
            get { return m_cameraCloseAnimationOffset; }
            set { m_cameraCloseAnimationOffset = value; }
        }

        /// <summary>
        /// Creates a new object on every call, so each caller gets its own transition state. A
        /// serialized m_type value outside the three enum members matches no case and returns null.
        /// </summary>
        public BasePageTransition GetTransitionInstance()
        {
            BasePageTransition basePageTransition = null;

            switch (m_type)
            {
                case ETransitionType.eNone:
                    {
                        basePageTransition = new StandardPageTransition(this);
                        break;
                    }

                case ETransitionType.eEditor:
                    {
                        basePageTransition = new EditorPageTransition(this);
                        break;
                    }

                case ETransitionType.eScript:
                    {
                        basePageTransition = new ScriptPageTransition(this);
                        break;
                    }
            }


            return basePageTransition;
        }

    }
}
