// Stand-in for the engine's AnimatorOverrideController: a controller that plays another
// controller's states with some of its clips swapped for others. Plain: controller assets are not
// loaded, so it holds the clips it is given (none) and swaps none of them: each clip is its own
// override.
namespace UnityEngine
{
    public sealed class AnimationClipPair
    {
        public AnimationClip overrideClip;
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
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
                    pairs[i].overrideClip = originals[i];
                }
                return pairs;
            }
        }
    }
}
