/*
 * Abstract base for per-level property assets, loaded at startup and paired with levels by name.
 */
using UnityEngine;

namespace Engine
{
	[GameAsset(GameAssetType.LevelProperty, LoadAtStartup = true)]
	public abstract class LevelPropertiesBase : ScriptableObject
	{
		#region MonoBehaviour
		protected LevelPropertiesBase() {}
		#endregion
	}
}
