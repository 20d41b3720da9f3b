using UnityEngine;

namespace GameDesign
{
/// <summary>
/// A set of actions to execute when an object is destroyed or respawns,
/// along with the conditions that make it immune.
/// </summary>
[Engine.GameAsset((int)GameAssetType.GameDesignAsset)]
public class GDDestructionActions : GDElement
{
    /// <summary>
    /// Actions run when an object is destroyed or respawns, unless its immunity conditions hold.
    /// </summary>
    public GDConditionArray ImmunityConditions
    {
        get { return m_immunityConditions; }
    }

    public GDActionArray OnRespawn
    {
        get { return m_onRespawn; }
    }

    public GDActionArray OnDestroy
    {
        get { return m_onDestroy; }
    }

    [SerializeField]
    GDConditionArray m_immunityConditions = new GDConditionArray(0);

    [SerializeField]
    GDActionArray m_onDestroy = new GDActionArray(0);

    [SerializeField]
    GDActionArray m_onRespawn = new GDActionArray(0);
}
}
