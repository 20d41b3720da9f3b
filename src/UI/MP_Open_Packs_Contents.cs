/*
 * Shows the rewards from opened loot boxes in four fixed slots, each with a button, a description
 * widget, a scene lootbox position and, for vehicle rewards, a spawned preview vehicle. Open only
 * starts the fade and creates the sound events. GameUpdate waits one call, then runs DoOpen once.
 * DoOpen reads the lead persona's award history into two parallel lists, gives them to every
 * widget and sets up each scene slot. Later updates keep highlights on the selected slot and drive
 * the spinners. The player can equip the selected reward or preview an emote sound. Close destroys
 * the spawned vehicles, hides the scene objects, unsets the widgets and releases the sound events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine.UI;

namespace UI
{
public class MP_Open_Packs_Contents : MenuPage
{   
    /// <summary>
    /// Hash of the page name; GetPageId returns it as this page's identifier.
    /// </summary>
    public static readonly int c_pageId = Engine.HashUtils.HashString("MP_Open_Packs_Contents");
    /// <summary>
    /// Slot index i refers to the same reward in the button, description, vehicle and lootbox
    /// arrays, so every per-slot loop runs over exactly four entries.
    /// </summary>
    [ShowInUiEditor] public UiButtonFixedArray                   m_buttonArray          = new UiButtonFixedArray(4);
    [ShowInUiEditor] public LootBoxDescriptionTwoFixedArray      m_lootBoxDescriptionArray = new LootBoxDescriptionTwoFixedArray(4);
    [ShowInUiEditor] public float                                m_fadeDuration = 0.5f;
    /// <summary>
    /// Shared emote preview event, created in Open with an empty description; PreviewEmote swaps
    /// its description before each play, and Close stops and releases it.
    /// </summary>
    private Engine.Audio.SoundEvent                              m_soundEvent;
    [ShowInUiEditor] public Engine.Audio.SoundEventDescription   m_equipItemAudioDescription;
    /// <summary>
    /// Created in Open only when m_equipItemAudioDescription is valid, so it may stay null.
    /// </summary>
    private Engine.Audio.SoundEvent                              m_equipItemAudioEvent;
    /// <summary>
    /// Parallel to m_rewarduplicates: entry k here is the award shown in slot k, and entry k there
    /// is its paired record. For every type except Duplicates, both lists hold the same record.
    /// </summary>
    List<Gameplay.Progression.ProgressionSystem.AwardDescription> m_rewardNames        = new List<Gameplay.Progression.ProgressionSystem.AwardDescription>();
    List<Gameplay.Progression.ProgressionSystem.AwardDescription> m_rewarduplicates    = new List<Gameplay.Progression.ProgressionSystem.AwardDescription>();
    /// <summary>
    /// Preview vehicle spawned per slot, or null when none; Close destroys each one.
    /// </summary>
    GameDesign.GDAvatarVehicleObject[]                           m_currentVehicle       = new GameDesign.GDAvatarVehicleObject[4];
    UiFrontendScenePositionsLootbox[]                            m_lootBoxObjects          = new UiFrontendScenePositionsLootbox[4];
    /// <summary>
    /// m_doOpen is set by the first GameUpdate, so DoOpen runs on a later update and never inside
    /// Open; m_doneOpen turns true once DoOpen has finished.
    /// </summary>
    private bool                                                 m_doOpen;
    private bool                                                 m_doneOpen;

    public override int GetPageId()
    {
        return c_pageId;
    }    

    public override void Open(UiPage originatorPage)
    {
        base.Open(originatorPage);
        // The fade time is set before the fade is triggered so that this fade uses m_fadeDuration.
        Engine.UI.EngineUiModule.Instance().SetFadeTime(m_fadeDuration);
        Engine.UI.EngineUiModule.Instance().TriggerUIFadeOff();
        m_doneOpen = false;
        m_doneOpen = false;
        // Starts with an empty description; PreviewEmote assigns a real one before each Play.
        m_soundEvent = Engine.UI.UiAudio.CreateUISoundEvent(new Engine.Audio.SoundEventDescription());
        if (m_equipItemAudioDescription.IsValid())
        {
            m_equipItemAudioEvent = Engine.UI.UiAudio.CreateUISoundEvent(m_equipItemAudioDescription);
        }
    }

    /// <summary>
    /// Builds the slot contents from the award history. It fills both reward lists, passes them to
    /// each widget, then spawns a vehicle or shows the static item at each scene position that has
    /// a reward.
    /// </summary>
    void DoOpen()
    {
        m_rewardNames.Clear();
        m_rewarduplicates.Clear();
        
        Player.Persona leadPersona = Player.PersonaManager.Instance().LocalLeadPersona;
        Player.DAOPlayerProgression playerProgression = leadPersona.GetDAO<Player.DAOPlayerProgression>();

        // With a null or empty history both lists stay empty, so no scene slot passes the i <
        // Count test below.
        if(playerProgression.AwardHistory != null && playerProgression.AwardHistory.Count > 0)
        {
            for(int i =0; i < playerProgression.AwardHistory.Count; i++)
            {
                switch(playerProgression.AwardHistory[i].m_type)
                {
                    // Boxes records take no slot.
                    case Gameplay.Progression.ProgressionSystem.AwardType.Boxes:
                        break;
                    case Gameplay.Progression.ProgressionSystem.AwardType.Unlock:
                        m_rewardNames.Add(playerProgression.AwardHistory[i]);
                        m_rewarduplicates.Add(playerProgression.AwardHistory[i]);
                        break;
                    // A Duplicates record is followed by its paired record. The next record goes
                    // to m_rewarduplicates, and i++ stops it being handled on its own. Example:
                    // history [Duplicates A, B, Unlock C] gives names [A, C] and duplicates [B,
                    // C].
                    case Gameplay.Progression.ProgressionSystem.AwardType.Duplicates:
                        m_rewardNames.Add(playerProgression.AwardHistory[i]);
                        m_rewarduplicates.Add(playerProgression.AwardHistory[i+1]);
                        i++;
                        break;
                    case Gameplay.Progression.ProgressionSystem.AwardType.XP:
                        m_rewardNames.Add(playerProgression.AwardHistory[i]); 
                        m_rewarduplicates.Add(playerProgression.AwardHistory[i]); 
                        break;
                    case Gameplay.Progression.ProgressionSystem.AwardType.Trophies:
                        m_rewardNames.Add(playerProgression.AwardHistory[i]); 
                        m_rewarduplicates.Add(playerProgression.AwardHistory[i]); 
                        break;
                }
            }
        }
        // Every non-null widget receives both full lists.
        for(int i = 0; i < 4; i++)
        {
            if (m_lootBoxDescriptionArray[i] == null)
                continue;

            m_lootBoxDescriptionArray[i].Set(m_rewardNames, m_rewarduplicates);
        }

        var currentScene = Engine.UI.FrontendWorldSceneSystem.Instance().GetCurrentScene();
        if(currentScene != null)
        {
            for(int i = 0; i < 4; i++)
            {
                // Fetches the LootBox scene position for slot i; if it has no
                // UiFrontendScenePositionsLootbox component, the slot is skipped.
                m_lootBoxObjects[i] = currentScene.GetCarPosition(Engine.UI.UiFrontendWorldScene.EPosition.LootBox, i).GetComponent<UiFrontendScenePositionsLootbox>();
                // Slots past the number of rewards are left untouched.
                if(m_lootBoxObjects[i] != null && i < m_rewardNames.Count)
                {
                    Progression.UnlockDescription award = Gameplay.Progression.ProgressionSystem.Instance().GetUnlockDescriptionFromId(m_rewardNames[i].m_awardId);

                    // If a duplicate's own id resolves to no unlock, the id of its paired record
                    // is used instead.
                    if(award == null && m_rewardNames[i].m_type == Gameplay.Progression.ProgressionSystem.AwardType.Duplicates)
                    {
                        award = Gameplay.Progression.ProgressionSystem.Instance().GetUnlockDescriptionFromId(m_rewarduplicates[i].m_awardId);
                    }

                    // Override what is shown if this is a skin or head
                    if(award != null && award.m_vehicleReference != null)
                    {
                        Player.DAOPlayerCustomisation playerCustomisation = leadPersona.GetDAO<Player.DAOPlayerCustomisation>();
                        Player.DAOPlayerUnlocks playerUnlocks = leadPersona.GetDAO<Player.DAOPlayerUnlocks>();

                        // The preview starts from the player's current customisation for the
                        // awarded vehicle. The awarded unlock is then written into the new
                        // VehicleChoice built from it.
                        Gameplay.Progression.VehicleChoice customisation = playerCustomisation.GetVehicleCustomisation(award.m_vehicleReference, playerUnlocks, false);
                        Gameplay.Progression.VehicleChoice copyOfcustomisation = new Gameplay.Progression.VehicleChoice(customisation);
                        Gameplay.Progression.EVehicleCustomisationType? awardCustomisationType = Gameplay.Progression.CustomisationSystem.GetVehicleCustomisationTypeFromRewardType(award.GetUnlockType());

                        // The awarded unlock is applied only when its reward type maps to a
                        // customisation slot; otherwise the preview keeps the player's current
                        // setup.
                        if(awardCustomisationType.HasValue)
                        {
                            copyOfcustomisation.m_selectedUnlocks[(int)awardCustomisationType.Value] =award.name; 
                                
                        }

                        Transform itemPositionObject = m_lootBoxObjects[i].gameObject.transform;

                        // The static item and highlight are hidden because the spawned vehicle
                        // stands at this position instead.
                        if (m_lootBoxObjects[i].m_item.activeSelf)
                        {
                            m_lootBoxObjects[i].m_item.SetActive(false);
                        }

                        if(m_lootBoxObjects[i].m_highlight.activeSelf)
                        {
                            m_lootBoxObjects[i].m_highlight.SetActive(false);
                        }

                        // A vehicle is spawned only for VehicleSkin contents, parented to the
                        // scene position's transform.
                        if (m_lootBoxDescriptionArray[i] != null &&  m_lootBoxDescriptionArray[i].ContentsType == Progression.Shared.ERewardType.VehicleSkin)
                        {
                            m_currentVehicle[i] = Gameplay.AvatarVehicleModule.Instance().CreateAvatarVehicle( award.m_vehicleReference.LocalisationTag, copyOfcustomisation, itemPositionObject);
                        }

                    }
                    else
                    {
                        // With no vehicle reference, the static item is shown only for VehicleSkin
                        // contents. The slot's vehicle is cleared so GameUpdate hides its spinner.
                        if(m_lootBoxDescriptionArray[i] != null && m_lootBoxDescriptionArray[i].ContentsType == Progression.Shared.ERewardType.VehicleSkin && !m_lootBoxObjects[i].m_item.activeSelf)
                        {
                            m_lootBoxObjects[i].m_item.SetActive(true);
                        }           

                        if (m_lootBoxObjects[i].m_highlight.activeSelf)
                        {
                            m_lootBoxObjects[i].m_highlight.SetActive(false);
                        }
                        m_currentVehicle[i] = null;
                    }
                }
            }
        }

        // From here on GameUpdate skips DoOpen and runs its per-slot loop.
        m_doneOpen = true;           
    }


    /// <summary>
    /// Releases the shared preview event, tears down all four slots, unsets the widgets and empties
    /// the lists, and calls base.Close last.
    /// </summary>
    public override void Close(UiPage causativePage, bool force = false)
    {        
        if (m_soundEvent != null)
        {        
            m_soundEvent.Stop();            
            m_soundEvent.Unlink();            
            m_soundEvent = null;             
        }

        // Hides each slot's scene objects and destroys its spawned vehicle, leaving the slot null.
        for(int i = 0; i < 4; i++)
        {
            if(m_lootBoxObjects[i] != null)
            {
                if (m_lootBoxObjects[i].m_item.activeSelf)
                {
                    m_lootBoxObjects[i].m_item.SetActive(false);
                }

                if(m_lootBoxObjects[i].m_highlight.activeSelf)
                {
                    m_lootBoxObjects[i].m_highlight.SetActive(false);
                }
            }

            if(m_currentVehicle[i] != null)
            {
                Gameplay.AvatarVehicleModule.Instance().DestroyAvatarVehicle(m_currentVehicle[i]);
                m_currentVehicle[i] = null;
            }
        }

        for(int i = 0; i < 4; i++)
        {
            if(m_lootBoxDescriptionArray[i] != null)
            {
                m_lootBoxDescriptionArray[i].Unset();
            }
        }

        m_rewardNames.Clear();
        m_rewarduplicates.Clear();

        // This event is only unlinked here, not stopped.
        if (m_equipItemAudioEvent != null)
        {
            m_equipItemAudioEvent.Unlink();
            m_equipItemAudioEvent = null;
        }   

        base.Close(causativePage, force);

    }

    public override void GameUpdate(UiTimeDelta timeDelta)
    {
        base.GameUpdate(timeDelta);

        // First call: only sets the flag. Second call: runs DoOpen. Later calls run the loop
        // below.
        if(!m_doOpen)
        {
            m_doOpen = true;
            return;
        }
        else if(!m_doneOpen)
        {
            DoOpen();
            return;
        }

        for (int i = 0; i < 4; i++)
        {       
            if(m_lootBoxObjects[i] != null)
            {
                // The highlight is on only for the slot whose button is currently selected.
                if (m_buttonArray[i] == CurrentSelectable)
                {                 
                    if(!m_lootBoxObjects[i].m_highlight.activeSelf)
                    {
                        m_lootBoxObjects[i].m_highlight.SetActive(true);
                    }                   
                }
                else
                {
                    if(m_lootBoxObjects[i].m_highlight.activeSelf)
                    {
                        m_lootBoxObjects[i].m_highlight.SetActive(false);
                    }
                }
            }

            // The spinner is visible only while a slot has a vehicle whose IsValid is not true; it
            // is hidden once the vehicle is valid or when the slot has no vehicle.
            if(m_currentVehicle[i] != null && m_currentVehicle[i].IsValid == true)
            {
                if(m_lootBoxDescriptionArray[i].m_spinner != null && m_lootBoxDescriptionArray[i].m_spinner.activeSelf)
                {
                    m_lootBoxDescriptionArray[i].m_spinner.SetActive(false);
                }
            }
            else if(m_currentVehicle[i] == null)
            {
                if(m_lootBoxDescriptionArray[i].m_spinner != null && m_lootBoxDescriptionArray[i].m_spinner.activeSelf)
                {
                    m_lootBoxDescriptionArray[i].m_spinner.SetActive(false);
                }
            }
            else
            {
                if(m_lootBoxDescriptionArray[i].m_spinner != null && !m_lootBoxDescriptionArray[i].m_spinner.activeSelf)
                {
                    m_lootBoxDescriptionArray[i].m_spinner.SetActive(true);
                }
            }
        }

    }

    public override void GameHandleInput(Player.Persona persona)
    {        
        base.GameHandleInput(persona);     

        if (persona != null)
        {
            Engine.UiGamePad uiGamePad = persona.InputCollector.UiGamePad;

            // A pressed-down press previews the selected emote and is marked consumed.
            if (uiGamePad._GetPressedDown())
            { 
                PreviewEmote();
                uiGamePad.Consume = true;
            }        
        }    
    }

    /// <summary>
    /// Acts on the LootBoxDescriptionTwo of the selected button, and only when its state is
    /// Equippable.
    /// </summary>
    [Engine.UI.UiActionable]
    public void EquipItem()
    {
        LootBoxDescriptionTwo desc = CurrentSelectable.GetComponent<LootBoxDescriptionTwo>();

        if(desc != null && desc.EquipState == LootBoxDescriptionTwo.eEquipState.Equippable)
        {
            Player.Persona leadPersona = Player.PersonaManager.Instance().LocalLeadPersona;            

            // Player titles are selected without vehicle properties. They also push the title name
            // tag to the online account, then save to the cloud and send a front-end info signal
            // sync. Other rewards use the widget's vehicle properties and only save to the cloud.
            if(desc.UnlockDescription.GetUnlockType() == Progression.Shared.ERewardType.PlayerTitle)
            {
                Gameplay.Progression.CustomisationSystem.Instance().SelectCustomisation(leadPersona, desc.UnlockDescription, null);

                Player.DAOPlayerUnlocks playerUnlocks = leadPersona.GetDAO<Player.DAOPlayerUnlocks>();

                playerUnlocks.RemoveFromNewList(desc.UnlockDescription);

                OnlineServices.Account.UpdateAccountTitle(OnlineServices.Account.SessionToken, desc.UnlockDescription.m_nameLocTag, OnUpdateAccountTitle);

                leadPersona.TriggerCloudSave();

                leadPersona.TriggerSignalSync(Engine.DataAccessSystem.DataAccessPropertyFlags.NetworkSignal_FrontEndInfo, false);
            }
            else
            {
                Gameplay.Progression.CustomisationSystem.Instance().SelectCustomisation(leadPersona, desc.UnlockDescription, desc.VehicleProperties);

                Player.DAOPlayerUnlocks playerUnlocks = leadPersona.GetDAO<Player.DAOPlayerUnlocks>();

                playerUnlocks.RemoveFromNewList(desc.UnlockDescription);

                leadPersona.TriggerCloudSave();
            }

            // Refreshes the widget's equip state after the selection has changed.
            desc.UpdateEquippable();

            // The equip sound plays only if Open created its event.
            if (m_equipItemAudioEvent != null && m_equipItemAudioDescription.IsValid())
            {
                m_equipItemAudioEvent.Play();
            }

        }
    }
    /// <summary>
    /// Plays the selected reward's emote sound on the shared m_soundEvent.
    /// </summary>
    void PreviewEmote()
    {
        LootBoxDescriptionTwo desc = CurrentSelectable.GetComponent<LootBoxDescriptionTwo>();

        Progression.EmoteDescription emoteDesc = desc.UnlockDescription as Progression.EmoteDescription;

        // Requires an emote reward whose m_lootId is a valid index into m_currentVehicle, in a
        // state other than EquipGarage.
        if (emoteDesc != null && m_currentVehicle.Length > desc.m_lootId && desc.EquipState != LootBoxDescriptionTwo.eEquipState.EquipGarage)
        {
            Engine.Audio.SoundEventDescription soundDescription = null;

            // The sound is computed from the slot's spawned vehicle if there is one, otherwise
            // from the widget's current vehicle name; if neither exists, soundDescription stays
            // null.
            if (m_currentVehicle[desc.m_lootId] != null)
            {
                soundDescription = GameDesign.GDEmoteInstance.ComputeSoundDescription(GameDesign.EmoteBespokeBehaviour.Reference,
                                                                                      emoteDesc.EmoteReference,
                                                                                      null,
                                                                                      m_currentVehicle[desc.m_lootId],
                                                                                      stopEvent: true,
                                                                                      additionalParameter: 0,
                                                                                      vehicleName: string.Empty);
            }
            else if (desc.CurrentVehicleProperties != null)
            {
                soundDescription = GameDesign.GDEmoteInstance.ComputeSoundDescription(GameDesign.EmoteBespokeBehaviour.Reference,
                                                                                      emoteDesc.EmoteReference,
                                                                                      null,
                                                                                      null,
                                                                                      stopEvent: true,
                                                                                      additionalParameter: 0,
                                                                                      vehicleName: desc.CurrentVehicleProperties.VehicleName);
            }

            // Since && binds tighter than ||, this restarts the event when there is a new
            // description that differs from the current one, or whenever the shared event is not
            // playing.
            if (soundDescription != null && !soundDescription.Equals(m_soundEvent.Description) || !m_soundEvent.IsEventPlaying())
            {
                // Clears SoundEvent on every widget, so after the assignment below only desc
                // refers to the shared event.
                for (int i = 0, iEnd = m_lootBoxDescriptionArray.Length; i < iEnd; ++i)
                {
                    if (m_lootBoxDescriptionArray[i].SoundEvent != null)
                    {
                        m_lootBoxDescriptionArray[i].SoundEvent = null;
                    }
                }

                m_soundEvent.Stop();
                m_soundEvent.Description = soundDescription;
                m_soundEvent.Play();

                desc.SoundEvent = m_soundEvent;
            }
        }

    }

    /// <summary>
    /// Callback for UpdateAccountTitle; its body is empty, so the result has no effect on the page.
    /// </summary>
    public void OnUpdateAccountTitle(bool success, string error)
    {
    }
}
}
