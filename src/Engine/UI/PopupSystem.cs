/*
 * Shows one popup page at a time from a queue of PopupData, ordered by priority. Add records the
 * causing page. If the current popup is still opening or on and the new data has strictly higher
 * priority, Add requeues the current popup's data and closes it. It then sorts the queue and opens
 * the head if nothing is current. GameUpdate ticks the current page, applies the Close flag,
 * clears the page once it reaches Off, and otherwise opens the next queued entry. Static entry
 * points reach the singleton set in Initialise and refuse popups until the persistent UI groups
 * have loaded. The Remove and TriggerClose variants close the current popup and prune the queue.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Engine.UI
{
	public class PopupSystem : UiSystemBase
	{
		
		/// <summary>
		/// Bit values OR-ed into the int PopupData.Flags and tested with a bitwise AND greater than
		/// zero. For example, Flags 3 matches both CloseOnTransitionToGame and
		/// CloseOnTransitionFromGame.
		/// </summary>
		public enum EFlags
		{
			None								= 0,
			CloseOnTransitionToGame				= 1,
			CloseOnTransitionFromGame			= 2,
			HasCancelOption						= 4,
			AllowInputFromAny					= 8,
			HasSpinner							= 16,
			CloseOnEnterPressStart				= 32,
			DismissableByButton					= 64,
		}
		
		/// <summary>
		/// Assigned in Initialise. IsReady and the static functions treat null as not ready.
		/// </summary>
		private static PopupSystem	s_instance = null;
		[SerializeField] private PopupTrigger       m_tutorialPromptTrigger;
		[SerializeField] private PopupTrigger       m_tutorialCancelTrigger;
		[SerializeField] private PopupTrigger       m_inactivityWarningTrigger;
		[SerializeField] private PopupTrigger       m_inactivityKickedTrigger;
		[SerializeField] private PopupTrigger       m_videoSettingsChangedTrigger;
		[SerializeField] private PopupTrigger       m_quitToDesktopTrigger;
		[SerializeField] private PopupTrigger       m_skirmishContinueTrigger;
		
		[ShowInUiEditor] public PopupTrigger m_quitStdTrigger;
		[ShowInUiEditor] public PopupTrigger m_quitLeaderTrigger;
		[ShowInUiEditor] public PopupTrigger m_quitClientTrigger;
		[ShowInUiEditor] public PopupTrigger m_quitDeserterTrigger;

		[SerializeField] private PopupTrigger       m_videoSettingsNulledTrigger;
		
		/// <summary>
		/// Priority of the supplementary popups raised from the menus, the same as the pages that
		/// raise those popups pass themselves.
		/// </summary>
		public readonly int m_cCategorySupplementary = 10;

		/// <summary>
		/// The one popup page currently shown. It stays set through the close transition and is
		/// cleared only when GameUpdate sees the page reach Off, so nothing new opens before then.
		/// </summary>
		private PopupPage		m_currentPage = null;
		/// <summary>
		/// While true, GameUpdate calls ClosePopup every frame. Only a page that is opening or on
		/// is actually closed. OpenPopup resets the flag so a stale request does not close the next
		/// popup.
		/// </summary>
		private bool			m_close		= false;

		/// <summary>
		/// Maps each error id to title and body localisation keys. GetError scans it linearly and
		/// takes the first entry whose id matches. A null key leaves that text null on the popup.
		/// </summary>
		private readonly ErrorData[] m_errorData = new[]
		{
			new ErrorData(EErrorId.Invalid																	, null												, null ),
			new ErrorData(EErrorId.Unknown																	, null												, null ),
			new ErrorData(EErrorId.CorruptSaveData															, null												, "lng_save_corrupt_create_new" ),
			new ErrorData(EErrorId.FailedToFindPlatfom														, "lng_error_failed_to_find_platform"				, "lng_error_failed_to_find_platform_body" ),
			new ErrorData(EErrorId.FailedToConnectToPlatformNetwork											, "lng_error_failed_to_connect_to_platform_network"	, "lng_error_failed_to_connect_to_platform_network_body" ),
			new ErrorData(EErrorId.FailedToConnectToGameNetwork												, "lng_error_failed_to_connect_to_game_network"		, "lng_error_failed_to_connect_to_game_network_body" ),
			new ErrorData(EErrorId.ServerMaintenance														, "lng_server_maintenance"							, "lng_server_maintenance_body" ),
			new ErrorData(EErrorId.NetworkLostConnection													, "lng_error_network_connection_lost"				, "lng_network_connnection_error_network_problem" ),
			
			new ErrorData(EErrorId.HostLeftGame																, "lng_error_host_left"								, "lng_error_host_left_body" ),
			new ErrorData(EErrorId.SessionLostConnection													, "lng_error_host_left"								, "lng_error_lost_connection_to_game_session" ),
			new ErrorData(EErrorId.NetworkDisconnected														, "lng_error_network_connection_lost"				, "lng_error_disconnected_cable" ),
			new ErrorData(EErrorId.InvalidGame																, "lng_error_failed_to_find_match_warning"			, "lng_network_connnection_error_peer_lost" ),
			new ErrorData(EErrorId.PlatformNetworkLost														, "lng_error_network_connection_lost"				, "lng_network_connnection_error_network_lost" ),
			new ErrorData(EErrorId.FailedToConnectToMatchmakingServer										, "lng_error_failed_to_connect_to_matchmaking_server"	, "lng_error_failed_to_connect_to_matchmaking_server_body" ),
			new ErrorData(EErrorId.FailedToCancelMatchmaking												, "lng_error_failed_to_cancel_matchmaking"			, "lng_error_failed_to_cancel_matchmaking_body" ),
			new ErrorData(EErrorId.FailedToFindMatchWarning													, "lng_error_failed_to_find_match_warning"			, "lng_error_failed_to_find_match_warning_body" ),
			new ErrorData(EErrorId.FailedToMatchmakeDueToSuspension											, "lng_error_generic_title"							, "lng_error_matchmaking_failed_due_to_suspension" ),
			new ErrorData(EErrorId.FailedToCreateFrontendGroupFatal											, "lng_error_failed_to_create_group_fatal"			, "lng_error_failed_to_create_group_fatal_body" ),
			new ErrorData(EErrorId.FailedToCreateFrontendGroupRecoverable									, "lng_error_generic_title"							, "lng_error_failed_to_create_group_recoverable_body" ),
			new ErrorData(EErrorId.FailedToJoinFrontendGroup												, "lng_error_generic_title"							, "lng_error_group_join_failed" ),
			new ErrorData(EErrorId.FailedToJoinFrontendGroupFull											, "lng_error_generic_title"							, "lng_error_group_join_failed_due_to_full" ),
			new ErrorData(EErrorId.FailedToCreateGameGroup													, "lng_error_failed_to_create_game_group"			, "lng_error_failed_to_create_game_group_body" ),
			new ErrorData(EErrorId.FailedToJoinGameGroup													, "lng_error_network_connection_lost"				, "lng_network_connnection_error_network_problem" ),
			new ErrorData(EErrorId.FailedToEstablishConnectionToGameGroup									, "lng_error_failed_to_establish_game_group_connection"	, "lng_error_failed_to_establish_game_group_connection_body" ),
			new ErrorData(EErrorId.FailedToFindGroup														, "lng_error_generic_title"							, "lng_error_group_join_connection" ),
			new ErrorData(EErrorId.UnableToAccessGroup														, "lng_error_unable_to_access_group"				, "lng_error_unable_to_access_group_body" ),
			new ErrorData(EErrorId.UnableToAccessLeaderboards												, "lng_error_unable_to_access_leaderboards"			, "lng_error_unable_to_access_leaderboards_body"		 ),
			new ErrorData(EErrorId.UnableToRetrieveLeaderboardsDueToError									, "lng_error_unable_to_retrieve_leaderboards_due_to_error", "lng_error_unable_to_retrieve_leaderboards_due_to_error_body" ),
			new ErrorData(EErrorId.UnableToRetrieveLeaderboardsDueToOffline									, "lng_error_unable_to_retrieve_leaderboards_due_to_offline", "lng_error_unable_to_retrieve_leaderboards_due_to_offline_body" ),
			new ErrorData(EErrorId.UnableToRetrieveLeaderboardsGeneric										, "lng_error_generic_title"							, "lng_error_leaderboard_read_failed" ),
			new ErrorData(EErrorId.LeaveGroupToPressStart													, "lng_error_leave_group_to_press_start"			, "lng_error_leave_group_to_press_start_body" ),
			new ErrorData(EErrorId.LeaveGroupToSkirmish														, "lng_error_leave_group_to_skirmish"				, "lng_error_leave_group_to_skirmish_body" ),
			new ErrorData(EErrorId.CancelMatchmakingToPressStart											, "lng_error_cancel_matchmaking_to_press_start"		, "lng_error_cancel_matchmaking_to_press_start_body" ),
			new ErrorData(EErrorId.PadRemovedLeadPlayer														, "lng_error_pad_removed_lead_player"				, "lng_error_pad_removed_lead_player_body" ),
			new ErrorData(EErrorId.PadRemovedSecondaryPlayer												, "lng_error_pad_removed_secondary_player"			, "lng_error_pad_removed_secondary_player_body" ),
			new ErrorData(EErrorId.PadRemovedLeadWinPlayer													, "lng_error_pad_removed_lead_win_player"			, "lng_error_pad_removed_lead_win_player_body" ),
			new ErrorData(EErrorId.SoloPadRemovedLeadPlayer													, "lng_error_pad_removed_solo_player"				, "lng_error_pad_removed_solo_player_body" ),
			new ErrorData(EErrorId.ProfileSignedOutLeadPlayer												, "lng_error_profile_signed_out_lead_player"		, "lng_error_profile_signed_out_lead_player_body" ),
			new ErrorData(EErrorId.ProfileSignedOutSecondaryPlayer											, "lng_error_profile_signed_out_secondary_player"	, "lng_error_profile_signed_out_secondary_player_body" ),
			new ErrorData(EErrorId.ProfileSwitchedLeadPlayer												, "lng_error_profile_switch_profile_lead_player"	, "lng_error_profile_switch_profile_lead_player_body" ),
			new ErrorData(EErrorId.ProfileSwitchedSecondaryPlayer											, "lng_error_profile_switch_profile_secondary_player", "lng_error_profile_switch_profile_secondary_player_body" ),
			new ErrorData(EErrorId.PS4NetworkError															, null												, "lng_error_failed_to_connect_to_platform_network_body" ),
			new ErrorData(EErrorId.PS4PatchAvailable														, null												, "lng_psn_update_avail" ),
			new ErrorData(EErrorId.PS4AgeRestricted															, null												, "lng_psn_age_limit" ),
			new ErrorData(EErrorId.XB1NoUserAfterAccountPicker												, "lng_error_generic_title"							, "lng_error_unable_to_continue_without_profile" ),
			new ErrorData(EErrorId.XB1MainUserLeftGame														, null												, "lng_sign_in_status_changed" ),
			new ErrorData(EErrorId.XB1UserHasNoMultiplayerPrivilege											, "lng_online_unavailable_permissions_title"		, "lng_online_unavailable_permissions_body" ),
			new ErrorData(EErrorId.XB1UserHasNoLivePrivilege												, null												, "lng_online_unavailable" ),
			new ErrorData(EErrorId.XB1UserKickedFromFrontendLobbyGroup										, "lng_group_kicked_title"							, "lng_group_kicked_leader" ),
			new ErrorData(EErrorId.XB1SkirmishMultipleControllersOnSameSystemProfile						, "lng_profile_in_use_title"						, "lng_profile_in_use_body" ),
			new ErrorData(EErrorId.XB1LeftGameDueToSuspension												, "lng_connection_lost_suspension_title"			, "lng_connection_lost_suspension_body" ),
			new ErrorData(EErrorId.GroupManagementKickPlayer												, "lng_confirm_generic_title"						, "lng_network_kick_verify" ),
			new ErrorData(EErrorId.GroupManagementLeft														, "lng_group_left_leader_title"						, "lng_group_left_leader" ),
			new ErrorData(EErrorId.GroupManagementLeave														, "lng_group_leave_title"							, "lng_group_leave" ),
			new ErrorData(EErrorId.GroupManagementFailedKick												, "lng_error_generic_title"							, "lng_network_kick_failed" ),
			new ErrorData(EErrorId.GroupManagementDisbanded													, "lng_group_lost_connection"						, "lng_group_lost_connection_body" ),
			new ErrorData(EErrorId.FailedAddPoints															, "lng_error_generic_title"							, "lng_error_failed_add_points" ),
			new ErrorData(EErrorId.FailedAddPointsConfirm													, "lng_confirm_generic_title"						, "lng_error_failed_add_points_confirm" ),
			new ErrorData(EErrorId.FollowingLeader															, "lng_error_host_left"								, "lng_network_session_ended" ),
			new ErrorData(EErrorId.AcceptingInvite															, "lng_joining_group_title"							, "lng_joining_group" ),
		};
				
		/// <summary>
		/// Pending popups, kept in descending priority order by Add; index 0 is always the next one
		/// opened.
		/// </summary>
		private List<PopupData> m_queue = new List<PopupData>();

		#region Accessors

		/// <summary>
		/// Returns null until Initialise has run.
		/// </summary>
		public static PopupSystem Instance()
		{
			return s_instance;
		}
		
		public bool Close
		{
			get { return m_close; }
			set { m_close = value; }
		}

		public PopupTrigger TutorialPromptTrigger
		{
			get { return m_tutorialPromptTrigger; }
		}
		public PopupTrigger TutorialCancelTrigger
		{
			get { return m_tutorialCancelTrigger; }
		}
		public PopupTrigger InactivityWarningTrigger
		{
			get { return m_inactivityWarningTrigger; }
		}
		public PopupTrigger InactivityKickedTrigger
		{
			get { return m_inactivityKickedTrigger; }
		}
		public PopupTrigger VideoSettingsChangedTrigger
		{
			get { return m_videoSettingsChangedTrigger; }
		}
		public PopupTrigger QuitToDesktopTrigger
		{
			get { return m_quitToDesktopTrigger; }
		}
		public PopupTrigger SkirmishContineTrigger
		{
			get { return m_skirmishContinueTrigger; }
		}

		public PopupTrigger QuitStdTrigger
		{
			get { return m_quitStdTrigger; }
		}
		public PopupTrigger QuitLeaderTrigger
		{
			get { return m_quitLeaderTrigger; }
		}

		public PopupTrigger QuitClientTrigger
		{
			get { return m_quitClientTrigger; }
		}
		public PopupTrigger QuitDeserterTrigger
		{
			get { return m_quitDeserterTrigger; }
		}
		public PopupTrigger VideoSettingsNulledTrigger
		{
			get { return m_videoSettingsNulledTrigger; }
		}
		#endregion
		
		#region Init & GameUpdate

		/// <summary>
		/// Publishes the singleton. Until this runs, Trigger and TriggerError return false.
		/// </summary>
		public override void Initialise()
		{
			base.Initialise();
			
			s_instance = this;
		}

		/// <summary>
		/// The current page is updated first so its state is fresh before the close and Off checks.
		/// When the page turns Off it is cleared, but the next queued popup opens only on the
		/// following frame, through the else branch.
		/// </summary>
		public override void GameUpdate( UiTimeDelta timeDelta )
		{
			base.GameUpdate( timeDelta );
			
			if( m_currentPage != null )
			{
				m_currentPage.GameUpdate( timeDelta );
				if( m_close )
				{
					ClosePopup( null );
				}
				
				if( m_currentPage.State == UiPage.EState.eState_Off )
				{
					m_currentPage = null;
				}
			}
			else if( m_queue.Count > 0 )
			{
				// The head is removed even if OpenPopup finds no PopupPage for its id, so an
				// unmatched entry is dropped rather than retried.
				OpenPopup( m_queue[ 0 ], m_queue[ 0 ].TriggeredPage );
				m_queue.RemoveAt( 0 );
			}
		}

		#endregion

		#region Access Functions
		
		/// <summary>
		/// Preemption needs a strictly higher priority and a current page that is opening or on, so
		/// equal priorities wait their turn. The preempted data is re-added so it shows again
		/// later.
		/// </summary>
		public void Add( PopupData data, UiPage causingPage )
		{
			data.TriggeredPage = causingPage;
			m_queue.Add( data );
			
			if( m_currentPage != null )
			{
				if( m_currentPage.State == UiPage.EState.eState_On || 
					m_currentPage.State == UiPage.EState.eState_TransitionOn )
				{
					if( data.Priority > m_currentPage.GetPriority() )
					{
						// close current and push it back on queue
						m_queue.Add( m_currentPage.Data );
						ClosePopup( null );
					}
				}
			}
			
			//sort queue
			bool bSorted = false;
			// Bubble sort that swaps only when the left priority is lower, so equal priorities
			// keep insertion order. For example, [10, 5] plus 20 gives [10, 5, 20], then [10, 20,
			// 5] after the first pass, then [20, 10, 5]; a third pass makes no swaps and ends the
			// loop.
			while( bSorted == false )
			{
				bSorted = true;
				
				int count = m_queue.Count;
				for( int i = 0; i < count - 1; i++ )
				{
					if( m_queue[ i ].Priority < m_queue[ i + 1 ].Priority )
					{
						// swap
						PopupData temp	= m_queue[ i ];
						m_queue[ i ]		= m_queue[ i + 1 ];
						m_queue[ i + 1 ]	= temp;
						
						bSorted = false;
					}
				}
			}
			
			// After a preemption the closing page is still current, so the new popup opens later
			// from GameUpdate rather than here.
			if( m_currentPage == null )
			{
				if( m_queue.Count > 0 )
				{
					OpenPopup( m_queue[ 0 ], m_queue[ 0 ].TriggeredPage );
					m_queue.RemoveAt( 0 );
				}
			}
		}

		/// <summary>
		/// Closes only the current popup and leaves the queue untouched.
		/// </summary>
		public void Remove( UiPage causingPage = null )
		{
			ClosePopup( causingPage );
		}
		
		/// <summary>
		/// Acts on the current popup if its page id matches; otherwise it removes every queued
		/// entry with that id. It never does both, so queued matches survive when the current popup
		/// matched. The loop runs backwards so RemoveAt does not shift indices still to be visited.
		/// </summary>
		public void Remove( int pageId, UiPage causingPage )
		{
			bool bClosedCurrent = false;		
			if( m_currentPage != null && 
				m_currentPage.GetPageId() == pageId )
			{
				ClosePopup( causingPage );
				bClosedCurrent = true;
			}
			
			if( bClosedCurrent == false )
			{
				int length = m_queue.Count;
				for( int i = length - 1; i >= 0; i-- )
				{
					if( m_queue[ i ].PageId == pageId )
					{
						m_queue.RemoveAt( i );
					}
				}
			}
		}
		
		/// <summary>
		/// Same pattern as the page-id overload, matching on the trigger reference.
		/// </summary>
		public void Remove( PopupTrigger trigger, UiPage causingPage = null )
		{
			bool bClosedCurrent = false;		
			if( m_currentPage != null && 
				m_currentPage.Data.Trigger == trigger )
			{
				ClosePopup( causingPage );
				bClosedCurrent = true;
			}
			
			if( bClosedCurrent == false )
			{
				int length = m_queue.Count;
				for( int i = length - 1; i >= 0; i-- )
				{
					if( m_queue[ i ].Trigger == trigger )
					{
						m_queue.RemoveAt( i );
					}
				}
			}
		}

		/// <summary>
		/// Same pattern, matching on the error id.
		/// </summary>
		public void Remove( EErrorId errorId, UiPage causingPage = null )
		{
			bool bClosedCurrent = false;		
			if( m_currentPage != null && 
				m_currentPage.Data.ErrorId == errorId )
			{
				ClosePopup( causingPage );
				bClosedCurrent = true;
			}
			
			if( bClosedCurrent == false )
			{
				int length = m_queue.Count;
				for( int i = length - 1; i >= 0; i-- )
				{
					if( m_queue[ i ].ErrorId == errorId )
					{
						m_queue.RemoveAt( i );
					}
				}
			}
		}
		
		/// <summary>
		/// Same pattern, matching the data with the == comparison.
		/// </summary>
		public void Remove( PopupData data, UiPage causingPage = null )
		{
			bool bClosedCurrent = false;		
			if( m_currentPage != null && 
				m_currentPage.Data == data )
			{
				ClosePopup( causingPage );
				bClosedCurrent = true;
			}
			
			if( bClosedCurrent == false )
			{
				int length = m_queue.Count;
				for( int i = length - 1; i >= 0; i-- )
				{
					if( m_queue[ i ] == data )
					{
						m_queue.RemoveAt( i );
					}
				}
			}
		}

		/// <summary>
		/// Returns null when no popup is showing.
		/// </summary>
		public PopupPage Get()
		{
			return m_currentPage;
		}

		/// <summary>
		/// Indexes the priority-sorted queue, so 0 is the next popup to open. Any index past the
		/// end returns null.
		/// </summary>
		public PopupData GetQueue( int id )
		{
			if( id < m_queue.Count )
			{
				return m_queue[ id ];
			}
			
			return null;
		}
		
		#endregion

		#region Open / Close / Queries

		/// <summary>
		/// Does nothing while another page is current. The sequence is Open, then one zero-time
		/// GameUpdate, then Trigger with the data, so the page has ticked once before it receives
		/// its content.
		/// </summary>
		private void OpenPopup( PopupData data, UiPage causingPage )
		{
			if( m_currentPage == null )
			{				
				// get page
				UiPage page = GetPageById( data.PageId );
				PopupPage popup = page as PopupPage;
				if( popup != null )
				{
					popup.Open( causingPage );
					popup.GameUpdate( EngineUiModule.Instance().TimeDeltaZero );
					popup.Trigger( data );
					m_currentPage = popup;
					m_close = false;
				}
			}
		}

		/// <summary>
		/// Pages already transitioning off or off are left alone. This makes repeated calls from
		/// the Close flag idempotent.
		/// </summary>
		private void ClosePopup( UiPage causingPage )
		{
			if( m_currentPage != null )
			{
				if( m_currentPage.State == UiPage.EState.eState_TransitionOn ||
					m_currentPage.State == UiPage.EState.eState_On )
				{
					m_currentPage.Close( causingPage, false );
				}
			}
		}
		
		public bool IsPopupOpen()
		{
			return m_currentPage != null;
		}
		
		/// <summary>
		/// Stays true during the current page's close transition, because m_currentPage is cleared
		/// only at Off.
		/// </summary>
		public bool IsPopupOpenOrQueued()
		{
			return m_currentPage != null || m_queue.Count > 0;
		}
		
		/// <summary>
		/// True if the current popup or any queued entry uses this trigger reference.
		/// </summary>
		public bool IsPopupOpenOrQueued( PopupTrigger trigger )
		{
			bool bExists = false;
			if( m_currentPage != null && m_currentPage.Data.Trigger == trigger )
			{
				bExists = true;
			}
			
			if( bExists == false )
			{
				int count = m_queue.Count;
				for( int i = count - 1; i >= 0; i-- )
				{
					if( m_queue[ i ].Trigger == trigger )
					{
						bExists = true;
					}
				}
			}
			
			return bExists;
		}
		
		/// <summary>
		/// Same check as the trigger overload, matching the error id on the current popup and the
		/// queue.
		/// </summary>
		public bool IsPopupOpenOrQueued( EErrorId errorId )
		{
			bool bExists = false;
			if( m_currentPage != null && m_currentPage.Data.ErrorId == errorId )
			{
				bExists = true;
			}
			
			if( bExists == false )
			{
				int count = m_queue.Count;
				for( int i = count - 1; i >= 0; i-- )
				{
					if( m_queue[ i ].ErrorId == errorId )
					{
						bExists = true;
					}
				}
			}
			
			return bExists;
		}
		
		public int GetQueueCount()
		{
			return m_queue.Count;
		}
		
		#endregion
		
		#region Global Close Conditions

		/// <summary>
		/// Unlike ClosePopup, this closes the current page with true whatever its state.
		/// </summary>
		public void TriggerCloseAll()
		{
			// clear queue
			m_queue.Clear();
			
			// close current
			if( m_currentPage != null )
			{
				m_currentPage.Close( null, true );
			}
		}
		
		/// <summary>
		/// Keeps only queued entries with the given error id, and closes the current popup unless
		/// it has that id.
		/// </summary>
		public void TriggerCloseAllExcept(EErrorId errorId )
		{
			// clear queue
			int length = m_queue.Count;
			for( int i = length - 1; i >= 0; i-- )
			{
				if( m_queue[ i ].ErrorId != errorId )
				{
					m_queue.RemoveAt( i );
				}
			}
			
			// close current
			if( m_currentPage != null && 
				m_currentPage.Data.ErrorId != errorId )
			{
				m_currentPage.Close( null, true );
			}
		}
		
		/// <summary>
		/// Trigger-keyed version of the error-id overload above.
		/// </summary>
		public void TriggerCloseAllExcept(PopupTrigger trigger )
		{
			// clear queue
			int length = m_queue.Count;
			for( int i = length - 1; i >= 0; i-- )
			{
				if( m_queue[ i ].Trigger != trigger )
				{
					m_queue.RemoveAt( i );
				}
			}
			
			if( m_currentPage != null && 
				m_currentPage.Data.Trigger != trigger )
			{
				m_currentPage.Close( null, true );
			}
		}
		
		/// <summary>
		/// Removes every queued entry whose flags include CloseOnTransitionToGame, and closes the
		/// current page if its flags do.
		/// </summary>
		public void TriggerCloseOnTransitionToGame()
		{
			// clear queue
			int length = m_queue.Count;
			for( int i = length - 1; i >= 0; i-- )
			{
				if( ( m_queue[ i ].Flags & ( int ) EFlags.CloseOnTransitionToGame ) > 0 )
				{
					m_queue.RemoveAt( i );
				}
			}
			
			if( m_currentPage != null && 
				( m_currentPage.GetFlags() & ( int ) EFlags.CloseOnTransitionToGame ) > 0 )
			{
				m_currentPage.Close( null, true );
			}
		}
		
		/// <summary>
		/// Same filtering as above, using CloseOnTransitionFromGame.
		/// </summary>
		public void TriggerCloseOnTransitionFromGame()
		{
			// clear queue
			int length = m_queue.Count;
			for( int i = length - 1; i >= 0; i-- )
			{
				if( ( m_queue[ i ].Flags & ( int ) EFlags.CloseOnTransitionFromGame ) > 0 )
				{
					m_queue.RemoveAt( i );
				}
			}
			
			if( m_currentPage != null && 
				( m_currentPage.GetFlags() & ( int ) EFlags.CloseOnTransitionFromGame ) > 0 )
			{
				m_currentPage.Close( null, true );
			}
		}
		
		/// <summary>
		/// Same filtering as above, using CloseOnEnterPressStart.
		/// </summary>
		public void TriggerCloseOnEnterPressStart()
		{
			// clear queue
			int length = m_queue.Count;
			for( int i = length - 1; i >= 0; i-- )
			{
				if( ( m_queue[ i ].Flags & ( int ) EFlags.CloseOnEnterPressStart ) > 0 )
				{
					m_queue.RemoveAt( i );
				}
			}
			
			if( m_currentPage != null && 
				( m_currentPage.GetFlags() & ( int ) EFlags.CloseOnEnterPressStart ) > 0 )
			{
				m_currentPage.Close( null, true );
			}
		}
		
		#endregion

		#region Static Functions

		/// <summary>
		/// Ready requires both the singleton and the persistent loading group in the loaded state.
		/// </summary>
		public static bool IsReady()
		{
			return ( s_instance != null &&
					 EngineUiModule.Instance().AreGroupsInLoadState( UiLoadingGroup.ELoadGroup.Persistent, UiLoadingGroup.ELoadState.eLoaded ) );
		}
		
		/// <summary>
		/// When not ready, returns false and the data is not stored, so the caller has to trigger
		/// again later.
		/// </summary>
		public static bool Trigger( PopupData data, UiPage causingPage = null )
		{
			if( IsReady() == true )
			{
				s_instance.Add( data, causingPage );
				
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Wraps the trigger in fresh PopupData before queuing it.
		/// </summary>
		public static bool Trigger(PopupTrigger trigger, UiPage causingPage = null)
		{
			if (IsReady() == true)
			{
				PopupData data = new PopupData( trigger );
				s_instance.Add( data, causingPage );
				
				return true;
			}

			return false;
		}

		/// <summary>
		/// Works without an instance, but then returns data with only the priority, the id and the
		/// AllowInputFromAny flag, and no text. Text is translated here, while the Tag fields keep
		/// the raw keys.
		/// </summary>
		public static PopupData GetError( int priority, EErrorId id )
		{
			ErrorData	errorData		= null;
			if( s_instance != null )
			{
				for( int i = 0; i < s_instance.m_errorData.Length; ++i )
				{
					if( s_instance.m_errorData[i].m_id == id )
					{
						errorData = s_instance.m_errorData[i];
						break;
					}
				}
			}

			PopupData popData = new PopupData();
			popData.Priority = priority;
			popData.ErrorId = id;
			popData.Flags = (int) EFlags.AllowInputFromAny;
			if( errorData != null )
			{
				popData.TextTitle = errorData.m_title != null ? Localisation.GetTranslation( errorData.m_title ) : null;
				popData.TagTitle = errorData.m_title;
				popData.TextBody = errorData.m_body != null ? Localisation.GetTranslation( errorData.m_body ) : null;
				popData.TagBody = errorData.m_body;
			}

			return popData;
		}

		/// <summary>
		/// A button slot (0 or 1) is set only when its callback is non-null. Otherwise that slot's
		/// text and button are ignored. The return value is Trigger's, so it is false before the
		/// system is ready.
		/// </summary>
		public static bool TriggerError( int priority, EErrorId id, string prompt1Text = null, UiInput.EInputType prompt1Button = default( UiInput.EInputType ), Engine.UiCommon.SimpleCallback prompt1Callback = null, string prompt2Text = null, UiInput.EInputType prompt2Button = default( UiInput.EInputType ), Engine.UiCommon.SimpleCallback prompt2Callback = null )
		{
			PopupData data = GetError( priority, id );
			if( prompt1Callback != null )
			{
				data.SetButton( 0, prompt1Text, prompt1Button, prompt1Callback );
			}
			if( prompt2Callback != null )
			{
				data.SetButton( 1, prompt2Text, prompt2Button, prompt2Callback );
			}
			return Trigger( data, null );
		}

		public static void OnSimpleCancel()
		{
		}
		#endregion
	}
}
