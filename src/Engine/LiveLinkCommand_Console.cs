using UnityEngine;
using System;

namespace Engine
{
	public class LiveLinkCommand_Console
	{
		//--------------------------------------------------------------------------------------------------
		// Statics
		//--------------------------------------------------------------------------------------------------
		public static string ProcessCommand(string[] args, string postData)
		{
			if(args.Length >= 1)
			{
				// First argument is the command name
				string cmd = args[0];

				// The rest are command arguments, so copy them into a separate array
				string[] parameters = new string[args.Length-1];
				// With only a name, parameters stays an empty array.
				if(args.Length >= 2)
				{
					Array.Copy(args, 1, parameters, 0, parameters.Length);
				}

				return Console.ExecuteConsoleCommand(cmd, parameters);
			}
			return "Console: Error - no command sent";
		}
	}
}
