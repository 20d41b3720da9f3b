// Stand-in for the engine's RuntimeAnimatorController: an Animator's controller asset. Plain: it
// holds the clips and state scripts it is given (none, as controller assets are not loaded).
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        internal readonly List<AnimationClip> m_clips = new List<AnimationClip>();
        internal readonly List<StateMachineBehaviour> m_behaviours = new List<StateMachineBehaviour>();

        public virtual AnimationClip[] animationClips
        {
            get { return m_clips.ToArray(); }
        }
    }
}
