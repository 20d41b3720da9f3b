/*
 * A surface asset holding an effect prefab, a base scale and a speed-to-scale curve that defaults
 * to a straight line from (0,0) to (1,1), so output equals input unless edited.
 */
using UnityEngine;
using Engine;

namespace GameDesign
{
    [GameAsset(14, Category = "SurfaceKickups", PrefixWithType = true, RemovePrefix = "GDSurfaceKickups")]
    public class GDSurfaceKickups : GDElement
    {
        [SerializeField] GameObject m_pfxPrefab;
        [SerializeField] float m_scale = 1.0f;
        [SerializeField] AnimationCurve m_speedToScale = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);


        public GameObject PfxPrefab { get { return m_pfxPrefab; } }
        public AnimationCurve SpeedToScale { get { return m_speedToScale; } }
        public float Scale { get { return m_scale; } }
    }
}
