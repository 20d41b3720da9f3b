using Engine;
using UnityEngine;

namespace GameDesign
{
//====================================================================================================
// Serializable class
//====================================================================================================
public class GDContraptionSimple : GDContraption
{
#region Serialized Fields

	[SerializeField] private GDKillMarker m_killMarker;
	[SerializeField] private GDKillScreenGraphic m_killScreenGraphic;

	[SerializeField] private GDObjectCategory m_category = GDObjectCategory.Hazard;

	[SerializeField] private GDWeaponEntry m_weaponEntry = new GDWeaponEntry();

	[Tooltip("Called when the contraption is activated, both at the start of a level if 'Start Active' is set on the component, and when an ActivateObject action is called on the contraption")]
	[SerializeField][ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onActivate = new GDActionArray(0);
	[Tooltip("Called multiple time a second (update) while active")]
	[SerializeField][ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onTick = new GDActionArray(0);
	[Tooltip("Called when the contraption is deactivated (when a DeactivateObject action is called on the contraption)")]
	[SerializeField][ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onDeactivate = new GDActionArray(0);
	
	[Tooltip("Called when an object collides with the contraption. Requires a non-trigger collider on the contraption. Use 'Current Aggressor' to refer to the colliding object in subsequent actions.")]
	[SerializeField][ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onCollision = new GDActionArray(0);
	[Tooltip("Called when an object enters a trigger collider on the contraption. Use 'Current Aggressor' to refer to the colliding object in subsequent actions.")]
	[SerializeField][ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onEnterTrigger = new GDActionArray(0);
	[Tooltip("Called every frame for each object that currently intersects the trigger collider. Use 'Current Aggressor' to refer to the colliding objects in subsequent actions.")]
	[SerializeField][ExtendedArrayColour(0x9BDDDB)] private GDPhysicalActionArray m_onStayTrigger = new GDPhysicalActionArray(0);
	[Tooltip("Called when an object leaves the trigger collider. Use 'Current Aggressor' to refer to the colliding object in subsequent actions.")]
	[SerializeField][ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onExitTrigger = new GDActionArray(0);

	[Tooltip("Called when a game mode round has ended (e.g. elimination mode).")]
	[SerializeField] private GDActionArray m_onRoundRestart = new GDActionArray();

#if UNITY_EDITOR
	[System.Obsolete]
#endif
	[Tooltip("Called when the level flow is restarted (for skirmish modes) or when a game mode round has ended (e.g. elimination mode).")]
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

	public GDActionArray Activate
	{
		get
		{
			return m_onActivate;
		}
	}

	public GDActionArray Tick
	{
		get
		{
			return m_onTick;
		}
	}

	public GDActionArray Deactivate
	{
		get
		{
			return m_onDeactivate;
		}
	}

	public GDActionArray Collision
	{
		get
		{
			return m_onCollision;
		}
	}

	public GDActionArray EnterTrigger
	{
		get
		{
			return m_onEnterTrigger;
		}
	}

	public GDPhysicalActionArray StayTrigger
	{
		get
		{
			return m_onStayTrigger;
		}
	}

	public GDActionArray ExitTrigger
	{
		get
		{
			return m_onExitTrigger;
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

#endregion // Properties

#region Public Methods

	public override void DebugDraw(ref GDContext context)
	{
		base.DebugDraw(ref context);

		m_onActivate.DebugDraw(ref context);
		m_onTick.DebugDraw(ref context);
		m_onDeactivate.DebugDraw(ref context);

		m_onCollision.DebugDraw(ref context);
		m_onEnterTrigger.DebugDraw(ref context);
		m_onStayTrigger.DebugDraw(ref context);
		m_onExitTrigger.DebugDraw(ref context);
	}

#endregion // Public Methods
}
}
