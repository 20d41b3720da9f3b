/*
 * Runs the page for opening a loot box. Open finds the loot box in the current frontend scene and
 * gives it the player's box count. It then shows either the open controls or the no-boxes display
 * and fires the entry animation. OnOpenPacks plays three effects and starts a countdown.
 * GameUpdate counts it down, fades to white near the end, and at zero stops the effects, consumes
 * a box and forwards to the contents page. Input is ignored while counting down, and Deactivate
 * unsets the scene's loot box.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine.UI;
using Gameplay.Progression;
using Player;
using Engine;
using Gameplay;
using GameDesign;

namespace UI
{
	//popup to indicate to the player that they are about to open packs

	public class MP_Open_Packs : MenuPage
	{
		public static readonly int c_pageId = HashUtils.HashString("MP_Open_Packs");
		public override int GetPageId()
		{
			return c_pageId;
		}

		private const string c_entryTrigger = "EntryTrigger";
		private const string c_OpenBoxBool = "OpenningBool";

		private LootBox m_lootbox;

		//parent object for animating box and opening buttons
		[ShowInUiEditor]
		public GameObject	m_openParent;

		//parent object for displaying that there are no lootboxes to open
		[ShowInUiEditor]
		public GameObject	m_noBoxesParent;

		/// <summary>
		/// Not shown in the UI editor; Open overwrites it with the loot box's animator when a loot
		/// box is found.
		/// </summary>
		public Animator		m_lootboxAnimator;

		private float		m_countdown                = 0.0f;
		[ShowInUiEditor]
		public float        m_delayToContentsPage      = 3.0f;
		[ShowInUiEditor]
		public float        m_fadeDuration             = 1.5f;
		private bool		m_startCountdown           = false;
		private GDContraptionLootBox m_gdLootbox;
		private bool		m_hasLootboxToOpen		   = false;
		private HashSet<int> m_effects				   = new HashSet<int>();
		private Color		m_fadeFullColourWhite      = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		private Color		m_fadeOffColourWhite       = new Color(1.0f, 1.0f, 1.0f, 0.0f);

		public override void Open( UiPage originatorPage )
		{
			base.Open(originatorPage);

			m_lootbox = null;
			m_startCountdown = false;

			//find lootbox and set up to open
			UiFrontendWorldScene uiFrontendWorldScene = FrontendWorldSceneSystem.Instance().GetCurrentScene();
			Persona loggedInPersona = PersonaManager.Instance().LocalLeadPersona;

			// If the scene or the lead persona is missing, both parents keep their current active
			// state.
			if (uiFrontendWorldScene != null && loggedInPersona != null)
			{
				m_lootbox = uiFrontendWorldScene.GetObject(UiFrontendWorldScene.EObjects.LootBox) as LootBox;
				if (m_lootbox != null)
				{
					DAOPlayerProgression playerProgression = loggedInPersona.GetDAO< DAOPlayerProgression >();
					// The loot box is given the box count from the lead persona's progression
					// data, cast to int.
					m_lootbox.Set((int)playerProgression.Boxes);

					if ((int)playerProgression.Boxes > 0)
					{
						m_hasLootboxToOpen = true;
						
						if (!m_openParent.activeSelf)
						{
							m_openParent.SetActive(true);
						}

						if (m_noBoxesParent.activeSelf)
						{
							m_noBoxesParent.SetActive(false);
						}
					}
					else
					{
						m_hasLootboxToOpen = false;

						if (m_openParent.activeSelf)
						{
							m_openParent.SetActive(false);
						}

						if (!m_noBoxesParent.activeSelf)
						{
							m_noBoxesParent.SetActive(true);
						}
					}
				}
			}
			
			// Setting the animations
			if (m_lootbox != null)
			{
				m_lootboxAnimator = m_lootbox.m_animator;
			}
			if(m_lootboxAnimator != null)
			{
				m_lootboxAnimator.SetTrigger(c_entryTrigger);
				// m_startCountdown was just set to false, so every Open returns the animator to
				// its not-opening state.
				m_lootboxAnimator.SetBool(c_OpenBoxBool, m_startCountdown);
			}
		}
		
		public override void Close(UiPage causativePage,bool force = false)
		{
			// The camera is reset only when the page closing is caused by MP_Home.
			if (causativePage.GetPageId() == MP_Home.c_pageId)
			{
				SetCamera(false, (int)causativePage.m_sceneCamera);
			}
			
			base.Close(causativePage,force);
		}

		public override void Deactivate()
		{
			UiFrontendWorldScene uiFrontendWorldScene = FrontendWorldSceneSystem.Instance().GetCurrentScene();

			if (uiFrontendWorldScene != null)
			{
				LootBox lootBox = uiFrontendWorldScene.GetObject(UiFrontendWorldScene.EObjects.LootBox) as LootBox;
				if (lootBox != null)
				{
					lootBox.Unset();
				}
			}
			
			base.Deactivate();
		}

		public override void GameUpdate(UiTimeDelta timeDelta)
		{
			base.GameUpdate(timeDelta);

			if (m_startCountdown)
			{
                // With the defaults (3.0 s delay, 1.5 s fade), nothing happens for 1.5 s. The fade
                // is then triggered on every frame until the countdown reaches zero.
                m_countdown -= Time.deltaTime;
				if (m_countdown <= 0.0f)
				{
					m_startCountdown = false;
					m_gdLootbox.StopFX(m_effects, false);
                    Persona loggedInPersona = PersonaManager.Instance().LocalLeadPersona;
                    // The box is generated and consumed only when the countdown ends, just before
                    // the move to the contents page.
                    ProgressionSystem.Instance().GenerateAndConsumeABox(loggedInPersona);
					MenuSystem.Instance().Forward( MP_Open_Packs_Contents.c_pageId );
				}
				else if (m_countdown <= m_fadeDuration)
				{
					EngineUiModule.Instance().SetFadeTime(m_fadeDuration);
					EngineUiModule.Instance().TriggerUIFadeOn(m_fadeOffColourWhite, m_fadeFullColourWhite);
				}
			}
		}

		[UiActionable] public void OnOpenPacks()
		{
			// Both the box count check and the loot box come from Open.
			if (m_hasLootboxToOpen && m_lootbox != null)
			{
				m_gdLootbox = m_lootbox.GetComponent<GDContraptionLootBox>();

				if (m_gdLootbox != null)
				{
					m_effects.Clear();
					m_effects.Add(HashUtils.HashString("lootbox_flare_b"));
					m_effects.Add(HashUtils.HashString("lootbox_spin"));
					m_effects.Add(HashUtils.HashString("white_flash"));
					m_gdLootbox.PlayFX(m_effects);
					// The countdown starts only when the loot box carries a GDContraptionLootBox;
					// otherwise the button does nothing.
					m_startCountdown = true;
					m_countdown = m_delayToContentsPage;
					if(m_lootboxAnimator != null)
					{
						m_lootboxAnimator.SetBool(c_OpenBoxBool, m_startCountdown);
					}
				}
			}
		}

		public override void GameHandleInput(Persona persona)
		{
			// ignore input while we're counting down
			if( !m_startCountdown )
			{
				base.GameHandleInput( persona );
			}
		}
	}

}
