/*
 * Each update restarts the current state at Progress, a normalized time, so the state never
 * advances on its own; for example, 0.5 shows the halfway pose.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDAnimationBehaviourProgressBar : StateMachineBehaviour {
		float m_progress;
		public float Progress { get { return m_progress; } set { m_progress = value; } }

		public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			animator.Play(stateInfo.fullPathHash, layerIndex, Progress);
		}
	};
}
