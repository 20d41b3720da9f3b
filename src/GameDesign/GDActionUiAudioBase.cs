/*
 * Base for UI audio actions. It turns the configured event names into hashes when enabled and
 * drops them when disabled. Subclasses read the protected hash array in Execute and must handle it
 * being null.
 */
using UnityEngine;
using Engine;


namespace GameDesign
{
	public abstract class GDActionUiAudioBase : GDAction
	{
		[Tooltip("The list of UI Audio events to play, as per their names in the UI Audio Events asset.")]
		[SerializeField]
		private StringArray m_audioEventList = new StringArray(0);
		/// <summary>
		/// Same length and order as the name list. An empty or null name leaves its slot at the int
		/// default of 0.
		/// </summary>
		protected int[] m_eventNameHashes;

		public override void OnEnable()
		{
			base.OnEnable();
			int numEvents = m_audioEventList.Length;
			m_eventNameHashes = new int[numEvents];
			for (int i = 0; i < numEvents; ++i)
			{
				if (m_audioEventList[i] != null && m_audioEventList[i].Length > 0)
				{
					m_eventNameHashes[i] = HashUtils.HashString(m_audioEventList[i]);
				}
				else
				{
					// Logged instead of thrown, so the remaining names are still hashed.
					Debug.LogError("One of the Ui Audio Events has an empty name on component " + name);
				}
			}
		}

		public override void OnDisable()
		{
			base.OnDisable();
			// Cleared on disable, so a subclass running while disabled sees null.
			m_eventNameHashes = null;
		}
	}

}
