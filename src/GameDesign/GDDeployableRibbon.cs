/*
 * Extends the deployable definition with ribbon settings. These cover how long the ribbon stays
 * attached, its segment count and length, a spawn offset, the physics cross-section, the render
 * data and the actions run on detaching. Each value is a serialized field exposed through a
 * read-only getter with no validation.
 */
using UnityEngine;

namespace GameDesign
{
/// <summary>
/// Deployable ribbon made of segments that stays attached for a duration
/// and can then be detached.
/// </summary>
public class GDDeployableRibbon : GDDeployable
{
    public float AttachedDuration
    {
        get { return m_attachedDuration; }
    }

    public int MaxSegmentCount
    {
        get { return m_maxSegmentCount; }
    }

    public float SegmentLength
    {
        get { return m_segmentLength; }
    }

    public Vector3 SpawnOffset
    {
        get { return m_spawnOffset; }
    }

    public float PhysicsHeight
    {
        get { return m_physicsHeight; }
    }

    public float PhysicsWidth
    {
        get { return m_physicsWidth; }
    }
    
    public DeployableRibbonRender RibbonRenderData
    {
        get { return m_ribbonRenderData; }
    }
    
    public GDActionArray OnRibbonDetached
    {
        get { return m_onRibbonDetached; }
    }

    [SerializeField]
    private float m_attachedDuration = 3.0f;

    /// <summary>
    /// This count and the segment length below are stored separately from the same-named values in
    /// RibbonRenderData, whose count defaults to 40.
    /// </summary>
    [SerializeField]
    private int m_maxSegmentCount = 20;

    [SerializeField]
    private float m_segmentLength = 5f;

    [SerializeField]
    private float m_physicsHeight = 5f;

    [SerializeField]
    private float m_physicsWidth = 0.1f;

    [SerializeField]
    private Vector3 m_spawnOffset = Vector3.zero;

    [SerializeField]
    DeployableRibbonRender m_ribbonRenderData = new DeployableRibbonRender();

    [SerializeField]
    private GDActionArray m_onRibbonDetached = new GDActionArray(0);
}
}
