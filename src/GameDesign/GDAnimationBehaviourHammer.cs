using UnityEngine;

namespace GameDesign
{
	/// <summary>
	/// Slides the animator's transform out to Offset and back, following normalized time. The three
	/// times are meant to satisfy start &lt;= hit &lt;= stop.
	/// </summary>
	public class GDAnimationBehaviourHammer : StateMachineBehaviour
	{
		[SerializeField] float m_startMovingTime = 0.0f;
		[SerializeField] float m_hitTime = 0.5f;
		[SerializeField] float m_stopMovingTime = 1.0f;
		Vector3 m_offset = Vector3.zero;

		public Vector3 Offset { get { return m_offset; } set { m_offset = value; } }
		
		// OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			// Resets at both entry and exit so that an interrupted swing leaves no leftover
			// offset.
			animator.transform.localPosition = Vector3.zero;
		}
		
		// OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
		public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			// Example with defaults 0, 0.5, 1: at t=0.25 the position is half the offset, at 0.5
			// it is the full offset, at 0.75 it is half again, and from 1 on it is zero.
			if (stateInfo.normalizedTime <= m_startMovingTime)
			{
				animator.transform.localPosition = Vector3.zero;
			}
			else if  (stateInfo.normalizedTime <= m_hitTime)
			{
				// If m_hitTime equals m_startMovingTime this branch cannot run, because the first
				// branch already covers that time.
				float ratio = (stateInfo.normalizedTime - m_startMovingTime) / (m_hitTime - m_startMovingTime);
				animator.transform.localPosition = ratio * m_offset;
			}
			else if  (stateInfo.normalizedTime < m_stopMovingTime)
			{
				// normalizedTime keeps growing across loops, so values past stop fall to the zero
				// branch.
				float ratio = (stateInfo.normalizedTime - m_hitTime) / (m_stopMovingTime - m_hitTime);
				animator.transform.localPosition = (1.0f - ratio) * m_offset;
			}
			else
			{
				animator.transform.localPosition = Vector3.zero;
			}
		}
		
		// OnStateExit is called when a transition ends and the state machine finishes evaluating this state
		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			animator.transform.localPosition = Vector3.zero;
		}
	}
}
