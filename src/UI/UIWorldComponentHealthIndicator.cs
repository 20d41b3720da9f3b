/*
 * Draws a world-space health indicator over one gameplay object and keeps it aligned to that
 * object's tilt and to the camera. LinkWorldObjectComponent binds the indicator to its game-design
 * component, hides both health bars, subscribes to damage and applies team and primary or
 * secondary colours. Update then decides each frame whether the indicator shows, from camera
 * visibility, level flow state and intro timeline. While visible it drives the nested helpers: the
 * health bar tween, low-health animation, emote fade and pulse, objective arrow and damage shake.
 * UnlinkWorldObjectComponent undoes the subscription and helper state before calling the base.
 */
using UnityEngine;

using Engine;
using Engine.UI;
using GameDesign;
using Gameplay;

namespace UI
{
    /// <summary>
    /// Visibility is applied by moving the canvas between the "Default" and "HiddenObjects" layers
    /// rather than by disabling objects, and the layer is written only when it changes.
    /// </summary>
    public class UiWorldComponentHealthIndicator : UIWorldComponent
    {
        [SerializeField]
        private Transform                                   m_rootTransform;
        [SerializeField]
        private GameObject                                  m_canvas;
        [SerializeField]
        private RectTransform                               m_directionIndicatorTransform;

        /// <summary>
        /// Result of casting the linked component; set in LinkWorldObjectComponent and cleared in
        /// UnlinkWorldObjectComponent, so Update and OnReceiveDamage rely on a link having
        /// happened.
        /// </summary>
        private GDOsdWorldComponentHealthIndicator          m_healthIndicatorComponent;
        /// <summary>
        /// Intro sequence entry whose per-element timelines decide when the indicator appears
        /// during the Intro state; it can be null, in which case the Intro state leaves visibility
        /// unchanged.
        /// </summary>
        private IntroSequencePropertiesEntry                m_introSequenceEntry;
        /// <summary>
        /// Cached cosine of m_maxOffsetAngle so Update can compare a dot product instead of
        /// computing an angle; with the default 45 degrees this is about 0.707.
        /// </summary>
        protected float                                     m_cosOfMaxOffsetAngle;
        /// <summary>
        /// Colour per team affiliation, indexed by the affiliation enum cast to int; filled on link
        /// and dropped on unlink.
        /// </summary>
        protected Color[]                                   m_teamColors;

        /// <summary>
        /// Camera forward on the ZX plane, built in Awake from the level's pan angle; its negation
        /// is the up hint for every camera-facing rotation.
        /// </summary>
        protected Vector3                                   m_cameraForward = Vector3.forward;
        /// <summary>
        /// Rotation for the objective arrow; reset to identity each visible frame and only replaced
        /// when an objective direction exists.
        /// </summary>
        protected Quaternion                                m_rotationObjectiveOffset = Quaternion.identity;
        /// <summary>
        /// Rotation shared by the health bar and emote group, so both face along the object's
        /// clamped up axis with the camera as their up reference.
        /// </summary>
        protected Quaternion                                m_rotationWithCameraOffset = Quaternion.identity;
        /// <summary>
        /// Last affiliation applied to the objective-coloured images, so Update recolours them only
        /// when the affiliation changes.
        /// </summary>
        protected GDContraptionObjectiveObject.ETeamAffiliation m_cachedObjectiveTeamAffiliation = GDContraptionObjectiveObject.ETeamAffiliation.eNone;
        /// <summary>
        /// The value -1 marks an unresolved layer index; LinkWorldObjectComponent looks each layer
        /// name up only while its index is still -1.
        /// </summary>
        protected int                                       m_defaultLayerIndex = -1;
        protected int                                       m_hiddenObjectsLayerIndex = -1;
        /// <summary>
        /// Layer last written to the canvas, so Update avoids assigning the same layer every frame.
        /// </summary>
        protected int                                       m_cachedLayerIndex = -1;
        protected EGameMode                                 m_cachedGameMode = EGameMode.Debug;

        [SerializeField]
        private float                                       m_maxOffsetAngle = 45.0f;
        [SerializeField]
        private HealthBarComponents                         m_healthBar = new HealthBarComponents();
        [SerializeField]
        private HealthBarComponents                         m_knockedBackHealthBar = new HealthBarComponents();
        [SerializeField]
        private LowHealthComponents                         m_lowHealthComponents = new LowHealthComponents();
        [SerializeField]
        private EmoteComponents                             m_emoteSpeakerGroup = new EmoteComponents();

        [SerializeField]
        private DamageShakeProperties                       m_damageShakeProperties = new DamageShakeProperties();

        [SerializeField]
        private UiImageArray                                m_objectiveColouredElements = new UiImageArray(0);
        [SerializeField]
        private UiImageArray                                m_primaryColouredElements = new UiImageArray(0);
        [SerializeField]
        private UiImageArray                                m_secondaryColouredElements = new UiImageArray(0);

        /// <summary>
        /// One logic instance serves both bar sets, so the tween state carries over when Update
        /// swaps the active set.
        /// </summary>
        private HealthBarLogic                              m_healthBarLogic = new HealthBarLogic();

        //
        // Delegates
        //
        public override void LinkWorldObjectComponent(GDOsdComponent component)
        {
            // Base linking runs first; the teardown in UnlinkWorldObjectComponent runs in the
            // opposite order, calling the base last.
            base.LinkWorldObjectComponent(component);

            // Awake and Update both branch on this cached mode.
            m_cachedGameMode = LevelLoadingContext.Instance().GameMode;

            // Worked example: 45 degrees gives Mathf.Cos(0.785) of about 0.707, the threshold
            // Update uses for the tilt clamp.
            m_cosOfMaxOffsetAngle = Mathf.Cos(m_maxOffsetAngle * Mathf.Deg2Rad);
            m_healthIndicatorComponent = component as GDOsdWorldComponentHealthIndicator;

            // The intro entry is looked up here and, in tutorial races, refreshed each frame in
            // Update before vehicle selection ends.
            IntroSequenceProperties osdProperties = GameAssetSystem.GetAsset<IntroSequenceProperties>();
            m_introSequenceEntry = osdProperties.GetCurrentIntroSequence();

            // LayerMask.NameToLayer returns -1 for an unknown name, so a missing layer keeps the
            // sentinel and is looked up again on the next link.
            if (m_defaultLayerIndex == -1)
                m_defaultLayerIndex = LayerMask.NameToLayer("Default");
            if (m_hiddenObjectsLayerIndex == -1)
                m_hiddenObjectsLayerIndex = LayerMask.NameToLayer("HiddenObjects");
            // The canvas starts on the hidden layer; Update moves it to the default layer only
            // once a frame finds it visible.
            if (m_canvas != null)
            {
                m_canvas.layer = m_hiddenObjectsLayerIndex;
                m_cachedLayerIndex = m_hiddenObjectsLayerIndex;
            }

            // Low Health
            if (m_lowHealthComponents != null)
            {
                // The low-health root is shown here, and Initialise resets its timer and sets the
                // animation progress to zero.
                m_lowHealthComponents.SetActive(true);
                m_lowHealthComponents.Initialise();
            }

            // HP
            m_healthBarLogic.ActiveComponents = m_healthBar;
            // Each set becomes active just long enough to be hidden, and setting null afterwards
            // leaves no set active; the first Update chooses one again.
            m_healthBarLogic.SetActive(false);
            m_healthBarLogic.ActiveComponents = m_knockedBackHealthBar;
            m_healthBarLogic.SetActive(false);
            m_healthBarLogic.ActiveComponents = null;

            m_damageShakeProperties.Initialise();
            // Damage events reach the shake player through OnReceiveDamage; Initialise above must
            // run first or TriggerShake does nothing.
            m_healthIndicatorComponent.OnReceiveDamageDelegate += OnReceiveDamage;

            // Team colour.
            int numTeamAffiliations = EnumUtils.Count<GDContraptionObjectiveObject.ETeamAffiliation>();
            // Only TeamA, TeamB and eNone are assigned; any other affiliation value would index a
            // default, fully transparent black entry.
            m_teamColors = new Color[numTeamAffiliations];
            TeamManager teams = TeamManager.Instance();
            m_teamColors[(int)GDContraptionObjectiveObject.ETeamAffiliation.eTeamA] = teams.GetTeam(TeamManager.TeamID.TeamA).GetColor();
            m_teamColors[(int)GDContraptionObjectiveObject.ETeamAffiliation.eTeamB] = teams.GetTeam(TeamManager.TeamID.TeamB).GetColor();
            m_teamColors[(int)GDContraptionObjectiveObject.ETeamAffiliation.eNone] = teams.GetNeutralColor();

            // Objective elements start in the neutral colour and the cache is reset, so Update
            // recolours them on the first differing affiliation.
            m_cachedObjectiveTeamAffiliation = GDContraptionObjectiveObject.ETeamAffiliation.eNone;
            int numObjectiveColouredElements = m_objectiveColouredElements.Length;
            if (numObjectiveColouredElements > 0)
            {
                Color objectiveColor = m_teamColors[(int)m_cachedObjectiveTeamAffiliation];
                for (int i = 0; i < numObjectiveColouredElements; ++i)
                {
                    // Only RGB comes from the team colour; each image keeps its own authored
                    // alpha, since the copied colour's alpha is overwritten per element.
                    objectiveColor.a = m_objectiveColouredElements[i].color.a;
                    m_objectiveColouredElements[i].color = objectiveColor;
                }
            }

            // Primary and secondary elements are coloured once at link time from the component,
            // with the same alpha-preserving copy.
            Color primaryColor = m_healthIndicatorComponent.GetIndicatorPrimaryColor();
            if (m_primaryColouredElements != null)
            {
                for (int i = 0, iMax = m_primaryColouredElements.Length; i < iMax; ++i)
                {
                    primaryColor.a = m_primaryColouredElements[i].color.a;
                    m_primaryColouredElements[i].color = primaryColor;
                }
            }

            Color secondaryColor = m_healthIndicatorComponent.GetIndicatorSecondaryColor();
            if (m_secondaryColouredElements != null)
            {
                for (int i = 0, iMax = m_secondaryColouredElements.Length; i < iMax; ++i)
                {
                    secondaryColor.a = m_secondaryColouredElements[i].color.a;
                    m_secondaryColouredElements[i].color = secondaryColor;
                }
            }
        }

        /// <summary>
        /// Undoes LinkWorldObjectComponent: hides the low-health and health bars, stops shakes,
        /// unsubscribes from damage and drops the team colours.
        /// </summary>
        public override void UnlinkWorldObjectComponent()
        {
            // Low Health
            if (m_lowHealthComponents != null)
            {
                // Shutdown resets the low-health timer and sets animation progress back to zero
                // after the root is scaled away.
                m_lowHealthComponents.SetActive(false);
                m_lowHealthComponents.Shutdown();
            }

            // HP
            m_healthBarLogic.ActiveComponents = m_healthBar;
            // Same hide sequence as on link, leaving no active bar set.
            m_healthBarLogic.SetActive(false);
            m_healthBarLogic.ActiveComponents = m_knockedBackHealthBar;
            m_healthBarLogic.SetActive(false);
            m_healthBarLogic.ActiveComponents = null;

            if (m_healthIndicatorComponent != null)
            {
                // Nulling the shake player makes later Update and TriggerShake calls do nothing
                // until the next Initialise.
                m_damageShakeProperties.Shutdown();
                m_healthIndicatorComponent.OnReceiveDamageDelegate -= OnReceiveDamage;
                m_healthIndicatorComponent = null;
            }

            m_teamColors = null;

            // The base call comes last so that this class's teardown runs while the base link
            // still exists.
            base.UnlinkWorldObjectComponent();
        }

        //
        // MonoBehaviour
        //

        public void Awake()
        {
            // Pan angle stays 0 when the level has no camera properties or the chosen camera
            // section is missing.
            float panAngle = 0.0f;
            LevelProperties levelProperties = LevelManager.Instance().GetCurrentLevelProperties() as LevelProperties;
            CameraPropertiesLevelSpecific cameraProperties = levelProperties != null ? levelProperties.CameraProperties : null;
            if (cameraProperties != null)
            {
                // Elimination levels read the pan angle from their playing camera; every other
                // mode uses the top-down camera.
                if (m_cachedGameMode == EGameMode.Elimination)
                {
                    EliminationPlayingCameraPropertiesLevelSpecific eliminationPlayingCameraProperties = cameraProperties.EliminationPlaying;
                    if (eliminationPlayingCameraProperties != null)
                    {
                        panAngle = eliminationPlayingCameraProperties.PanAngle;
                    }
                }
                else
                {
                    TopDownCameraPropertiesLevelSpecific topDownCameraProperties = cameraProperties.TopDown;
                    if (topDownCameraProperties != null)
                    {
                        panAngle = topDownCameraProperties.PanAngle;
                    }
                }
            }

            // m_cameraForward defaults to Vector3.forward until this runs; its negation is the up
            // hint in Update's LookRotation calls.
            m_cameraForward = VectorUtils.CreateUnitVectorInZXPlane(panAngle);
        }

        /// <summary>
        /// Runs only while a component is linked, choosing a layer each frame: hidden unless every
        /// visibility check passes, then updating all visual helpers.
        /// </summary>
        public void Update()
        {
            if (m_component != null)
            {
                // Hidden is the default, so any frame that fails a check below leaves the canvas
                // on the hidden layer.
                int layerIndex = m_hiddenObjectsLayerIndex;

                GDOsdWorldComponent worldComponent = m_component as GDOsdWorldComponent;
                // Components that are not GDOsdWorldComponent are treated as visible to the game
                // camera.
                bool visibleToGameCamera = worldComponent != null ? worldComponent.VisibleToGameCamera : true;
                bool visible = false;
                if (visibleToGameCamera)
                {
                    // The component's own visibility is combined with the level flow state checks
                    // below.
                    visible = m_healthIndicatorComponent.IsVisible();

                    LevelFlow levelFlow = LevelFlow.Instance();
                    if (levelFlow != null)
                    {
                        // Only states strictly between VehicleSelection and Finishing can show the
                        // indicator, and Intro additionally consults the intro timeline.
                        ELevelFlowState state = levelFlow.CurrentState;
                        // The comparisons rely on the order of ELevelFlowState values: everything
                        // up to VehicleSelection hides the indicator, as does everything from
                        // Finishing on.
                        if (state <= ELevelFlowState.VehicleSelection)
                        {
                            visible = false;

                            // Single player tutorial hack. Pick up first objective time in the OSD.
                            if (m_cachedGameMode == EGameMode.TutorialRace)
                            {
                                // Refreshing the entry each frame here lets the tutorial pick up
                                // the intro sequence that is current when the Intro state begins.
                                IntroSequenceProperties osdProperties = GameAssetSystem.GetAsset<IntroSequenceProperties>();
                                m_introSequenceEntry = osdProperties.GetCurrentIntroSequence();
                            }
                        }
                        else if (state == ELevelFlowState.Intro)
                        {
                            if (m_introSequenceEntry != null)
                            {
                                float stateTime = (float)levelFlow.CurrentStateTime;

                                // The local lead player's object uses the local timeline; all
                                // others use the non-local one.
                                StartSequenceOsdElement indicatorTimesElement = m_introSequenceEntry.NonLocalPlayerIndicatorsTimes;
                                if (m_component.Object != null && m_component.Object.Context.Owner != null && m_component.Object.Context.Owner.Persona != null && m_component.Object.Context.Owner.Persona.IsLocalLead)
                                {
                                    indicatorTimesElement = m_introSequenceEntry.LocalPlayerIndicatorsTimes;
                                }

                                // The timeline reports an int state for the seconds spent in
                                // Intro, which is cast to the OSD element enum.
                                int correctStateAtTime = indicatorTimesElement.GetStateAtTime(stateTime);
                                EStartSequenceOsdElement osdState = (EStartSequenceOsdElement)correctStateAtTime;

                                // This relies on the order of EStartSequenceOsdElement values: the
                                // indicator appears once the intro timeline reaches Visible or
                                // any later element.
                                bool objectiveOrHealthBarVisible = osdState >= EStartSequenceOsdElement.Visible;

                                visible = visible && objectiveOrHealthBarVisible;
                            }
                        }
                        else if (state >= ELevelFlowState.Finishing)
                        {
                            visible = false;
                        }
                    }
                }

                // Everything below runs only on visible frames; hidden frames leave the bars,
                // arrow and emotes as last set.
                if (visible)
                {
                    layerIndex = m_defaultLayerIndex;

                    // Set only when the arrow transform exists, the component asks for it and the
                    // objective direction is non-zero.
                    bool actuallyShowObjectiveIndicator = false;

                    if (m_rootTransform != null)
                    {
                        Vector3 position = m_healthIndicatorComponent.GetCurrentPosition();
                        // The root follows the component's current position each frame, written as
                        // a local position.
                        m_rootTransform.localPosition = position;
                    }

                    // Work out the alignment.
                    Transform objTransform = m_healthIndicatorComponent.GetCurrentTransform();
                    // Reset each frame so a frame without an objective direction does not reuse a
                    // stale arrow rotation.
                    m_rotationObjectiveOffset = Quaternion.identity;

                    Vector3 direction = objTransform.up;
                    // remove the 'upside down' part of the vector since it doesn't matter for rotation. If we
                    // don't do this, the health bar will 'snap' once inverted. We can be sure that the original
                    // vector does not include the negative y scale because the root object component transform
                    // is where the y-scaling is factored out.
                    if (direction.y < 0.0f)
                    {
                        direction.y = -direction.y;
                    }

                    // Because y is now non-negative, this is the cosine of the tilt from vertical
                    // (for a unit up vector), between 0 and 1.
                    float cos = Vector3.Dot(direction, Vector3.up);

                    // if it will produce extreme angle for offset, then we don't
                    // do the offset at all.
                    if (!(cos > m_cosOfMaxOffsetAngle || cos < -m_cosOfMaxOffsetAngle))
                    {
                        // the lowest angle between the two vectors is achieved by taking this cross
                        Vector3 cross = Vector3.Cross(Vector3.up, direction);

                        // Construct the quaternion and rotate up vector by it to mimic a construct tilted by the max offset angle
                        Quaternion offsetRotation = Quaternion.AngleAxis(m_maxOffsetAngle, cross);
                        // Worked example: a 60 degree tilt gives cos 0.5, which is not above
                        // 0.707, so direction becomes up turned by exactly 45 degrees about the
                        // axis perpendicular to up and the object's up; cross is non-zero here
                        // because a vertical direction would give cos 1 and skip this branch.
                        direction = offsetRotation * Vector3.up;
                    }

                    // The bars look along the negated clamped up axis, with the negated camera
                    // forward as their up hint.
                    m_rotationWithCameraOffset = Quaternion.LookRotation(-direction, -m_cameraForward);

                    // Both the arrow transform and the component's request are required; otherwise
                    // the arrow is scaled to zero below.
                    if (m_directionIndicatorTransform != null && m_healthIndicatorComponent.ShouldShowObjectiveIndicator())
                    {
                        Vector3 objectiveDirectionVector = m_healthIndicatorComponent.GetObjectiveDirection();
                        // A zero objective direction leaves the arrow hidden, avoiding a rotation
                        // built from a zero vector.
                        if (objectiveDirectionVector.magnitude > 0.0f)
                        {
                            actuallyShowObjectiveIndicator = true;

                            Vector3 arrowDirection = new Vector3(0, 0, 1);
                            // Only the yaw of the rotation from +Z to the objective direction is
                            // kept; the direction is then rebuilt from that yaw alone, so pitch in
                            // the objective vector does not tilt the arrow.
                            Quaternion tempRot = Quaternion.FromToRotation(arrowDirection, objectiveDirectionVector);
                            float yawForObjective = tempRot.eulerAngles.y;

                            Vector3 objectiveDirection = VectorUtils.CreateUnitVectorInZXPlane(yawForObjective);

                            // Rotate to face the objective.
                            m_rotationObjectiveOffset = Quaternion.LookRotation(-direction, objectiveDirection);
                        }
                    }

                    // The shake advances only on visible frames, so shakes pause while the
                    // indicator is hidden.
                    m_damageShakeProperties.Update();

                    bool objectiveIndicatorShowing = false;
                    if (actuallyShowObjectiveIndicator)
                    {
                        objectiveIndicatorShowing = true;

                        m_directionIndicatorTransform.rotation = m_rotationObjectiveOffset;

                        // Team colour the indicator
                        GDContraptionObjectiveObject.ETeamAffiliation teamAffiliation = m_healthIndicatorComponent.GetObjectiveTeamAffiliation();
                        // Recolouring happens only when the affiliation changes; the cache was
                        // reset to eNone on link.
                        if (teamAffiliation != m_cachedObjectiveTeamAffiliation)
                        {
                            m_cachedObjectiveTeamAffiliation = teamAffiliation;
                            int numObjectiveColouredElements = m_objectiveColouredElements.Length;
                            if (numObjectiveColouredElements > 0)
                            {
                                // Indexing relies on the affiliation value fitting the array sized
                                // by EnumUtils.Count.
                                Color objectiveColor = m_teamColors[(int)teamAffiliation];
                                for (int i = 0; i < numObjectiveColouredElements; ++i)
                                {
                                    objectiveColor.a = m_objectiveColouredElements[i].color.a;
                                    m_objectiveColouredElements[i].color = objectiveColor;
                                }
                            }
                        }
                    }
                    if (m_directionIndicatorTransform != null)
                    {
                        // The arrow is hidden by zero scale rather than deactivation, matching how
                        // the bars and low-health root are hidden.
                        m_directionIndicatorTransform.localScale = objectiveIndicatorShowing ? Vector3.one : Vector3.zero;
                    }

                    // Health Logic.
                    if (m_healthBar != null)
                    {
                        // Toggle between healthbars.
                        if (m_healthIndicatorComponent.ShowHealthHighlight())
                        {
                            // Assigning a different set scales the previous set's root to zero, so
                            // only the chosen bar set stays visible.
                            m_healthBarLogic.ActiveComponents = m_healthBar;
                        }
                        else
                        {
                            m_healthBarLogic.ActiveComponents = m_knockedBackHealthBar;
                        }

                        // SetActive shows or hides only the set chosen above; the health values
                        // are fed in only while it is shown.
                        bool showHealthBar = m_healthIndicatorComponent.ShowHealthBar();
                        m_healthBarLogic.SetActive(showHealthBar);
                        if (showHealthBar)
                        {
                            // Shares the camera-facing rotation with the emote group.
                            m_healthBarLogic.SetRotation(m_rotationWithCameraOffset);

                            float healthRemaining = m_healthIndicatorComponent.GetHealthRemaining();
                            m_healthBarLogic.UpdateHealthRemaining(healthRemaining);
                        }
                    }

                    // Low Health
                    if (m_lowHealthComponents != null)
                    {
                        // True keeps the low-health animation cycling; false resets its progress
                        // to zero.
                        m_lowHealthComponents.UpdateAnimstate(m_healthIndicatorComponent.ShowLowHealthWarning());
                    }

                    // Emote icon
                    if (m_emoteSpeakerGroup != null)
                    {
                        // Fade follows whether emotes are playing; the pulse and rotation update
                        // every visible frame regardless.
                        bool emotesPlaying = m_healthIndicatorComponent.GetEmotesPlaying();
                        m_emoteSpeakerGroup.UpdateEmoteComponents(emotesPlaying);
                        m_emoteSpeakerGroup.UpdateRotation(m_rotationWithCameraOffset);
                    }
                }

                // Comparing against the cached layer means the canvas layer is written only on a
                // change between hidden and default.
                if (m_canvas != null && m_cachedLayerIndex != layerIndex)
                {
                    m_canvas.layer = layerIndex;
                    m_cachedLayerIndex = layerIndex;
                }
            }
        }

        /// <summary>
        /// Subscribed in LinkWorldObjectComponent; the damage amount's sign is ignored by
        /// TriggerShake.
        /// </summary>
        private void OnReceiveDamage(float hpDelta)
        {
            m_damageShakeProperties.TriggerShake(hpDelta);
        }

        /// <summary>
        /// Drives whichever HealthBarComponents set is active: the health image fills straight away
        /// while a trailing damage image waits, then tweens toward it.
        /// </summary>
        private class HealthBarLogic
        {
            /// <summary>
            /// May be null; every method checks it and does nothing without a set.
            /// </summary>
            private HealthBarComponents     m_activeComponents;
            private EAnimState              m_animState;
            /// <summary>
            /// Seconds spent in the Waiting state, compared with the active set's DamageDelay.
            /// </summary>
            private float                   m_animTimer;
            /// <summary>
            /// Trailing value shown by the damage image; it starts at 1 and moves toward the latest
            /// health through the state machine.
            /// </summary>
            private float                   m_currentDamageTween = 1.0f;

            /// <summary>
            /// Swapping sets scales the old set's root to zero but leaves the new one's scale to a
            /// later SetActive call.
            /// </summary>
            public HealthBarComponents ActiveComponents
            {
                get
                {
                    return m_activeComponents;
                }
                set
                {
                    // Assigning the same set again does nothing, so Update can reassign it every
                    // frame without hiding it.
                    if (m_activeComponents != value)
                    {
                        if (m_activeComponents != null && m_activeComponents.RootTransform != null)
                        {
                            m_activeComponents.RootTransform.localScale = Vector3.zero;
                        }
                        m_activeComponents = value;
                    }
                }
            }

            /// <summary>
            /// Shows the active set at full scale or hides it at zero scale; a null set or missing
            /// root is ignored.
            /// </summary>
            public void SetActive(bool active)
            {
                if (m_activeComponents != null && m_activeComponents.RootTransform != null)
                {
                    m_activeComponents.RootTransform.localScale = active ? Vector3.one : Vector3.zero;
                }
            }

            public void SetRotation(Quaternion rotation)
            {
                if (m_activeComponents != null && m_activeComponents.RootTransform != null)
                {
                    m_activeComponents.RootTransform.rotation = rotation;
                }
            }

            // To simulate the health bar for this particular contraption, we do the following:
            // a) If we are damaged, play a damage delay then tween to our damage
            // b) If we are healed, show full health straight away then tween to the health
            public void UpdateHealthRemaining(float healthRemaining)
            {
                // The tween state is shared across both bar sets, so the delay and speed of
                // whichever set is active at the time apply.
                if (m_activeComponents != null)
                {
                    switch (m_animState)
                    {
                        // Any difference between the trailing value and health starts the delay; a
                        // change back during Waiting returns to Static.
                        case EAnimState.Static:
                            {
                                if (m_currentDamageTween != healthRemaining)
                                {
                                    m_animState = EAnimState.Waiting;
                                    m_animTimer = 0.0f;
                                }
                            }
                            break;
                        // Worked example: with DamageDelay 0.25 and 60 fps frames of about 0.0167
                        // s, roughly 15 frames pass before Animating begins.
                        case EAnimState.Waiting:
                            {
                                if (m_currentDamageTween == healthRemaining)
                                {
                                    m_animState = EAnimState.Static;
                                    m_animTimer = 0.0f;
                                }
                                else
                                {
                                    m_animTimer += Time.deltaTime;
                                    if (m_animTimer >= m_activeComponents.DamageDelay)
                                    {
                                        m_animState = EAnimState.Animating;
                                        m_animTimer = 0.0f;
                                    }
                                }
                            }
                            break;
                        case EAnimState.Animating:
                            {
                                // Recorded before the tween, so the check below knows whether the
                                // trailing value started above the health.
                                bool isDamageStart = m_currentDamageTween > healthRemaining;
                                // The trailing value moves toward health at the set's DamageSpeed,
                                // scaled by frame time.
                                m_currentDamageTween = Tween.FramerateCompensatedTween(m_currentDamageTween, healthRemaining, m_activeComponents.DamageSpeed, Time.deltaTime);
                                // When damage has been fully reached or passed, the value is
                                // snapped exactly to health so it cannot overshoot; the snap test
                                // only applies when the trailing value started above health.
                                if (isDamageStart && m_currentDamageTween <= healthRemaining)
                                {
                                    m_currentDamageTween = healthRemaining;
                                    m_animState = EAnimState.Static;
                                    m_animTimer = 0.0f;
                                }
                            }
                            break;
                    }
                    if (m_activeComponents.HealthBarImage != null)
                    {
                        // Worked example: with the default MaxHealthFillTween of 0.25, a health
                        // value of 0.5 fills 0.125 of the image.
                        m_activeComponents.HealthBarImage.fillAmount = healthRemaining * m_activeComponents.MaxHealthFillTween;
                    }
                    if (m_activeComponents.DamageBarImage != null)
                    {
                        // The damage image uses the trailing value with the same scaling, so it
                        // shows the lost portion behind the health image.
                        m_activeComponents.DamageBarImage.fillAmount = m_currentDamageTween * m_activeComponents.MaxHealthFillTween;
                    }
                }
            }

            /// <summary>
            /// Static: values agree. Waiting: counting the delay. Animating: the trailing value is
            /// tweening toward health.
            /// </summary>
            private enum EAnimState : int
            {
                Static = 0,
                Waiting = 1,
                Animating = 2,
            }
        }

        /// <summary>
        /// Inspector-authored images and timings for one bar set; read through getters only.
        /// </summary>
        [System.Serializable]
        private class HealthBarComponents
        {
            [SerializeField]
            private RectTransform           m_rootTransform;
            [SerializeField]
            private UiImage                 m_healthBarImage;
            [SerializeField]
            private UiImage                 m_damageBarImage;
            [SerializeField]
            private float                   m_maxHealthFillTween = 0.25f; // The bar group is split into two segments to accommodate the gaps that appear when knocked back
            /// <summary>
            /// Seconds the trailing damage image holds before it starts tweening.
            /// </summary>
            [SerializeField]
            private float                   m_damageDelay = 0.25f;
            /// <summary>
            /// Rate passed to the framerate-compensated tween for the trailing damage image.
            /// </summary>
            [SerializeField]
            private float                   m_damageSpeed = 3.0f;

            public RectTransform RootTransform
            {
                get { return m_rootTransform; }
            }

            public UiImage HealthBarImage
            {
                get { return m_healthBarImage; }
            }

            public UiImage DamageBarImage
            {
                get { return m_damageBarImage; }
            }

            public float MaxHealthFillTween
            {
                get { return m_maxHealthFillTween; }
            }

            public float DamageDelay
            {
                get { return m_damageDelay; }
            }

            public float DamageSpeed
            {
                get { return m_damageSpeed; }
            }
        }

        /// <summary>
        /// Loops a progress value from 0 to 1 over m_animDuration on an animator behaviour while
        /// the low-health warning is active.
        /// </summary>
        [System.Serializable]
        private class LowHealthComponents
        {
            [SerializeField]
            private Transform                               m_rootTransform;
            [SerializeField]
            private Animator                                m_animator;

            // Aesthetics.
            [SerializeField]
            private float                                   m_animDuration = 3.0f;

            /// <summary>
            /// Seconds into the current loop, wrapped so it stays below m_animDuration.
            /// </summary>
            private float                                   m_animTimer;
            /// <summary>
            /// Looked up lazily from the animator and cached once found.
            /// </summary>
            private GDAnimationBehaviourProgressBar         m_animationBehaviour;

            public void SetActive(bool active)
            {
                if (m_rootTransform != null)
                {
                    m_rootTransform.localScale = active ? Vector3.one : Vector3.zero;
                }
            }

            /// <summary>
            /// Progress drops to zero at link time so the warning does not start part way through a
            /// loop.
            /// </summary>
            public void Initialise()
            {
                m_animTimer = 0.0f;
                UpdateAnimstate(false);
            }

            public void Shutdown()
            {
                m_animTimer = 0.0f;
                UpdateAnimstate(false);
            }

            /// <summary>
            /// Worked example: duration 3, timer 2.9, frame 0.2 s gives 3.1, wrapped to 0.1, so
            /// progress is about 0.033; with false the timer and progress return to 0.
            /// </summary>
            public void UpdateAnimstate(bool animating)
            {
                // The lookup repeats each call until the behaviour is found, and nothing is driven
                // without it.
                if (m_animationBehaviour == null && m_animator != null)
                {
                    m_animationBehaviour = m_animator.GetBehaviour<GDAnimationBehaviourProgressBar>();
                }

                if (m_animationBehaviour != null)
                {
                    if (animating)
                    {
                        m_animTimer += Time.deltaTime;

                        // The duration check keeps a zero or negative duration from looping
                        // forever; the loop also absorbs a frame longer than a whole cycle.
                        while (m_animDuration > 0.0f && m_animTimer >= m_animDuration)
                        {
                            m_animTimer -= m_animDuration;
                        }
                    }
                    else
                    {
                        m_animTimer = 0.0f;
                    }

                    // With a non-positive duration progress stays 0; otherwise it is clamped to
                    // the 0 to 1 range.
                    float progress = 0.0f;
                    if (m_animDuration > 0.0f)
                    {
                        progress = GenericUtils.Clamp(m_animTimer / m_animDuration, 0.0f, 1.0f);
                    }
                    m_animationBehaviour.Progress = progress;
                }
            }
        }

        /// <summary>
        /// Fades two emote images in and out with a sine ease and pulses their shared scale
        /// element.
        /// </summary>
        [System.Serializable]
        private class EmoteComponents
        {
            private enum EFadeState
            {
                Off,
                FadingOn,
                On,
                FadingOff
            }

            [SerializeField]
            private RectTransform                   m_scaleElement;
            [SerializeField]
            private UiImage                         m_leftComponent;
            [SerializeField]
            private UiImage                         m_rightComponent;

            [SerializeField]
            private float                           m_fadeDuration = 0.45f;
            [SerializeField]
            private float                           m_maxFade = 1.0f;

            [SerializeField]
            private float                           m_pulseDuration = 0.3f;
            [SerializeField]
            private float                           m_scaleMidpoint = 1.0f;
            [SerializeField]
            private float                           m_scaleDelta = 0.2f;

            /// <summary>
            /// Starts Off, so the images start transparent once fading runs.
            /// </summary>
            private EFadeState                      m_fadeState = EFadeState.Off;
            private float                           m_pulseTimer;
            private float                           m_fadeTimer;

            /// <summary>
            /// Fade runs before pulse each frame; the pulse keeps running whether or not emotes are
            /// playing.
            /// </summary>
            public void UpdateEmoteComponents(bool emotesPlaying)
            {
                UpdateFadeState(emotesPlaying);
                UpdatePulseAnim();
            }

            public void UpdateRotation(Quaternion rotation)
            {
                if (m_scaleElement != null)
                {
                    m_scaleElement.rotation = rotation;
                }
            }

            /// <summary>
            /// State machine with sine easing; a change of input mid-fade reverses direction from
            /// the current point instead of restarting.
            /// </summary>
            private void UpdateFadeState(bool emotesPlaying)
            {
                // With a non-positive duration the method returns before touching the images,
                // leaving their alpha as authored.
                if (m_fadeDuration <= 0.0f)
                {
                    return;
                }

                float fade = 0.0f;

                switch (m_fadeState)
                {
                    case EFadeState.Off:
                    {
                        fade = 0.0f;

                        if (emotesPlaying)
                        {
                            m_fadeState = EFadeState.FadingOn;
                            m_fadeTimer = 0f;
                        }
                    }
                    break;
                    case EFadeState.On:
                    {
                        fade = 1.0f;

                        if (!emotesPlaying)
                        {
                            m_fadeState = EFadeState.FadingOff;
                            m_fadeTimer = 0.0f;
                        }
                    }
                    break;
                    case EFadeState.FadingOn:
                    {
                        if (!emotesPlaying)
                        {
                            m_fadeState = EFadeState.FadingOff;
                            // Mirroring the timer keeps the fade level continuous: 0.1 s into a
                            // 0.45 s fade-in becomes 0.35 s into the fade-out, and both give
                            // sin(0.222 * pi / 2) times m_maxFade.
                            m_fadeTimer = m_fadeDuration - m_fadeTimer;
                        }
                        else
                        {
                            m_fadeTimer += Time.deltaTime;
                            float alpha = GenericUtils.Clamp(m_fadeTimer / m_fadeDuration, 0.0f, 1.0f);
                            // Sine easing rises quickly at first and levels off at m_maxFade when
                            // the timer reaches the duration.
                            fade = Mathf.Sin(alpha * Mathf.PI * 0.5f) * m_maxFade;
                            if (alpha >= 1.0f)
                            {
                                m_fadeState = EFadeState.On;
                                m_fadeTimer = 0.0f;
                            }
                        }
                    }
                    break;
                    case EFadeState.FadingOff:
                    {
                        if (emotesPlaying)
                        {
                            m_fadeState = EFadeState.FadingOn;
                            // Same mirroring as above, so a fade-out interrupted part way resumes
                            // the fade-in from the matching level.
                            m_fadeTimer = m_fadeDuration - m_fadeTimer;
                        }
                        else
                        {
                            m_fadeTimer += Time.deltaTime;
                            float alpha = GenericUtils.Clamp(m_fadeTimer / m_fadeDuration, 0.0f, 1.0f);
                            // The mirrored ease falls from m_maxFade to 0 over the fade duration.
                            fade = Mathf.Sin((1-alpha) * Mathf.PI * 0.5f) * m_maxFade;
                            if (alpha >= 1.0f)
                            {
                                m_fadeState = EFadeState.Off;
                                m_fadeTimer = 0.0f;
                            }
                        }
                    }
                    break;
                }

                // Only alpha is replaced, so each image keeps its authored RGB.
                if (m_leftComponent != null)
                {
                    Color color = m_leftComponent.color;
                    color.a = fade;
                    m_leftComponent.color = color;
                }
                if (m_rightComponent != null)
                {
                    Color color = m_rightComponent.color;
                    color.a = fade;
                    m_rightComponent.color = color;
                }
            }

            /// <summary>
            /// Scale rises from m_scaleMidpoint to midpoint plus m_scaleDelta and back once per
            /// period; with defaults it peaks at 1.2 after 0.15 s of a 0.3 s pulse.
            /// </summary>
            private void UpdatePulseAnim()
            {
                // A non-positive duration would divide by zero and make the wrap loop endless, so
                // the pulse is skipped.
                if (m_pulseDuration <= 0.0f || m_scaleElement == null)
                {
                    return;
                }

                m_pulseTimer += Time.deltaTime;

                // The loop subtracts whole periods, so a long frame still lands inside the current
                // period.
                while (m_pulseTimer > m_pulseDuration)
                {
                    m_pulseTimer -= m_pulseDuration;
                }

                float alpha = m_pulseTimer / m_pulseDuration;
                // sin(pi * alpha) is 0 at both ends of the period, so the scale returns to the
                // midpoint each cycle.
                float scale = m_scaleMidpoint + (Mathf.Sin((Mathf.PI * alpha)) * m_scaleDelta);
                m_scaleElement.localScale = new Vector3(scale, scale, scale);
            }
        }

        /// <summary>
        /// Bands are indexed by their int values in TriggerShake, which scans from High down to
        /// Low.
        /// </summary>
        public enum EDamageBand
        {
            Low,
            Medium,
            High
        }

        /// <summary>
        /// Shake settings for one damage band, chosen by the size of the damage taken.
        /// </summary>
        [System.Serializable]
        public class DamageShakePropertiesBand
        {
            [SerializeField]
            private UiShakeGenerator            m_onDamageShakeAsset;
            /// <summary>
            /// Smallest absolute damage that selects this band; read through StartingoRange.
            /// </summary>
            [SerializeField]
            private float                       m_startingRange;
            [SerializeField]
            private float                       m_delay;
            [SerializeField]
            private float                       m_amplitude = 1.0f;
            [SerializeField]
            private float                       m_playSpeed = 1.0f;

            public UiShakeGenerator Asset
            {
                get { return m_onDamageShakeAsset; }
            }

            public float StartingoRange
            {
                get { return m_startingRange; }
            }

            public float Amplitude
            {
                get { return m_amplitude; }
            }

            public float Delay
			{
				get { return m_delay; }
			}
				
            public float PlaySpeed
            {
                get { return m_playSpeed; }
            }
        }

        /// <summary>
        /// Per-band table keyed by EDamageBand; TriggerShake indexes it with the band as an int.
        /// </summary>
        [System.Serializable]
        public class DamageShakePropertyBands : EnumeratedProperties<EDamageBand, DamageShakePropertiesBand>
        {
        }

        /// <summary>
        /// Owns the shake player that offsets the listed rect transforms when damage is taken; it
        /// exists only between Initialise and Shutdown.
        /// </summary>
        [System.Serializable]
        private class DamageShakeProperties
        {
            //
            // Members
            //

            [SerializeField]
            private DamageShakePropertyBands    m_propertyBands = new DamageShakePropertyBands();

            /// <summary>
            /// Each listed element's anchored position is overwritten every visible frame with the
            /// shake offset.
            /// </summary>
            [SerializeField]
            private RectTransformExtendedArray  m_elements = new RectTransformExtendedArray(2);

            /// <summary>
            /// Null before Initialise and after Shutdown; Update and TriggerShake do nothing while
            /// it is null.
            /// </summary>
            private UiShakePlayer               m_shakePlayer;

            /// <summary>
            /// A fresh player is created on every link, so shakes from a previous link are not
            /// carried over.
            /// </summary>
            public void Initialise()
            {
                const int k_defaultBufferSize = 10;
                m_shakePlayer = new UiShakePlayer(k_defaultBufferSize);
            }

            public void Shutdown()
            {
                m_shakePlayer = null;
            }

            /// <summary>
            /// Runs from the owner's Update only on visible frames, advancing the player once and
            /// then applying its offset to each element.
            /// </summary>
            public void Update()
            {
                if (m_shakePlayer != null)
                {
                    m_shakePlayer.Update();
                    
                    for (int i = 0, iMax = m_elements.Length; i < iMax; ++i)
                    {
                        RectTransform element = m_elements[i];

                        // Create the values which we will accumilate our delta into
                        Vector2 delta = Vector2.zero;

                        // Each element starts from a zero delta, so the result is the shake offset
                        // alone, not added to an earlier position.
                        m_shakePlayer.Apply(ref delta);

                        element.anchoredPosition = delta;
                    }
                }
            }

            /// <summary>
            /// Picks the highest band whose threshold the absolute damage reaches and plays that
            /// band's shake asset.
            /// </summary>
            public void TriggerShake(float deltaHp)
            {
                if (m_shakePlayer != null)
                {
                    // Damage and healing deltas are handled alike by magnitude.
                    if (deltaHp < 0.0f)
                    {
                        deltaHp = -deltaHp;
                    }

                    int setupIndex;
                    // Worked example: thresholds Low 0, Medium 10, High 30 and a delta of -15 give
                    // 15, which fails High and matches Medium, so index 1 is played.
                    for (setupIndex = (int)EDamageBand.High; setupIndex >= 0; --setupIndex)
                    {
                        if (deltaHp >= m_propertyBands[setupIndex].StartingoRange)
                        {
                            break;
                        }
                    }
                    // If no threshold is reached the loop ends at -1 and no shake plays.
                    if (setupIndex >= 0)
                    {
                        DamageShakePropertiesBand setupProps = m_propertyBands[setupIndex];
                        // A band without an asset plays nothing, so a band can be left empty to
                        // suppress shakes in its range.
                        if (setupProps.Asset != null)
                        {
                            m_shakePlayer.Play(setupProps.Asset, setupProps.Amplitude, setupProps.Delay, setupProps.PlaySpeed);
                        }
                    }
                }
            }
        }
    }
}
