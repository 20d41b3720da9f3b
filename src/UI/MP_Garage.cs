/*
 * Runs a three-step garage menu: the player picks a vehicle, then a customisation category, then
 * browses, equips or buys items in that category while a spawned avatar vehicle previews the
 * choice. SetPage moves between the steps and switches which panels are visible. GameUpdate runs
 * every frame: it watches the highlighted button or list entry, waits out a short cooldown before
 * LoadVehicle spawns a preview, drives the kill-screen animation and picks the prompt actions.
 * OnSelectCar, OnSelectType, OnSelectItem, OnBack and PreviewEmote are input actions that step
 * through the pages or act on the highlighted entry. They share m_currentProperties,
 * m_currentType, the cooldown flags and the spawned vehicle, and Open must run first to reset that
 * state and create the sound events that Close unlinks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Gameplay;
using Gameplay.Progression;
using Engine.Audio;
using Progression;
using Progression.Shared;
using static Progression.UnlockDescriptionTreeHelper;
using GameDesign;
using Player;
using Engine;
using Engine.Collections;
using Engine.UI;

namespace UI
{
    /// <summary>
    /// Menu page for the garage; the base class supplies m_currentSelected and SetSelected, which
    /// this page reads and drives at every step.
    /// </summary>
    public class MP_Garage : MenuPage
    {
        /// <summary>
        /// Computed once from the page's name string and returned by GetPageId, so any code hashing
        /// the same string finds this page.
        /// </summary>
        public static readonly int c_pageId = HashUtils.HashString("MP_Garage");
        /// <summary>
        /// Seconds a selection must stay unchanged before GameUpdate spawns the preview vehicle, so
        /// scrolling quickly past cars or skins does not create and destroy a vehicle on every
        /// frame. At 60 frames per second a frame lasts about 0.0167 s, so about 15 steady frames
        /// reach 0.25.
        /// </summary>
        private static float c_cooldownLength = 0.25f;

        /// <summary>
        /// The steps in the order that forward navigation visits them; OnBack walks them in
        /// reverse, and the value decides which branch GameUpdate, OnBack and PreviewEmote take.
        /// </summary>
        public enum EGaragePage
        {
            CarSelect = 0,
            AbilityType = 1,
            AbilityList = 2
        }

        public override int GetPageId()
        {
            return c_pageId;
        }

        /// <summary>
        /// Sets the page to CarSelect before the base open, so the panels and the default highlight
        /// are already in the first-step layout when the page appears.
        /// </summary>
        public override void Open(UiPage originatorPage)
        {
            SetPage(EGaragePage.CarSelect);

            base.Open(originatorPage);

            // Both lookups are cached in fields and reused on later opens; GameUpdate needs them
            // for rarity sprites and the kill-marker background.
            if (m_rarityProperties == null)
            {
                m_rarityProperties = GameAssetSystem.GetAsset<UiRarityProperties>();
            }

            if (m_commonProperties == null)
            {
                m_commonProperties = VehicleLoaderModule.Instance().CommonVehiclePropertiesCache;
            }

            // Reset state
            m_lastSelected = null;
            // With these cleared, the first highlighted car counts as a new selection in
            // GameUpdate, which rebuilds the counts and restarts the cooldown. The cleared
            // highlights also stop back-navigation from restoring a button from an earlier visit.
            m_lastSelectedItem = null;
            m_carSelectLastHighlight = null;
            m_abilityTypeLastHighlight = null;

            // All spawn, idle-animation and rotation requests go back to idle, so nothing pending
            // from a previous visit fires on the first frame.
            m_cooldown = 0.0f;
            m_triggered = false;
            m_triggerAnimationTimer = 0.0f;
            m_triggerAnimation = false;
            m_triggerRotations = false;

            // The spinner starts hidden; GameUpdate turns it back on whenever no valid vehicle is
            // shown.
            if (m_vehicleSpinner.activeSelf)
            {
                m_vehicleSpinner.SetActive(false);
            }

            // Each vehicle button is reset to its unset state and its selectable list is cleared;
            // null slots in the array are skipped.
            for (int j = 0; j < m_vehicleButtons.Length; ++j)
            {
                if (m_vehicleButtons[j] != null)
                {
                    m_vehicleButtons[j].Set(false);
                    m_vehicleButtons[j].SetSelectableList(null, null);
                }
            }

            // Hides the item detail graphics, which only the AbilityList step shows.
            if (m_abilityDescription.activeSelf)
            {
                m_abilityDescription.SetActive(false);
            }

            if (m_abilityElement.activeSelf)
            {
                m_abilityElement.SetActive(false);
            }

            if (m_gloatElement.activeSelf)
            {
                m_gloatElement.SetActive(false);
            }

            m_abilityIcon._SetActive(false);
            m_abilityIconBackground._SetActive(false);
            m_abilityBackground._SetActive(false);
            m_abilityShadow._SetActive(false);
            m_gloatIcon._SetActive(false);
            m_gloatBackground._SetActive(false);
            m_gloatShadow._SetActive(false);

            // The general sound event is always created, from an empty description; PreviewEmote
            // swaps in each emote's description before it plays and relies on this object
            // existing. The other three are created only when their editor-set description is
            // valid, so they can stay null, which is why each Play call checks them first.
            m_soundEvent = UiAudio.CreateUISoundEvent(new SoundEventDescription());
            if (m_purchaseItemSoundEventDescription.IsValid())
            {
                m_purchaseItemSoundEvent = UiAudio.CreateUISoundEvent(m_purchaseItemSoundEventDescription);
            }
            if (m_equipItemSoundEventDescription.IsValid())
            {
                m_equipItemSoundEvent = UiAudio.CreateUISoundEvent(m_equipItemSoundEventDescription);
            }
            if (m_carSelectedEventDescription.IsValid())
            {
                m_carSelectedSoundEvent = UiAudio.CreateUISoundEvent(m_carSelectedEventDescription);
            }
        }

        /// <summary>
        /// Undoes Open: hides the detail graphics, releases the sound events, destroys the preview
        /// vehicle and then hands over to the base close.
        /// </summary>
        public override void Close(UiPage causativePage, bool force = false) 
        {
            if (m_abilityDescription.activeSelf)
            {
                m_abilityDescription.SetActive(false);
            }

            if (m_abilityElement.activeSelf)
            {
                m_abilityElement.SetActive(false);
            }

            if (m_gloatElement.activeSelf)
            {
                m_gloatElement.SetActive(false);
            }

            m_abilityIcon._SetActive(false);
            m_abilityIconBackground._SetActive(false);
            m_abilityBackground._SetActive(false);
            m_abilityShadow._SetActive(false);
            m_gloatIcon._SetActive(false);
            m_gloatBackground._SetActive(false);
            m_gloatShadow._SetActive(false);

            // Only the general event is stopped before unlinking, since PreviewEmote may have left
            // it playing; each field is nulled so the next Open creates fresh events.
            if (m_soundEvent != null)
            {
                m_soundEvent.Stop(true);
                m_soundEvent.Unlink();
                m_soundEvent = null;
            }
            if (m_purchaseItemSoundEvent != null)
            {
                m_purchaseItemSoundEvent.Unlink();
                m_purchaseItemSoundEvent = null;
            }
            if (m_equipItemSoundEvent != null)
            {
                m_equipItemSoundEvent.Unlink();
                m_equipItemSoundEvent = null;
            }
            if (m_carSelectedSoundEvent != null)
            {
                m_carSelectedSoundEvent.Unlink();
                m_carSelectedSoundEvent = null;
            }

            // The avatar vehicle is destroyed so the preview does not stay in the frontend scene
            // after the page closes.
            if (m_currentVehicle != null)
            {
                AvatarVehicleModule.Instance().DestroyAvatarVehicle(m_currentVehicle);
            }

            base.Close(causativePage, force);
        }

        [ShowInUiEditor]
        public UiText m_textCar;

        [ShowInUiEditor]
        public UiText m_textAbilitiesUnlocked;

        [ShowInUiEditor]
        public UiText m_textAbilitiesTotal;

        [ShowInUiEditor]
        public UiText m_listTitle;

        [ShowInUiEditor]
        public UiListDescription m_list;

        [ShowInUiEditor]
        public GameObject m_panelSelect;

        [ShowInUiEditor]
        public GameObject m_panelAbilites;

        [ShowInUiEditor]
        public GameObject m_panelAbilityBottomRight;

        [ShowInUiEditor]
        public GameObject m_panelAbilityBottomLeft;

        [ShowInUiEditor]
        public GameObject m_panelAbilityTopRight;

        [ShowInUiEditor]
        public GameObject m_panelAbilityTopLeft;

        [ShowInUiEditor]
        public GameObject m_panelList;

        [ShowInUiEditor]
        public UiSelectable m_highlightSelect;

        [ShowInUiEditor]
        public UiSelectable m_highlightType;

        [ShowInUiEditor]
        public UiSelectable m_highlightList;

        [ShowInUiEditor]
        public PopupTrigger m_popupTriggerOutOfCoins;

        [ShowInUiEditor]
        public PopupTrigger m_popupTriggerBuyItem;

        /// <summary>
        /// Starts as an empty array; the editor fills it, and Open and SetPage skip null slots.
        /// </summary>
        [ShowInUiEditor]
        public UiButtonVehicleExtendedArray m_vehicleButtons = new UiButtonVehicleExtendedArray(0);

        [ShowInUiEditor]
        public GameObject m_vehicleSpinner;

        [ShowInUiEditor]
        public GameObject m_abilityDescription;

        [ShowInUiEditor]
        public GameObject m_abilityElement;

        [ShowInUiEditor]
        public UiImage m_abilityBackground;

        [ShowInUiEditor]
        public UiRawImage m_abilityIconBackground;

        [ShowInUiEditor]
        public UiRawImage m_abilityIcon;

        [ShowInUiEditor]
        public UiImage m_abilityShadow;

        [ShowInUiEditor]
        public UiText m_abilityDescriptionText;

        /// <summary>
        /// Indexed by EVehicleCustomisationType value in SetPage, one slot per enum member, with
        /// empty slots left null.
        /// </summary>
        [ShowInUiEditor]
        public UiButtonAbilityPanelArray m_abilityTypeButtons = new UiButtonAbilityPanelArray();

        [ShowInUiEditor]
        public Engine.UI.Scrollbar m_scrollbar;

        [ShowInUiEditor]
        public GameObject m_gloatElement;

        [ShowInUiEditor]
        public UiRawImage m_gloatIcon;

        [ShowInUiEditor]
        public UiRawImage m_gloatBackground;

        [ShowInUiEditor]
        public UiImage m_gloatShadow;

        [ShowInUiEditor]
        public SoundEventDescription m_purchaseItemSoundEventDescription;

        [ShowInUiEditor]
        public SoundEventDescription m_equipItemSoundEventDescription;

        [ShowInUiEditor]
        public SoundEventDescription m_carSelectedEventDescription;

        /// <summary>
        /// Offset currently added to the ability icon's position; ApplyOffset subtracts it before
        /// adding a new one, so offsets never pile up.
        /// </summary>
        private float m_currentOffsetX;
        private float m_currentOffsetY;

        /// <summary>
        /// The active step; it is written only by SetPage.
        /// </summary>
        private EGaragePage m_garagePage;
        /// <summary>
        /// Category being browsed. It starts as VehicleSkin and is changed only by OnSelectType;
        /// BuildList, LoadVehicle and BuyUnlock all depend on it.
        /// </summary>
        private EVehicleCustomisationType m_currentType = EVehicleCustomisationType.VehicleSkin;
        private UiRarityProperties m_rarityProperties;
        private CommonVehicleProperties m_commonProperties;
        /// <summary>
        /// Holds the list entries. BuildList clears and refills it, and SetPage attaches it to the
        /// scrolling list.
        /// </summary>
        private StandardListContentProvider m_listContentProvider = new StandardListContentProvider();
        /// <summary>
        /// Steps through the frames of a kill-screen sprite sheet and gives the UV rect of the
        /// current frame.
        /// </summary>
        private TwoDAnimationHelper m_killGraphicAnimator = new TwoDAnimationHelper();

        /// <summary>
        /// Seconds the current selection has stayed unchanged; it is reset to zero whenever the
        /// selection changes.
        /// </summary>
        private float m_cooldown;
        /// <summary>
        /// Set once the preview for the current selection has been requested, so the cooldown
        /// branch loads it only once.
        /// </summary>
        private bool m_triggered;
        /// <summary>
        /// Seconds since the last vehicle spawn; the idle animation waits for it to reach one
        /// second.
        /// </summary>
        private float m_triggerAnimationTimer;
        /// <summary>
        /// Set to true by a spawn, and cleared by GameUpdate once audio and the idle animation have
        /// started.
        /// </summary>
        private bool m_triggerAnimation;
        /// <summary>
        /// Set to true by a spawn, and cleared by GameUpdate once frontend rotations are enabled on
        /// a valid vehicle.
        /// </summary>
        private bool m_triggerRotations;
        /// <summary>
        /// Game object highlighted on the last frame of the car or type step; comparing it with
        /// m_currentSelected detects a change of highlight.
        /// </summary>
        private GameObject m_lastSelected;
        /// <summary>
        /// List entry seen on the last frame of the list step; a mismatch rebuilds the detail
        /// graphics or restarts the skin cooldown.
        /// </summary>
        private ListEntryDescription m_lastSelectedItem;
        /// <summary>
        /// Car button that was confirmed, restored as the highlight when OnBack returns to
        /// CarSelect.
        /// </summary>
        private UiSelectable m_carSelectLastHighlight;
        private UiSelectable m_abilityTypeLastHighlight;

        /// <summary>
        /// Spawned preview vehicle, or null. It is created only by LoadVehicle, and every destroy
        /// path nulls it and clears both trigger flags, except in Close and SetPage.
        /// </summary>
        private GDAvatarVehicleObject m_currentVehicle;
        /// <summary>
        /// Vehicle being customised. It is set by BuildVehicleCountString when the car highlight
        /// changes and by LoadVehicle, and is read by the list, count, equip and buy paths.
        /// </summary>
        private VehicleProperties m_currentProperties;

        /// <summary>
        /// Kill-screen graphic being animated; while it is null, GameUpdate shows the full gloat
        /// texture instead of a frame.
        /// </summary>
        private GDKillScreenGraphic m_killGraphic;

        /// <summary>
        /// Reused to format the total count without building a new builder on every highlight
        /// change.
        /// </summary>
        public StringBuilder m_stringBuilder = new StringBuilder(16);

        /// <summary>
        /// General sound event used only for emote previews; it exists between Open and Close.
        /// </summary>
        private SoundEvent m_soundEvent;
        private SoundEvent m_purchaseItemSoundEvent;
        private SoundEvent m_equipItemSoundEvent;
        private SoundEvent m_carSelectedSoundEvent;

        /// <summary>
        /// Per-frame driver. It first handles the pending vehicle rotation and idle animation and
        /// shows the spinner, then runs the branch for the current step, and last picks the prompt
        /// actions for the highlighted list entry. Selection changes are found by comparing with
        /// the stored last selection rather than through events, so switching the highlight alone
        /// is enough to restart the cooldown and rebuild the text.
        /// </summary>
        public override void GameUpdate(UiTimeDelta timeDelta) 
        {
            base.GameUpdate(timeDelta);

            // A new vehicle may not report IsValid right away, so the rotation request stays
            // pending until it does and is then applied once.
            if (m_triggerRotations && m_currentVehicle != null && m_currentVehicle.IsValid)
            {
                m_currentVehicle.EnableFrontendRotations(true);
                m_triggerRotations = false;
            }

            // The timer uses Time.deltaTime and starts at spawn. After one second, audio and the
            // idle animation start, but only once the vehicle is valid; until then the check
            // repeats every frame.
            if (m_currentVehicle != null && m_triggerAnimation)
            {
                m_triggerAnimationTimer += Time.deltaTime;
                if (m_triggerAnimationTimer >= 1.0f)
                {
                    if (m_currentVehicle.IsValid)
                    {
                        m_currentVehicle.AvatarVehicleAudioComponent.Activate();
                        m_currentVehicle.Animations.PlayIdleAnim();
                        m_triggerAnimation = false;
                    }
                }
            }

            // The spinner is shown whenever there is no valid vehicle, for example while one is
            // loading or after none was spawned.
            bool show = !(m_currentVehicle != null && m_currentVehicle.IsValid);

            // Check we're not showing a bespoke model here instead.
            if (m_garagePage == EGaragePage.AbilityList)
            {
                if (m_currentType == EVehicleCustomisationType.KillMarker
                    || m_currentType == EVehicleCustomisationType.KillScreenGraphic)
                {
                    show = false;
                }
            }

            // The spinner's state changes only on a difference. When it hides on the car step, the
            // newly spawned car has just become valid, and that moment plays the car-selected
            // sound.
            if (m_vehicleSpinner.activeSelf != show)
            {
                if (!show && m_garagePage == EGaragePage.CarSelect)
                {
                    if(m_carSelectedSoundEvent != null)
                    {
                        m_carSelectedSoundEvent.Play();
                    }                    
                }
                m_vehicleSpinner.SetActive(show);
            }

            switch (m_garagePage)
            {
                // Example: the highlight moves to another car button. The counts are rebuilt, the
                // old vehicle is destroyed and the cooldown restarts at 0. After 0.25 s on the
                // same button, LoadVehicle spawns the car with its saved customisation, and
                // m_triggered stops any further load.
                case EGaragePage.CarSelect:
                    if (m_currentSelected != null)
                    {
                        if (m_lastSelected != m_currentSelected.gameObject)
                        {
                            // Besides writing the count text, this sets m_currentProperties to the
                            // highlighted car, which later steps rely on.
                            BuildVehicleCountString(m_currentSelected);
                            m_cooldown = 0.0f;
                            m_triggered = false;
                            m_lastSelected = m_currentSelected.gameObject;
                            if (m_currentVehicle != null)
                            {
                                AvatarVehicleModule.Instance().DestroyAvatarVehicle(m_currentVehicle);
                                m_currentVehicle = null;
                                m_triggerAnimation = false;
                                m_triggerRotations = false;
                            }
                        }
                        else if (!m_triggered)
                        {
                            m_cooldown += Time.deltaTime;
                            if (m_cooldown >= c_cooldownLength)
                            {
                                // Only vehicle buttons trigger a load. For any other selectable
                                // m_triggered stays false, so the cooldown keeps growing but
                                // nothing spawns.
                                UiButtonVehicle buttonVehicle = m_currentSelected as UiButtonVehicle;
                                if (buttonVehicle != null)
                                {
                                    LoadVehicle(buttonVehicle.m_vehicleProperties, null);
                                    m_triggered = true;
                                }
                            }
                        }
                    }
                    break;

                // This step only refreshes the owned and total counts for the highlighted
                // category; the vehicle is not reloaded.
                case EGaragePage.AbilityType:
                    if (m_currentSelected != null && m_lastSelected != m_currentSelected.gameObject)
                    {
                        BuildTypeCountString(m_currentSelected);
                        m_lastSelected = m_currentSelected.gameObject;
                    }
                    break;

                // For kill markers and kill screens, the detail panel is rebuilt when the entry
                // changes. For emotes, only the scrollbar is synced. For skins, the preview
                // vehicle is respawned after the cooldown.
                case EGaragePage.AbilityList:
                    bool hasElement = false;

                    bool showKillImage = false;

                    // These two types show their own graphic instead of a vehicle, so the detail
                    // panel is filled from the entry's unlock description.
                    if (m_currentType == EVehicleCustomisationType.KillMarker
                        || m_currentType == EVehicleCustomisationType.KillScreenGraphic)
                    {
                        ListEntryDescription entry = m_list.GetEntry();
                        if (entry != null)
                        {
                            if (m_lastSelectedItem != entry)
                            {
                                CustomisationItemEntryDescription item = entry as CustomisationItemEntryDescription;
                                // Cleared first so that an entry that is not a kill screen stops
                                // the previous animation on later frames.
                                m_killGraphic = null;
                                if (item != null)
                                {
                                    // The icon background is hidden by default; only the
                                    // kill-marker branch turns it back on.
                                    m_abilityIconBackground._SetActive(false);
                                    UnlockDescription unlock = item.Content;
                                    if (m_rarityProperties != null)
                                    {
                                        // The highlight ring sprite comes from the unlock's
                                        // rarity; if that rarity has no entry, the previous sprite
                                        // is kept.
                                        RarityElement rarity = m_rarityProperties.GetElementFromId(unlock.m_rarityType);
                                        if (rarity != null)
                                        {
                                            m_abilityBackground.sprite = rarity.HoloCircleHighlight;
                                        }
                                    }
                                    // Show gloat picture
                                    if(m_currentType == EVehicleCustomisationType.KillScreenGraphic)
                                    {
                                        KillScreenDescription killScreen = unlock as KillScreenDescription;
                                        if(killScreen != null)
                                        {
                                            showKillImage = true;

                                            m_killGraphic = killScreen.KillScreenGraphic;
                                            // The animator is given the sheet's frame grid and
                                            // total time, and the first frame's UV rect is shown
                                            // at once, before any UpdateFrame.
                                            m_killGraphicAnimator.setAnimation(m_killGraphic.FramesInX, m_killGraphic.FramesInY, m_killGraphic.TotalAnimationTime);

                                            m_gloatIcon.texture = m_killGraphic.KillEmoji;
                                            m_gloatIcon.uvRect = m_killGraphicAnimator.CurrentFrameRect;

                                            m_abilityDescriptionText.SetTranslation(Localisation.GetTranslation("lng_description_gloats"));
                                        }
                                    }
                                    else if (m_currentType == EVehicleCustomisationType.KillMarker)
                                    {
                                        KillMarkerDescription killMarker = unlock as KillMarkerDescription;
                                        if (killMarker != null)
                                        {
                                            m_abilityIcon.texture = killMarker.KillMarker.Texture;
                                            m_abilityIconBackground.texture = m_commonProperties.KillMarkerBackground;
                                            m_abilityIconBackground._SetActive(true);

                                            // Moves the icon by the marker's own offset, replacing
                                            // the offset used for the previous entry.
                                            ApplyOffset(killMarker.KillMarker.XOffset, 
                                                killMarker.KillMarker.YOffset);

                                            m_abilityDescriptionText.SetTranslation(Localisation.GetTranslation("lng_description_grave_stamps"));
                                        }
                                    }
                                    else if (m_currentType == EVehicleCustomisationType.Emote)
                                    {
                                        UnlockTypeProperties unlockProperties = GameAssetSystem.GetAsset<ProgressionProperties>().UnlockTypes[(int)unlock.GetUnlockType()];
                                        m_abilityIcon.texture = unlockProperties.m_icon.texture;

                                        ApplyOffset(0, 0);
                                    }
                                }

                                // Stored so the next frame takes the animation branch below
                                // instead of rebuilding.
                                m_lastSelectedItem = entry;

                                // Update visual representation of index
                                m_scrollbar.CurrentIndex = m_list.GetListInstance().CurrentIndex;
                            }
                            else
                            {
                                // Same entry as last frame: a kill screen advances one animation
                                // step, and anything else shows the whole texture with the UV rect
                                // (0,0,1,1).
                                if(m_killGraphic != null)
                                {                                    
                                    showKillImage = true;
                                    m_killGraphicAnimator.UpdateFrame();
                                    m_gloatIcon.uvRect = m_killGraphicAnimator.CurrentFrameRect;
                                }
                                else
                                {
                                    m_gloatIcon.uvRect = new Rect(0, 0, 1, 1);
                                }
                            }

                            if (!m_abilityDescription.activeSelf)
                            {
                                m_abilityDescription.SetActive(true);
                            }

                            if (!m_abilityElement.activeSelf)
                            {
                                m_abilityElement.SetActive(true);
                            }

                            // The gloat element is toggled only on change, following whether the
                            // current entry is a kill screen.
                            if (m_gloatElement.activeSelf != showKillImage)
                            {
                                m_gloatElement.SetActive(showKillImage);
                            }

                            // A kill screen shows the gloat icon group and hides the ability icon
                            // group; a kill marker does the opposite. The ability background stays
                            // hidden in both cases and the description text stays visible.
                            if (showKillImage)
                            {
                                m_gloatIcon._SetActive(true);
                                m_gloatBackground._SetActive(true);
                                m_gloatShadow._SetActive(true);
                                m_abilityIcon._SetActive(false);
                                m_abilityBackground._SetActive(false);
                                m_abilityShadow._SetActive(false);
                                m_abilityDescriptionText._SetActive(true);
                            }
                            else
                            {
                                m_gloatIcon._SetActive(false);
                                m_gloatBackground._SetActive(false);
                                m_gloatShadow._SetActive(false);
                                m_abilityIcon._SetActive(true);
                                m_abilityBackground._SetActive(false);
                                m_abilityShadow._SetActive(true);
                                m_abilityDescriptionText._SetActive(true);
                            }


                            // Tells the check below that there is a detail panel to keep shown.
                            hasElement = true;
                        }
                    }
                    else if (m_currentType == EVehicleCustomisationType.Emote)
                    {
                        // Update visual representation of index
                        m_scrollbar.CurrentIndex = m_list.GetListInstance().CurrentIndex;
                    }

                    // Reached for an empty list and for every type other than kill markers and
                    // kill screens, so the detail panel and icons are hidden.
                    if (!hasElement)
                    {
                        if (m_abilityDescription.activeSelf)
                        {
                            m_abilityDescription.SetActive(false);
                        }

                        if (m_abilityElement.activeSelf)
                        {
                            m_abilityElement.SetActive(false);
                        }

                        m_abilityIcon._SetActive(false);
                        m_abilityIconBackground._SetActive(false);
                        m_abilityBackground._SetActive(false);
                    }

                    // Skins use the same change-then-cooldown scheme as the car step, but keyed on
                    // the list entry. After 0.25 s on one entry, the current car is loaded with
                    // that skin in place of the saved one.
                    if(m_currentType == EVehicleCustomisationType.VehicleSkin)
                    {
                        ListEntryDescription entry = m_list.GetEntry();

                        if(entry != null)
                        {
                            if(m_lastSelectedItem != entry)
                            {
                                // Current item has changed, reset timer and destroy vehicle
                                m_cooldown = 0.0f;
                                m_triggered = false;

                                m_lastSelectedItem = entry;

                                // Update visual representation of index
                                m_scrollbar.CurrentIndex = m_list.GetListInstance().CurrentIndex;

                                if (m_currentVehicle != null)
                                {
                                    AvatarVehicleModule.Instance().DestroyAvatarVehicle(m_currentVehicle);
                                    m_currentVehicle = null;
                                    m_triggerAnimation = false;
                                    m_triggerRotations = false;
                                }
                            }
                            else if (!m_triggered)
                            {
                                m_cooldown += Time.deltaTime;
                                if (m_cooldown >= c_cooldownLength)
                                {
                                    CustomisationItemEntryDescription item = entry as CustomisationItemEntryDescription;
                                    if (item != null)
                                    {
                                        UnlockDescription unlock = item.Content;

                                        // The unlock is passed as an override for the current
                                        // type's slot; LoadVehicle respawns only if the resulting
                                        // vehicle name or skin differs from the current preview.
                                        LoadVehicle(m_currentProperties, unlock);

                                        m_triggered = true;
                                    }
                                }
                            }
                        }
                    }

                    break;
            }

            // For purchasable items, display different prompts
            if (m_garagePage == EGaragePage.AbilityList)
            {
                // Runs every frame on the list step, so the prompts always match the highlighted
                // entry. An entry flagged IsDLC that the persona does not own gets the "lockedDlc"
                // actions, a visible description and the "lng_available_to_buy" text. Anything
                // else gets the emote or default actions.
                CustomisationItemEntryDescription entry = m_list.GetEntry() as CustomisationItemEntryDescription;
                if (entry != null)
                {
                    Persona persona = PersonaManager.Instance().LocalLeadPersona;
                    DAOPlayerUnlocks daoPlayerUnlocks = persona.GetDAO<DAOPlayerUnlocks>();
                    if (entry.IsDLC && !daoPlayerUnlocks.HasUnlock(entry.Content))
                    {
                        m_list.SetActions("lockedDlc");
                        if (!m_abilityDescription.activeSelf)
                        {
                            m_abilityDescription.SetActive(true);
                        }
                        m_abilityDescriptionText.SetTranslation(Localisation.GetTranslation("lng_available_to_buy"));
                        m_abilityDescriptionText._SetActive(true);
                    }
                    else
                    {
                        if (m_currentType == EVehicleCustomisationType.Emote)
                        {
                            m_list.SetActions("emoteItem");
                        }
                        else
                        {
                            m_list.SetActions("default");
                        }
                        // For owned or non-DLC entries, the description text stays visible only
                        // for the two types whose detail panel sets it.
                        if (m_currentType == EVehicleCustomisationType.KillScreenGraphic || m_currentType == EVehicleCustomisationType.KillMarker)
                        {
                            m_abilityDescriptionText._SetActive(true);
                        }
                        else
                        {
                            m_abilityDescriptionText._SetActive(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the icon from the previously applied offset to a new one. Example: the icon sits
        /// at x = 105 with offset 5 stored; ApplyOffset(12, 0) gives 105 - 5 + 12 = 112 and stores
        /// 12, and a later ApplyOffset(0, 0) returns it to 100.
        /// </summary>
        void ApplyOffset(float x, float y)
        {
            Vector3 pos = new Vector3(
                m_abilityIcon.rectTransform.localPosition.x - m_currentOffsetX + x,
                m_abilityIcon.rectTransform.localPosition.y - m_currentOffsetY + y,
                m_abilityIcon.rectTransform.localPosition.z
            );
            m_abilityIcon.rectTransform.localPosition = pos;
            m_currentOffsetX = x;
            m_currentOffsetY = y;
        }

        /// <summary>
        /// Confirming a car loads it at once, bypassing the cooldown, and sets m_triggered so
        /// GameUpdate does not load it again. The highlight is remembered for OnBack. The page
        /// moves on even when the selection is not a vehicle button.
        /// </summary>
        [UiActionable]
        public void OnSelectCar()
        {
            UiButtonVehicle buttonVehicle = m_currentSelected as UiButtonVehicle;
            if (buttonVehicle != null)
            {
                LoadVehicle(buttonVehicle.m_vehicleProperties, null);
                m_triggered = true;
            }
            m_carSelectLastHighlight = m_currentSelected;
            SetPage(EGaragePage.AbilityType);
        }

        /// <summary>
        /// Only ability panel buttons proceed. The category is read from the button before SetPage,
        /// because SetPage builds the list for m_currentType.
        /// </summary>
        [UiActionable]
        public void OnSelectType()
        {
            UiButtonAbilityPanel buttonAbilityPanel = m_currentSelected as UiButtonAbilityPanel;
            if (buttonAbilityPanel != null)
            {
                m_abilityTypeLastHighlight = m_currentSelected;
                m_currentType = buttonAbilityPanel.m_typeId;
                SetPage(EGaragePage.AbilityList);
            }
        }

        /// <summary>
        /// Acts on the highlighted entry and does nothing if it is already the selected item for
        /// this category on this car. An owned item is equipped, and on success it is removed from
        /// the new list, saved to the cloud and the equip sound plays. An affordable unowned item
        /// opens the buy popup carrying the unlock. Anything else opens the out-of-coins popup.
        /// </summary>
        [UiActionable]
        public void OnSelectItem()
        {
            CustomisationItemEntryDescription entry = m_list.GetEntry() as CustomisationItemEntryDescription;
            if (entry != null)
            {
                Persona persona = PersonaManager.Instance().LocalLeadPersona;
                DAOPlayerUnlocks daoPlayerUnlocks = persona.GetDAO<DAOPlayerUnlocks>();
                DAOPlayerCustomisation daoPlayerCustomisation = persona.GetDAO<DAOPlayerCustomisation>();
                CustomisationSystem customisationSystem = CustomisationSystem.Instance();
                ProgressionSystem progressionSystem = ProgressionSystem.Instance();
                UnlockDescription unlock = entry.Content;
                // The saved choice for the current car decides whether the entry is already
                // equipped.
                VehicleChoice choice = daoPlayerCustomisation.GetVehicleCustomisation(m_currentProperties, daoPlayerUnlocks, false);
                if (choice.GetSelectedUnlockDescription(m_currentType) != unlock)
                {
                    // Item has already been unlocked?
                    if (daoPlayerUnlocks.HasUnlock(unlock))
                    {
                        if (customisationSystem.SelectCustomisation(persona, unlock, m_currentProperties))
                        {
                            daoPlayerUnlocks.RemoveFromNewList(unlock);
                            persona.TriggerCloudSave();
                            if (m_equipItemSoundEvent != null)
                            {
                                m_equipItemSoundEvent.Play();
                            }
                        }
                    }
                    else if (progressionSystem.CanAfford(persona, unlock))
                    {
                        PopupData popup = new PopupData(m_popupTriggerBuyItem);
                        popup.UnlockData = unlock;
                        // Placeholders are filled separately in title and body. "[name]" becomes
                        // the translated item name and "[cost]" becomes GetCostOfUnlock's number
                        // as text, so a cost of 500 gives "500".
                        popup.TextTitle = popup.TextTitle.Replace("[name]", Localisation.GetTranslation(unlock.m_nameLocTag));
                        popup.TextTitle = popup.TextTitle.Replace("[cost]", progressionSystem.GetCostOfUnlock(unlock).ToString());
                        popup.TextBody = popup.TextBody.Replace("[name]", Localisation.GetTranslation(unlock.m_nameLocTag));
                        popup.TextBody = popup.TextBody.Replace("[cost]", progressionSystem.GetCostOfUnlock(unlock).ToString());
                        PopupSystem.Trigger(popup,this);
                    }
                    else
                    {
                        PopupSystem.Trigger(m_popupTriggerOutOfCoins, this);
                    }
                }
            }
        }

        /// <summary>
        /// Steps back one page. From CarSelect it leaves the garage through the menu system. From
        /// the later steps it returns with forward = false, so the remembered highlight and its
        /// counts are restored.
        /// </summary>
        [UiActionable]
        public void OnBack()
        {
            switch(m_garagePage)
            {
                case EGaragePage.CarSelect:
                    MenuSystem.Instance().Back();
                    break;

                case EGaragePage.AbilityType:
                    SetPage(EGaragePage.CarSelect, false);
                    break;

                case EGaragePage.AbilityList:
                    {
                        // Leaving the list clears the new flag only for the entry highlighted at
                        // that moment, then saves to the cloud either way.
                        CustomisationItemEntryDescription entry = m_list.GetEntry() as CustomisationItemEntryDescription;
                        if (entry != null)
                        {
                            Persona persona = PersonaManager.Instance().LocalLeadPersona;
                            DAOPlayerUnlocks daoPlayerUnlocks = persona.GetDAO<DAOPlayerUnlocks>();
                            UnlockDescription unlock = entry.Content;
                            daoPlayerUnlocks.RemoveFromNewList(unlock);
                        }
                        PersonaManager.Instance().LocalLeadPersona.TriggerCloudSave();                        
                        // Reloading with no override brings back the saved customisation, so a
                        // skin that was only being previewed is dropped; the vehicle is respawned
                        // only if its name or skin changes.
                        LoadVehicle(m_currentProperties, null);
                        SetPage(EGaragePage.AbilityType, false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds the choice to display: the saved customisation, or a new choice built from it
        /// with the current type's slot set to the unlock's name. An existing vehicle is kept when
        /// its name and skin description match, for example when the previewed skin is the one
        /// already saved. Otherwise it is destroyed and a new one is spawned. m_currentProperties
        /// is updated in every case.
        /// </summary>
        void LoadVehicle(VehicleProperties properties, UnlockDescription unlockItem)
        {
            VehicleChoice vc = null;
            bool isNew = false;
            Persona persona = PersonaManager.Instance().LocalLeadPersona;
            DAOPlayerCustomisation daoPlayerCustomisation = persona.GetDAO<DAOPlayerCustomisation>();
            DAOPlayerUnlocks daoPlayerUnlocks = persona.GetDAO<DAOPlayerUnlocks>();
            VehicleChoice customisationChoice = daoPlayerCustomisation.GetVehicleCustomisation(properties, daoPlayerUnlocks, false);
            // If new choice, spoof it
            if (unlockItem != null)
            {
                vc = new VehicleChoice(customisationChoice);
                // The slot is indexed by the current type, so a skin preview writes the
                // VehicleSkin slot.
                vc.m_selectedUnlocks[(int)m_currentType] = unlockItem.name;
            }
            else
            {
                vc = customisationChoice;
            }

            if (m_currentVehicle != null)
            {
                if (m_currentVehicle.VehicleChoice.VehicleName != vc.VehicleName ||
                    m_currentVehicle.VehicleChoice.SkinDescription != vc.SkinDescription)
                {
                    AvatarVehicleModule.Instance().DestroyAvatarVehicle(m_currentVehicle);
                    m_currentVehicle = null;
                    m_triggerAnimation = false;
                    m_triggerRotations = false;
                    isNew = true;
                }
            }
            else
            {
                isNew = true;
            }

            // Set even when no new vehicle is spawned, so later list, equip and buy calls target
            // this car.
            m_currentProperties = properties;

            if (isNew)
            {
                // A new vehicle goes to garage car position 0 of the current frontend scene. With
                // no scene, m_currentVehicle stays null and GameUpdate keeps the spinner visible.
                UiFrontendWorldScene scene = FrontendWorldSceneSystem.Instance().GetCurrentScene();
                if (scene != null)
                {
                    Transform position = scene.GetCarPosition(UiFrontendWorldScene.EPosition.Garage, 0).transform;
                    m_currentVehicle = AvatarVehicleModule.Instance().CreateAvatarVehicle(properties.LocalisationTag, vc, position);
                    // These flags hand the vehicle to GameUpdate, which enables rotations once the
                    // vehicle is valid and starts audio and the idle animation one second later.
                    m_triggerRotations = true;
                    m_triggerAnimation = true;
                    m_triggerAnimationTimer = 0.0f;
                }
            }
        }

        /// <summary>
        /// Purchase entry point, taking the unlock to buy. It does nothing for null, for the item
        /// already equipped, or for an owned item. When the player cannot afford it, the
        /// out-of-coins popup opens; when BuyUnlock reports failure, nothing changes.
        /// </summary>
        public void BuyUnlock(UnlockDescription item)
        {
            if (item != null)
            {
                Persona persona = PersonaManager.Instance().LocalLeadPersona;
                DAOPlayerUnlocks daoPlayerUnlocks = persona.GetDAO<DAOPlayerUnlocks>();
                DAOPlayerCustomisation daoPlayerCustomisation = persona.GetDAO<DAOPlayerCustomisation>();
                ProgressionSystem progressionSystem = ProgressionSystem.Instance();

                VehicleChoice choice = daoPlayerCustomisation.GetVehicleCustomisation(m_currentProperties, daoPlayerUnlocks, false);
                if (choice.GetSelectedUnlockDescription(m_currentType) != item &&
                    !daoPlayerUnlocks.HasUnlock(item))
                {
                    if (progressionSystem.CanAfford(persona, item))
                    {
                        if (progressionSystem.BuyUnlock(persona, item))
                        {
                            // Refreshes the category counts for the remembered type panel, so the
                            // owned number includes the purchase when the player goes back.
                            BuildTypeCountString(m_abilityTypeLastHighlight);

                            persona.TriggerCloudSave();
                            if (m_purchaseItemSoundEvent != null)
                            {
                                m_purchaseItemSoundEvent.Play();
                            }
                        }
                    }
                    else
                    {
                        PopupSystem.Trigger(m_popupTriggerOutOfCoins, this);
                    }
                }
            }
        }

        /// <summary>
        /// Records the step, then sets every panel and detail graphic's visibility for it. With
        /// forward the step's default highlight is selected. Going back restores the remembered
        /// highlight and rebuilds its counts. Every branch marks the prompts dirty so the button
        /// hints follow the new step.
        /// </summary>
        private void SetPage(EGaragePage pageId, bool forward = true)
        {
            m_garagePage = pageId;
            switch (pageId)
            {
                case EGaragePage.CarSelect:
                    {
                        if (!m_panelSelect.activeSelf)
                        {
                            m_panelSelect.SetActive(true);
                        }
                        if (m_panelAbilites.activeSelf)
                        {
                            m_panelAbilites.SetActive(false);
                        }
                        if (m_panelAbilityBottomRight.activeSelf)
                        {
                            m_panelAbilityBottomRight.SetActive(false);
                        }
                        if (m_panelAbilityTopRight.activeSelf)
                        {
                            m_panelAbilityTopRight.SetActive(false);
                        }
                        if (m_panelAbilityBottomLeft.activeSelf)
                        {
                            m_panelAbilityBottomLeft.SetActive(false);
                        }
                        if (m_panelAbilityTopLeft.activeSelf)
                        {
                            m_panelAbilityTopLeft.SetActive(false);
                        }
                        if (m_panelList.activeSelf)
                        {
                            m_panelList.SetActive(false);
                        }

                        m_scrollbar._SetActive(false);

                        if (m_abilityDescription.activeSelf)
                        {
                            m_abilityDescription.SetActive(false);
                        }

                        if (m_abilityElement.activeSelf)
                        {
                            m_abilityElement.SetActive(false);
                        }
                        m_abilityIcon._SetActive(false);
                        m_abilityBackground._SetActive(false);
                        m_abilityShadow._SetActive(false);

                        if (m_gloatElement.activeSelf)
                        {
                            m_gloatElement.SetActive(false);
                        }

                        m_gloatIcon._SetActive(false);
                        m_gloatBackground._SetActive(false);
                        m_gloatShadow._SetActive(false);

                        if (forward)
                        {
                            SetSelected(m_highlightSelect);
                        }
                        else
                        {
                            // Going back to cars resets every vehicle button before the remembered
                            // one is selected again.
                            for (int i = 0; i < m_vehicleButtons.Length; ++i)
                            {
                                if (m_vehicleButtons[i] != null)
                                {
                                    m_vehicleButtons[i].Set(false);
                                }
                            }
                            // This also resets m_currentProperties to the remembered car.
                            BuildVehicleCountString(m_carSelectLastHighlight);
                            SetSelected(m_carSelectLastHighlight);
                        }
                        OverlaySystem.Instance().SetPromptDirty();
                    }
                    break;

                case EGaragePage.AbilityType:
                    {
                        if (m_panelSelect.activeSelf)
                        {
                            m_panelSelect.SetActive(false);
                        }
                        if (!m_panelAbilites.activeSelf)
                        {
                            m_panelAbilites.SetActive(true);
                        }
                        if (!m_panelAbilityBottomRight.activeSelf)
                        {
                            m_panelAbilityBottomRight.SetActive(true);
                        }
                        if (!m_panelAbilityTopRight.activeSelf)
                        {
                            m_panelAbilityTopRight.SetActive(true);
                        }
                        if (!m_panelAbilityBottomLeft.activeSelf)
                        {
                            m_panelAbilityBottomLeft.SetActive(true);
                        }
                        if (!m_panelAbilityTopLeft.activeSelf)
                        {
                            m_panelAbilityTopLeft.SetActive(true);
                        }
                        if (m_panelList.activeSelf)
                        {
                            m_panelList.SetActive(false);
                        }

                        m_scrollbar._SetActive(false);

                        if (m_abilityDescription.activeSelf)
                        {
                            m_abilityDescription.SetActive(false);
                        }

                        if (m_abilityElement.activeSelf)
                        {
                            m_abilityElement.SetActive(false);
                        }
                        m_abilityIcon._SetActive(false);
                        m_abilityIconBackground._SetActive(false);
                        m_abilityBackground._SetActive(false);
                        m_abilityShadow._SetActive(false);

                        if (m_gloatElement.activeSelf)
                        {
                            m_gloatElement.SetActive(false);
                        }

                        m_gloatIcon._SetActive(false);
                        m_gloatBackground._SetActive(false);
                        m_gloatShadow._SetActive(false);

                        // The loop runs once per enum value, matching the array's indexing by
                        // type; null slots are skipped.
                        for (int i = 0; i < EnumUtils.Count<EVehicleCustomisationType>(); ++i)
                        {
                            if (m_abilityTypeButtons[i] != null)
                            {
                                m_abilityTypeButtons[i].Set();
                            }
                        }

                        if (forward)
                        {
                            SetSelected(m_highlightType);
                        }
                        else
                        {
                            BuildTypeCountString(m_abilityTypeLastHighlight);
                            SetSelected(m_abilityTypeLastHighlight);
                        }
                        OverlaySystem.Instance().SetPromptDirty();
                    }
                    break;

                case EGaragePage.AbilityList:
                    {
                        // Destroy current avatar for types that show their own graphic
                        if (m_currentType == EVehicleCustomisationType.KillMarker
                            || m_currentType == EVehicleCustomisationType.KillScreenGraphic)
                        {
                            if (m_currentVehicle != null)
                            {
                                AvatarVehicleModule.Instance().DestroyAvatarVehicle(m_currentVehicle);
                            }
                        }

                        if (m_panelSelect.activeSelf)
                        {
                            m_panelSelect.SetActive(false);
                        }
                        if (!m_panelAbilites.activeSelf)
                        {
                            m_panelAbilites.SetActive(true);
                        }
                        if (m_panelAbilityBottomRight.activeSelf)
                        {
                            m_panelAbilityBottomRight.SetActive(false);
                        }
                        if (m_panelAbilityTopRight.activeSelf)
                        {
                            m_panelAbilityTopRight.SetActive(false);
                        }
                        if (m_panelAbilityBottomLeft.activeSelf)
                        {
                            m_panelAbilityBottomLeft.SetActive(false);
                        }
                        if (m_panelAbilityTopLeft.activeSelf)
                        {
                            m_panelAbilityTopLeft.SetActive(false);
                        }
                        if (!m_panelList.activeSelf)
                        {
                            m_panelList.SetActive(true);
                        }

                        m_scrollbar._SetActive(true);

                        if (m_abilityDescription.activeSelf)
                        {
                            m_abilityDescription.SetActive(false);
                        }

                        if (m_abilityElement.activeSelf)
                        {
                            m_abilityElement.SetActive(false);
                        }
                        m_abilityIcon._SetActive(false);
                        m_abilityIconBackground._SetActive(false);
                        m_abilityBackground._SetActive(false);
                        m_abilityShadow._SetActive(false);

                        if (m_gloatElement.activeSelf)
                        {
                            m_gloatElement.SetActive(false);
                        }

                        m_gloatIcon._SetActive(false);
                        m_gloatBackground._SetActive(false);
                        m_gloatShadow._SetActive(false);

                        // The list title comes from the chosen category.
                        m_listTitle.text = UiButtonAbilityPanel.GetTitle(m_currentType);

                        // The list is filled before the content provider is attached, so the
                        // scrolling list sees the new entries.
                        BuildList();

                        ScrollingList scrollingList = m_list.GetListInstance() as ScrollingList;
                        scrollingList.SetContentProvider(m_listContentProvider);
                        scrollingList.SubPanelBottomOffset = m_list.m_subPanelBottomOffset;

                        SetSelected(m_highlightList);

                        if (m_currentType == EVehicleCustomisationType.Emote)
                        {
                            m_list.SetActions("emoteItem");
                        }
                        else
                        {
                            m_list.SetActions("default");
                        }

                        OverlaySystem.Instance().SetPromptDirty();

                        // Clearing these makes the first list frame treat the highlighted entry as
                        // new and build its detail panel, and stops any animation left from the
                        // previous visit.
                        m_lastSelectedItem = null;
                        m_killGraphic = null;
                    }
                    break;
            }
        }

        public VehicleProperties GetCurrentVehicle()
        {
            return m_currentProperties;
        }

        public EVehicleCustomisationType GetCurrentType()
        {
            return m_currentType;
        }

        /// <summary>
        /// Refills the list for the current car and category. It asks the progression system for
        /// leaf unlocks that match the validity, reward-type, vehicle and DLC-availability rules,
        /// sorted by the five rules below, and wraps each one in an entry that points back to this
        /// page. The scrollbar is sized to the result, so an empty result leaves zero entries.
        /// </summary>
        public void BuildList()
        {
            m_listContentProvider.Clear();

            ProgressionSystem progressionSystem = ProgressionSystem.Instance();
            Persona persona = PersonaManager.Instance().LocalLeadPersona;
      
            LayerRequest layerRequest = new LayerRequest();
            layerRequest.Add(LayerRuleType.Leaf);

            SelectRequest selectRequest = new SelectRequest();
            selectRequest.Add(new SelectRule(SelectRuleType.Valid, true, false, true, false));
            // The reward type is mapped from the current customisation type, so the list holds
            // only items of the chosen category.
            selectRequest.Add(new SelectRule(SelectRuleType.Type, CustomisationSystem.GetRewardTypeFromVehicleCustomisationType(m_currentType), false, true, false));
            selectRequest.Add(new SelectRule(SelectRuleType.Vehicle, m_currentProperties, true, false, false));
            selectRequest.Add(new SelectRule(SelectRuleType.Vehicle, null, true, false, false));
            selectRequest.Add(new SelectRule(SelectRuleType.AvailableDLC, false, false, false, true));

            SortRequest sortRequest = new SortRequest();
            // The sort request is given the persona's unlock data along with its owned, rarity,
            // unlock-condition, vehicle and name rules.
            sortRequest.m_daoPlayerUnlocks = persona.GetDAO<DAOPlayerUnlocks>();
            sortRequest.Add(new SortRule(ListSortRuleType.Owned, false));
            sortRequest.Add(new SortRule(ListSortRuleType.Rarity, true));
            sortRequest.Add(new SortRule(ListSortRuleType.UnlockConditionType, true));
            sortRequest.Add(new SortRule(ListSortRuleType.Vehicle, true));
            sortRequest.Add(new SortRule(ListSortRuleType.LocalisedName, true));

            List<UnlockDescription> unlocks = progressionSystem.BuildListOfUnlocks(layerRequest, selectRequest, sortRequest);

            int count = unlocks.Count;
            for (int i = 0; i < count; ++i)
            {
                // The index is read before Add, so after the Clear the entries are numbered 0, 1,
                // 2 and so on in the list's order.
                CustomisationItemEntryDescription customisationInstruction = new CustomisationItemEntryDescription(
                    m_listContentProvider.GetEntryCount(),
                    unlocks[i],
                    this);
                // Both DLC and Prize unlocks are flagged IsDLC; GameUpdate then shows the buy
                // prompt while such an item is unowned.
                if (unlocks[i].UnlockConditionType == EUnlockConditionType.DLC ||
                    unlocks[i].UnlockConditionType == EUnlockConditionType.Prize)
                {
                    customisationInstruction.IsDLC = true;
                }
                m_listContentProvider.Add(customisationInstruction);
            }

            m_scrollbar.NumEntries = count;
        }

        /// <summary>
        /// Does nothing unless the selectable is a vehicle button. Otherwise it makes that car the
        /// current vehicle, shows its name, and writes the owned and total counts of unlocks
        /// specific to it. For example, 3 owned of 20 writes "3" and "20".
        /// </summary>
        void BuildVehicleCountString(UiSelectable selected)
        {
            UiButtonVehicle buttonVehicle = selected as UiButtonVehicle;
            if (buttonVehicle != null)
            {
                m_currentProperties = buttonVehicle.m_vehicleProperties;
                Persona persona = PersonaManager.Instance().LocalLeadPersona;
                DAOPlayerUnlocks daoPlayerUnlocks = persona.GetDAO<DAOPlayerUnlocks>();
                // The name text gets the localisation tag as it stands.
                m_textCar.text = m_currentProperties.LocalisationTag;
                int owned = daoPlayerUnlocks.ComputeNumberOfAvailableUnlocks(
                    DAOPlayerUnlocks.CountingType.VehicleSpecificOwned,
                    buttonVehicle.GetVehicleProperties());
                int total = daoPlayerUnlocks.ComputeNumberOfAvailableUnlocks(
                    DAOPlayerUnlocks.CountingType.VehicleSpecificTotal,
                    buttonVehicle.GetVehicleProperties());
                m_stringBuilder.Length = 0;
                m_stringBuilder.AppendFormat(@"{0}", total);
                m_textAbilitiesUnlocked.text = owned.ToString();
                m_textAbilitiesTotal.text = m_stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Same count display as for cars, but for the panel's category on m_currentProperties, so
        /// the current car must be set first. The reward type is nullable and is passed on
        /// unchanged.
        /// </summary>
        void BuildTypeCountString(UiSelectable selected)
        {
            UiButtonAbilityPanel panel = selected as UiButtonAbilityPanel;
            if (panel != null)
            {
                Persona persona = PersonaManager.Instance().LocalLeadPersona;
                DAOPlayerUnlocks daoPlayerUnlocks = persona.GetDAO<DAOPlayerUnlocks>();
                ERewardType? type = CustomisationSystem.GetRewardTypeFromVehicleCustomisationType(panel.m_typeId);
                int owned = daoPlayerUnlocks.ComputeNumberOfAvailableUnlocks(
                    DAOPlayerUnlocks.CountingType.VehicleCategorySpecificOwned,
                    m_currentProperties,
                    type);
                int total = daoPlayerUnlocks.ComputeNumberOfAvailableUnlocks(
                    DAOPlayerUnlocks.CountingType.VehicleCategorySpecificTotal,
                    m_currentProperties,
                    type);
                m_stringBuilder.Length = 0;
                m_stringBuilder.AppendFormat(@"{0}", total);
                m_textAbilitiesUnlocked.text = owned.ToString();
                m_textAbilitiesTotal.text = m_stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Plays the highlighted emote's sound on the preview vehicle. It acts only on the list
        /// step with the Emote category, an emote entry and a spawned vehicle.
        /// </summary>
        [UiActionable]
        public void PreviewEmote()
        {
            switch(m_garagePage)
            {
                case EGaragePage.AbilityList:
                    {
                        if (m_currentType == EVehicleCustomisationType.Emote)
                        {
                            CustomisationItemEntryDescription entry = m_list.GetEntry() as CustomisationItemEntryDescription;
                            if (entry != null)
                            {
                                UnlockDescription unlock = entry.Content;
                                EmoteDescription emote = unlock as EmoteDescription;
                                if (emote != null && m_currentVehicle != null)
                                {
                                    // The sound description is computed for this emote on the
                                    // current vehicle, with the preview flag passed as true.
                                    SoundEventDescription computedSoundEventDescription = GDEmoteInstance.ComputeSoundDescription(
                                    EmoteBespokeBehaviour.Reference,
                                    emote.EmoteReference,
                                    null,
                                    m_currentVehicle,
                                    true,
                                    0,
                                    string.Empty);
                                    // The sound restarts only if a different emote is chosen or
                                    // nothing is playing, so pressing again during the same emote
                                    // does not cut it off.
                                    if (!computedSoundEventDescription.Equals(m_soundEvent.Description) || !m_soundEvent.IsEventPlaying())
                                    {
                                        m_soundEvent.Stop(true);
                                        m_soundEvent.Description = computedSoundEventDescription;
                                        m_soundEvent.Play();
                                    }
                                }
                            }
                        }
                    }
                    break;
            }
        }
    }
}
