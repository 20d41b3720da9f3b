/*
 * Expandable panel that lists the frontend lobby as up to six rows, each with a button, an avatar,
 * a details pill and a level indicator, and slides into view while the group is being edited.
 * Initialise must be called with the owning page first: it clears every row and closes the panel,
 * and _Update does nothing without a page or while that page is off. Each frame UpdatePersonaPills
 * puts the local lead in row 0 and other members in the rows after it. UpdateAnimation then moves
 * the animation root between its rest position and a fixed offset, turning row interaction and
 * page focus on or off as the panel opens or closes. SetModifyingGroup sets which way it should
 * go.
 */
using System;

using UnityEngine;

using Engine.UI;

namespace UI
{
    public class PlayerInfoGroupEditable : UiControl
    {
        [Serializable]
        private class DebugProperties
        {
            /// <summary>
            /// When enabled, copies of the local lead fill rows 1 to m_debugInt after the real
            /// members.
            /// </summary>
            [SerializeField]
            public bool m_debugEnabled;
            [SerializeField]
            public int m_debugInt = 3;
        }

        [Serializable]
        private class AnimationProperties
        {
            [SerializeField]
            public GameObject m_animRoot;

            [SerializeField]
            public float m_translationDuration = 0.2f;
            /// <summary>
            /// Distance the root moves when open: the open y is the initial y minus this value.
            /// </summary>
            [SerializeField]
            public float m_translationOffset = 100.0f;
        }

        [Serializable]
        private class LobbyProperties
        {
            [SerializeField]
            public UiButtonArray m_buttons = new UiButtonArray(MAX_PARTY_MEMBERS);
            [SerializeField]
            public PlayerAvatarArray m_avatars = new PlayerAvatarArray(MAX_PARTY_MEMBERS);
            [SerializeField]
            public PlayerInfoWidgetArray m_detailsPills = new PlayerInfoWidgetArray(MAX_PARTY_MEMBERS);
            [SerializeField]
            public LevelIndicatorArray m_levelIndicators = new LevelIndicatorArray(MAX_PARTY_MEMBERS);
        };

        enum EAnimState
        {
            Open,
            Opening,
            Closed,
            Closing
        }

        private UiPage m_page;

        [SerializeField]
        private DebugProperties m_debugProperties = new DebugProperties();
        [SerializeField]
        private AnimationProperties m_animationProperties = new AnimationProperties();
        [SerializeField]
        private LobbyProperties m_lobbyProperties = new LobbyProperties();

        private EAnimState m_animState = EAnimState.Closed;
        private float m_animTimer = 0.0f;
        /// <summary>
        /// Delay before the opening slide starts; Initialise overwrites it with the caller's value.
        /// </summary>
        private float m_animTimerOpenOffset = 0.5f;
        /// <summary>
        /// Rest y of the animation root, captured in Awake. Every offset is applied relative to it.
        /// </summary>
        private float m_initialTranslationPosition = 0;
        private bool m_viewingMembers = false;
        /// <summary>
        /// Copied onto each filled row's button every frame, so a change takes effect on the next
        /// UpdatePersonaPills.
        /// </summary>
        private bool m_interactable = false;
        /// <summary>
        /// Six rows here, against five avatars in the frontend strip. Each row array is created
        /// with this size.
        /// </summary>
        private const int MAX_PARTY_MEMBERS = 6;

        public void Initialise(UiPage page, float openAnimOffset)
        {
            m_page = page;
            m_animTimerOpenOffset = openAnimOffset;
            m_interactable = false;
            // Indexes all six slots of each array, so each must be filled in with that many
            // entries.
            for (int i = 0; i < MAX_PARTY_MEMBERS; ++i)
            {
                m_lobbyProperties.m_buttons[i].interactable = m_interactable;
                m_lobbyProperties.m_avatars[i].SetPlatformId(null);
                m_lobbyProperties.m_detailsPills[i].SetPlatformId(null);
                m_lobbyProperties.m_levelIndicators[i].SetPlatformId(null);
            }

            m_animState = EAnimState.Closed;
            m_animTimer = 0.0f;
        }

        public void SetModifyingGroup(bool modifyingGroup)
        {
            m_viewingMembers = modifyingGroup;
        }

        /// <summary>
        /// Returns the platform id shown in that row, or null when the index is out of range or the
        /// row is empty.
        /// </summary>
        public Player.PlatformID GetPlatformId(int index)
        {
            if (index >= 0 && index < m_lobbyProperties.m_avatars.Length)
            {
                return m_lobbyProperties.m_avatars[index].PlatformId;
            }

            return null;
        }

        public override void Awake()
        {
            base.Awake();

            // Captured once, so the root must be at its rest position when Awake runs.
            RectTransform rootTransform = m_animationProperties.m_animRoot.transform as RectTransform;
            m_initialTranslationPosition = rootTransform.localPosition.y;
        }

        public override void _Update()
        {
            base._Update();

            if (m_page != null && m_page.State != UiPage.EState.eState_Off)
            {
                {
                    UiSelectable selected = m_page.CurrentSelectable;
                    // While open, if the selection moves to anything other than one of the row
                    // buttons, the player info page's ToggleEditable is called.
                    if (selected != null && m_animState == EAnimState.Open)
                    {
                        int buttonIndex = 0;
                        for (; buttonIndex < MAX_PARTY_MEMBERS; ++buttonIndex)
                        {
                            if (selected == m_lobbyProperties.m_buttons[buttonIndex])
                            {
                                break;
                            }
                        }

                        if (buttonIndex >= MAX_PARTY_MEMBERS)
                        {
                            OP_PlayerInfo playerInfoPage = m_page as OP_PlayerInfo;
                            if (playerInfoPage != null)
                            {
                                playerInfoPage.ToggleEditable();
                            }
                        }
                    }
                }

                UpdatePersonaPills();
                UpdateAnimation();
            }
        }

        private void UpdatePersonaPills()
        {
            Player.PersonaManager man = Player.PersonaManager.Instance();

            // Row 0 is reserved for the local lead, so other members start at row 1.
            int avatarIndex = 1;

            Player.FrontendLobbyGroup feLobby = man.FrontendLobby;

            // Set the lobby members
            for (int memberIndex = 0, numMembers = feLobby.MemberCount; memberIndex < numMembers; ++memberIndex)
            {
                Player.Persona member = feLobby.GetMemberByArrayIndex(memberIndex);
                if (!member.IsNPC)
                {
                    // The else branch is taken by the local lead, and also by any non-NPC member
                    // once rows 1 to 5 are used, which then writes that member into row 0.
                    if (!member.IsLocalLead && avatarIndex < MAX_PARTY_MEMBERS)
                    {
                        m_lobbyProperties.m_buttons[avatarIndex].interactable = m_interactable;
                        m_lobbyProperties.m_avatars[avatarIndex].SetPlatformId(member.PlatformID);
                        m_lobbyProperties.m_detailsPills[avatarIndex].SetPlatformId(member.PlatformID);
                        m_lobbyProperties.m_levelIndicators[avatarIndex].SetPlatformId(member.PlatformID);
                        ++avatarIndex;
                    }
                    else
                    {
                        int avatarIndexLead = 0;
                        m_lobbyProperties.m_buttons[avatarIndexLead].interactable = m_interactable;
                        m_lobbyProperties.m_avatars[avatarIndexLead].SetPlatformId(member.PlatformID);
                        m_lobbyProperties.m_detailsPills[avatarIndexLead].SetPlatformId(member.PlatformID);
                        m_lobbyProperties.m_levelIndicators[avatarIndexLead].SetPlatformId(member.PlatformID);
                    }
                }
            }

            // Debug
            if (m_debugProperties.m_debugEnabled)
            {
                // Local member
                Player.Persona localMember = man.LocalLeadPersona;
                if (localMember != null)
                {
                    // Example: with m_debugInt 3 and no other members, rows 1 to 3 show the local
                    // lead. The rows are capped at row 5.
                    for (; avatarIndex < m_debugProperties.m_debugInt + 1 && avatarIndex < MAX_PARTY_MEMBERS; ++avatarIndex)
                    {
                        m_lobbyProperties.m_buttons[avatarIndex].interactable = m_interactable;
                        m_lobbyProperties.m_avatars[avatarIndex].SetPlatformId(localMember.PlatformID);
                        m_lobbyProperties.m_detailsPills[avatarIndex].SetPlatformId(localMember.PlatformID);
                        m_lobbyProperties.m_levelIndicators[avatarIndex].SetPlatformId(localMember.PlatformID);
                    }
                }
            }

            // Mark unused avatar pills
            for (; avatarIndex < MAX_PARTY_MEMBERS; ++avatarIndex)
            {
                // Rows past the last filled one are cleared and made non-interactable, whatever
                // m_interactable holds.
                m_lobbyProperties.m_buttons[avatarIndex].interactable = false;
                m_lobbyProperties.m_avatars[avatarIndex].SetPlatformId(null);
                m_lobbyProperties.m_detailsPills[avatarIndex].SetPlatformId(null);
                m_lobbyProperties.m_levelIndicators[avatarIndex].SetPlatformId(null);
            }
        }

        /// <summary>
        /// Offset 0 is the rest position and minus m_translationOffset is the open one. Open and
        /// Closed react to m_viewingMembers, while Opening and Closing slide between them.
        /// </summary>
        private void UpdateAnimation()
        {
            float animOffset = 0;
            switch (m_animState)
            {
                case EAnimState.Open:
                    {
                        animOffset = m_animationProperties.m_translationOffset * -1;
                        if (!m_viewingMembers)
                        {
                            m_animState = EAnimState.Closing;
                            m_animTimer = 0;

                            // Focus and interaction are dropped as soon as closing starts, before
                            // the slide.
                            OnEditDisabled();
                        }
                    }
                    break;

                case EAnimState.Closed:
                    {
                        if (m_viewingMembers)
                        {
                            m_animState = EAnimState.Opening;
                            m_animTimer = 0;

                            // Interaction and focus are enabled as soon as opening starts, while
                            // the panel is still sliding.
                            OnEditEnabled();
                        }
                    }
                    break;

                case EAnimState.Opening:
                    {
                        m_animTimer += Time.deltaTime;

                        // Opening waits m_animTimerOpenOffset before moving. With offset 0.5,
                        // duration 0.2 and translation 100, a timer of 0.6 gives -50, and the
                        // state becomes Open at 0.7.
                        float animTimer = m_animTimer - m_animTimerOpenOffset;
                        float durationScaler = Engine.GenericUtils.Clamp(animTimer / m_animationProperties.m_translationDuration, 0.0f, 1.0f);

                        animOffset = m_animationProperties.m_translationOffset * durationScaler * -1;

                        if (m_animTimer >= m_animTimerOpenOffset + m_animationProperties.m_translationDuration)
                        {
                            m_animState = EAnimState.Open;
                            m_animTimer = 0;
                        }
                    }
                    break;

                case EAnimState.Closing:
                    {
                        m_animTimer += Time.deltaTime;
                        // Closing starts sliding at once and reaches the rest position after the
                        // duration. It becomes Closed only once the timer also passes the open
                        // offset.
                        float durationScaler = Engine.GenericUtils.Clamp(m_animTimer / m_animationProperties.m_translationDuration, 0.0f, 1.0f);
                        animOffset = m_animationProperties.m_translationOffset * (1.0f - durationScaler) * -1;

                        if (m_animTimer >= m_animTimerOpenOffset + m_animationProperties.m_translationDuration)
                        {
                            m_animState = EAnimState.Closed;
                            m_animTimer = 0;
                        }
                    }
                    break;
            }

            // Without an animation root nothing moves, but the state machine still advances.
            if (m_animationProperties.m_animRoot != null)
            {
                RectTransform rootTransform = m_animationProperties.m_animRoot.transform as RectTransform;
                Vector2 position = rootTransform.localPosition;
                position.y = m_initialTranslationPosition + animOffset;
                rootTransform.localPosition = position;
            }
        }

        private void OnEditEnabled()
        {
            m_interactable = true;
            // Selects the first row, which holds the local lead's button.
            m_page.SetSelected(m_lobbyProperties.m_buttons[0]);
            m_page.SetActions("focused");
            m_page.Focus = true;
        }

        private void OnEditDisabled()
        {
            m_page.Focus = false;
            m_page.SetActions();

            // Clears the page selection before row interaction is switched off.
            m_page.SetSelected(null, false);
            m_interactable = false;
        }
    }
}
