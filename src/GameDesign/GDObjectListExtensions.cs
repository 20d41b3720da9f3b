/*
 * Counts the list entries whose reported type is Vehicle; an empty list gives 0.
 */
using System.Collections.Generic;

namespace GameDesign
{
	public static class GDObjectListExtensions
	{
		#region Public Methods
		public static int GetVehicleCount(this List<GDObject> list)
		{
			int loop = list.Count;
			int count = 0;
			for (int i = 0; i < loop; ++i)
			{
				if (list[i].GetObjectType() == GDObjectType.Vehicle)
				{
					count++;
				}
			}
			return count;
		}
		#endregion
	}
}
