/*
 * Marks a DataAccessObject field as a stored property, giving its property flags and the value
 * Reset restores.
 */
using System;

namespace Engine.DataAccessSystem
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class DataAccessPropertyAttribute : Attribute
	{
		public DataAccessPropertyAttribute(DataAccessPropertyFlags flags, object defaultValue = null)
		{
			Flags = flags;
			DefaultValue = defaultValue;
			IgnoreDefaultReset = false;

		}

		public DataAccessPropertyFlags Flags{ get; set; }
		public object DefaultValue { get; set; }
		/// <summary>
		/// When true, Reset leaves the field alone.
		/// </summary>
		public bool IgnoreDefaultReset { get; set; }
	}
}
