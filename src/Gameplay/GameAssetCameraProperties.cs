/*
 * Serializable camera tuning data in two groups. The per game archetype group covers distance,
 * field of view and clip planes for elimination play and top down, plus spectator camera settings
 * for top down. Each set is held in EnumeratedProperties keyed by EGameArchetype. The per level
 * group covers pan angles and an optional orbital intro camera prefab. Every value is a serialized
 * private field behind a read-only getter.
 */
using System;
using Engine;
using UnityEngine;

namespace Gameplay
{
    /// <summary>
    /// Gives EnumeratedProperties, bound to EGameArchetype and the elimination play settings, a
    /// concrete serializable class.
    /// </summary>
    [Serializable]
    public class EliminationPlayingCameraPropertiesGameArchetypeSpecificArray : EnumeratedProperties<EGameArchetype, EliminationPlayingCameraPropertiesGameArchetypeSpecific>
    {
        public EliminationPlayingCameraPropertiesGameArchetypeSpecificArray()
        {
        }
    }

    [Serializable]
    public class TopDownCameraPropertiesGameArchetypeSpecificArray : EnumeratedProperties<EGameArchetype, TopDownCameraPropertiesGameArchetypeSpecific>
    {
        public TopDownCameraPropertiesGameArchetypeSpecificArray()
        {
        }
    }

    [Serializable]
    public class EliminationPlayingCameraPropertiesGameArchetypeSpecific
    {
        /// <summary>
        /// Defaults are a distance of 45, a field of view of 60, a near clip of 0.3 and a far clip
        /// of 1000. The Range attribute limits only inspector editing, not values set elsewhere.
        /// </summary>
        [SerializeField]
        private float m_distance = 45.0f;
        public float Distance { get { return m_distance; } }

        [SerializeField]
        [Range(0.0f, 180.0f)]
        private float m_fieldOfView = 60.0f;
        public float FieldOfView { get { return m_fieldOfView; } }

        [SerializeField]
        private float m_nearClip = 0.3f;
        public float NearClip { get { return m_nearClip; } }

        [SerializeField]
        private float m_farClip = 1000.0f;
        public float FarClip { get { return m_farClip; } }
    }

    [Serializable]
    public class TopDownCameraPropertiesGameArchetypeSpecific
    {
        /// <summary>
        /// The spectator camera switch works together with the timer below, which defaults to 3.
        /// </summary>
        [SerializeField]
        private bool m_enableSpectatorCam = false;
        public float Distance { get { return m_distance; } }

        [SerializeField]
        private float m_distance = 45.0f;
        public float FieldOfView { get { return m_fieldOfView; } }

        [SerializeField]
        [Range(0.0f, 180.0f)]
        private float m_fieldOfView = 60.0f;
        public float NearClip { get { return m_nearClip; } }

        [SerializeField]
        private float m_nearClip = 0.3f;
        public float FarClip { get { return m_farClip; } }

        [SerializeField]
        private float m_farClip = 1000.0f;

        [SerializeField]
        private float m_spectatorCamEnableTimer = 3.0f;
        public float SpectatorCamEnableTimer { get { return m_spectatorCamEnableTimer; } }

        public bool EnableSpectatorCam { get { return m_enableSpectatorCam; } }
    }

    [Serializable]
    public class EliminationPlayingCameraPropertiesLevelSpecific
    {
        /// <summary>
        /// The Range attribute keeps inspector edits between 0 and 360. The default is 180.
        /// </summary>
        [SerializeField]
        [Range(0.0f, 360.0f)]
        private float m_panAngle = 180.0f;
        public float PanAngle { get { return m_panAngle; } }
    }

    [Serializable]
    public class TopDownCameraPropertiesLevelSpecific
    {
        [SerializeField]
        [Range(0.0f, 360.0f)]
        private float m_panAngle = 180.0f;
        public float PanAngle { get { return m_panAngle; } }
    }

    /// <summary>
    /// Level-specific camera settings, with a sub-object for each play mode that has one.
    /// </summary>
    [Serializable]
    public class CameraPropertiesLevelSpecific
    {
        // Top Down

        [SerializeField]
        private TopDownCameraPropertiesLevelSpecific m_topDown = new TopDownCameraPropertiesLevelSpecific();
        public TopDownCameraPropertiesLevelSpecific TopDown { get { return m_topDown; } }

        // Elimination - Playing

        [SerializeField]
        private EliminationPlayingCameraPropertiesLevelSpecific m_eliminationPlaying = new EliminationPlayingCameraPropertiesLevelSpecific();
        public EliminationPlayingCameraPropertiesLevelSpecific EliminationPlaying { get { return m_eliminationPlaying; } }

		// Orbital Intro
		[SerializeField]
		private GameObject m_orbitalIntroCameraPrefab;
                
        /// <summary>
        /// No default is set, so this returns null unless a prefab is assigned.
        /// </summary>
        public GameObject OrbitalIntroCameraPrefab { get { return m_orbitalIntroCameraPrefab; } }

    }
}
