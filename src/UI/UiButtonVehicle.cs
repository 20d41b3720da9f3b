/*
 * Vehicle-selection button that shows a vehicle's image, unlock progress and highlights for the
 * players pointing at it. While no selectable lists are set, it uses the base selection logic and
 * highlight group 0 in the lead persona's colour. Once SetSelectableList supplies each lobby
 * index's current and last selection, it routes each player's gamepad through the owning page and
 * counts the players on this button to choose one of four highlight groups. It then colours each
 * highlight slot by player. Optional wrapping makes directional navigation jump to the far end of
 * the row or column when there is no neighbour.
 */
using System;
using Engine;
using Engine.UI;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Gameplay;

namespace UI
{
	[Serializable]
	public class UiButtonVehicleExtendedArray : ExtendedArray<UiButtonVehicle>
	{
		/// <summary>
		/// Serialisable array of these buttons; the constructor only forwards the size.
		/// </summary>
		public UiButtonVehicleExtendedArray(int size):base(size)
		{
		}
	}
}

namespace UI
{	
	public class UiButtonVehicle : Engine.UI.UiButton
	{
		[ShowInUiEditor]
		public VehicleProperties m_vehicleProperties;
		[ShowInUiEditor]
		public Image m_buttonImage;
		[ShowInUiEditor]
		public Engine.UI.UiProgressBar m_progessBar;
		[ShowInUiEditor]
		public Engine.UI.UiImage m_panel;
		[ShowInUiEditor]
		public GameObject m_newBar;
		
		[Serializable]
		public class HighlightGroupFixedArray : FixedArray<UiButtonVehicleLocalHighlightGroup>
		{
			public HighlightGroupFixedArray(int size):base(size)
			{
			}
		}
		/// <summary>
		/// One group per number of players highlighting this button: group n-1 is used for n
		/// players.
		/// </summary>
		[ShowInUiEditor]
		public HighlightGroupFixedArray m_highlightGroups = new HighlightGroupFixedArray(4);
		
		[ShowInUiEditor]
		public Color m_panelColourDisabled = new Color();
		[ShowInUiEditor]
		public Color m_panelColourNormal = new Color();
		[ShowInUiEditor]
		public Color m_panelColourHighlighted = new Color();
		[ShowInUiEditor]
		public Color m_panelColourMultiple = new Color();
		
		/// <summary>
		/// Indexed by lobby index, so entry i is what player i currently has selected, while
		/// m_lastSelectableList holds their last selection. Both lists must be set for multi-player
		/// behaviour.
		/// </summary>
		Engine.UI.UiSelectable[] m_selectableList = null;
		Engine.UI.UiSelectable[] m_lastSelectableList = null;
		/// <summary>
		/// Set through SetSelectable and read only in single-player behaviour.
		/// </summary>
		bool m_selected = false;
		bool m_lastSelected = false;
		bool m_allowWrapping = false;
		
		public override void Awake()
		{
			base.Awake();
			if(m_vehicleProperties != null && m_buttonImage != null)
			{
				m_buttonImage.sprite = m_vehicleProperties.VehicleImage;
			}
		}
		
		/// <summary>
		/// In multi-player behaviour, only a player whose current selection is this button can
		/// move. One direction is handled per call, checked in the order down, up, left, right, and
		/// the page's SetSelected result decides whether the input is consumed.
		/// </summary>
		public override void _HandleInput(Persona persona)
		{
			if(persona != null)
			{
				if(m_selectableList == null || m_lastSelectableList == null)
				{
					base._HandleInput(persona);
				}
				else
				{
					int lobbyIndex = persona.GetDAO<DAOLobby>().LobbyIndex;
					// Lobby indices past the end of the list are ignored.
					if(lobbyIndex < m_selectableList.Length && m_selectableList[lobbyIndex] == this)
					{
						Engine.UiGamePad gamepad = persona.InputCollector.UiGamePad;
		
						if(gamepad._GetPressedDown())
						{
							gamepad.Consume = m_ownerPage.SetSelected(lobbyIndex, FindSelectableOnDown(), false);
						}
						else if(gamepad._GetPressedUp())
						{
							gamepad.Consume = m_ownerPage.SetSelected(lobbyIndex, FindSelectableOnUp(), false);
						}
						else if(gamepad._GetPressedLeft())
						{
							gamepad.Consume = m_ownerPage.SetSelected(lobbyIndex, FindSelectableOnLeft(), false);
						}
						else if(gamepad._GetPressedRight())
						{
							gamepad.Consume = m_ownerPage.SetSelected(lobbyIndex, FindSelectableOnRight(), false);
						}
					}
				}
			}
		}
		
		public override void _Update()
		{
			base._Update();

			if (GameStateManager.Instance().InFrontend == true)
			{
				m_progessBar.UpdateProgress();
			}

			if(m_selectableList == null || m_lastSelectableList == null)
			{
				// No multi-select, use the singleplayer stuff
				m_highlightGroups[0]._SetActive(m_selected || m_lastSelected);
				m_highlightGroups[1]._SetActive(false);
				m_highlightGroups[2]._SetActive(false);
				m_highlightGroups[3]._SetActive(false);

				if (m_selected || m_lastSelected)
				{
					Persona persona = PersonaManager.Instance().LocalLeadPersona;
					Color colour = persona.GetColorFromGameModeProperties();

					// The current selection and the last selection differ only in the final
					// SetColour argument, false for current and true for last.
					if(m_selected)
						m_highlightGroups[0].SetColour(0, colour, false);
					else if(m_lastSelected)
						m_highlightGroups[0].SetColour(0, colour, true);
				}
				
				if(m_state == Engine.UI.UiSelectable.SelectionState.Disabled)
					m_panel.color = m_panelColourDisabled;
				else if(m_state == Engine.UI.UiSelectable.SelectionState.Highlighted || m_state == Engine.UI.UiSelectable.SelectionState.Pressed)
					m_panel.color = m_panelColourHighlighted;
				else
					m_panel.color = m_panelColourNormal;
			}
			else
			{
				// Find how many people are highlighting this button
				int numPeopleHighlighting = 0;
				// Starts as the multiple colour and is replaced by the colour of each highlighting
				// player found, so it ends as the last one found.
				Color panelColour = m_panelColourMultiple;
				for(int i = 0; i < m_selectableList.Length; ++i)
				{
					// A player counts if this button is either their current or their last
					// selection. For example, player 0 here as current and player 2 here as last
					// gives a count of 2, which enables group 1.
					if(m_selectableList[i] == this || m_lastSelectableList[i] == this)
						numPeopleHighlighting++;
				}

				m_highlightGroups[0]._SetActive(numPeopleHighlighting == 1);
				m_highlightGroups[1]._SetActive(numPeopleHighlighting == 2);
				m_highlightGroups[2]._SetActive(numPeopleHighlighting == 3);
				m_highlightGroups[3]._SetActive(numPeopleHighlighting == 4);

				// Counts above the number of groups get no colouring.
				if(numPeopleHighlighting > 0 && numPeopleHighlighting <= m_highlightGroups.Length)
				{
					UiButtonVehicleLocalHighlightGroup highlightGroup = m_highlightGroups[numPeopleHighlighting - 1];

					if (highlightGroup != null)
					{
					
						// Update colours
						int activeHighlightIndex = 0;
						// Slots fill in lobby-index order, and the current selection is checked
						// before the last one, so each player fills at most one slot.
						for(int i = 0; i < m_selectableList.Length; ++i)
						{
							if(m_selectableList[i] == this)
							{
								Persona personaThatIsHighlighting = Player.PersonaManager.Instance().GetPersonaByLobbyIndex(i);
								if(personaThatIsHighlighting != null)
								{
									panelColour = personaThatIsHighlighting.GetColorFromGameModeProperties();
								}
								
								highlightGroup.SetColour(activeHighlightIndex, panelColour, false);
								activeHighlightIndex++;
							}
							else if(m_lastSelectableList[i] == this)
							{
								Persona personaThatIsHighlighting = Player.PersonaManager.Instance().GetPersonaByLobbyIndex(i);
								if(personaThatIsHighlighting != null)
								{
									panelColour = personaThatIsHighlighting.GetColorFromGameModeProperties();
								}
								
								highlightGroup.SetColour(activeHighlightIndex, panelColour, true);
								activeHighlightIndex++;
							}
						}
					}
				}
				if(m_state == Engine.UI.UiSelectable.SelectionState.Disabled)
				{
					m_panel.color = m_panelColourDisabled;
				}
				else if(m_state == Engine.UI.UiSelectable.SelectionState.Highlighted || m_state == Engine.UI.UiSelectable.SelectionState.Pressed)
				{	
					// With several players the shared multiple colour is used. With one player,
					// panelColour is that player's colour when their persona was found.
					if(numPeopleHighlighting > 1)
						m_panel.color = m_panelColourMultiple;
					else
						m_panel.color = panelColour;
				}
				else
				{
					m_panel.color = m_panelColourNormal;
				}
			}

			if(m_vehicleProperties != null && m_buttonImage != null)
			{
				// Disabled buttons show the vehicle's disabled image.
				if(m_state == Engine.UI.UiSelectable.SelectionState.Disabled)
				{
					m_buttonImage.sprite = m_vehicleProperties.VehicleDisabledImage;
				}
				else
				{
					m_buttonImage.sprite = m_vehicleProperties.VehicleImage;
				}
			}
		}
		
		/// <summary>
		/// In multi-player behaviour the state comes from the lists rather than from base focus.
		/// The button is disabled when not interactable, highlighted when any player's current
		/// selection is this button, and normal otherwise; last selections do not count. Nothing
		/// happens without an owner page.
		/// </summary>
		protected override void StateUpdate(bool instant = false)
		{
			if(m_selectableList == null || m_lastSelectableList == null)
			{
				base.StateUpdate(instant);
			}
			else
			{
				if(m_ownerPage != null)
				{
					if(interactable == false)
						m_state = Engine.UI.UiSelectable.SelectionState.Disabled;
					else
					{
						bool bSelecting = false;
						for(int i = 0; i < m_selectableList.Length; ++i)
						{
							if(m_selectableList[i] == this)
							{
								bSelecting = true;
								break;
							}
						}
						
						if(bSelecting)
							m_state = Engine.UI.UiSelectable.SelectionState.Highlighted;
						else
							m_state = Engine.UI.UiSelectable.SelectionState.Normal;
					}
					StateTrigger(m_state, instant);
				}
			}
		}
		
		/// <summary>
		/// With wrapping on, a base result equal to this means there is no left neighbour. The
		/// method then walks right with wrapping ignored until a button returns itself, which is
		/// the far right end. For example, in a row A B C, left from A yields C.
		/// </summary>
		public override Engine.UI.UiSelectable FindSelectableOnLeft(bool ignoreWrapping = false)
		{
			Engine.UI.UiSelectable ret = base.FindSelectableOnLeft();
			
			if(m_allowWrapping && ignoreWrapping == false)
			{
				if(ret == this)
				{
					Engine.UI.UiSelectable currentSelectable = this;
					// Passing true stops each step of the walk from wrapping on its own.
					Engine.UI.UiSelectable nextSelectable = FindSelectableOnRight(true);
					while(currentSelectable != nextSelectable)
					{
						currentSelectable = nextSelectable;
						nextSelectable = currentSelectable.FindSelectableOnRight(true);
					}
					ret = nextSelectable;
				}
			}
			
			return ret;
		}
		
		/// <summary>
		/// Mirror of FindSelectableOnLeft: with no right neighbour it walks left to the far left
		/// end.
		/// </summary>
		public override Engine.UI.UiSelectable FindSelectableOnRight(bool ignoreWrapping = false)
		{
			Engine.UI.UiSelectable ret = base.FindSelectableOnRight();
			
			if(m_allowWrapping && ignoreWrapping == false)
			{
				if(ret == this)
				{
					Engine.UI.UiSelectable currentSelectable = this;
					Engine.UI.UiSelectable nextSelectable = FindSelectableOnLeft(true);
					while(currentSelectable != nextSelectable)
					{
						currentSelectable = nextSelectable;
						nextSelectable = currentSelectable.FindSelectableOnLeft(true);
					}
					ret = nextSelectable;
				}
			}
			
			return ret;
		}
		
		/// <summary>
		/// Mirror of FindSelectableOnLeft: with no upper neighbour it walks down to the bottom end.
		/// </summary>
		public override Engine.UI.UiSelectable FindSelectableOnUp(bool ignoreWrapping = false)
		{
			Engine.UI.UiSelectable ret = base.FindSelectableOnUp();
			
			if(m_allowWrapping && ignoreWrapping == false)
			{
				if(ret == this)
				{
					Engine.UI.UiSelectable currentSelectable = this;
					Engine.UI.UiSelectable nextSelectable = FindSelectableOnDown(true);
					while(currentSelectable != nextSelectable)
					{
						currentSelectable = nextSelectable;
						nextSelectable = currentSelectable.FindSelectableOnDown(true);
					}
					ret = nextSelectable;
				}
			}
			
			return ret;
		}
		
		/// <summary>
		/// Mirror of FindSelectableOnLeft: with no lower neighbour it walks up to the top end.
		/// </summary>
		public override Engine.UI.UiSelectable FindSelectableOnDown(bool ignoreWrapping = false)
		{
			Engine.UI.UiSelectable ret = base.FindSelectableOnDown();
			
			if(m_allowWrapping && ignoreWrapping == false)
			{
				if(ret == this)
				{
					Engine.UI.UiSelectable currentSelectable = this;
					Engine.UI.UiSelectable nextSelectable = FindSelectableOnUp(true);
					while(currentSelectable != nextSelectable)
					{
						currentSelectable = nextSelectable;
						nextSelectable = currentSelectable.FindSelectableOnUp(true);
					}
					ret = nextSelectable;
				}
			}
			
			return ret;
		}
		
		public VehicleProperties GetVehicleProperties()
		{
			return m_vehicleProperties;
		}
		
		/// <summary>
		/// Stores the wrapping setting. In the frontend it also sets progress for the lead persona
		/// and shows the new bar according to isNew; outside the frontend both are hidden.
		/// </summary>
		public void Set(bool allowWrapping = false)
		{
			m_allowWrapping = allowWrapping;

			if (GameStateManager.Instance().InFrontend == true)
			{
				Persona persona = PersonaManager.Instance().LocalLeadPersona;
				if (persona != null)
				{
					DAOPlayerUnlocks playerUnlocks = persona.GetDAO<DAOPlayerUnlocks>();
					bool isNew = false;
					int numVehiclesOwned = playerUnlocks.ComputeNumberOfAvailableUnlocks(DAOPlayerUnlocks.CountingType.VehicleSpecificOwned, m_vehicleProperties, null, out isNew);
					int numVehicles = playerUnlocks.ComputeNumberOfAvailableUnlocks(DAOPlayerUnlocks.CountingType.VehicleSpecificTotal, m_vehicleProperties);
					// Owned over total unlocks for this vehicle; for example, 3 of 12 gives a
					// progress of 0.25.
					float progress = (float)numVehiclesOwned / numVehicles;
					m_progessBar.SetProgress(progress);
					// Toggled only when the state actually changes.
					if (m_newBar != null && m_newBar.activeSelf != isNew)
					{
						m_newBar.SetActive(isNew);
					}
				}
			}
			else
			{
				if (m_progessBar != null)
				{
					m_progessBar._SetActive(false);
				}

				if (m_newBar != null && m_newBar.activeSelf)
				{
					m_newBar.SetActive(false);
				}
			}
		}

		public void SetSelectable(bool selected, bool lastSelected)
		{
			m_selected = selected;
			m_lastSelected = lastSelected;
		}

		/// <summary>
		/// Passing null for either list returns the button to single-player behaviour.
		/// </summary>
		public void SetSelectableList(Engine.UI.UiSelectable[] selectableList, Engine.UI.UiSelectable[] lastSelectableList)
		{
			m_selectableList = selectableList;
			m_lastSelectableList = lastSelectableList;
		}
	}
}
