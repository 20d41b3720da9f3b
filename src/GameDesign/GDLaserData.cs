/*
 * Serializable pair of the laser's logic settings and render settings, each field starting as a
 * new instance; GDLaser reads both when it is built.
 */
using System;
using UnityEngine;
using Engine;

namespace GameDesign
{
	[Serializable]
	public class GDLaserData
	{
		[SerializeField]
		private GDLaserLogicData m_logicData = new GDLaserLogicData();

		[SerializeField]
		private GDLaserRenderData m_renderData = new GDLaserRenderData();

		public GDLaserLogicData LogicData
		{
			get
			{
				return m_logicData;
			}
		}

		public GDLaserRenderData RenderData
		{
			get
			{
				return m_renderData;
			}
		}
	}
}
