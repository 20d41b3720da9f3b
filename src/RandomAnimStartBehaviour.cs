using UnityEngine;

/// <summary>
/// Starts each state at a random point and scales its speed so that several animators do not play
/// in lockstep.
/// </summary>
public class RandomAnimStartBehaviour : StateMachineBehaviour {

	[SerializeField] bool m_randomizeStart = true;
	[SerializeField] GameDesign.GDRandomFloat m_speedMultiplier = new GameDesign.GDRandomFloat(1.0f, 1.0f);

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (m_randomizeStart)
		{
			float randomStart = Random.Range(0.0f, 1.0f);
			// This plays the entered state by its full path hash on its own layer.
			animator.Play( stateInfo.fullPathHash, layerIndex, randomStart );
		}
		// This sets the whole animator's speed, not only this state's, and it stays in effect
		// after the state exits.
		animator.speed = stateInfo.speed * m_speedMultiplier.GetValue();
	}
}
