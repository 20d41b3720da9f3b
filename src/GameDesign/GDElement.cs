/*
 * Base ScriptableObject for design assets. On enable it derives an ID by hashing the type name
 * plus the asset name and registers with GDElementRegistry, and on disable it unregisters, so two
 * assets of one type with the same name get equal IDs.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
	public class GDElement : ScriptableObject, ISerializationCallbackReceiver
	{
		int m_uniqueID = 0;

		public int UniqueID { get { return m_uniqueID; } }

		public virtual void DebugDraw(ref GDContext context) { }

		public virtual void OnEnable()
		{
			m_uniqueID = HashUtils.HashString(GetType().Name + name);

			GDElementRegistry.Register(this);
		}

		public virtual void OnDisable()
		{
			GDElementRegistry.Unregister(this);
		}

		public virtual void OnAfterDeserialize() { }
		public virtual void OnBeforeSerialize() { }
	}

	public class ElementNameOnlyAttribute : PropertyAttribute { }
}
