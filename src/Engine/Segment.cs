/*
 * Abstract curve piece addressed by parameter p, declaring position, tangent, normal, curvature,
 * closest-parameter and arc-length queries for subclasses.
 */
using UnityEngine;

namespace Engine
{
	public abstract class Segment
	{
		public abstract Vector3 GetPosition(float p);

		public abstract Vector3 GetTangent(float p);

		public abstract Vector3 GetNormal(float p, Vector3 up);

		public abstract Vector3 GetCurvature(float p);

		public abstract float SolveClosestProportion(Vector3 point);

		public abstract float CalculateLength(float p0, float p1);

		public abstract float CalculateLength();
	}
}
