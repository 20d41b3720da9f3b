// Stand-in for the engine's AnimatorClipInfo: a clip that an Animator state plays.
namespace UnityEngine
{
    public struct AnimatorClipInfo
    {
        internal AnimationClip m_Clip;
        public AnimationClip clip
        {
            get { return m_Clip; }
        }
    }
}
