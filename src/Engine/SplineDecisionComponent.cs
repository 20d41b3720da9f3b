/*
 * Chooses which AISplineComponent an AI-controlled vehicle follows next when it enters this
 * trigger, picking at random in proportion to each entry's weight. Awake copies the serialized
 * entries into a second array sorted by ascending weight. OnTriggerEnter and
 * AlterWeightsOnSplinesWithRouteTag read only that sorted array, so Awake must run before either.
 * Both arrays hold references to the same WeightedSpline objects, so a weight changed through one
 * is seen through the other.
 */
using System;
using System.Collections.Generic;
using GameDesign;
using UnityEngine;

namespace Engine
{
	public class SplineDecisionComponent : MonoBehaviour
	{
		[SerializeField]
		public SplineDecisionComponent.WeightedSpline[] m_weightedSplines;

		private SplineDecisionComponent.WeightedSpline[] m_weightedSplinesSorted;

		public SplineDecisionComponent()
		{
		}

		private static SplineDecisionComponent.WeightedSplineComparer s_weightedSplineComparer = new SplineDecisionComponent.WeightedSplineComparer();

		public void Awake()
		{
			this.m_weightedSplinesSorted = new SplineDecisionComponent.WeightedSpline[this.m_weightedSplines.Length];
			Array.Copy(this.m_weightedSplines, this.m_weightedSplinesSorted, this.m_weightedSplines.Length);
			Array.Sort<SplineDecisionComponent.WeightedSpline>(this.m_weightedSplinesSorted, SplineDecisionComponent.s_weightedSplineComparer);
		}

		public void OnTriggerEnter(Collider other)
		{
			GDVehicleObject vehicle = other.gameObject.GetComponent<GDVehicleObject>();
			if (vehicle && vehicle.VehicleAI && vehicle.VehicleAI.IsAIControlled)
			{
				// The total is summed again on every entry rather than cached, so weights changed
				// by AlterWeightsOnSplinesWithRouteTag apply to the next vehicle.
				float totalWeight = 0f;
				for (int i = 0; i < this.m_weightedSplinesSorted.Length; i++)
				{
					totalWeight += this.m_weightedSplinesSorted[i].m_weight;
				}
				float roll = UnityEngine.Random.Range(0f, totalWeight);
				// This defaults to the last, heaviest entry, which is kept if no range catches the
				// roll, such as when Random.Range returns exactly totalWeight. An empty array
				// makes this index -1 and throws.
				AISplineComponent nextSpline = this.m_weightedSplinesSorted[this.m_weightedSplinesSorted.Length - 1].m_spline;
				int splineCount = this.m_weightedSplinesSorted.Length;
				for (int j = 0; j < splineCount; j++)
				{
					SplineDecisionComponent.WeightedSpline weightedSpline = this.m_weightedSplinesSorted[j];
					// The loop walks the cumulative ranges. With weights 1 and 3 the total is 4; a
					// roll of 2.5 fails 2.5 < 1, drops to 1.5, then passes 1.5 < 3 and picks the
					// second spline.
					if (roll < weightedSpline.m_weight)
					{
						nextSpline = weightedSpline.m_spline;
						break;
					}
					roll -= weightedSpline.m_weight;
				}
				// A vehicle whose AI logic is not VehicleAILogicRace still uses up the roll but
				// keeps its current spline.
				VehicleAILogicRace vehicleAILogicRace = vehicle.VehicleAI.AILogic as VehicleAILogicRace;
				if (vehicleAILogicRace != null)
				{
					vehicleAILogicRace.CurrentSpline = nextSpline;
				}
			}
		}

		public void AlterWeightsOnSplinesWithRouteTag(string routeTag, float weight)
		{
			int splineCount = this.m_weightedSplinesSorted.Length;
			for (int i = 0; i < splineCount; i++)
			{
				SplineDecisionComponent.WeightedSpline weightedSpline = this.m_weightedSplinesSorted[i];
				if (weightedSpline.m_spline != null && weightedSpline.m_spline.RouteTag == routeTag)
				{
					// The weight is changed in place and the array is not re-sorted; entries with
					// a null spline are skipped.
					weightedSpline.m_weight = weight;
				}
			}
		}

		private class WeightedSplineComparer : IComparer<SplineDecisionComponent.WeightedSpline>
		{
			public WeightedSplineComparer()
			{
			}

			/// <summary>
			/// Orders entries by ascending m_weight, returning 1 when the first is heavier, 0 when
			/// the weights are equal and -1 otherwise.
			/// </summary>
			public int Compare(SplineDecisionComponent.WeightedSpline weightedSpline1, SplineDecisionComponent.WeightedSpline weightedSpline2)
			{
				return (weightedSpline1.m_weight > weightedSpline2.m_weight) ? 1 : ((weightedSpline1.m_weight == weightedSpline2.m_weight) ? 0 : -1);
			}
		}

		[Serializable]
		public class WeightedSpline
		{
			public AISplineComponent m_spline;

			public float m_weight;
		}
	}
}
