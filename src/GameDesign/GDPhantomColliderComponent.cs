/*
 * Gives an object with a rigidbody a hidden twin on the phantom-collider layer. At initialisation,
 * a GameObject is created with a collider shaped like the owner's and a rigidbody without gravity.
 * Every fixed update then copies the owner's pose, velocities and collision flag onto it.
 * GDPhantomCollider on the twin exposes the owner as the proxied object, and the twin is destroyed
 * together with the component.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDPhantomCollider : MonoBehaviour, IGDObjectProxy
	{
		public GDObject OwnerObject;
		public GDObject ProxiedObject { get { return OwnerObject; } } 
	}

	public class GDPhantomColliderComponent : GDComponent
	{
		GameObject	m_phantomObject;
		Rigidbody	m_selfRigidBody;
		Rigidbody	m_phantomRigidbody;

		public override int GetUpdateOrder()
		{
			return 1000; // Arbitrarily chosen
		}
		
		public override void InitialiseComponent(GDObject self)
		{
			base.InitialiseComponent(self);
			self.OnFixedUpdateComponent += FixedUpdateComponent;

			Rigidbody selfRigidBody = self.GetRigidBody();
			m_selfRigidBody = selfRigidBody;
			// Objects without a rigidbody get no phantom: m_phantomObject stays null, so
			// UpdatePhantom does nothing.
			if (selfRigidBody != null)
			{
				m_phantomObject = new GameObject(self.name + "'s Phantom");
				m_phantomObject.AddComponent<GDPhantomCollider>().OwnerObject = m_self;
				m_phantomObject.layer = GDConstants.PhantomCollidersLayer;
				m_phantomObject.hideFlags = HideFlags.HideInHierarchy;

				Collider selfCollider = selfRigidBody.GetComponent<Collider>();
				
				// A mesh collider becomes a box built from the mesh bounds, 2 units taller and
				// centred 1 unit lower, so the top stays put and the bottom drops by 2. For
				// example, bounds from y 0 to 1 give a box from -2 to 1.
				if (selfCollider as MeshCollider != null)
				{
					MeshCollider colliderToClone = (selfCollider as MeshCollider);
					BoxCollider phantomBoxCollider = m_phantomObject.AddComponent<BoxCollider>();

					Bounds colliderBounds = colliderToClone.sharedMesh.bounds;
					phantomBoxCollider.size = colliderBounds.size + 2 * Vector3.up;
					phantomBoxCollider.center = colliderBounds.center - 1 * Vector3.up;
				}
				else if (selfCollider as BoxCollider != null)
				{
					BoxCollider colliderToClone = (selfCollider as BoxCollider);
					BoxCollider phantomBoxCollider = m_phantomObject.AddComponent<BoxCollider>();
					
					phantomBoxCollider.center = colliderToClone.center;
					phantomBoxCollider.size = colliderToClone.size;
				}
				else if (selfCollider as SphereCollider != null)
				{
					SphereCollider colliderToClone = (selfCollider as SphereCollider);
					SphereCollider phantomSphereCollider = m_phantomObject.AddComponent<SphereCollider>();
					
					phantomSphereCollider.radius = colliderToClone.radius;
					phantomSphereCollider.center = colliderToClone.center;
				}
				else if (selfCollider as CapsuleCollider != null)
				{
					CapsuleCollider colliderToClone = (selfCollider as CapsuleCollider);
					CapsuleCollider phantomCapsuleCollider = m_phantomObject.AddComponent<CapsuleCollider>();
					
					phantomCapsuleCollider.center = colliderToClone.center;
					phantomCapsuleCollider.radius = colliderToClone.radius;
					phantomCapsuleCollider.height = colliderToClone.height;
				}
				
				// Initialise phantom rigidbody.
				m_phantomRigidbody = m_phantomObject.AddComponent<Rigidbody>();
				// Any other collider type adds no collider to the twin, but it still gets this
				// rigidbody. Gravity is off so that the twin moves only by what UpdatePhantom
				// copies from the owner.
				m_phantomRigidbody.useGravity = false;

				// This first copy places the twin at the owner's pose right away instead of
				// waiting for the first fixed update.
				UpdatePhantom();
			}
		}

		public void FixedUpdateComponent()
		{
			UpdatePhantom();
		}

		public override void OnDestroyComponent()
		{
			UnityEngine.Object.Destroy(m_phantomObject);
			base.OnDestroyComponent();
		}

		public void UpdatePhantom()
		{
			if (m_phantomObject != null)
			{
				m_phantomRigidbody.position = m_selfRigidBody.position;
				m_phantomRigidbody.rotation = m_selfRigidBody.rotation;
				m_phantomRigidbody.velocity = m_selfRigidBody.velocity;
				m_phantomRigidbody.angularVelocity = m_selfRigidBody.angularVelocity;
				m_phantomRigidbody.detectCollisions = m_selfRigidBody.detectCollisions;
			}
		}
	}
}
