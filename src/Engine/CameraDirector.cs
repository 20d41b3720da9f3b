/*
 * Drives one render camera, and optionally an audio listener, from a current camera logic,
 * blending through transitions and camera highlights. Each Update picks the camera data from a
 * highlight blend, an active transition or the current logic, pushes it to the camera and
 * listener, and marks the cached frustum planes stale. The enable, solo, mute and debug flags
 * combine into IsEnabled, and each setter pushes the result to the camera, the listener and the
 * current logic's activation state. The distance queries test points against four side planes
 * built from the current logic's transform.
 */
using System;
using UnityEngine;

namespace Engine
{
	public class CameraDirector
	{
		#region Fields

		private const int c_planeCount = 4;
		private bool m_isEnabled = false;
		private bool m_isSolo = false;
		private bool m_isMuted = false;
		private bool m_isDebugMode = false;

		/// <summary>
		/// Starts true so the first FrustumPlanes read builds the planes; Update sets it again
		/// after each camera change.
		/// </summary>
		private bool m_refreshFrustumPlanes = true;
		private Plane[] m_frustumPlanes = new Plane[c_planeCount];
		#endregion

		public CameraDirector(
		  IRenderCamera renderCamera,
		  AkAudioListener audioListener)
		{
			RenderCamera = renderCamera;
			AudioListener = audioListener;
			CurrentLogic = null;
			PreviousLogic = null;
			HighlightLogic = null;
			Transition = null;
			DebugPlayTransition = false;
			m_isEnabled = renderCamera.IsEnabled();
		}

		public IRenderCamera RenderCamera { get; set; }
		public AkAudioListener AudioListener { get; set; }
		public CameraLogic CurrentLogic { get; set; }
		public CameraLogic PreviousLogic { get; set; }
		public CameraLogic HighlightLogic { get; set; }
		public CameraTransition Transition { get; set; }
		public CameraTransition HighlightTransitionIn { get; set; }
		public CameraTransition HighlightTransitionOut { get; set; }
		public Graphics.PostProcessLogic CurrentPostProcessLogic { get; set; }
		public Graphics.PostProcessLogic PreviousPostProcessLogic { get; set; }
		public bool DebugPlayTransition { get; set; }

		public static int FrustumPlaneCount => c_planeCount;
		public bool IsTransitioning => Transition != null && !Transition.IsComplete();

		public bool IsEnabled 
		{ 
			// Solo and debug mode force the camera on even when disabled or muted; mute only
			// cancels the plain enabled flag. Example: enabled and muted gives false, adding solo
			// gives true.
			get => (m_isEnabled && !m_isMuted) || m_isSolo || m_isDebugMode; 
			set {
				m_isEnabled = value;
				RenderCamera.SetEnabled(IsEnabled);
				RefreshLogicActiveStatus(IsEnabled);

				if (AudioListener != null)
				{
					AudioListener.SetEnabled(IsEnabled);
				}
			}
		}

		public Plane[] FrustumPlanes
		{
			get
			{
				if (m_refreshFrustumPlanes)
				{
					GenerateFrustumPlanes();
				}

				return m_frustumPlanes;
			}
		}

		public bool IsSolo 
		{ 
			get => m_isSolo; 
			set {
				m_isSolo = value;
				RefreshLogicActiveStatus(IsEnabled);
				RenderCamera.SetEnabled(IsEnabled);

				if (AudioListener != null)
				{
					AudioListener.SetEnabled(IsEnabled);
				}
			} 
		}

		public bool IsMuted 
		{ 
			get => m_isMuted; 
			set {
				m_isMuted = value;
				RefreshLogicActiveStatus(IsEnabled);
				RenderCamera.SetEnabled(IsEnabled);

				if (AudioListener != null)
				{
					AudioListener.SetEnabled(IsEnabled);
				}
			} 
		}

		public bool IsDebugMode 
		{ 
			get => m_isDebugMode; 
			set {
				m_isDebugMode = value;
				RefreshLogicActiveStatus(IsEnabled);
				RenderCamera.SetEnabled(IsEnabled);

				if (AudioListener != null)
				{
					AudioListener.SetEnabled(IsEnabled);
				}
			} 
		}

		public void GetCurrentState(out CameraLogicData data)
		{
			// A running transition wins over the current logic, and with neither the default data
			// is used.
			if (IsTransitioning)
			{
				data = Transition.Data;
			}
			else if (CurrentLogic != null)
			{
				data = CurrentLogic.Data;
			}
			else
			{
				data = CameraLogicData.Default;
			}
		}

		public void GetCurrentPostProcessState(out Graphics.PostProcessStack stack)
		{
			if (CurrentPostProcessLogic != null)
			{
				stack = CurrentPostProcessLogic.PostProcessSettings;
			}
			else
			{
				stack = null;
			}
		}

		public void Update()
		{
			if (CurrentLogic != null)
			{
				if (m_isDebugMode)
				{
					// In debug mode a transition only advances when it allows editor control and
					// DebugPlayTransition is set, and it is never cleared here, so it stays until
					// debug mode ends.
					if (IsTransitioning && Transition.CanBeEditorControlled() && DebugPlayTransition)
					{
						Transition.Update(PreviousLogic.Data, CurrentLogic.Data);
					}
				}
				else
				{
					if (IsTransitioning)
					{
						// PreviousLogic must be set while a transition runs, since its data is the
						// blend source.
						Transition.Update(PreviousLogic.Data, CurrentLogic.Data);
						if (Transition.IsComplete())
						{
							// Once the blend finishes, the old logic is deactivated and both it
							// and the transition are dropped, ending IsTransitioning.
							PreviousLogic.OnDeactivate(CurrentLogic);
							PreviousLogic = null;
							Transition = null;
						}
					}
				}

				CameraLogicData data;
				if (HighlightLogic != null && !CurrentLogic.BypassCameraHighlights())
				{
					if (HighlightTransitionIn != null)
					{
						GetCurrentState(out data);
						// Blends from the normal camera state toward the highlight; after
						// completion the highlight data is used directly.
						HighlightTransitionIn.Update(data, HighlightLogic.Data);

						if (HighlightTransitionIn.IsComplete())
						{
							HighlightTransitionIn = null;
							data = HighlightLogic.Data;
						}
						else
						{
							data = HighlightTransitionIn.Data;
						}
					}
					else if (HighlightTransitionOut != null)
					{
						GetCurrentState(out data);
						// Blends back from the highlight to the normal state; on completion
						// HighlightLogic is cleared and data keeps the normal state.
						HighlightTransitionOut.Update(HighlightLogic.Data, data);
						if (HighlightTransitionOut.IsComplete())
						{
							HighlightTransitionOut = null;
							HighlightLogic = null;
						}
						else
						{
							data = HighlightTransitionOut.Data;
						}
					}
					else
					{
						data = HighlightLogic.Data;
					}
				}
				else
				{
					GetCurrentState(out data);
				}

				RenderCamera.SetData(data);
				m_refreshFrustumPlanes = true;
				// A scene camera's director has no audio listener.
				if (AudioListener != null)
				{
					data.AudioTransform.CopyTo(AudioListener.transform);
				}
			}

			// Post-processing is pushed even when there is no current camera logic.
			if (CurrentPostProcessLogic != null)
			{
				GetCurrentPostProcessState(out Graphics.PostProcessStack settings);
				RenderCamera.SetPostProcessData(settings);
			}
		}

		private void RefreshLogicActiveStatus(bool active)
		{
			if (CurrentLogic != null)
			{
				if (active)
				{
					if (!CurrentLogic.IsActive)
					{
						CurrentLogic.OnActivate(PreviousLogic);
					}
				}
				else
				{
					if (CurrentLogic.IsActive)
					{
						CurrentLogic.OnDeactivate(CurrentLogic);
					}
				}
			}
		}

		private void GenerateFrustumPlanes()
		{
			if (CurrentLogic != null)
			{
				// The flag is cleared only when planes are built, so without a current logic the
				// previous planes are returned and rebuilding is retried on the next read.
				m_refreshFrustumPlanes = false;

				// View Plane

				const float c_yAspectRatio = 43.0f / 18.0f;
				float viewAngle = RenderCamera.GetFieldOfView() * Mathf.Deg2Rad;

				// Corners of the view rectangle one unit forward: y is the tangent of half the
				// field of view, x is y scaled by the fixed ratio. Example: 60 degrees gives y ≈
				// 0.577 and x ≈ 0.577 × 43 / 18 ≈ 1.379.
				float yOnUnitForward = Mathf.Tan(viewAngle / 2.0f);
				float xOnUnitForward = yOnUnitForward * c_yAspectRatio;

				Vector3 viewBottomLeft = Vector3.forward + new Vector3(-xOnUnitForward, -yOnUnitForward);
				Vector3 viewBottomRight = Vector3.forward + new Vector3(xOnUnitForward, -yOnUnitForward);
				Vector3 viewTopLeft = Vector3.forward + new Vector3(-xOnUnitForward, yOnUnitForward);
				Vector3 viewTopRight = Vector3.forward + new Vector3(xOnUnitForward, yOnUnitForward);

				Vector3 frustumOrigin = CurrentLogic.Transform.Position;

				viewBottomLeft = CurrentLogic.Transform.TransformPoint(viewBottomLeft);
				viewBottomRight = CurrentLogic.Transform.TransformPoint(viewBottomRight);
				viewTopLeft = CurrentLogic.Transform.TransformPoint(viewTopLeft);
				viewTopRight = CurrentLogic.Transform.TransformPoint(viewTopRight);

				// Each plane passes through the camera position and two adjacent world-space
				// corners, giving left, top, right and bottom sides; the corner order sets the
				// normal's direction. No near or far plane is built.
				m_frustumPlanes[0].generate(frustumOrigin, viewTopLeft, viewBottomLeft);
				m_frustumPlanes[1].generate(frustumOrigin, viewTopRight, viewTopLeft);
				m_frustumPlanes[2].generate(frustumOrigin, viewBottomRight, viewTopRight);
				m_frustumPlanes[3].generate(frustumOrigin, viewBottomLeft, viewBottomRight);

				for (int i = 0; i < c_planeCount; i++)
				{
					Plane plane = m_frustumPlanes[i];
					// Each plane is rendered at a point ten units ahead of the camera, offset ten
					// units along its normal.
					Vector3 origin = frustumOrigin + (10.0f * CurrentLogic.Transform.Forward) + (10.0f * plane.m_planeNormal);
					plane.render(origin, 10.0f, Color.yellow);
				}

			}
		}

		public void GetFrustumDistances(Vector3 position, out float shortestDistanceToFrustum, out float greatestDistanceOutsideFrustum)
		{
			shortestDistanceToFrustum = Single.MaxValue;
			greatestDistanceOutsideFrustum = 0.0f;

			Plane[] frustum = FrustumPlanes;
			for (int i = 0; i < c_planeCount; i++)
			{
				float planeDist = frustum[i].checkPointDistance(position);
				// Keeps the most negative distance, so it stays 0 when the point is on the
				// positive side of every plane. Example: distances 3, -2, 5, -7 give -7 here and 2
				// as the shortest.
				if (planeDist < 0.0f && greatestDistanceOutsideFrustum > planeDist)
				{
					greatestDistanceOutsideFrustum = planeDist;
				}

				float absPlaneDist = Mathf.Abs(planeDist);
				if (absPlaneDist < shortestDistanceToFrustum)
				{
					shortestDistanceToFrustum = absPlaneDist;
				}
			}
		}

		public float GetShortestDistanceToFrustum(Vector3 position)
		{
			float shortestDistance = Single.MaxValue;

			Plane[] frustum = FrustumPlanes;
			for (int i = 0; i < c_planeCount; i++)
			{
				float planeDist = frustum[i].checkPointDistance(position);
				// Compares magnitudes but returns the signed distance, so the same distances 3,
				// -2, 5, -7 return -2.
				if (Math.Abs(planeDist) < Math.Abs(shortestDistance))
				{
					shortestDistance = planeDist;
				}
			}

			return shortestDistance;
		}
	}
}
