/*
 * Drives a voice-chat indicator that lists up to six lobby members who sent voice data within the
 * last m_disappearDuration seconds, and fades the whole panel in and out. CustomUpdate works only
 * between Initilise and Shutdown. Each update drops slots whose member left the lobby and keeps
 * the local lead persona in slot 0 while packing the others downward. It then adds or removes
 * members by how recently their voice data arrived, hides unused backgrounds and steps a
 * four-state fade.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Engine.UI;

namespace UI
{
	public class VoipIndicator : UiControl
	{
		/// <summary>
		/// Sets the size of the slot array and the default sizes of the name and background arrays.
		/// </summary>
		private const int c_maxVoipPersonae = 6;
		private enum EState
		{
			Off,
			TransitionOn,
			On,
			TransitionOff
		}

		[SerializeField] protected UiCanvas m_canvas;
		[SerializeField] protected UiAlphaScale m_alphaScalar;

		[SerializeField] protected UITextArray m_memberNames = new UITextArray(c_maxVoipPersonae);

		// Pop up animation durations
		[SerializeField] protected float m_transitionDuration = 0.2f;
		[SerializeField] protected float m_disappearDuration = 1f;

		[SerializeField] protected Engine.GameObjectArray m_memberBackgrounds = new Engine.GameObjectArray(c_maxVoipPersonae);

		// Private
		private bool m_initialised = false;
		private EState m_animState = EState.Off;
		private float m_animTimer = 0;
		/// <summary>
		/// Platform ids of the members shown, by slot, with null marking a free slot; slot i pairs
		/// with m_memberNames[i] and m_memberBackgrounds[i].
		/// </summary>
		private Player.PlatformID[] m_availableSlots = new Player.PlatformID[c_maxVoipPersonae];

		public VoipIndicator()
		{

		}

		/// <summary>
		/// With a canvas, showing and hiding moves the canvas between the OSD and hidden-objects
		/// layers instead of toggling the GameObject; the layer is written only when it changes.
		/// </summary>
		public override void _SetActive(bool active)
		{
			if(m_canvas != null)
			{
				int layer = active ? GameDesign.GDConstants.OsdLayer : GameDesign.GDConstants.HiddenObjectsLayer;
				if(m_canvas.gameObject.layer != layer)
				{
					m_canvas.gameObject.layer = layer;
				}
			}
			else
			{
				base._SetActive(active);
			}
		}

		public void Initilise()
		{
			m_initialised = true;
			for (int i = 0; i < c_maxVoipPersonae; ++i)
			{
				m_availableSlots[i] = null;
			}
			int textArrayLength = m_memberNames.Length;
			for (int i = 0; i < textArrayLength; ++i)
			{
				m_memberNames[i].text = string.Empty;
			}

			int memberBackgroundArrayLength = m_memberBackgrounds.Length;
			for (int i = 0; i < memberBackgroundArrayLength; ++i)
			{
				if (m_memberBackgrounds[i] != null)
				{
					if (m_memberBackgrounds[i].activeSelf)
					{
						m_memberBackgrounds[i].SetActive(false);
					}
				}
			}

			// Alpha 0 makes the indicator start fully faded out; unlike Shutdown, Initilise also
			// hides every background.
			m_animState = EState.Off;
			m_animTimer = 0;
			m_alphaScalar.SetAlphaScale(0);
		}

		public void Shutdown()
		{
			m_initialised = false;
			for (int i = 0; i < c_maxVoipPersonae; ++i)
			{
				m_availableSlots[i] = null;
			}
			int textArrayLength = m_memberNames.Length;
			for (int i = 0; i < textArrayLength; ++i)
			{
				m_memberNames[i].text = string.Empty;
			}

			m_animState = EState.Off;
			m_animTimer = 0;
			m_alphaScalar.SetAlphaScale(0);
		}

		public void CustomUpdate(float timeStep, float unscaledTimedStep)
		{
			if(m_initialised)
			{
				bool visible = false;

				int memberBackgroundsArrayLength = m_memberBackgrounds.Length;

				Player.PersonaManager personaManager = Player.PersonaManager.Instance();
				Player.FrontendLobbyGroup currentLobby = personaManager.FrontendLobby;
				int memberCount = currentLobby.MemberCount;
				// Frees any slot whose platform id no longer matches a current lobby member.
				for (int index = 0; index < c_maxVoipPersonae; ++index)
				{
					if (m_availableSlots[index] != null)
					{
						bool memberInserted = false;
						for (int i = 0; i < memberCount; ++i)
						{
							Player.Persona member = currentLobby.GetMemberByArrayIndex(i);
							if (m_availableSlots[index] == member.PlatformID)
							{
								memberInserted = true;
								break;
							}
						}
						if (memberInserted == false)
						{
							m_availableSlots[index] = null;
							m_memberNames[index].text = string.Empty;
						}
					}
				}

				Player.Persona localLeadPersona = Player.PersonaManager.Instance().LocalLeadPersona;
				int availableSlotsArrayLength = m_availableSlots.Length;
				// Keeps the local lead persona in slot 0 by swapping it with that slot's occupant.
				// Every other entry moves into the nearest free slot before it, so slots [null, A]
				// become [A, null].
				for (int i = 0; i < availableSlotsArrayLength; ++i)
				{
					if (m_availableSlots[i] != null)
					{
						if (m_availableSlots[i] == localLeadPersona.PlatformID && i != 0)
						{
							m_availableSlots[i] = m_availableSlots[0];
							m_memberNames[i].text = m_memberNames[0].text;
							m_availableSlots[0] = localLeadPersona.PlatformID;
							m_memberNames[0].text = localLeadPersona.GetName();
							i = 0;
						}
						else
						{
							for (int j = i - 1; j >= 0; --j)
							{
								if (m_availableSlots[j] == null)
								{
									m_availableSlots[j] = m_availableSlots[i];
									m_memberNames[j].text = m_memberNames[i].text;
									m_availableSlots[i] = null;
									m_memberNames[i].text = string.Empty;
								}
							}
						}
					}
				}

				DateTime timeNow = Engine.UiCommon.TimeFormatter.ForceGetUTCTime();

				for (int i = 0; i < memberCount; ++i)
				{
					Player.Persona member = currentLobby.GetMemberByArrayIndex(i);
					if (member != null)
					{
						System.TimeSpan timeElapsed = timeNow - member.LastVoiceDataReceivedTime;
						// A member counts as talking while less than m_disappearDuration seconds
						// (1 by default) have passed since its last voice data; any talking member
						// makes the panel visible.
						bool displayNames = timeElapsed.TotalSeconds < m_disappearDuration;
						visible |= displayNames;

						int currentIndex = -1;
						int emptyIndex = -1;
						// Finds the member's current slot, or else the first free slot; the search
						// stops as soon as the member is found.
						for (int nameIndex = 0; nameIndex < c_maxVoipPersonae; ++nameIndex)
						{
							if (m_availableSlots[nameIndex] == member.PlatformID)
							{
								currentIndex = nameIndex;
								break;
							}
							if (emptyIndex == -1 && m_availableSlots[nameIndex] == null)
							{
								emptyIndex = nameIndex;
							}
						}

						// A talking member keeps its slot or takes the first free one; when all
						// six slots are taken, it is not shown.
						if (displayNames)
						{
							if (currentIndex != -1)
							{
								if (currentIndex < memberBackgroundsArrayLength &&
									m_memberBackgrounds[currentIndex] != null)
								{
									m_availableSlots[currentIndex] = member.PlatformID;
									m_memberNames[currentIndex].text = member.GetName();
									if (m_memberBackgrounds[currentIndex].activeSelf == false)
									{
										m_memberBackgrounds[currentIndex].SetActive(true);
									}
								}
							}
							else if (emptyIndex != -1)
							{
								m_availableSlots[emptyIndex] = member.PlatformID;
								m_memberNames[emptyIndex].text = member.GetName();
								if (emptyIndex < memberBackgroundsArrayLength &&
									m_memberBackgrounds[emptyIndex] != null &&
									m_memberBackgrounds[emptyIndex].activeSelf == false)
								{
									m_memberBackgrounds[emptyIndex].SetActive(true);
								}
							}
							else
							{
								//no room to append player
							}
						}
						else
						{
							// A silent member gives up its slot, name and background right away.
							if (currentIndex != -1)
							{
								m_availableSlots[currentIndex] = null;
								m_memberNames[currentIndex].text = string.Empty;

								if (currentIndex < memberBackgroundsArrayLength &&
									m_memberBackgrounds[currentIndex] != null &&
									m_memberBackgrounds[currentIndex].activeSelf)
								{
									m_memberBackgrounds[currentIndex].SetActive(false);
								}
							}
						}
					}
				}

				Int32 memberBackgroundArrayLength = m_memberBackgrounds.Length;
				for (int i = 0; i < c_maxVoipPersonae; ++i)
				{
					// This is now needed to deactivate the background panel properly after members left
					if (m_availableSlots[i] == null &&
						memberBackgroundArrayLength > i &&
						m_memberBackgrounds[i] != null &&
						m_memberBackgrounds[i].activeSelf)
					{
						m_memberBackgrounds[i].SetActive(false);
					}
				}

				// Off and On only start a transition and reset the timer; the fades run in the
				// transition states over m_transitionDuration seconds.
				switch (m_animState)
				{
				case EState.Off:		if (visible)			{ m_animState = EState.TransitionOn;
					m_animTimer = 0;						}
					break;

				case EState.On:			if (!visible)			{ m_animState = EState.TransitionOff;
					m_animTimer = 0;						}
					break;

				case EState.TransitionOn:		if (!visible)			{ m_animState = EState.TransitionOff;
					// Reversing mid-fade sets the timer to the duration minus the time elapsed, so
					// alpha resumes from where it was. With 0.2 s and 0.05 s elapsed, the fade-in
					// reached ratio 0.25 and alpha sin(0.125π) ≈ 0.38. TransitionOff then starts
					// at 0.15, which is ratio 0.75 and gives the same alpha.
					m_animTimer = m_transitionDuration - m_animTimer;	}
					else
					{
						m_animTimer += timeStep;
						float ratio = Engine.GenericUtils.Clamp(m_animTimer / m_transitionDuration, 0.0f, 1.0f);;
						// Sine easing maps ratio 0..1 to alpha 0..1, rising fastest at the start
						// and slowing near full.
						float fader = Mathf.Sin(ratio * Mathf.PI * 0.5f);
						m_alphaScalar.SetAlphaScale(fader);

						if (ratio >= 1.0f) { m_animState = EState.On; m_animTimer = 0; }
					}
					break;

				case EState.TransitionOff:		if (visible)			{ m_animState = EState.TransitionOn;
					m_animTimer = m_transitionDuration - m_animTimer;	}
					else
					{
						m_animTimer += timeStep;
						float ratio = Engine.GenericUtils.Clamp(m_animTimer / m_transitionDuration, 0.0f, 1.0f);;
						// Mirrors the fade-in: ratio 0 gives alpha 1 and ratio 1 gives 0, after
						// which the state becomes Off.
						float fader = Mathf.Sin((1.0f - ratio) * Mathf.PI * 0.5f);
						m_alphaScalar.SetAlphaScale(fader);

						if (ratio >= 1.0f) { m_animState = EState.Off; m_animTimer = 0; }
					}
					break;
				}
			}
		}

		//---------------------------------------------------------------------
		public override void Awake()
		{
		}
	}
}
