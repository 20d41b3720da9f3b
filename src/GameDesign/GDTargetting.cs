/*
 * A targeting asset that only stores settings: the direction and shape used to search, which
 * object types and filter count as targets, how one target is chosen, whether and how a target is
 * kept, a line-of-sight check, and the actions for acquiring, changing and losing a target. It has
 * no behaviour of its own; each property returns its serialized field.
 */
using Engine;
using UnityEngine;
using UnityEngine.Serialization;

namespace GameDesign
{
    /// <summary>
    /// Turns debug logging on for this type, without timestamps or hierarchy indicators and with
    /// property layout shown.
    /// </summary>
    [DebugLogOptions(15662969, typeof(GDTargetting), ShowLog = DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = true)]
    [GameAsset(8, Category = "GameDesignTargetting", PrefixWithType = true, RemovePrefix = "GDTargetting")]
    public class GDTargetting : GDElement
    {
        public enum ETargetSelection
        {
            Closest,
            SmallestAngle,
        }

        public enum EStickyTargetMode
        {
            Always,
            OnlyWhenActive,
        }

        [SerializeField] GDDirection       m_direction;
        [SerializeField] GDObjectFilter    m_validTargets;
        /// <summary>
        /// Sticky targeting defaults to off; its mode defaults to Always and its grace period to
        /// 0.5.
        /// </summary>
        [SerializeField] bool              m_stickyTarget = false;
        [SerializeField] EStickyTargetMode m_stickyMode = EStickyTargetMode.Always;
        [SerializeField] string            m_originModelNode = string.Empty;
        [SerializeField] GDShape           m_shape;
        /// <summary>
        /// Defaults to Vehicle and Deployable combined as flags.
        /// </summary>
        [SerializeField][EnumFlags] GDObjectType   m_objectTypes = GDObjectType.Vehicle | GDObjectType.Deployable;
        [SerializeField] bool              m_predictTargetPosition = true;
        [SerializeField] ETargetSelection  m_targetSelection = ETargetSelection.SmallestAngle; 
        [Tooltip("The amount of time a sticky target is kept regardless of range/angle")]
        [SerializeField] float             m_stickyGracePeriod = 0.5f;
        [SerializeField] bool              m_checkLineOfSight = true;
        /// <summary>
        /// The mask defaults to GDConstants.DefaultLOSCheckMask, and the line-of-sight check itself
        /// is on by default.
        /// </summary>
        [SerializeField] LayerMask         m_lineOfSightIncludes = GDConstants.DefaultLOSCheckMask;
        /// <summary>
        /// The three action lists start with no entries.
        /// </summary>
        [SerializeField] GDActionArray     m_onAcquireTarget = new GDActionArray(0);
        [SerializeField] GDActionArray     m_onChangeTarget = new GDActionArray(0);
        [SerializeField] GDActionArray     m_onLoseTarget = new GDActionArray(0);

        public string OriginModelNode { get { return m_originModelNode;  } }
        public GDDirection Direction { get { return m_direction; } }
        public GDShape Shape { get { return m_shape; } }
        public GDObjectType ObjectTypes { get { return m_objectTypes; } }
        public GDObjectFilter ValidTargets { get { return m_validTargets; } }
        public bool PredictTargetPosition { get { return m_predictTargetPosition; } }
        public ETargetSelection TargetSelection { get { return m_targetSelection; } }
        public bool StickyTarget { get { return m_stickyTarget; } }
        public EStickyTargetMode StickyMode { get { return m_stickyMode; } }
        public float StickyGracePeriod { get { return m_stickyGracePeriod; } }
        public bool CheckLineOfSight { get { return m_checkLineOfSight; } }
        public LayerMask LineOfSightIncludes { get { return m_lineOfSightIncludes; } }
        public GDActionArray OnLoseTarget { get { return m_onLoseTarget; } }
        public GDActionArray OnAcquireTarget { get { return m_onAcquireTarget; } }
        public GDActionArray OnChangeTarget { get { return m_onChangeTarget; } }
    } 
}
