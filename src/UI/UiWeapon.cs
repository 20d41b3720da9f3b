/*
 * Holds a weapon's on-screen display data in an asset that is loaded at startup. The data covers
 * its sprite, cooldown colour, localisation tags for title and description, whether to alert when
 * full, and which deployable to count for the deployed-objects notification. All of it is exposed
 * read-only.
 */
using Engine;
using Engine.UI;
using GameDesign;
using UnityEngine;

namespace UI
{
	[GameAssetAttribute(GameAssetType.UI, LoadAtStartup = true, DrawObjectInspector = true, Category="UiWeapon")]
	public class UiWeapon : ScriptableObject
	{
		[SerializeField] private Sprite m_sprite;

		//always alert when full otherwise left to OsdUsingWeaponsUtils
		[SerializeField] private bool m_requiresNotificationWhenFull;

		[Tooltip("Will display a notification on the OSD displaying the number of owned objects of this type currently deployed")]
		[SerializeField] private GDDeployable m_ownedDeployableToCount;
		/// <summary>
		/// Defaults to white unless it is set in the inspector.
		/// </summary>
		[SerializeField] private Color m_cooldownColor = new Color(1.0f, 1.0f, 1.0f);
		/// <summary>
		/// The localisation tags default to empty strings rather than null.
		/// </summary>
		[SerializeField] private string m_locTagTitle = string.Empty;
		[SerializeField] private string m_locTagDescription = string.Empty;

		public Sprite OsdSprite { get { return m_sprite; } }
		public Color CooldownColor { get { return m_cooldownColor; } }
		public string locTagTitle { get { return m_locTagTitle; } }
		public string locTagDescription { get { return m_locTagDescription; } }
		public bool RequiresNotificationWhenFull { get { return m_requiresNotificationWhenFull; } }
		public GDDeployable OwnedDeployableToCount { get { return m_ownedDeployableToCount; } }
	}
}
