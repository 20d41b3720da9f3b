using Engine;
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// An effect played in the world, away from any object: a prefab of GDFX that the world FX
    /// subsystem keeps a pool of, and plays where an action asks.
    /// </summary>
    [GameAsset(8, Category = "GameDesignWorldFX", PrefixWithType = true, RemovePrefix = "GDWorldFX")]
    public class GDWorldFX : GDElement
    {
        [Tooltip("The prefab holding the FX")]
        [SerializeField] private GameObject m_fxPrefab;

        /// <summary>
        /// Also the limit on copies playing at once.
        /// </summary>
        [Tooltip("How many copies of the prefab can play at the same time")]
        [SerializeField] private int m_poolSize = 4;

        [Tooltip("Play every FX on the prefab; otherwise only the FX named below")]
        [SerializeField] private bool m_playAllGDFXOnPrefab = true;

        /// <summary>
        /// Only read when the option above is off.
        /// </summary>
        [Tooltip("The FX on the prefab to play, by name")]
        [SerializeField] private StringArray m_playSpecificGDFX = new StringArray(0);

        [Tooltip("Stop the FX once the duration below is over")]
        [SerializeField] private bool m_forceStop;

        /// <summary>
        /// Only used when ForceStop is set.
        /// </summary>
        [Tooltip("How long the FX plays before it is stopped, in seconds")]
        [SerializeField] private float m_forceStopDuration = 1.0f;

        [Tooltip("The scale the FX plays at")]
        [SerializeField] private float m_scale = 1.0f;

        public GameObject FXPrefab { get { return m_fxPrefab; } }
        public int PoolSize { get { return m_poolSize; } }
        public bool PlayAllGDFXOnPrefab { get { return m_playAllGDFXOnPrefab; } }
        public StringArray PlaySpecificGDFX { get { return m_playSpecificGDFX; } }
        public bool ForceStop { get { return m_forceStop; } }
        public float ForceStopDuration { get { return m_forceStopDuration; } }
        public float Scale { get { return m_scale; } }
    }
}
