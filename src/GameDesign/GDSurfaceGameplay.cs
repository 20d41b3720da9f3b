/*
 * A surface gameplay asset holding modification values and action lists for entering, ticking on
 * and leaving a surface; as an IGDModificationActor it reports the asset's name and the fixed type
 * name "Surface".
 */
using UnityEngine;
using Engine;

namespace GameDesign
{
    [GameAsset(14, Category = "SurfaceGameplay", PrefixWithType = true, RemovePrefix = "GDSurfaceGameplay")]
    public class GDSurfaceGameplay : GDElement, IGDModificationActor
    {
        [SerializeField] GDModificationValueArray m_modifications;
        [SerializeField] GDActionArray m_onEnter;
        [SerializeField] GDActionArray m_onTick;
        [SerializeField] GDActionArray m_onExit;

        public GDModificationValueArray Modifications { get { return m_modifications; } }
        public GDActionArray OnEnter { get { return m_onEnter; } }
        public GDActionArray OnTick { get { return m_onTick; } }
        public GDActionArray OnExit { get { return m_onExit; } }

        public string Name { get { return name; } }
        public string TypeName { get { return "Surface"; } }
    }
}
