/*
 * Applies play or stop actions to an effect array by matching names through hashes. The entry's FX
 * name is hashed once, then every effect whose NameHash equals it is played or stopped.
 */
using System;
using UnityEngine;

namespace GameDesign
{
	public static class GDFXArrayExtensions
	{
		#region Public Methods
		public static void Execute(this GDFX[] fxArray, GDFXActionEntry actionEntry)
		{
			int hash = Engine.HashUtils.HashString(actionEntry.FX);
			// Any action other than Play is treated as stop.
			if (actionEntry.Action == GDFXAction.Play)
			{
				for (int loop = fxArray.Length, i = 0; i < loop; ++i)
				{
					GDFX fx = fxArray[i];
					if (fx.NameHash == hash)
					{
						fx.Play();
					}
				}
			}
			else
			{
				for (int loop = fxArray.Length, i = 0; i < loop; ++i)
				{
					GDFX fx = fxArray[i];
					if (fx.NameHash == hash)
					{
						fx.Stop();
					}
				}
			}
		}
		
		/// <summary>
		/// Runs the entries in array order, so a later entry can undo an earlier one on the same
		/// effect.
		/// </summary>
		public static void Execute(this GDFX[] fxArray, GDFXActionArray actionArray)
		{
			for (int loop = actionArray.Length, i = 0; i < loop; ++i)
			{
				Execute(fxArray, actionArray[i]);
			}
		}
		#endregion
	}
}
