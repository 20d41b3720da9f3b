/*
 * Carries one team list slot: the persona shown in it, or null for an empty slot, and the team it
 * belongs to, along with the index passed to the base list entry.
 */
using Engine.UI;
using Gameplay;
using Player;

namespace UI
{
	public class TeamListEntryDescription : ListEntryDescription
	{
		public Persona Persona
		{
			get { return m_attachedPersona; }
			set { m_attachedPersona = value; }
		}


		public TeamManager.TeamID TeamId
		{
			get { return m_teamId; }
			set { m_teamId = value; }
		}


		public TeamListEntryDescription(int index, Persona persona, TeamManager.TeamID teamId)
			: base(index)
		{
			m_attachedPersona = persona;
			m_teamId = teamId;
		}


		/// <summary>
		/// Always valid, even while the persona is null.
		/// </summary>
		public override bool IsValid()
		{
			return true;
		}


		protected Persona m_attachedPersona;
		protected TeamManager.TeamID m_teamId;
	}
}
