using System;
using UnityEngine;
using Engine.GVDB;
using Engine;
using GameDesign;

[GameAsset( 0, FriendlyName = "Action Tracking", LoadAtStartup = true )]
[DebugLogOptions((Engine.DebugLogType)6986528, typeof(ActionTrackingProperties), ShowLog = DebugEntryManager.ShowLogMode.ForceOff, ShowTimeStamp = false, ShowHierarchyIndicator = true, ShowPropertyLayout = true)]
public class ActionTrackingProperties : GVDBAsset
{
	[SerializeField]
	[StateNameOnly]
	private GDState m_supportHealState;

	[SerializeField]
	private float m_relevancyTime = 5f; // Seconds since last hit on a target before it's okay for someone new to get a kill on them

	public GDState SupportHealState { get { return m_supportHealState; } }

	public float RelevancyTime
	{
		get
		{
			return m_relevancyTime;
		}
	}
}
