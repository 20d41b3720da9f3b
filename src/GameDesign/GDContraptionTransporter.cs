/*
 * Abstract base for transporter contraption assets, holding the settings GDTransporter reads as it
 * moves one object through its Off, PreMotion, Motion and PostMotion states. On start the
 * transporter fires OnStartTransportation, then waits in PreMotion if motion is synchronised or a
 * start delay is set, otherwise begins moving at once and fires OnStartMotion. When motion ends it
 * fires OnStopMotion and either releases the object or first waits out the after-motion delay plus
 * any ejection delay, then fires OnStopTransportation. Each concrete asset supplies its runtime
 * mover through CreateTransporter.
 */
using UnityEngine;

namespace GameDesign
{
//====================================================================================================
// Base Class
//====================================================================================================
public abstract class GDContraptionTransporter : GDContraption
{
#region Serialized Fields

	[Tooltip("(Optional) Used to filter out which objects can be transported")]
	[SerializeField] private GDObjectFilter m_transportableObjectsFilter;

	[SerializeField] private GDActionArray m_onEnterTriggerLocal = new GDActionArray(0);

	[Tooltip("Called on the contraption when an object enters the trigger. Both Current Aggressor and Current Object are set to the entering object.")]
	[SerializeField] private GDActionArray m_onStartTransportation = new GDActionArray(0);

	[Tooltip("If true, control of the transported object will be taken away from its networkd sync for the duration of the transportation.")]
	[SerializeField] private bool m_transportRemotePlayersLocally;

	/// <summary>
	/// When set, GDTransporter parks the object in PreMotion and never starts motion by itself;
	/// StartMotion must be called from elsewhere, and StartMotionDelay is ignored.
	/// </summary>
	[SerializeField][Tooltip("Synchronizes the start of the motion of all transported objects across the network. Requires a GD Object Networking component to be attached.")]
	private bool m_synchroniseMotion = false;

	/// <summary>
	/// Counted down by Time.fixedDeltaTime in GDTransporter; zero or less skips PreMotion and
	/// starts motion inside StartTransportation.
	/// </summary>
	[Tooltip("Delay before the attractor starts moving")]
	[SerializeField] private float m_startMotionDelay = 0.0f;
	[Tooltip("Called when the attractor starts moving")]
	[SerializeField] private GDActionArray m_onStartMotion = new GDActionArray(0);
	[SerializeField][Tooltip("Called when the attractor stops moving")] private GDActionArray m_onStopMotion = new GDActionArray(0);

	/// <summary>
	/// Seconds. Together with the ejection stagger it sets how long the object stays at the end;
	/// when both are zero the object is released at once.
	/// </summary>
	[Tooltip("Delay after the attractor stops moving")]
	[SerializeField] private float m_afterMotionDelay = 0.0f;
	[Tooltip("Staggers the ejection, depending on the order the objects entered. Requres a GD Object Networking component.")]
	[SerializeField] private float m_ejectionStaggerDelay = 0.0f;
	
	[Tooltip("Called on the contraption when the transportation of an object finishes. Both Current Aggressor and Current Object are set to the object.")]
	[SerializeField] private GDActionArray m_onStopTransportation = new GDActionArray(0);

#endregion // Serialized Fields

#region Properties

	public GDObjectFilter TransportableObjectsFilter
	{
		get
		{
			return m_transportableObjectsFilter;
		}
	}

	public GDActionArray OnEnterTriggerLocal
	{
		get
		{
			return m_onEnterTriggerLocal;
		}
	}

	public GDActionArray OnStartTransportation
	{
		get
		{
			return m_onStartTransportation;
		}
	}

	public bool TransportRemotePlayersLocally
	{
		get
		{
			return m_transportRemotePlayersLocally;
		}
	}

	public bool SynchroniseMotion
	{
		get
		{
			return m_synchroniseMotion;
		}
	}

	public float StartMotionDelay
	{
		get
		{
			return m_startMotionDelay;
		}
	}

	public GDActionArray OnStartMotion
	{
		get
		{
			return m_onStartMotion;
		}
	}

	public GDActionArray OnStopMotion
	{
		get
		{
			return m_onStopMotion;
		}
	}

	/// <summary>
	/// The ejectionDelay passed to GDTransporter.StartMotion is added to this to give the
	/// PostMotion hold, e.g. 0.5 plus 0.25 holds the object for 0.75 seconds.
	/// </summary>
	public float AfterMotionDelay
	{
		get
		{
			return m_afterMotionDelay;
		}
	}

	public float EjectionStaggerDelay
	{
		get
		{
			return m_ejectionStaggerDelay;
		}
	}

	public GDActionArray OnStopTransportation
	{
		get
		{
			return m_onStopTransportation;
		}
	}

#endregion // Properties

#region Public Methods

	/// <summary>
	/// Each concrete asset returns its own GDTransporter subclass; GDContraptionSplineTransporter
	/// returns a new GDSplineTransporter on every call.
	/// </summary>
	public abstract GDTransporter CreateTransporter();

#endregion // Public Methods
}
}
