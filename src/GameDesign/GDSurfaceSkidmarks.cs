/*
 * A surface asset holding a material and two timings, Duration defaulting to 2 and StayDuration to
 * 120; it only stores and exposes these values.
 */
using UnityEngine;
using Engine;

namespace GameDesign
{
    [GameAsset(14, Category = "SurfaceSkidmarks", PrefixWithType = true, RemovePrefix = "GDSurfaceSkidmarks")]
    public class GDSurfaceSkidmarks : GDElement
    {
        [SerializeField] Material m_material;
        [SerializeField] float m_duration = 2.0f;
        [SerializeField] float m_stayDuration = 120.0f;

        public Material Material { get { return m_material; } }
        public float Duration { get { return m_duration; } }
        public float StayDuration { get { return m_stayDuration; } }
    }
}
