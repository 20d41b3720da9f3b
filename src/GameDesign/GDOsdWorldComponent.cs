//! This component is placed on gameobjects to identify whether the owned gameobject should be tracked in the world,
//! so that world space ui can be instantiated for it based on its current state.
//! It also tracks whether the gameobject is currently visible to the game camera.
using UnityEngine;
using Engine;

namespace GameDesign
{
	public abstract class GDOsdWorldComponent : GDOsdComponent
	{
		/// <summary>
		/// Kept in step with the visibility component's camera frustum events.
		/// </summary>
		protected bool m_visibleToGameCamera;
		public abstract int GetPrefabInstanceId();
		public abstract UI.UIWorldComponent InstantiatePrefab();

		public bool VisibleToGameCamera
		{
			get { return m_visibleToGameCamera; }
		}

		public override void InitialiseComponent(GDObject self)
		{
			base.InitialiseComponent(self);
			var gdVisibilityComponent = m_self.GetGameplayComponent<GDVisibilityComponent>();
			if (gdVisibilityComponent != null)
			{
				m_visibleToGameCamera = gdVisibilityComponent.Visible;
				gdVisibilityComponent.OnEnterGameCameraFrustumDelegate += OnEnterGameCameraView;
				gdVisibilityComponent.OnLeaveGameCameraFrustumDelegate += OnLeaveGameCameraView;
			}
			else
			{
				// Objects with no visibility component are always treated as on camera.
				m_visibleToGameCamera = true;
			}
		}

		public override void OnDestroyComponent()
		{
			// Cleared first so nothing treats a destroyed object as visible.
			m_visibleToGameCamera = false;
			var gdVisibilityComponent = m_self.GetGameplayComponent<GDVisibilityComponent>();
			if (gdVisibilityComponent != null)
			{
				gdVisibilityComponent.OnEnterGameCameraFrustumDelegate -= OnEnterGameCameraView;
				gdVisibilityComponent.OnLeaveGameCameraFrustumDelegate -= OnLeaveGameCameraView;
			}
			base.OnDestroyComponent();
		}

		private void OnEnterGameCameraView ()
		{
			m_visibleToGameCamera = true;
		}

		private void OnLeaveGameCameraView()
		{
			m_visibleToGameCamera = false;
		}
	}
}
