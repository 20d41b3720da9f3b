/*
 * Builds a list of up to four option toggles for the skirmish page, chosen by the current game
 * mode, and copies the chosen values into LevelLoadingContext on press. PanelInit wires the
 * toggles into m_optionControl and fills the value lists. SetState resets the slot map, lets the
 * Add helpers claim slots in call order, hides the unused slots and picks a selection.
 * m_optionTypeId is the shared record of which option each slot holds, and OnPressed reads it to
 * know where each toggle's current value goes.
 */
using System;
using Engine;
using Engine.UI;
using Player;
using UnityEngine;
using Gameplay;

namespace UI
{
	public class SkirmishPanelOptions : SkirmishPanelBase
	{
		/// <summary>
		/// None marks an empty slot. Every other value tells OnPressed which LevelLoadingContext
		/// field a slot's value is written to.
		/// </summary>
		public enum EOptionType
		{
			None = -1,
			Ai,				// AI enabled
			Lap,			// Laps
			Time,			// Time Limit
			Score,			// Score Limit
			Team,			// Team enabled
			CarSelection,	// Car Selection
		}

		[ShowInUiEditor]
		public UiToggle m_toggleOption1;
		[ShowInUiEditor]
		public UiToggle m_toggleOption2;
		[ShowInUiEditor]
		public UiToggle m_toggleOption3;
		[ShowInUiEditor]
		public UiToggle m_toggleOption4;
		[ShowInUiEditor]
		public GameObject m_promptBox;

		/// <summary>
		/// Value lists handed to toggles through SetDataSource. Each entry pairs a display label
		/// with the integer that OnPressed writes out.
		/// </summary>
		protected Engine.Collections.ObservableList<object> m_toggleDataAi = new Engine.Collections.ObservableList<object>();
		protected Engine.Collections.ObservableList<object> m_toggleDataLap = new Engine.Collections.ObservableList<object>();
		protected Engine.Collections.ObservableList<object> m_toggleDataTime = new Engine.Collections.ObservableList<object>();
		protected Engine.Collections.ObservableList<object> m_toggleDataScore = new Engine.Collections.ObservableList<object>();
		protected Engine.Collections.ObservableList<object> m_toggleDataTeam = new Engine.Collections.ObservableList<object>();
		protected Engine.Collections.ObservableList<object> m_toggleDataCarSelection = new Engine.Collections.ObservableList<object>();

		/// <summary>
		/// Parallel to m_optionControl: entry i says which option toggle i currently shows.
		/// </summary>
		private EOptionType[] m_optionTypeId = new EOptionType[c_maxOptions];
		private UiToggle[] m_optionControl = new UiToggle[c_maxOptions];
		private UiSelectable m_lastSelected;

		/// <summary>
		/// Static readonly, so it is set before the instance field initializers above size both
		/// arrays to four.
		/// </summary>
		private static readonly int c_maxOptions = 4;

		public override void PanelInit()
		{
			base.PanelInit();

			// This order fixes the slot numbering that the Add helpers fill from 0 upward.
			m_optionControl[0] = m_toggleOption1;
			m_optionControl[1] = m_toggleOption2;
			m_optionControl[2] = m_toggleOption3;
			m_optionControl[3] = m_toggleOption4;

			m_toggleDataAi.Clear();
			// Off stores 0 and On stores 1. For AI, OnPressed treats any value of 1 or more as
			// enabled.
			m_toggleDataAi.Add(new UiToggleDataInt(Localisation.GetTranslation("lng_off"), 0));
			m_toggleDataAi.Add(new UiToggleDataInt(Localisation.GetTranslation("lng_on"), 1));

			m_toggleDataTeam.Clear();
			m_toggleDataTeam.Add(new UiToggleDataInt(Localisation.GetTranslation("lng_off"), 0));
			m_toggleDataTeam.Add(new UiToggleDataInt(Localisation.GetTranslation("lng_on"), 1));

			m_toggleDataLap.Clear();
			m_toggleDataLap.Add(new UiToggleDataInt("3", 3));
			m_toggleDataLap.Add(new UiToggleDataInt("5", 5));
			m_toggleDataLap.Add(new UiToggleDataInt("7", 7));
			m_toggleDataLap.Add(new UiToggleDataInt("9", 9));
			m_toggleDataLap.Add(new UiToggleDataInt("15", 15));

			m_toggleDataScore.Clear();
			m_toggleDataScore.Add(new UiToggleDataInt("5", 5));
			m_toggleDataScore.Add(new UiToggleDataInt("10", 10));
			m_toggleDataScore.Add(new UiToggleDataInt("15", 15));
			m_toggleDataScore.Add(new UiToggleDataInt("25", 25));
			m_toggleDataScore.Add(new UiToggleDataInt("100", 100));

			m_toggleDataTime.Clear();
			// Values are in seconds: "2m" stores 120 and "60m" stores 3600.
			m_toggleDataTime.Add(new UiToggleDataInt("2m", 120));
			m_toggleDataTime.Add(new UiToggleDataInt("3m", 180));
			m_toggleDataTime.Add(new UiToggleDataInt("5m", 300));
			m_toggleDataTime.Add(new UiToggleDataInt("10m", 600));
			m_toggleDataTime.Add(new UiToggleDataInt("60m", 3600));

			m_toggleDataCarSelection.Clear();
			// The enum is stored as an int, and OnPressed casts it back to ECarSelection.
			m_toggleDataCarSelection.Add(new UiToggleDataInt(Localisation.GetTranslation("lng_car_selection_random"), (int)ECarSelection.Random));
			m_toggleDataCarSelection.Add(new UiToggleDataInt(Localisation.GetTranslation("lng_car_selection_free"), (int)ECarSelection.Free));
		}

		public override void SetState(EState state, bool forward)
		{
			base.SetState(state, forward);

			if (m_promptBox.activeSelf != (m_state == EState.On))
			{
				m_promptBox.SetActive(m_state == EState.On);
			}

			// Completed keeps the slot map so the filled toggles stay in place while tinted. Any
			// other state resets every slot to None before refilling.
			if (m_state != EState.Completed)
			{
				for (int loop = 0; loop < c_maxOptions; ++loop)
				{
					m_optionTypeId[loop] = EOptionType.None;
				}
			}

			if (m_state == EState.On)
			{
				int currentId = 0;

				// Slots are filled in call order. For example, LocalDeathmatch fills slots 0-3
				// with Ai, Score, Time and CarSelection, while Elimination fills only slot 0 and
				// leaves slots 1-3 as None to be hidden below.
				switch (LevelLoadingContext.Instance().GameMode)
				{
					case EGameMode.Elimination:
						AddAi(ref currentId, forward);
						break;
					case EGameMode.LocalDeathmatch:
						AddAi(ref currentId, forward);
						AddScore(ref currentId, forward);
						AddTime(ref currentId, forward);
						AddCarSelection(ref currentId, forward);
						break;
					case EGameMode.Race:
						AddAi(ref currentId, forward);
						AddLap(ref currentId, forward);
						break;
					default:
						break;
				}
			}

			// Empty slots are hidden and made non-interactable. Used, interactable slots are reset
			// to the Normal visual state.
			for (int loop = 0; loop < c_maxOptions; ++loop)
			{
				if (m_optionTypeId[loop] == EOptionType.None)
				{
					m_optionControl[loop]._SetActive(false);
					m_optionControl[loop].interactable = false;
				}
				else
				{
					// Cover the case were an slot was not used last time.
					if (m_optionControl[loop].interactable)
					{
						m_optionControl[loop].ForceState(UiSelectable.SelectionState.Normal);
					}
				}
			}

			if (m_state == EState.On)
			{
				UiToggle control = null;

				// The first visible, interactable toggle becomes the default selection. It stays
				// null if none qualifies, for example Elimination with a locked AI toggle.
				for (int loop = 0; loop < c_maxOptions; ++loop)
				{
					if (m_optionControl[loop].isActiveAndEnabled && m_optionControl[loop].IsInteractable())
					{
						control = m_optionControl[loop];
						break;
					}
				}

				if (forward)
				{
					// With nothing selectable, the page gets "page_select" actions instead of the
					// defaults, and PanelUpdate's A handling with a null CurrentSelectable moves
					// on.
					if (control == null)
					{
						m_skirmishPage.SetActions("page_select");
					}
					else
					{
						m_skirmishPage.SetActions();
					}
					m_skirmishPage.SetSelected(control, false);
				}
				else
				{
					m_skirmishPage.SetSelected(m_lastSelected, false);
				}
			}

			if (m_state == EState.Completed)
			{
				for (int loop = 0; loop < c_maxOptions; ++loop)
				{
					// Completed applies the page override colours to all four toggles, including
					// hidden ones, and locks them.
					m_optionControl[loop].SetStateOverride(m_skirmishPage.m_buttonOverrideColourImage, m_skirmishPage.m_buttonOverrideColourText);
					m_optionControl[loop].interactable = false;
				}
			}
			else
			{
				for (int loop = 0; loop < c_maxOptions; ++loop)
				{
					m_optionControl[loop].UnsetStateOverride();
				}
			}
		}

		public override void PanelUpdate()
		{
			PersonaManager personaManager = PersonaManager.Instance();
			
			Persona localPersona = personaManager.LocalLeadPersona;
			UiGamePad uiGamePad = localPersona.InputCollector.UiGamePad;

			// X opens mutators whenever the panel updates. A advances only when nothing is
			// selected, and that press is then consumed.
			if (uiGamePad._GetButtonPressed(CommonGamePad.CommonButtons.BUTTON_X))
			{
				m_skirmishPage.OnOpenMutators();
			}
			if (m_skirmishPage.CurrentSelectable == null &&
				uiGamePad._GetButtonPressed(CommonGamePad.CommonButtons.BUTTON_A))
			{
				m_skirmishPage.OnSetOptions();
				uiGamePad.Consume = true;
			}
		}
		
		public override void OnPressed()
		{
			// Kept so that coming back to this panel reselects the same toggle.
			m_lastSelected = m_skirmishPage.CurrentSelectable;

			for (int loop = 0; loop < c_maxOptions; ++loop)
			{
				// Only slots with a non-None type write anything. Each value is read from the
				// toggle's current UiToggleDataInt.
				switch (m_optionTypeId[loop])
				{
					case EOptionType.Ai:
						UiToggleDataInt boolVal = m_optionControl[loop].CurrentObject as UiToggleDataInt;
						// AI is enabled when the stored value is 1 (On) and disabled when it is 0
						// (Off).
						LevelLoadingContext.Instance().HasAi = (boolVal.m_value >= 1);
						break;
					case EOptionType.Lap:
						UiToggleDataInt lapVal = m_optionControl[loop].CurrentObject as UiToggleDataInt;
						LevelLoadingContext.Instance().LapLimit = lapVal.m_value;
						break;
					case EOptionType.Score:
						UiToggleDataInt scoreVal = m_optionControl[loop].CurrentObject as UiToggleDataInt;
						LevelLoadingContext.Instance().PointsLimit = scoreVal.m_value;
						break;
					case EOptionType.Time:
						UiToggleDataInt timeVal = m_optionControl[loop].CurrentObject as UiToggleDataInt;
						LevelLoadingContext.Instance().TimeLimit = timeVal.m_value;
						break;
					case EOptionType.CarSelection:
						UiToggleDataInt modeVal = m_optionControl[loop].CurrentObject as UiToggleDataInt;
						LevelLoadingContext.Instance().CarSelection = (ECarSelection)modeVal.m_value;
						break;
					default:
						break;
				}
			}
		}

		// PRIVATE

		private void AddAi(ref int currentId, bool forward)
		{
			// The guard caps the claimed slots at four, and currentId moves on only when a slot is
			// taken.
			if (currentId < c_maxOptions)
			{
				GameLobbyGroup lobby = PersonaManager.Instance().GameLobby;
				m_optionTypeId[currentId] = EOptionType.Ai;
				m_optionControl[currentId]._SetActive(m_state != EState.Off);
				// Forward entry reapplies the title, data source and default. Backward entry keeps
				// the player's earlier choice.
				if (forward)
				{
					m_optionControl[currentId].SetTitleText("lng_ai");
					m_optionControl[currentId].SetDataSource(m_toggleDataAi);
					// The default is Off with four or more lobby members and On otherwise.
					if (lobby.MemberCount >= 4)
					{
						m_optionControl[currentId].CurrentIndex = 0;
					}
					else
					{
						m_optionControl[currentId].CurrentIndex = 1;	// Default On
					}
				}
				// Editable only with two or three members. One member (locked On) or four members
				// (locked Off) also get the Disabled visual.
				m_optionControl[currentId].interactable = lobby.MemberCount > 1 && lobby.MemberCount < 4;
				if (m_optionControl[currentId].interactable == false)
				{
					m_optionControl[currentId].ForceState(UiSelectable.SelectionState.Disabled);
				}
				currentId++;
			}
		}

		/// <summary>
		/// Default is the first entry, a score limit of 5.
		/// </summary>
		private void AddScore(ref int currentId, bool forward)
		{
			if (currentId < c_maxOptions)
			{
				m_optionTypeId[currentId] = EOptionType.Score;
				m_optionControl[currentId]._SetActive(m_state != EState.Off);
				if (forward)
				{
					m_optionControl[currentId].SetTitleText("lng_score_limit");
					m_optionControl[currentId].SetDataSource(m_toggleDataScore);
					m_optionControl[currentId].CurrentIndex = 0;
				}
				m_optionControl[currentId].interactable = true; ;
				currentId++;
			}
		}

		/// <summary>
		/// Default is the first entry, 120 seconds.
		/// </summary>
		private void AddTime(ref int currentId, bool forward)
		{
			if (currentId < c_maxOptions)
			{
				m_optionTypeId[currentId] = EOptionType.Time;
				m_optionControl[currentId]._SetActive(m_state != EState.Off);
				if (forward)
				{
					m_optionControl[currentId].SetTitleText("lng_time_limit");
					m_optionControl[currentId].SetDataSource(m_toggleDataTime);
					m_optionControl[currentId].CurrentIndex = 0;
				}
				m_optionControl[currentId].interactable = true; ;
				currentId++;
			}
		}

		/// <summary>
		/// Default is the first entry, 3 laps.
		/// </summary>
		private void AddLap(ref int currentId, bool forward)
		{
			if (currentId < c_maxOptions)
			{
				m_optionTypeId[1] = EOptionType.Lap;
				m_optionControl[currentId]._SetActive(m_state != EState.Off);
				if (forward)
				{
					m_optionControl[currentId].SetTitleText("lng_lap_limit");
					m_optionControl[currentId].SetDataSource(m_toggleDataLap);
					m_optionControl[currentId].CurrentIndex = 0;
				}
				m_optionControl[currentId].interactable = true; ;
				currentId++;
			}
		}

		/// <summary>
		/// Default is the first entry, Random car selection.
		/// </summary>
		private void AddCarSelection(ref int currentId, bool forward)
		{
			if (currentId < c_maxOptions)
			{
				m_optionTypeId[currentId] = EOptionType.CarSelection;
				m_optionControl[currentId]._SetActive(m_state != EState.Off);
				if (forward)
				{
					m_optionControl[currentId].SetTitleText("lng_car_selection");
					m_optionControl[currentId].SetDataSource(m_toggleDataCarSelection);
					m_optionControl[currentId].CurrentIndex = 0;
				}
				m_optionControl[currentId].interactable = true; ;
				currentId++;
			}
		}
	}
}
