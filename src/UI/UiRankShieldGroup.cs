/*
 * Shows one of four rank shields for a rank index and hides the whole group for -1. It remembers
 * the last rank set so callers can read it back through CurrentlySetRank.
 */
using UnityEngine;

using Engine.UI;

namespace UI
{
    public class UiRankShieldGroup : UiControl 
    {
		//----------------------------------------------------------------------------------------------------
		[ShowInUiEditor] public GameObject m_root;
		[ShowInUiEditor] public UiRankShield m_shieldGold;
		[ShowInUiEditor] public UiRankShield m_shieldSilver;
		[ShowInUiEditor] public UiRankShield m_shieldBronze;
		[ShowInUiEditor] public UiRankShield m_shieldBlue;
		/// <summary>
		/// -1 means no rank is set; Unset puts this value back.
		/// </summary>
		private int m_currentlySetRank = -1;

		public int CurrentlySetRank
		{
			get{ return m_currentlySetRank; }
		}

		//=====================================================================================================
        public void Set(int rank)
		{
            // Any value other than -1 shows the group and picks one shield: 0 is gold, 1 silver, 2
            // bronze, and every other value, such as 5 or -3, is blue. The rank is passed on to
            // the chosen shield and the others are unset.
            if (rank != -1)
            {
				if(m_root != null && m_root.activeSelf == false)
				{
					m_root.SetActive( true );
				}

				if (rank == 0)
				{
					m_shieldGold.Set(rank);
					m_shieldSilver.Unset();
					m_shieldBronze.Unset();
					m_shieldBlue.Unset();
				}
				else if (rank == 1)
				{
					m_shieldGold.Unset();
					m_shieldSilver.Set(rank);
					m_shieldBronze.Unset();
					m_shieldBlue.Unset();
				}
				else if (rank == 2)
				{
					m_shieldGold.Unset();
					m_shieldSilver.Unset();
					m_shieldBronze.Set(rank);
					m_shieldBlue.Unset();
				}
				else
				{
					m_shieldGold.Unset();
					m_shieldSilver.Unset();
					m_shieldBronze.Unset();
					m_shieldBlue.Set(rank);
				}

				m_currentlySetRank = rank;
			}
			else
			{
				Unset();
			}
        }

        //--------------------------------------------------------------------------------------------
		public void Unset()
		{
			// m_root is optional; the individual shields are not unset here, only the root is
			// hidden.
			if(m_root != null && m_root.activeSelf)
			{
				m_root.SetActive( false );
			}
			
			m_currentlySetRank = -1;
		}
    }
}
