/*
 * Runs an action list a set number of times, with a fixed delay between runs. Each run of the
 * action gets its own instance holding the countdown and the remaining count. The first run comes
 * on the first update when BeginTickingImmediately is set, otherwise after one delay.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDActionRepeating : GDContinuingAction
	{
		[Tooltip("Whether the fist tick happens immediately, or after the first delay")]
		[SerializeField] bool m_beginTickingImmediately = false;

		[Tooltip("The delay between the action runs")]
		[SerializeField] float m_delay = 1;

		[Tooltip("How many times the action should run before stopping")]
		[SerializeField] int m_numberOfTicks = 3;

		[Tooltip("The actions that are run everytime the delay is elapsed")]
		[Engine.ExtendedArrayColour(0x9BDDDB)]
		[SerializeField] GDActionArray m_actions = new GDActionArray(1);

		public float Delay { get { return m_delay; } }
		public GDActionArray Actions { get { return m_actions; } }
		public int NumberOfTicks { get { return m_numberOfTicks; } }
		public bool BeginTickingImmediately { get { return m_beginTickingImmediately; } }

		public override GDContinuingActionInstance CreateInstance()
		{
			return new GDActionRepeatingInstance();
		}
	}

	public class GDActionRepeatingInstance : GDContinuingActionInstance
	{
		float m_countdownTimer;
		int m_remainingTicks;

		[Engine.ExposeProperty]
		public float CountdownTimer
		{
			get { return m_countdownTimer; }
			set { m_countdownTimer = value; }
		}

		[Engine.ExposeProperty]
		public int RemainingTicks
		{
			get { return m_remainingTicks; }
			set { m_remainingTicks = value; }
		}


		public override void Initialise()
		{
			GDActionRepeating action = m_action as GDActionRepeating;
			m_remainingTicks = action.NumberOfTicks;
			if (action.BeginTickingImmediately)
			{
				m_countdownTimer = 0;
			}
			else
			{
				m_countdownTimer = action.Delay;
			}
		}

		public override void FastTick()
		{
			if (m_countdownTimer <= 0)
			{
				GDActionRepeating action = m_action as GDActionRepeating;
				action.Actions.Execute(ref m_context);

				// The actions always run at least once, because a NumberOfTicks of 0 or below
				// still allows one run before stopping. With 3 and an immediate start, runs happen
				// on the first call and after each of the next two delays.
				m_remainingTicks--;
				if (m_remainingTicks <= 0)
				{
					Stop();
				}
				else
				{
					// Reset rather than added to, so time spent below zero is dropped and later
					// delays are never shortened to catch up.
					m_countdownTimer = action.Delay;
				}
			}
			else
			{
				m_countdownTimer -= Time.deltaTime;
			}

		}
	}
}
