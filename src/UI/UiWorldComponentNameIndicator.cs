/*
 * Drives a world-space indicator over a racer. Each frame it decides from camera visibility and
 * the level-flow state whether the canvas is shown, places the root between the target and the
 * game camera, scales it with camera distance, and refreshes the name, the arrows and a targeted
 * button prompt. LinkWorldObjectComponent must run first when an instance is taken from the pool:
 * it binds the name-indicator component, caches the owner's persona and the intro timelines, hides
 * the canvas and tints the coloured elements. A small state machine then fades a button icon or a
 * turret icon in and out by driving an animator's progress value. A state-lock timer sets the
 * minimum time between its switches.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Engine;
using Engine.UI;

using GameDesign;
using Player;
using Gameplay;

namespace UI
{
	public class UiWorldComponentNameIndicator : UIWorldComponent
	{
		[SerializeField] private Transform	m_rootTransform		= null;
		[SerializeField] private UiText		m_nameText			= null;
		[SerializeField] private UiImage	m_arrowIndicator		= null;
		[SerializeField] private UiImage	m_arrowHighlightIndicator	= null;

		[SerializeField] private GameObject	m_canvas;

		/// <summary>
		/// Distance in world units the root is moved from the target toward the game camera; with
		/// no camera director it is moved straight up instead.
		/// </summary>
		[SerializeField] private float      m_verticalOffset = 5.0f;
		[SerializeField] private float      m_temporaryVisibleDuration = 5.0f;
		[SerializeField] private AnimatedComponents m_animatedComponents = new AnimatedComponents();
		[SerializeField] private UiAlphaScale m_turretBuffRoot = null;
		[SerializeField] private UiText m_eliminationDebugText = null;

		[SerializeField] private TargetedButtonComponents m_buttonComponents = new TargetedButtonComponents();

		[SerializeField] private Color m_knockedBackNameColor  = new Color();
		[SerializeField] private Color m_highlightNameColor  = new Color();

		[SerializeField] private ZoomScalar m_cameraZoomSettings = new ZoomScalar();

		/// <summary>
		/// Images tinted with the owner's persona colour on link; each one keeps its own alpha.
		/// </summary>
		[SerializeField] private UiImageArray m_colouredElements = new UiImageArray( 0 );

		/// <summary>
		/// Set on link by casting the linked component; it stays null if that component is another
		/// type, and Update then does nothing.
		/// </summary>
		private GDOsdWorldComponentNameIndicator m_nameIndicatorComponent = null;
		/// <summary>
		/// Last visibility written to the canvas layer, so the layer is only written when the
		/// wanted visibility changes.
		/// </summary>
		private bool m_visible = true;

		public float TemporaryVisibilityDuration
		{
			get { return m_temporaryVisibleDuration; }
		}

		/// <summary>
		/// Intro timeline read on link, and read again in Update while a tutorial race is in its
		/// Init state.
		/// </summary>
		private IntroSequencePropertiesEntry m_introSequenceEntry;
		/// <summary>
		/// Timeline that decides visibility during the elimination countdown.
		/// </summary>
		private IntroSequencePropertiesEntry m_eliminationRestartSequenceEntry;
		/// <summary>
		/// Game mode cached on link; it is Debug until then.
		/// </summary>
		EGameMode m_cachedGameMode = EGameMode.Debug;

		/// <summary>
		/// Seconds since the last icon-animation state change. It counts up only until
		/// StateLockDuration is reached, and most transitions wait for that, so each state lasts at
		/// least that long.
		/// </summary>
		private float m_stateChangeTimer = 0.0f;

		/// <summary>
		/// Joypad configuration ID the button icon was last built for; a different ID makes Update
		/// rebuild the icon.
		/// </summary>
		private int m_leadJoypadLayout = -1;

		// Called as the object this component is assigned to gets pooled in.
		public override void LinkWorldObjectComponent( GDOsdComponent component )
		{
			base.LinkWorldObjectComponent( component );

			m_cachedGameMode = LevelLoadingContext.Instance().GameMode;
			m_gameModeProperties = GameModeSpecificProperties.GetCurrentGameModeProperties();

			m_nameIndicatorComponent = component as GDOsdWorldComponentNameIndicator;

			IntroSequenceProperties introSequenceProperties = GameAssetSystem.GetAsset<IntroSequenceProperties>();
			m_introSequenceEntry = introSequenceProperties.GetCurrentIntroSequence();
			m_eliminationRestartSequenceEntry = introSequenceProperties.EliminationRound;

			// Persona stays null when the linked component has no object or the object has no
			// owner.
			m_cachedPersona = null;
			if( m_component.Object != null )
			{
				if( m_component.Object.Context.Owner != null )
				{
					m_cachedPersona = m_component.Object.Context.Owner.Persona;
				}
			}

			// Starts hidden, so the first Update that wants the indicator shown moves the canvas
			// to the default layer.
			m_visible = false;

			if( m_canvas != null )
			{
				// hide until the stage changes our state
				int layer = GDConstants.HiddenObjectsLayer;

				m_canvas.layer = layer;
			}

			if( m_nameText != null )
			{
				// Resets to the knocked-back colour with Standard cached, so Update recolours only
				// once the component reports a different name state.
				m_nameText.color = m_knockedBackNameColor;
				m_cachedNameState = GDOsdWorldComponentNameIndicator.ENameState.Standard;
			}

			// Without a persona the tint is the default Color with every channel at zero, and each
			// element's alpha is then restored.
			Color persoanColor = new Color();

			if( m_cachedPersona != null )
			{
				persoanColor = m_cachedPersona.GetColorFromGameModeProperties();
			}

			if( m_colouredElements != null )
			{
				int count = m_colouredElements.Length;
				for( int idx = 0; idx < count; ++idx )
				{
					if( m_colouredElements[ idx ] != null )
					{
						// Keeps the element's existing alpha and takes only the persona's RGB.
						persoanColor.a = m_colouredElements[ idx ].color.a;
						m_colouredElements[ idx ].color = persoanColor;
					}
				}
			}
		}

		/// <summary>
		/// Which icon the animation is showing; it is chosen when leaving Off and set to None while
		/// in Off.
		/// </summary>
		private EIconState m_iconState;

		/// <summary>
		/// Input provider of the persona the button icon was last built for; when that persona's
		/// LastInput changes, the icon is rebuilt.
		/// </summary>
		private InputProvider m_localLeadInputProviderLastFrame;

		private GameModeProperties m_gameModeProperties;

		/// <summary>
		/// Runs each frame in a fixed order: visibility, placement, scale, name, arrows, button
		/// prompt, turret flags and debug text, then the icon state machine, whose output time is
		/// pushed to the animator last. Placement and the per-element refreshes run only while the
		/// target is visible to the game camera.
		/// </summary>
		public void Update()
		{
			if( m_nameIndicatorComponent != null )
			{
				// These flags feed the icon state machine below; turret and buff stay false
				// without a turret root, and the prompt flag turns true only while a prompt is
				// shown.
				bool shouldBeVisible = true;
				bool turretActive = false;
				bool buffActive = false;
				bool showingButtonPrompt = false;

				bool visibleToCamera = m_nameIndicatorComponent.VisibleToGameCamera;

				if( m_canvas != null )
				{
					// Hidden whenever the target is off camera or the component reports itself not
					// visible; without a LevelFlow it is hidden as well.
					shouldBeVisible = visibleToCamera && m_nameIndicatorComponent.IsVisible();

					if( shouldBeVisible )
					{
						LevelFlow levelFlow = LevelFlow.Instance();
						if( levelFlow != null )
						{
							ELevelFlowState state = levelFlow.CurrentState;

							// In a tutorial race the intro entry is fetched again during Init, so
							// the current intro sequence is used rather than the one read on link.
							if( state == ELevelFlowState.Init && m_cachedGameMode == EGameMode.TutorialRace )
							{
								IntroSequenceProperties introSequenceProperties = GameAssetSystem.GetAsset<IntroSequenceProperties>();
								m_introSequenceEntry = introSequenceProperties.GetCurrentIntroSequence();
							}

							// Only states from Intro to EliminationDance in enum order can show
							// the indicator; EliminationDance itself is hidden below, so the shown
							// range ends just before it.
							const ELevelFlowState min = ELevelFlowState.Intro;
							const ELevelFlowState max = ELevelFlowState.EliminationDance;
							if( state < min || state > max )
							{
								shouldBeVisible = false;
							}
							else if( state == ELevelFlowState.Intro )
							{
								if( m_introSequenceEntry != null )
								{
									float stateTime = (float) levelFlow.CurrentStateTime;

									StartSequenceOsdElement nameIndicatorTiming = m_introSequenceEntry.NonLocalPlayerIndicatorsTimes;
									// The local lead player and all other players follow separate
									// indicator timelines.
									if( m_cachedPersona.IsLocalLead )
									{
										nameIndicatorTiming = m_introSequenceEntry.LocalPlayerIndicatorsTimes;
									}

									EStartSequenceOsdElement nameIndicatorState = (EStartSequenceOsdElement) nameIndicatorTiming.GetStateAtTime( stateTime );
									// Stays visible only once the timeline reaches
									// Visible or a later stage; earlier stages hide
									// it.
									shouldBeVisible &= nameIndicatorState >= EStartSequenceOsdElement.Visible;
								}
							}
							else if( state == ELevelFlowState.EliminationCountdown )
							{
								// Same timeline check as the intro, using the elimination restart
								// sequence.
								if( m_eliminationRestartSequenceEntry != null )
								{
									float stateTime = (float) levelFlow.CurrentStateTime;

									StartSequenceOsdElement nameIndicatorTiming = m_eliminationRestartSequenceEntry.NonLocalPlayerIndicatorsTimes;
									if( m_cachedPersona.IsLocalLead )
									{
										nameIndicatorTiming = m_eliminationRestartSequenceEntry.LocalPlayerIndicatorsTimes;
									}
							
									EStartSequenceOsdElement nameIndicatorState = (EStartSequenceOsdElement) nameIndicatorTiming.GetStateAtTime( stateTime );
									shouldBeVisible &= nameIndicatorState >= EStartSequenceOsdElement.Visible;
								}
							}
							else if( state == ELevelFlowState.EliminationDance )
							{
								shouldBeVisible = false;
							}
						}
						else
						{
							shouldBeVisible = false;
						}
					}

					if( m_visible != shouldBeVisible )
					{
						m_visible = shouldBeVisible;

						int layer = shouldBeVisible == true ? GDConstants.DefaultLayer : GDConstants.HiddenObjectsLayer;
					
						m_canvas.layer = layer;
					}
				}

				if( m_rootTransform != null && visibleToCamera )
				{
					Vector3 upVector = Vector3.up;

					Vector3 towardsCameraVector = m_nameIndicatorComponent.GetCurrentPosition();
					Vector3 objectUpVector = -upVector;
					// Fallback camera position one unit above the target, used when no camera
					// director exists; the offset then points straight up.
					Vector3 cameraPosition = towardsCameraVector + upVector;
					CameraManager cameraManager = CameraManager.Instance();
					CameraDirector cameraDirector = ( cameraManager != null ) ? cameraManager.GetCameraDirector( CameraID.GameCamera0 ) : null;
					if( cameraDirector != null )
					{
						CameraLogicData currentLogicData = CameraLogicData.Default;
						cameraDirector.GetCurrentState( out currentLogicData );
						cameraPosition = currentLogicData.Transform.Position;
					}
					towardsCameraVector = m_nameIndicatorComponent.GetCurrentPosition() - cameraPosition;
					// Moves the root m_verticalOffset units from the target toward the camera:
					// with the target at (0,0,0), the camera at (0,0,-10) and an offset of 5, the
					// camera-to-target vector is (0,0,10), its negated unit vector is (0,0,-1),
					// and the root lands at (0,0,-5).
					m_rootTransform.localPosition = m_nameIndicatorComponent.GetCurrentPosition() + ( m_verticalOffset * -towardsCameraVector.normalized );
				}

				if( m_cameraZoomSettings.ScalarElement != null && visibleToCamera )
				{
					float distance = m_nameIndicatorComponent.GetDistanceToCamera();
					// Maps the distance into 0..1 between the min and max distances, shapes it
					// with the curve and clamps it, then lerps the scale: with min 30, max 60 and
					// a distance of 45 this gives 0.5, and with a linear curve, scales 0.8 and 1.2
					// give 1.0.
					float distanceScalar = ( distance - m_cameraZoomSettings.MinDistanceToCamera ) / ( m_cameraZoomSettings.MaxDistanceToCamera - m_cameraZoomSettings.MinDistanceToCamera );
					distanceScalar = Engine.GenericUtils.Clamp( m_cameraZoomSettings.ScaleCurve.Evaluate( distanceScalar ), 0.0f, 1.0f );
					float scaleFactor = m_cameraZoomSettings.MinScale + ( ( distanceScalar ) * (m_cameraZoomSettings.MaxScale - m_cameraZoomSettings.MinScale ) );
					m_cameraZoomSettings.ScalarElement.localScale = new Vector3( scaleFactor, scaleFactor, scaleFactor );
				}

				if( m_nameText != null && visibleToCamera )
				{
					string name = string.Empty;

					// The name text is blanked rather than hidden when the component reports the
					// name as not visible.
					bool visible = m_nameIndicatorComponent.IsNameVisible();

					if( visible )
					{
						name = m_nameIndicatorComponent.GetName();
					}

					m_nameText.text = name;

					GDOsdWorldComponentNameIndicator.ENameState nameState = m_nameIndicatorComponent.GetNameState();
					// Colour is written only on a name-state change; Highlight uses the highlight
					// colour and every other state uses the knocked-back colour.
					if( m_cachedNameState != nameState )
					{
						m_cachedNameState = nameState;

						Color col = (nameState == GDOsdWorldComponentNameIndicator.ENameState.Highlight) ? m_highlightNameColor : m_knockedBackNameColor;

						m_nameText.color = col;
					}
				}

				bool arrowVisible = m_nameIndicatorComponent.IsArrowVisible();

				// UPDATE THE ARROW COLOURING STUFF!
				if( visibleToCamera )
				{
					if( m_arrowIndicator != null )
					{
						Color col = m_arrowIndicator.color;
						// Arrows are shown or hidden only through alpha, keeping their RGB.
						col.a = arrowVisible ? 1.0f : 0.0f;
						m_arrowIndicator.color = col;
					}

					if( m_arrowHighlightIndicator != null )
					{
						bool highlightShown = m_nameIndicatorComponent.ShowArrowHighLight();

						// The highlight needs the arrow itself to be visible.
						bool visible = arrowVisible && highlightShown;

						Color col = m_arrowHighlightIndicator.color;
						col.a = visible ? 1.0f : 0.0f;
						m_arrowHighlightIndicator.color = col;
					}
				}

				if( m_buttonComponents != null && visibleToCamera )
				{
					CommonGamePad.CommonButtons buttonPrompt = m_nameIndicatorComponent.GetTargetedButtonPrompt();

					// BUTTON_MAX means no prompt.
					if( buttonPrompt != CommonGamePad.CommonButtons.BUTTON_MAX )
					{
						showingButtonPrompt = true;
						if( m_buttonComponents.ButtonIcon != null && visibleToCamera )
						{
							GDEntrantObject targetingEntrant = m_nameIndicatorComponent.GetTargetingEntrant();
							Persona persona = null;
							// A non-NPC targeting entrant's persona supplies the icon; otherwise
							// the local lead persona and entrant are used.
							if( targetingEntrant.Persona != null && !targetingEntrant.Persona.IsNPC )
							{
								persona = targetingEntrant.Persona;
							}
							else
							{
								persona = PersonaManager.Instance().LocalLeadPersona;
								targetingEntrant = EntrantSystem.Instance().LocalLeadEntrant;
							}

							DAOPlayerOptions playerOptions = persona.GetDAO<DAOPlayerOptions>();

							// The icon is rebuilt only when the prompt, the joypad layout, the
							// targeting entrant or the persona's last input provider changes, so
							// the icon lookup does not run every frame.
							if( buttonPrompt != m_buttonComponents.ButtonPrompt || (m_leadJoypadLayout != playerOptions.joypadConfigurationID) || (targetingEntrant != m_buttonComponents.TargetingEntrant) || (persona.LastInput != m_localLeadInputProviderLastFrame) )
							{
								m_buttonComponents.ButtonPrompt = buttonPrompt;
								m_buttonComponents.TargetingEntrant = targetingEntrant;

								Sprite newSprite = null;
								string buttonString = string.Empty;
								UiKeyIconData icon = UiInputProperties.GetButtonIcon( persona, buttonPrompt, true );
								if( (icon != null) && (icon.IconSprite != null) )
								{
									newSprite = icon.IconSprite;
									buttonString = icon.ButtonString;
								}

								// Without a sprite the icon is deactivated and its text cleared;
								// with one, the icon data's ButtonString is shown with it.
								bool spriteExists = ( newSprite != null );
								m_buttonComponents.ButtonIconText.text = spriteExists ? buttonString : string.Empty;
								m_buttonComponents.ButtonIcon._SetActive( spriteExists );
								m_buttonComponents.ButtonIcon.sprite = newSprite;

								m_leadJoypadLayout = playerOptions.joypadConfigurationID;

								m_localLeadInputProviderLastFrame = persona.LastInput;
							}
						}
					}
				}

				// Turret flags are read only when a turret root is assigned; without one they stay
				// false and the turret icon never starts.
				if (m_turretBuffRoot != null)
				{
					turretActive = m_nameIndicatorComponent.IsTurretActive();

					buffActive = m_nameIndicatorComponent.IsTurretBuffActive();
				}

				if (visibleToCamera && m_eliminationDebugText != null)
				{
					bool isInEliminationMode = false;
					string debugOsdContent = string.Empty;

					if (isInEliminationMode)
					{
						GameModeEliminationProperties eliminationProps = m_gameModeProperties as GameModeEliminationProperties;
						if (eliminationProps != null && eliminationProps.EnableDebugOsd)
						{
							int currentRacePosition = m_nameIndicatorComponent.GetRacingPosition();
							float currentRaceProgress = m_nameIndicatorComponent.GetCurrentProgress();
							debugOsdContent = string.Format("Position: {0}\nProgress: {1}", currentRacePosition, currentRaceProgress);
						}
					}

					m_eliminationDebugText.text = debugOsdContent;
				}

				// Normalised time pushed to the animator at the end; it stays 0 in Off.
				float normalisedAnimeTime = 0.0f;

				switch (m_animatedComponents.AnimState)
				{ 
					case AnimatedComponents.EAnimState.Off:
					{
						m_iconState = EIconState.None;

						float turretAlpha = 0.0f;
						float buttonAlpha = 0.0f;

						if (showingButtonPrompt || buffActive || turretActive)
						{
							// Leaves Off only once the state lock has run out. The button prompt
							// takes priority over the turret, and the chosen icon's root gets full
							// alpha this frame while the other root is zeroed.
							if (m_stateChangeTimer >= m_animatedComponents.StateLockDuration)
							{
								if (showingButtonPrompt)
								{
									m_iconState = EIconState.Button;
									buttonAlpha = 1.0f;
								}
								else if (buffActive || turretActive)
								{
									m_iconState = EIconState.Turret;
									turretAlpha = 1.0f;
								}

								m_animTimer = 0.0f;
								m_stateChangeTimer = 0.0f;
								m_animatedComponents.AnimState = AnimatedComponents.EAnimState.TransitionOn;
							}
						}

						// Root alphas are written only in Off; the other states keep whatever
						// alpha was set when Off was left.
						if (m_turretBuffRoot != null)
						{
							m_turretBuffRoot.SetAlphaScale(turretAlpha);
						}

						if (m_buttonComponents.Root != null)
						{
							m_buttonComponents.Root.SetAlphaScale(buttonAlpha);
						}

						break;
					}

					case AnimatedComponents.EAnimState.TransitionOn:
					{
						m_animTimer += Time.deltaTime;

						// A transition duration of zero or less completes the transition in one
						// frame.
						float transitionScalar = 1.0f;
						if (m_animatedComponents.TransitionDuration > 0.0f)
						{
							transitionScalar = Engine.GenericUtils.Clamp(m_animTimer / m_animatedComponents.TransitionDuration, 0.0f, 1.0f);
						}

						// Frame settings are divided by the clip length to map them into the
						// animator's 0..1 progress: with start 0.2, end 0.8 and a clip of 2, the
						// range is 0.1 to 0.4, and halfway through the transition gives 0.25.
						float startFrameScaled = m_animatedComponents.TransitionStartFrame / m_animatedComponents.TotalAnimDuration;
						float endFrameScaled = m_animatedComponents.TransitionEndFrame / m_animatedComponents.TotalAnimDuration;

						normalisedAnimeTime = startFrameScaled + transitionScalar * (endFrameScaled - startFrameScaled);

						if (transitionScalar >= 1.0f)
						{
							m_animTimer = 0.0f;

							// A turret with an active buff continues into the loop; otherwise the
							// animation holds at the end frame.
							if (m_iconState == EIconState.Turret && buffActive)
							{
								m_animatedComponents.AnimState = AnimatedComponents.EAnimState.Looping;
							}
							else
							{
								m_animatedComponents.AnimState = AnimatedComponents.EAnimState.Idle;
							}
						}
						else if ((m_stateChangeTimer >= m_animatedComponents.StateLockDuration && !showingButtonPrompt && !turretActive) || (m_iconState == EIconState.Turret && showingButtonPrompt))
						{
							// Reverses when the lock has run out and neither a prompt nor a turret
							// remains, or at once when a button prompt appears over a turret icon.
							m_stateChangeTimer = 0.0f;

							// Mirrors the timer so the reverse starts from the current pose: with
							// duration 1 and 0.3 elapsed, TransitionOff starts at 0.7, which maps
							// back to the same point between the start and end frames.
							m_animTimer = m_animatedComponents.TransitionDuration - m_animTimer;

							m_animatedComponents.AnimState = AnimatedComponents.EAnimState.TransitionOff;
						}
						break;
					}

					case AnimatedComponents.EAnimState.TransitionOff:
					{
						m_animTimer += Time.deltaTime;

						float transitionScalar = 1.0f;
						if (m_animatedComponents.TransitionDuration > 0.0f)
						{
							transitionScalar = Engine.GenericUtils.Clamp(m_animTimer / m_animatedComponents.TransitionDuration, 0.0f, 1.0f);
						}

						// Start and end are swapped, so the progress runs from the end frame back
						// to the start frame.
						float startFrameScaled = m_animatedComponents.TransitionEndFrame / m_animatedComponents.TotalAnimDuration;
						float endFrameScaled = m_animatedComponents.TransitionStartFrame / m_animatedComponents.TotalAnimDuration;

						normalisedAnimeTime = startFrameScaled + transitionScalar * (endFrameScaled - startFrameScaled);

						if (transitionScalar >= 1.0f)
						{
							m_animTimer = 0.0f;

							// Once back in Off, a new icon can be chosen when the lock allows.
							m_animatedComponents.AnimState = AnimatedComponents.EAnimState.Off;
						}
						else if ((m_iconState == EIconState.Button && showingButtonPrompt) || (m_iconState == EIconState.Turret && turretActive && !showingButtonPrompt))
						{
							// If the icon being hidden is wanted again, the transition flips back
							// on with the same mirrored timer, but only after the state lock has
							// run out.
							if (m_stateChangeTimer >= m_animatedComponents.StateLockDuration)
							{
								m_stateChangeTimer = 0.0f;

								m_animTimer = m_animatedComponents.TransitionDuration - m_animTimer;

								m_animatedComponents.AnimState = AnimatedComponents.EAnimState.TransitionOn;
							}
						}
						break;
					}

					case AnimatedComponents.EAnimState.Idle:
					{
						// Holds at the transition end frame.
						normalisedAnimeTime = m_animatedComponents.TransitionEndFrame / m_animatedComponents.TotalAnimDuration;

						AnimatedComponents.EAnimState transitionState = AnimatedComponents.EAnimState.Idle;
						if (m_stateChangeTimer >= m_animatedComponents.StateLockDuration)
						{
							// After the lock, the turret icon hides when a button prompt appears
							// or the turret ends, and the button icon hides when its prompt ends;
							// a turret with an active buff starts looping instead.
							if ((m_iconState == EIconState.Turret && (showingButtonPrompt || !turretActive)) || (m_iconState == EIconState.Button && !showingButtonPrompt))
							{
								transitionState = AnimatedComponents.EAnimState.TransitionOff;
							}
							else if (m_iconState == EIconState.Turret && buffActive)
							{
								transitionState = AnimatedComponents.EAnimState.Looping;
							}
						}

						if (transitionState != AnimatedComponents.EAnimState.Idle)
						{
							m_animTimer = 0.0f;

							m_stateChangeTimer = 0.0f;

							m_animatedComponents.AnimState = transitionState;
						}
						break;
					}

					case AnimatedComponents.EAnimState.Looping:
					{
						m_animTimer += Time.deltaTime;

						bool looped = false;
						// Drops whole loops and keeps the remainder. A LoopDuration of zero or
						// less counts every frame as one whole loop.
						while (m_animTimer >= m_animatedComponents.LoopDuration)
						{
							// Set on each wrap, so an exit is considered only on a wrap made after
							// the lock has run out; for example, a LoopDuration of 0.5 and a timer
							// of 1.2 leave 0.2 after two wraps.
							looped = m_stateChangeTimer >= m_animatedComponents.StateLockDuration;
							if (m_animatedComponents.LoopDuration <= 0.0f)
							{
								m_animTimer = 0.0f;
								break;
							}
							m_animTimer -= m_animatedComponents.LoopDuration;
						}

						float loopScalar = 1.0f;
						if (m_animatedComponents.LoopDuration > 0.0f)
						{
							loopScalar = Engine.GenericUtils.Clamp(m_animTimer / m_animatedComponents.LoopDuration, 0.0f, 1.0f);
						}

						float startFrameScaled = m_animatedComponents.LoopStartFrame / m_animatedComponents.TotalAnimDuration;
						float endFrameScaled = m_animatedComponents.LoopEndFrame / m_animatedComponents.TotalAnimDuration;

						normalisedAnimeTime = startFrameScaled + loopScalar * (endFrameScaled - startFrameScaled);

						// Exits happen only at loop boundaries: when a button prompt appears or
						// the buff ends, the state goes to Idle if the turret is still active and
						// to TransitionOff otherwise.
						if (looped)
						{
							if (showingButtonPrompt || !buffActive)
							{
								m_animTimer = 0.0f;

								m_stateChangeTimer = 0.0f;

								m_animatedComponents.AnimState = turretActive ? AnimatedComponents.EAnimState.Idle : AnimatedComponents.EAnimState.TransitionOff;
							}
						}
						break;
					}
				}

				if (m_animatedComponents.StateAnimator != null)
				{
					// Pushes the normalised time to the progress behaviour, which is fetched
					// lazily from the animator.
					m_animatedComponents.StateAnimator.Progress = normalisedAnimeTime;
				}

				// The timer stops growing once the lock duration is reached; the transitions above
				// reset it to zero.
				if (m_stateChangeTimer < m_animatedComponents.StateLockDuration)
				{
					m_stateChangeTimer += Time.deltaTime;
				}
			}
		}

		/// <summary>
		/// Serialized animation settings plus the live state of the icon state machine; frame
		/// values are divided by the clip length in seconds, so they act as times within the clip.
		/// </summary>
		[Serializable]
		private class AnimatedComponents
		{
			[SerializeField] private RectTransform m_root = null;
			[SerializeField] private Animator m_animator = null;
			/// <summary>
			/// Minimum time in seconds before the icon state machine may change state again.
			/// </summary>
			[SerializeField] private float m_stateLockDuration = 0.5f;
			[SerializeField] private float m_transitionStartFrame = 0.0f;
			[SerializeField] private float m_transitionEndFrame = 0.0f;
			[SerializeField] private float m_loopStartFrame = 0.0f;
			[SerializeField] private float m_loopEndFrame = 0.0f;
			[SerializeField] private float m_transitionDuration = 0.0f;
			[SerializeField] private float m_loopDuration = 0.0f;

			private float m_totalAnimDuration = 0.0f;

			private EAnimState m_animState = EAnimState.Off;
			private GDAnimationBehaviourProgressBar m_stateAnimator = null;

			public RectTransform Root
			{
				get { return m_root; }
			}

			public float TransitionStartFrame
			{
				get { return m_transitionStartFrame; }
			}

			public float TransitionEndFrame
			{
				get { return m_transitionEndFrame; }  
			}

			public float LoopStartFrame
			{
				get { return m_loopStartFrame; }
			}

			public float LoopEndFrame
			{
				get { return m_loopEndFrame; }  
			}

			public float TransitionDuration
			{
				get { return m_transitionDuration; }
			}

			public float LoopDuration
			{
				get { return m_loopDuration; }
			}

			public float StateLockDuration
			{
				get { return m_stateLockDuration; }
			}

			public EAnimState AnimState
			{
				get
				{
					return m_animState;
				}

				set
				{
					m_animState = value;
				}
			}

			public GDAnimationBehaviourProgressBar StateAnimator
			{
				get
				{
					// Fetched from the animator on first use and cached from then on.
					if (m_stateAnimator == null && m_animator != null)
					{
						m_stateAnimator = m_animator.GetBehaviour<GDAnimationBehaviourProgressBar>();
					}

					return m_stateAnimator;
				}
			}

			public float TotalAnimDuration
			{
				get
				{
					// Read from the first clip on animator layer 0 and cached once non-zero; while
					// it is zero, each call tries again.
					if (m_totalAnimDuration == 0.0f && m_animator != null)
					{
						AnimatorClipInfo[] animatorInfo = m_animator.GetCurrentAnimatorClipInfo(0);
						if (animatorInfo != null && animatorInfo.Length > 0)
						{
							AnimatorClipInfo curAnimatorInfo = animatorInfo[0];
							m_totalAnimDuration = curAnimatorInfo.clip.length;
						}
					}

					return m_totalAnimDuration;
				}
			}

			public enum EAnimState
			{
				Off,
				TransitionOn,
				Looping,
				Idle,
				TransitionOff
			}
		}	

		/// <summary>
		/// Button-prompt UI, plus the prompt and targeting entrant the icon was last built for,
		/// which Update compares against to detect changes.
		/// </summary>
		[Serializable]
		private class TargetedButtonComponents
		{
			[SerializeField] private UiAlphaScale 		m_root = null;
			[SerializeField] private UiImage 			m_buttonIcon = null;
			[SerializeField] private UiText 			m_buttonIconText = null;

			/// <summary>
			/// Starts at BUTTON_MAX (no prompt), so the first real prompt differs from it and
			/// triggers a rebuild.
			/// </summary>
			private CommonGamePad.CommonButtons 		m_cachedButtonPrompt = CommonGamePad.CommonButtons.BUTTON_MAX;
			private GDEntrantObject 					m_cachedTargetingEntrant = null;

			public UiAlphaScale Root
			{
				get { return m_root; }
			}

			public UiImage ButtonIcon
			{
				get { return m_buttonIcon; }
			}

			public UiText ButtonIconText
			{
				get { return m_buttonIconText; }
			}

			public GDEntrantObject TargetingEntrant
			{
				get
				{
					return m_cachedTargetingEntrant;
				}

				set
				{
					m_cachedTargetingEntrant = value;
				}
			}

			public CommonGamePad.CommonButtons ButtonPrompt
			{
				get
				{
					return m_cachedButtonPrompt;
				}

				set
				{
					m_cachedButtonPrompt = value;
				}
			}
		}

		[Serializable]
		private class TurretBuffComponents
		{
			[SerializeField] private RectTransform		m_root = null;
			[SerializeField] private UiImage m_buttonIcon = null;

			private CommonGamePad.CommonButtons 		m_cachedButtonPrompt = CommonGamePad.CommonButtons.BUTTON_MAX;

			public RectTransform Root
			{
				get { return m_root; }
			}

			public UiImage ButtonIcon
			{
				get { return m_buttonIcon; }
			}

			public CommonGamePad.CommonButtons ButtonPrompt
			{
				get
				{
					return m_cachedButtonPrompt;
				}

				set
				{
					m_cachedButtonPrompt = value;
				}
			}
		}

		/// <summary>
		/// Distance-to-scale settings for the scalar element: distances between the min and max map
		/// to 0..1 through the curve, then to a scale between MinScale and MaxScale.
		/// </summary>
		[Serializable]
		private class ZoomScalar
		{
			[SerializeField] private RectTransform m_scalarElement = null;
			[SerializeField] private float 	m_minDistanceToCamera = 30.0f;
			[SerializeField] private float 	m_maxDistanceToCamera = 30.0f;
			[SerializeField] private float 	m_minScale = 0.8f;
			[SerializeField] private float 	m_maxScale = 1.2f;

			[SerializeField] private AnimationCurve m_scaleCurve = new AnimationCurve();

			public RectTransform ScalarElement
			{
				get { return m_scalarElement; }
			}

			public float MinDistanceToCamera
			{
				get { return m_minDistanceToCamera; }
			}

			public float MaxDistanceToCamera
			{
				get { return m_maxDistanceToCamera; }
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

		private enum EIconState
		{
			None,
			Turret,
			Button
		}

		/// <summary>
		/// Seconds into the current transition or loop; it is mirrored when a transition reverses
		/// and reset on most state changes.
		/// </summary>
		private float 		m_animTimer = 0.0f;

		/// <summary>
		/// Owner persona cached on link; it picks the local-lead or non-local intro timeline and
		/// supplies the tint colour.
		/// </summary>
		private Persona 				m_cachedPersona = null;

		/// <summary>
		/// Last name state whose colour was applied to the name text.
		/// </summary>
		private GDOsdWorldComponentNameIndicator.ENameState m_cachedNameState = GDOsdWorldComponentNameIndicator.ENameState.Standard;
	}
}
