/*
 * A reward slot showing one item from a loot box, chosen by its index m_lootId in the award list.
 * Set looks up the unlock description, loads shared property assets on first use, hides every
 * optional panel, fills texts and images through SetData and then works out the equip state. While
 * a description is held, each _Update re-checks the equip state against the local player's
 * customisation, shows the equip and preview buttons on highlight, steps the gloat sprite-sheet
 * animation and pulses the emote marker while a sound plays. Unset clears the description, so
 * _Update then only runs the base update.
 */
using System.Collections.Generic;
using UnityEngine;
using Engine;
using Engine.UI;
using Progression;
using Gameplay;
using GameDesign;
using Gameplay.Progression;
using Progression.Shared;
using Player;
using Engine.Audio;

namespace UI
{
	/// <summary>
	/// Set must run before _Update does any slot-specific work, because every per-frame step is
	/// gated on a non-null unlock description.
	/// </summary>
	public class LootBoxDescriptionTwo : UiControl
	{
		// used to determine what reward this box is controlling
		[ShowInUiEditor]
		public int						m_lootId = 0;

		// ui components

		[SerializeField]
		public UiText					m_CarNameText;
		[SerializeField]
		public UiText					m_rewardNameText;
		[SerializeField]
		public UiRawImage				m_typeIconImage;

		[SerializeField]
		public GameObject				m_spinner;

		// Grave Stamp

		[SerializeField]
		public GameObject				m_graveStampParentObject;
		[SerializeField]
		public UiRawImage				m_graveStampIconImage;

		// Gloat Screen

		[SerializeField]
		public GameObject				m_gloatParentObject;
		[SerializeField]
		public UiRawImage				m_gloatIconImage;

		// Emote

		[SerializeField]
		public GameObject				m_emoteParentObject;
		[SerializeField]
		public GameObject				m_emotePulseObject;
		[SerializeField]
		public UiText					m_emoteText;

		// Coin Award

		[SerializeField]
		public GameObject				m_coinAwardObject;

		// Player Title (Prestige)

		[SerializeField]
		public GameObject				m_playerTitleParentObject;
		[SerializeField]
		public PlayerAvatarWithPrestige m_playerAvatarPrestige;
		[SerializeField]
		public UiText					m_playerTitleText;

		// Bottom Row

		[SerializeField]
		public UiText					m_itemNameText;
		[SerializeField]
		public GameObject				m_itemNameParent;
		[SerializeField]
		public UiImage					m_vehicleImage;

		// Equipping

		[SerializeField]
		public GameObject				m_equipButtonObject;
		[SerializeField]
		public GameObject				m_duplicateTextObject;

		// Coins

		[SerializeField]
		public GameObject				m_coinValueParentObject;
		[SerializeField]
		public UiText					m_coinValueText;
		[SerializeField]
		public GameObject				m_equipGarageText;
		[SerializeField]
		public GameObject				m_equippedText;
		[SerializeField]
		public GameObject				m_coinsAddedText;

		// Preview

		[SerializeField]
		public GameObject				m_previewButton;

		// offset Layouts

		[SerializeField]
		public GameObject				m_defaultLayout;
		[SerializeField]
		public GameObject				m_offsetLayout;

		/// <summary>
		/// Moved to the default or offset layout's position by SetData, depending on whether the
		/// reward has a vehicle image.
		/// </summary>
		[SerializeField]
		public GameObject				m_MoveableLayout;
		/// <summary>
		/// Its Highlighted selection state decides whether the equip and preview buttons are shown;
		/// when it is unassigned, nothing counts as highlighted.
		/// </summary>
		[SerializeField]
		public UiButton					m_uiButton;

		// private data

		private UnlockDescription		m_unlockDescription;
		/// <summary>
		/// Null when the unlock is not tied to a vehicle; UpdateEquippable then reports EquipGarage
		/// instead of searching the player's vehicles.
		/// </summary>
		private VehicleProperties		m_vehicleProperties;
		private RarityElement			m_rarityElement;
		/// <summary>
		/// Non-null only while a gloat reward is shown, and only then does _Update animate the
		/// icon's uvRect.
		/// </summary>
		private	GDKillScreenGraphic		m_killScreenGraphic;

		/// <summary>
		/// These three are fetched on the first Set and reused by every later Set.
		/// </summary>
		private CommonVehicleProperties m_commonProperties;
		private ProgressionProperties	m_progressionProperties;
		private UiRarityProperties		m_rarityPropeties;

		private TwoDAnimationHelper		m_imageAnimator = new TwoDAnimationHelper();

		/// <summary>
		/// Duplicate is only ever set in Set, and UpdateEquippable never moves out of it, so a
		/// duplicate slot keeps that state until the next Set.
		/// </summary>
		public enum eEquipState
		{
			Duplicate,
			Equippable,
			EquipGarage,
			Equipped
		}

		private eEquipState				m_equipState = eEquipState.Equippable;
		/// <summary>
		/// Taken from the unlock description, not the award entry, so a duplicate emote still has
		/// Emote here.
		/// </summary>
		private ERewardType				m_contentsType = ERewardType.VehicleSkin;

		/// <summary>
		/// Offset last added to the gloat icon's local position, kept so ApplyOffset can take it
		/// off before adding the next one.
		/// </summary>
		private float					m_currentOffsetX = 0f;
		private float					m_currentOffsetY = 0f;

		/// <summary>
		/// Dropped by _Update once the event stops playing; Unset also stops and unlinks it.
		/// </summary>
		private SoundEvent				m_soundEvent;

		#region Properties

		public VehicleProperties		CurrentVehicleProperties	{ get { return m_vehicleProperties; } }
		public ERewardType				ContentsType				{ get { return m_contentsType; } }
		public eEquipState				EquipState					{ get { return m_equipState; } }
		public VehicleProperties		VehicleProperties			{ get { return m_vehicleProperties; } }

		public UnlockDescription		UnlockDescription			{ get { return m_unlockDescription; } }

		/// <summary>
		/// Assigned from outside; while the event plays, _Update keeps the emote pulse object
		/// active.
		/// </summary>
		public SoundEvent SoundEvent
		{
			get { return m_soundEvent; }
			set { this.m_soundEvent = value; }
		}

		#endregion

		#region Update
		public override void _Update()
		{
			base._Update();

			if (m_unlockDescription != null)
			{
				// Runs every frame, so a change to the player's customisation shows without
				// another Set; it also calls SetupDisplay each time.
				UpdateEquippable();

				SetupHighlight();

				if (m_killScreenGraphic != null)
				{
					m_imageAnimator.UpdateFrame();
					// The helper picks the current cell of the kill screen sprite sheet, so only
					// that frame of the texture shows.
					m_gloatIconImage.uvRect = m_imageAnimator.CurrentFrameRect;
				}
				else
				{
					// Without an animated graphic, the whole texture is shown.
					m_gloatIconImage.uvRect = new Rect(0, 0, 1, 1);
				}

				if (m_soundEvent != null)
				{
					if (m_soundEvent.IsEventPlaying())
					{
						SetObjectActive(m_emotePulseObject, true);
					}
					else
					{
						SetObjectActive(m_emotePulseObject, false);
						// Clearing the reference once playback ends means later frames take the
						// plain hide branch and no longer poll the event.
						m_soundEvent = null;
					}
				}
				else
				{
					SetObjectActive(m_emotePulseObject, false);
				}
			}
		}
		#endregion

		#region Contents Management
		/// <summary>
		/// Preconditions: rewards must have an entry at m_lootId, and duplicates must too whenever
		/// that entry is a Duplicates award; the looked-up description is used without a null
		/// check.
		/// </summary>
		public void Set(List<ProgressionSystem.AwardDescription> rewards, List<ProgressionSystem.AwardDescription> duplicates)
		{
			if (m_commonProperties == null)
			{
				m_commonProperties = VehicleLoaderModule.Instance().CommonVehiclePropertiesCache;
			}

			if (m_progressionProperties == null)
			{
				m_progressionProperties = Engine.GameAssetSystem.GetAsset<Gameplay.Progression.ProgressionProperties>();
			}

			if (m_rarityPropeties == null)
            {
				m_rarityPropeties = Engine.GameAssetSystem.GetAsset<UiRarityProperties>();
            }

			// Clears the previous slot's animation frame and graphic, so a non-gloat reward
			// doesn't keep animating the old sprite sheet.
			m_gloatIconImage.uvRect = new Rect(0, 0, 1, 1);

			m_killScreenGraphic = null;

			// turn everything off
			m_equipState = eEquipState.Equippable;
			// Hides every optional panel, so SetupDisplay only has to turn on the ones for the new
			// contents; the equip state was reset just above because UpdateEquippable never leaves
			// Duplicate.
			ResetDisplay();

			// There item is going to represent
			switch (rewards[m_lootId].m_type)
			{
				// The shown item comes from the duplicates list, but the coin count comes from the
				// rewards entry; for example, rewards[2] with amount 50 shows "50", and
				// duplicates[2] names the item.
				case ProgressionSystem.AwardType.Duplicates:
                    {
						m_unlockDescription = ProgressionSystem.Instance().GetUnlockDescriptionFromId(duplicates[m_lootId].m_awardId);
						m_equipState = eEquipState.Duplicate;

						m_coinValueText.text = rewards[m_lootId].m_amount.ToString();

						break;
					}

				default:
                    {
						m_unlockDescription = ProgressionSystem.Instance().GetUnlockDescriptionFromId(rewards[m_lootId].m_awardId);
						break;
					}
			}

			// SetData needs the contents type, and UpdateEquippable needs the vehicle properties
			// that SetData fills, so these three steps must stay in this order.
			m_contentsType = m_unlockDescription.GetUnlockType();
			SetData();
			UpdateEquippable();
		}

		public void Unset()
		{
			m_unlockDescription = null;

			if (null != m_soundEvent)
			{
				m_soundEvent.Stop(true);
				m_soundEvent.Unlink();
				m_soundEvent = null;
			}
		}
		#endregion

		#region Data Methods

		/// <summary>
		/// UnlockTypes is indexed by the enum's integer value, so it needs an entry for each unlock
		/// type in enum order.
		/// </summary>
		private void SetData()
		{
			UnlockTypeProperties unlockType = m_progressionProperties.UnlockTypes[(int)m_unlockDescription.GetUnlockType()];

			// Vehicle
			if (m_unlockDescription.m_vehicleReference != null)
			{
				m_CarNameText.text		= m_unlockDescription.m_vehicleReference.LocalisationTag;
				m_vehicleProperties		= m_unlockDescription.m_vehicleReference;
				m_vehicleImage.sprite	= m_vehicleProperties.VehicleImage;
				m_vehicleImage._SetActive(true);
				m_MoveableLayout.transform.position = m_defaultLayout.transform.position;
	}
			else
			{
				m_CarNameText.text		= m_progressionProperties.UnlockNoCarText;
				m_vehicleProperties		= null;
				m_vehicleImage._SetActive(false);
				m_MoveableLayout.transform.position = m_offsetLayout.transform.position;
			}

			// The rarity element supplies the coin text and the text colour applied at the end of
			// this method.
			m_rarityElement = m_rarityPropeties.GetElementFromId(m_unlockDescription.m_rarityType);

			switch (m_contentsType)
			{
				// Gloat Screen
				case ERewardType.KillScreenGraphic:
					{
						KillScreenDescription desc = m_unlockDescription as KillScreenDescription;

						if (desc != null)
						{
							m_killScreenGraphic = desc.KillScreenGraphic;
							// Sets the sheet's column and row counts and the total animation time,
							// which UpdateFrame then plays.
							m_imageAnimator.setAnimation(m_killScreenGraphic.FramesInX, m_killScreenGraphic.FramesInY, m_killScreenGraphic.TotalAnimationTime);

							if (m_gloatIconImage != null)
							{
								m_gloatIconImage.texture = m_killScreenGraphic.KillEmoji;
							}

							// Gloat graphics share one offset from the common vehicle properties;
							// grave stamps use each marker's own offset below.
							ApplyOffset(m_commonProperties.KillScreenGraphicXOffset, m_commonProperties.KillScreenGraphicYOffset);
						}
					}
					break;

				// Grave Stamp
				case ERewardType.KillMarker:
					{
						KillMarkerDescription desc = m_unlockDescription as KillMarkerDescription;
						
						if (m_graveStampIconImage != null && desc != null)
						{
							m_graveStampIconImage.texture = desc.KillMarker.Texture;
						}

						ApplyOffset(desc.KillMarker.XOffset, desc.KillMarker.YOffset);
					}
					break;
				
				default:
					// A zero offset here still undoes any offset a previous reward left on the
					// icon.
					ApplyOffset(0, 0);
					break;
			}

			if (m_typeIconImage != null)
			{
				m_typeIconImage.texture = unlockType.m_icon.texture;
			}

			switch (m_contentsType)
			{
				case ERewardType.Duplicates:
					{
						// Coin rewards replace the car name with the coins caption and use the
						// rarity's coin text as the reward name.
						m_CarNameText.text = m_progressionProperties.UnlockCoinsText;
						m_rewardNameText.text = m_rarityElement.CoinRarityText;
						break;
					}

				case ERewardType.Emote:
					{
						m_itemNameText.text = m_unlockDescription.m_nameLocTag;
						m_rewardNameText.text = unlockType.m_loctag;
						m_emoteText.text = m_unlockDescription.m_nameLocTag;
					}
					break;

				case ERewardType.PlayerTitle:
					{
						// The title is previewed on the local lead persona's avatar; SetupDisplay
						// shows that avatar.
						m_itemNameText.text = m_unlockDescription.m_nameLocTag;
						m_rewardNameText.text = unlockType.m_loctag;
						m_playerTitleText.text = m_unlockDescription.m_nameLocTag;

						// Enable prestige UI module
						m_playerAvatarPrestige.SetPlatformId(PersonaManager.Instance().LocalLeadPersona.PlatformID);
					}
					break;

				default:
					{
						m_itemNameText.text = m_unlockDescription.m_nameLocTag;
						m_rewardNameText.text = unlockType.m_loctag;
					}
					break;
			}
			// Applied for every contents type, so the reward name always carries the rarity
			// colour.
			m_rewardNameText.color = m_rarityElement.TextColour;
		}

		/// <summary>
		/// Replaces, rather than stacks, the icon offset: with local x 100, current offset 10 and
		/// new x 25, the new x is 100 - 10 + 25 = 115, and 25 is stored.
		/// </summary>
		private void ApplyOffset(float x, float y)
		{
			var newPos = new Vector3(m_gloatIconImage.rectTransform.localPosition.x - m_currentOffsetX + x,
									 m_gloatIconImage.rectTransform.localPosition.y - m_currentOffsetY + y,
									 m_gloatIconImage.rectTransform.localPosition.z);

			m_gloatIconImage.rectTransform.localPosition = newPos;

			m_currentOffsetX = x;
			m_currentOffsetY = y;
		}

		/// <summary>
		/// Titles compare the player's title loctag with the unlock's name loctag. Vehicle unlocks
		/// look for the customisation entry whose name matches, then compare that slot's selected
		/// unlock with this unlock's name. If no entry matches, the state is left as it was.
		/// </summary>
		public void UpdateEquippable()
		{
			DAOPlayerCustomisation customisation = PersonaManager.Instance().LocalLeadPersona.GetDAO<DAOPlayerCustomisation>();
			
			if (m_equipState != eEquipState.Duplicate)
			{
				if (m_contentsType == ERewardType.PlayerTitle)
				{
					if (customisation.GetTitleLoctag() == m_unlockDescription.m_nameLocTag)
					{
						m_equipState = eEquipState.Equipped;
					}
					else
					{
						m_equipState = eEquipState.Equippable;
					}
				}
				else if(m_vehicleProperties)
				{
					int size = customisation.VehicleCustomisations.Count;
					// iterate through the player's unlocked items
					for (int vehicleLoop = 0; vehicleLoop < size; ++vehicleLoop)
					{
						// find the matching vehicle the player has selected
						if(customisation.VehicleCustomisations[vehicleLoop].m_vehicleName.Equals(m_vehicleProperties.VehicleName))
						{
                            // Maps the reward type to the vehicle customisation slot whose
                            // selected unlock is compared below.
                            EVehicleCustomisationType custType = CustomisationSystem.GetVehicleCustomisationTypeFromRewardType(m_unlockDescription.GetUnlockType()).Value;

							// compare the string ID of the selected item to see is it is the one the player has set as active
							if (customisation.VehicleCustomisations[vehicleLoop].m_selectedUnlocks[(int)custType].Equals(m_unlockDescription.name))
							{
								m_equipState = eEquipState.Equipped;
							}
							else
							{
								m_equipState = eEquipState.Equippable;
							}
							
							// stop looping
							vehicleLoop = size;
						}
					}
				}
				else
				{
					// We don't have a car to check if it needs equipping!
					m_equipState = eEquipState.EquipGarage;
				}
			}
			
			// Runs on every call, including each frame from _Update, so the displayed status
			// always follows the computed state.
			SetupDisplay();
		}

		/// <summary>
		/// The equip button and equipped text are not touched here, because SetupDisplay hides them
		/// on every call.
		/// </summary>
		private void ResetDisplay()
		{
			SetObjectActive(m_graveStampParentObject,	false);
			SetObjectActive(m_gloatParentObject,		false);
			SetObjectActive(m_emoteParentObject,		false);
			SetObjectActive(m_coinAwardObject,			false);
			SetObjectActive(m_playerTitleParentObject,	false);
			
			SetObjectActive(m_itemNameParent,			false);

			SetObjectActive(m_duplicateTextObject,		false);
			SetObjectActive(m_coinValueParentObject,	false);

			SetObjectActive(m_equipGarageText,			false);
			SetObjectActive(m_coinsAddedText,			false);

			SetObjectActive(m_previewButton,			false);

			m_playerAvatarPrestige._SetActive(false);
		}

		/// <summary>
		/// Only switches the preview button for non-duplicate emotes and the equip button in the
		/// Equippable state; every other object keeps what SetupDisplay set.
		/// </summary>
		private void SetupHighlight()
		{
			bool highlighted = false;

			if (m_uiButton)
			{
				highlighted = m_uiButton.currentSelectionState == UiSelectable.SelectionState.Highlighted;
			}
			
			switch (m_contentsType)
			{
				// preview button?
				case ERewardType.Emote:
					{
						if (m_equipState != eEquipState.Duplicate)
						{
							if (highlighted)
							{
								SetObjectActive(m_previewButton, true);
							}
							else
							{
								SetObjectActive(m_previewButton, false);
							}
						}
					}
					break;
			}
			
			// equip button?
			switch (m_equipState)
			{
				case eEquipState.Equippable:
					{
						if (highlighted)
						{
							SetObjectActive(m_equipButtonObject, true);
						}
						else
						{
							SetObjectActive(m_equipButtonObject, false);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Content panels are only switched on here, never off; they are hidden only by
		/// ResetDisplay during Set.
		/// </summary>
		private void SetupDisplay()
		{
			bool highlighted = false;

			if (m_uiButton)
			{
				highlighted = m_uiButton.currentSelectionState == UiSelectable.SelectionState.Highlighted;
			}

			// Hide the equip button
			SetObjectActive(m_equipButtonObject, false);
			SetObjectActive(m_equippedText, false);

			switch (m_contentsType)
			{
				// Emote
				case ERewardType.Emote:
					{
						SetObjectActive(m_emoteParentObject, true);

						if (m_equipState != eEquipState.Duplicate)
						{
							if (highlighted)
							{
								SetObjectActive(m_previewButton, true);
							}
							else
							{
								SetObjectActive(m_previewButton, false);
							}
						}
					}
					break;

				// Grave Stamp
				case ERewardType.KillMarker:
					{
						SetObjectActive(m_graveStampParentObject, true);
						SetObjectActive(m_itemNameParent, true);
					}
					break;

				// PlayerTitle
				case ERewardType.PlayerTitle:
					{
						m_playerAvatarPrestige._SetActive(true);
						SetObjectActive(m_playerTitleParentObject, true);
					}
					break;

				// VehicleSkin
				case ERewardType.VehicleSkin:
					{
						SetObjectActive(m_itemNameParent, true);
					}
					break;
				
				// gloat screen
				case ERewardType.KillScreenGraphic:
					{
						SetObjectActive(m_gloatParentObject, true);
						SetObjectActive(m_itemNameParent, true);
					}
					break;

				// coins
				case ERewardType.Duplicates:
					{
						SetObjectActive(m_coinAwardObject, true);
					}
					break;
			}

			// What do I show on the top right of the ui
			switch (m_equipState)
			{
				case eEquipState.Duplicate:
					{
						// Duplicate items show the duplicate label, coin awards show the
						// coins-added label, and both show the coin value.
						if (m_contentsType != ERewardType.Duplicates)
						{
							SetObjectActive(m_duplicateTextObject, true);
						}
						else
						{
							SetObjectActive(m_coinsAddedText, true);
						}

						SetObjectActive(m_coinValueParentObject, true);
					}
					break;

				case eEquipState.EquipGarage:
					{
						SetObjectActive(m_equipGarageText, true);
					}
					break;

				case eEquipState.Equippable:
					{
						// Show the equip button if its highlighted
						if (highlighted)
						{
							SetObjectActive(m_equipButtonObject, true);
						}
						else
						{
							SetObjectActive(m_equipButtonObject, false);
						}
					}
					break;

				case eEquipState.Equipped:
					{
						SetObjectActive(m_equippedText, true);

					}
					break;
			}
		}
		#endregion

		#region Engine
		/// <summary>
		/// Tolerates unassigned references and skips SetActive when the object is already in the
		/// requested state, since this runs several times each frame.
		/// </summary>
		private void SetObjectActive(GameObject chosenObject, bool on)
		{
			if (chosenObject != null)
			{
				if (chosenObject.activeSelf != on)
				{
					chosenObject.SetActive(on);
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// A concrete non-generic subclass, so a fixed-size array of slots can be marked serializable.
	/// </summary>
	[System.Serializable]
	public class LootBoxDescriptionTwoFixedArray : Engine.FixedArray<LootBoxDescriptionTwo>
	{
		public LootBoxDescriptionTwoFixedArray(int size) : base(size)
		{
		}
	}
}
