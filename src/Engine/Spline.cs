/*
 * Lists the vertex kinds a spline can use and maps any distance onto a spline's valid range: it
 * wraps for closed splines and clamps to zero through length for open ones.
 */
using UnityEngine;

namespace Engine
{
	public static class Spline
	{
		//
		//  CLASSES
		//
		
		public enum VertexType
		{
			BezierCorner,
			BezierTangent,
			BezierSymmetricalTangent,
			Smooth
		}
		
		//
		//  Extension Functions For Interface
		//
		
		public static float FixDistance(this ISpline spline, float distance)
		{
			if (spline.IsClosed())
				return distance % spline.GetLength();
			else
				return Mathf.Clamp(distance, 0, spline.GetLength());
		}
		
		/// <summary>
		/// For example, with length 10, a distance of 25 becomes 5 when closed and 10 when open.
		/// </summary>
		public static float FixDistance(float distance, float splineLength, bool isClosed)
		{
			if (isClosed)
				return distance % splineLength;
			else
				return Mathf.Clamp(distance, 0, splineLength);
		}
	}
}
