using Engine;
using UnityEngine;

namespace GameDesign
{
//====================================================================================================
// Abstract Class
//====================================================================================================
public abstract class GDTransporter
{
#region Enums

	protected enum EState
	{
		Off = 0,
		PreMotion,
		Motion,
		PostMotion,
	}

#endregion // Enums
	
#region Member Data

	private bool 										m_isActive;
	protected EState 									m_state = EState.Off;

	private GDContraptionTransporterObject 				m_contraptionAsset;

	private float 										m_ejectionDelay;
	protected float										m_delayCountdownTimer;
	protected double									m_startTime;

	protected GDObject 									m_object;

#endregion // Member Data

#region Properties
#if SHOW_LOG_BEHAVIOUR_SCRIPTS
	public bool LogDebug
	{
		get
		{
			if (m_contraptionAsset != null)
			{
				return m_contraptionAsset.LogDebug;
			}
			else
			{
				return false;
			}
		}
	}
#endif

	public bool IsActive
	{
		get
		{
			return m_isActive;
		}
	}

	public GDObject	Object
	{
		get
		{
			return m_object;
		}
	}

	public bool IsWaitingOnSync
	{
		get
		{
			return (m_state == EState.PreMotion);
		}
	}

#endregion // Properties
	
#region Public Methods

	public virtual void Initialise(GDContraptionTransporterObject contraption)
	{
		m_contraptionAsset = contraption;
	}

	public virtual void StartTransportation(GDObject obj)
	{
		m_isActive = true;
		m_object = obj;

		GDContext context = m_contraptionAsset.Context;
		context.CurrentAggressor = m_object;
		context.CurrentObject = m_object;

		// Set object to freeze any in game progress while it's transporting
		if (m_object.Modifications != null)
		{
			m_object.Modifications.EnableModification(GDModification.FreezeProgress, m_contraptionAsset);
		}

		// Allow callbacks that don't interact with movement
		m_contraptionAsset.GetTransporterAsset().OnStartTransportation.Execute(ref context);

		GDContraptionTransporter transporterAsset = m_contraptionAsset.GetTransporterAsset();
		if (transporterAsset.SynchroniseMotion)
		{
			m_state = EState.PreMotion;
			m_delayCountdownTimer = 0;
		}
		else if (transporterAsset.StartMotionDelay > 0.0f)
		{
			m_state = EState.PreMotion;
			m_delayCountdownTimer = transporterAsset.StartMotionDelay;
		}
		else
		{
			StartMotion(GameTime.Time);
		}
	}

	public virtual void StartMotion(double startTime, float ejectionDelay = 0.0f)
	{
		GDContext context = m_contraptionAsset.Context;
		context.CurrentAggressor = m_object;
		context.CurrentObject = m_object;
		m_contraptionAsset.GetTransporterAsset().OnStartMotion.Execute(ref context);

		m_ejectionDelay = ejectionDelay;
		m_startTime = startTime;
		m_state = EState.Motion;
	}

	public virtual void StopMotion()
	{
		GDContraptionTransporter transporterAsset = m_contraptionAsset.GetTransporterAsset();

		GDContext context = m_contraptionAsset.Context;
		context.CurrentAggressor = m_object;
		context.CurrentObject = m_object;
		m_contraptionAsset.GetTransporterAsset().OnStopMotion.Execute(ref context);

		if (transporterAsset.AfterMotionDelay > 0.0f || m_ejectionDelay > 0.0f)
		{
			m_state = EState.PostMotion;
			m_delayCountdownTimer = transporterAsset.AfterMotionDelay + m_ejectionDelay;
		}
		else
		{
			StopTransportation();
		}
	}
	

	public virtual void StopTransportation(bool force = false)
	{
		GDContext context = m_contraptionAsset.Context;
		context.CurrentAggressor = m_object;
		context.CurrentObject = m_object;
		m_contraptionAsset.GetTransporterAsset().OnStopTransportation.Execute(ref context);

		if (m_object.Modifications != null)
		{
			m_object.Modifications.DisableModification(GDModification.FreezeProgress, m_contraptionAsset);
		}

		m_isActive = false;
		m_object = null;
		m_state = EState.Off;
	}

	public virtual void OnStartTransportationRemote(GDObject obj)
	{}

	public virtual void OnStopTransportationRemote(GDObject obj)
	{}

	public virtual void OnStartMotinRemote(GDObject obj)
	{}

	public virtual void OnStopMotionRemote(GDObject obj)
	{}

	public virtual void DebugDraw()
	{
	}

	public void FixedUpdateTransportation()
	{
		if (m_isActive)
		{
			switch (m_state)
			{
				case EState.Off:
				{
					break;
				}

				case EState.PreMotion:
				{
					OnFixedUpdateTransportation();

					GDContraptionTransporter transporterAsset = m_contraptionAsset.GetTransporterAsset();

					if (transporterAsset.SynchroniseMotion == false && m_delayCountdownTimer <= 0.0f)
					{
						StartMotion(GameTime.Time);
					}
				}
				break;

				case EState.Motion:
				{
					OnFixedUpdateTransportation();
				}
				break;

				case EState.PostMotion:
				{
					OnFixedUpdateTransportation();

					if (m_delayCountdownTimer <= 0.0f)
					{
						StopTransportation();
					}
				}
				break;

				default:
					break;
			}

			m_delayCountdownTimer -= Time.fixedDeltaTime;
		}
	}

	public abstract void OnFixedUpdateTransportation();

#endregion // Public Methods
}
}
