using UnityEngine;
using Engine;

/**
 * Represents a visual element of a vehicle, 
 * such as the body, wheels, subframes etc.
 * Some nodes will be driven entirely by the physics simulation,
 * Others, such as infected wheels, will be animated when the physics result can't be relied upon
 * This is the default ModelNodeVehicle,it offers no animation and simply takes on board whatver the physics simulation inputs
 * */
public class ModelNodeVehicle : ModelNode
{
	public enum VehicleNodeType
	{
		Wheel_FL,
		Wheel_FR,
		Wheel_BL,
		Wheel_BR,
		Body,
		Generic
	}

	public VehicleNodeType m_nodeType;
	
	private GenericTransform m_initialTransform;
	// Initial local space transform but with World orientation, used to pass out initial local position and parent orientation
	public GenericTransform InitialTransform { get { return m_initialTransform; } }

	protected Bounds m_bounds;
	public Bounds Bounds { get { return m_bounds; } }

	protected MeshRenderer m_meshRenderer;
	protected MeshFilter m_meshFilter;

	protected Transform m_initialParentTransfom;
	public Transform InitialParentTransform { get { return m_initialParentTransfom; } }

	/// <summary>
	/// Needs a MeshFilter with a shared mesh on this GameObject, or reading the bounds throws. The
	/// transform and parent are captured once here, so later reparenting does not change
	/// InitialTransform or InitialParentTransform.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		m_initialTransform = new GenericTransform(transform);
		m_meshRenderer = gameObject.GetComponent<MeshRenderer>();
		m_meshFilter = gameObject.GetComponent<MeshFilter>();
		// Bounds are in the mesh's local space, not world space.
		m_bounds = m_meshFilter.sharedMesh.bounds;
		m_initialParentTransfom = transform.parent;
	}

	public void SetRenderEnabled( bool enabled )
	{
		m_meshRenderer.enabled = enabled;
	}

	public void SetPosition( Vector3 position )
	{
		transform.position = position;
	}

	/// <summary>
	/// Does nothing by default; subclasses override it to animate the node.
	/// </summary>
	public virtual void UpdateNode( bool reset )
	{
	}

	/// <summary>
	/// Ignores its inputs by default, so the node keeps whatever the physics simulation sets.
	/// </summary>
	public virtual void UpdateWheelRollingAndSteering( Vector3 forward, float steeringAngle, float timeScale )
	{    
	}
}
