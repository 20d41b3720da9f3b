/*
 * Level asset listing scene paths by layer index. LevelManager loads each enabled entry and makes
 * the first entry the active scene.
 */
using UnityEngine;

namespace Engine
{
	[GameAsset(GameAssetType.LevelSetup, LoadAtStartup = true)]
	public class LevelSetup : ScriptableObject
	{
		[SerializeField]
		private string[] m_sceneReferences = new string[]{};
		
		#region Properties
		public string[] SceneReferences
		{
			get {return m_sceneReferences;}
		}
		#endregion

		#region MonvoBehaviour
		public void OnEnable()
		{
		}
		#endregion
	}
}
