// Stand-in for the engine's AnimatorOverrideController: a controller that plays another
// controller's states with some of its clips swapped for others.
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
        private readonly Dictionary<AnimationClip, AnimationClip> m_overrides = new Dictionary<AnimationClip, AnimationClip>();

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
            set
            {
                m_controller = value;
                m_overrides.Clear();
            }
        }

        private AnimationClip[] OriginalClips
        {
            get { return m_controller != null ? m_controller.animationClips : new AnimationClip[0]; }
        }

        public override AnimationClip[] animationClips
        {
            get
            {
                AnimationClip[] clips = OriginalClips;
                for (int i = 0; i < clips.Length; i++)
                    clips[i] = Resolve(clips[i]);
                return clips;
            }
        }

        /// <summary>Each clip of the controller, with what it is swapped for (itself when not overridden).</summary>
        public AnimationClipPair[] clips
        {
            get
            {
                AnimationClip[] originals = OriginalClips;
                AnimationClipPair[] pairs = new AnimationClipPair[originals.Length];
                for (int i = 0; i < originals.Length; i++)
                {
                    pairs[i] = new AnimationClipPair();
                    pairs[i].originalClip = originals[i];
                    pairs[i].overrideClip = Resolve(originals[i]);
                }
                return pairs;
            }
            set
            {
                m_overrides.Clear();
                foreach (AnimationClipPair pair in value)
                {
                    if (pair.originalClip != null)
                        this[pair.originalClip] = pair.overrideClip;
                }
            }
        }

        public int overridesCount
        {
            get { return OriginalClips.Length; }
        }

        public AnimationClip this[AnimationClip clip]
        {
            get { return m_overrides.ContainsKey(clip) ? m_overrides[clip] : null; }
            set
            {
                if (value == null)
                    m_overrides.Remove(clip);
                else
                    m_overrides[clip] = value;
            }
        }

        public AnimationClip this[string name]
        {
            get
            {
                foreach (AnimationClip clip in OriginalClips)
                {
                    if (clip.name == name)
                        return this[clip];
                }
                return null;
            }
            set
            {
                foreach (AnimationClip clip in OriginalClips)
                {
                    if (clip.name == name)
                        this[clip] = value;
                }
            }
        }

        internal override AnimationClip Resolve(AnimationClip clip)
        {
            AnimationClip swapped;
            if (clip != null && m_overrides.TryGetValue(clip, out swapped) && swapped != null)
                return swapped;
            return clip;
        }

        internal override List<StateMachineBehaviour> Behaviours
        {
            get { return m_controller != null ? m_controller.Behaviours : m_behaviours; }
        }
    }
}
