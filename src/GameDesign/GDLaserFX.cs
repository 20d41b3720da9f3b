/*
 * Drives the laser's start and end effects from a GDLaserLogic. The constructor resolves the
 * configured effect names into lists of GDFX components under the root object, and instantiates
 * the optional start and end prefabs as children of that root. While the logic is active, Update
 * eases a displayed power value between levels and places, orients and scales the effects at the
 * beam's start and end. It also swaps the end effects when the target or its ally status changes.
 * When the logic's active state flips, it plays or stops the matching sets. One end set plays at a
 * time, chosen from three cases: no target, a target, or an allied target when ally effects are
 * enabled.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;

namespace GameDesign
{
	public class GDLaserFX
	{
		private GDLaserFXData m_data;
		private GDLaserRenderData m_renderData;

		/// <summary>
		/// Each list stays null when its configured name array is empty, so every use below checks
		/// for null first.
		/// </summary>
		private List<GDFX> m_startFXComponents;
		private List<GDFX> m_endTargetFXComponents;
		private List<GDFX> m_endTargetAllyFXComponents;
		private List<GDFX> m_endNonTargetFXComponents;

		/// <summary>
		/// Active state of the logic as of the previous Update, used to detect start and stop
		/// transitions.
		/// </summary>
		private bool m_isActive;
		/// <summary>
		/// Target state whose end effects are currently playing; UpdateTargetStateFX compares the
		/// new state against these two fields to decide what to stop and what to play.
		/// </summary>
		private bool m_hasTarget;
		private bool m_isTargetAlly;

		private GameObject m_startFXObject;
		private GameObject m_endFXObject;
		private Transform m_startFXTransform;
		private Transform m_endFXTransform;

		/// <summary>
		/// Power level the displayed value has settled on; it differs from the logic's level only
		/// during a transition.
		/// </summary>
		private GDLaserPowerLevel m_currentPowerLevel;
		/// <summary>
		/// Seconds spent moving toward the logic's power level; reset to 0 when a transition
		/// completes or the effects start.
		/// </summary>
		private float m_powerLevelTransitionTimer;
		private float m_currentPowerValue;

		public GDLaserFX(GameObject gameObject,
						 GDLaserGameplayData gameplayData,
						 GDLaserRenderData renderData)
		{
			GDLaserFXData data = renderData.FXData;
			m_renderData = renderData;
			m_data = data;

			// The true argument includes inactive children, so effects can be found while they are
			// switched off.
			GDFX[] fxComponents = gameObject.GetComponentsInChildren<GDFX>(true);

			// Each configured name is hashed with HashUtils.HashString and matched against each
			// component's NameHash. A component whose name appears in several arrays ends up in
			// several lists. Duplicate names within one array add the component only once, because
			// the hashes go into a set.
			if(m_data.StartFX.Length > 0)
			{
				m_startFXComponents = new List<GDFX>(1);

				HashSet<int> nameHashes = new HashSet<int>();
				int count = m_data.StartFX.Length;
				for(int i = 0; i < count; ++i)
				{
					nameHashes.Add(HashUtils.HashString(m_data.StartFX[i]));
				}

				count = fxComponents.Length;
				for(int i = 0; i < count; ++i)
				{
					GDFX fx = fxComponents[i];

					if(nameHashes.Contains(fx.NameHash))
					{
						m_startFXComponents.Add(fx);
					}
				}
			}

			if(m_data.EndNonTargetFX.Length > 0)
			{
				m_endNonTargetFXComponents = new List<GDFX>(1);

				HashSet<int> nameHashes = new HashSet<int>();
				int count = m_data.EndNonTargetFX.Length;
				for(int i = 0; i < count; ++i)
				{
					nameHashes.Add(HashUtils.HashString(m_data.EndNonTargetFX[i]));
				}

				count = fxComponents.Length;
				for(int i = 0; i < count; ++i)
				{
					GDFX fx = fxComponents[i];

					if(nameHashes.Contains(fx.NameHash))
					{
						m_endNonTargetFXComponents.Add(fx);
					}
				}
			}

			if(m_data.EndTargetFX.Length > 0)
			{
				m_endTargetFXComponents = new List<GDFX>(1);

				HashSet<int> nameHashes = new HashSet<int>();
				int count = m_data.EndTargetFX.Length;
				for(int i = 0; i < count; ++i)
				{
					nameHashes.Add(HashUtils.HashString(m_data.EndTargetFX[i]));
				}

				count = fxComponents.Length;
				for(int i = 0; i < count; ++i)
				{
					GDFX fx = fxComponents[i];

					if(nameHashes.Contains(fx.NameHash))
					{
						m_endTargetFXComponents.Add(fx);
					}
				}
			}

			// Ally end effects are collected only when the ally option is on. With it off, this
			// list stays null and allied targets get the ordinary target effects.
			if(m_data.UseDifferentFXForAllies && m_data.EndTargetAllyFX.Length > 0)
			{
				m_endTargetAllyFXComponents = new List<GDFX>(1);

				HashSet<int> nameHashes = new HashSet<int>();
				int count = m_data.EndTargetAllyFX.Length;
				for(int i = 0; i < count; ++i)
				{
					nameHashes.Add(HashUtils.HashString(m_data.EndTargetAllyFX[i]));
				}

				count = fxComponents.Length;
				for(int i = 0; i < count; ++i)
				{
					GDFX fx = fxComponents[i];

					if(nameHashes.Contains(fx.NameHash))
					{
						m_endTargetAllyFXComponents.Add(fx);
					}
				}
			}

			if(gameplayData.StartFXPrefab != null)
			{
				GameObject go = GameObject.Instantiate<GameObject>(gameplayData.StartFXPrefab);
				m_startFXObject = go;
				m_startFXTransform = go.transform;
				// Parented with worldPositionStays false, so the instance keeps the prefab's local
				// position, rotation and scale relative to the root.
				m_startFXTransform.SetParent(gameObject.transform, false);
			}

			if(gameplayData.EndFXPrefab != null)
			{
				GameObject go = GameObject.Instantiate<GameObject>(gameplayData.EndFXPrefab);
				m_endFXObject = go;
				m_endFXTransform = go.transform;
				m_endFXTransform.SetParent(gameObject.transform, false);
			}
		}

		public float CurrentPowerValue
		{
			get
			{
				return m_currentPowerValue;
			}
		}

		public void OnDestroy()
		{

		}

		/// <summary>
		/// Reads the logic's positions, directions, target and power level, so GDLaser calls it
		/// from LateUpdate after the logic's Update. The ally test below checks the Ally bit in the
		/// target's relationship to the owner, and it needs both objects to be present.
		/// </summary>
		public void Update(GDLaserLogic laserLogic)
		{
			if(laserLogic.IsActive)
			{
				bool hasTarget = false;
				bool isTargetAlly = false;

				if(laserLogic.Target != null && laserLogic.Owner != null)
				{
					hasTarget = true;
					isTargetAlly = (laserLogic.Target.CalculateObjectRelationship(laserLogic.Owner) & GDObjectRelationship.Ally) != 0;
				}

				//Power level
				if(m_currentPowerLevel != laserLogic.PowerLevel)
				{
					// While the displayed level lags behind the logic's level, the timer advances
					// by frame time. For example, with a 0.5 s duration and 0.25 s accumulated,
					// 0.5 is passed to the easing function, and the value lies between the two
					// levels' Power entries by the eased amount. A duration of 0 or less completes
					// on the first frame without dividing. If the logic's level changes
					// mid-transition, the timer keeps running and the blend goes from the settled
					// level toward the new one.
					m_powerLevelTransitionTimer += Time.deltaTime;
					if(m_powerLevelTransitionTimer >= m_renderData.PowerTransitionDuration)
					{
						m_currentPowerLevel = laserLogic.PowerLevel;
						m_powerLevelTransitionTimer = 0.0f;
						// PowerValues is indexed by the level's integer value, so it needs an
						// entry for every level in use.
						m_currentPowerValue = m_renderData.PowerValues[(int)m_currentPowerLevel].Power;
					}
					else
					{
						float t = Tween.CubicEaseInOut(m_powerLevelTransitionTimer / m_renderData.PowerTransitionDuration);
						m_currentPowerValue = Mathf.Lerp(m_renderData.PowerValues[(int)m_currentPowerLevel].Power, m_renderData.PowerValues[(int)laserLogic.PowerLevel].Power, t);
					}
				}

				// Scale comes from the power curve evaluated at the eased power value and is
				// applied equally on all three axes.
				float startFXScale = m_data.StartFXScaleOverPower.Evaluate(m_currentPowerValue);
				Quaternion startFXLookRot = Quaternion.LookRotation(laserLogic.StartDirection);
				if(m_startFXObject != null)
				{
					m_startFXTransform.position = laserLogic.StartPosition;
					m_startFXTransform.rotation = startFXLookRot;
				}
				if(m_startFXComponents != null)
				{
					int count = m_startFXComponents.Count;
					for(int i = 0; i < count; ++i)
					{
						GDFX fx = m_startFXComponents[i];
						fx.Transform.position = laserLogic.StartPosition;
						fx.Transform.rotation = startFXLookRot;
						fx.Transform.localScale = startFXScale * Vector3.one;
					}
				}

				float endFXScale = m_data.EndFXScaleOverPower.Evaluate(m_currentPowerValue);
				Quaternion endFXLookRot = Quaternion.LookRotation(laserLogic.EndDirection);
				if(m_endFXObject != null)
				{
					m_endFXTransform.position = laserLogic.EndPosition;
					m_endFXTransform.rotation = endFXLookRot;
				}
				// All end sets are positioned and scaled every frame, whether or not they are
				// playing; which set plays is decided by Start and UpdateTargetStateFX.
				if(m_endTargetFXComponents != null)
				{
					int count = m_endTargetFXComponents.Count;
					for(int i = 0; i < count; ++i)
					{
						GDFX fx = m_endTargetFXComponents[i];
						fx.Transform.position = laserLogic.EndPosition;
						fx.Transform.rotation = endFXLookRot;
						fx.Transform.localScale = endFXScale * Vector3.one;
					}
				}
				if(m_endNonTargetFXComponents != null)
				{
					int count = m_endNonTargetFXComponents.Count;
					for(int i = 0; i < count; ++i)
					{
						GDFX fx = m_endNonTargetFXComponents[i];
						fx.Transform.position = laserLogic.EndPosition;
						fx.Transform.rotation = endFXLookRot;
						fx.Transform.localScale = endFXScale * Vector3.one;
					}
				}
				if(m_endTargetAllyFXComponents != null)
				{
					int count = m_endTargetAllyFXComponents.Count;
					for(int i = 0; i < count; ++i)
					{
						GDFX fx = m_endTargetAllyFXComponents[i];
						fx.Transform.position = laserLogic.EndPosition;
						fx.Transform.rotation = endFXLookRot;
						fx.Transform.localScale = endFXScale * Vector3.one;
					}
				}

				//Target FX
				UpdateTargetStateFX(hasTarget, isTargetAlly);
			}

			// This transition is handled after the positioning above. On the frame the laser turns
			// on, its effects are already placed on the beam before Start plays them. On the frame
			// it turns off, the active block is skipped and Stop zeroes their scale.
			if(m_isActive != laserLogic.IsActive)
			{
				if(laserLogic.IsActive)
				{
					bool hasTarget = false;
					bool isTargetAlly = false;

					if(laserLogic.Target != null && laserLogic.Owner != null)
					{
						hasTarget = true;
						isTargetAlly = (laserLogic.Target.CalculateObjectRelationship(laserLogic.Owner) & GDObjectRelationship.Ally) != 0;
					}

					Start(hasTarget, isTargetAlly);
				}
				else
				{
					Stop();
				}

				m_isActive = laserLogic.IsActive;
			}
		}

		/// <summary>
		/// Resets the displayed power to the Low level with no transition, plays the start effects
		/// and one end set chosen from the current target state, then records that state for
		/// UpdateTargetStateFX.
		/// </summary>
		private void Start(bool hasTarget, bool isTargetAlly)
		{
			m_currentPowerLevel = GDLaserPowerLevel.Low;
			m_powerLevelTransitionTimer = 0.0f;
			m_currentPowerValue = m_renderData.PowerValues[(int)m_currentPowerLevel].Power;

			if(m_startFXComponents != null)
			{
				int count = m_startFXComponents.Count;
				for(int i = 0; i < count; ++i)
				{
					m_startFXComponents[i].Play();
				}
			}

			if(hasTarget)
			{
				if(m_data.UseDifferentFXForAllies && isTargetAlly)
				{
					if(m_endTargetAllyFXComponents != null)
					{
						int count = m_endTargetAllyFXComponents.Count;
						for(int i = 0; i < count; ++i)
						{
							m_endTargetAllyFXComponents[i].Play();
						}
					}
				}
				else
				{
					if(m_endTargetFXComponents != null)
					{
						int count = m_endTargetFXComponents.Count;
						for(int i = 0; i < count; ++i)
						{
							m_endTargetFXComponents[i].Play();
						}
					}
				}
			}
			else
			{
				if(m_endNonTargetFXComponents != null)
				{
					int count = m_endNonTargetFXComponents.Count;
					for(int i = 0; i < count; ++i)
					{
						m_endNonTargetFXComponents[i].Play();
					}
				}
			}

			m_hasTarget = hasTarget;
			m_isTargetAlly = isTargetAlly;
		}

		/// <summary>
		/// Stops every effect list regardless of which ones were playing and sets each to zero
		/// scale; the active branch of Update restores the scale from the power curves when the
		/// laser runs again.
		/// </summary>
		private void Stop()
		{
			if(m_startFXComponents != null)
			{
				int count = m_startFXComponents.Count;
				for(int i = 0; i < count; ++i)
				{
					m_startFXComponents[i].Stop();
					m_startFXComponents[i].Transform.localScale = Vector3.zero;
				}
			}

			if(m_endTargetFXComponents != null)
			{
				int count = m_endTargetFXComponents.Count;
				for(int i = 0; i < count; ++i)
				{
					m_endTargetFXComponents[i].Stop();
					m_endTargetFXComponents[i].Transform.localScale = Vector3.zero;
				}
			}

			if(m_endTargetAllyFXComponents != null)
			{
				int count = m_endTargetAllyFXComponents.Count;
				for(int i = 0; i < count; ++i)
				{
					m_endTargetAllyFXComponents[i].Stop();
					m_endTargetAllyFXComponents[i].Transform.localScale = Vector3.zero;
				}
			}

			if(m_endNonTargetFXComponents != null)
			{
				int count = m_endNonTargetFXComponents.Count;
				for(int i = 0; i < count; ++i)
				{
					m_endNonTargetFXComponents[i].Stop();
					m_endNonTargetFXComponents[i].Transform.localScale = Vector3.zero;
				}
			}
		}

		/// <summary>
		/// Gaining a target stops the non-target set and plays the ally or target set. Losing one
		/// stops the set picked by the recorded ally flag and plays the non-target set. If only the
		/// ally flag changed, the two target sets are swapped only while a target exists and ally
		/// effects are enabled, but the flag is recorded in every case.
		/// </summary>
		private void UpdateTargetStateFX(bool hasTarget, bool isTargetAlly)
		{
			if(hasTarget != m_hasTarget)
			{
				if(hasTarget)
				{
					if(m_endNonTargetFXComponents != null)
					{
						int count = m_endNonTargetFXComponents.Count;
						for(int i = 0; i < count; ++i)
						{
							m_endNonTargetFXComponents[i].Stop();
							m_endNonTargetFXComponents[i].Transform.localScale = Vector3.zero;
						}
					}

					if(m_data.UseDifferentFXForAllies && isTargetAlly)
					{
						if(m_endTargetAllyFXComponents != null)
						{
							int count = m_endTargetAllyFXComponents.Count;
							for(int i = 0; i < count; ++i)
							{
								m_endTargetAllyFXComponents[i].Play();
							}
						}
					}
					else
					{
						if(m_endTargetFXComponents != null)
						{
							int count = m_endTargetFXComponents.Count;
							for(int i = 0; i < count; ++i)
							{
								m_endTargetFXComponents[i].Play();
							}
						}
					}
				}
				else
				{
					// The recorded flag, not the new one, picks the set to stop, because the new
					// isTargetAlly is always false when there is no target.
					if(m_data.UseDifferentFXForAllies && m_isTargetAlly)
					{
						if(m_endTargetAllyFXComponents != null)
						{
							int count = m_endTargetAllyFXComponents.Count;
							for(int i = 0; i < count; ++i)
							{
								m_endTargetAllyFXComponents[i].Stop();
								m_endTargetAllyFXComponents[i].Transform.localScale = Vector3.zero;
							}
						}
					}
					else
					{
						if(m_endTargetFXComponents != null)
						{
							int count = m_endTargetFXComponents.Count;
							for(int i = 0; i < count; ++i)
							{
								m_endTargetFXComponents[i].Stop();
								m_endTargetFXComponents[i].Transform.localScale = Vector3.zero;
							}
						}
					}

					if(m_endNonTargetFXComponents != null)
					{
						int count = m_endNonTargetFXComponents.Count;
						for(int i = 0; i < count; ++i)
						{
							m_endNonTargetFXComponents[i].Play();
						}
					}
				}

				m_hasTarget = hasTarget;
				m_isTargetAlly = isTargetAlly;
			}
			else if(isTargetAlly != m_isTargetAlly)
			{
				// For example, a target turning from enemy to ally with the option on stops the
				// target set and plays the ally set; with the option off nothing is swapped, since
				// both cases use the target set.
				if(hasTarget && m_data.UseDifferentFXForAllies)
				{
					if(isTargetAlly)
					{
						if(m_endTargetFXComponents != null)
						{
							int count = m_endTargetFXComponents.Count;
							for(int i = 0; i < count; ++i)
							{
								m_endTargetFXComponents[i].Stop();
								m_endTargetFXComponents[i].Transform.localScale = Vector3.zero;
							}
						}

						if(m_endTargetAllyFXComponents != null)
						{
							int count = m_endTargetAllyFXComponents.Count;
							for(int i = 0; i < count; ++i)
							{
								m_endTargetAllyFXComponents[i].Play();
							}
						}
					}
					else
					{
						if(m_endTargetAllyFXComponents != null)
						{
							int count = m_endTargetAllyFXComponents.Count;
							for(int i = 0; i < count; ++i)
							{
								m_endTargetAllyFXComponents[i].Stop();
								m_endTargetAllyFXComponents[i].Transform.localScale = Vector3.zero;
							}
						}

						if(m_endTargetFXComponents != null)
						{
							int count = m_endTargetFXComponents.Count;
							for(int i = 0; i < count; ++i)
							{
								m_endTargetFXComponents[i].Play();
							}
						}
					}
				}

				m_isTargetAlly = isTargetAlly;
			}
		}
	}
}
