/*
 * Runs an action list once after a delay, using a per-run instance whose countdown Initialise
 * seeds from Delay.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDActionDelayed : GDContinuingAction
	{
		[Tooltip("The delay after which the action is run")]
			[SerializeField] float m_delay = 1;

		[Tooltip("The actions to run after the delay has passed")]
		[Engine.ExtendedArrayColour(0x9BDDDB)]
		[SerializeField] GDActionArray m_actions = new GDActionArray(1);

		public float Delay { get { return m_delay; } }
		public GDActionArray Actions { get { return m_actions; } }

		public override GDContinuingActionInstance CreateInstance()
		{
			return new GDActionDelayedInstance();
		}
	}

	public class GDActionDelayedInstance : GDContinuingActionInstance
	{
		float m_countdownTimer;

		[Engine.ExposeProperty]
		public float CountdownTimer
		{
			get { return m_countdownTimer; }
		}

		public override void Initialise()
		{
			GDActionDelayed action = m_action as GDActionDelayed;
			m_countdownTimer = action.Delay;
		}

		/// <summary>
		/// The actions run on the first call after the countdown reaches zero, and then the
		/// instance stops. With Delay 1 and 0.5 s frames, the timer drops to 0.5 and then to 0, and
		/// the actions run on the third call; with Delay 0 they run on the first call.
		/// </summary>
		public override void FastTick()
		{
			if (m_countdownTimer <= 0)
			{
				GDActionDelayed action = m_action as GDActionDelayed;
				action.Actions.Execute(ref m_context);

				Stop();
			}
			else
			{
				m_countdownTimer -= Time.deltaTime;
			}
		}
	}
}
