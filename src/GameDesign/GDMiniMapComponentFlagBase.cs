namespace GameDesign
{
	using Engine.UI;
	using UI;
	using UnityEngine;

	public class GDMiniMapComponentFlagBase : GDMiniMapComponent
	{
		ETeamAffiliation m_teamAffiliation;

		/// <summary>
		/// A flag base whose friendly team is not TeamA is shown as TeamB.
		/// </summary>
		public override void OnBecomeValid()
		{
			base.OnBecomeValid();

			m_teamAffiliation = ETeamAffiliation.Neutral;

			// Update cached variable (won't change over a match) to prevent us polling this value every frame for every flag base
			GDContraptionFlagBase flagbase = m_self as GDContraptionFlagBase;
			if (flagbase != null)
			{
				if (flagbase.FriendlyTeamId == Gameplay.TeamManager.TeamID.TeamA)
				{
					m_teamAffiliation = ETeamAffiliation.TeamA;
				}
				else
				{
					m_teamAffiliation = ETeamAffiliation.TeamB;
				}
			}
		}

		public override ETeamAffiliation GetTeamAffiliation()
		{
			return m_teamAffiliation;
		}
	};
}
