/*
 * On every update or late update, chosen by m_lateUpdate, this copies the source transform's
 * position, rotation and scale onto this object's local transform.
 */
using UnityEngine;
using Engine;
using Player;

namespace GameDesign
{
	public class GDCopyLocalTransformComponent : GDComponent
	{
		[SerializeField] bool m_lateUpdate;
		[SerializeField] Transform m_sourceTransform;
		private Transform m_transform;

		public override int GetUpdateOrder()
		{
			return 0;
		}
		
		public override void InitialiseComponent(GDObject self)
		{
			base.InitialiseComponent(self);
			// The choice is made once here, so changing m_lateUpdate afterwards does not move the
			// subscription.
			if (m_lateUpdate)
			{
				self.OnLateUpdateComponent += UpdateTransform;
			}
			else
			{
				self.OnUpdateComponent += UpdateTransform;
			}
			m_transform = transform;
		}

		public void UpdateTransform()
		{
			m_transform.localPosition = m_sourceTransform.position;
			m_transform.localRotation = m_sourceTransform.rotation;
			m_transform.localScale = m_sourceTransform.localScale;
		}
	}
}
