/*
 * Shows one reward slot from a loot box opening. Set takes the reward at index m_lootId, resolves
 * its unlock description and fills the name, icon, offset and rarity data through SetData. It then
 * works out whether the item is equipped or can be equipped, and which child objects should be
 * visible. The shared property assets are fetched on the first Set and kept for later calls. While
 * a description is held, each _Update re-checks the equip state against the local player's
 * customisation, switches visuals on the button's highlight state and steps the kill screen
 * sprite-sheet animation. Unset clears the description so those per-frame steps stop.
 */
using System.Collections.Generic;
using UnityEngine;
using Engine.UI;
using Gameplay.Progression;
using Engine;
using GameDesign;
using Gameplay;
using UnityEngine.UI;

namespace UI
{
	/// <summary>
	/// The flags m_duplicate, m_coins, m_emote, m_isTitle, m_equippable, m_equipGarage and
	/// m_equipped are set in Set and UpdateEquippable, and UpdateHighlight turns them into
	/// SetActive calls.
	/// </summary>
	public class LootBoxDescription : UiControl
	{
        /// <summary>
        /// Index into the rewards list passed to Set, and into the duplicates list when that reward
        /// is a duplicate, so each list indexed must have more than m_lootId entries.
        /// </summary>
        [ShowInUiEditor] public int m_lootId;

        [SerializeField] public UiText       m_CarNameText;
        [SerializeField] public UiText       m_rewardNameText;
        [SerializeField] public UiImage      m_holoCirlceImage;
        [SerializeField] public UiRawImage   m_typeIconBackground;
        [SerializeField] public UiRawImage   m_typeIconImage;
        [SerializeField] public GameObject   m_coinCornerIconObject;
        [SerializeField] public GameObject   m_duplicateObject;
        [SerializeField] public UiText       m_rewardTypeText;
        [SerializeField] public GameObject   m_equipButtonObject;
        [SerializeField] public GameObject   m_equippedText;
        [SerializeField] public GameObject   m_equipGarageText;
        [SerializeField] public GameObject   m_equipBioText;
        [SerializeField] public GameObject   m_duplicateCoinObject;
        [SerializeField] public UiText       m_duplicatecoinText;
        [SerializeField] public GameObject   m_coinAwardObject;
        [SerializeField] public UiText       m_coinAwardText;
        [SerializeField] public GameObject   m_previewButtonObject;
        [SerializeField] public GameObject   m_spinner;

        /// <summary>
        /// Null until Set runs and again after Unset, and _Update skips all of its work while it is
        /// null.
        /// </summary>
        private Progression.UnlockDescription m_unlockDescription;
        /// <summary>
        /// Steps through a kill screen sprite sheet, and its current frame rectangle becomes the
        /// icon's uvRect on each update.
        /// </summary>
        TwoDAnimationHelper m_imageAnimator = new TwoDAnimationHelper();

        private UiButton                   m_thisButton;        
        private Gameplay.VehicleProperties m_vehicleProperties;
		private RarityElement              m_rarityElement;

		private bool  m_highlighted;
        private bool  m_duplicate;
		private bool  m_coins;
        private bool  m_isTitle;
        private bool  m_emote;
        private bool  m_equippable;
        private bool  m_equipGarage;
        private bool  m_equipped;

        private GDKillScreenGraphic                     m_killScreenGraphic;
        private CommonVehicleProperties                 m_commonProperties;
        private ProgressionProperties                   m_progressionProperties;
        private UiRarityProperties                      m_rarityPropeties;
        /// <summary>
        /// Offset last added to the icon position by ApplyOffset, kept so the next call can
        /// subtract it and offsets do not pile up across repeated Set calls.
        /// </summary>
        private float                                   m_currentOffsetX;
        private float                                   m_currentOffsetY;

        public bool isEmote { get { return m_emote; } }
        public bool isDuplicate { get { return m_duplicate; } }
        public VehicleProperties VehicleProperties { get { return m_vehicleProperties; } }
        public bool Equippable { get { return m_equippable; } }
        public Progression.UnlockDescription UnlockDescription { get { return m_unlockDescription; } }

        public override void Awake()
		{
			base.Awake();
            // Kept for UpdateHighlight, which reads this button's selection state on every update.
            m_thisButton = GetComponent<UiButton>();
            m_typeIconBackground._SetActive(false);
        }

		public override void _Update()
		{
            base._Update();

            if (m_unlockDescription != null)
            {
                UpdateEquippable();
                UpdateHighlight();
            }

            // Kill screen graphics animate by moving the uvRect across frames, while other icons
            // show the whole texture with the rect (0, 0, 1, 1).
            if (m_unlockDescription != null)
            { 
                if(m_killScreenGraphic != null)
                {
                    m_imageAnimator.UpdateFrame();
                    m_typeIconImage.uvRect = m_imageAnimator.CurrentFrameRect;
                }
                else
                {
                    m_typeIconImage.uvRect = new UnityEngine.Rect(0, 0, 1, 1);
                }
            }
        }
        
        public void Set(List<ProgressionSystem.AwardDescription> rewards, List<ProgressionSystem.AwardDescription> duplicates)
        {
            // The three shared assets are fetched once, on the first Set, and reused by SetData
            // and UpdateHighlight after that.
            if(m_commonProperties == null)
            {
                m_commonProperties = VehicleLoaderModule.Instance().CommonVehiclePropertiesCache;
            }

            if (m_progressionProperties == null)
            {
                m_progressionProperties = GameAssetSystem.GetAsset<ProgressionProperties>();
            }

            if (m_rarityPropeties == null)
            {
                m_rarityPropeties = GameAssetSystem.GetAsset<UiRarityProperties>();
            }

            // Clears state left by the previous reward, so that a reward which is not a kill
            // screen does not keep animating an old sprite sheet.
            m_typeIconBackground._SetActive(false);
            m_typeIconImage.uvRect = new UnityEngine.Rect(0, 0, 1, 1);
            m_killScreenGraphic = null;

            // A duplicate is described by the entry at the same index in duplicates, while the
            // coin amount comes from rewards. For example, if rewards[2] has type Duplicates and
            // amount 50, and duplicates[2] names a skin, the slot shows that skin with 50 coins.
            if(rewards[m_lootId].m_type == ProgressionSystem.AwardType.Duplicates)
            {
                m_unlockDescription = ProgressionSystem.Instance().GetUnlockDescriptionFromId(duplicates[m_lootId].m_awardId);
                m_duplicate = true;
                m_isTitle = false;
                m_emote = false;
                m_duplicatecoinText.text = rewards[m_lootId].m_amount.ToString();
                m_coinAwardText.text = rewards[m_lootId].m_amount.ToString();
            }
            else
            {
                // For a reward that is not a duplicate, the description's own type decides whether
                // it is a player title or an emote.
                m_unlockDescription = ProgressionSystem.Instance().GetUnlockDescriptionFromId(rewards[m_lootId].m_awardId);
                m_duplicate = false;
                m_isTitle = m_unlockDescription.GetUnlockType() == Progression.Shared.ERewardType.PlayerTitle;
                m_emote = m_unlockDescription.GetUnlockType() == Progression.Shared.ERewardType.Emote;
            }

			// SetData needs the description and the assets set above, and the two passes after it
			// need m_vehicleProperties and m_rarityElement, which SetData sets.
			SetData();

            UpdateEquippable();
            UpdateHighlight();
        }

        public void Unset()
        {
            m_unlockDescription = null;
        }

		private void SetData()
		{
			// UnlockTypes is indexed by the numeric value of the reward type, so it needs an entry
			// for every type that can be awarded.
			UnlockTypeProperties unlockTypeProperties = m_progressionProperties.UnlockTypes[(int)m_unlockDescription.GetUnlockType()];

            if (m_unlockDescription.m_vehicleReference != null)
            {
                m_CarNameText.text = m_unlockDescription.m_vehicleReference.LocalisationTag;
                m_vehicleProperties = m_unlockDescription.m_vehicleReference;
            }
            else
            {
                // If we have no car set, set it to the Default car description
                m_CarNameText.text = m_progressionProperties.UnlockNoCarText;
                m_vehicleProperties = null;
            }
			
			// The rarity element supplies the normal and highlighted holo circle sprites and the
			// coin rarity text.
			m_rarityElement = m_rarityPropeties.GetElementFromId(m_unlockDescription.m_rarityType);

            if(m_unlockDescription.GetUnlockType() == Progression.Shared.ERewardType.KillScreenGraphic)
            {
                // If the cast gives null, the icon keeps the reset uvRect and its earlier offset,
                // and no animation is set up.
                Progression.KillScreenDescription unlock = m_unlockDescription as Progression.KillScreenDescription;

                if(unlock != null)
                {
                    m_killScreenGraphic = unlock.KillScreenGraphic;
                    m_imageAnimator.setAnimation(m_killScreenGraphic.FramesInX, m_killScreenGraphic.FramesInY, m_killScreenGraphic.TotalAnimationTime);
                    m_typeIconImage.texture = m_killScreenGraphic.KillEmoji;

                    ApplyOffset(m_commonProperties.KillScreenGraphicXOffset, m_commonProperties.KillScreenGraphicYOffset);
                }
                m_typeIconBackground._SetActive(false);
            }
            else if(m_unlockDescription.GetUnlockType() == Progression.Shared.ERewardType.KillMarker)
            {
                Progression.KillMarkerDescription killMarkerDescription = m_unlockDescription as Progression.KillMarkerDescription;

                m_typeIconImage.texture = killMarkerDescription.KillMarker.Texture;
                m_typeIconBackground.texture = m_commonProperties.KillMarkerBackground;
                m_typeIconBackground._SetActive(false);

                ApplyOffset(killMarkerDescription.KillMarker.XOffset, killMarkerDescription.KillMarker.YOffset);
            }
            else
            {
                m_typeIconImage.texture = unlockTypeProperties.m_icon.texture;
                m_typeIconBackground._SetActive(false);

                ApplyOffset(0, 0);
            }

            m_rewardTypeText.text = unlockTypeProperties.m_loctag;
			
			// A description of type Duplicates counts as a coin reward: m_coins hides the
			// duplicate badge, shows the coin award instead, and takes the name from the rarity's
			// coin text.
			if(m_unlockDescription.GetUnlockType() == Progression.Shared.ERewardType.Duplicates)
			{
                m_coins = true;
                m_CarNameText.text = m_progressionProperties.UnlockCoinsText;
                m_rewardNameText.text = m_rarityElement.CoinRarityText;
			}
			else
			{
                m_coins = false;
				m_rewardNameText.text = m_unlockDescription.m_nameLocTag;
			}
		}

        /// <summary>
        /// Moves the icon by the difference between the new offset and the one already applied. For
        /// example, with localPosition.x at 100 and a current offset of 10, ApplyOffset(4, 0) gives
        /// 100 - 10 + 4 = 94 and records 4.
        /// </summary>
        private void ApplyOffset(float x, float y)
        {
            Vector3 offset = new Vector3(
                m_typeIconImage.rectTransform.localPosition.x - m_currentOffsetX + x,
                m_typeIconImage.rectTransform.localPosition.y - m_currentOffsetY + y,
                m_typeIconImage.rectTransform.localPosition.z
                );

            m_typeIconImage.rectTransform.localPosition = offset;

            m_currentOffsetX = x;
            m_currentOffsetY = y;
        }

        /// <summary>
        /// Titles that are not duplicates are checked against the title loc tag the player has
        /// equipped. Unlocks tied to a vehicle are checked against the selected unlock for that
        /// vehicle. Everything else is marked for the garage hint. This runs from Set and on every
        /// _Update, so it follows changes made elsewhere.
        /// </summary>
        public void UpdateEquippable()
        {
            Player.DAOPlayerCustomisation customisation = Player.PersonaManager.Instance().LocalLeadPersona.GetDAO<Player.DAOPlayerCustomisation>();
            if(m_unlockDescription.GetUnlockType() == Progression.Shared.ERewardType.PlayerTitle && !m_duplicate)
            {
                if (customisation.GetTitleLoctag() == m_unlockDescription.m_nameLocTag)
                {
                    m_equipped = true;
                    m_equippable = false;
                }
                else
                {
                    m_equipped = false;
                    m_equippable = true;
                }
            }
            else if (m_vehicleProperties)
            {
                for (int i = 0, c = customisation.VehicleCustomisations.Count; i < c; ++i)
                {
                    
                    // The search ends at the first customisation entry whose vehicle name matches.
                    if (customisation.VehicleCustomisations[i].m_vehicleName.Equals(m_vehicleProperties.VehicleName))
                    {
                        var type = CustomisationSystem.GetVehicleCustomisationTypeFromRewardType(m_unlockDescription.GetUnlockType()).Value;

                        // m_selectedUnlocks is indexed by the customisation type mapped from the
                        // reward type, and the unlock counts as equipped when its asset name
                        // equals the stored selection.
                        if (customisation.VehicleCustomisations[i].m_selectedUnlocks[(int)type].Equals(m_unlockDescription.name))
                        {
                            m_equipped = true;
                            m_equippable = false;
                        }
                        else
                        {
                            m_equipped = false;
                            m_equippable = true;
                        }

                        i = c; // Found the match, so break
                    }
                }

                m_equipGarage = false;
            }
            else
            {
                m_equipGarage = true;
                m_equipped = false;
                m_equippable = false;
            }
            
            // A duplicate can never be equipped, whatever the branches above decided.
            if(m_duplicate)
            {
                m_equippable = false;
            }

        }

		private void UpdateHighlight()
		{
			UnlockTypeProperties unlockTypeProperties = m_progressionProperties.UnlockTypes[(int)m_unlockDescription.GetUnlockType()];

			// Read again on every update from the button state, so the highlight follows focus
			// without needing selection events.
			m_highlighted = (m_thisButton.currentSelectionState == UiSelectable.SelectionState.Highlighted);

			if(m_highlighted)
			{
				m_holoCirlceImage.sprite = m_rarityElement.HoloCircleHighlight;
				m_typeIconImage.color = unlockTypeProperties.m_highlightColor;

				bool isDuplicateHighlightedObjectActive = (m_duplicate && !m_coins);
				// Each object's current active state is compared first, so SetActive is only
				// called when the state actually changes.
				if(m_duplicateObject.activeSelf != isDuplicateHighlightedObjectActive)
				{
					m_duplicateObject.SetActive(isDuplicateHighlightedObjectActive);
				}

				if(m_coinAwardObject.activeSelf != m_coins)
				{
					m_coinAwardObject.SetActive(m_coins);
				}
			}
			else
			{
				m_holoCirlceImage.sprite = m_rarityElement.HoloCircleNormal;
				m_typeIconImage.color = unlockTypeProperties.m_nonHighlightColor;

				if(m_duplicateObject.activeSelf)
				{
					m_duplicateObject.SetActive(false);
				}

				if(m_coinCornerIconObject.activeSelf)
				{
					m_coinCornerIconObject.SetActive(false);
				}

				if(m_coinAwardObject.activeSelf)
				{
					m_coinAwardObject.SetActive(false);
				}
			}

			// These two do not depend on highlight: a duplicate always shows its coin value, and a
			// duplicate that is not a coin reward also shows the corner coin icon.
			if(m_duplicateCoinObject.activeSelf != m_duplicate)
			{
				m_duplicateCoinObject.SetActive(m_duplicate);
			}

			if(m_coinCornerIconObject.activeSelf != (m_duplicate && !m_coins))
			{
				m_coinCornerIconObject.SetActive(m_duplicate && !m_coins);
			}

            m_rewardTypeText._SetActive(m_duplicate && !m_coins);
            m_rewardTypeText._SetActive(!m_duplicate && m_highlighted);

            // The remaining prompts appear only on a highlighted slot that is not a duplicate.
            // They are preview for emotes, equip when equippable, the garage hint for items
            // without a vehicle that are not titles, the bio hint for titles, and the equipped
            // label when already equipped.
            if(m_previewButtonObject.activeSelf != (!m_duplicate && m_highlighted  && m_emote) )
            {
                m_previewButtonObject.SetActive(!m_duplicate && m_highlighted && m_emote);
            }
            
            if (m_equipButtonObject.activeSelf != (!m_duplicate  && m_highlighted && m_equippable))
            {
                m_equipButtonObject.SetActive( !m_duplicate && m_highlighted  && m_equippable);
            }
            if (m_equipGarageText.activeSelf != (!m_duplicate && m_highlighted && m_equipGarage && !m_isTitle))
            {
                m_equipGarageText.SetActive(!m_duplicate && m_highlighted && m_equipGarage && !m_isTitle);
            }
            if(m_equipBioText.activeSelf != (!m_duplicate && m_highlighted && m_isTitle))
            {
                m_equipBioText.SetActive(!m_duplicate && m_highlighted && m_isTitle);
            }
            if (m_equippedText.activeSelf != (!m_duplicate && m_highlighted && m_equipped))
            {
                m_equippedText.SetActive(!m_duplicate && m_highlighted && m_equipped);
            }
        }
    }
	
	/// <summary>
	/// Serializable fixed-size container of these slots, built with its element count.
	/// </summary>
	[System.Serializable] public class LootBoxDescriptionFixedArray : FixedArray<LootBoxDescription> { public LootBoxDescriptionFixedArray(int size):base(size) {} }
}
