using UnityEngine;

namespace GameDesign
{
	//A continuing action has state, which requires it to be added to an instantiable class
	public abstract class GDContinuingAction : GDAction
	{
		public abstract GDContinuingActionInstance CreateInstance();

		/// <summary>
		/// Execute only hands the action to Self; its state lives in a GDContinuingActionInstance
		/// made by CreateInstance.
		/// </summary>
		public override void Execute(ref GDContext context)
		{
			context.Self.RunContinuingAction(this, ref context);
		}
	}

	/// <summary>
	/// Per-run state for a continuing action. Holds a copy of the context taken at Start.
	/// </summary>
	public abstract class GDContinuingActionInstance
	{
		protected GDContinuingAction m_action;
		protected GDContext m_context;
		private bool m_isRunning;
		private float m_tickCoundownTimer;

		public bool IsRunning { get { return m_isRunning; } }
		public GDContinuingAction Action { get { return m_action; } }

		public virtual void Initialise()
		{
			//To be optionally overriden for specialisation
		}

		public virtual void Tick()
		{
			//To be overriden for specialisation
		}

		public virtual void FastTick()
		{
			//To be optionally overriden for specialisation
		}

		public virtual void PhysicalTick()
		{
			//To be optionally overriden for specialisation
		}

		public void Start(GDContinuingAction action, ref GDContext context)
		{
			m_action = action;
			// The context is stored by value, so changes a tick makes do not reach the caller's
			// context.
			m_context = context;
			m_isRunning = true;

			m_tickCoundownTimer = 0;
			Initialise();
			m_isRunning = true;
		}

		/// <summary>
		/// Tick runs at most once per frame every GDConstants.TickInterval; FastTick runs every
		/// frame while running.
		/// </summary>
		public void Update()
		{
			if (m_isRunning)
			{
				if (m_tickCoundownTimer <= 0)
				{
					Tick();
					// Adding rather than assigning keeps the average tick rate even when frames
					// overshoot the interval.
					m_tickCoundownTimer += GDConstants.TickInterval;
				}

				m_tickCoundownTimer -= Time.deltaTime;
				FastTick();
			}
		}

		public void Stop()
		{
			m_isRunning = false;
		}
	}
}
