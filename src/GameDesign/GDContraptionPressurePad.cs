/*
 * Stores settings for a pressure-pad contraption: the play, pause and rewind lengths of its timer,
 * and the action arrays fired on activation, on deactivation and at each timer phase (start,
 * triggered, pause, rewind start, rewind finish). Every member is a serialized field behind a
 * read-only property, so the class holds data only and leaves running the timer to whatever reads
 * it.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
//====================================================================================================
// Template Class
//====================================================================================================
public class GDContraptionPressurePad : GDContraption
{
#region Serialized Fields

	/// <summary>
	/// Each timer length defaults to 1.0 and is passed out unchanged; no lower bound is applied
	/// here, so a zero length reaches readers as is.
	/// </summary>
	[SerializeField] private float m_timerPlayDuration = 1.0f;
	[SerializeField] private float m_timerPauseDuration = 1.0f;
	[SerializeField] private float m_timerRewindDuration = 1.0f;

	[Tooltip("Called when the contraption is activated, both at the start of a level if 'Start Active' is set on the component, and when an ActivateObject action is called on the contraption")]
	[SerializeField][ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onActivate = new GDActionArray(0);
	[Tooltip("Called when the contraption is deactivated (when a DeactivateObject action is called on the contraption)")]
	[SerializeField][ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onDeactivate = new GDActionArray(0);

	[SerializeField][ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onStartTimer = new GDActionArray(0);
	[SerializeField][ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onTriggered = new GDActionArray(0);
	[SerializeField][ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onPauseTimer = new GDActionArray(0);
	[SerializeField][ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onOnStartRewindTimer = new GDActionArray(0);
	[SerializeField][ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onFinishRewindTimer = new GDActionArray(0);

#endregion // Serialized Fields

#region Properties

	public float TimerPlayDuration
	{
		get
		{
			return m_timerPlayDuration;
		}
	}

	public float TimerPauseDuration
	{
		get
		{
			return m_timerPauseDuration;
		}
	}

	public float TimerRewindDuration
	{
		get
		{
			return m_timerRewindDuration;
		}
	}

	public GDActionArray OnActivate
	{
		get
		{
			return m_onActivate;
		}
	}

	public GDActionArray OnDeactivate
	{
		get
		{
			return m_onDeactivate;
		}
	}
	
	public GDActionArray OnStartTimer
	{
		get
		{
			return m_onStartTimer;
		}
	}
	
	public GDActionArray OnTriggered
	{
		get
		{
			return m_onTriggered;
		}
	}
	
	public GDActionArray OnPauseTimer
	{
		get
		{
			return m_onPauseTimer;
		}
	}

	/// <summary>
	/// Exposes m_onOnStartRewindTimer; the property drops the doubled 'On' while the field keeps
	/// it, and Unity stores the data under the field name, so renaming the field would lose saved
	/// values.
	/// </summary>
	public GDActionArray OnStartRewindTimer
	{
		get
		{
			return m_onOnStartRewindTimer;
		}
	}
	
	public GDActionArray OnFinishRewindTimer
	{
		get
		{
			return m_onFinishRewindTimer;
		}
	}
	
#endregion // Properties
}
}
