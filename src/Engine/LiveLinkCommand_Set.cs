/*
 * Deserialises the posted data into assets through AssetSerialisation, with a helper counting
 * results. It returns an HTML message reporting how many values were set and how many failed.
 */
using UnityEngine;

namespace Engine
{
	public class LiveLinkCommand_Set
	{
		//--------------------------------------------------------------------------------------------------
		// Statics
		//--------------------------------------------------------------------------------------------------
		public static string ProcessCommand(string[] args, string data)
		{
			LiveLinkDeserialisationHelper helper = new LiveLinkDeserialisationHelper();
			AssetSerialisation.DeserialiseAsset(data, helper);

			return LiveLinkModule.HTMLMessage("Set " + helper.SuccessCount + " values. " + helper.FailureCount + " failed.");
		}
	}
}
