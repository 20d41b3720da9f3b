/*
 * Computes a transform and velocity on demand from the object that the asset selects through the
 * passed context, and keeps no state besides the asset. When nothing is selected, both queries
 * report invalid and return defaults.
 */
using UnityEngine;

namespace GameDesign
{
	// ----------------------------------------------------------------------------
	// GDLocatorAttachedInstance
	// ----------------------------------------------------------------------------
	public class GDLocatorAttachedInstance : GDLocatorInstance
	{
		// ------------------------------------------------------------------------
		public GDLocatorAttachedInstance(GDLocatorAttached locatorAsset)
		{
			m_locatorAsset = locatorAsset;
		}

		// ------------------------------------------------------------------------
		public override Engine.GenericTransform GetTransform(ref GDContext context, out bool isTransformValid)
		{
			// Selection is redone on each call, so the result follows whatever object the context
			// yields now.
			GDObject attachedTo = context.SelectObject(m_locatorAsset.AttachTo);
			if (attachedTo != null)
			{
				isTransformValid = true;
				Engine.GenericTransform offset = m_locatorAsset.Transform;
				if (m_locatorAsset.TransformType == GDTransformType.Local)
				{
					// Local: the offset is taken in the attached object's local space, so
					// it turns with that object.
					Vector3 position = attachedTo.CachedTransformPoint(offset.Position);
					Quaternion rotation = attachedTo.CachedRotation * offset.Rotation;
					return new Engine.GenericTransform(position, rotation, offset.Scale);
				}

				// Non-local: the attached object's rotation is ignored; its position is passed
				// through the offset's TransformPoint, and the offset's own rotation and scale are
				// used as they are.
				Vector3 localPosition = offset.TransformPoint(attachedTo.CachedPosition);
				Quaternion localRotation = offset.Rotation;
				return new Engine.GenericTransform(localPosition, localRotation, offset.Scale);
			}

			isTransformValid = false;
			return default(Engine.GenericTransform);
		}

		// ------------------------------------------------------------------------
		public override Vector3 GetVelocity(ref GDContext context, out bool isVelocityValid)
		{
			GDObject attachedTo = context.SelectObject(m_locatorAsset.AttachTo);
			// Velocity is reported only when the selected object differs from m_self, the object
			// this instance was initialised with; otherwise it is invalid and zero.
			if (attachedTo != null && attachedTo != m_self)
			{
				isVelocityValid = true;
				return attachedTo.GetVelocity();
			}

			isVelocityValid = false;
			return Vector3.zero;
		}

		// ------------------------------------------------------------------------
		//
		// Member Data
		//
		// ------------------------------------------------------------------------
		private GDLocatorAttached m_locatorAsset;
	}
}
