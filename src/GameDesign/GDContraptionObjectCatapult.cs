/*
 * Carries objects on a moving catapult and launches them. Objects registered through
 * AddObjectToAnimate are pinned on each late update to a stored offset from the catapult's
 * transform. Vehicles among them also get their velocity from the catapult's tracked motion at
 * their position. A FireCatapult custom event hands every attached object to the boost pad linked
 * first in the owner's context and runs the catapulted actions for each one.
 */
using Engine;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace GameDesign {
	public class GDContraptionObjectCatapult : GDComponent {
		public GDActionArray m_onVehicleCatapulted = new GDActionArray(0);
		private VeclocityTracker m_velocityTracker;
		private List<GDContraptionObjectCatapult.AttachedObject> m_attachedObjects;
		private Transform m_transform;
		public Transform Transform {
			get {
				return this.m_transform;
			}
		}
		public override void InitialiseComponent(GDObject self) {
			base.InitialiseComponent(self);
			// Both handlers hook events of the owning GDObject. Its late update drives the
			// carrying, and its custom events drive the launch.
			this.m_self.OnLateUpdateComponent += new GDObject.UpdateDelegate(this.LateUpdateComponent);
			this.m_self.OnOnCustomEventTriggered += new GDObject.OnCustomEventTriggeredDelegate(this.OnCustomEventTriggered);
			this.m_transform = base.transform;
			this.m_velocityTracker.Reset();
			// The list starts with room for 32 entries and grows past that if needed.
			this.m_attachedObjects = new List<GDContraptionObjectCatapult.AttachedObject>(32);
			this.ClearAttachedObjects();
		}
		public void AddObjectToAnimate(GDObject gdObject, GenericTransform localTransform) {
			this.m_attachedObjects.Add(new GDContraptionObjectCatapult.AttachedObject(gdObject, localTransform));
		}
		public void LateUpdateComponent() {
			if (!this.IsValid) {
				return;
			}
			// The tracker is updated before the loop, so the velocities sampled below reflect this
			// frame's movement.
			this.m_velocityTracker.Update((GenericTransform)this.Transform, Time.deltaTime);
			for (int count = this.m_attachedObjects.Count, i = 0; i < count; i++) {
				if (this.m_attachedObjects[i].m_object != null) {
					this.m_attachedObjects[i].UpdateTranform(base.transform);
					GDVehicleObject vehicle = this.m_attachedObjects[i].m_object as GDVehicleObject;
					if (vehicle != null && vehicle.IsValid) {
						Vector3 veclocityAtPoint = this.m_velocityTracker.GetVeclocityAtPoint(vehicle.transform.position);
						// Each valid vehicle's rigidbody velocity is overwritten every frame with
						// the tracked catapult velocity at the vehicle's position, while its
						// transform is pinned directly.
						vehicle.VehiclePhysics.Rigidbody.velocity = veclocityAtPoint;
					}
				}
			}
		}
		public void RemoveObjectToAnimate(GDObject gdObject) {
			for (int count = this.m_attachedObjects.Count, i = 0; i < count; i++) {
				// Only the first matching entry is removed; a duplicate registration leaves
				// another copy in the list.
				if (gdObject == this.m_attachedObjects[i].m_object) {
					this.m_attachedObjects.RemoveAt(i);
					break;
				}
			}
		}
		public void OnCustomEventTriggered(GDActionCustomEvent.ECustomEvent type, ref GDContext context) {
			if (type == GDActionCustomEvent.ECustomEvent.FireCatapult) {
				GDBoostPad boostPad = null;
				// Only the first linked object is used. If it is missing or is not a GDBoostPad,
				// the event does nothing.
				if (this.m_self.Context.LinkedObjects != null && this.m_self.Context.LinkedObjects.Count > 0) {
					boostPad = (this.m_self.Context.LinkedObjects[0] as GDBoostPad);
				}
				if (boostPad != null) {
					GDContext launchContext = this.m_self.Context;
					int count = this.m_attachedObjects.Count;
					for (int i = count - 1; i >= 0; i--) {
						GDObject attachedObject = this.m_attachedObjects[i].m_object;
						if (attachedObject != null) {
							boostPad.BoostObject(attachedObject);
							// CurrentObject is set to each launched object before the actions run,
							// so m_onVehicleCatapulted acts on that object. Launched objects stay
							// in the attached list.
							launchContext.CurrentObject = attachedObject;
							this.m_onVehicleCatapulted.Execute(ref launchContext);
						}
					}
				}
			}
		}
		public void ClearAttachedObjects() {
			this.m_attachedObjects.Clear();
		}
		private struct AttachedObject {
			public GDObject m_object;
			private GenericTransform m_localTransform;
			public AttachedObject(GDObject gdObject, GenericTransform localTransform) {
				this.m_object = gdObject;
				this.m_localTransform = localTransform;
			}
			/// <summary>
			/// Returns false and moves nothing when the object is gone. Otherwise it places the
			/// object at the stored local position and rotation, composed with the given world
			/// transform.
			/// </summary>
			public bool UpdateTranform(Transform worldTransform) {
				if (this.m_object == null) {
					return false;
				}
				Vector3 position = worldTransform.TransformPoint(this.m_localTransform.Position);
				Quaternion rotation = worldTransform.rotation * this.m_localTransform.Rotation;
				this.m_object.transform.position = position;
				this.m_object.transform.rotation = rotation;
				return true;
			}
		}
	}
}
