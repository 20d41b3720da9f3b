/*
 * Holds designer-set data for a placement transporter contraption, four action arrays and three
 * durations, all exposed through read-only properties. It derives from GDContraption directly, so
 * it has none of the filter, delay or CreateTransporter members that GDContraptionTransporter
 * adds.
 */
using UnityEngine;

namespace GameDesign
{
//====================================================================================================
// Template Class
//====================================================================================================
public class GDContraptionPlacementTransporter : GDContraption
{
#region Serialized Fields

	/// <summary>
	/// The two self-targeted arrays (this one and the finish array) bracket the whole sequence,
	/// while the two per-object arrays between them run once for each object taking part.
	/// </summary>
	[Tooltip("Called on self when the first object starts the transportation")]
	[SerializeField] private GDActionArray m_onStartTransportationSequence = new GDActionArray(0);

	[Tooltip("Called on each entering object when the transportation starts for that object. Use 'Current Object' or 'Current Aggressor' in subsequent actions.")]
	[SerializeField] private GDActionArray m_onStartTransportationOnObject = new GDActionArray(0);

	[Tooltip("Called on each object when the transportation stops for that object. Use 'Current Object' or 'Current Aggressor' in subsequent actions.")]
	[SerializeField] private GDActionArray m_onStopTransportationOnObject = new GDActionArray(0);

	[Tooltip("Called on self when the transportation sequence finishes")]
	[SerializeField] private GDActionArray m_onFinishTransportationSequence = new GDActionArray(0);
	
	/// <summary>
	/// Defaults are 2.0 for the whole sequence, 0.5 as the per-object minimum and 0.5 for the
	/// reset; the properties return them unchanged and no range is enforced on them here.
	/// </summary>
	[SerializeField] private float m_transportationSequenceDuration = 2.0f;
	[SerializeField] private float m_minTransportationDuration = 0.5f;
	[SerializeField] private float m_resetDuration = 0.5f;

#endregion // Serialized Fields

#region Properties

	public GDActionArray OnStartTransportationSequence
	{
		get
		{
			return m_onStartTransportationSequence;
		}
	}

	public GDActionArray OnStartTransportationOnObject
	{
		get
		{
			return m_onStartTransportationOnObject;
		}
	}

	public GDActionArray OnStopTransportationOnObject
	{
		get
		{
			return m_onStopTransportationOnObject;
		}
	}

	public GDActionArray OnFinishTransportationSequence
	{
		get
		{
			return m_onFinishTransportationSequence;
		}
	}

	public float TransportationSequenceDuration
	{
		get
		{
			return m_transportationSequenceDuration;
		}
	}

	public float MinTransportationDuration
	{
		get
		{
			return m_minTransportationDuration;
		}
	}

	public float ResetDuration
	{
		get
		{
			return m_resetDuration;
		}
	}

#endregion // Properties
}
}
