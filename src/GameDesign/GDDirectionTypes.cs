/*
 * Direction sources that each turn a context into a world vector plus an isValid flag. The sources
 * are: from one selected object to another, from the context's current position to an object, an
 * object's own forward, a model node's forward, or a gamepad stick read relative to the game
 * camera. Each override resolves what it needs through the context. When an object, node, entrant,
 * pad or stick push is missing, it sets isValid false and returns Vector3.zero, so callers must
 * check the flag before using the vector. The first two share one order of steps: flatten, then
 * normalise, then apply the optional world rotation.
 */
using UnityEngine;
using Engine;

namespace GameDesign
{
	public class GDDirectionBetweenObjects : GDDirection
	{
		[SerializeField]
		private GDObjectSelectorSingle m_from;
		[SerializeField]
		private GDObjectSelectorSingle m_to = GDObjectSelectorSingle.CurrentTarget;
		[SerializeField]
		private Vector3 m_worldRotation = Vector3.zero;
		[SerializeField]
		private bool m_makeFlat = false;

		/// <summary>
		/// Y is zeroed before normalising so a flattened result stays unit length: from (0,0,0) to
		/// (3,4,0) flattened gives (3,0,0), then (1,0,0). If both objects share a position the
		/// difference is zero, Vector3.Normalize returns zero, and isValid is still true. The Euler
		/// rotation turns around world axes after normalising, so it does not change the length.
		/// </summary>
		public override Vector3 GetDirection(ref GDContext context, out bool isValid)
		{
			GDObject from = context.SelectObject(m_from);
			GDObject to = context.SelectObject(m_to);
			if (from != null && to != null)
			{
				isValid = true;
				Vector3 direction = to.CachedPosition - from.CachedPosition;
				if (m_makeFlat) direction.y = 0.0f;
				direction = Vector3.Normalize(direction);
				if (m_worldRotation != Vector3.zero)
				{
					Quaternion rot = Quaternion.Euler(m_worldRotation);
					direction = rot * direction;
				}
				return direction;
			}

			isValid = false;
			return Vector3.zero;
		}
	}

	public class GDDirectionFromCurrentPosition : GDDirection
	{
		[SerializeField]
		private GDObjectSelectorSingle m_towards = GDObjectSelectorSingle.CurrentTarget;
		[SerializeField]
		private Vector3 m_worldRotation = Vector3.zero;
		[SerializeField]
		private bool m_makeFlat = false;

		/// <summary>
		/// Same flatten, normalise, rotate order as GDDirectionBetweenObjects, but the origin is
		/// context.CurrentPosition and the target is read from the live transform position rather
		/// than the cached one.
		/// </summary>
		public override Vector3 GetDirection(ref GDContext context, out bool isValid)
		{
			GDObject towardsObj = context.SelectObject(m_towards);
			if (towardsObj != null)
			{
				isValid = true;
				Vector3 direction = towardsObj.transform.position - context.CurrentPosition;
				if (m_makeFlat) direction.y = 0.0f;
				direction = Vector3.Normalize(direction);
				if (m_worldRotation != Vector3.zero)
				{
					Quaternion rot = Quaternion.Euler(m_worldRotation);
					direction = rot * direction;
				}
				return direction;
			}

			isValid = false;
			return Vector3.zero;
		}
	}

	public class GDDirectionInherited : GDDirection
	{
		[SerializeField]
		private GDObjectSelectorSingle m_object;
		[SerializeField]
		private GDTransformType m_transformType;
		[SerializeField]
		private Vector3 m_rotation = Vector3.zero;
		[SerializeField]
		private bool m_makeFlat = false;

		/// <summary>
		/// Forward of the selected object turned by m_rotation. Local rotates the local
		/// forward before transforming it, while other types rotate the already world-space cached
		/// forward.
		/// </summary>
		public override Vector3 GetDirection(ref GDContext context, out bool isValid)
		{
			GDObject obj = context.SelectObject(m_object);
			if (obj != null)
			{
				isValid = true;

				// Turn direction
				Quaternion rot = Quaternion.Euler(m_rotation);

				Vector3 direction;
				if (m_transformType == GDTransformType.Local)
				{
					direction = obj.CachedTransformDirection(rot * Vector3.forward);
				}
				else
				{
					direction = rot * obj.CachedForward;
				}
				// Only the flattened vector is renormalised; otherwise the result keeps whatever
				// length the transform step produced.
				if (m_makeFlat)
				{
					direction.y = 0.0f;
					return Vector3.Normalize(direction);
				}
				return direction;
			}

			isValid = false;
			return Vector3.zero;
		}
	}

	public class GDDirectionModelNode : GDDirection
	{
		[SerializeField]
		private GDObjectSelectorSingle m_whichObject;
		[SerializeField]
		private string m_nodeName = string.Empty;

		/// <summary>
		/// Filled only in OnAfterDeserialize from m_nodeName and stays 0 until then; GetModelNode
		/// looks nodes up by this hash, not by the name.
		/// </summary>
		private int m_nodeHash = 0;

		public override Vector3 GetDirection(ref GDContext context, out bool isValid)
		{
			GDObject go = context.SelectObject(m_whichObject);
			if (go != null)
			{
				ModelNode node = go.GetModelNode(m_nodeHash);
				if (node != null)
				{
					isValid = true;
					// The node transform's world forward is returned as is, with no flattening or
					// rotation options.
					return node.Transform.forward;
				}
			}

			isValid = false;
			return Vector3.zero;
		}

		public override void OnAfterDeserialize()
		{
			base.OnAfterDeserialize();

			m_nodeHash = HashUtils.HashString(m_nodeName);
		}

		public override void OnBeforeSerialize()
		{
			base.OnBeforeSerialize();
		}
	}

	public class GDDirectionPadAxis : GDDirection
	{
		[SerializeField]
		private Engine.CommonGamePad.CommonAxes m_xAxis = Engine.CommonGamePad.CommonAxes.AXIS_RIGHT_STICK_X;
		[SerializeField]
		private Engine.CommonGamePad.CommonAxes m_yAxis = Engine.CommonGamePad.CommonAxes.AXIS_RIGHT_STICK_Y;
		[SerializeField, Range(0f, 1f)]
		private float m_deadzone = 0.2f;
		private GameInputModule m_inputModule;

		public override Vector3 GetDirection(ref GDContext context, out bool isValid)
		{
			if(m_inputModule == null)
			{
				m_inputModule = Engine.GameManager.Instance().GetGameModule<GameInputModule>();
			}

			GDEntrantObject entrant = context.Owner;
			isValid = false;

			if(entrant != null)
			{
				Engine.CommonGamePad gamepad = entrant.GameplayGamePad();
				if(gamepad != null)
				{
					float x = gamepad.GetAxisValue(m_xAxis);
					float y = gamepad.GetAxisValue(m_yAxis);
					// Squared lengths are compared, so no square root is needed. With the default
					// deadzone 0.2, stick (0.1, 0.15) gives 0.0325 < 0.04 and is rejected, while
					// (0.2, 0) gives exactly 0.04 and passes.
					if(x*x + y*y >= m_deadzone * m_deadzone)
					{
						Engine.GenericTransform t = Engine.CameraManager.Instance().GetCamera(Engine.CameraID.GameCamera0).GetTransform();
						Vector3 forward, right;
						// Forward and right come from the game camera transform projected by
						// MatrixUtils; y scales forward and x scales right. Normalising drops the
						// stick magnitude, so a half push and a full push in the same direction
						// give the same vector.
						Engine.MatrixUtils.ProjectTransformOnGroundUsingUp(ref t, out forward, out right);
						isValid = true;
						return Vector3.Normalize(forward * y + right * x);
					}
				}
			}

			return Vector3.zero;
		}
	}
}
