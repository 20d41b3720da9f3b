/*
 * Holds per-level configuration serialized by Unity. A base class carries camera settings,
 * availability flags, an AI spline reference, loading images and a thumbnail, and three concrete
 * subclasses each report a fixed level type. The arena subclass adds a default camera reference
 * and spawn-recovery distances, the local arena adds only a camera reference, and the track adds
 * nothing beyond its type.
 */
using System;
using UnityEngine;
using Engine;
using Gameplay;

/// <summary>
/// Has no fields, so serializing it stores nothing.
/// </summary>
[Serializable]
public class LevelPropertiesUI
{

}

/// <summary>
/// Subclasses must supply LevelType; the getters below return the serialized fields as they are,
/// without validation.
/// </summary>
public abstract class LevelProperties : LevelPropertiesBase
{
    [SerializeField] CameraPropertiesLevelSpecific m_cameraProperties = new CameraPropertiesLevelSpecific();

    /// <summary>
    /// Both flags are false unless enabled in the serialized level data.
    /// </summary>
    [SerializeField] private bool m_availableInMaster = false;
    [SerializeField] private bool m_availableInUi = false;
    [SerializeField] private InterSceneReference m_dumbAISpline;

    [SerializeField] AssetPath_Image m_loadingImagePath;
    [SerializeField] AssetPath_Image m_loadingBombImagePath;

    [SerializeField] Sprite m_thumbnailImage;

    public abstract ELevelType LevelType { get; }

    public bool AvailableInMaster { get { return m_availableInMaster; } }
    public bool AvailableInUi { get { return m_availableInUi; } }

    public CameraPropertiesLevelSpecific CameraProperties { get { return m_cameraProperties; } }
    public AssetPath_Image LoadingImagePath { get { return m_loadingImagePath; } }
    public AssetPath_Image LoadingBombImagePath { get { return m_loadingBombImagePath; } }

    public Sprite ThumbnailImage { get { return m_thumbnailImage; } }

    public InterSceneReference DumbAISpline { get { return m_dumbAISpline; } }
}

public class LevelPropertiesArena : LevelProperties
{
    /// <summary>
    /// Initialised inline so DefaultGameCamera and RecoveryProperties are non-null on a new asset.
    /// </summary>
    [SerializeField] protected InterSceneReference m_defaultGameCamera = new InterSceneReference();
    [SerializeField] protected RecoveryPropertiesAsset m_recoveryProperties = new RecoveryPropertiesAsset();

    public override ELevelType LevelType { get { return ELevelType.Arena; } }
    public InterSceneReference DefaultGameCamera { get { return m_defaultGameCamera; } }
    public RecoveryPropertiesAsset RecoveryProperties { get { return m_recoveryProperties; } }

    /// <summary>
    /// The values are returned unchecked, so the data must keep MinDistanceToTerritory below
    /// MaxDistanceToTerritory or no distance qualifies; with the defaults, a viable point lies
    /// between 350 and 1000 units from the territory.
    /// </summary>
    [Serializable]
    public class RecoveryPropertiesAsset
    {
        [Tooltip("Minimum distance from any enemy a spawn point must be in order for it to be considered viable")]
        [SerializeField] private float m_minSpawnEnemyClearRadius = 150f;
        [Tooltip("Minimum distance from any enemy a spawn point must be in order for it to be considered viable")]
        [SerializeField] private float m_minSpawnFriendlyClearRadius = 10f;
        [Tooltip("Spawn points that are closer to the territory than this value will not be considered viable")]
        [SerializeField] private float m_minDistanceToTerritory = 350f;
        [Tooltip("Spawn points that are further from the territory than this value will not be considered viable")]
        [SerializeField] private float m_maxDistanceToTerritory = 1000f;

        public float MinSpawnEnemyClearRadius { get { return m_minSpawnEnemyClearRadius; } }
        public float MinSpawnFriendlyClearRadius { get { return m_minSpawnFriendlyClearRadius; } }
        public float MinDistanceToTerritory { get { return m_minDistanceToTerritory; } }
        public float MaxDistanceToTerritory { get { return m_maxDistanceToTerritory; } }
    }
}
public class LevelPropertiesLocalArena : LevelProperties
{
    [SerializeField] protected InterSceneReference m_defaultGameCamera = new InterSceneReference();

    public override ELevelType LevelType { get { return ELevelType.LocalArena; } }
    public InterSceneReference DefaultGameCamera { get { return m_defaultGameCamera; } }
}

public class LevelPropertiesTrack : LevelProperties
{
    public override ELevelType LevelType { get { return ELevelType.Track; } }
}
