/*
 * A serializable value that stores a single deployable name, readable and writable through Name.
 */
using System;
using UnityEngine;

namespace GameDesign
{
	[Serializable]
	public struct GDDeployableReferenceName
	{
		#region Fields
		[SerializeField]
		private string m_name;
		#endregion
		
		#region Properties
		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}
		#endregion
	}
}
