/*
 * Lets the local lead persona pick a display title from a scrolling list. Open fills the content
 * provider with one entry per title that the progression system returns, marks DLC and prize
 * titles, and puts the list cursor on the title the persona has equipped. GameUpdate copies the
 * list cursor to the scrollbar. OnItemSelected applies an unlocked title locally and to the online
 * account, then goes back. Close clears the new flag for the highlighted unlocked entry and
 * triggers a cloud save. Open must run before Close, because Close saves through the persona that
 * Open caches.
 */
using UnityEngine;
using Engine;
using Engine.UI;

namespace UI
{
    public class MP_TitleSelect : MenuPage
    {
        /// <summary>
        /// Computed once from the page name string; GetPageId returns this hash.
        /// </summary>
        public static readonly int c_pageId = HashUtils.HashString("MP_TitleSelect");
        public override int GetPageId()
        {
            return c_pageId;
        }

        public override void Open(UiPage originatorPage)
        {
            base.Open(originatorPage);

            // The list instance is fetched again on every open and wired to this page's provider.
            // SubPanelBottomOffset is copied from the editor-assigned list description so the list
            // uses that description's offset.
            m_titleSelectList = (ScrollingList) m_titleSelectPageList.GetListInstance();
            m_titleSelectList.SetContentProvider(m_titleSelectContentProvider);
            m_titleSelectList.SubPanelBottomOffset = m_titleSelectPageList.m_subPanelBottomOffset;

            // determine unlocked items
            m_stringBuilder.Length = 0;
            // Cached here; OnItemSelected and the cloud save in Close both use this reference.
            m_leadPersona = Player.PersonaManager.Instance().LocalLeadPersona;
            Player.DAOPlayerCustomisation customisation = m_leadPersona.GetDAO<Player.DAOPlayerCustomisation>();

            // The provider is emptied before it is refilled, so opening the page again does not
            // add duplicate entries.
            m_titleSelectContentProvider.Clear();

            System.Collections.Generic.List<Progression.UnlockDescription> unlocks = Gameplay.Progression.ProgressionSystem.Instance().BuildListOfTitlesToDisplay(m_leadPersona);

            int numUnlocks = unlocks.Count;
            for (int i = 0; i < numUnlocks; i++)
            {
                Progression.UnlockDescription description = unlocks[i];
                // Entries are numbered by their position in the returned unlock list, so provider
                // order matches that list.
                TitleSelectEntryDescription entryDescription = new TitleSelectEntryDescription( i, description.name, description.m_nameLocTag);

                // DLC and prize unlock conditions are both flagged through IsDLC.
                if (description.UnlockConditionType == Progression.Shared.EUnlockConditionType.DLC || description.UnlockConditionType == Progression.Shared.EUnlockConditionType.Prize)
                {
                    entryDescription.IsDLC = true;
                }

                m_titleSelectContentProvider.Add(entryDescription);

                // The cursor starts on the entry whose loc tag equals the persona's current title.
                // If several entries match, the last one wins because later matches overwrite
                // CurrentIndex. If none match, the index stays wherever the list had it.
                if (unlocks[i].m_nameLocTag.Equals(customisation.GetTitleLoctag()))
                {
                    m_titleSelectList.CurrentIndex = i;
                }
            }

            // The scrollbar is sized from the provider after filling, so its count matches the
            // list.
            m_scrollbar.NumEntries = m_titleSelectContentProvider.GetEntryCount();

            // Both sound overrides are initialised against this page's GameObject on every open
            // and shut down in Close, so the two calls stay paired.
            m_selectSuccess.Initialise(gameObject);
            m_selectFailure.Initialise(gameObject);
        }

        public override void Close(UiPage causativePage, bool force = false)
        {
            // mark new item as viewed
            if (m_titleSelectList != null &&
                m_titleSelectList.CurrentEntry != null)
            {
                TitleSelectEntryDescription description = m_titleSelectList.CurrentEntry as TitleSelectEntryDescription;

                // Only an unlocked highlighted entry is removed from the persona's new list;
                // closing on a locked title leaves that list untouched.
                if( description.Unlocked )
                {
                    Progression.UnlockDescription unlockDesc = Gameplay.Progression.ProgressionSystem.Instance().GetUnlockDescriptionFromId(description.TitleID);

                    // remove from new item
                    Player.Persona persona = Player.PersonaManager.Instance().LocalLeadPersona;
                    Player.DAOPlayerUnlocks unlocks = persona.GetDAO<Player.DAOPlayerUnlocks>();   
                    unlocks.RemoveFromNewList(unlockDesc);
                }
            }

            // A cloud save is triggered on every close, whether or not a title was chosen.
            m_leadPersona.TriggerCloudSave();

            m_selectSuccess.Shutdown();
            m_selectFailure.Shutdown();
            base.Close(causativePage, force);
        }

        public override void GameUpdate( UiTimeDelta timeDelta )
        {
            base.GameUpdate( timeDelta );
            // m_storedIndex starts at -1, which never equals a valid cursor, so the first update
            // after Open always pushes the cursor to the scrollbar. After that, the scrollbar is
            // written only when the cursor moves.
            if ( m_titleSelectList != null &&
                 m_storedIndex != m_titleSelectList.CurrentIndex )
            {
                m_storedIndex = m_titleSelectList.CurrentIndex;
                m_scrollbar.CurrentIndex = m_titleSelectList.CurrentIndex;
            }
        }
        
        [UiActionable]
        public void OnItemSelected()
        {
            if (m_titleSelectList != null &&
                    m_titleSelectList.CurrentEntry != null)
            {
                m_stringBuilder.Length = 0;
                TitleSelectEntryDescription description = m_titleSelectList.CurrentEntry as TitleSelectEntryDescription;

                // Unlocked: apply the customisation, clear the new flag, play the success sound,
                // send the title's loc tag to the online account, request a front-end info sync
                // and navigate back. Locked: only the failure sound plays.
                if (description.Unlocked)
                {
                    Progression.UnlockDescription unlockDesc = Gameplay.Progression.ProgressionSystem.Instance().GetUnlockDescriptionFromId(description.TitleID);

                    // customisation selection
                    Gameplay.Progression.CustomisationSystem.Instance().SelectCustomisation(m_leadPersona, unlockDesc, null);

                    // remove from new item
                    Player.DAOPlayerUnlocks unlocks = m_leadPersona.GetDAO<Player.DAOPlayerUnlocks>();   
                    unlocks.RemoveFromNewList(unlockDesc);

                    m_selectSuccess.Play();

                    // Nothing after this call depends on the result passed to
                    // OnUpdateAccountTitle.
                    OnlineServices.Account.UpdateAccountTitle( OnlineServices.Account.SessionToken, description.TitleLocTag, OnUpdateAccountTitle );

                    m_leadPersona.TriggerSignalSync(Engine.DataAccessSystem.DataAccessPropertyFlags.NetworkSignal_FrontEndInfo, false);
                    MenuSystem.Instance().Back();
                }
                else
                {
                    m_selectFailure.Play();
                }
            }
        }

        public void OnUpdateAccountTitle( bool success, string error )
        {
        }

        [ShowInUiEditor] public UiListDescription   m_titleSelectPageList;
        [ShowInUiEditor] public Scrollbar           m_scrollbar;

        private ScrollingList           m_titleSelectList;
        private Player.Persona          m_leadPersona;
        private StandardListContentProvider m_titleSelectContentProvider = new StandardListContentProvider();
        private System.Text.StringBuilder m_stringBuilder = new System.Text.StringBuilder(64);
        private int m_storedIndex = -1;

        /// <summary>
        /// Success uses the button-press sound event and failure the deny event; both can be
        /// overridden in the UI editor.
        /// </summary>
        [ShowInUiEditor] public UiSoundOverride                     m_selectSuccess = new UiSoundOverride(UiAudio.ESoundEvent.ButtonPress);
        [ShowInUiEditor] public UiSoundOverride                     m_selectFailure = new UiSoundOverride(UiAudio.ESoundEvent.Deny);
    }
}
