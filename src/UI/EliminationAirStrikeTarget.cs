/*
 * Runs one player's on-screen air-strike reticle as a per-frame state machine. Initialise binds a
 * targeting controller and caches the persona, game camera, canvas size and elimination game-mode
 * properties, which later updates rely on. After that, _Update advances the targeting state and
 * writes the state, tween and duration back to the controller. It also moves the reticle from
 * stick input, spherecasts from the reticle into the scene to pick a vehicle, and scales the
 * reticle by focus distance. Firing while locked on spawns a missile through a design action and
 * then tracks the target; a missile-destroyed notification or the vehicle going inactive sends it
 * to cooldown, and Shutdown or losing targeting resets it to idle.
 */
using UnityEngine;
using GameDesign;

    namespace UI
{
    public class EliminationAirStrikeTarget : Engine.UI.UiControl
    {
        /// <summary>
        /// The value order matters only for readers of the controller's TargetingState; transitions
        /// are made explicitly in _Update and ChangeState.
        /// </summary>
        public enum ETargetingState
        {
            eIdle,
            eActivating,
            eSeekingTarget,
            eLockingOn,
            eLockedOn,
            eTargetingVehicle,
            eCooldown,
        }

        [SerializeField]
        private UnityEngine.RectTransform m_rootTransform;
        [SerializeField]
        private Engine.UI.UiImage m_buttonPrompt;
        [SerializeField]
        private Engine.UI.UiText m_buttonText;
        [SerializeField]
        private float m_movementSpeed = 5.0f;
        [SerializeField]
        private LockonAnimationProperties m_lockonAnimation;
        [SerializeField]
        private ScaleProperties m_scaleProperties = new ScaleProperties();
        [SerializeField]
        private Engine.UI.UiImageArray m_colouredElements;
        private GameDesign.GDOsdEliminationTargetController m_targetController;

        /// <summary>
        /// Read in Initialise from the controller object's owner; used for the colour, the button
        /// prompt and the input-change checks.
        /// </summary>
        private Player.Persona m_cachedPersona;
        /// <summary>
        /// Stick input filled in by the controller each update and scaled into canvas units per
        /// second.
        /// </summary>
        private Vector2 m_positionDelta = new Vector2();
        /// <summary>
        /// Half of the reticle rect's size, used to keep the whole icon inside the canvas when
        /// clamping.
        /// </summary>
        private Vector2 m_iconDimensions = new Vector2();
        /// <summary>
        /// Full canvas size in canvas units; the reticle's local position is measured from the
        /// canvas centre, so usable positions run from minus half to plus half of this.
        /// </summary>
        private Vector2 m_screenBounds = new Vector2();
        /// <summary>
        /// Camera-to-subject distance that drives the reticle scale: the hit distance of the
        /// current vehicle, or the distance to the level's camera focus when nothing is targeted.
        /// </summary>
        private float m_focusDistance;

        private float m_currentScale = 1.0f;
        private Engine.IRenderCamera m_gameCamera;
        private readonly int c_vehiclesLayerMask = (int)GDConstants.VehiclesCollisionMask;
        private const int c_maxRaycastHits = 5;
        /// <summary>
        /// Reused buffer for the spherecast, so at most five hits are considered per update.
        /// </summary>
        private RaycastHit[] m_raycastHits = new RaycastHit[c_maxRaycastHits];
        /// <summary>
        /// Single reused record of the vehicle being tracked; a null collider means no target,
        /// whatever VehicleObject still holds.
        /// </summary>
        private AirStrikeTarget m_currentTarget = new AirStrikeTarget();
        private LockonAnimationLogic m_animLogic = new LockonAnimationLogic();
        private Gameplay.GameModeEliminationProperties m_eliminationProperties;
        private Gameplay.LevelFlowElimination m_eliminationFlow;

        private ETargetingState m_state = ETargetingState.eIdle;
        /// <summary>
        /// Its meaning depends on the state: elapsed time while activating, locking on or cooling
        /// down, and remaining decay time while seeking.
        /// </summary>
        private float m_stateTimer = 0.0f;

        /// <summary>
        /// Set when the air-strike mutator value is exactly zero, which keeps _Update on the
        /// non-targeting path.
        /// </summary>
        private bool m_disabledByMutator = false;
        /// <summary>
        /// Last visibility applied to the root scale, so the scale is written only when visibility
        /// changes.
        /// </summary>
        private bool m_wasVisible = false;
        /// <summary>
        /// Start at -1 and null so the first targeting update compares against values no real input
        /// gives and refreshes the prompt.
        /// </summary>
        private int m_lastJoypadLayout = -1;
        private Engine.InputProvider m_inputProviderLastFrame = null;
        /// <summary>
        /// False until the first cooldown of a targeting session, so that cooldown uses the initial
        /// duration and later ones the standard duration.
        /// </summary>
        private bool m_initialCooldownTriggered = false;
        private float m_currentCooldownDuration = 0.0f;

        /// <summary>
        /// Mutable holder for the chosen vehicle; Reset clears it when the widget shuts down.
        /// </summary>
        private class AirStrikeTarget
        {
            public GameDesign.GDVehicleObject VehicleObject;
            public Collider VehicleCollider;
            public float Distance;

            public AirStrikeTarget() { }

            public void Reset()
            {
                VehicleObject = null;
                VehicleCollider = null;
                Distance = 0.0f;
            }
        };

        /// <summary>
        /// Designer settings that map focus distance to reticle scale in UpdateTargetScale.
        /// </summary>
        [System.Serializable]
        private class ScaleProperties
        {
            [SerializeField]
            private RectTransform m_scaleElement;
            [SerializeField]
            private float m_minDistance = 30.0f;
            [SerializeField]
            private float m_maxDistance = 250.0f;
            [SerializeField]
            private float m_minScale = 0.2f;
            [SerializeField]
            private float m_maxScale = 1.5f;
            [SerializeField]
            private AnimationCurve m_scaleCurve = new AnimationCurve();

            public ScaleProperties() { }

            public RectTransform ScaleElement
            {
                get { return m_scaleElement; }
            }
            public float MinDistance
            {
                get { return m_minDistance; }
            }
            public float MaxDistance
            {
                get { return m_maxDistance; }
            }
            public float MinScale
            {
                get { return m_minScale; }
            }
            public float MaxScale
            {
                get { return m_maxScale; }
            }
            public AnimationCurve ScaleCurve
            {
                get { return m_scaleCurve; }
            }
        }

        /// <summary>
        /// Designer settings for the lock-on animation; the end tween splits the progress bar
        /// between the enable phase and the lock-on phase.
        /// </summary>
        [System.Serializable]
        private class LockonAnimationProperties
        {
            [SerializeField]
            private Animator m_animator;
            [SerializeField]
            private float m_enabledAnimEndTween = 5.0f;
            [SerializeField]
            private float m_enabledAnimDuration = 0.2f;

            public LockonAnimationProperties() { }

            public Animator AnimationComponent
            {
                get { return m_animator; }
            }
            public float EnabledAnimEndTween
            {
                get { return m_enabledAnimEndTween; }
            }
            public float EnabledAnimDuration
            {
                get { return m_enabledAnimDuration; }
            }
        }

        /// <summary>
        /// Drives the progress value of a progress-bar behaviour on the configured animator. The
        /// behaviour is looked up lazily and cached, and the lookup is retried on later updates
        /// while it is missing.
        /// </summary>
        private class LockonAnimationLogic
        {
            private LockonAnimationProperties m_properties;
            private GameDesign.GDAnimationBehaviourProgressBar m_animClip;

            public LockonAnimationLogic() { }

            /// <summary>
            /// Clearing the cached clip when the properties object changes forces the next update
            /// to fetch the behaviour from the new animator.
            /// </summary>
            public void SetProperties(LockonAnimationProperties properties)
            {
                if (m_properties != properties)
                {
                    m_properties = properties;
                    m_animClip = null;
                }
            }

            /// <summary>
            /// Maps an enable tween of 0 to 1 onto progress from 0 to the end tween.
            /// </summary>
            public void UpdateEnableState(float enableTween)
            {
                if (m_animClip == null)
                {
                    InitialiseAnimClip();
                }
                if (m_animClip != null && m_properties != null)
                {
                    m_animClip.Progress = enableTween * m_properties.EnabledAnimEndTween;
                }
            }
            /// <summary>
            /// Maps a lock-on tween of 0 to 1 onto the rest of the bar; with an end tween of 0.25
            /// and a lock-on tween of 0.5, progress is 0.25 + 0.75 × 0.5 = 0.625.
            /// </summary>
            public void UpdateLockonState(float lockonTween)
            {
                if (m_animClip == null)
                {
                    InitialiseAnimClip();
                }
                if (m_animClip != null && m_properties != null)
                {
                    m_animClip.Progress = m_properties.EnabledAnimEndTween + (((1.0f - m_properties.EnabledAnimEndTween) * lockonTween));
                }
            }

            private void InitialiseAnimClip()
            {
                if (m_properties != null && m_properties.AnimationComponent != null)
                {
                    m_animClip = m_properties.AnimationComponent.GetBehaviour<GDAnimationBehaviourProgressBar>();
                }
            }
        }
    
        public GDOsdEliminationTargetController TargetController
        {
            get { return m_targetController; }
        }

        /// <summary>
        /// Must run before _Update uses the controller, persona, properties or camera, since those
        /// are cached here. It is called again for each registration and restarts the cooldown
        /// sequence.
        /// </summary>
        public void Initialise(GDOsdEliminationTargetController controller)
        {
            m_targetController = controller;
            m_eliminationFlow = Gameplay.LevelFlow.Instance() as Gameplay.LevelFlowElimination;

            m_cachedPersona = m_targetController.Object.Context.Owner.Persona;

            m_initialCooldownTriggered = false;
            m_currentCooldownDuration = 0.0f;

            // A zero mutator value disables the air strike for this player; any other value leaves
            // it enabled.
            m_disabledByMutator = LevelLoadingContext.Instance().GetMutator(Gameplay.Mutator.MutatorType.EliminationAirstrike) == 0.0f;
            if (m_rootTransform != null)
            {
                m_iconDimensions = m_rootTransform.rect.size * 0.5f; // This is because the rect root is anchored in the centre
                m_wasVisible = false;
                // The reticle starts hidden at zero scale, in step with m_wasVisible being false,
                // so _Update shows it only once a state wants it rendered.
                m_rootTransform.localScale = Vector3.zero;
            }

            RectTransform screenBoundsTransform = null;
            if (m_ownerPage != null)
            {
                // The canvas of the owning page gives the coordinate space used for clamping and
                // for projecting vehicle positions.
                Engine.UI.UiCanvas canvas = m_ownerPage.GetCanvas(0);
                if (canvas != null)
                {
                    screenBoundsTransform = canvas.transform as RectTransform;
                }
            }
            if (screenBoundsTransform != null)
            {
                m_screenBounds = screenBoundsTransform.rect.size;
            }

            // Needs m_cachedPersona and m_targetController, which are set above.
            RefreshButtonPrompt();

            Gameplay.GameModeProperties gameModeProperties = Gameplay.GameModeSpecificProperties.GetCurrentGameModeProperties();
            if (gameModeProperties is Gameplay.GameModeEliminationProperties)
                m_eliminationProperties = gameModeProperties as Gameplay.GameModeEliminationProperties;

            if (m_targetController != null)
            {
                // Tints the coloured elements with the player's game-mode colour.
                Color overrideColor = m_cachedPersona.GetColorFromGameModeProperties();
                int numColoredElements = m_colouredElements.Length;
                for (int index = 0; index < numColoredElements; ++index)
                {
                    if (m_colouredElements[index] != null)
                    {
                        overrideColor.a = m_colouredElements[index].color.a; // Keep the alpha from the images colour
                        m_colouredElements[index].color = overrideColor;
                    }
                }
            }

            // The camera is kept only if its render camera has a camera object; otherwise it stays
            // null.
            m_gameCamera = null;
            Engine.CameraManager cameraManager = Engine.CameraManager.Instance();
            if (cameraManager != null)
            {
                Engine.CameraDirector cameraDirector = cameraManager.GetCameraDirector(Engine.CameraID.GameCamera0);
                if (cameraDirector != null)
                {
                    Engine.IRenderCamera gameCamera = cameraDirector.RenderCamera;
                    if (gameCamera.GetCameraObject() != null)
                    {
                        m_gameCamera = gameCamera;
                    }
                }
            }
        }

        /// <summary>
        /// Resets to idle first, because that may fire targeting events that need the controller
        /// and properties cleared afterwards.
        /// </summary>
        public void Shutdown()
        {
            if (m_state != ETargetingState.eIdle)
            {
                ResetToIdleState();
            }

            m_gameCamera = null;
            m_targetController = null;
            m_eliminationProperties = null;
            m_gameCamera = null;

            m_positionDelta.x = 0.0f;
            m_positionDelta.y = 0.0f;
            m_iconDimensions.x = 0.0f;
            m_iconDimensions.y = 0.0f;
            m_screenBounds.x = 0.0f;
            m_screenBounds.y = 0.0f;

            m_currentTarget.Reset();
        }

        /// <summary>
        /// Acts only while tracking a vehicle and only for a missile owned by this player's object.
        /// It clears the target so cooldown begins without a vehicle.
        /// </summary>
        public void OnActionNotifyUi(ref GameDesign.GDContext context, GameDesign.GDActionNotifyUi.ENotificationType notificationType)
        {
            if (m_state == ETargetingState.eTargetingVehicle && notificationType == GDActionNotifyUi.ENotificationType.eEliminationMissileDestroyed &&  context.Owner == m_targetController.Object)
            {
                m_currentTarget.VehicleCollider = null;
                ChangeState(ETargetingState.eCooldown);
            }
        }

        /// <summary>
        /// Targeting runs only with a bound controller that reports targeting active, no disabling
        /// mutator, and the level flow in its Playing state. Otherwise the controller is told idle
        /// and the widget resets.
        /// </summary>
        public override void _Update()
        {
            base._Update();

            bool currentlyTargeting = false;
            if (m_targetController != null && m_targetController.IsTargettingActive() && !m_disabledByMutator)
            {
                Gameplay.LevelFlow levelFlow = Gameplay.LevelFlow.Instance();
                if (levelFlow != null && levelFlow.CurrentState == Gameplay.ELevelFlowState.Playing)
                {
                    currentlyTargeting = true;
                }
            }

            bool renderTarget = false;
            if (currentlyTargeting)
            {
                renderTarget = true;
                // By default the lock-on animation is driven; idle and activating switch to the
                // enable animation instead.
                bool anim = true;
                float tween = 0.0f;
                float stateMultiplier = 0.0f; // The animation end progress for each state

                switch (m_state)
                {
                    // First update of a session: start the activation phase with a centred reticle
                    // and a fresh cooldown sequence.
                    case ETargetingState.eIdle:
                    {
                        renderTarget = false;
                        anim = false;
                        // Clearing this makes the coming cooldown use the initial cooldown
                        // duration.
                        m_initialCooldownTriggered = false;
                        ChangeState(ETargetingState.eActivating);
                        ResetTargetPosition();
                        break;
                    }
                    case ETargetingState.eActivating:
                    {
                        m_stateTimer += Time.deltaTime;
                        renderTarget = false;
                        anim = false;
                        float enableAnimEndTween = Engine.GenericUtils.Clamp(m_stateTimer / m_lockonAnimation.EnabledAnimDuration, 0.0f, 1.0f);
                        if (enableAnimEndTween >= 0.0f)
                        {
                            ChangeState(ETargetingState.eCooldown);
                        }
                        break;
                    }
                    // The timer counts down here, so the reticle decays from whatever lock it had.
                    // With a lock-off duration of 2 and a timer of 0.5, a 0.6 step gives a
                    // previous tween of 0.25 and clamps the timer to 0. The tween becomes 0, and
                    // the stopped and lost events fire once.
                    case ETargetingState.eSeekingTarget:
                    {
                        float lockoffDuration = m_eliminationProperties.AirStrike.LockoffDuration;
                        float previousTween = Engine.GenericUtils.Clamp(m_stateTimer / lockoffDuration, 0.0f, 1.0f);
                        m_stateTimer = Engine.GenericUtils.Clamp(m_stateTimer - Time.deltaTime, 0.0f, lockoffDuration);
                        tween = Engine.GenericUtils.Clamp(m_stateTimer / lockoffDuration, 0.0f, 1.0f);
                        stateMultiplier = lockoffDuration;

                        if (previousTween > 0.0f && tween <= 0.0f)
                        {
                            GDContext context = m_targetController.Object.Context;
                            m_eliminationProperties.EventActions.AirStrikeTargetingStopped.Execute(ref context);
                            m_eliminationProperties.EventActions.AirStrikeTargetLost.Execute(ref context);
                        }

                        // Any active collider picked by the previous update's raycast starts
                        // locking on, and the remaining decay time is converted to lock-on time by
                        // ChangeState.
                        if (m_currentTarget.VehicleCollider != null && m_currentTarget.VehicleCollider.gameObject.activeInHierarchy)
                        {
                            GDContext context = m_targetController.Object.Context;
                            m_eliminationProperties.EventActions.AirStrikeTargetingStarted.Execute(ref context);
                            ChangeState(ETargetingState.eLockingOn);
                        }

                        break;
                    }
                    // The tween is taken before the timer advances, so lock is reached on the
                    // update after the timer passes the lock-on duration.
                    case ETargetingState.eLockingOn:
                    {
                        stateMultiplier = m_eliminationProperties.AirStrike.LockonDuration;
                        tween = Engine.GenericUtils.Clamp(m_stateTimer / stateMultiplier, 0.0f, 1.0f);
                        // Losing the vehicle drops back to seeking, keeping the same fraction of
                        // progress.
                        if (m_currentTarget.VehicleCollider == null || !m_currentTarget.VehicleCollider.gameObject.activeInHierarchy)
                        {
                            ChangeState(ETargetingState.eSeekingTarget);
                        }
                        else
                        {
                            m_stateTimer += Time.deltaTime;
                            if (tween >= 1.0f)
                            {
                                GDContext context = m_targetController.Object.Context;
                                m_eliminationProperties.EventActions.AirStrikeTargetingStopped.Execute(ref context);
                                m_eliminationProperties.EventActions.AirStrikeTargetAcquired.Execute(ref context);
                                ChangeState(ETargetingState.eLockedOn);
                            }
                        }
                        break;
                    }
                    // Fully locked: tween and duration are both reported as 1 until the player
                    // fires or the vehicle is lost.
                    case ETargetingState.eLockedOn:
                    {
                        tween = 1.0f;
                        stateMultiplier = 1.0f;
                        if (m_currentTarget.VehicleCollider == null || !m_currentTarget.VehicleCollider.gameObject.activeInHierarchy)
                        {
                            ChangeState(ETargetingState.eSeekingTarget);
                        }
                        else if (m_targetController.GetFirePressed())
                        {
                            // Launches at the locked collider, then recentres the reticle;
                            // LaunchAirstrike has already switched to vehicle tracking.
                            LaunchAirstrike(m_currentTarget.VehicleCollider);
                            ResetTargetPosition();
                        }
                        break;
                    }
                    // The reticle is hidden while the missile flies, but its position still
                    // follows the vehicle through UpdateTargetPosition.
                    case ETargetingState.eTargetingVehicle:
                    {
                        renderTarget = false;
                        if (m_currentTarget.VehicleCollider == null || !m_currentTarget.VehicleCollider.gameObject.activeInHierarchy)
                        {
                            ChangeState(ETargetingState.eCooldown);
                        }
                        break;
                    }
                    // Counts up to the duration chosen in ChangeState, then returns to seeking
                    // with a cleared timer.
                    case ETargetingState.eCooldown:
                    {
                        renderTarget = false;
                        m_stateTimer += Time.deltaTime;
                        stateMultiplier = m_currentCooldownDuration;
                        tween = Engine.GenericUtils.Clamp(m_stateTimer / stateMultiplier, 0.0f, 1.0f);
                        if (tween >= 1.0f)
                        {
                            ChangeState(ETargetingState.eSeekingTarget);
                        }
                        break;
                    }
                };

                // Other UI reads the air-strike state through these controller properties.
                m_targetController.TargetingState = m_state;
                m_targetController.TargetingStateTween = tween;
                m_targetController.TargetingStateDuration = stateMultiplier;

                if (m_animLogic != null)
                {
                    m_animLogic.SetProperties(m_lockonAnimation);
                    // In idle and activating the tween is still 0, so the enable animation is held
                    // at its start.
                    if (anim)
                    {
                        m_animLogic.UpdateLockonState(tween);
                    }
                    else
                    {
                        m_animLogic.UpdateEnableState(tween);
                    }
                }

                // Position comes first so that the raycast in UpdateCurrentTarget uses this
                // update's reticle position, and the scale uses the focus distance it produces.
                UpdateTargetPosition();
                UpdateCurrentTarget();
                UpdateTargetScale();

                Player.DAOPlayerOptions daoPlayerOptions = m_cachedPersona.GetDAO<Player.DAOPlayerOptions>();
                Engine.InputProvider lastInput = m_cachedPersona.LastInput;
                int joypdConfig = daoPlayerOptions.joypadConfigurationID;
                // The prompt is rebuilt only when the joypad layout or the last input device
                // changes.
                if (m_lastJoypadLayout != joypdConfig || lastInput != m_inputProviderLastFrame)
                {
                    RefreshButtonPrompt(lastInput, joypdConfig);
                }
            }
            else
            {
                // Keeps the controller's view idle while targeting is unavailable.
                if (m_targetController != null)
                {
                    m_targetController.TargetingState = ETargetingState.eIdle;
                    m_targetController.TargetingStateTween = 0.0f;
                }
                if (m_state != ETargetingState.eIdle)
                {
                    ResetToIdleState();
                }
            }

            // Visibility is applied by scale rather than by deactivating the object.
            if (m_rootTransform != null && renderTarget != m_wasVisible)
            {
                Vector3 scale = renderTarget ? Vector3.one : Vector3.zero;
                m_rootTransform.localScale = scale;
                m_wasVisible = renderTarget;
            }
        }

        /// <summary>
        /// Fires the targeting-stopped and target-lost events when a lock was in progress or a
        /// seeking decay had not yet run out, matching what seeking fires when its timer reaches
        /// zero.
        /// </summary>
        private void ResetToIdleState()
        {
            bool triggerTargetingStopped = false;
            if (m_state == ETargetingState.eLockingOn)
            {
                triggerTargetingStopped = true;
            }
            else if (m_state == ETargetingState.eSeekingTarget)
            {
                float lockoffDuration = m_eliminationProperties.AirStrike.LockoffDuration;
                float tween = Engine.GenericUtils.Clamp(m_stateTimer / lockoffDuration, 0.0f, 1.0f);
                triggerTargetingStopped = tween > 0.0f;
            }
            if (triggerTargetingStopped)
            {
                GDContext context = m_targetController.Object.Context;
                m_eliminationProperties.EventActions.AirStrikeTargetingStopped.Execute(ref context);
                m_eliminationProperties.EventActions.AirStrikeTargetLost.Execute(ref context);
            }

            // Idle takes the default branch of ChangeState, clearing the timer.
            ChangeState(ETargetingState.eIdle);
            ResetTargetPosition();
            m_initialCooldownTriggered = false;
        }

        /// <summary>
        /// Sets the entry value of m_stateTimer for the next state, then switches to it.
        /// </summary>
        private void ChangeState(ETargetingState nextState)
        {
            switch (nextState)
            {
                // The timer is left as it is here; entering from vehicle tracking it is already 0
                // because that state's entry cleared it.
                case ETargetingState.eCooldown:
                {
                    if (m_initialCooldownTriggered == true)
                    {
                        m_currentCooldownDuration = m_eliminationProperties.AirStrike.StandardCooldownDuration;
                    }
                    else
                    {
                        m_currentCooldownDuration = m_eliminationProperties.AirStrike.InitialCooldownDuration;
                        m_initialCooldownTriggered = true;
                    }
                    break;
                };
                // Seeking treats the timer as remaining decay time. From locked on it starts at
                // the full lock-off duration; from locking on the fraction is kept. With a lock-on
                // duration of 2, a lock-off duration of 1 and a timer of 1, the fraction is 0.5
                // and the timer becomes 0.5.
                case ETargetingState.eSeekingTarget:
                {
                    if (m_state == ETargetingState.eLockedOn)
                    {
                        m_stateTimer = m_eliminationProperties.AirStrike.LockoffDuration;
                    }
                    else if (m_state == ETargetingState.eLockingOn)
                    {
                        float inverseLerpState = m_stateTimer / m_eliminationProperties.AirStrike.LockonDuration;
                        m_stateTimer = m_eliminationProperties.AirStrike.LockoffDuration * inverseLerpState;
                    }
                    else
                    {
                        // This is just an idle activation, clear the timer
                        m_stateTimer = 0.0f;
                    }
                    break;
                };
                case ETargetingState.eLockingOn:
                {
                    // The reverse conversion: with a lock-off duration of 1, a lock-on duration of
                    // 2 and a timer of 0.5, the fraction is 0.5 and the timer becomes 1.
                    if (m_state == ETargetingState.eSeekingTarget)
                    {
                        // We are moving from lock off to lock on, continue the timer
                        // Because we are lerping over a different duration,
                        float inverseLerpState = m_stateTimer / m_eliminationProperties.AirStrike.LockoffDuration;
                        m_stateTimer = m_eliminationProperties.AirStrike.LockonDuration * inverseLerpState;
                    }
                    else
                    {
                        // This is just an idle activation, clear the timer
                        m_stateTimer = 0.0f;
                    }
                    break;
                };
                default:
                {
                    // All other states, cooldown aside, start counting from zero.
                    m_stateTimer = 0.0f;
                    break;
                };
            }
            m_state = nextState;
        }

        /// <summary>
        /// Places the reticle in canvas-local units, with the origin at the canvas centre.
        /// </summary>
        private void UpdateTargetPosition()
        {
            switch (m_state)
            {
                case ETargetingState.eIdle:
                case ETargetingState.eActivating:
                case ETargetingState.eCooldown:
                {
                    ResetTargetPosition();
                    break;
                }
                case ETargetingState.eSeekingTarget:
                case ETargetingState.eLockingOn:
                case ETargetingState.eLockedOn:
                {
                    // Speed scales with stick deflection through the input curve when one is set,
                    // otherwise it stays at the base movement speed.
                    m_targetController.GetInput(ref m_positionDelta);
                    Vector3 localPosition = m_rootTransform.localPosition;
                    float speed = m_movementSpeed;
                    if (m_eliminationProperties.AirStrike.InputCurve != null)
                    {
                        float speedMultiplier = m_eliminationProperties.AirStrike.InputCurve.Evaluate(m_positionDelta.magnitude);
                        speed = m_movementSpeed * speedMultiplier;
                    }
                    float desiredX = localPosition.x + (m_positionDelta.x * speed * Time.deltaTime);
                    float desiredY = localPosition.y + (m_positionDelta.y * speed * Time.deltaTime);
                    Vector3 halfScreenBounds = (Vector3)(m_screenBounds * 0.5f);
                    // The icon's half size keeps the whole icon on the canvas. With a 1920×1080
                    // canvas and a 100×100 icon, x is clamped to ±910 and y to ±490.
                    localPosition.x = Engine.GenericUtils.Clamp(desiredX, -halfScreenBounds.x + m_iconDimensions.x, halfScreenBounds.x - m_iconDimensions.x);
                    localPosition.y = Engine.GenericUtils.Clamp(desiredY, -halfScreenBounds.y + m_iconDimensions.y, halfScreenBounds.y - m_iconDimensions.y);
                    m_rootTransform.localPosition = localPosition;
                    break;
                }
                case ETargetingState.eTargetingVehicle:
                {
                    // Projects the tracked vehicle to screen pixels, rescales to canvas units and
                    // moves the origin to the centre. With a 1920-pixel-wide screen and a
                    // 1600-unit canvas, pixel 960 becomes 800 and then 0.
                    Vector3 screenPoint = m_gameCamera.GetCameraObject().WorldToScreenPoint(m_currentTarget.VehicleCollider.transform.position);

                    screenPoint.x = (screenPoint.x / UnityEngine.Screen.width) * m_screenBounds.x;
                    screenPoint.y = (screenPoint.y / UnityEngine.Screen.height) * m_screenBounds.y;
                    screenPoint.z = 0.0f;

                    Vector3 halfScreenBounds = (Vector3)(m_screenBounds * 0.5f);
                    screenPoint.x -= halfScreenBounds.x;
                    screenPoint.y -= halfScreenBounds.y;

                    m_rootTransform.localPosition = screenPoint;
                    break;
                }
                default:
                    break;
            };
        }

        /// <summary>
        /// Casts from the reticle into the scene to choose a vehicle, but only in the three aiming
        /// states.
        /// </summary>
        private void UpdateCurrentTarget()
        {
            switch (m_state)
            {
                case ETargetingState.eIdle:
                case ETargetingState.eActivating:
                case ETargetingState.eTargetingVehicle:
                case ETargetingState.eCooldown:
                    return;
                case ETargetingState.eSeekingTarget:
                case ETargetingState.eLockingOn:
                case ETargetingState.eLockedOn:
                {
                    Camera cameraObject = m_gameCamera.GetCameraObject();
                    Rect cameraRect = cameraObject.rect;

                    // Converts the canvas-local position to a 0-to-1 fraction of the canvas,
                    // measured from the bottom-left corner.
                    Vector3 target = m_rootTransform.localPosition;
                    target.x += m_screenBounds.x * 0.5f;
                    target.y += m_screenBounds.y * 0.5f;
                    target.x /= m_screenBounds.x;
                    target.y /= m_screenBounds.y;

                    // Then to screen pixels inside the camera's viewport. With a viewport x of
                    // 0.5, a width of 0.5 and a pixel width of 960, a fraction of 0.5 gives 960 ×
                    // (1 + 0.5) = 1440, the centre of the right half.
                    target.x = cameraObject.pixelWidth * ((cameraRect.x / cameraRect.width) + target.x);
                    target.y = cameraObject.pixelHeight * ((cameraRect.y / cameraRect.height) + target.y);

                    Ray ray = cameraObject.ScreenPointToRay(target);
                    RaycastForVehicles(ray);

                    // With no vehicle under the reticle, scale follows the distance from the
                    // camera to the level's current focus instead.
                    if (m_currentTarget.VehicleCollider == null)
                    {
                        // Sweep camera focus to match target
                        Engine.GenericTransform focusTransform;
                        focusTransform = new Engine.GenericTransform();
                        m_eliminationFlow.GetCurrentCameraFocusTransform(ref focusTransform);
                        Vector3 diff = m_gameCamera.GetTransform().Position - focusTransform.Position;
                        m_focusDistance = diff.magnitude;
                    }
                    break;
                }
                default:
                    break;
            };
        }

        /// <summary>
        /// Scales the reticle from focus distance: near subjects give a larger reticle. With
        /// distances of 30 to 250, a focus of 140 gives a tween of 0.5, and the curve is read at 1
        /// − 0.5.
        /// </summary>
        private void UpdateTargetScale()
        {
            if (m_scaleProperties.ScaleElement != null)
            {
                float scaleTween = (m_focusDistance - m_scaleProperties.MinDistance) / (m_scaleProperties.MaxDistance - m_scaleProperties.MinDistance);
                scaleTween = Engine.GenericUtils.Clamp(scaleTween, 0.0f, 1.0f);
                float targetScale = m_scaleProperties.MinScale + (m_scaleProperties.ScaleCurve.Evaluate(1.0f - scaleTween) * (m_scaleProperties.MaxScale - m_scaleProperties.MinScale));
                // Eases the shown scale toward the target instead of snapping, using the frame
                // time.
                m_currentScale = Engine.Tween.FramerateCompensatedTween(m_currentScale, targetScale, 1.5f, Time.deltaTime);
                m_scaleProperties.ScaleElement.localScale = new Vector3(m_currentScale, m_currentScale, m_currentScale);
            }
        }

        /// <summary>
        /// Builds the missile spawn context from track space and runs the design's spawn action.
        /// The state moves to vehicle tracking even when no action or game object is found.
        /// </summary>
        private void LaunchAirstrike(Collider target)
        {
            GDAction spawnMissileAction = m_eliminationProperties.AirStrike.SpawnMissileAction;
            if (spawnMissileAction != null)
            {
                GDObject gdTarget = target.GetGDObject();
                if (gdTarget != null)
                {
                     // Find the tanger't current ttrack space distance, then get a track space position at an offset from this to spawn the missile
                    float trackSpaceStartDistance = 0.0f;
                    Engine.TrackSpace trackSpace = TrackSpaceSystem.Instance().GetTrackSpace();
                    // The spawn point is taken at the target's track distance minus the spawn
                    // offset.
                    trackSpace.GetTrackSpaceDistanceExhaustive(gdTarget.CachedPosition, out trackSpaceStartDistance);
                    float targetDistance = trackSpaceStartDistance - m_eliminationProperties.AirStrike.TrackSpaceMissileSpawnOffset;
                    Vector3 positionStart = TrackSpaceSystem.Instance().GetRespawnPosition(targetDistance);
                    float positionEndOffset = 5.0f; // Offset faster the missile appears more steep, offset
                    // A second point 5 units further along the track gives the missile's facing
                    // along the track.
                    Vector3 positionEnd = TrackSpaceSystem.Instance().GetRespawnPosition(targetDistance + positionEndOffset);
                    Vector3 trackSpaceDiff = positionEnd - positionStart;
                    // Height is added after the direction is taken, so the rotation follows the
                    // track and not the drop.
                    positionStart.y += m_eliminationProperties.AirStrike.VerticalMissileSpawnOffset;

                    GDContext context = m_targetController.Object.Context;
                    context.CurrentTarget = gdTarget;
                    context.CurrentPosition = positionStart;
                    context.CurrentRotation = Quaternion.LookRotation(trackSpaceDiff);

                    spawnMissileAction.Execute(ref context);
                }
            }

            ChangeState(ETargetingState.eTargetingVehicle);
        }

        /// <summary>
        /// Only x and y are zeroed, so the reticle returns to the canvas centre and z is kept.
        /// </summary>
        private void ResetTargetPosition()
        {
            Vector3 localPosition = m_rootTransform.localPosition;
            localPosition.x = 0.0f;
            localPosition.y = 0.0f;
            m_rootTransform.localPosition = localPosition;
        }

        /// <summary>
        /// Keeps or replaces the current target from up to five spherecast hits. An existing target
        /// survives only while it is still hit, active and valid; after that, any valid hit closer
        /// than the stored distance replaces it. With the current target at 40 and another valid
        /// vehicle hit at 25, the target switches.
        /// </summary>
        private void RaycastForVehicles(Ray ray)
        {
             // Raycast to find objects in range
            int numTargets = Physics.SphereCastNonAlloc(ray, m_eliminationProperties.AirStrike.ShpereCastRadius, m_raycastHits, m_eliminationProperties.AirStrike.MaxCameraDistance, c_vehiclesLayerMask);
            if (numTargets > 0)
            {
                if (m_currentTarget.VehicleCollider != null)
                {
                    bool validTarget = true;
                    int index = 0;
                    for (; index < numTargets; ++index)
                    {
                        if (m_raycastHits[index].collider == m_currentTarget.VehicleCollider)
                        {
                            // Found the current target
                            break;
                        }
                    }
                    // The loop index equals the hit count only when the current collider was not
                    // among the hits.
                    validTarget = index < numTargets;
                    validTarget = validTarget && (m_currentTarget.VehicleCollider.gameObject.activeInHierarchy && VehicleIsInValidState(m_currentTarget.VehicleObject));
                    if (!validTarget)
                    {
                        m_currentTarget.VehicleCollider = null;
                    }
                }

                for (int index = 0; index < numTargets; ++index)
                {
                    Collider hitVehicle = m_raycastHits[index].collider;
                    if (hitVehicle != null)
                    {
                        float distance = m_raycastHits[index].distance;
                        // The hit order is not relied on, so distances are compared directly.
                        if (hitVehicle == m_currentTarget.VehicleCollider)
                        {
                            // Already targetting this vehicle, update its distance
                            m_currentTarget.Distance = distance;
                            m_focusDistance = distance;
                        }
                        else if (m_currentTarget.VehicleCollider == null || distance < m_currentTarget.Distance)
                        {
                            GameDesign.GDVehicleObject vehicle = hitVehicle.gameObject.GetComponent<GameDesign.GDVehicleObject>();
                            bool validAirStrikeTarget = VehicleIsInValidState(vehicle);
                            if (validAirStrikeTarget)
                            {
                                m_currentTarget.VehicleObject = vehicle;
                                m_currentTarget.VehicleCollider = hitVehicle;
                                m_currentTarget.Distance = distance;
                                m_focusDistance = distance;
                            }
                        }
                    }
                }
            }
            else
            {
                m_currentTarget.VehicleCollider = null;
            }
        }

        /// <summary>
        /// A vehicle is targetable only when it is active and none of the invulnerable, unfindable
        /// or untargettable modifications is enabled.
        /// </summary>
        private bool VehicleIsInValidState(GameDesign.GDVehicleObject vehicle)
        {
            // Check if we can even target this vehicle
            return  vehicle != null &&
                vehicle.Status == GameDesign.GDObjectStatus.Active &&
                (vehicle.Modifications.IsEnabled(GameDesign.GDModification.Invulnerable) == false) &&
                (vehicle.Modifications.IsEnabled(GameDesign.GDModification.Unfindable) == false) &&
                (vehicle.Modifications.IsEnabled(GameDesign.GDModification.Untargettable) == false);
        }

        /// <summary>
        /// Reads the persona's current joypad layout and last input device, then refreshes with
        /// them.
        /// </summary>
        private void RefreshButtonPrompt()
        {
            Player.DAOPlayerOptions daoPlayerOptions = m_cachedPersona.GetDAO<Player.DAOPlayerOptions>();
            Engine.InputProvider lastInput = m_cachedPersona.LastInput;
            int joypdConfig = daoPlayerOptions.joypadConfigurationID;
            RefreshButtonPrompt(lastInput, joypdConfig);
        }

        private void RefreshButtonPrompt(Engine.InputProvider updatedInputProvider, int validJoypadConfigId)
        {
            if (m_buttonPrompt != null)
            {
                // The icon comes from the persona and the controller's fire button; the arguments
                // are stored afterwards as the last-seen values that _Update compares against.
                Engine.UI.UiKeyIconData iconData = Engine.UI.UiInputProperties.GetButtonIcon(m_cachedPersona, m_targetController.FireButton, true);

                if (iconData != null && iconData.IconSprite != null)
                {
                    m_buttonPrompt.sprite = iconData.IconSprite;
                    // The text label appears only when the icon carries a button string.
                    if (iconData.ButtonString != string.Empty)
                    {
                        m_buttonText.text = iconData.ButtonString;
                        m_buttonText._SetActive(true);
                    }
                    else
                    {
                        m_buttonText._SetActive(false);
                    }
                }
            }

            m_inputProviderLastFrame = updatedInputProvider;
            m_lastJoypadLayout = validJoypadConfigId;
        }
    };
}
