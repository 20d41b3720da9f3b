/*
 * Base controller that holds a PostProcessStack, tracks whether it is active and for how long, and
 * applies a list of IPostProcessEffect objects to that stack in the order they were added.
 */
using UnityEngine;
using Game;
using System.Collections.Generic;

namespace Engine.Graphics
{
	public class PostProcessLogic
	{
		protected PostProcessStack						m_postProcessSettings					= null;
		protected bool									m_isActive								= false;
		protected float									m_activeDuration						= 0f;

		protected GameObject							m_target								= null;

		protected List<IPostProcessEffect>				m_postProcessEffects;

		public PostProcessLogic()
		{
			m_postProcessEffects	= new List<IPostProcessEffect>(1);
		}

		public PostProcessStack PostProcessSettings				{ get { return m_postProcessSettings; } }
		public bool IsActive									{ get { return m_isActive; } }
		public float ActiveDuration								{ get { return m_activeDuration; } }

		public GameObject Target								{ get { return m_target; } set { m_target = value; }}

		public virtual string GetEditorName()
		{
			return GetType().Name;
		}

		public virtual void OnInitialise()
		{
		}

		public virtual void OnDestroy()
		{
		}

		/// <summary>
		/// The duration resets only on a change from inactive to active. Activating an already
		/// active logic keeps the running time.
		/// </summary>
		public virtual void OnActivate(PostProcessLogic previousLogic)
		{  
			if (!m_isActive)
				m_activeDuration = 0f;

			m_isActive = true;
		}

		public virtual void OnDeactivate(PostProcessLogic nextLogic)
		{
			m_isActive = false;
		}

		public virtual void Update()
		{
			if (m_isActive)
			{
				// Frame time accumulates only while active; for example, three frames of 0.02 s
				// give an ActiveDuration of 0.06.
				m_activeDuration += Time.deltaTime;
			}
		}

		public virtual void Reset()
		{
		}

		public virtual void ApplyPostProcessEffects()
		{
			int effectCount = m_postProcessEffects.Count;

			for(int i = 0; i < effectCount; ++i)
			{
				m_postProcessEffects[i].Apply(m_postProcessSettings);
			}
		}

		/// <summary>
		/// Without a settings stack the effect is neither stored nor told it was added, and removal
		/// is ignored the same way.
		/// </summary>
		public void AddPostProcessEffect(IPostProcessEffect postProcessEffect)
		{
			if (m_postProcessSettings != null)
			{
				m_postProcessEffects.Add(postProcessEffect);
				postProcessEffect.OnEffectAdded(m_postProcessSettings);
			}
		}

		public void RemovePostProcessEffect(IPostProcessEffect postProcessEffect)
		{
			if (m_postProcessSettings != null)
			{
				m_postProcessEffects.Remove(postProcessEffect);
				postProcessEffect.OnEffectRemoved(m_postProcessSettings);
			}
		}
	}
}
