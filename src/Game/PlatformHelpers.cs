/*
 * Reports Steam as the account platform and passes Steam identity data through SteamModule.
 * GetPlatformToken calls its callback synchronously with the Steam auth token followed by a fixed
 * suffix. The callback for the encrypted app ticket is handed straight to SteamModule.
 */
using System;
using Engine;
using OnlineServices.Contracts;
using Steam;
namespace Game
{
	internal class PlatformHelpers
	{
		private const string c_PS4ClientID = "<PS4_CLIENT_ID>";

		private const string c_PS4ClientIDTorlara = "<PS4_SECONDARY_CLIENT_ID>";
		public static AccountPlatformType GetPlatformType()
		{
			return AccountPlatformType.Steam;
		}

		public static void GetPlatformToken(Action<string> callback)
		{
			callback(SteamModule.GetAuthToken() + "^^^^true");
		}

		public static void GetPlatformTokenForPritarel(Action<byte[]> callback)
		{
			SteamModule.GetEncryptedAppTicket(callback);
		}

		public static string GetLoggedInUserName()
		{
			return SteamModule.GetLoggedInUserName();
		}
	}
}
