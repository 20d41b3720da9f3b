/*
 * Runs the tutorial battle level flow. It registers the battle-specific Init, Intro and Playing
 * states plus the common Finishing and Outro states. It also initialises the Battle and
 * TutorialBattle subsystem groups and subscribes to game design events so it can count the local
 * lead's vehicle kills during Playing. Tutorial zones register themselves into a list kept sorted
 * by spawn order. Only the first zone is activated explicitly, and each reached zone activates the
 * next, while a last-visited index tracks progress for the counting queries.
 */
using System.Collections.Generic;
using GameDesign;
using Engine;

namespace Gameplay
{
	public class LevelFlowTutorialBattle : LevelFlow
	{
		public enum EUiNotificationTutorialBattleExtension
		{
			FinalLap = 1,
			BattleExplanation,
			AbilitiesActivated,
			AbilitiesOverview,
			MegaPrompt,
			QuitOrContinue,
			PlayForFun,
		}

		public LevelFlowTutorialBattle (LevelFlowSystem system)
			: base (system)
		{
			GameModeProperties properties = GameModeSpecificProperties.GetCurrentGameModeProperties ();
			m_battleProperties = properties as GameModeTutorialBattleProperties;
		}

		public GameModeTutorialBattleProperties BattleProperties { get { return m_battleProperties; } }

		public int GetAiKilledCount ()
		{
			return m_aiKills;
		}
		/// <summary>
		/// A kill is counted only while the flow is in Playing, only when the killed object is a
		/// vehicle, and only when the kill's owner is the local lead.
		/// </summary>
		private void OnGDEvent (ref GDEventData eventData)
		{
			if (CurrentState == ELevelFlowState.Playing)
			{
				if (eventData.Type == GDEventType.Kill)
				{
					if (eventData.Context.CurrentObject is GDVehicleObject)
					{
						GDEntrantObject source = eventData.Context.Owner;
						if (source != null && source.Persona.IsLocalLead)
						{
							m_aiKills++;
						}
					}
				}
			}

		}


		/// <summary>
		/// Keeps m_battleZones sorted by ascending SpawnOrder. Each registered zone starts inactive
		/// and waits for ActiveFirstBattleZone or OnBattleZoneReached to activate it.
		/// </summary>
		public void RegisterContraptionBattleZone (GDContraptionTutorialZone battleZone)
		{
			GDContext context = battleZone.Context;
			battleZone.SetStatus (GDObjectStatus.Inactive, ref context); // all zones set inactive by default

			int spawnOrder = battleZone.SpawnOrder;
			int i = 0;
			int battleZoneCount = m_battleZones.Count;
			for ( ;i < battleZoneCount; ++i )
			{
				GDContraptionTutorialZone inGameBattleZone = m_battleZones[i];
				// The zone is inserted before the first zone whose order is greater or equal.
				// Example: with orders [1, 3, 3], inserting a 3 lands at index 1, ahead of the
				// existing 3s.
				if (spawnOrder <= inGameBattleZone.SpawnOrder)
				{
					// insert our zone in the list right after the first 
					// battleZone's order lower than or equal to our battleZone's spawnOrder
					m_battleZones.Insert(i,battleZone);
					break;
				}
			}
			// our battleZone is the last one in the list
			if (i >= battleZoneCount)
			{
				m_battleZones.Add (battleZone);
			}
		}

		/// <summary>
		/// Only the first matching entry is removed. The break matters because RemoveAt shifts
		/// later items while the cached count stays the same.
		/// </summary>
		public void UnregisterContraptionBattleZone (GDContraptionTutorialZone battleZone)
		{
			for (int iZone = 0, battleZoneCount = m_battleZones.Count; iZone < battleZoneCount; ++iZone)
			{
				if (battleZone == m_battleZones[iZone])
				{
					m_battleZones.RemoveAt (iZone);
					break;
				}
			}
		}

		public int GetBattleZoneCount ()
		{
			return m_battleZones.Count;
		}
		/// <summary>
		/// m_lastVisitedZoneIndex starts at -1, so this returns 0 before any zone has been reached.
		/// </summary>
		public int GetVisitedBattleZoneCount ()
		{
			return m_lastVisitedZoneIndex+1;
		}

		public void ActiveFirstBattleZone ()
		{
			if (m_battleZones.Count > 0)
			{
				GDContext context = m_battleZones[0].Context;
				m_battleZones[0].SetStatus (GDObjectStatus.Active, ref context);
			}
		}
		/// <summary>
		/// With no registered zones this returns true at once, since 0 &gt;= 0.
		/// </summary>
		public bool AllBattleZonesVisited ()
		{
			int toVisitCount = m_battleZones.Count;
			return (m_lastVisitedZoneIndex+1 >= toVisitCount);
		}

		public void OnBattleZoneReached (GDContraptionTutorialZone zoneReached)
		{
			int i = 0;
			int count = m_battleZones.Count;

			// The loop only advances i. If zoneReached is not in the list, i ends at count.
			for (;i < count && m_battleZones[i] != zoneReached;++i)
			{
				// do nothing
			}
			// When the zone was not found this becomes count, so AllBattleZonesVisited returns
			// true and no further zone is activated.
			m_lastVisitedZoneIndex = i;

			// Activate the next battle zone
			int iNextZone = i+1;
			if (iNextZone < count)
			{
				GDContext context = m_battleZones[iNextZone].Context;
				m_battleZones[iNextZone].SetStatus (GDObjectStatus.Active, ref context);
			}
			else
			{
				// it was the last visited battle zone, pfew ! ;-)
			}

		}

		public override PlayerFlow CreatePlayerFlow (GDPlayerFlowComponent component)
		{
			return new PlayerFlowTutorialBattle (component);
		}	

		/// <summary>
		/// The event handler is attached here and detached in OnDestroy. Kill counting therefore
		/// only happens between the two calls.
		/// </summary>
		public override void Initialise ()
		{
			base.Initialise ();
			GameSubsystemManager.Instance ().InitGroup (GameSubsystemGroup.Battle);
			GameSubsystemManager.Instance ().InitGroup (GameSubsystemGroup.TutorialBattle);

			GDEventSystem eventSystem = GDEventSystem.Instance ();
			if (eventSystem != null)
			{
				eventSystem.OnGDEvent += OnGDEvent;
			}
		}

		public override void OnDestroy ()
		{
			GDEventSystem eventSystem = GDEventSystem.Instance ();
			if (eventSystem != null)
			{
				eventSystem.OnGDEvent -= OnGDEvent;
			}

			// Groups are destroyed in the reverse order of their initialisation in Initialise.
			GameSubsystemManager.Instance ().DestroyGroup (GameSubsystemGroup.TutorialBattle);
			GameSubsystemManager.Instance ().DestroyGroup (GameSubsystemGroup.Battle);
			base.OnDestroy ();
		}
		protected override void RegisterLevelFlowStates ()
		{
			RegisterState (ELevelFlowState.Init, new LevelFlowStateTutorialBattleInit (this));
			IntroSequencePropertiesEntry introSequenceEntry = GameAssetSystem.GetAsset<Gameplay.IntroSequenceProperties> ().TutorialBattle;
			RegisterState (ELevelFlowState.Intro, new LevelFlowStateTutorialBattleIntro (this, introSequenceEntry));
			RegisterState (ELevelFlowState.Playing, new LevelFlowStateTutorialBattlePlaying (this));
			RegisterState (ELevelFlowState.Finishing, new LevelFlowStateCommonFinishing (this));
			RegisterState (ELevelFlowState.Outro, new LevelFlowStateCommonOutro (this));
		}

		public override EStartSequenceLights GetCountdownState ()
		{
			// Hide countdown lights
			return EStartSequenceLights.Hidden;
		}

		/// <summary>
		/// Entering Intro installs the main playing camera and, if available, the local lead's
		/// post-process on GameCamera0. Playing and Outro keep that setup, and every other state
		/// falls back to the base behaviour.
		/// </summary>
		protected override void UpdateCameraForStateChange (ELevelFlowState previousState, ELevelFlowState newState)
		{
			switch (newState)
			{
			case ELevelFlowState.Intro:
			{
				CameraLogic cameraLogic = SelectMainPlayingCamera ();
				CameraManager cameraManager = CameraManager.Instance ();
				cameraManager.SetCameraLogic (CameraID.GameCamera0, cameraLogic);

				Engine.Graphics.PostProcessLogic ppl = SelectLocalLeadPostProcessLogic ();
				if (ppl != null)
				{
					cameraManager.SetPostProcessLogic (CameraID.GameCamera0, ppl);
				}
			}
			break;

			case ELevelFlowState.Playing:
			case ELevelFlowState.Outro:
				break;

			default:
				base.UpdateCameraForStateChange (previousState, newState);
				break;
			}
		}

		protected override void UpdateCameraForState (ELevelFlowState state)
		{
		}

		private GameModeTutorialBattleProperties m_battleProperties;
		private int m_aiKills;
		private const int c_maxBattleZones = 5;
		private List<GDContraptionTutorialZone> m_battleZones = new List<GDContraptionTutorialZone> (3);
		private int m_lastVisitedZoneIndex = -1;
	}
}
