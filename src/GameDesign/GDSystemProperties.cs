/*
 * A startup-loaded asset holding the default kill-screen graphic and how long the last aggressor
 * is remembered, which defaults to 5.
 */
using UnityEngine;

namespace GameDesign
{
	[Engine.GameAsset((int)GameAssetType.GameProperty, FriendlyName = "Game Design System Properties", LoadAtStartup = true)]
	public class GDSystemProperties : ScriptableObject
	{
		[SerializeField]
		private GDKillScreenGraphic m_defaultKillScreenGraphic;
		public GDKillScreenGraphic DefaultKillScreenGraphic { get { return m_defaultKillScreenGraphic; } }

		[SerializeField]
		private float m_lastAggressorRememberDuration = 5;
		public float LastAggressorRememberDuration { get { return m_lastAggressorRememberDuration; } }
	}

} // namespace GameDesign
