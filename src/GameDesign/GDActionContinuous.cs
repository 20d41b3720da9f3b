/*
 * Runs an action list every frame for a set duration, and a physics action list on each
 * PhysicalTick of the running instance. The asset holds only configuration: CreateInstance gives
 * each run its own countdown, which Initialise fills from Duration once the base Start has stored
 * the action and context.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDActionContinuous : GDContinuingAction
	{
		[Tooltip("The duration of the action")]
		[SerializeField] float m_duration = 1;

		public float Duration { get { return m_duration; } }

		[Tooltip("The actions to do on Tick (OnUpdate)")]
		[Engine.ExtendedArrayColour(0x9BDDDB)]
		[SerializeField] GDActionArray m_onTick = new GDActionArray();

		[Engine.ExtendedArrayColour(0x9BDDDB)]
		[Tooltip("The physics action to do every physics engine update")]
		[SerializeField] GDPhysicalActionArray m_onPhysicsTick = new GDPhysicalActionArray();

		public GDActionArray OnTick { get { return m_onTick; } }
		public GDPhysicalActionArray OnPhysicsTick { get { return m_onPhysicsTick; } }


		public override GDContinuingActionInstance CreateInstance()
		{
			return new GDActionContinuousInstance();
		}
	}

	public class GDActionContinuousInstance : GDContinuingActionInstance
	{
		float m_countdownTimer;

		[Engine.ExposeProperty]
		public float CountdownTimer
		{
			get { return m_countdownTimer; }
			set { m_countdownTimer = value; }
		}

		public override void Initialise()
		{
			GDActionContinuous action = m_action as GDActionContinuous;
			m_countdownTimer = action.Duration;
		}

		/// <summary>
		/// The timer is checked before it is decremented. With Duration 1 and 0.25 s frames, OnTick
		/// runs four times and the fifth call stops the instance; with Duration 0, the first call
		/// stops it and OnTick never runs.
		/// </summary>
		public override void FastTick()
		{
			if (m_countdownTimer <= 0)
			{
				Stop();
			}
			else
			{
				GDActionContinuous action = m_action as GDActionContinuous;
				action.OnTick.Execute(ref m_context);
				m_countdownTimer -= Time.deltaTime;
			}
		}
		public override void PhysicalTick()
		{
			GDActionContinuous action = m_action as GDActionContinuous;
			action.OnPhysicsTick.Execute(ref m_context);
		}
	}
}
