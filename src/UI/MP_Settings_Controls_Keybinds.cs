using Engine;
using Engine.UI;
using Player;

namespace UI
{
    /// <summary>
    /// Menu page of the keyboard bindings, reached from the pause menu by a keyboard player: a row
    /// for each action, with the key bound to it. A row selected takes the next key pressed, which
    /// the keyboard plays with at once; the bindings are saved on leaving.
    /// </summary>
    public class MP_Settings_Controls_Keybinds : MenuPage
    {
        public static readonly int c_pageId = HashUtils.HashString("MP_Settings_Controls_Keybinds");

        [ShowInUiEditor]
        public UiListDescription m_list;

        private StandardListContentProvider m_listContentProvider = new StandardListContentProvider();

        /// <summary>
        /// The row waiting for its key, null when none is.
        /// </summary>
        private KeyBindingItemEntryDescription m_waitingEntry = null;

        public override int GetPageId()
        {
            return c_pageId;
        }

        /// <summary>
        /// Opened from the pause menu, the page is part of the pause.
        /// </summary>
        public override bool IsPauseable()
        {
            return true;
        }

        public override void Open(UiPage originatorPage)
        {
            base.Open(originatorPage);

            // Bindings never set take the asset's defaults.
            DAOPlayerOptions options = PersonaManager.Instance().LocalLeadPersona.GetDAO<DAOPlayerOptions>();
            options.SetupCustomkeybindings();

            m_list.GetListInstance().SetContentProvider(m_listContentProvider);
            m_listContentProvider.Clear();

            SettingsElement[] settings = GameAssetSystem.GetAsset<ControlsKeybindingsSettingsProperties>().ControlsKeybindingsSettingsArray.Properties;
            for (int i = 0; i < settings.Length; ++i)
            {
                ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings id = (ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings)i;
                m_listContentProvider.Add(new KeyBindingItemEntryDescription(i, id, settings[i], this, options.GetCustomKeyForSetting(id)));
            }

            m_waitingEntry = null;
            SetActions();
        }

        public override void Close(UiPage causativePage, bool force = false)
        {
            PersonaManager.Instance().LocalLeadPersona.TriggerCloudSave();
            base.Close(causativePage, force);
        }

        public override void GameHandleInput(Player.Persona persona)
        {
            if (m_waitingEntry == null)
            {
                base.GameHandleInput(persona);
                return;
            }

            // While a row waits, a key pressed is its key and does nothing else.
            KeyboardWin keyboard = GameInputModule.Instance().GetFirstInputOfType(GameInputModule.eDeviceType.Keyboard) as KeyboardWin;
            int key = keyboard.GetKeyPressed();
            if (State == EState.eState_On && key != -1)
            {
                m_waitingEntry.Key = key;
                PersonaManager.Instance().LocalLeadPersona.GetDAO<DAOPlayerOptions>().SetCustomKeyForSetting(m_waitingEntry.Id, key);
                keyboard.UpdateCustomBindingSet();

                m_listContentProvider.UpdateAt(m_waitingEntry.Index);
                m_waitingEntry = null;
                SetActions();
            }
        }

        /// <summary>
        /// The current row waits for its key, with the page's actions for that time.
        /// </summary>
        [UiActionable]
        public void OnSelectedItem()
        {
            m_waitingEntry = m_list.GetEntry() as KeyBindingItemEntryDescription;
            if (m_waitingEntry != null)
            {
                SetActions("waiting_for_key");
            }
        }
    }
}
