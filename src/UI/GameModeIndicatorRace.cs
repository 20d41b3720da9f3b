/*
 * Extends the track overlay for races: the wrong-way indicator is reset on each Restart, and the
 * lap indicator is initialised after the base track setup. Either one is skipped when it is not
 * assigned.
 */
using UnityEngine;

namespace UI
{
	public class GameModeIndicatorRace : GameModeIndicatorTrack
	{
		[SerializeField]
		private WrongWayIndicator m_wrongWayIndicator;

		[SerializeField]
		private LapIndicator m_lapIndicator;

		#region Base Overrides
		public override void Restart ()
		{
			base.Restart ();

			if (m_wrongWayIndicator != null)
			{
				m_wrongWayIndicator.OnRestart ( );
			}
		}

		public override void Initilise ()
		{
			base.Initilise ();

			if ( m_lapIndicator != null )
			{
				m_lapIndicator.Initialise ( );
			}
		}
		#endregion	// Base Overrides
	}
}
