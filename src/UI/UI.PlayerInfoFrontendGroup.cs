/*
 * Frontend lobby strip that shows the local lead's party members as avatar pills, with a prompt
 * that slides between two alignments. Each frame _Update assigns each lobby member other than the
 * local lead and NPCs to the next avatar, clears the rest, and plays the added or removed sound
 * when a pill gains or loses a player. It then steps a four-state animation driven by whether the
 * group is being modified, which SetModifyingGroup sets. The new animation state resizes the
 * member bounding box by member count times an animated weight, updates the edit label, and moves
 * the tooltip to the prompt position. Sounds play only after InitialiseSoundEvents has created
 * them; until then they stay null and are skipped.
 */
using System;

using UnityEngine;
using UnityEngine.EventSystems;

using Engine;
using Engine.Audio;
using Engine.UI;

namespace UI
{
    public class PlayerInfoFrontendGroup : UiControl
    {
        [Serializable]
        private class DebugProperties
        {
            [SerializeField]
            private bool m_debugEnabled;

            [SerializeField]
            private int m_debugGroupSize = 3;

            public bool DebugEnabled
            {
                get { return m_debugEnabled; }
            }

            public int DebugGroupSize
            {
                get { return m_debugGroupSize; }
            }
        }

        [Serializable]
        private class AnimationProperties
        {
            [SerializeField]
            private AnimationCurve m_translationCurve;
            [SerializeField]
            private RectTransform m_tooltipTransform;

            /// <summary>
            /// Bounding box width for a full party of MAX_PARTY_MEMBERS; smaller parties get a
            /// proportional share.
            /// </summary>
            [SerializeField]
            private float m_maxGroupWidth = 1035;
            [SerializeField]
            private float m_translationDuration = 0.2f;
            /// <summary>
            /// Wait before a transition starts moving. The curve input stays at its start value
            /// until this delay has passed.
            /// </summary>
            [SerializeField]
            private float m_translationDelay = 0.2f;

            public float MaxGroupWidth
            {
                get { return m_maxGroupWidth; }
            }

            public float TranslationDuration
            {
                get { return m_translationDuration; }
            }

            public float TranslationDelay
            {
                get { return m_translationDelay; }
            }

            public AnimationCurve TranslationCurve
            {
                get { return m_translationCurve; }
            }

            public RectTransform TooltipTransform
            {
                get { return m_tooltipTransform; }
            }
        }

        [Serializable]
        private class LobbyGroupDetails
        {
            [SerializeField]
            private RectTransform m_lobbyMembersBoundingBox;
            [SerializeField]
            private GameObject m_promptPosition;

            /// <summary>
            /// Sized to MAX_PARTY_MEMBERS of the outer class, which is 5 here.
            /// </summary>
            [SerializeField]
            private PlayerAvatarArray m_lobbbyMemberAvatars = new PlayerAvatarArray(MAX_PARTY_MEMBERS);

            public RectTransform LobbyMembersBoundingBox
            {
                get { return m_lobbyMembersBoundingBox; }
            }

            public GameObject PromptPosition
            {
                get { return m_promptPosition; }
            }

            public PlayerAvatarArray LobbbyMemberAvatars
            {
                get { return m_lobbbyMemberAvatars; }
            }
        }

        /// <summary>
        /// Two rest states and the transitions into them. AlignedWithAvatars gives width weight 1
        /// and AlignedWithLead gives weight 0.
        /// </summary>
        enum EPromptState
        {
            AlignedWithAvatars,
            TransitionToAvatarAlignment,

            AlignedWithLead,
            TransitionToLeadAlignment
        }

        private const int MAX_PARTY_MEMBERS = 5;

        [SerializeField]
        private UiText m_editText;
        [SerializeField]
        private DebugProperties m_debugProperties = new DebugProperties();
        [SerializeField]
        private LobbyGroupDetails m_lobbyGroupDetails = new LobbyGroupDetails();
        [SerializeField]
        private AnimationProperties m_animationProperties = new AnimationProperties();

        /// <summary>
        /// Set by SetModifyingGroup. It drives both the animation direction and whether the prompt
        /// is enabled.
        /// </summary>
        private bool m_modifyingMembers = false;
        private EPromptState m_promptState = EPromptState.AlignedWithAvatars;
        private float m_promptStateTimer = 0;
        private bool m_promptEnabled = true;
        private SoundEvent m_playerAddedSoundEvent;
        private SoundEvent m_playerRemovedSoundEvent;

        public bool PromptEnabled
        {
            get { return m_promptEnabled; }
        }

        /// <summary>
        /// A null description leaves that sound null, and the update loop then skips it.
        /// </summary>
        public void InitialiseSoundEvents(SoundEventDescription playerAddedDescription, SoundEventDescription playerRemovedDescription)
        {
            m_playerAddedSoundEvent = null;
            if (playerAddedDescription != null)
                m_playerAddedSoundEvent = UiAudio.CreateUISoundEvent(playerAddedDescription);

            m_playerRemovedSoundEvent = null;
            if (playerRemovedDescription != null)
                m_playerRemovedSoundEvent = UiAudio.CreateUISoundEvent(playerRemovedDescription);
        }

        /// <summary>
        /// While editing, focuses the owner page and switches its action set to "focused";
        /// afterwards it restores the default actions. The animation picks up the change on the
        /// next _Update.
        /// </summary>
        public void SetModifyingGroup(bool modifyingGroup)
        {
            m_ownerPage.Focus = modifyingGroup;
            if (modifyingGroup)
            {
                m_ownerPage.SetActions("focused");
            }
            else
            {
                m_ownerPage.SetActions();
            }

            m_modifyingMembers = modifyingGroup;
        }

        public override void _Update()
        {
            base._Update();

            int memberCount = 0;

            Player.PersonaManager man = Player.PersonaManager.Instance();

            Player.FrontendLobbyGroup feLobby = man.FrontendLobby;

            // Set the lobby members
            int avatarIndex = 0;
            for (int memberIndex = 0, numMembers = feLobby.MemberCount; memberIndex < numMembers; ++memberIndex)
            {
                Player.Persona member = feLobby.GetMemberByArrayIndex(memberIndex);
                // The local lead and NPC members are skipped, and at most five members get
                // avatars.
                if (!member.IsLocalLead && !member.IsNPC && avatarIndex < MAX_PARTY_MEMBERS)
                {
                    PlayerAvatar avatar = m_lobbyGroupDetails.LobbbyMemberAvatars[avatarIndex++];
                    // An avatar with no platform id was empty, so giving it a member counts as an
                    // addition and plays the added sound. Reassigning an already filled avatar
                    // plays nothing.
                    if (avatar.PlatformId == null)
                    {
                        if (m_playerAddedSoundEvent != null)
                            m_playerAddedSoundEvent.Play();
                    }
                    avatar.SetPlatformId(member.PlatformID);
                }
            }

            // Mark unused avatar pills
            memberCount = avatarIndex;
            // memberCount now holds the number of filled avatars. Each remaining avatar is
            // cleared, and the removed sound plays only if it held someone.
            for (; avatarIndex < m_lobbyGroupDetails.LobbbyMemberAvatars.Length; ++avatarIndex)
            {
                PlayerAvatar avatar = m_lobbyGroupDetails.LobbbyMemberAvatars[avatarIndex];
                if (avatar.PlatformId != null)
                {
                    if (m_playerRemovedSoundEvent != null)
                        m_playerRemovedSoundEvent.Play();
                }

                avatar.SetPlatformId(null);
            }
            // The prompt is disabled only while modifying a full group of five.
            m_promptEnabled = !m_modifyingMembers || memberCount < MAX_PARTY_MEMBERS;

            // Update animation
            float widthWeight = 1.0f;

            // In the rest states the weight is fixed, and a change in m_modifyingMembers starts
            // the opposite transition. The transition itself begins moving on the next frame.
            switch (m_promptState)
            {
                case EPromptState.AlignedWithAvatars:
                    widthWeight = 1.0f;

                    if (m_modifyingMembers)
                    {
                        SetPromptState(EPromptState.TransitionToLeadAlignment);
                    }

                    break;

                case EPromptState.AlignedWithLead:

                    widthWeight = 0.0f;

                    if (!m_modifyingMembers)
                    {
                        SetPromptState(EPromptState.TransitionToAvatarAlignment);
                    }
                    break;

                case EPromptState.TransitionToAvatarAlignment:
                case EPromptState.TransitionToLeadAlignment:

                    m_promptStateTimer += Time.deltaTime;

                    {
                        // Progress runs from 0 to 1 once the delay has passed: with delay 0.2 and
                        // duration 0.2, a timer of 0.3 gives 0.5. Toward the lead the curve input
                        // runs from 1 down to 0, so the width shrinks; toward the avatars it runs
                        // from 0 to 1. The transition ends when progress reaches 1.
                        float durationScaler = GenericUtils.Clamp((m_promptStateTimer - m_animationProperties.TranslationDelay) / m_animationProperties.TranslationDuration, 0.0f, 1.0f);

                        float animateScaler = durationScaler;
                        EPromptState nextState = EPromptState.AlignedWithAvatars;
                        if (m_promptState == EPromptState.TransitionToLeadAlignment)
                        {
                            animateScaler = 1.0f - durationScaler;
                            nextState = EPromptState.AlignedWithLead;
                        }

                        widthWeight = m_animationProperties.TranslationCurve.Evaluate(animateScaler);

                        if (durationScaler >= 1.0f)
                        {
                            SetPromptState(nextState);
                        }
                    }

                    break;
            }

            if (m_lobbyGroupDetails.LobbyMembersBoundingBox != null)
            {
                Vector2 delta = m_lobbyGroupDetails.LobbyMembersBoundingBox.sizeDelta;
                // Width is the full width scaled by the party fraction and the weight. With 1035,
                // three members and weight 1 it is 621, and weight 0 collapses the box.
                delta.x = m_animationProperties.MaxGroupWidth * ((float)memberCount / MAX_PARTY_MEMBERS) * widthWeight;
                m_lobbyGroupDetails.LobbyMembersBoundingBox.sizeDelta = delta;
            }

            if (m_editText != null)
            {
                // The label key depends on whether any party member is shown.
                if (memberCount > 0)
                {
                    m_editText.text = "lng_edit";
                }
                else
                {
                    m_editText.text = "lng_edit_create_group";
                }
            }

            // The tooltip is moved to the prompt's world position whenever the two differ.
            if (m_animationProperties.TooltipTransform.transform.position != m_lobbyGroupDetails.PromptPosition.transform.position)
            {
                m_animationProperties.TooltipTransform.transform.position = m_lobbyGroupDetails.PromptPosition.transform.position;
            }
        }

        /// <summary>
        /// Resets the timer for a fresh transition. With invertTween, the timer becomes the
        /// remaining duration, clamped to between 0 and the duration: duration 0.2 and timer 0.05
        /// give 0.15.
        /// </summary>
        private void SetPromptState(EPromptState state, bool invertTween = false)
        {
            m_promptState = state;
            if (invertTween)
            {
                float totalDuration = m_animationProperties.TranslationDuration;
                m_promptStateTimer = GenericUtils.Clamp(totalDuration - m_promptStateTimer, 0.0f, totalDuration);
            }
            else
            {
                m_promptStateTimer = 0;
            }
        }
    }
}
