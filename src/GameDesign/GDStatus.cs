/*
 * Defines the data a status setup holds and the rules that decide whether a status change is
 * allowed. GDStatusSetup groups, per GDObjectStatus, actions for entering, leaving and ticking,
 * modification values and transition rules, plus action lists for pushes and vehicle collisions
 * and a per-change-type kill marker flag. Enter and leave actions are looked up by change type
 * through GDStatusChangeAction, where the first matching override wins. A transition is allowed
 * only when both the old status's setup and the new status's setup allow it, each checking its
 * rules in order before falling back to a default.
 */
using System;
using Engine;
using UnityEngine;
using UnityEngine.Serialization;
using System.Xml.Serialization;

namespace GameDesign
{
    [GameAsset(8, Category = "GameDesignStatusSetup", PrefixWithType = true, RemovePrefix = "GDStatusSetup")]
    public class GDStatusSetup : GDElement
    {
        /// <summary>
        /// Indexed by GDObjectStatus: each status has its own enter and leave actions, chosen
        /// further by change type.
        /// </summary>
        [SerializeField] GDStatusActionsArray m_onEnterStatus = new GDStatusActionsArray();
        [SerializeField] GDStatusActionsArray m_onLeaveStatus = new GDStatusActionsArray();
        [SerializeField] GDStatusOnTickArray m_onTick = new GDStatusOnTickArray();
        [SerializeField] GDActionArray m_onPhysicalPush = new GDActionArray();
        [SerializeField] GDActionArray m_onExplosionPush = new GDActionArray();
        [SerializeField] GDActionArray m_onVehicleCollision = new GDActionArray();

        [SerializeField] GDStatusModificationsProperties m_statusModifications = new GDStatusModificationsProperties();
        [SerializeField] GDStatusTransitionProperties m_statusTransitions = new GDStatusTransitionProperties();
        [SerializeField] GDStatusChnageEnabled m_statusChangeSpawnsKillMarker = new GDStatusChnageEnabled();

        public GDStatusActionsArray OnEnterStatus { get { return m_onEnterStatus; }}
        public GDStatusActionsArray OnLeaveStatus { get { return m_onLeaveStatus; }}
        public GDStatusModificationsProperties StatusModifications { get { return m_statusModifications; } }
        public GDStatusTransitionProperties StatusTransitions { get { return m_statusTransitions; } }
        public GDStatusOnTickArray OnTick { get { return m_onTick; }}
        public GDActionArray OnPhysicalPush { get { return m_onPhysicalPush;  } }
        public GDActionArray OnExplosionPush { get { return m_onExplosionPush; } }
        public GDActionArray OnVehicleCollision { get { return m_onVehicleCollision; } }

        public GDStatusChnageEnabled StatusChangeTypeSpawnsKillMarker { get { return m_statusChangeSpawnsKillMarker; } }
    }


    /// <summary>
    /// Pairs one change type with the actions used instead of the fallback list when a status
    /// change has that type.
    /// </summary>
    [System.Serializable]
    public class GDStatusChangeActionByType
    {
        public GDStatusChangeType ChangeType;
        public GDActionArray Actions = new GDActionArray(1);
    }

    [System.Serializable]
    public class GDStatusChangeActionByTypeArray : ExtendedArray<GDStatusChangeActionByType>
    {
        public GDStatusChangeActionByTypeArray() : base(1) { }
    }


    [System.Serializable]
    public class GDStatusChangeAction
    {
        [SerializeField] GDActionArray m_commonActions = new GDActionArray(0);
        /// <summary>
        /// Data serialized under the name m_defaultActions still loads into this field.
        /// </summary>
        [FormerlySerializedAs("m_defaultActions")]
        [SerializeField] GDActionArray m_actionsIfNoOverride = new GDActionArray(0);
        [SerializeField] GDStatusChangeActionByTypeArray m_overrides = new GDStatusChangeActionByTypeArray();

        /// <summary>
        /// Exposed separately from GetActions, so the common list is not part of the override
        /// lookup.
        /// </summary>
        public GDActionArray CommonActions { get { return m_commonActions; } }

        /// <summary>
        /// Scans overrides in order and returns the first whose ChangeType matches, so if two
        /// overrides share a type, only the earlier one is ever used; with no match, including an
        /// empty override list, the fallback list is returned.
        /// </summary>
        public GDActionArray GetActions(GDStatusChangeType type)
        {
            for (int i = 0, count = m_overrides.Length; i < count; i++)
            {
                if (m_overrides[i].ChangeType == type)
                {
                    return m_overrides[i].Actions;
                }
            }
            return m_actionsIfNoOverride;
        }
    }

    [System.Serializable]
    public class GDStatusActionsArray : EnumeratedProperties<GDObjectStatus, GDStatusChangeAction>
    {
    }

    [System.Serializable]
    public class GDStatusOnTickArray: EnumeratedProperties<GDObjectStatus, GDActionArray>
    {
    }

    [System.Serializable]
    public class GDStatusChnageEnabled : EnumeratedValues<GDStatusChangeType, bool>
    {
    }


    [System.Serializable]
    public class GDStatusModificationsProperties : EnumeratedProperties<GDObjectStatus, GDModificationValueArray>
    {
        /// <summary>
        /// Gives every status an empty modification array; the enum index is not used.
        /// </summary>
        protected override GDModificationValueArray CreateInstance(int enumIndex)
        {
            return new GDModificationValueArray(0);
        }
    }

    [System.Serializable]
    public class GDStatusTransitionAction
    {
        public enum ECondition
        {
            FromStatusIs,
            FromStatusIsNot,
            ToStatusIs,
            ToStatusIsNot,
            StatusChangeTypeIs,
            StatusChangeTypeIsNot,
            ModificationIsEnabled,
            ModificationIsDisabled,
            CustomConditionIsFullfilled,
            FromStatusAndChangeTypeAre,
            ToStatusAndChangeTypeAre,
        }

        public enum EAction
        {
            Allow,
            Deny,
        }

        /// <summary>
        /// Status is read by the from/to conditions, StatusChangeType by the change-type ones,
        /// Modification by the two modification conditions and CustomCondition only by
        /// CustomConditionIsFullfilled; the other fields are ignored for a given Condition.
        /// </summary>
        public GDObjectStatus               Status;
        public ECondition                   Condition = ECondition.StatusChangeTypeIs;
        public GDStatusChangeType           StatusChangeType;
        public GDModification               Modification = GDModification.Invulnerable;
        public GDCondition                  CustomCondition;
        public EAction                      Action;

        /// <summary>
        /// Tests only the condition selected by Condition; the combined cases require both the
        /// change type and the status to match, and any value outside the switch gives false.
        /// </summary>
        public bool IsFullfilled(GDObjectStatus fromStatus, GDObjectStatus toStatus, GDStatusChangeType changeType, ref GDContext context)
        {
            switch(Condition)
            {
                case ECondition.FromStatusIs:
                    return fromStatus == Status;                    
                case ECondition.FromStatusIsNot:
                    return fromStatus != Status;
                case ECondition.ToStatusIs:
                    return toStatus == Status;
                case ECondition.ToStatusIsNot:
                    return toStatus != Status;
                case ECondition.StatusChangeTypeIs:
                    return changeType == StatusChangeType;
                case ECondition.StatusChangeTypeIsNot:
                    return changeType != StatusChangeType;
                case ECondition.ModificationIsEnabled:
                    // Reads the modifications of the context's Self object, not anything derived
                    // from the status values passed in.
                    return context.Self.Modifications.IsEnabled(Modification);
                case ECondition.ModificationIsDisabled:
                    return !context.Self.Modifications.IsEnabled(Modification);
                case ECondition.CustomConditionIsFullfilled:
                    return CustomCondition.IsFulfilled(ref context);
                case ECondition.FromStatusAndChangeTypeAre:
                    return changeType == StatusChangeType && fromStatus == Status;
                case ECondition.ToStatusAndChangeTypeAre:
                    return changeType == StatusChangeType && toStatus == Status;
            }
            return false;
        }
    }

    [System.Serializable]
    public class GDStatusTransitionActionArray : ExtendedArray<GDStatusTransitionAction>
    {
        public GDStatusTransitionActionArray(int size) : base(size) { }
    }

    [System.Serializable]
    public class GDStatusTransitionSetup
    {
        public GDStatusTransitionAction.EAction         m_defaultAction;
        [Tooltip("Every rule is evaluated in a sequence in a 'if... else if... else default' manner")]
        public GDStatusTransitionActionArray            m_rules = new GDStatusTransitionActionArray(0);


        /// <summary>
        /// The first rule whose condition holds decides. For example, with rules [Deny if
        /// ToStatusIs X, Allow if StatusChangeTypeIs Y] and default Deny, a change to X of type Y
        /// is denied, while a change to Z of type Y is allowed; later rules are not evaluated.
        /// </summary>
        public bool IsAllowed(GDObjectStatus fromStatus, GDObjectStatus toStatus, GDStatusChangeType changeType, ref GDContext context)
        {
            for (int i = 0, count = m_rules.Length; i < count; i++)
            {
                if(m_rules[i].IsFullfilled(fromStatus, toStatus, changeType, ref context))
                {
                    return m_rules[i].Action == GDStatusTransitionAction.EAction.Allow;
                }
            }

            return m_defaultAction == GDStatusTransitionAction.EAction.Allow;
        }
    }

    [System.Serializable]
    public class GDStatusTransitions : EnumeratedProperties<GDObjectStatus, GDStatusTransitionSetup>
    { }

    [System.Serializable]
    public class GDStatusTransitionProperties
    {
        [SerializeField] GDStatusTransitions m_fromStatus = new GDStatusTransitions();
        [SerializeField] GDStatusTransitions m_toStatus = new GDStatusTransitions();

        public bool IsTransitionAllowed(GDObjectStatus from, GDObjectStatus to, GDStatusChangeType changeType, ref GDContext context)
        {
            // Both sides must allow. Because && short-circuits, the to-status rules, including any
            // custom conditions, are skipped when the from-status setup denies. Statuses are cast
            // to int to index the per-status setups.
            return m_fromStatus[(int)from].IsAllowed(from, to, changeType, ref context) && m_toStatus[(int)to].IsAllowed(from, to, changeType, ref context);
        }

    }
}
