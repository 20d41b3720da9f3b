/*
 * Fills one row of a garage customisation list from a CustomisationItemEntryDescription, using the
 * local lead persona's unlock data and the customisation for the garage's current vehicle. Refresh
 * picks the DLC or normal name label, then sets the lock and price state, a rarity text colour, a
 * new badge, an owned mark for the item selected for that vehicle and type, and a highlight for
 * the list's current entry. The new badge state feeds back into the player's unlock data once the
 * row has been highlighted and then left. The row is shown only for a valid description whose page
 * is an MP_Garage; otherwise its root is hidden and the component disabled.
 */
using Engine.UI;
using UnityEngine;
using UnityEngine.UI;
using Player;
using Gameplay.Progression;
using Progression;
using Engine;
using Engine.UiCommon;

namespace UI
{
    class CustomisationItemEntry : Engine.UI.ListEntry
    {
        [ShowInUiEditor]
        public GameObject m_root;

        [ShowInUiEditor]
        public UiText m_name;

        [ShowInUiEditor]
        public UiText m_priceText;

        [ShowInUiEditor]
        public UnityEngine.UI.Image m_priceIcon;

        [ShowInUiEditor]
        public UnityEngine.UI.Image m_owned;

        [ShowInUiEditor]
        public UnityEngine.UI.Image m_highlighted;

        [ShowInUiEditor]
        public UnityEngine.UI.Image m_rarity;

        [ShowInUiEditor]
        public GameObject m_newIcon;

        [ShowInUiEditor]
        public UiText m_dlcName;

        [ShowInUiEditor]
        public GameObject m_star;

        [ShowInUiEditor]
        public GameObject m_lock;

        /// <summary>
        /// Label that receives the item name on this refresh: m_dlcName for DLC entries, m_name
        /// otherwise; only that label is set active.
        /// </summary>
        UiText m_selectedUiText;

        NumberFormatter m_numberFormatter = new NumberFormatter();

        /// <summary>
        /// Fetched from the asset system on the first Refresh and reused; while it stays null,
        /// later refreshes ask again.
        /// </summary>
        UiRarityProperties m_rarityProperties = null;

        public CustomisationItemEntry()
        {

        }

        public override void Refresh()
        {
            base.Refresh();

            // Check for properties.
            if (m_rarityProperties == null)
            {
                m_rarityProperties = GameAssetSystem.GetAsset<UiRarityProperties>();
            }

            // Default to hiding.
            bool displayEntry = false;

            if (m_description != null && m_description is CustomisationItemEntryDescription)
            {
                CustomisationItemEntryDescription entry = m_description as CustomisationItemEntryDescription;

                if (entry.IsValid())
                {
                    // Set if its a DLC entry.
                    if(entry.IsDLC)
                    {
                        m_selectedUiText = m_dlcName;
                    }
                    else
                    {
                        m_selectedUiText = m_name;
                    }

                    if(m_star.activeSelf != entry.IsDLC)
                    {
                        m_star.SetActive(entry.IsDLC);
                    }

                    m_dlcName._SetActive(entry.IsDLC);
                    m_name._SetActive(!entry.IsDLC);

                    UnlockDescription description = entry.Content;

                    // A page of any other type leaves displayEntry false, so the row ends up
                    // hidden even though the labels were already switched above.
                    MP_Garage mp_Garage = entry.Page as MP_Garage;

                    if (mp_Garage)
                    {
                        Persona leadPersona = PersonaManager.Instance().LocalLeadPersona;

                        DAOPlayerUnlocks daoPlayerUnlocks = leadPersona.GetDAO<DAOPlayerUnlocks>();

                        DAOPlayerCustomisation daoPlayerCustomisation = leadPersona.GetDAO<DAOPlayerCustomisation>();

                        // Resolves the player's customisation for the vehicle the garage is
                        // showing, so selectedDescription below is the item chosen in the garage's
                        // current type slot.
                        Gameplay.Progression.VehicleChoice curVehicle = daoPlayerCustomisation.GetVehicleCustomisation(mp_Garage.GetCurrentVehicle(), daoPlayerUnlocks);

                        UnlockDescription selectedDescription = curVehicle.GetSelectedUnlockDescription(mp_Garage.GetCurrentType());

                        Gameplay.Progression.ProgressionSystem progressionSystem = Gameplay.Progression.ProgressionSystem.Instance();

                        m_selectedUiText.text = description.m_nameLocTag;

                        // Check if its unlocked.
                        bool unlocked = daoPlayerUnlocks.HasUnlock(description);

                        // Three states: an unlocked item hides both price and lock; a locked DLC
                        // item shows the lock and no price; any other locked item hides the lock
                        // and shows its cost from ProgressionSystem.
                        if (unlocked)
                        {
                            m_priceText.enabled = false;
                            m_priceIcon.enabled = false;

                            if(m_lock.activeSelf)
                            {
                                m_lock.SetActive(false);
                            }
                        }
                        else if(entry.IsDLC)
                        {
                            m_priceText.enabled = false;
                            m_priceIcon.enabled = false;

                            if(!m_lock.activeSelf)
                            {
                                m_lock.SetActive(true);
                            }
                        }
                        else
                        {
                            if(m_lock.activeSelf)
                            {
                                m_lock.SetActive(false);
                            }
                            m_priceText.enabled = true;
                            m_priceIcon.enabled = true;
                            
                            // The unlock cost is turned into a plain decimal string before
                            // m_numberFormatter prepares it for display.
                            m_priceText.text = m_numberFormatter.SplitNumberByThreeDigits(progressionSystem.GetCostOfUnlock(description).ToString());
                        }

                        // Update Appearance based upon rarity.
                        if (m_rarityProperties != null)
                        {
                            // The rarity colour goes only on the label chosen above; if no element
                            // matches the rarity type, that label keeps whatever colour it had.
                            RarityElement element = m_rarityProperties.GetElementFromId(description.m_rarityType);

                            if(element != null)
                            {
                                if(entry.IsDLC)
                                {
                                    m_dlcName.color = element.TextColour;
                                }
                                else
                                {
                                    m_name.color = element.TextColour;
                                }
                            }
                        }

                        // Update the new icon.
                        bool isNew = daoPlayerUnlocks.IsNew(description);

                        // Only update the entry if its state has actually changed.
                        if (m_newIcon.activeSelf != isNew)
                        {
                            m_newIcon.SetActive(isNew);
                        }


                        // A refresh while this row is the list's current entry sets
                        // HasBeenHighlighted; the first refresh after another row becomes current
                        // removes the unlock from the new list and resets the flag. The badge was
                        // already set from isNew above, so it disappears on the refresh after
                        // that.
                        if (isNew)
                        {
                            if (m_list.CurrentEntry != entry && entry.HasBeenHighlighted)
                            {
                                daoPlayerUnlocks.RemoveFromNewList(description);
                                entry.HasBeenHighlighted = false;
                            }
                            else if (m_list.CurrentEntry == entry && !entry.HasBeenHighlighted)
                            {
                                entry.HasBeenHighlighted = true;
                            }
                        }

                        // Owned means this description is the one selected for the current vehicle
                        // and type; it says nothing about whether the item is unlocked.
                        m_owned.enabled = selectedDescription == description;
                        m_highlighted.enabled = m_list.CurrentEntry == entry;

                        if (!m_root.activeSelf)
                        {
                            m_root.SetActive(true);
                        }

                        // Turns the component back on after an earlier refresh may have disabled
                        // it through the hide path below.
                        enabled = true;

                        // We processed a valid entry, don't toggle off.
                        displayEntry = true;
                    }
                }
            }

            // Reached for a missing, wrong-typed or invalid description, or for a page that is not
            // an MP_Garage.
            if (!displayEntry)
            {
                if (m_root.activeSelf)
                {
                    m_root.SetActive(false);
                }

                enabled = false;
            }
        }
    }
}
