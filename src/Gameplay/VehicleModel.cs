/*
 * Holds a serialized per-model vehicle asset: prefab, collision mesh, audio, UI placement offset
 * and scale, and the node name used for front alignment. The two UI values are design-data objects
 * that are evaluated on every read, with fixed fallbacks when they are unset.
 */
using UnityEngine.Serialization;
using Engine;
using UnityEngine;
using UI;
using GameDesign;

namespace Gameplay
{
    [GameAsset(7)]
    public class VehicleModel : ScriptableObject
    {
        [SerializeField]
        GameObject m_prefab;
        [SerializeField]
        Mesh m_collisionMesh;
        [SerializeField]
        GDVehicleAudio m_vehicleAudio;
        [SerializeField]
        GDValueVector3 m_UIVehiclePositionOffset;      
        [SerializeField]
        GDValueConstantFloat m_UIVehicleScale;       
        /// <summary>
        /// Defaults to "body" unless the asset stores another node name.
        /// </summary>
        [SerializeField]
        string m_nodeToFrontAlign = "body";

        public GameObject Prefab { get { return m_prefab; } }
        public Mesh CollisionMesh { get { return m_collisionMesh; } }
        public GDVehicleAudio VehicleAudio { get { return m_vehicleAudio; } }
        public Vector3 UIVehiclePositionOffset
        {
            get
            {
                if (m_UIVehiclePositionOffset != null)
                {
                    // Evaluated against a fresh empty GDContext on every read, and the success
                    // flag is not checked, so the returned vector is used as it comes back.
                    bool tempSuccess = false;
                    GDContext tempContext = new GDContext();
                    return m_UIVehiclePositionOffset.GetValueVector3(ref tempContext, out tempSuccess);
                }

                return Vector3.zero;
            }
        }

        public float UIVehicleScale
        {
            get
            {
                if (m_UIVehicleScale != null)
                {
                    bool tempSuccess = false;
                    GDContext tempContext = new GDContext();
                    return m_UIVehicleScale.GetValueFloat(ref tempContext, out tempSuccess);
                }

                // With no scale object assigned the scale is 1.0, which leaves the UI vehicle at
                // its normal size.
                return 1.0f;
            }
        }       

        public string NodeToFrontAlign
        {
            get { return m_nodeToFrontAlign; }
        }
    };
}
