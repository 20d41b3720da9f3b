/*
 * Declares a laser render class whose only member is an empty constructor.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDLaserRender
	{
		public GDLaserRender()
		{
		}


	}
}
