/*
 * Gives a UI control a selection state, derived from its interactable flag and from whether its
 * owner page holds it as the current selectable, and shows that state by colour tint, sprite swap
 * or animator trigger. In Awake the control registers with its owner page. Page open and close
 * events, selection callbacks, enabling and interactable changes all lead to StateUpdate, which
 * picks Disabled, Highlighted or Normal and hands it to StateTrigger. Directional input for the
 * current selectable goes through _HandleInput to the FindSelectableOn methods, which follow
 * explicit links or run a scored search over the page's selectables. A colour override, once set,
 * replaces the per-state tint until it is unset.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Engine.UI
{
    public class UiSelectable : UiControl
    {
        public enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Disabled
        }

        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        /// <summary>
        /// Equals the number of SelectionState members.
        /// </summary>
        public static readonly int s_numStates = 4;

        /// <summary>
        /// Names of animator controller parameters used by the SetAnim helpers and
        /// TriggerAnimPressed; each one is touched only when the matching Has...State override
        /// returns true.
        /// </summary>
        protected const string c_animInitialisedProperty = "Initialised";
        protected const string c_animHighlightProperty = "Highlighted";
        protected const string c_animPressedProperty = "Pressed";
        protected const string c_animEnabledProperty = "Enabled";
        protected const string c_animHeldProperty = "Held";

        public SelectionState currentSelectionState
        {
            get
            {
                return m_state;
            }
        }

        [FormerlySerializedAs("spriteState")]
        [SerializeField]
        protected SpriteState m_SpriteState;

        /// <summary>
        /// Graphic tinted by colour transitions and, when it is an Image, given override sprites;
        /// Awake fills it from the same GameObject when it is left unassigned.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("m_HighlightGraphic")]
        [FormerlySerializedAs("highlightGraphic")]
        private Graphic m_TargetGraphic;

        public Image image
        {
            // Returns null when the target graphic is not an Image, and TriggerSpriteSwap then
            // does nothing.
            get { return m_TargetGraphic as Image; }
            set { m_TargetGraphic = value; }
        }

        public Animator animator
        {
            get
            {
                return m_animator;
            }
        }

        public Transition transition
        {
            get
            {
                return m_Transition;
            }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        public Graphic targetGraphic
        {
            get
            {
                return m_TargetGraphic;
            }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                // Only a real change reapplies the visual state, so assigning the same value again
                // does no work.
                if (value != m_Interactable)
                {
                    m_Interactable = value;
                    StateUpdate();
                }
            }
        }

        /// <summary>
        /// True between SetStateOverride and UnsetStateOverride; while it is set, a colour tint
        /// uses StateOverrideImageColour in place of the per-state colour.
        /// </summary>
        public bool IsStateOverride
        {
            get
            {
                return m_isStateOverride;
            }
        }

        public Color StateOverrideImageColour
        {
            get
            {
                return m_stateOverrideImageColour;
            }
        }

        public Color StateOverrideTextColour
        {
            get
            {
                return m_stateOverrideTextColour;
            }
        }

        protected SelectionState m_state;
        /// <summary>
        /// This class looks it up in Awake only for Animation or None transitions; while it is
        /// null, every animator helper here does nothing.
        /// </summary>
        protected Animator m_animator;
        private bool m_isStateOverride = false;

        [FormerlySerializedAs("navigation")]
        [SerializeField]
        protected UiNavigation m_Navigation = UiNavigation.defaultNavigation;

        [FormerlySerializedAs("transition")]
        [SerializeField]
        private Transition m_Transition = Transition.ColorTint;

        [FormerlySerializedAs("colors")]
        [SerializeField]
        private ColorBlock m_Colors = ColorBlock.defaultColorBlock;

        [FormerlySerializedAs("animationTriggers")]
        [SerializeField]
        protected AnimationTriggers m_AnimationTriggers = new AnimationTriggers();

        [SerializeField]
        [Tooltip("Can the UiSelectable be interacted with?")]
        private bool m_Interactable = true;

        /// <summary>
        /// Played on selection; it is initialised when the owner page starts opening and shut down
        /// after the page finishes closing.
        /// </summary>
        [HideInInspector]
        public UiSoundOverride m_highlightSoundOverride = new UiSoundOverride(UiAudio.ESoundEvent.ButtonHighlight);

        /// <summary>
        /// Subclasses override these to declare which animator parameters their controller has;
        /// with the default false, the matching helper does nothing.
        /// </summary>
        virtual protected bool HasHeldState()
        {
            return false;
        }

        virtual protected bool HasInitState()
        {
            return false;
        }

        virtual protected bool HasPressedState()
        {
            return false;
        }

        virtual protected bool HasEnabledState()
        {
            return false;
        }

        virtual protected bool HasHighlightState()
        {
            return false;
        }

        /// <summary>
        /// Reused buffer for GetComponents, so walking the hierarchy does not allocate a new list
        /// on each level.
        /// </summary>
        private readonly List<CanvasGroup> m_CanvasGroupCache = new List<CanvasGroup>();
        /// <summary>
        /// Result of the last OnCanvasGroupChanged walk; IsInteractable combines it with
        /// m_Interactable.
        /// </summary>
        private bool m_canvasGroupInteractable = true;

        /// <summary>
        /// Extra tint targets that StateTrigger notifies on every ColorTint state change, before
        /// tinting this control's own graphic.
        /// </summary>
        private List<UiColourTintTransition> m_colourTintTransitionList = new List<UiColourTintTransition>();

        private Color m_stateOverrideImageColour = Color.black;
        private Color m_stateOverrideTextColour = Color.black;

        public UiPage GetOwnerPage()
        {
            return m_ownerPage;
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled && gameObject.activeInHierarchy;
        }

        public virtual bool IsInteractable()
        {
            // Both flags must allow interaction: a non-interactable canvas group above the control
            // blocks it even when interactable is true.
            return m_canvasGroupInteractable && m_Interactable;
        }

        public override void Awake()
        {
            base.Awake();

            // If either of these are null - then this is an old ass control, need to change it
            if (m_TargetGraphic == null)
            {
                // Falls back to a Graphic on the same GameObject.
                m_TargetGraphic = GetComponent<Graphic>();
            }
            if (m_animator == null)
            {
                // The animator is looked up only for these two transitions.
                if (m_Transition == Transition.Animation || m_Transition == Transition.None)
                {
                    m_animator = GetComponent<Animator>();
                }
            }

            if (m_ownerPage != null)
            {
                m_ownerPage.OnPageOpenStarted += OnOwnerPageOpenStarted;
                m_ownerPage.OnPageCloseFinished += OnOwnerPageCloseFinished;
                m_ownerPage.RegisterSelectable(this);

                // If the page is not off, the open handler runs now instead of
                // waiting for the event.
                if (m_ownerPage.State != UiPage.EState.eState_Off)
                {
                    OnOwnerPageOpenStarted();
                }
            }
        }

        public override void OnDestroy()
        {
            // Undoes the event subscriptions and page registration made in Awake.
            if (m_ownerPage)
            {
                m_ownerPage.OnPageOpenStarted -= OnOwnerPageOpenStarted;
                m_ownerPage.OnPageCloseFinished -= OnOwnerPageCloseFinished;
                m_ownerPage.UnregisterSelectable(this);
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Each registered item gets Set(this, state, instant) from StateTrigger; adding an item
        /// twice makes it run twice, and each Unregister call removes one entry.
        /// </summary>
        public void RegisterColourTintTransition(UiColourTintTransition item)
        {
            m_colourTintTransitionList.Add(item);
        }

        public void UnregisterColourTintTransition(UiColourTintTransition item)
        {
            m_colourTintTransitionList.Remove(item);
        }

        virtual protected void OnEnable()
        {
            // Reapplies the visual state on enable and disable; StateTrigger skips the work while
            // the GameObject is inactive in the hierarchy.
            StateUpdate();
        }

        virtual protected void OnDisable()
        {
            StateUpdate();
        }

        /// <summary>
        /// Walks from this transform up through its parents and checks every CanvasGroup on each
        /// level. The walk stops at the first level that has a non-interactable group or a group
        /// that ignores parent groups, after checking all groups on that level. Example: a child
        /// group that is interactable and ignores parent groups ends the walk before a
        /// non-interactable group on the grandparent, so interaction stays allowed.
        /// </summary>
        protected void OnCanvasGroupChanged()
        {
            var groupAllowInteraction = true;
            Transform transform = this.transform;
            while (transform != null)
            {
                transform.GetComponents(m_CanvasGroupCache);
                var shouldBreak = false;
                for (var i = 0; i < m_CanvasGroupCache.Count; i++)
                {
                    if (!m_CanvasGroupCache[i].interactable)
                    {
                        groupAllowInteraction = false;
                        shouldBreak = true;
                    }
                    if (m_CanvasGroupCache[i].ignoreParentGroups)
                        shouldBreak = true;
                }
                if (shouldBreak)
                    break;
                transform = transform.parent;
            }
            // Only the flag changes here; the visuals follow at the next StateUpdate.
            if (groupAllowInteraction != m_canvasGroupInteractable)
            {
                m_canvasGroupInteractable = groupAllowInteraction;
            }
        }

        /// <summary>
        /// Applies the state instantly, so an opening page shows each control in its current state
        /// without a fade.
        /// </summary>
        virtual protected void OnOwnerPageOpenStarted()
        {
            m_highlightSoundOverride.Initialise(gameObject);
            StateUpdate(true);
        }

        virtual protected void OnOwnerPageCloseFinished()
        {
            // The state is applied before the sound override is shut down.
            StateUpdate(true);
            m_highlightSoundOverride.Shutdown();
        }

        /// <summary>
        /// Acts only for the page's current selectable and handles one direction per call, checking
        /// down, then up, left and right; the input's Consume flag takes whatever SetSelected
        /// returns for the neighbour found.
        /// </summary>
        virtual public void _HandleInput(Player.Persona persona)
        {
            if (m_ownerPage.CurrentSelectable == this)
            {
                UiGamePad input = m_ownerPage.GetInput(persona);

                if (input != null)
                {
                    if (input._GetPressedDown())
                    {
                        input.Consume = m_ownerPage.SetSelected(FindSelectableOnDown());
                    }
                    else if (input._GetPressedUp())
                    {
                        input.Consume = m_ownerPage.SetSelected(FindSelectableOnUp());
                    }
                    else if (input._GetPressedLeft())
                    {
                        input.Consume = m_ownerPage.SetSelected(FindSelectableOnLeft());
                    }
                    else if (input._GetPressedRight())
                    {
                        input.Consume = m_ownerPage.SetSelected(FindSelectableOnRight());
                    }
                }
            }
        }

        public virtual void OnSelect(bool instant = false)
        {
            if (m_ownerPage != null)
            {
                RectTransform rectTransform = GetComponent<RectTransform>();
                // As the last sibling, the control is drawn after its siblings and so appears on
                // top of them.
                rectTransform.SetAsLastSibling();

                m_highlightSoundOverride.Play();

                StateUpdate(instant);
            }
        }

        public virtual void OnDeselect(bool instant = false)
        {
            if (m_ownerPage != null)
            {
                StateUpdate(instant);
            }
        }

        /// <summary>
        /// In Explicit mode this returns the configured link, which may be null. Otherwise it
        /// searches along this control's rotated left axis when the mode has the Horizontal flag;
        /// with neither, the control returns itself and the selection stays put.
        /// </summary>
        public virtual UiSelectable FindSelectableOnLeft(bool ignoreWrapping = false)
        {
            if (m_Navigation.mode == UiNavigation.Mode.Explicit)
            {
                return m_Navigation.selectOnLeft;
            }

            if ((m_Navigation.mode & UiNavigation.Mode.Horizontal) != (UiNavigation.Mode)0)
            {
                return FindSelectableCustom(transform.rotation * Vector3.left);
            }
            return this;
        }

        /// <summary>
        /// Same rules as FindSelectableOnLeft, searching to the right.
        /// </summary>
        public virtual UiSelectable FindSelectableOnRight(bool ignoreWrapping = false)
        {
            if (m_Navigation.mode == UiNavigation.Mode.Explicit)
            {
                return m_Navigation.selectOnRight;
            }

            if ((m_Navigation.mode & UiNavigation.Mode.Horizontal) != (UiNavigation.Mode)0)
            {
                return FindSelectableCustom(transform.rotation * Vector3.right);
            }
            return this;
        }

        /// <summary>
        /// Same rules as FindSelectableOnLeft, using the Vertical flag and searching upward.
        /// </summary>
        public virtual UiSelectable FindSelectableOnUp(bool ignoreWrapping = false)
        {
            if (m_Navigation.mode == UiNavigation.Mode.Explicit)
            {
                return m_Navigation.selectOnUp;
            }

            if ((m_Navigation.mode & UiNavigation.Mode.Vertical) != (UiNavigation.Mode)0)
            {
                return FindSelectableCustom(transform.rotation * Vector3.up);
            }
            return this;
        }

        /// <summary>
        /// Same rules as FindSelectableOnLeft, using the Vertical flag and searching downward.
        /// </summary>
        public virtual UiSelectable FindSelectableOnDown(bool ignoreWrapping = false)
        {
            if (m_Navigation.mode == UiNavigation.Mode.Explicit)
            {
                return m_Navigation.selectOnDown;
            }

            if ((m_Navigation.mode & UiNavigation.Mode.Vertical) != (UiNavigation.Mode)0)
            {
                return FindSelectableCustom(transform.rotation * Vector3.down);
            }
            return this;
        }

        // Find the selectable object closest to the given direction vector.
        protected UiSelectable FindSelectableCustom(Vector3 dir)
        {
            // Candidates come from the owner page's registered selectables, and distances are
            // measured from the point where dir leaves this control's rect, not from its centre.
            List<UiSelectable> selectables = m_ownerPage.PageSelectables;

            dir = dir.normalized;
            // Turning the direction back into local space lets GetPointOnRectEdge work along the
            // rect's own axes.
            Vector3 localDir = Quaternion.Inverse(transform.rotation) * dir;
            Vector3 pos = transform.TransformPoint(GetPointOnRectEdge(transform as RectTransform, localDir));
            float maxScore = Mathf.NegativeInfinity;

            UiSelectable closest = null;

            for (int i = 0; i < selectables.Count; ++i)
            {
                UiSelectable s = selectables[i];

                // Don't roll-over to self.
                if (s == this || s == null)
                    continue;

                // Skips controls that cannot be interacted with, that opt out of navigation or
                // that are inactive.
                if (!s.IsInteractable() || s.m_Navigation.mode == UiNavigation.Mode.None)
                    continue;

                if (!s.IsActive())
                    continue;

                Vector3 selectablePos = Vector3.zero;
                RectTransform rect = s.transform as RectTransform;
                if (rect == null)
                {
                    selectablePos = s.transform.TransformPoint(Vector3.zero) - pos;
                }
                else
                {
                    // A zero direction yields the candidate's pivot point, so candidates are
                    // compared by their pivots.
                    selectablePos = s.transform.TransformPoint(GetPointOnRectEdge(rect, Vector2.zero)) - pos;
                }

                Vector3 myVector = selectablePos;

                // Value that is the distance out along the direction.
                myVector.Normalize();

                var dot = Vector3.Dot(dir, myVector);

                // Reject angles more than 90.
                if (dot <= 0.0f)
                    continue;

                // The score rewards both alignment and closeness, and dividing by squared distance
                // lets distance weigh more. Example: a control 100 units straight ahead scores
                // 1/10000 = 0.0001, while one 50 units away at 60 degrees scores 0.5/2500 = 0.0002
                // and wins.
                float score = dot / selectablePos.sqrMagnitude;

                if (score > maxScore)
                {
                    maxScore = score;
                    closest = s;
                }
            }
            // With no candidate in the forward half-plane, the control returns itself.
            if (closest == null)
                return this;
            return closest;
        }

        /// <summary>
        /// Scales dir so its larger component has size 1, then handles each axis on its own: a
        /// non-zero component moves up to half the rect size from the centre, toward an edge, and a
        /// zero component gives the pivot's position on that axis. Example: for a 200 by 100 rect
        /// with a centred pivot, dir (-1, 0) gives (-100, 0) and dir (1, 0.5) gives (100, 25). A
        /// null rect yields the origin.
        /// </summary>
        static private Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 dir)
        {
            if (rect == null)
                return Vector3.zero;
            if (dir != Vector2.zero)
                dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
            Vector2 centre = new Vector2(0.5f, 0.5f);
            Vector2 pivotOffset = rect.pivot - centre;
            Vector2 halfDir = dir * 0.5f;
            Vector2 edge = new Vector2(0f, 0f);
            edge.x = halfDir.x == 0f ? pivotOffset.x : halfDir.x;
            edge.y = halfDir.y == 0f ? pivotOffset.y : halfDir.y;
            dir = rect.rect.center + Vector2.Scale(rect.rect.size, edge);
            return dir;
        }

        /// <summary>
        /// Priority is Disabled, then Highlighted for the page's current selectable, then Normal;
        /// without an owner page nothing happens.
        /// </summary>
        virtual protected void StateUpdate(bool instant = false)
        {
            if (m_ownerPage)
            {
                if (!interactable)
                {
                    m_state = SelectionState.Disabled;
                }
                else if (m_ownerPage.CurrentSelectable == this)
                {
                    m_state = SelectionState.Highlighted;
                }
                else
                {
                    m_state = SelectionState.Normal;
                }

                StateTrigger(m_state, instant);
            }
        }

        /// <summary>
        /// Skipped when the transition is None or the GameObject is inactive in the hierarchy, so a
        /// change made while hidden shows only after a later StateUpdate.
        /// </summary>
        virtual protected void StateTrigger(SelectionState state, bool instant)
        {
            if (m_Transition != Transition.None && gameObject.activeInHierarchy)
            {
                switch (m_Transition)
                {
                    case Transition.ColorTint:
                        {
                            for (int i = 0; i < m_colourTintTransitionList.Count; ++i)
                            {
                                // These targets receive the state itself, not the colour chosen
                                // below.
                                m_colourTintTransitionList[i].Set(this, state, instant);
                            }

                            Color tintColor;
                            switch (state)
                            {
                                case SelectionState.Normal:
                                    tintColor = m_Colors.normalColor;
                                    break;
                                case SelectionState.Highlighted:
                                    tintColor = m_Colors.highlightedColor;
                                    break;
                                case SelectionState.Pressed:
                                    tintColor = m_Colors.pressedColor;
                                    break;
                                case SelectionState.Disabled:
                                    tintColor = m_Colors.disabledColor;
                                    break;
                                default:
                                    tintColor = Color.black;
                                    break;
                            }
                            // The override replaces the per-state colour, but the multiplier below
                            // still applies.
                            if (m_isStateOverride)
                            {
                                tintColor = m_stateOverrideImageColour;
                            }
                            // Example: a highlightedColor of (0.5, 0.5, 0.5, 1) with
                            // colorMultiplier 2 gives (1, 1, 1, 2), because Color multiplication
                            // scales every channel, alpha included.
                            TriggerColourTint(tintColor * m_Colors.colorMultiplier, instant);
                        }
                        break;
                    case Transition.SpriteSwap:
                        {
                            Sprite newSprite;
                            switch (state)
                            {
                                case SelectionState.Normal:
                                    // Null clears the override sprite, so the Image shows its own
                                    // sprite in the normal state.
                                    newSprite = null;
                                    break;
                                case SelectionState.Highlighted:
                                    newSprite = m_SpriteState.highlightedSprite;
                                    break;
                                case SelectionState.Pressed:
                                    newSprite = m_SpriteState.pressedSprite;
                                    break;
                                case SelectionState.Disabled:
                                    newSprite = m_SpriteState.disabledSprite;
                                    break;
                                default:
                                    newSprite = null;
                                    break;
                            }
                            TriggerSpriteSwap(newSprite);
                        }
                        break;
                    case Transition.Animation:
                        TriggerAnimation(state);
                        break;
                }
            }
        }

        /// <summary>
        /// Stores both colours and reapplies the state at once; this class tints with the image
        /// colour only and exposes the text colour through StateOverrideTextColour.
        /// </summary>
        public void SetStateOverride(Color imageColour, Color textColour)
        {
            m_isStateOverride = true;
            m_stateOverrideImageColour = imageColour;
            m_stateOverrideTextColour = textColour;
            StateUpdate();
        }

        public void UnsetStateOverride()
        {
            m_isStateOverride = false;
            StateUpdate();
        }

        virtual protected void TriggerColourTint(Color targetColor, bool instant)
        {
            if (m_TargetGraphic == null)
            {
                return;
            }

            // When instant, a zero duration applies the colour immediately; the fade ignores time
            // scale and includes alpha.
            m_TargetGraphic.CrossFadeColor(targetColor, instant ? 0f : m_Colors.fadeDuration, true, true);
        }

        virtual protected void TriggerSpriteSwap(Sprite newSprite)
        {
            if (image == null)
            {
                return;
            }

            image.overrideSprite = newSprite;
        }

        virtual protected void TriggerAnimation(SelectionState state)
        {
            // Needs an enabled animator that has a controller; if the state maps to an empty
            // trigger name, nothing fires.
            if (m_animator != null && m_animator.isActiveAndEnabled && m_animator.runtimeAnimatorController != null)
            {
                string triggername;
                switch (state)
                {
                    case SelectionState.Normal:
                        triggername = m_AnimationTriggers.normalTrigger;
                        break;
                    case SelectionState.Highlighted:
                        triggername = m_AnimationTriggers.highlightedTrigger;
                        break;
                    case SelectionState.Pressed:
                        triggername = m_AnimationTriggers.pressedTrigger;
                        break;
                    case SelectionState.Disabled:
                        triggername = m_AnimationTriggers.disabledTrigger;
                        break;
                    default:
                        triggername = string.Empty;
                        break;
                }
                if (!string.IsNullOrEmpty(triggername) && isActiveAndEnabled)
                {
                    // Clearing all four triggers first keeps a trigger set by an earlier change,
                    // and not yet consumed, from firing after the new one.
                    m_animator.ResetTrigger(m_AnimationTriggers.normalTrigger);
                    m_animator.ResetTrigger(m_AnimationTriggers.pressedTrigger);
                    m_animator.ResetTrigger(m_AnimationTriggers.highlightedTrigger);
                    m_animator.ResetTrigger(m_AnimationTriggers.disabledTrigger);
                    m_animator.SetTrigger(triggername);
                }
            }
        }

        /// <summary>
        /// The helpers below share one guard: the component is active, the animator exists and is
        /// initialised, and the subclass reports the parameter through its Has...State override.
        /// Here the animator is also stepped with zero time, so the new value takes effect now
        /// without advancing any animation.
        /// </summary>
        protected void SetAnimInitialised(bool active)
        {
            if (isActiveAndEnabled && m_animator != null && m_animator.isInitialized)
            {
                if (HasInitState())
                {
                    m_animator.SetBool(c_animInitialisedProperty, active);
                    m_animator.Update(0f);
                    m_animator.Update(0f);
                }
            }
        }

        protected void SetAnimHeld(bool active)
        {
            if (isActiveAndEnabled && m_animator != null && m_animator.isInitialized)
            {
                if (HasHeldState())
                {
                    m_animator.SetBool(c_animHeldProperty, active);
                }
            }
        }

        protected void SetAnimEnabled(bool active)
        {
            if (isActiveAndEnabled && m_animator != null && m_animator.isInitialized)
            {
                if (HasEnabledState())
                {
                    m_animator.SetBool(c_animEnabledProperty, active);
                }
            }
        }

        protected void SetAnimHighlight(bool active)
        {
            if (isActiveAndEnabled && m_animator != null && m_animator.isInitialized)
            {
                if (HasHighlightState())
                {
                    m_animator.SetBool(c_animHighlightProperty, active);
                }
            }
        }

        protected void TriggerAnimPressed()
        {
            if (isActiveAndEnabled && m_animator != null && m_animator.isInitialized)
            {
                if (HasPressedState())
                {
                    m_animator.SetTrigger(c_animPressedProperty);
                }
            }
        }
    }
}
