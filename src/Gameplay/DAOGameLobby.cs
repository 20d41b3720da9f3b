using UnityEngine;
using Engine;
using Engine.DataAccessSystem;

namespace Gameplay
{
	// Debug proxy object that facilitates pausing game lobby activities e.g. countdowns during debug or hand-offs to the pause menu.
	[DebugLogOptions(11710619, typeof(DAOGameLobby), ShowLog=DebugEntryManager.ShowLogMode.On, ShowTimeStamp=false, ShowHierarchyIndicator=false, ShowPropertyLayout=true)]
	public class DAOGameLobby : DataAccessObject 
	{
		// Countdown properties.
		[DataAccessProperty(DataAccessPropertyFlags.NetworkAuthored, 0.0f)] public float CountdownTimer;
		/// <summary>
		/// NetworkAuthored, so the network owner sets this value and other peers receive it.
		/// </summary>
		[DataAccessProperty(DataAccessPropertyFlags.NetworkAuthored, false)] public bool CountdownStarted;

		// Client-side multiplayer lobby : AI vehicle selection.
		[DataAccessProperty(DataAccessPropertyFlags.NetworkAuthored, 0)] public int AiVehicleIndex;
	}
}
