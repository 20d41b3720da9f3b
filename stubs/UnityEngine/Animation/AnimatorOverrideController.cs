// Stand-in for the engine's AnimatorOverrideController: a controller that plays another
// controller's states with some of its clips swapped for others. Plain: it keeps the controller it
// wraps; no clip is swapped here, so each clip is its own override.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClipPair
    {
        public AnimationClip originalClip;
        public AnimationClip overrideClip;
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private RuntimeAnimatorController m_controller;

        public AnimatorOverrideController()
        {
        }

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            m_controller = controller;
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_controller; }
            set { m_controller = value; }
        }

        public override AnimationClip[] animationClips
        {
            get { return m_controller != null ? m_controller.animationClips : new AnimationClip[0]; }
        }

        /// <summary>Each clip of the controller with the clip that plays in its place.</summary>
        public AnimationClipPair[] clips
        {
            get
            {
                AnimationClip[] originals = animationClips;
                AnimationClipPair[] pairs = new AnimationClipPair[originals.Length];
                for (int i = 0; i < originals.Length; i++)
                {
                    pairs[i] = new AnimationClipPair();
                    pairs[i].originalClip = originals[i];
                    pairs[i].overrideClip = originals[i];
                }
                return pairs;
            }
        }

        internal override List<StateMachineBehaviour> Behaviours
        {
            get { return m_controller != null ? m_controller.Behaviours : m_behaviours; }
        }
    }
}
