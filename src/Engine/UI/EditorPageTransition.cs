/*
 * Plays a page's open and close animation from the animator controller in its transition
 * description. It has two paths, chosen by EngineUiModule.s_useLegacyAnimations: play one of the
 * controller's clips through the page's legacy Animation component, or drive the page Animator's
 * "PageActive" bool and wait for the "On" or "Off" state. Each Start call runs the base behaviour
 * first and then starts the animation. The matching finished check combines the base result with
 * whether that animation has ended. The flag is read again on every call, so it should not change
 * between starting a transition and polling it.
 */
using UnityEngine;

namespace Engine.UI
{
    public class EditorPageTransition : BasePageTransition
    {
        /// <summary>
        /// Indexes into the controller's animationClips array for the legacy path: clip 0 is played
        /// on close and clip 1 on open. Total (2) is the fewest clips the controller must have for
        /// either clip to play.
        /// </summary>
        public enum ETransition
        {
            Off,
            On,
            Total
        }

        /// <summary>
        /// Hashed once, so every call compares ints rather than strings. The controller must have a
        /// bool parameter named "PageActive" and layer-0 states named "On" and "Off" for the
        /// finished checks to succeed.
        /// </summary>
        public static readonly int c_transitionPageOpenBool = Animator.StringToHash("PageActive");
        public static readonly int c_transitionPageOnState = Animator.StringToHash("On");
        public static readonly int c_transitionPageOffState = Animator.StringToHash("Off");

        public EditorPageTransition(PageTransitionDescription description)
            : base(description)
        {
        }

        public override void StartOpenTransition(UiPage fromPage)
        {
            base.StartOpenTransition(fromPage);

            // With no controller or no Animator, only the base transition runs, and the finished
            // check falls back to the base result.
            if (m_transitionDescription.AnimatorController != null && m_ownerPage.PageAnimator != null)
            {
                if (EngineUiModule.s_useLegacyAnimations)
                {
                    // The Animator is disabled so it cannot write over the properties the legacy
                    // Animation is playing.
                    m_ownerPage.PageAnimator.enabled = false;
                    AnimationClip[] animationClips = m_transitionDescription.AnimatorController.animationClips;
                    // A controller with fewer than two clips plays nothing, and the finished check
                    // then finds nothing playing.
                    if (animationClips.Length >= (int)ETransition.Total)
                    {
                        AnimationClip transitionClip = animationClips[(int)ETransition.On];
                        m_ownerPage.PageAnim.Play(transitionClip);
                    }
                }
                else
                {
                    m_ownerPage.PageAnimator.runtimeAnimatorController = m_transitionDescription.AnimatorController;
                    // An Animator that has not yet been initialised is rebound first, so the new
                    // controller's parameters exist before SetBool.
                    if (!m_ownerPage.PageAnimator.isInitialized) m_ownerPage.PageAnimator.Rebind();
                    m_ownerPage.PageAnimator.SetBool(c_transitionPageOpenBool, true);
                    // Evaluating with a zero delta applies the bool this frame without moving the
                    // animation forward in time.
                    m_ownerPage.PageAnimator.Update(0);
                }
            }
        }

        public override void StartCloseTransition(UiPage toPage)
        {
            base.StartCloseTransition(toPage);

            if (m_transitionDescription.AnimatorController != null && m_ownerPage.PageAnimator != null)
            {
                if (EngineUiModule.s_useLegacyAnimations)
                {
                    m_ownerPage.PageAnimator.enabled = false;
                    AnimationClip[] animationClips = m_transitionDescription.AnimatorController.animationClips;
                    if (animationClips.Length >= (int)ETransition.Total)
                    {
                        // The clip is marked legacy before it is handed to the Animation
                        // component.
                        AnimationClip transitionClip = animationClips[(int)ETransition.Off];
                        transitionClip.legacy = true;
                        m_ownerPage.PageAnim.Play(transitionClip);
                    }
                }
                else
                {
                    m_ownerPage.PageAnimator.runtimeAnimatorController = m_transitionDescription.AnimatorController;
                    if (!m_ownerPage.PageAnimator.isInitialized) m_ownerPage.PageAnimator.Rebind();
                    m_ownerPage.PageAnimator.SetBool(c_transitionPageOpenBool, false);
                    m_ownerPage.PageAnimator.Update(0);
                }
            }
        }

        protected override bool AllOpenTransitionsFinished()
        {
            bool result = true;

            bool finished = base.AllOpenTransitionsFinished();

            if (m_transitionDescription.AnimatorController != null && m_ownerPage.PageAnimator != null)
            {
                if (EngineUiModule.s_useLegacyAnimations)
                {
                    // On the legacy path the transition is unfinished while any clip is playing.
                    // Once playback stops, it is stopped explicitly and the base result stands,
                    // because result is always true.
                    if (m_ownerPage.PageAnim.IsPlaying())
                    {
                        finished = false;
                    }
                    else
                    {
                        m_ownerPage.PageAnim.Stop();
                        finished &= result;
                    }
                }
                else
                {
                    // During a transition the current state is still the old one. So this reports
                    // done only once layer 0 has actually entered "On".
                    finished &= m_ownerPage.PageAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash == c_transitionPageOnState;
                }
            }

            return finished;
        }

        protected override bool AllCloseTransitionsFinished()
        {
            bool result = true;

            bool finished = base.AllCloseTransitionsFinished();

            if (m_transitionDescription.AnimatorController != null && m_ownerPage.PageAnimator != null)
            {
                if (EngineUiModule.s_useLegacyAnimations)
                {
                    if (m_ownerPage.PageAnim.IsPlaying())
                    {
                        finished = false;
                    }
                    else
                    {
                        m_ownerPage.PageAnim.Stop();
                        finished &= result;
                    }
                }
                else
                {
                    // Done only once layer 0 has entered "Off". While still in "On", or while
                    // blending out of it, this keeps returning false.
                    finished &= m_ownerPage.PageAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash == c_transitionPageOffState;
                }
            }

            return finished;
        }
    }
}
