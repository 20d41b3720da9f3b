using System;

namespace Engine.DataAccessSystem
{
	/// <summary>
	/// Base for data objects persisted to a local save file. GetPlatformDataObject picks the file
	/// path.
	/// </summary>
	[Serializable]
	public abstract class DOClouded : DataObject
	{
		public DOClouded(DataAccessManager manager)
			: base(manager)
		{
		}
		
		// Factory
		public static DOClouded GetPlatformDataObject(DataAccessManager owner, bool playerIndependant, bool isPlayer)
		{
			// Player or machine wide save ?
			DOClouded doClouded = null;
			string filepath = null;
			if (playerIndependant) // This is not dependant on the currently logged in user -> callback should return empty string
			{
				string userpath = Environment.GetEnvironmentVariable("USERPROFILE");
				filepath = userpath + "/Saved Games/Lordatec/MicroMachines/settings.dat";
				doClouded = new DOCloudedSteam(owner, filepath);
			}
			// If the DO is linked to an actual player
			else if (isPlayer && owner.GetAuthority()) // Player dependant data are only handled on the authority side
			{
				// If Steam is not initialised, the ID stays default-constructed, and that value
				// still goes into the path.
				Steamworks.CSteamID steamUserId = new Steamworks.CSteamID();

				if (Steam.SteamModule.Instance().IsInitialised)
				{
					// Get logged in user
					steamUserId = Steamworks.SteamUser.GetSteamID();
				}

				string userpath = Environment.GetEnvironmentVariable("USERPROFILE");
				filepath = userpath + "/Saved Games/Lordatec/MicroMachines/" + steamUserId.ToString() + "/" + owner.GetId() + ".dat";			
				doClouded = new DOCloudedSteam(owner, filepath);
			}

			// Null when neither branch applies, such as player data on a non-authority side. The
			// caller stores that null in its slot.
			return doClouded;
		}		
	}
}
