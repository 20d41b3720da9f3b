/*
 * Supplies the platform name and avatar for NPCs and guests from an AI data array, looked up by
 * the ID most recently set, and fetches no achievements. It remembers the last ID served for the
 * name and for the avatar, so repeated reads don't look them up again.
 */
using System;
using UnityEngine;
using UI;
using Engine.Achievements;

namespace Engine.DataAccessSystem
{
    [System.Serializable]
    public class DOPlatformNPC : DOPlatform
    {
        private global::UI.AiDataArray m_aiDataArray = null;

        int m_lastPlatformNameID = -1;
        string m_lastPlatformName = null;
        int m_lastAvatarID = -1;

        int m_currentID = -1;

        public DOPlatformNPC(DataAccessManager owner) : base(owner)
        {
            m_aiDataArray = GameAssetSystem.GetAsset<AIProperties>().AiDataArray;
        }

        /// <summary>
        /// Stores index minus one: index 1 maps to entry 0, and index 0 gives -1, which is out of
        /// range, so no name or avatar is delivered.
        /// </summary>
        public void SetCurrentID(int index)
        {
            m_currentID = index - 1;
        }

        protected override void TriggerGetPlatformName()
        {
            // A repeated ID replays the cached name, so a ReadFinish is still raised; if no name
            // was cached for that ID, nothing is delivered.
            if (m_lastPlatformNameID == m_currentID || m_aiDataArray == null)
            {
                if (m_lastPlatformNameID == m_currentID && m_lastPlatformName != null)
                {
                    OnGetPlatformName(m_lastPlatformName);
                }
                return;
            }

            m_lastPlatformName = null;
            // An out-of-range ID clears the cached name and still records the ID below, so later
            // reads with the same ID deliver nothing.
            if ((m_currentID >= 0) && (m_currentID < m_aiDataArray.Length))
            {
                string rawName = m_aiDataArray[m_currentID].Name;
                string name = Localisation.GetTranslation(rawName);
                m_lastPlatformName = name;
                OnGetPlatformName(name);
            }

            m_lastPlatformNameID = m_currentID;
        }

        protected override void TriggerGetAvatar()
        {
            // Unlike the name, a repeated ID delivers no avatar again, so that read raises no
            // event for it.
            if (m_lastAvatarID == m_currentID || m_aiDataArray == null)
            {
                return;
            }

            if ((m_currentID >= 0) && (m_currentID < m_aiDataArray.Length))
            {
                Texture avatarTexture = m_aiDataArray[m_currentID].Avatar.texture;
                OnGetAvatar(avatarTexture);
            }

            m_lastAvatarID = m_currentID;
        }

        protected override void TriggerGetAchievements()
        {
            // no achievements with NPC - so we skip the whole
        }
    }
}
