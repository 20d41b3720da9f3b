using UnityEngine;

namespace GameDesign
{
//====================================================================================================
// Template Class
//====================================================================================================
public class GDContraptionStateMachine : GDContraption                                          
{
#region Serialized Fields

	[SerializeField] private GDKillMarker m_killMarker;
	[SerializeField] private GDKillScreenGraphic m_killScreenGraphic;

	[SerializeField] private GDObjectCategory m_category = GDObjectCategory.Hazard;

	[SerializeField] private GDWeaponEntry m_weaponEntry = new GDWeaponEntry();

	[Tooltip("The state machine used to update this contraption")]
	[SerializeField] private GDStateMachine m_stateMachine = new GDStateMachine();

	[Tooltip("If true, the cached position will be updated, to let other systems know the new position")]
	[SerializeField] private bool m_isMobile;


	[Tooltip("Called when a game mode round has ended (e.g. elimination mode).")]
	[SerializeField] private GDActionArray m_onRoundRestart = new GDActionArray();

#if UNITY_EDITOR
	[System.Obsolete]
#endif
	[Tooltip("Called when the level flow is restarted (for skirmish modes).")]
	[UnityEngine.Serialization.FormerlySerializedAs("m_onRestartLevelFlow")]
	[SerializeField] private GDActionArray m_onReset = new GDActionArray();
	
#endregion // Serialized Fields

#region Properties

	public GDObjectCategory Category
	{
		get
		{
			return m_category;
		}
	}

	public GDKillMarker KillMarker
	{
		get
		{
			return m_killMarker;
		}
	}
	
	public GDKillScreenGraphic KillScreenGraphic
	{
		get
		{
			return m_killScreenGraphic;
		}
	}

	public GDWeaponEntry WeaponEntry
	{
		get
		{
			return m_weaponEntry;
		}
	}

	public GDStateMachine StateMachine
	{
		get
		{
			return m_stateMachine;
		}
	}

	public GDActionArray OnRoundRestart
	{
		get
		{
			return m_onRoundRestart;
		}
	}

	public GDActionArray OnReset
	{
		get
		{
			return m_onReset;
		}
	}

	public bool IsMobile
	{
		get
		{
			return m_isMobile;
		}
	}

#endregion // Properties
}
}
