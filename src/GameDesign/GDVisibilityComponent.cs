/*
 * Tracks whether an object lies inside the game camera's view frustum at two radii, and calls
 * listeners as that changes. Each update recomputes a scratch flag per radius from the object's
 * cached position and compares it with the stored flag. A change fires enter or leave callbacks,
 * then the per-update callback fires for every radius still visible. Objects owned by the local
 * lead entrant always count as visible. InitialiseComponent must run first, since it sizes every
 * per-radius array and hooks the update and undestroy handlers.
 */
using System;
using Engine;
using UnityEngine;

namespace GameDesign
{
	public class GDVisibilityComponent : GDComponent
	{
		public enum ERadius
		{
			Small,
			Large
		}

		private const int DefaultRadius = 0;

		public delegate void OnEnterGameCameraFrustum();
		public delegate void OnLeaveGameCameraFrustum();
		public delegate void OnVisibleUpdate();

		/// <summary>
		/// These events use slot 0, so they act like Register or Unregister with ERadius.Small.
		/// </summary>
		public event OnEnterGameCameraFrustum OnEnterGameCameraFrustumDelegate { add { m_onEnterGameCameraFrustum[DefaultRadius] += value; } remove { m_onEnterGameCameraFrustum[DefaultRadius] -= value; } }
		public event OnLeaveGameCameraFrustum OnLeaveGameCameraFrustumDelegate { add { m_onLeaveGameCameraFrustum[DefaultRadius] += value; } remove { m_onLeaveGameCameraFrustum[DefaultRadius] -= value; } }
		public event OnVisibleUpdate OnVisibleUpdateDelegate { add { m_onVisibleUpdate[DefaultRadius] += value; } remove { m_onVisibleUpdate[DefaultRadius] -= value; } }

		public bool Visible
		{
			get
			{
				return m_renderedByCamera[DefaultRadius];
			}
		}

		public override int GetUpdateOrder()
		{
			return DefaultRadius;
		}

		public override void InitialiseComponent( GDObject self )
		{
			base.InitialiseComponent(self);

			var numRadii = EnumUtils.Count<ERadius>();
			m_renderedByCamera = new bool[numRadii];
			m_currentlyVisibleScratchArray = new bool[numRadii];
			m_onEnterGameCameraFrustum = new OnEnterGameCameraFrustum[numRadii];
			m_onLeaveGameCameraFrustum = new OnLeaveGameCameraFrustum[numRadii];
			m_onVisibleUpdate = new OnVisibleUpdate[numRadii];

			// Index 0 (Small) takes the object's cached radius and index 1 (Large) a fixed 100;
			// the array is sized by the enum, so any added enum value would get radius 0.
			m_radius = new float[numRadii];
			m_radius[DefaultRadius] = m_self.CachedRadius;
			m_radius[1] = 100f;

			// Every radius starts out as seen, so the first update fires leave callbacks for radii
			// found outside and no enter callbacks for radii inside.
			for (int renderStateId = 0, renderStateMax = m_renderedByCamera.Length; renderStateId < renderStateMax; ++renderStateId)
			{
				m_renderedByCamera[renderStateId] = true;
			}

			self.OnUpdateComponent += new GDObject.UpdateDelegate(UpdateComponent);
			self.OnObjectUndestroyed += new GDObject.ObjectUndestroyedDelegate( OnObjectUndestroyed );
		}

		public void Register(ERadius radius, OnEnterGameCameraFrustum onEnter, OnLeaveGameCameraFrustum onLeave, OnVisibleUpdate onVisibleUpdate)
		{
			if(onEnter != null)
				m_onEnterGameCameraFrustum[(int)radius] += onEnter;
			if(onLeave != null)
				m_onLeaveGameCameraFrustum[(int)radius] += onLeave;
			if(onVisibleUpdate != null)
				m_onVisibleUpdate[(int)radius] += onVisibleUpdate;
		}

		public void Unregister(ERadius radius, OnEnterGameCameraFrustum onEnter, OnLeaveGameCameraFrustum onLeave, OnVisibleUpdate onVisibleUpdate)
		{
			if(onEnter != null)
				m_onEnterGameCameraFrustum[(int)radius] -= onEnter;
			if(onLeave != null)
				m_onLeaveGameCameraFrustum[(int)radius] -= onLeave;
			if(onVisibleUpdate != null)
				m_onVisibleUpdate[(int)radius] -= onVisibleUpdate;
		}

		public bool IsVisible(ERadius radius)
		{
			return m_renderedByCamera[(int)radius];
		}

		/// <summary>
		/// Recomputes visibility at the position the object is restored to, firing enter and leave
		/// callbacks but not the per-update ones.
		/// </summary>
		private void OnObjectUndestroyed( GDStatusChangeType statusChangeType, ref GenericTransform tform, ref GDContext context )
		{
			UpdateVisibility( tform.Position );
		}

		private void UpdateComponent()
		{
			UpdateVisibility( m_self.CachedPosition );

			// Runs after UpdateVisibility, so listeners get this frame's enter and leave calls
			// before the per-frame visible calls.
			for(int radiusId = 0, radiiCount = m_renderedByCamera.Length; radiusId < radiiCount; ++radiusId)
			{
				bool visible = m_currentlyVisibleScratchArray[radiusId];

				if(visible)
				{
					if(m_onVisibleUpdate[radiusId] != null)
						m_onVisibleUpdate[radiusId]();
				}
			}
		}

        private void UpdateVisibility(Vector3 objectPosition)
        {
			// The local lead entrant's own objects skip the frustum test and are marked visible at
			// every radius.
			if( m_self.Context.Owner == Gameplay.EntrantSystem.Instance().LocalLeadEntrant )
			{
				for( int radiusId = 0, numRadii = m_radius.Length; radiusId < numRadii; ++radiusId )
				{
					m_currentlyVisibleScratchArray[radiusId] = true;
				}
			}
			else
			{
				var cmSys = CameraManager.Instance();
				// If the director or its logic is missing, the scratch flags keep the values from
				// the previous call.
				var cameraDirector = cmSys.GetCameraDirector(m_cameraId);
				// We should only call update if these exist.
				if(cameraDirector != null && cameraDirector.CurrentLogic != null)
				{
					// We won't go through all the planes if the m_radius is exceeded.
					int numPlanes = CameraDirector.FrustumPlaneCount;
					var planes = cameraDirector.FrustumPlanes;
					for(int radiusId = 0, numRadii = m_radius.Length; radiusId < numRadii; ++radiusId)
					{
						float radiusToUse = m_radius[radiusId];
						if(m_currentlyVisibleScratchArray[radiusId])
						{
							radiusToUse *= 1.1f; // enlarge the radius while visible so we don't pingpong on/off at the border
						}
				
						int planeId = 0;
						for(; planeId < numPlanes; ++planeId)
						{
							// A plane rejects the object when its signed distance is below minus
							// the radius. For example, with radius 2 while hidden, a distance of
							// -2.1 keeps it hidden; once visible the radius grows to 2.2, so -2.1
							// keeps it visible.
							if(planes[planeId].checkPointDistance(objectPosition) < -radiusToUse)
							{
								break;
							}
						}

						m_currentlyVisibleScratchArray[radiusId] = planeId >= numPlanes;
					}
				}
			}

			// Callbacks fire only when a flag changes, so a radius that stays in or stays out
			// raises nothing here.
			for(int radiusId = 0, radiiCount = m_renderedByCamera.Length; radiusId < radiiCount; ++radiusId)
			{
				bool visible = m_currentlyVisibleScratchArray[radiusId];

				if(visible != m_renderedByCamera[radiusId])
				{
					m_renderedByCamera[radiusId] = visible;

					if(visible)
					{
						if(m_onEnterGameCameraFrustum[radiusId] != null)
							m_onEnterGameCameraFrustum[radiusId]();
					}
					else
					{
						if(m_onLeaveGameCameraFrustum[radiusId] != null)
							m_onLeaveGameCameraFrustum[radiusId]();
					}
				}
			}
        }

		private bool[] m_renderedByCamera;
		private bool[] m_currentlyVisibleScratchArray;
		private float[] m_radius;

		protected CameraID m_cameraId;

		private OnEnterGameCameraFrustum[] m_onEnterGameCameraFrustum;
		private OnLeaveGameCameraFrustum[] m_onLeaveGameCameraFrustum;
		private OnVisibleUpdate[] m_onVisibleUpdate;
	}
}
