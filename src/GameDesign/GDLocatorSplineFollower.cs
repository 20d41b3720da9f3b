/*
 * Places an object along a spline taken from a prefab, moving at a fixed speed from a random
 * starting distance. Update advances the distance, and GetTransform and GetVelocity sample the
 * spline there, optionally making the result relative to a selected owner object or one of its
 * model nodes. In Local mode the owner's full transform applies; otherwise only the owner's
 * position and velocity are added.
 */
using UnityEngine;
using Engine;
using NetworkUtils;

namespace GameDesign
{
	public class GDLocatorSplineFollower : GDLocator
	{
		[SerializeField] private GDObjectSelectorSingle m_attachTo = GDObjectSelectorSingle.Owner;
		public GDObjectSelectorSingle AttachTo { get { return m_attachTo; } }
		
		[SerializeField] private GDTransformType m_transformType;
		public GDTransformType TransformType { get { return m_transformType; } }

		[SerializeField] private string	m_modelNode = string.Empty;
		public string ModelNode { get { return m_modelNode; } }
    
		[SerializeField] private GameObject m_splinePrefab;
		public GameObject SplinePrefab { get { return m_splinePrefab; } }

		[SerializeField] private float m_speed = 1.0f;
		public float Speed { get { return m_speed; } }
		
		[SerializeField] private bool m_applyRotation = true;
		public bool ApplyRotation { get { return m_applyRotation; } }

		public override GDLocatorInstance CreateInstance()
		{
			return new GDLocatorSplineFollowerInstance( this );
		}
	}

	// Uses Unity runtime functions, so should only be used for client-side AI related gameplay
	public class GDLocatorSplineFollowerInstance : GDLocatorInstance
	{
		private GDLocatorSplineFollower 	m_locatorAsset;
		private float						m_currentDistance;
		private SplineComponent				m_spline;

		public GDLocatorSplineFollowerInstance( GDLocatorSplineFollower locatorAsset )
		{
			m_locatorAsset = locatorAsset;
			
			// SplinePrefab must be set and carry a SplineComponent, because GetLength is called on
			// the result straight away.
			m_spline = m_locatorAsset.SplinePrefab.GetComponent< SplineComponent >();
			// Each instance starts at a random distance between 0 and the spline length, so copies
			// spread out along it; Reset picks a new one.
			m_currentDistance = Random.Range( 0.0f , m_spline.GetLength() );
		}

		public override void Reset()
		{
			m_currentDistance = Random.Range( 0.0f , m_spline.GetLength() );
		}

		public override bool Update()
		{
			base.Update();

			// Progress along the spline (ideally, clients would run the same code as the server to ensure syncronisation)
			m_currentDistance += m_locatorAsset.Speed * Time.deltaTime;
			
			// The distance grows with no wrap or clamp in this method; for example, Speed 2 over
			// 0.5 s adds 1 unit.
			return true;
		}	

		public override GenericTransform GetTransform( ref GDContext context , out bool isTransformValid )
		{
			// The transform starts from the spline object's own transform; its position and,
			// optionally, its rotation are then replaced by samples at the current distance.
			var transform = new GenericTransform( m_spline.transform );

			transform.Position = m_spline.GetPosition( m_currentDistance );
			if ( m_locatorAsset.ApplyRotation )
			{
				Vector3 tangent = m_spline.GetTangent( m_currentDistance );
				// The rotation faces along the tangent, with the spline transform's up as the up
				// vector.
				transform.Rotation = Quaternion.LookRotation( tangent , m_spline.Transform.up );
			}

			GDObject owner = ( GDObject ) context.SelectObject( m_locatorAsset.AttachTo );
			if ( owner != null )
			{
				Transform ownerTransform;
				ModelNode ownerModelNode = owner.GetModelNode( m_locatorAsset.ModelNode );
				if ( ownerModelNode != null )
				{
					ownerTransform = ownerModelNode.Transform;
				}
				else
				{
					ownerTransform = owner.Transform;
				}

				// Local mode treats the spline sample as being in the owner's space, so both point
				// and rotation are transformed by the owner.
				if ( m_locatorAsset.TransformType == GDTransformType.Local )
				{
					transform.Position = ownerTransform.TransformPoint( transform.Position );
					transform.Rotation = ownerTransform.rotation * transform.Rotation;
				}
				else
				{
					// World mode adds only the owner's position and ignores the owner's
					// rotation.
					transform.Position += ownerTransform.position;
				}
			}

			isTransformValid = true;
			return transform;
		}
    
		public override Vector3	GetVelocity( ref GDContext context , out bool isVelocityValid )
		{
			// Velocity is the spline tangent at the current distance scaled by Speed.
			Vector3 tangent = m_spline.GetTangent( m_currentDistance ) * m_locatorAsset.Speed;

			GDObject owner = ( GDObject ) context.SelectObject( m_locatorAsset.AttachTo );
			// Unlike GetTransform, this skips the owner when it is this object itself, so the
			// object's own velocity is not added back in.
			if ( owner != null && owner != m_self )
			{
				Transform ownerTransform;
				ModelNode ownerModelNode = owner.GetModelNode( m_locatorAsset.ModelNode );
				if ( ownerModelNode != null )
				{
					ownerTransform = ownerModelNode.Transform;
				}
				else
				{
					ownerTransform = owner.Transform;
				}                
												
				if ( m_locatorAsset.TransformType == GDTransformType.Local )
				{
					// Only the direction is rotated in Local mode; in both modes the owner's
					// velocity is then added.
					tangent = ownerTransform.TransformDirection( tangent );
				}
				
				tangent += owner.GetVelocity();
			}

			isVelocityValid = true;
			return tangent;
		}
	}
}
