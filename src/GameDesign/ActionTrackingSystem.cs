using UnityEngine;

using Player;
using Gameplay;

// -----
// ActionTrackingSystem
// Class to determine which player(s) the controlling player did the specific action to.
// For example, who to give credit for hits etc to
// -----
namespace GameDesign
{
	public class ActionTrackingSystem
	{
		/// <summary>
		/// Kinds of action that credit can be given for.
		/// </summary>
		public enum ActionType
		{
			Environmental,
			FinalBlow,
			DamageAssist,
			Support
		}
	}
}
