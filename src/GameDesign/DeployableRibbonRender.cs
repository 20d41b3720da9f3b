/*
 * Holds the serialized render settings for a deployable ribbon. These cover separate colour-blind
 * material sets for friendly and enemy wall, top and bottom surfaces, the segment geometry, front
 * and back fade lengths with their curves, texture tiling and frame animation. The class is marked
 * serializable so it can be embedded as a field of another asset, as GDDeployableRibbon does.
 * Every value is exposed through a read-only property backed by a private [SerializeField] field.
 * Nothing here computes or validates anything, and the defaults below apply until edited.
 */
using UnityEngine;

namespace GameDesign
{
/// <summary>
/// Grouping for deployable ribbon related render data
/// </summary>
[System.Serializable]
public class DeployableRibbonRender
{
    public GDColourBlindMaterial WallMaterialFriendly
    {
        get { return m_wallMaterialFriendly; }
    }
    
    public GDColourBlindMaterial WallMaterialEnemy
    {
        get { return m_wallMaterialEnemy; }
    }

    public GDColourBlindMaterial TopMaterialFriendly
    {
        get { return m_topMaterialFriendly; }
    }

    public GDColourBlindMaterial TopMaterialEnemy
    {
        get { return m_topMaterialEnemy; }
    }
    
    public GDColourBlindMaterial BottomMaterialFriendly
    {
        get { return m_bottomMaterialFriendly; }
    }

    public GDColourBlindMaterial BottomMaterialEnemy
    {
        get { return m_bottomMaterialEnemy; }
    }
    
    public int MaxSegmentCount
    {
        get { return m_maxSegmentCount; }
    }

    public float SegmentLength
    {
        get { return m_segmentLength; }
    }

    public float Height
    {
        get { return m_height; }
    }

    public float TopWidth
    {
        get { return m_topWidth; }
    }

    public float BottomWidth
    {
        get { return m_bottomWidth; }
    }

    public float BackFadeLength
    {
        get { return m_backFadeLength; }
    }

    public AnimationCurve BackFadeCurve
    {
        get { return m_backFadeCurve; }
    }

    public float FrontFadeLength
    {
        get { return m_frontFadeLength; }
    }

    public AnimationCurve FrontFadeCurve
    {
        get { return m_frontFadeCurve; }
    }

    public AnimationCurve FadeCurve
    {
        get { return m_fadeCurve; }
    }

    public float TileLength
    {
        get { return m_tileLength; }
    }

    public int AnimationFrames
    {
        get { return m_animationFrames; }
    }

    public float AnimationDuration
    {
        get { return m_animationDuration; }
    }

    /// <summary>
    /// Each material field starts as a new instance rather than null, so the getters return an
    /// object even before the asset is edited.
    /// </summary>
    [SerializeField]
    GDColourBlindMaterial m_wallMaterialFriendly = new GDColourBlindMaterial();

    [SerializeField]
    GDColourBlindMaterial m_wallMaterialEnemy = new GDColourBlindMaterial();

    [SerializeField]
    GDColourBlindMaterial m_topMaterialFriendly = new GDColourBlindMaterial();

    [SerializeField]
    GDColourBlindMaterial m_topMaterialEnemy = new GDColourBlindMaterial();

    [SerializeField]
    GDColourBlindMaterial m_bottomMaterialFriendly = new GDColourBlindMaterial();

    [SerializeField]
    GDColourBlindMaterial m_bottomMaterialEnemy = new GDColourBlindMaterial();

    /// <summary>
    /// Defaults to 40 segments, while GDDeployableRibbon has its own MaxSegmentCount defaulting to
    /// 20; nothing here ties the two values together.
    /// </summary>
    [SerializeField]
    int m_maxSegmentCount = 40;

    [SerializeField]
    float m_segmentLength = 5.0f;

    [SerializeField]
    float m_height = 5.0f;

    [SerializeField]
    float m_topWidth = 0.5f;

    /// <summary>
    /// With the defaults the cross-section is wider at the bottom (1.0) than at the top (0.5).
    /// </summary>
    [SerializeField]
    float m_bottomWidth = 1.0f;

    [SerializeField]
    float m_backFadeLength = 10.0f;

    /// <summary>
    /// The back fade curve eases from 0 at time 0 up to 1 at time 1, while the front and overall
    /// fade curves below run the other way, easing from 1 down to 0.
    /// </summary>
    [SerializeField]
    AnimationCurve m_backFadeCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);

    [SerializeField]
    float m_frontFadeLength = 10.0f;

    [SerializeField]
    AnimationCurve m_frontFadeCurve = AnimationCurve.EaseInOut(0.0f, 1.0f, 1.0f, 0.0f);

    [SerializeField]
    AnimationCurve m_fadeCurve = AnimationCurve.EaseInOut(0.0f, 1.0f, 1.0f, 0.0f);

    [SerializeField]
    float m_tileLength = 20f;

    [SerializeField]
    int m_animationFrames = 1;

    [SerializeField]
    float m_animationDuration = 1f;
}
}
