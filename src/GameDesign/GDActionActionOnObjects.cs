/*
 * Runs a nested action list once per selected object, after narrowing the selection by an optional
 * object filter and then by an index list parsed at deserialization. During each run the object is
 * the context's CurrentObject, and the previous CurrentObject is put back afterwards.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameDesign
{
	[System.Serializable]
	public class GDActionActionOnObjects : GDAction
	{
		[Tooltip("Optional filter. Keeps only objects that match it.")]
		[SerializeField] GDObjectFilter m_filter;
		[Tooltip("The object(s) affected by that action")]
		[SerializeField] GDObjectSelectorAny m_affectedObjects = GDObjectSelectorAny.IntersectingObjects;
		[Tooltip("Act only on specific indices, after filtering. Format is a,b,c.... Indices start at 0. Leave empty ignore.")]
		[SerializeField] string m_filterByIndex = string.Empty;
		[Engine.ExtendedArrayColour(0x9BDDDB)]
		[Tooltip("Actions called once for each object that made it through the filter. Use 'Current Object' to access those objects in subsequent actions.")]
		[SerializeField] GDActionArray m_actionsOnEachObject = new GDActionArray();

		/// <summary>
		/// Null means no index filter, so every filtered object is processed; it is built only when
		/// m_filterByIndex is non-empty. Duplicates collapse, so "0,0" acts like "0".
		/// </summary>
		HashSet<int> m_filterIndices;
		public HashSet<int> FilterIndices { get { return m_filterIndices; } }

		public override void OnAfterDeserialize()
		{
			base.OnAfterDeserialize();

			if (m_filterByIndex.Length > 0)
			{
				// Entries go straight to int.Parse, so a space-free "0,2" works; empty entries are
				// skipped, but a non-numeric entry throws during deserialization.
				string[] indices = m_filterByIndex.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
				m_filterIndices = new HashSet<int>();
				for (int i = 0, iEnd = indices.Length; i < iEnd; ++i)
				{
					m_filterIndices.Add(int.Parse(indices[i]));
				}
			}
		}

		public override void Execute(ref GDContext context)
		{
			List<GDObject> selectedObjects = context.SelectObjects(m_affectedObjects);

			// Saved because the nested actions overwrite CurrentObject, which would otherwise leak
			// to whatever runs after this action.
			GDObject tmpCurrentObjectPrevious = context.CurrentObject;
			if (m_filter != null)
			{
				m_filter.ApplyFilter(selectedObjects, ref context);
			}

			if (m_filterIndices == null)
			{
				for (int i = 0; i < selectedObjects.Count; i++)
				{
					context.CurrentObject = selectedObjects[i];
					m_actionsOnEachObject.Execute(ref context);
				}
			}
			else
			{
				// Indices count positions after the filter, and ones past the end are ignored:
				// "0,2" with five survivors runs the first and third, and "5" with three runs
				// nothing.
				for (int i = 0; i < selectedObjects.Count; ++i)
				{
					if (m_filterIndices.Contains(i))
					{
						context.CurrentObject = selectedObjects[i];
						m_actionsOnEachObject.Execute(ref context);
					}
				}
			}

			context.CurrentObject = tmpCurrentObjectPrevious;

			// The list came from SelectObjects and is handed back here, so it must not be used
			// after this call.
			context.ReleaseSelectedObjects(selectedObjects);
		}

		public override void DebugDraw(ref GDContext context)
		{
			base.DebugDraw(ref context);
		}
	}
}
