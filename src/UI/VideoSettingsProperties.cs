/*
 * An asset loaded at startup that keeps one SettingsElement for each video option in
 * EVideoSettings. The elements are stored through the engine's EnumeratedProperties, keyed by that
 * enum.
 */
using System;
using UnityEngine;
using Engine;
using Engine.UI;

namespace UI
{
    [GameAsset(LoadAtStartup = true, FriendlyName = "Video Settings Properties")]
    public class VideoSettingsProperties : ScriptableObject
	{
		public enum EVideoSettings
		{
			Monitor,
			ScreenResolution,
			Quality,
			BloomQuality,
			CTAA,
			CTAAAdaptiveEnhance,
			DepthOfField,
			ColorGrading,
			Vignette,
			SSAO,
			Lighting,
			Shadows,
			Brightness,
			FullScreen,
			VSync
		}

		// ----

		[Serializable]
		public class VideoSettings : Engine.EnumeratedProperties<EVideoSettings, SettingsElement> { }

		// ----

		[SerializeField] private VideoSettings m_VideoSettings = new VideoSettings();
		public VideoSettings VideoSettingsArray { get { return m_VideoSettings; } }
	}
}
