/*
 * Final skirmish step. It swaps the On/Off images and prompt box with the panel state and clears
 * the selection when On. While updating, it launches the local match from LevelLoadingContext when
 * the lead persona presses A and no popup is open or queued.
 */
using Engine;
using Engine.UI;
using Player;
using UnityEngine;

namespace UI
{
	public class SkirmishPanelLaunch : SkirmishPanelBase
	{
		[ShowInUiEditor]
		public UiImage m_imageOff;
		[ShowInUiEditor]
		public UiImage m_imageOn;
		[ShowInUiEditor]
		public GameObject m_promptBox;

		public override void SetState(EState state, bool forward)
		{
			base.SetState(state, forward);

			m_imageOn._SetActive(m_state == EState.On);
			m_imageOff._SetActive(m_state != EState.On);

			// SetActive is called only when the wanted visibility differs from the current one.
			if (m_promptBox.activeSelf != (m_state == EState.On))
			{
				m_promptBox.SetActive(m_state == EState.On);
			}

			if (m_state == EState.On)
			{
				m_skirmishPage.SetActions("page_select");
				m_skirmishPage.SetSelected(null, false);
			}
		}

		public override void PanelUpdate()
		{
			PersonaManager personaManager = PersonaManager.Instance();

			Persona localPersona = personaManager.LocalLeadPersona;
			UiGamePad uiGamePad = localPersona.InputCollector.UiGamePad;
			if (PopupSystem.Instance().IsPopupOpenOrQueued() == false &&
				uiGamePad._GetButtonPressed(CommonGamePad.CommonButtons.BUTTON_A))
			{
				LevelLoadingContext.Instance().LaunchLocalContext();
				// Marks this A press as consumed after launching.
				uiGamePad.Consume = true;
			}
		}
	}
}
