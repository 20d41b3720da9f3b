/*
 * Camera transitions: an abstract base holding duration, progress and output data, plus an
 * Animator-driven transition. Start sizes the playback, computes offsets and sets parameters on
 * the bound camera's Animator. Each Update reads back the bound camera's animated local transform
 * and field of view and adds offsets interpolated by progress, so the motion begins at the 'from'
 * state and ends at the 'to' state. Once the Animator reaches its End state, the output switches
 * to 'to', and completion needs both the timer and the animation to finish.
 */
using System;
using UnityEngine;


namespace Engine
{

    [Serializable]
    public class AnimatedCameraTransition : CameraTransition
    {
        /// <summary>
        /// Indexes the per-curve arrays below: position, rotation quaternion, scale and field of
        /// view, eleven entries in all.
        /// </summary>
        private enum ECameraAnimCurves
        {
            ePositionX,
            ePositionY,
            ePositionZ,
            eRotationX,
            eRotationY,
            eRotationZ,
            eRotationW,
            eScaleX,
            eScaleY,
            eScaleZ,
            eFoV
        }

        private static readonly int ECameraAnimCurves_Count = EnumUtils.Count<ECameraAnimCurves>();
        /// <summary>
        /// These hashes must match the parameter and state names in the Animator controller, or the
        /// parameters are not set and the End state is never matched.
        /// </summary>
        private static readonly int c_triggerBool = Animator.StringToHash(@"CameraTransitionActive");
        private static readonly int c_speedFloat = Animator.StringToHash(@"CameraTransitionSpeed");
        private static readonly int c_reverseBool = Animator.StringToHash(@"CameraTransitionReverse");
        private static readonly int c_endState = Animator.StringToHash(@"End");

        [UnityEngine.SerializeField]
        private string m_name;

        [UnityEngine.SerializeField]
        private Camera m_boundCamera;

        [UnityEngine.SerializeField]
        private Animator m_boundCameraAnimator;

        [UnityEngine.SerializeField]
        private AnimatorOverrideController m_animatorController;

        [UnityEngine.SerializeField]
        private bool m_usesCameraAnimationDuration;

        /// <summary>
        /// Whether each curve is animated, indexed by ECameraAnimCurves. Unflagged curves get zero
        /// offsets, or identity components for rotation.
        /// </summary>
        [UnityEngine.SerializeField]
        private bool[] m_hasAnimationClip;

        /// <summary>
        /// Per-curve values used as the animated value at the transition's start and end;
        /// ReverseAnimation swaps their roles.
        /// </summary>
        [UnityEngine.SerializeField]
        private float[] m_animationClipStartValue;

        [UnityEngine.SerializeField]
        private float[] m_animationClipEndValue;

        /// <summary>
        /// Read when offsets are computed and passed to the Animator, both in Start, so it must be
        /// set before Start is called.
        /// </summary>
        private bool m_reverseAnimation = false;
        /// <summary>
        /// True from Start until Update sees the End state; only while it is true does Update write
        /// animated data.
        /// </summary>
        private bool m_animationPlaying = false;
        private float m_timer = 0.0f;

        /// <summary>
        /// Amounts added to the animated camera at progress 0 and at progress 1; Update
        /// interpolates between them.
        /// </summary>
        private CameraLogicData m_startOffset;
        private CameraLogicData m_endOffset;

        public AnimatedCameraTransition(string name, Camera boundCamera, AnimatorOverrideController animatorController, bool usesCameraAnimationDuration)
        {
            m_name = name;

            m_animationClipStartValue = new float[ECameraAnimCurves_Count];
            m_animationClipEndValue = new float[ECameraAnimCurves_Count];
            m_hasAnimationClip = new bool[ECameraAnimCurves_Count];
            // This restates the array default of false, so a new transition has no curve flagged.
            for (int i = 0; i < ECameraAnimCurves_Count; ++i)
            {
                m_hasAnimationClip[i] = false;
            }

            m_boundCamera = boundCamera;
            if (m_boundCamera != null)
            {
                // Start relies on this Animator, so it must sit on the bound camera's GameObject.
                m_boundCameraAnimator = boundCamera.GetComponent<Animator>();
            }

            m_animatorController = animatorController;

            m_usesCameraAnimationDuration = usesCameraAnimationDuration;
            m_animationPlaying = false;
        }

        public AnimatorOverrideController CameraAnimatorController { get { return m_animatorController; } }

        public bool ReverseAnimation { get { return m_reverseAnimation; } set { m_reverseAnimation = value; } }

        public override void Start(CameraLogicData from, CameraLogicData to, float desiredDuration)
        {
            m_data = from;
            m_tween = 0.0f;
            m_timer = 0.0f;

            // Example: a 2 s clip with desiredDuration 4 and m_usesCameraAnimationDuration false
            // plays at speed 0.5 over 4 s. With the flag true, it plays at speed 1 over 2 s.
            float animSpeed = 1.0f;
            float animDuration = desiredDuration;            
            int numClips = m_animatorController.clips.Length;
            // Only the first override clip's length counts. With no clips, the desired duration
            // stands and the speed stays 1.
            if (numClips > 0)
            {
                animDuration = m_animatorController.clips[0].overrideClip.length;
            }

            if (!m_usesCameraAnimationDuration)
            {
                animSpeed = animDuration / desiredDuration;
                m_duration = desiredDuration;
            }
            else
            {
                m_duration = animDuration;
            }


            //---------------
            // Animation end and start are calculated relative to the 'from' and 'to' state.When
            // it comes to playing the transition, the animation is applied to the '_from'
            // state to produce the correct result.
            CalculateAnimationStartAndEndOffsets(from, to);

            // The controller is assigned before any rebind and before the parameters are set, so
            // the parameters apply to this controller.
            m_boundCameraAnimator.runtimeAnimatorController = m_animatorController;
            if (!m_boundCameraAnimator.isInitialized)
            {
                m_boundCameraAnimator.Rebind();
            }
            
            m_boundCameraAnimator.SetFloat(c_speedFloat, animSpeed);
            m_boundCameraAnimator.SetBool(c_reverseBool, ReverseAnimation);
            m_boundCameraAnimator.SetBool(c_triggerBool, true);

            m_animationPlaying = true;
        }


        public override void Update(CameraLogicData from, CameraLogicData to)
        {
            // Progress is time-based and clamped: with m_duration 2, after 0.5 s m_tween is 0.25,
            // and it stops at 1.
            m_timer = Mathf.Min(m_duration, m_timer + Time.deltaTime);
            m_tween = m_timer / m_duration;

            
            // Layer 0's current state is checked every frame. Reaching End ends playback, clears
            // the trigger bool and snaps the output to 'to'.
            AnimatorStateInfo stateInfo = m_boundCameraAnimator.GetCurrentAnimatorStateInfo(0);
            if (stateInfo.shortNameHash == c_endState && m_animationPlaying)
            {
                m_animationPlaying = false;
                m_boundCameraAnimator.SetBool(c_triggerBool, false);
                m_data = to;
            }
            else if(m_animationPlaying)
            {
                    // Offsets interpolate linearly by m_tween, which comes from the timer, not
                    // from the Animator's position in its clip.
                    float fov = Mathf.Lerp(m_startOffset.FieldOfView, m_endOffset.FieldOfView, m_tween);
                    GenericTransform genericTransform = GenericTransform.Lerp(m_startOffset.Transform, m_endOffset.Transform, m_tween);

                    // The bound camera's local transform carries the animated values. The offsets
                    // are added to it, with rotation pre-multiplied, so at progress 0 the animated
                    // curves reproduce 'from'.
                    m_data.Transform.CopyFromLocal(m_boundCamera.transform);
                    m_data.Transform.Position += genericTransform.Position;
                    m_data.Transform.Rotation = genericTransform.Rotation * m_data.Transform.Rotation;
                    m_data.Transform.Scale += genericTransform.Scale;

                    // With no field-of-view curve, both offsets are 0 and the camera's own field
                    // of view passes through unchanged.
                    m_data.FieldOfView = m_boundCamera.fieldOfView + fov;
                    m_data.AudioTransform = m_data.Transform;

            }
        }


        public override bool IsComplete()
        {
            // Both conditions are needed, since the timer may reach 1 before the Animator hits
            // End, or the Animator may finish while m_tween is still rising.
            return m_tween >= 1.0f && !m_animationPlaying;
        }


        public override bool CanBeEditorControlled()
        {
            return true;
        }


        public override string GetName()
        {
            return m_name;
        }


        /// <summary>
        /// Each offset is the camera value minus the clip value at that end, so adding the animated
        /// value back gives the camera value. Example: from x = 10 and a clip starting at 2 give a
        /// start offset of 8; at progress 0 the camera reads 2, and 2 + 8 = 10. Reversed playback
        /// takes each end's value from the other end of the clip.
        /// </summary>
        private void CalculateAnimationStartAndEndOffsets(CameraLogicData fromCam, CameraLogicData toCam)
        {
            m_startOffset = new CameraLogicData();
            m_endOffset = new CameraLogicData();

            //translation
            Vector3 startTranslation = new Vector3(0.0f,0.0f,0.0f);
            // Axes without a curve keep a zero offset and follow the bound camera's local position
            // as it is.
            Vector3 endTranslation = new Vector3(0.0f, 0.0f, 0.0f);

            if (m_hasAnimationClip[(int)ECameraAnimCurves.ePositionX])
            {
                float animStart = ReverseAnimation ? m_animationClipEndValue[(int)ECameraAnimCurves.ePositionX] : m_animationClipStartValue[(int)ECameraAnimCurves.ePositionX];
                float animEnd = ReverseAnimation ? m_animationClipStartValue[(int)ECameraAnimCurves.ePositionX] : m_animationClipEndValue[(int)ECameraAnimCurves.ePositionX];

                startTranslation.x = fromCam.Transform.Position.x - animStart;
                endTranslation.x = toCam.Transform.Position.x - animEnd;
            }

            if (m_hasAnimationClip[(int)ECameraAnimCurves.ePositionY])
            {
                float animStart = ReverseAnimation ? m_animationClipEndValue[(int)ECameraAnimCurves.ePositionY] : m_animationClipStartValue[(int)ECameraAnimCurves.ePositionY];
                float animEnd = ReverseAnimation ? m_animationClipStartValue[(int)ECameraAnimCurves.ePositionY] : m_animationClipEndValue[(int)ECameraAnimCurves.ePositionY];

                startTranslation.y = fromCam.Transform.Position.y - animStart;
                endTranslation.y = toCam.Transform.Position.y - animEnd;
            }

            if (m_hasAnimationClip[(int)ECameraAnimCurves.ePositionZ])
            {
                float animStart = ReverseAnimation ? m_animationClipEndValue[(int)ECameraAnimCurves.ePositionZ] : m_animationClipStartValue[(int)ECameraAnimCurves.ePositionZ];
                float animEnd = ReverseAnimation ? m_animationClipStartValue[(int)ECameraAnimCurves.ePositionZ] : m_animationClipEndValue[(int)ECameraAnimCurves.ePositionZ];

                startTranslation.z = fromCam.Transform.Position.z - animStart;
                endTranslation.z = toCam.Transform.Position.z - animEnd;
            }

            m_startOffset.Transform.Position = startTranslation;
            m_endOffset.Transform.Position = endTranslation;

            //rotation
            Quaternion startRotation = Quaternion.identity;
            // Components without a curve keep the identity values: 0 for x, y and z, and 1 for w.
            Quaternion endRotation = Quaternion.identity;
            if (m_hasAnimationClip[(int)ECameraAnimCurves.eRotationX])
            {
                startRotation.x = m_animationClipStartValue[(int)ECameraAnimCurves.eRotationX];
                endRotation.x = m_animationClipEndValue[(int)ECameraAnimCurves.eRotationX];
            }

            if (m_hasAnimationClip[(int)ECameraAnimCurves.eRotationY])
            {
                startRotation.y = m_animationClipStartValue[(int)ECameraAnimCurves.eRotationY];
                endRotation.y = m_animationClipEndValue[(int)ECameraAnimCurves.eRotationY];
            }

            if (m_hasAnimationClip[(int)ECameraAnimCurves.eRotationZ])
            {
                startRotation.z = m_animationClipStartValue[(int)ECameraAnimCurves.eRotationZ];
                endRotation.z = m_animationClipEndValue[(int)ECameraAnimCurves.eRotationZ];
            }

            if (m_hasAnimationClip[(int)ECameraAnimCurves.eRotationW])
            {
                startRotation.w = m_animationClipStartValue[(int)ECameraAnimCurves.eRotationW];
                endRotation.w = m_animationClipEndValue[(int)ECameraAnimCurves.eRotationW];
            }

            // Each rotation offset is the camera rotation times the inverse clip rotation, so
            // multiplying it by the clip rotation restores the camera rotation: from *
            // inverse(start) * start = from. Reversed playback pairs 'from' with the end rotation
            // instead.
            if (ReverseAnimation)
            {
                m_startOffset.Transform.Rotation = fromCam.Transform.Rotation * Quaternion.Inverse(endRotation);
                m_endOffset.Transform.Rotation = toCam.Transform.Rotation * Quaternion.Inverse(startRotation);
            }
            else
            {
                m_startOffset.Transform.Rotation = fromCam.Transform.Rotation * Quaternion.Inverse(startRotation);
                m_endOffset.Transform.Rotation = toCam.Transform.Rotation * Quaternion.Inverse(endRotation);
            }
            
            //scale
            Vector3 startScale = new Vector3(0.0f, 0.0f, 0.0f);
            // Scale offsets follow the same scheme as position, and Update adds them to the
            // animated scale.
            Vector3 endScale = new Vector3(0.0f, 0.0f, 0.0f);

            if (m_hasAnimationClip[(int)ECameraAnimCurves.eScaleX])
            {
                float animStart = ReverseAnimation ? m_animationClipEndValue[(int)ECameraAnimCurves.eScaleX] : m_animationClipStartValue[(int)ECameraAnimCurves.eScaleX];
                float animEnd = ReverseAnimation ? m_animationClipStartValue[(int)ECameraAnimCurves.eScaleX] : m_animationClipEndValue[(int)ECameraAnimCurves.eScaleX];

                startScale.x = fromCam.Transform.Scale.x - animStart;
                endScale.x = toCam.Transform.Scale.x - animEnd;
            }

            if (m_hasAnimationClip[(int)ECameraAnimCurves.eScaleY])
            {
                float animStart = ReverseAnimation ? m_animationClipEndValue[(int)ECameraAnimCurves.eScaleY] : m_animationClipStartValue[(int)ECameraAnimCurves.eScaleY];
                float animEnd = ReverseAnimation ? m_animationClipStartValue[(int)ECameraAnimCurves.eScaleY] : m_animationClipEndValue[(int)ECameraAnimCurves.eScaleY];

                startScale.y = fromCam.Transform.Scale.y - animStart;
                endScale.y = toCam.Transform.Scale.y - animEnd;
            }

            if (m_hasAnimationClip[(int)ECameraAnimCurves.eScaleZ])
            {
                float animStart = ReverseAnimation ? m_animationClipEndValue[(int)ECameraAnimCurves.eScaleZ] : m_animationClipStartValue[(int)ECameraAnimCurves.eScaleZ];
                float animEnd = ReverseAnimation ? m_animationClipStartValue[(int)ECameraAnimCurves.eScaleZ] : m_animationClipEndValue[(int)ECameraAnimCurves.eScaleZ];

                startScale.z = fromCam.Transform.Scale.z - animStart;
                endScale.z = toCam.Transform.Scale.z - animEnd;
            }

            m_startOffset.Transform.Scale = startScale;
            m_endOffset.Transform.Scale = endScale;

            //fov
            if (m_hasAnimationClip[(int)ECameraAnimCurves.eFoV])
            {
                float animStart = ReverseAnimation ? m_animationClipEndValue[(int)ECameraAnimCurves.eFoV] : m_animationClipStartValue[(int)ECameraAnimCurves.eFoV];
                float animEnd = ReverseAnimation ? m_animationClipStartValue[(int)ECameraAnimCurves.eFoV] : m_animationClipEndValue[(int)ECameraAnimCurves.eFoV];

                m_startOffset.FieldOfView = fromCam.FieldOfView - animStart;
                m_endOffset.FieldOfView = toCam.FieldOfView - animEnd;
            }

            m_startOffset.AudioTransform = m_startOffset.Transform;
            m_endOffset.AudioTransform = m_endOffset.Transform;
        }
    }

    /// <summary>
    /// Holds the state a transition exposes: Duration, Tween as progress from 0 to 1, and Data as
    /// the blended camera data the caller reads after each Update.
    /// </summary>
    public abstract class CameraTransition
    {
        protected float m_duration = 0.0f;
        protected float m_tween = 0.0f;
        protected CameraLogicData m_data;

        public abstract void Start(CameraLogicData from, CameraLogicData to, float desiredDuration);
        public abstract void Update(CameraLogicData from, CameraLogicData to);
        public abstract bool IsComplete();
        public abstract bool CanBeEditorControlled();
        public abstract string GetName();

        public float Duration { get { return m_duration; } }
        public float Tween { get { return m_tween; } }


        /// <summary>
        /// Returns a copy of the struct, so callers cannot change m_data through it.
        /// </summary>
        public CameraLogicData Data { get { return m_data; } }


        /// <summary>
        /// Does nothing by default; a transition can override it to be set to a given time and
        /// duration from an editor.
        /// </summary>
        public virtual void EditorSetTransition(CameraLogicData from, CameraLogicData to, float currentTime, float duration)
        {
        }

        /// <summary>
        /// Falls back to GetName.
        /// </summary>
        public virtual string GetEditorName()
        {
            return GetName();
        }
    }
}
