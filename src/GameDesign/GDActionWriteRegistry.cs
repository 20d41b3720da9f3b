/*
 * Writes one value under a registry key on each selected object, as a float or an int. The value
 * is resolved once from a GDValue. The objects are selected and written only if that value
 * resolves, and the list is released after the writes.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;

namespace GameDesign
{
	public class GDActionWriteRegistry : GDAction
	{
		[SerializeField]
		private GDObjectSelectorAny m_objectToWriteTo;

		[SerializeField]
		private string m_registryKey = string.Empty;

		[SerializeField]
		private GDValue m_valueToWrite;

		[SerializeField]
		private EWriteType m_writeType = EWriteType.Float;

		private enum EWriteType
		{
			Float,
			Int
		}

		public override void Execute(ref GDContext context)
		{
			// Picks both the GDValue getter and the SetRegisterValue overload. The same key
			// therefore receives either a float or an int, depending on this setting.
			switch(m_writeType)
			{
				case EWriteType.Float:
				{
					bool foundFloat;
					float value = m_valueToWrite.GetValueFloat(ref context, out foundFloat );
					if( foundFloat )
					{
						List<GDObject> objects = context.SelectObjects(m_objectToWriteTo);
						int objectsCount = objects.Count;
						for(int i = 0; i<objectsCount; ++i)
						{
							objects[i].SetRegisterValue(m_registryKey, value);
						}
					
						context.ReleaseSelectedObjects(objects);
					}
				}
				break;

				case EWriteType.Int:
				{
					bool foundInt;
					// Unresolved values write nothing and select no objects, exactly as in the
					// float case.
					int value = m_valueToWrite.GetValueInt(ref context, out foundInt );
					if( foundInt )
					{
						List<GDObject> objects = context.SelectObjects(m_objectToWriteTo);
						int objectsCount = objects.Count;
						for(int i = 0; i<objectsCount; ++i)
						{
							objects[i].SetRegisterValue(m_registryKey, value);
						}
						context.ReleaseSelectedObjects(objects);
					}
				}
				break;
			}
		}
	}
}
