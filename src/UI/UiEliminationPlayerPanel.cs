using System.Collections.Generic;
using Gameplay;
using GameDesign;
using Player;
using UnityEngine;
using Engine.UI;
using Engine;

namespace UI
{
	/// <summary>
	/// Scoreboard of player pills for elimination; pill slot follows lobby index, except the local
	/// lead always takes slot 0.
	/// </summary>
	public class UiEliminationPlayerPanel : UiControl
	{
		private const int c_expectedPillCount = 6;
		private const int c_localLeadPillIndex = 0;

		[SerializeField]
		private RectTransform	m_panelScalar;
		[SerializeField]
		private UiRawImage		m_endzoneImage;				// raw image whose uv rect is resized according to how many pills are visible.
		[SerializeField]
		private float			m_scoreElementSize = 20f;
		[SerializeField]
		private	float			m_panelMargin = 20f;
		[SerializeField]
		private EnumeratedLayouts m_layouts = new EnumeratedLayouts();

		[SerializeField]
		private List<UiEliminationPanelScoreElement>	m_playerPills = new List<UiEliminationPanelScoreElement>( c_expectedPillCount );

		private int 			m_localLeadLobbyIndex = -1;

		[System.Serializable]
		public class LayoutProperties
		{
			[SerializeField]
			private RectTransform	m_transform;
			[SerializeField]
			private float			m_targetSize = 576f;
			[SerializeField]
			private float			m_baseOffset = 35f;

			public RectTransform 	BackgroundTransform		{ get { return m_transform; } }
			public float			TargetSize				{ get { return m_targetSize; } }
			public float			BaseOffset				{ get { return m_baseOffset; } }
		}

		[System.Serializable]
		public class EnumeratedLayouts : EnumeratedProperties< ELayouts, LayoutProperties >
		{
		}

		public enum ELayouts
		{
			Small	= 0,
			Medium	,
			Large	,
		};

		/// <summary>
		/// Only game mode indicator components on entrant objects fill a pill; other components are
		/// ignored here.
		/// </summary>
		public void RegisterGDOsdComponent ( GDOsdComponent component )
		{
			if ( component is GDGameModeIndicatorComponent )
			{
				// update the result if we don't have a valid between for the local lead.
				if ( m_localLeadLobbyIndex == -1 )
				{
					Persona localLead = PersonaManager.Instance().LocalLeadPersona;
					if ( localLead != null )
					{
						m_localLeadLobbyIndex = localLead.GetDAO<DAOLobby>().LobbyIndex;
					}
				}

				GDEntrantObject entrant = component.Object as GDEntrantObject;
				if ( entrant != null )
				{
					DAOLobby	entrantDAO = entrant.Persona.GetDAO<DAOLobby>();
					int			slotIndex = entrantDAO.LobbyIndex;
					// Swap slots: whoever holds lobby index 0 takes the local lead's lobby index,
					// and the local lead takes pill 0. If the lead index is still -1, nothing is
					// swapped.
					if ( slotIndex == 0 && m_localLeadLobbyIndex != -1 )
					{
						slotIndex = m_localLeadLobbyIndex;
					}
					else if ( entrant.Persona.IsLocalLead )
					{
						slotIndex = 0;
					}

					// A slot past the pill list, e.g. lobby index 6 with six pills, is dropped and
					// only asserts.
					if ( slotIndex < m_playerPills.Count )
					{
						LayoutProperties layout = GetLayoutProperties();
						m_playerPills[ slotIndex ].SetEntrant( entrant, layout.BaseOffset, layout.TargetSize );

						UpdatePanelSize();
					}
					else
					{
						DebugLog.Assert( false );
					}
				}
			}
		}

		/// <summary>
		/// Clears the pill showing this entrant and resets the cached local lead index so the next
		/// registration looks it up again.
		/// </summary>
		public void UnregisterGDOsdComponent ( GDOsdComponent component )
		{
			if ( component is GDGameModeIndicatorComponent )
			{
				GDEntrantObject entrant = component.Object as GDEntrantObject;
				if ( entrant != null )
				{
					int index = 0;
					int pillCount = m_playerPills.Count;
					for ( ; index < pillCount; ++ index )
					{
						if ( m_playerPills[ index ].Entrant == entrant )
						{
							m_localLeadLobbyIndex = -1;	// clear the local lead ( we should try avoid actually using forced lobby index slots as it can LOOK strange ).
							m_playerPills[ index ].SetEntrant(null, 0f, 0f );

							UpdatePanelSize();
							break;
						}
					}
					// Reaching the end without a break means the entrant was never given a pill.
					if ( index >= pillCount )
					{
						DebugLog.Assert( false );
					}
				}
			}
		}

		/// <summary>
		/// Staggers the increment animation across filled pills: with defaults 1 and 0.8 the pills
		/// start at offsets 1, 1.8, 2.6 and so on; empty pills don't advance the offset.
		/// </summary>
		public void TriggerIncrementAnimations ( GameModeEliminationIndicator.IncrementAnimProperties properties )
		{
			int pillCount = m_playerPills.Count;
			float offset = properties.InitialOffset;
			for ( int index = 0; index < pillCount; ++ index )
			{
				if ( m_playerPills[ index ] != null && m_playerPills[ index ].Entrant != null )
				{
					m_playerPills[ index ].TriggerIncrementAnimation( offset, properties.IncrementDuration );
					offset += properties.IncrementOffset;
				}
			}
		}

		public override void Awake()
		{
			base.Awake();
		}

		/// <summary>
		/// Resizes the panel, chooses the background layout and stretches the endzone uv rect to
		/// fit how many pills hold an entrant.
		/// </summary>
		void UpdatePanelSize ()
		{
			// compute visible pills
			int pillCount = m_playerPills.Count;
			int visiblePillCount = 0;
			for ( int index = 0; index < pillCount; ++ index )
			{
				if ( m_playerPills[ index ] != null && m_playerPills[ index ].Entrant != null )
				{
					visiblePillCount += 1;
				}
			}

			if ( m_panelScalar != null )
			{
				Vector2 sizeDelta = m_panelScalar.sizeDelta;
				// Height is one element per visible pill plus a margin top and bottom, e.g. 4
				// pills at 20 with margin 20 give 120.
				sizeDelta.y = m_scoreElementSize * visiblePillCount + m_panelMargin * 2f;
				m_panelScalar.sizeDelta = sizeDelta;
			}

			// determine which layout we should be applying.
			LayoutProperties	currentLayout = GetLayoutProperties();

			// loop through each layout, disabling any that are not the currentLayout.
			int layoutCount = EnumUtils.Count< ELayouts >();
			for ( int index = 0; index < layoutCount; ++ index )
			{
				if ( m_layouts[ index ].BackgroundTransform != null )
				{
					bool doEnable = ( m_layouts[ index ] == currentLayout );
					// Unused layouts are hidden by scaling to zero instead of deactivating them.
					Vector3 scale = ( doEnable ) ? Vector3.one : Vector3.zero;
					m_layouts[ index ].BackgroundTransform.localScale = scale;
				}
			}

			// based upon the visible pill count, resize and scroll the endzone panel appropriately.
			if ( m_endzoneImage != null )
			{
				float endzonePanelWidth = 2f;		// we are currently using a uv rect with fixed dimensions.
				// Half a uv unit per pill past two: 2 pills give 2, 6 give 4; with fewer than 2
				// visible pills the height drops below 2.
				float endzonePanelHeight = 2f + ( visiblePillCount - 2 ) * 0.5f;
				m_endzoneImage.uvRect = new Rect( 0f, 0f, endzonePanelWidth, endzonePanelHeight );
			}
		}

		/// <summary>
		/// Layout depends on the entrant count from the entrant system, not on visible pills: 6 is
		/// Large, 4 or 5 Medium, anything else, including no entrant system, Small.
		/// </summary>
		LayoutProperties GetLayoutProperties()
		{
			// based upon the entrant count determine the panel size required.
			ELayouts		expectedLayout = ELayouts.Small;
			EntrantSystem	entrantSystem = EntrantSystem.Instance();
			int				entrantCount = ( entrantSystem != null ) ? entrantSystem.GetEntrantCount() : 0;
			switch ( entrantCount )
			{
				case 6:
					expectedLayout = ELayouts.Large;
					break;
				case 4:
				case 5:
					expectedLayout = ELayouts.Medium;
					break;
			}
			
			return m_layouts[ (int)expectedLayout ];
		}
	}

}	// namespace UI
