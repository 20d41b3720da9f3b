using System.Collections.Generic;
using UnityEngine;
using Steamworks;

namespace Engine.UiCommon
{
    /// <summary>
    /// Reads one player's profile from the store client: the friends of the local player, the
    /// name and avatar of the player asked for, and the store's own profile view. Each caller gets its own
    /// accessor, since the avatar belongs to the player last asked for. With no store client
    /// running there are no friends, no avatar and no profile view.
    /// </summary>
    public class ProfileAccessor
    {
        private const int c_absentAvatarHandle = 0;
        private const int c_invalidAvatarHandle = -1;
        private const int c_mediumAvatarSize = 64;
        private const int c_avatarImageChannelCount = 4;

        private Player.PlatformID m_platformId = null;
        private bool m_requestedData = false;
        private Texture2D m_avatar = null;

        public static ProfileAccessor getInstance()
        {
            return new ProfileAccessor();
        }

        /// <summary>
        /// True once the player's information was asked for; the friend list is then kept by the
        /// store client.
        /// </summary>
        public bool IsProfileDataReady
        {
            get { return m_requestedData; }
        }

        public void RequestUserInformation(Player.PlatformID platformId)
        {
            m_platformId = platformId;
            m_requestedData = true;
            m_avatar = null;

            if (platformId != null && SteamAPI.IsSteamRunning())
            {
                SteamFriends.RequestUserInformation(new CSteamID(platformId.ToULong()), false);
            }
        }

        public List<string> GetFriendsPlatformIDStrings()
        {
            List<string> platformIds = new List<string>();

            if (SteamAPI.IsSteamRunning())
            {
                int friendCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
                for (int i = 0; i < friendCount; ++i)
                {
                    platformIds.Add(SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate).ToString());
                }
            }

            return platformIds;
        }

        /// <summary>
        /// The store name of the player asked for; empty while it is not known.
        /// </summary>
        public string GetPlayerName()
        {
            if (m_platformId != null && SteamAPI.IsSteamRunning())
            {
                return SteamFriends.GetFriendPersonaName(new CSteamID(m_platformId.ToULong()));
            }
            return string.Empty;
        }

        /// <summary>
        /// Null until the store client has the avatar of the player asked for; asked again on each
        /// call until then.
        /// </summary>
        public Texture2D GetPlayerAvatar()
        {
            if (m_avatar == null && m_platformId != null && SteamAPI.IsSteamRunning())
            {
                int avatarId = SteamFriends.GetMediumFriendAvatar(new CSteamID(m_platformId.ToULong()));
                if (avatarId != c_absentAvatarHandle && avatarId != c_invalidAvatarHandle)
                {
                    int bufferSize = c_avatarImageChannelCount * c_mediumAvatarSize * c_mediumAvatarSize;
                    byte[] bufferSrc = new byte[bufferSize];

                    if (SteamUtils.GetImageRGBA(avatarId, bufferSrc, bufferSize))
                    {
                        // The store's rows run top down; the texture's run bottom up.
                        byte[] bufferDst = Engine.DataAccessSystem.DOPlatformSteam.InvertBufferInYAxis(bufferSrc, bufferSize);
                        m_avatar = new Texture2D(c_mediumAvatarSize, c_mediumAvatarSize, TextureFormat.RGBA32, false, false);
                        m_avatar.LoadRawTextureData(bufferDst);
                        m_avatar.name = "SteamAvatar_" + m_platformId.Value;
                        m_avatar.Apply();
                    }
                }
            }

            return m_avatar;
        }

        public void ViewProfile(Player.PlatformID platformId)
        {
            if (platformId != null && SteamAPI.IsSteamRunning())
            {
                SteamFriends.ActivateGameOverlayToUser("steamid", new CSteamID(platformId.ToULong()));
            }
        }
    }
}
