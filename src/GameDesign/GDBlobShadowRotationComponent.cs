/*
 * Keeps a shadow mesh under its parent on each late update. The shadow holds the world offset it
 * had at initialisation and turns only with the parent's heading. It is hidden while the owner's
 * modifications hide either the vehicle or its shadow.
 */
using UnityEngine;
using Engine;
using Player;

namespace GameDesign
{
	public class GDBlobShadowRotationComponent : GDComponent
	{
		Transform m_transform;
		Transform m_parentTransform;
		Vector3 m_offset;
		MeshRenderer m_meshRenderer;

		public override int GetUpdateOrder()
		{
			// This places the component one step after the vehicle render component in the update
			// order.
			return GDVehicleRenderComponent.UpdateOrder + 1;
		}

		public override void InitialiseComponent(GDObject self)
		{
			base.InitialiseComponent(self);
			self.OnLateUpdateComponent += LateUpdateComponent;

			m_transform = transform;
			m_parentTransform = transform.parent.transform;
			// This offset is taken in world space, so it is not rotated with the parent and the
			// shadow stays at the same world displacement as the vehicle turns.
			m_offset = m_transform.position - m_parentTransform.position;
			m_meshRenderer = GetComponent<MeshRenderer>();
			m_meshRenderer.sortingOrder = 20;
			m_meshRenderer.motionVectors = false;
		}
		
		public void LateUpdateComponent()
		{
			bool isEnabled = true;
			if (m_self.Modifications != null)
			{
				isEnabled = !m_self.Modifications.IsEnabled(GDModification.HideVehicle) && !m_self.Modifications.IsEnabled(GDModification.HideVehicleShadow);
			}
			if (m_meshRenderer.enabled != isEnabled)
			{
				m_meshRenderer.enabled = isEnabled;
			}
			if (isEnabled)
			{
				Vector3 parentVector = m_parentTransform.forward;
				// Flattening forward onto the horizontal plane drops pitch and roll, leaving only
				// yaw for LookRotation.
				Vector3 parentVectorProjected = Engine.VectorUtils.ProjectVectorOnPlane(parentVector, Vector3.up);

				m_transform.rotation = Quaternion.LookRotation(parentVectorProjected);
				m_transform.position = m_parentTransform.position + m_offset;
			}
		}
	}
}
