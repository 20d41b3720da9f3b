using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using Engine.Achievements;

using Steam;

namespace Engine.DataAccessSystem
{
	/// <summary>
	/// Steam-backed platform data. Each request kind has a waiting flag, so only one callback is
	/// subscribed at a time. It also has a retrieved flag, so a finished fetch is not repeated
	/// until that flag is cleared.
	/// </summary>
	[Serializable]
	public class DOPlatformSteam : DOPlatform
	{
		public DOPlatformSteam(DataAccessManager owner)
			: base(owner)
		{

		}

		/// <summary>
		/// Resets all request state before the base clears the data blob, so a fresh session starts
		/// with no pending callbacks and nothing marked as fetched.
		/// </summary>
		public override void Initialise()
		{
			m_cachedTexture = null;

			m_retrievedUserInformation = false;
			m_retrievedAchievementInformation = false;

			m_waitingForUserInformation = false;
			m_waitingForAchievementInformation = false;
			m_waitingForAchievementStore = false;

			base.Initialise();
		}

		public override void Shutdown()
		{
			// Pending callbacks are unsubscribed first, so the persona interface cannot call into
			// a shut-down object. The unconditional resets below clear the flags even when no
			// persona exists.
			if (m_waitingForUserInformation)
			{
				Persona_Steam persona = SteamModule.Instance().PersonaInterface;
				if (persona != null)
				{
					m_waitingForUserInformation = false;
					persona.OnPersonDataRetrievedDelegate -= OnReceiveUserInformation;
				}
			}

			if (m_waitingForAchievementInformation)
			{
				Persona_Steam persona = SteamModule.Instance().PersonaInterface;
				if (persona != null)
				{
					m_waitingForAchievementInformation = false;
					persona.OnAchievementDataRetrievedDelegate -= OnReceiveAchievementData;
				}
			}

			if (m_waitingForAchievementStore)
			{
				Persona_Steam persona = SteamModule.Instance().PersonaInterface;
				if (persona != null)
				{
					m_waitingForAchievementStore = false;
					persona.OnAchievementDataStoredDelegate -= OnReceiveAchievementStore;
				}
			}

			m_cachedTexture = null;

			m_retrievedUserInformation = false;
			m_retrievedAchievementInformation = false;

			m_waitingForUserInformation = false;
			m_waitingForAchievementInformation = false;
			m_waitingForAchievementStore = false;



			base.Shutdown();
		}

		protected override void TriggerGetPlatformName()
		{
			if (m_waitingForUserInformation)
			{
				//Waiting for an existing callback, abort
				return;
			}

			if (!SteamAPI.IsSteamRunning())
			{
				//Steam is not running, abort
				return;
			}

			// Nil when PlatformId is missing or unparsable; the receive handlers ignore Nil ids.
			CSteamID steamId = GetSteamId();

			// Request: PlayerName, AvatarId
			if (!m_retrievedUserInformation)
			{
				RequestUserInformation(steamId);
			}
		}

		protected override void TriggerGetAvatar()
		{
			if (m_waitingForUserInformation)
			{
				//Waiting for an existing callback, abort
				return;
			}

			if (!SteamAPI.IsSteamRunning())
			{
				//Steam is not running, abort
				return;
			}

			CSteamID steamId = GetSteamId();

			// Request: PlayerName, AvatarId
			if (!m_retrievedUserInformation)
			{
				RequestUserInformation(steamId);
			}
		}

		protected override void TriggerGetAchievements()
		{
			if (m_waitingForAchievementInformation)
			{
				//Waiting for an existing callback, abort
				return;
			}

			if (!SteamAPI.IsSteamRunning())
			{
				//Steam is not running, abort
				return;
			}

			CSteamID steamId = GetSteamId();
			
			//Request: Achievements
			if (!m_retrievedAchievementInformation)
			{
				RequestAchievementData(steamId);
			}
		}

		protected override void TriggerResetAchievements()
		{
			if (m_waitingForUserInformation)
			{
				//Waiting for an existing callback, abort
				return;
			}

			if (!SteamAPI.IsSteamRunning())
			{
				//Steam is not running, abort
				return;
			}

			// Passing true also clears achievements, not just stats. The retrieved flag is then
			// dropped so the next TriggerGetAchievements reads the reset state from Steam.
			SteamUserStats.ResetAllStats(true);

			// Still need to refetch the data even if the local cached data is correct, just in case we have achievements info from another user
			m_retrievedAchievementInformation = false;

			OnResetAchievements();
		}

		protected override void TriggerSetAchievements(List<AchievementProgress> achievementProgresses)
		{
			if (!SteamAPI.IsSteamRunning())
			{
				//Steam is not running, abort
				return;
			}


			// Completion wins over notification for the same entry. Only completions mark the
			// batch as modified, so a progress popup alone never triggers a store request.
			int count = achievementProgresses.Count;
			bool isModified = false;
			for (int i = 0; i < count; ++i)
			{
				AchievementProgress achievementProgress = achievementProgresses[i];
				AchievementDescription achievementDescription = achievementProgress.Achievement;
				if (achievementProgress.NeedsCompletion)
				{
					SteamUserStats.SetAchievement(achievementDescription.AchievementReference);
					isModified = true;
				}
				else if (achievementProgress.NeedsNotification)
				{
					SteamUserStats.IndicateAchievementProgress(achievementDescription.AchievementReference, achievementProgress.CurrentProgressAsInt, achievementProgress.MaxProgressAsInt);
				}
				else if (achievementProgress.NeedsPush)
				{
				}
			}

			// One store request covers the whole batch rather than one per achievement.
			if (isModified && !m_waitingForAchievementStore)
			{
				RequestAchievementStore();
			}
		}

		#region Steam Callbacks
		/// <summary>
		/// Only a reply for the cached player's id completes the request. Replies for other ids
		/// leave the subscription and waiting flag in place. flags is not read.
		/// </summary>
		private void OnReceiveUserInformation(UInt64 rawSteamId, int flags)
		{			
			CSteamID receivedSteamId = new CSteamID(rawSteamId);
			if (receivedSteamId != CSteamID.Nil)
			{				
				CSteamID cachedSteamId = GetSteamId();
				if (cachedSteamId == receivedSteamId)
				{
					m_retrievedUserInformation = true;
					m_waitingForUserInformation = false;

					Persona_Steam persona = SteamModule.Instance().PersonaInterface;
					if(persona != null)
						persona.OnPersonDataRetrievedDelegate -= OnReceiveUserInformation;

					string friendPersonaName = "Uninitialised";

					// Gets the Linked Steam Player Name
					friendPersonaName = SteamFriends.GetFriendPersonaName(cachedSteamId);

					OnGetPlatformName(friendPersonaName);

					// Cleared before the lookup, so a missing or unreadable avatar reaches
					// OnGetAvatar as null rather than a previous user's texture.
					m_cachedTexture = null;
					
					int avatarId = SteamFriends.GetMediumFriendAvatar(cachedSteamId);
					// Both sentinel handles skip the image copy and leave the avatar null.
					if (avatarId != c_absentAvatarHandle && avatarId != c_invalidAvatarHandle)
					{				
						//NOTE: c_mediumAvatarSize must be valid!! The SteamFriends.GetMediumFriendAvatar will error if the Avatar is not initialised.
						int avatarSize = c_mediumAvatarSize;
						// 4 × 64 × 64 = 16384 bytes, one byte per RGBA channel.
						int avatarBufferSize = c_avatarImageChannelCount * avatarSize * avatarSize;
						byte[] avatarBufferSrc = new byte[avatarBufferSize];

						if (SteamUtils.GetImageRGBA(avatarId, avatarBufferSrc, avatarBufferSize))
						{
							byte[] avatarBufferDst = InvertBufferInYAxis(avatarBufferSrc, avatarBufferSize);

							// Steam Unity Integration Defect
							// Unity expects the origin for raw texture data to be at the bottom left which is consistent with the OpenGL system
							// Steam SDK uses to render it's textures.
							m_cachedTexture = new Texture2D(avatarSize, avatarSize, TextureFormat.RGBA32, false, false);
							// LoadRawTextureData needs exactly width × height × 4 bytes for
							// RGBA32, which the flipped buffer has. Apply uploads it.
							m_cachedTexture.LoadRawTextureData(avatarBufferDst);
							m_cachedTexture.name = "SteamAvatar_" + cachedSteamId;
							m_cachedTexture.Apply();
						}
					}

					OnGetAvatar(m_cachedTexture);
				}
			}
		}
		/// <summary>
		/// Only Steam achievements that the AchievementSystem recognises by reference are reported.
		/// Unmatched entries are skipped, so the list may be shorter than GetNumAchievements, or
		/// empty.
		/// </summary>
		private void OnReceiveAchievementData(UInt64 rawSteamId)
		{
			CSteamID receivedSteamId = new CSteamID(rawSteamId);
			if (receivedSteamId != CSteamID.Nil)
			{
				CSteamID cachedSteamId = GetSteamId();
				if (cachedSteamId == receivedSteamId)
				{
					m_retrievedAchievementInformation = true;
					m_waitingForAchievementInformation = false;

					Persona_Steam persona = SteamModule.Instance().PersonaInterface;
					if (persona != null)
						persona.OnAchievementDataRetrievedDelegate -= OnReceiveAchievementData;

					uint numAchievements =  SteamUserStats.GetNumAchievements();

					List<AchievementProgress> achievementProgresses = new List<AchievementProgress>();
					for (uint i=0;i<numAchievements;i++)
					{
						string achievement = SteamUserStats.GetAchievementName(i);
						AchievementDescription achievementDescription = AchievementSystem.Instance().GetAchievementFromReference(achievement);
						
						//NOTE: Need to handle the case where the game has updated with additional achievements.
						if(achievementDescription != null)
						{
							// Get the title specifically from the steam data
							achievementDescription.Title = SteamUserStats.GetAchievementDisplayAttribute(achievement, "name");

							AchievementProgress achievementProgress = new AchievementProgress(achievementDescription);
							bool isAchieved = false;
							// The return value is ignored; if the call fails, isAchieved stays
							// false and the entry reads as locked.
							SteamUserStats.GetUserAchievement(cachedSteamId, achievement, out isAchieved);
							achievementProgress.IsAchieved = isAchieved;
							achievementProgresses.Add(achievementProgress);
						}
					}

					OnGetAchievements(achievementProgresses);
				}
			}
		}

		/// <summary>
		/// Runs whatever the waiting flag says. The retrieved flag is always cleared, so the next
		/// fetch reflects what Steam stored.
		/// </summary>
		private void OnReceiveAchievementStore()
		{
			if (m_waitingForAchievementStore)
			{
				Persona_Steam persona = SteamModule.Instance().PersonaInterface;
				if (persona != null)
					persona.OnAchievementDataStoredDelegate -= OnReceiveAchievementStore;
				m_waitingForAchievementStore = false;
			}

			// Still need to refetch the data even if the local cached data is correct, just in case we have achievements info from another user
			m_retrievedAchievementInformation = false;

			OnSetAchievements();
		}
		#endregion

		/// <summary>
		/// Returns Nil if PlatformId is null, is not a decimal ulong, or Steam is not running.
		/// </summary>
		private CSteamID GetSteamId()
		{
			CSteamID steamId = CSteamID.Nil;
			
			string steamString = m_manager.PlatformId;
			if (steamString != null)
			{
				if (SteamAPI.IsSteamRunning())
				{				
					ulong rawSteamId = 0;
					if (ulong.TryParse(steamString, out rawSteamId))
					{
						steamId = new CSteamID(rawSteamId);
					}
				}
			}

			return steamId;
		}

		private void RequestUserInformation(CSteamID steamId)
		{
			if (m_waitingForUserInformation)
			{
				//Waiting for an existing callback, abort
				return;
			}

			if (!SteamAPI.IsSteamRunning())
			{
				//Steam is not running, abort
				return;
			}

			Persona_Steam persona = SteamModule.Instance().PersonaInterface;
			if(persona != null)
			{	
				// Asynchronous Call
				bool shouldDispatchRequest = !persona.RequestPersonaInformation(steamId);
				// A true result from RequestPersonaInformation means the data arrives later
				// through the delegate. False means it is already available, so the handler runs
				// at once. Its unsubscribe is then a no-op.
				if(!shouldDispatchRequest)
				{				
					m_waitingForUserInformation = true;

					persona.OnPersonDataRetrievedDelegate += OnReceiveUserInformation;
				}
				else
				{
					//Since we did not have to make a call to the Steam Server immediately process the data
					OnReceiveUserInformation(steamId.m_SteamID, 0);
				}
			}
		}

		private void RequestAchievementData(CSteamID steamId)
		{
			if (m_waitingForAchievementInformation)
			{
				//Waiting for an existing callback, abort
				return;
			}

			if (!SteamAPI.IsSteamRunning())
			{
				//Steam is not running, abort
				return;
			}

			Persona_Steam persona = SteamModule.Instance().PersonaInterface;
			if (persona != null)
			{
				// Subscribed before the request is issued, so a reply raised during the call still
				// reaches the handler.
				persona.OnAchievementDataRetrievedDelegate += OnReceiveAchievementData;
				persona.RequestAchievementData(steamId);
				m_waitingForAchievementInformation = true;
			}
		}

		private void RequestAchievementStore()
		{
			if (m_waitingForAchievementStore)
			{
				//Waiting for an existing callback, abort
				return;
			}

			if (!SteamAPI.IsSteamRunning())
			{
				//Steam is not running, abort
				return;
			}

			Persona_Steam persona = SteamModule.Instance().PersonaInterface;
			if (persona != null)
			{
				persona.OnAchievementDataStoredDelegate += OnReceiveAchievementStore;
				persona.RequestAchievementStore();
				m_waitingForAchievementStore = true;
			}
			
		}

		/// <summary>
		/// Row y moves to row size − 1 − y; columns and channel order are kept. For example, with
		/// 64 rows of 256 bytes, row 0 lands at offset 63 × 256 = 16128. The buffer must hold at
		/// least 64 × 64 × 4 bytes.
		/// </summary>
		internal static byte[] InvertBufferInYAxis(byte[] srcBuffer, int bufferSize)
		{
			int avatarSize = c_mediumAvatarSize;
			int channelCount = c_avatarImageChannelCount; // 4 color channels for RGBA

			byte[] dstBuffer = new byte[bufferSize];

			for (int y = 0; y < avatarSize; y++) //For each row
			{
				int srcRowOffset = avatarSize * channelCount * y;
				int dstRowOffset = avatarSize * channelCount * (avatarSize - y - 1);
				for (int x = 0; x < avatarSize; x++) //For each column
				{
					int srcPixelOffset = srcRowOffset + (x * channelCount);
					int dstPixelOffset = dstRowOffset + (x * channelCount);
					for (int c = 0; c < channelCount; c++)//For copy across each of the channels
					{
						int srcIndex = srcPixelOffset + c;
						int dstIndex = dstPixelOffset + c;

						dstBuffer[dstIndex] = srcBuffer[srcIndex];
					}
				}
			}

			return dstBuffer;
		}

		private const int c_absentAvatarHandle = 0;
		private const int c_invalidAvatarHandle = -1;
		/// <summary>
		/// The avatar buffer size is derived from this value and must match the medium avatar's
		/// dimensions, or GetImageRGBA fails.
		/// </summary>
		private	const int c_mediumAvatarSize = 64;
		private const int c_avatarImageChannelCount = 4; // 4 color channels for RGBA

		private bool m_retrievedUserInformation;
		private bool m_retrievedAchievementInformation;

		private bool m_waitingForUserInformation;
		private bool m_waitingForAchievementInformation;
		private bool m_waitingForAchievementStore;

		private Texture2D m_cachedTexture;
	}
}
