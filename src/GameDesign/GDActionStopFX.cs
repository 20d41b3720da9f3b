/*
 * Stops named FX on each selected object, optionally clearing them at once. The names are hashed
 * once, after deserialisation, into a set. Execute passes that same set to StopFX on each object,
 * so one call can stop several FX.
 */
using System.Collections.Generic;
using UnityEngine;
using Engine;

namespace GameDesign
{
	public class GDActionStopFX : GDAction
	{	
		[Tooltip("The object to stop the FX on")]
		[SerializeField]
		private GDObjectSelectorAny m_onObject;
		[ExtendedArrayColour(0xB5EB43)]
		[Tooltip("The list of FX to stop, as named in their GDFX Components")]
		[SerializeField]
		private StringArray m_FXList = new StringArray(1);
		[SerializeField]
		[Tooltip("Immediately clear the FX (if relevant)")]
		private bool m_clearFX = false;

		/// <summary>
		/// Filled only in OnAfterDeserialize, and read by Execute on every call.
		/// </summary>
		private HashSet<int> m_nameHash;

		public override void Execute(ref GDContext context)
		{
			List<GDObject> objects = context.SelectObjects(m_onObject);

			for(int i = 0; i < objects.Count; ++i)
				objects[i].StopFX(m_nameHash, m_clearFX);

			context.ReleaseSelectedObjects(objects);
		}

		public override void OnAfterDeserialize()
		{
			base.OnAfterDeserialize();
			// A fresh set is built each time, so removed names do not linger. Duplicate names
			// collapse to one entry.
			m_nameHash = new HashSet<int>();
			for (int iEvent = 0; iEvent < m_FXList.Length; iEvent++)
			{
				m_nameHash.Add(HashUtils.HashString(m_FXList[iEvent]));
			}
		}

		public override void OnBeforeSerialize()
		{
			base.OnBeforeSerialize();
		}
	}
}
