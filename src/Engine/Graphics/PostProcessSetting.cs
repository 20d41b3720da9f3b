/*
 * Base class for serializable per-effect settings, each carrying an enabled flag.
 */
using UnityEngine;

namespace Engine.Graphics
{
	[System.Serializable]
	public abstract class PostProcessSetting {
		/// <summary>
		/// Checked by IsRenderEffectActive; while false, the effect never renders.
		/// </summary>
		public bool m_settingEnabled = false;
		public abstract void Initialise();
	}
}
