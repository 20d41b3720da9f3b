using Player;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Multiplayer
{
    public interface IMultiplayerGroupInfo
    {
        /// <summary>
        /// Called when the list of the members of the group changes, either as a result of passing through the establishment phase or through modification after the fact
        /// </summary>
        event IMultiplayerGroupEvents.OnGroupMembersChangedDelegate OnGroupMembersChanged;

        /// <summary>
        /// Creates the group entity, assuming none exists. Upon completion of an attempt to create the group with no errors, connections will be established to all other members of the group.
        /// </summary>
        /// <param name="onConnection">Callback to execute on completion</param>
        void CreateGroupIfNecessary(IMultiplayerGroupEvents.OnCompletionDelegate onConnection);

        /// <summary>
        /// Shutdown any and all group facilities, if any exist. After calling this, members of the group may continue in another group, but no connections or communication channels will be left open, except those related to the shutdown procedure itself.
        /// </summary>
        /// <param name="onCompletion">Optional callback fired when all registered shutdown callers have finished their shutdown</param>
        void LeaveAndDestroyGroupImmediately(IMultiplayerGroupEvents.OnCompletionDelegate onCompletion);

        /// <summary>
        /// Joins a group by the provided groupId, using whatever communications tools exist on the platform to join the group.
        /// </summary>
        /// <param name="groupId">Platform-specific ID of the group to join. The source of this ID varies by platform.</param>
        /// <param name="onCompletion">Function to execute upon completion or failure</param>
        void JoinGroup(ulong groupId, IMultiplayerGroupEvents.OnCompletionDelegate onCompletion);

        /// <summary>
        /// Rebuilds certain lists related to all members of the lobby/group, according to the provided reason. This function does not explicitly fire off other OnLobbyMembersChanged events, so callers of this function should manually handle any side effects themselves.
        /// </summary>
        /// <param name="reason">The specific reason for the refresh and how it should be handled</param>
        void RefreshLobbyMembers(LobbyRefreshReason reason);

        /// <summary>
        /// Get this machine's current lobby ID, regardless of other status.
        /// </summary>
        /// <returns></returns>
        ulong GetLobbyID();

        /// <summary>
        /// Calls on all the platform-specific lobby systems to complete the establishment phase of the lobby and carry out all platform-specific post-establishment connection work.
        /// </summary>
        /// <param name="thisIsTheHost">Whether the local client is the host.</param>
        void EstablishConnections(bool thisIsTheHost);

        /// <summary>
        /// Returns the count of the number of connections established in the group. The count may include the local client.
        /// </summary>
        /// <returns>number of connections currently in the group</returns>
        int GetNumConnections();

        /// <summary>
        /// Runs a ConnectionCallback on all the connections that currently exist in the lobby.
        /// </summary>
        /// <param name="callback"></param>
        void ForAllConnections(ConnectionCallback callback);

        /// <summary>
        /// Returns a NetworkConnection associated with the provided platform ID.
        /// </summary>
        NetworkConnection GetConnection(ulong platformID);


        /// <summary>
        /// Returns a NetworkConnection associated with the provided platform ID.
        /// </summary>
        NetworkConnection GetConnection(string platformID);

        /// <summary>
        /// Implements the prompt to invite others to join this group, using whatever communication tools exist on the platform.
        /// </summary>
        void OpenInvitePrompt();

        /// <summary>
        /// Kicks the provided persona from this group.
        /// </summary>
        /// <param name="platformId"></param>
        void KickPersona(PlatformID platformId);

        /// <summary>
        /// Shows the platform profile of the given persona.
        /// </summary>
        void ViewProfile(PlatformID platformId);

        /// <summary>
        /// Makes the provided platform ID the leader of this group, if possible. The provided platform ID must represent a member of this group, and the local user must be leader of this group already.
        /// </summary>
        /// <param name="platformId">Platform ID of the member of this group to make leader.</param>
        void MakeLeader(PlatformID platformId);

        /// <summary>
        /// Determines whether or not the provided persona is the group leader of this group, given platform-specific leadership semantics.
        /// </summary>
        /// <param name="platformId">platform ID of a member of this group to check for leader status</param>
        /// <returns>true if the provided group member is the leader of this group, false otherwise.</returns>
        bool IsGroupLeader(PlatformID platformId);

        /// <summary>
        /// Returns the current group membership status for the local client.
        /// </summary>
        /// <returns>Group membership status of local client</returns>
        GroupState GetMembershipStatus();

        GroupMember GetGroupLeader();

        GroupMember GetGroupMember(string platformIdString);

        List<GroupMember> GetGroupMembers();

        /// <summary>
        /// This flag is stored per group and read back with IsHostAvailableForSession.
        /// </summary>
        void SetHostAvailableForSession(bool available);

        bool IsHostAvailableForSession();
    }
}
