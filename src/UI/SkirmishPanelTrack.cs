/*
 * Lets the lead player cycle through tracks that suit the chosen game mode and records the choice
 * in LevelLoadingContext. BuildList runs on forward entry into On and makes a list that starts
 * with a random entry, followed by the matching level names. PanelUpdate steps m_currentId through
 * that list with up/down, wrapping at both ends, and SetData refreshes the title and thumbnail
 * every update. The arrow icons briefly show a pressed sprite through two countdown timers; the
 * two press sounds are created in Awake and released in OnDestroy.
 */
using System.Collections.Generic;
using System.Text;
using Gameplay;
using Engine;
using Engine.Audio;
using Engine.UI;
using Player;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class SkirmishPanelTrack : SkirmishPanelBase
	{
		[ShowInUiEditor]
		public UiImage m_imageTrack;
		[ShowInUiEditor]
		public UiImage m_imageIconDown;
		[ShowInUiEditor]
		public UiImage m_imageIconUp;
		[ShowInUiEditor]
		public GameObject m_imageSelector;
		[ShowInUiEditor]
		public UiButton m_buttonSelect;
		[ShowInUiEditor]
		public Sprite m_randomImage;

		[ShowInUiEditor]
		public Sprite m_directionUnselectedSprite;
		[ShowInUiEditor]
		public Sprite m_directionSelectedSprite;
		[ShowInUiEditor]
		public Sprite m_directionPressSprite;

		[ShowInUiEditor]
		public SoundEventDescription m_pressDownSoundEventDescription;
		[ShowInUiEditor]
		public SoundEventDescription m_pressUpSoundEventDescription;

		/// <summary>
		/// After BuildList, index 0 holds s_randomId and the other entries are level names.
		/// </summary>
		private List<string> m_listLevels = new List<string>();
		private StringBuilder m_stringBuilder = new StringBuilder(64);

		/// <summary>
		/// Index into m_listLevels, reset to 0 by BuildList.
		/// </summary>
		private int m_currentId;
		/// <summary>
		/// Seconds left to show the pressed sprite. Set to s_pressedLength on a press and reduced
		/// by the frame delta.
		/// </summary>
		private float m_upPressed;
		private float m_downPressed;
		private SoundEvent m_pressDownSoundEvent = null;
		private SoundEvent m_pressUpSoundEvent = null;

		/// <summary>
		/// Marks the random entry, and is also used as the title text key for it.
		/// </summary>
		private static readonly string s_randomId = "lng_random";
		private static readonly float s_pressedLength = 0.2f;

		public override void SetState(EState state, bool forward)
		{
			base.SetState(state, forward);

			// SetActive is called only when the wanted visibility actually changes.
			if (m_imageSelector.activeSelf != (m_state != EState.Off))
			{
				m_imageSelector.SetActive(m_state != EState.Off);
			}

			m_buttonSelect._SetActive(m_state != EState.Off);

			m_buttonSelect.interactable = m_state == EState.On;
			if (m_state == EState.On)
			{
				m_imageIconDown.sprite = m_directionSelectedSprite;
				m_imageIconUp.sprite = m_directionSelectedSprite;
			}
			else
			{
				m_imageIconDown.sprite = m_directionUnselectedSprite;
				m_imageIconUp.sprite = m_directionUnselectedSprite;
			}

			if (m_state == EState.Completed)
			{
				m_buttonSelect.SetStateOverride(m_skirmishPage.m_buttonOverrideColourImage, m_skirmishPage.m_buttonOverrideColourText);
			}
			else
			{
				// Outside Completed the override is removed, and an interactable select button is
				// forced to Highlighted.
				m_buttonSelect.UnsetStateOverride();
				// Restore as highlighted when state update
				if (m_buttonSelect.interactable)
				{
					m_buttonSelect.ForceState(UiSelectable.SelectionState.Highlighted);
				}
			}

			if (m_state == EState.On)
			{
				m_skirmishPage.SetActions();

				// Backward entry keeps the existing list and index, so the earlier pick stays
				// shown.
				if (forward)
				{
					BuildList();
				}
				m_skirmishPage.SetSelected(m_buttonSelect, false);

				SetData();
			}
		}
		// Called when loaded but before initialised
		public override void Awake()
		{
			base.Awake();

			// Sound events are created only for valid descriptions, and the null checks later skip
			// the missing ones.
			if (m_pressDownSoundEventDescription.IsValid())
			{
				m_pressDownSoundEvent = UiAudio.CreateUISoundEvent(m_pressDownSoundEventDescription);
			}

			if (m_pressUpSoundEventDescription.IsValid())
			{
				m_pressUpSoundEvent = UiAudio.CreateUISoundEvent(m_pressUpSoundEventDescription);
			}
		}

		public override void OnDestroy()
		{
			// Each sound event is unlinked and cleared before base teardown.
			if (m_pressUpSoundEvent != null)
			{
				m_pressUpSoundEvent.Unlink();
				m_pressUpSoundEvent = null;
			}
			if (m_pressDownSoundEvent != null)
			{
				m_pressDownSoundEvent.Unlink();
				m_pressDownSoundEvent = null;
			}

			base.OnDestroy();
		}

		public override void PanelUpdate()
		{
			// Pressed up or down .. change level
			PersonaManager personaManager = PersonaManager.Instance();

			Persona localPersona = personaManager.LocalLeadPersona;
			UiGamePad uiGamePad = localPersona.InputCollector.UiGamePad;
			if (uiGamePad._GetPressedUp())
			{
				// Up wraps past the end to 0: with 4 entries, index 3 becomes 0. Down from 0 wraps
				// to Count - 1.
				m_currentId++;
				if (m_currentId >= m_listLevels.Count)
				{
					m_currentId = 0;
				}
				m_upPressed = s_pressedLength;

				if (m_pressUpSoundEvent != null)
				{
					m_pressUpSoundEvent.Play();
				}
			}
			else if (uiGamePad._GetPressedDown())
			{
				m_currentId--;
				if (m_currentId < 0)
				{
					m_currentId = m_listLevels.Count - 1;
				}
				m_downPressed = s_pressedLength;

				if (m_pressDownSoundEvent != null)
				{
					m_pressDownSoundEvent.Play();
				}
			}

			// Runs every update, even without input, so the title and thumbnail always follow
			// m_currentId.
			SetData();

			// Each timer counts down and is clamped at zero. For example, 0.2 seconds at 60 frames
			// per second shows the pressed sprite for about 12 frames.
			float dt = Time.deltaTime;
			m_upPressed -= dt;
			if (m_upPressed <= 0.0f)
			{
				m_imageIconUp.sprite = m_directionSelectedSprite;
				m_upPressed = 0.0f;
			}
			else
			{
				m_imageIconUp.sprite = m_directionPressSprite;
			}

			m_downPressed -= dt;
			if (m_downPressed <= 0.0f)
			{
				m_imageIconDown.sprite = m_directionSelectedSprite;
				m_downPressed = 0.0f;
			}
			else
			{
				m_imageIconDown.sprite = m_directionPressSprite;
			}
		}

		// PRIVATE

		private void BuildList()
		{
			m_listLevels.Clear();
			m_currentId = 0;
			m_listLevels.Add(s_randomId);

			LevelManager levelManager = LevelManager.Instance();
			int count = levelManager.GetLevelCount();
			ELevelType compatibleLevelType = GameMode.GetCompatibleLevelType(LevelLoadingContext.Instance().GameMode);
			for (int loop = 0; loop < count; ++loop)
			{
				bool correctLevelType = false;
				LevelPropertiesBase properties = levelManager.GetLevelPropertiesAt(loop);
				// Only LevelProperties entries are checked. A level is kept when its type matches
				// the mode's compatible type and AvailableInMaster is set.
				if ((properties != null) && (properties is LevelProperties))
				{
					LevelProperties levelProperties = properties as LevelProperties;
					if ((null != levelProperties) &&
						(levelProperties.LevelType == compatibleLevelType) &&
						(levelProperties.AvailableInMaster)) // Only include levels on the local-skirmish list, but also add an additional check 
															 // incase somehow a level got onto the list but doesn't have the correct game type associated.
					{
						correctLevelType = true;
					}
				}

				if (correctLevelType)
				{
					string name = levelManager.GetLevelAt(loop).name;
					m_listLevels.Add(name);
				}
			}
		}

		private void SetData()
		{
			if (m_listLevels.Count > 0)
			{
				if (m_listLevels[m_currentId] == s_randomId)
				{
					m_imageTrack.sprite = m_randomImage;
					m_buttonSelect.SetTitleText(m_listLevels[m_currentId]);
				}
				else
				{
					m_stringBuilder.Length = 0;
					// The title key is "lng_" plus the level name. The thumbnail changes only when
					// the lookup returns LevelProperties; otherwise the previous sprite remains.
					m_stringBuilder.AppendFormat("lng_{0}", m_listLevels[m_currentId]);
					m_buttonSelect.SetTitleText(m_stringBuilder.ToString());

					LevelManager levelManager = LevelManager.Instance();
					LevelProperties assetData = levelManager.GetPropertiesByLevelName(m_listLevels[m_currentId]) as LevelProperties;
					if (assetData != null)
					{
						m_imageTrack.sprite = assetData.ThumbnailImage;
					}
				}
			}
		}

		public override void OnPressed() 
		{
			// The random entry only sets the flag, and LevelName keeps whatever value it had.
			if (m_listLevels[m_currentId] == s_randomId)
			{
				LevelLoadingContext.Instance().LevelIsRandom = true;
			}
			else
			{
				LevelLoadingContext.Instance().LevelIsRandom = false;
				LevelLoadingContext.Instance().LevelName = m_listLevels[m_currentId];
			}
		}
	}
}
