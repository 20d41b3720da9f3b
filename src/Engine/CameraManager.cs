using System;
using System.Collections.Generic;
using UnityEngine;
using Engine.UI;
using Engine.Graphics;
using GameDesign;
using Engine.Audio;

namespace Engine
{
	#region Classes (6)
	/// <summary>
	/// Game module that owns one CameraDirector per render camera. Indices 0..CameraID count-1 are
	/// the built-in player cameras created at startup, in enum order, so a CameraID cast to int is
	/// a valid director index. Scene cameras are appended after them and removed again when their
	/// scene unloads.
	/// </summary>
	public class CameraManager : GameModule
	{
        /// <summary>
        /// Culling mask for the VFX child camera. 0x02 selects layer 1 only.
        /// </summary>
        public const int VfxDepthRenderLayerMask = 0x02;

        #region Member Variables

        //Array of all render cameras used in the game
        private List<CameraDirector> m_renderCameraDirectors;

        //Array of all camera behaviours defined in the game
        private List <CameraLogic> m_cameraLogics;

        //Array of all post process behaviours defined for the game
        private List <PostProcessLogic> m_postProcessLogics;
        //Reference to the OSD Camera in the scene
        private Camera m_osdCamera;

        // Reference to the boot camera, used at start up for preloading
        private Camera m_bootCamera;

        //Debug mode data
        int m_currentDebugCameraLogic;
        bool m_debugCameraActive = false;

        //singleton
        static private CameraManager s_instance = null;

        int m_screenWidth, m_screenHeight;
        SplitScreenMode m_screenMode;

        /// <summary>
        /// Indexed by (int)CameraSplitScreenMode, so the order must match that enum. The rects are
        /// normalised viewport coordinates with the origin at the bottom left, which is why the
        /// "BOTTOM" and "TOP" quad entries differ in y. NONE and DISABLED give a zero-sized
        /// viewport.
        /// </summary>
        private static Rect[] s_splitScreenModeRect =
        {
            new Rect(0.0f, 0.0f, 0.0f, 0.0f),  //SplitScreenMode.NONE
            new Rect(0.0f, 0.0f, 0.0f, 0.0f),  //SplitScreenMode.DISABLED
            new Rect(0.0f, 0.0f, 1.0f, 1.0f),  //SplitScreenMode.FULL_SCREEN
            new Rect(0.0f, 0.5f, 1.0f, 0.5f),  //SplitScreenMode.DOUBLE_HORIZ_TOP
            new Rect(0.0f, 0.0f, 1.0f, 0.5f),  //SplitScreenMode.DOUBLE_HORIZ_BOTTOM
            new Rect(0.0f, 0.0f, 0.5f, 1.0f),  //SplitScreenMode.DOUBLE_VERT_LEFT
            new Rect(0.5f, 0.0f, 0.5f, 1.0f),  //SplitScreenMode.DOUBLE_VERT_RIGHT
            new Rect(0.0f, 0.5f, 0.5f, 0.5f),  //SplitScreenMode.QUAD_SCREEN_TOP_LEFT
            new Rect(0.5f, 0.5f, 0.5f, 0.5f),  //SplitScreenMode.QUAD_SCREEN_TOP_RIGHT
            new Rect(0.0f, 0.0f, 0.5f, 0.5f),  //SplitScreenMode.QUAD_SCREEN_BOTTOM_LEFT
            new Rect(0.5f, 0.0f, 0.5f, 0.5f),  //SplitScreenMode.QUAD_SCREEN_BOTTOM_RIGHT
        };

        /// <summary>
        /// These are resolved once, when the type initialises. A layer name missing from the
        /// project gives a mask of 0, so that layer is simply not excluded or raycast.
        /// </summary>
        static private int s_uiNoDepthNoPostProcessLayerMask = LayerMask.GetMask("UI_NoDepth_NoPP");
        static private int s_uiOSDLayerMask                  = LayerMask.GetMask("UI_OSD");
        static private int s_ui3DSelectableLayerMask         = LayerMask.GetMask("UI_3DSelectable");

        #endregion
        #region Static Helpers

        /// <summary>
        /// Every viewport is letterboxed or pillarboxed to this width/height ratio, roughly 43:18.
        /// </summary>
        private static float s_forcedAspectRatio = 2.3888888f;

        #endregion

        #region Properties (0)
        #endregion
        #region Initialisation / Destruction
	
        /// <summary>
        /// The first instance becomes the singleton. Later instances are constructed but never
        /// reachable through Instance().
        /// </summary>
        public CameraManager()
        {
            if (s_instance == null)
            {
                s_instance = this;
            }
            else
            {

            }
        }
    
        public override void OnGameManagerDestroy()    
        {
            s_instance = null;
        }

        /// <summary>
        /// Throws if either "OSDCamera" or "BootCamera" is missing from the loaded scenes, because
        /// Find returns null.
        /// </summary>
        public override void Initialise()
        {
            m_debugCameraActive = false;
            m_currentDebugCameraLogic = 0;

            m_osdCamera = GameObject.Find("OSDCamera").GetComponent<Camera>();

            m_bootCamera = GameObject.Find("BootCamera").GetComponent<Camera>();
        }

        #endregion
        #region General Public Methods

        
	    public static CameraManager Instance()
	    {
		    return s_instance;
	    }

        /// <summary>
        /// Order matters here. The logic lists must exist before CreateStartupRenderCameras
        /// registers scene camera logics into them. SetDefaultCameraBehaviour then needs both the
        /// directors and those scene logics.
        /// </summary>
        public override void OnFinishedProcessingPreloadedScenes()
        {
            
            // create and initialise all the camera logics ready for movement and changes
            CreateDefaultCameraLogics();
            
            m_postProcessLogics = new List<PostProcessLogic>();

            // create all the CameraDirectors which manage our cameras
            CreateStartupRenderCameras();

            // this will initialise things like which camera logic each camera will be assigned
            SetDefaultCameraBehaviour();
        }

        public override void OnSceneLoaded( string scene ) {
            CreateSceneRenderCameras(scene);
        }

        public override void OnSceneWillStartUnloading(string scene) {
            RemoveSceneRenderCamerasAndLogics(scene);
        }

        /// <summary>
        /// Logics are updated before directors, so each director blends this frame's logic data
        /// rather than last frame's.
        /// </summary>
        public override void LateUpdate()
        {
            
            // update all the camera logics first, they are not specifically linked to any camera
            // and so will be applied to different cameras as required
            for ( int i = 0; i < m_cameraLogics.Count; i++ )
            {
                m_cameraLogics[ i ].Update();
                m_cameraLogics[i].ApplyCameraEffects();
            }

            for ( int i = 0; i < m_postProcessLogics.Count; i++ )
            {
                m_postProcessLogics[i].Update();
                m_postProcessLogics[i].ApplyPostProcessEffects();
            }


            // now update each director (which will update behaviours, lerp between or shake
            // behaviours etc as appropriate) and apply that information to the attached render
            // camera as appopriate.
            for ( int i = 0; i < m_renderCameraDirectors.Count; i++ )
            {
                m_renderCameraDirectors[ i ].Update( );
            }

            // Detects a window resize and rebuilds every viewport at the forced aspect ratio.
            // SetSplitScreenMode records the new size, so this runs once per change.
            if (m_screenWidth != Screen.width || m_screenHeight != Screen.height)
            {
                SetSplitScreenMode(m_screenMode);
            }
        }

        /// <summary>
        /// Index 2 is the FULL_SCREEN rect.
        /// </summary>
        public static Rect CalculateFullScreenViewport() {
            return GetViewportBasedOnDesiredAspectRatio( s_splitScreenModeRect[ 2 ] );
        }

        public Camera GetOSDCamera()
        {
            return m_osdCamera;
        }

        public int GetCameraCount()
        {
            return m_renderCameraDirectors.Count;
        }

        /// <summary>
        /// Returns the first director whose camera name matches exactly, or -1 if none does.
        /// </summary>
        public int GetCameraIndex(string name)
        {
            int retVal = -1;
            int entries = m_renderCameraDirectors.Count;
            for (int i = 0; i < entries; i++)
            {
                CameraDirector director = m_renderCameraDirectors[i];
                if (director.RenderCamera.GetName().Equals(name))
                {
                    retVal = i;
                    break;
                }
            }
            return retVal;
        }

        public IRenderCamera GetCamera( int index )
        {
            // Out-of-range indices return null here. Most other index-based methods throw instead.
            if (m_renderCameraDirectors == null || index >= m_renderCameraDirectors.Count || index < 0)
            {
                return null;
            }
            return m_renderCameraDirectors[ index ].RenderCamera;
        }

        public IRenderCamera GetCamera( CameraID id )
        {
            return GetCamera( (int) id );
        }

        public CameraDirector GetCameraDirector( int index )
        {
            if ( index >= m_renderCameraDirectors.Count || index < 0)
            {
                return null;
            }

            return m_renderCameraDirectors[ index ];
        }

        public CameraDirector GetCameraDirector( CameraID id )
        {
            return GetCameraDirector( (int) id );
        }

        public int GetCameraLogicCount()
        {
            return m_cameraLogics.Count;
        }

        public CameraLogic GetCameraLogic( int index )
        {
            return m_cameraLogics[ index ];
        }

        /// <summary>
        /// Throws if id has no director, because GetCameraDirector returns null for a bad index.
        /// </summary>
        public CameraLogic GetCurrentCameraLogic( CameraID id )
        {
            return GetCameraDirector((int)id).CurrentLogic;
        }

        public PostProcessLogic GetCurrentPostProcesssLogic( CameraID id )
        {
            return GetCameraDirector((int)id).CurrentPostProcessLogic;
        }

        public bool IsDebugCameraActive()
        {
            return m_debugCameraActive;
        }
        /// <summary>
        /// Linear search. Only logics of type CameraLogicSceneCam are compared, and null is
        /// returned when none wraps the given camera.
        /// </summary>
        public CameraLogicSceneCam FindSceneCameraLogic( Camera camera )
        {
            int logicCount = m_cameraLogics.Count;
            for ( int i = 0; i < logicCount; i++ ) {
                CameraLogicSceneCam logic = m_cameraLogics[ i ] as CameraLogicSceneCam;

                if ( logic != null) {
                    if ( logic.CameraComponent == camera ) {
                        return logic;
                    }
                }
            }

            return null;
        }
		#endregion
        #region General / Static Camera Methods

        /// <summary>
        /// Switching to the logic that is already current does nothing. A null current logic is
        /// treated as start-up: the new logic is activated with no previous logic and no
        /// transition. Otherwise a transition blends from PreviousLogic to the new logic when both
        /// a transition and a non-zero duration are given; while a highlight is set, it blends from
        /// the highlight instead.
        /// </summary>
        public void SetCameraLogic( int cameraIndex, CameraLogic logic, CameraTransition transition = null, float desiredTransitionDuration = 0.0f, bool snapshotPreviousLogic = true)
        {
            CameraDirector director = m_renderCameraDirectors[ cameraIndex ];

            if (director.CurrentLogic == null)
            {

                // no initialised camera director to manage logic
                // change, so will likely be an initial start-up change.

                director.CurrentLogic = logic;
                director.CurrentLogic.OnActivate(null);

            }
            else if (director.CurrentLogic == logic)
            {
                // no action necessary, we are already this behaviour
            }
            else
            {
                // A previous logic still left over from an unfinished blend is deactivated before
                // it gets replaced below.
                if (director.PreviousLogic != null)
                {
                    director.PreviousLogic.OnDeactivate(logic);
                }
                
                CameraLogic oldLogic = director.CurrentLogic;

                // The incoming logic is activated before the outgoing one is deactivated, so
                // OnActivate can still read oldLogic's state.
                logic.OnActivate(oldLogic);

                // tell the previous camera logic to unwind itself 
                // as it will no longer be used by any cameras
                // A transition runs one blend at a time: while a highlight is set, the highlight's
                // blend out takes it, below.
                if (transition == null || desiredTransitionDuration == 0.0f || director.HighlightLogic != null)
                {
                    // no transition for it here, so just snap to new camera logic
                    director.PreviousLogic = null;
                    director.Transition = null;

                    oldLogic.OnDeactivate(logic);
                }
                else
                {
                    // During a running blend, oldLogic alone is not what is on screen.
                    // Snapshotting the director's actual current state makes the new blend start
                    // from the rendered pose, without a pop.
                    if (snapshotPreviousLogic || director.IsTransitioning)
                    {
                        // sets previous logic (and thus starting point of new transition)
                        // to be a snapshot of the current state of the rendering camera.
                        director.PreviousLogic = new CameraLogicSnapshot(director);

                        oldLogic.OnDeactivate(logic);
                    }
                    else
                    {
                        // Without a snapshot, oldLogic stays live as the blend's start point, so
                        // it is not deactivated yet.
                        director.PreviousLogic = oldLogic;
                    }

                    director.Transition = transition;
                    director.Transition.Start(director.PreviousLogic.Data, logic.Data, desiredTransitionDuration);
                }

                // store the new current logic
                director.CurrentLogic = logic;
                // Audio mixing and listener attenuation follow the camera logic (a scene camera's
                // director has no listener). Any active highlight is also ended, blending to the new
                // logic with the transition.
                AudioSystem.Instance().m_flowManager.ActivateMixing(logic.AudioMixingSoundEventDescription);
                if (director.AudioListener != null)
                {
                    director.AudioListener.SetScaleFactor(logic.AudioAttenuationScalingFactor);
                }

                StopCameraHighlight(cameraIndex, transition, desiredTransitionDuration);
            }

        }

        public void SetCameraLogic(CameraID id, CameraLogic logic, CameraTransition transition = null, float transitionDuration = 0f, bool snapshotPreviousLogic = true)
        {
            SetCameraLogic( (int)id, logic, transition, transitionDuration, snapshotPreviousLogic);
        }

        /// <summary>
        /// Does nothing when highlightLogic is already the active highlight. With no transition or
        /// a zero duration the highlight applies immediately.
        /// </summary>
        public void StartCameraHighlight( int cameraIndex, CameraLogic highlightLogic, CameraTransition transition = null, float desiredTransitionDuration = 0.0f)
        {
            CameraDirector director = m_renderCameraDirectors[cameraIndex];

            if (director.HighlightLogic != highlightLogic)
            {
                if (director.HighlightLogic != null)
                {
                    director.HighlightLogic.OnDeactivate(highlightLogic);
                }
                
                highlightLogic.OnActivate(director.CurrentLogic);


                if (desiredTransitionDuration > 0 && transition != null )
                {
                    director.HighlightTransitionIn = transition;

                    // The blend into the highlight starts from the director's current blended
                    // state, not from CurrentLogic.Data.
                    CameraLogicData data;                    
                    director.GetCurrentState(out data);
                    director.HighlightTransitionIn.Start(data, highlightLogic.Data, desiredTransitionDuration);
                }
                else
                {
                    director.HighlightTransitionIn = null;
                }

                // store the new current logic
                director.HighlightLogic = highlightLogic;
            }

        }

        public void StartCameraHighlight(CameraID id, CameraLogic logic, CameraTransition transition = null, float transitionDuration = 0f)
        {
            StartCameraHighlight( (int)id, logic, transition, transitionDuration);
        }

        /// <summary>
        /// With a transition, HighlightLogic is left set while HighlightTransitionOut blends from
        /// the highlight back to the current state. Without one, the highlight is cleared at once.
        /// </summary>
        public void StopCameraHighlight( int cameraIndex, CameraTransition transition = null, float desiredTransitionDuration = 0.0f)
        {
            CameraDirector director = m_renderCameraDirectors[cameraIndex];

            if (director.HighlightLogic != null)
            {
                if ( desiredTransitionDuration > 0 && transition != null)
                {
                    director.HighlightTransitionOut = transition;
                    
                    CameraLogicData data;
                    director.GetCurrentState(out data);
                    director.HighlightTransitionOut.Start(director.HighlightLogic.Data, data, desiredTransitionDuration);
                }
                else
                {
                    director.HighlightLogic = null;
                    director.HighlightTransitionOut = null;
                }
            }

        }

        public void StopCameraHighlight(CameraID id, CameraTransition transition = null, float transitionDuration = 0f)
        {
            StopCameraHighlight((int)id, transition, transitionDuration);
        }

        /// <summary>
        /// OnInitialise runs only after the logic is in the list, so it is updated from the next
        /// LateUpdate.
        /// </summary>
        public T CreateCameraLogic<T>() where T: CameraLogic, new()
        {
            T newCameraLogic = new T();
	        
            m_cameraLogics.Add( newCameraLogic );
            newCameraLogic.OnInitialise();

	        return newCameraLogic;
        }
        
        /// <summary>
        /// T must have a public constructor that takes a single PostProcessLogic. Activator throws
        /// at runtime otherwise.
        /// </summary>
        public T CreatePostProcessLogic<T>(PostProcessLogic template) where T : PostProcessLogic
        {
            var newPostProcessLogic = (T)Activator.CreateInstance(typeof(T), template);

            m_postProcessLogics.Add( newPostProcessLogic );
            newPostProcessLogic.OnInitialise();

            return newPostProcessLogic;
        }

        /// <summary>
        /// A blend that references the destroyed logic is dropped along with it, so no director
        /// transitions from or to a dead logic.
        /// </summary>
        public void DestroyCameraLogic( CameraLogic logic )
        {
            logic.OnDestroy();

            // also need to make sure we forget about this
            // logic in any manager if it's referenced there.
            for (int i = 0; i < m_renderCameraDirectors.Count; i++)
            {
                CameraDirector director = m_renderCameraDirectors[i];
                bool clearTransitions = false;

                if (director.CurrentLogic == logic)
                {
                    director.CurrentLogic = null;
                    clearTransitions = true;
                }


                if (director.PreviousLogic == logic)
                {
                    director.PreviousLogic = null;
                    clearTransitions = true;
                }

                if (clearTransitions )
                {
                    director.Transition = null;
                }
            }

            // from the camera list too
            m_cameraLogics.Remove( logic );
        }

        public void EnableCamera( int cameraIndex )
        {
            m_renderCameraDirectors[ cameraIndex ].IsEnabled = true;
        }

        public void EnableCamera(CameraID id)
        {
            EnableCamera( (int) id );
        }

        public void DisableCamera( int cameraIndex )
        {
            m_renderCameraDirectors[ cameraIndex ].IsEnabled = false;
        }

        public void DisableCamera(CameraID id)
        {
            DisableCamera( (int) id );
        }

        public void DisableAllCameras()
        {
            int count = GetCameraCount();
            for ( int i = 0; i < count; i++ )
            {
                DisableCamera( i );
            }
        }

        public void SetEnabled( int cameraIndex, bool enabled )
        {
            m_renderCameraDirectors[ cameraIndex ].IsEnabled = enabled;
        }

        public void SetEnabled(CameraID id, bool enabled)
        {
            SetEnabled( (int) id, enabled );
        }

        /// <summary>
        /// Mutes every other camera unless it is itself solo, so several cameras can be solo at
        /// once.
        /// </summary>
        public void EnableSolo( int cameraIndex )
        {
            for ( int i = 0; i < m_renderCameraDirectors.Count; i++ )
            {
                CameraDirector director = m_renderCameraDirectors[ i ];

                if ( i == cameraIndex )
                {
                    director.IsSolo = true;
                    director.IsMuted = false;
                }
                else
                {
                    if ( !director.IsSolo )
                    {
                        director.IsMuted = true;
                    }
                }
            }
        }

        public void EnableSolo(CameraID id)
        {
            EnableSolo( (int) id );
        }

        /// <summary>
        /// When other solos remain, this camera becomes muted, because it is no longer among the
        /// soloed cameras. When none remain, every camera is unmuted.
        /// </summary>
        public void DisableSolo( int cameraIndex )
        {
            m_renderCameraDirectors[ cameraIndex ].IsSolo = false;
            bool solosAreActive = false;

            // need to update un-muted cameras
            for ( int j = 0; j < m_renderCameraDirectors.Count; j++ )
            {
                if ( m_renderCameraDirectors[ j ].IsSolo )
                {
                    solosAreActive = true;
                    break;
                }
            }

            // no more solo cameras - so unmute all regardless
            if ( !solosAreActive )
            {
                for ( int l = 0; l < m_renderCameraDirectors.Count; l++ )
                {
                    m_renderCameraDirectors[ l ].IsMuted = false;
                }
            }
            else
            {
                m_renderCameraDirectors[ cameraIndex ].IsMuted = true;
            }
        }

        public void DisableSolo(CameraID id)
        {
            DisableSolo( (int) id );
        }

        public void SetSolo( int cameraIndex, bool solo )
        {
            if ( solo != m_renderCameraDirectors[ cameraIndex ].IsSolo )
            {
                if ( solo )
                {
                    EnableSolo( cameraIndex );
                }
                else
                {
                    DisableSolo( cameraIndex );
                }
            }
        }

        public void SetSolo(CameraID id, bool solo)
        {
            SetSolo( (int) id, solo );
        }


        /// <summary>
        /// A solo camera leaves solo first, so the muted flag is not overridden by solo state.
        /// </summary>
        public void EnableMuted( int cameraIndex )
        {
            if ( m_renderCameraDirectors[ cameraIndex ].IsSolo )
            {
                DisableSolo( cameraIndex );
            }

            m_renderCameraDirectors[ cameraIndex ].IsMuted = true;
        }

        public void EnableMuted(CameraID id)
        {
            EnableMuted( (int) id );
        }

        /// <summary>
        /// While any solo is active, unmuting joins the solo group, because that is the only
        /// unmuted state allowed.
        /// </summary>
        public void DisableMuted( int cameraIndex )
        {
            bool soloCamera = false;

            // need to update un-muted cameras
            for ( int j = 0; j < m_renderCameraDirectors.Count; j++ )
            {
                if ( m_renderCameraDirectors[ j ].IsSolo )
                {
                    soloCamera = true;
                    break;
                }
            }

            if ( soloCamera )
            {
                EnableSolo( cameraIndex );
            }
            else
            {
                m_renderCameraDirectors[ cameraIndex ].IsMuted = false;
            }
        }

        public void DisableMuted(CameraID id)
        {
            DisableMuted( (int) id );
        }

        public void SetMuted( int cameraIndex, bool muted )
        {
            if ( muted != m_renderCameraDirectors[ cameraIndex ].IsMuted )
            {
                if ( muted )
                {
                    EnableMuted( cameraIndex );
                }
                else
                {
                    DisableMuted( cameraIndex );
                }
            }
        }

        public void SetMuted(CameraID id, bool muted)
        {
            SetMuted( (int) id, muted );
        }

        public void SetDebugMode( int cameraIndex, bool debugMode )
        {
            m_renderCameraDirectors[ cameraIndex ].IsDebugMode = debugMode;
        }

        public void SetDebugMode(CameraID id, bool debugMode)
        {
            SetDebugMode( (int) id, debugMode );
        }

        /// <summary>
        /// Walks only the CameraID-indexed directors, so scene cameras keep their viewports. The
        /// screen size is cached so LateUpdate can detect resizes.
        /// </summary>
        public void SetSplitScreenMode( SplitScreenMode splitScreenMode )
        {
            m_screenMode = splitScreenMode;
            int count = EnumUtils.Count<CameraID>();
            for ( int i = 0; i < count; i++ )
            {
                CameraSplitScreenMode mode = CameraSplitScreenBindings.Get( (CameraID) i, splitScreenMode );                
                // update viewport dependent of splitscreen mode
                m_renderCameraDirectors[ i ].RenderCamera.SetViewport( GetViewportBasedOnDesiredAspectRatio( s_splitScreenModeRect[ (int) mode] ) );
            }

            m_screenWidth = Screen.width;
            m_screenHeight = Screen.height;
        }

        public void SetRenderScale(float renderScale)
        {
            int count = m_renderCameraDirectors.Count;
            for (int i = 0; i < count; i++)
                m_renderCameraDirectors[i].RenderCamera.SetRenderScale(renderScale);
        }

        public void DisableBootCamera()
        {
            m_bootCamera.enabled = false;
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Fits the forced aspect ratio inside the screen and centres it. Ratios equal to two
        /// decimals (truncated) count as matching, and targetViewport is then just clamped.
        /// Example: on a 1920x1080 screen the ratio is 1.778, below 2.389. excess = 1 - 1.778/2.389
        /// ≈ 0.256, which gives the rect (0, 0.128, 1, 0.744). Note that on a mismatched screen
        /// targetViewport is ignored, so split-screen rects become the full letterboxed area.
        /// </summary>
        public static Rect GetViewportBasedOnDesiredAspectRatio( Rect targetViewport )
        {
            Rect fullScreenRect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);

            float deviceAspectRatio = (float)Screen.width / (float)Screen.height;

            if ((int)(deviceAspectRatio * 100.0f)/100.0f == (int)(s_forcedAspectRatio *100.0f)/100.0f ) {
                fullScreenRect.Set(Math.Max(0.0f, targetViewport.x), 
                                   Math.Max(0.0f, targetViewport.y),
                                   Math.Min(1.0f, targetViewport.width), 
                                   Math.Min(1.0f, targetViewport.height));
            }
            else if (deviceAspectRatio > s_forcedAspectRatio)
            {
                // ratio wider than the forced ratio -> sides of display have been cut off
                // calculate how much width has been lost and shrink viewport width accordingly.
                float excessWidthRatio = 1.0f - (s_forcedAspectRatio / deviceAspectRatio);
                fullScreenRect.Set(excessWidthRatio / 2.0f, 0.0f, 1.0f - excessWidthRatio, 1.0f);
            }
            else
            {
                // ratio narrower than the forced ratio -> top and bottom of display have been cut off
                // calculate how much height has been lost and shrink viewport height accordingly.
                float excessHeightRatio = 1.0f - (deviceAspectRatio/ s_forcedAspectRatio);
                fullScreenRect.Set(0.0f, excessHeightRatio / 2.0f, 1.0f, 1.0f - excessHeightRatio);
            }

            return fullScreenRect;
        }


        /// <summary>
        /// A null current logic is treated as start-up. Passing null later clears the current logic
        /// and deactivates the old one without activating anything.
        /// </summary>
        public void SetPostProcessLogic(int cameraIndex, PostProcessLogic newPostProcessLogic) {
            CameraDirector director = m_renderCameraDirectors[ cameraIndex ];

            if ( director.CurrentPostProcessLogic == null )
            {
                // no initialised camera director to manage logic
                // change, so will likely be an initial start-up change.

                director.CurrentPostProcessLogic = newPostProcessLogic;


                if (director.CurrentPostProcessLogic != null)
                {
                    director.CurrentPostProcessLogic.OnActivate(null);
                }
            }
            else if ( director.CurrentPostProcessLogic != newPostProcessLogic )
            {
                if (director.CurrentPostProcessLogic != null)
                {
                    // and the previous logic.
                    director.PreviousPostProcessLogic = director.CurrentPostProcessLogic;
                    director.PreviousPostProcessLogic.OnDeactivate(newPostProcessLogic);
                }

                // store the new current logic
                director.CurrentPostProcessLogic = newPostProcessLogic;

                if (director.CurrentPostProcessLogic != null)
                {
                    director.CurrentPostProcessLogic.OnActivate(director.PreviousPostProcessLogic);
                }
            }
        }

        public void SetPostProcessLogic(CameraID id, PostProcessLogic logic)
        {
            SetPostProcessLogic( (int) id, logic );        
        }

        public int GetPostProcessLogicCount()
        {
            return m_postProcessLogics.Count;
        }

        public PostProcessLogic GetPostProcessLogic( int index )
        {
            return m_postProcessLogics[ index ];
        }

        public void AddPostProcessLogic( PostProcessLogic ppLogic )
        {
            m_postProcessLogics.Add(ppLogic);
            ppLogic.OnInitialise();
        }


        public void DestroyPostProcessLogic( PostProcessLogic logic )
        {
            logic.OnDestroy();

            // also need to make sure we forget about this
            // logic in any manager if it's referenced there.
            for ( int i = 0; i < m_renderCameraDirectors.Count; i++ )
            {
                CameraDirector director = m_renderCameraDirectors[ i ];

                if ( director.CurrentPostProcessLogic == logic )
                {
                    director.CurrentPostProcessLogic = null;
                }

                if ( director.PreviousPostProcessLogic == logic )
                {
                    director.PreviousPostProcessLogic = null;
                }

            }


            // from the camera list too
            m_postProcessLogics.Remove( logic );
        }      

        

        /// <summary>
        /// Builds this hierarchy: name -&gt; {VFX child camera at depth 1, main camera at depth 2,
        /// audio listener}. The main camera renders after the VFX camera. The director starts
        /// disabled until a logic is assigned.
        /// </summary>
        private void CreateRenderCamera( CameraID cameraID, GameObject cameraRoot, string name )
        {
            const int vfxDepth = 1;//VFX On top of everything else      
            const int mainDepth = 2;

            GameObject cameraObject = new GameObject(name);
            cameraObject.hideFlags = HideFlags.DontSave;



            GameObject cameraVFXChild = new GameObject(name + "_MainCamera_VFXDepth");
            cameraVFXChild.transform.SetParent(cameraObject.transform);
            cameraVFXChild.hideFlags = HideFlags.DontSave;

            // we need a child VFX cam to run into the same 
            // render texture as the main cam, this creates that
            Camera vfxCamera = cameraVFXChild.AddComponent<Camera>();
            vfxCamera.depth = vfxDepth;
            vfxCamera.cullingMask = VfxDepthRenderLayerMask;
            vfxCamera.clearFlags = CameraClearFlags.Nothing;
            vfxCamera.hdr = false;//dont need this for alpha blended VFX
            vfxCamera.renderingPath = RenderingPath.Forward;
            vfxCamera.depthTextureMode = DepthTextureMode.None;
            vfxCamera.useOcclusionCulling = false;
            VFXCameraAttachment vfxAttach = cameraVFXChild.AddComponent<VFXCameraAttachment>();



            GameObject cameraMainChild = new GameObject(name + "_MainCamera");
            cameraMainChild.transform.SetParent(cameraObject.transform);
            cameraMainChild.hideFlags = HideFlags.DontSave;


            // We need a camera component to do camera things.
            Camera camera = cameraMainChild.AddComponent<Camera>();

            camera.depth = mainDepth;
            // The main camera excludes the no-depth UI, OSD and hidden layers. Those are drawn by
            // other cameras.
            camera.cullingMask = ~( s_uiNoDepthNoPostProcessLayerMask | s_uiOSDLayerMask | (int) GameDesign.GDConstants.HiddenObjectsMask);
            camera.clearFlags = CameraClearFlags.Skybox;
            camera.backgroundColor = Color.black;
            camera.hdr = true;
            camera.renderingPath = RenderingPath.DeferredShading;

            // used for 3D UI
            PhysicsRaycasterNoAlloc raycaster = cameraMainChild.AddComponent<PhysicsRaycasterNoAlloc>();            
            raycaster.eventMask = s_ui3DSelectableLayerMask;

            PostProcessCameraBinding_PreTransparent preTransparentBinding = cameraMainChild.AddComponent<PostProcessCameraBinding_PreTransparent>();
            PostProcessCameraBinding_PostTransparent postTransparentBinding = cameraMainChild.AddComponent<PostProcessCameraBinding_PostTransparent>();

            PostProcessGameCameraAttachment gameCameraAttachment = cameraMainChild.AddComponent<PostProcessGameCameraAttachment>();

            // Both post-process bindings share one game camera attachment.
            preTransparentBinding.SetPostProcessGameCameraAttachment(gameCameraAttachment);
            postTransparentBinding.SetPostProcessGameCameraAttachment(gameCameraAttachment);

            cameraMainChild.AddComponent<TransparentShadows>();

            // create the spatial audio listener component for this camera
            GameObject audioListenerGameObject = new GameObject(name + "_AudioListener");
            audioListenerGameObject.transform.SetParent(cameraObject.transform);
            audioListenerGameObject.hideFlags = HideFlags.DontSave;

            AkAudioListener listener = audioListenerGameObject.AddComponent<AkAudioListener>();
            // The listener id equals the CameraID value, so each player slot gets a distinct Wwise
            // listener.
            listener.listenerId = (int)cameraID;
            
            // note we need to do this initially, as it seems the listeners need 
            // to be disabled when they are not being updated to support 
            // multiple listeners (split screen etc).
            listener.SetEnabled(false);

            // add a rendercamera component to the parent
            // so that it uses the camera and render texture
            // on this component for its rendering
            RenderCameraComponent renderComponent = cameraObject.AddComponent<RenderCameraComponent>();

            // Parenting happens after all components are added. vfxAttach.Init then runs against
            // the complete hierarchy.
            cameraObject.transform.SetParent( cameraRoot.transform );


            vfxAttach.Init();

            // we do not currently have a behaviour available by
            // default to assign to the camera, but lets make sure 
            // it is not rendering until we have one that will run.
            CameraDirector director = new CameraDirector( renderComponent, listener );
            director.IsEnabled = false;

            m_renderCameraDirectors.Add( director );
        }

        /// <summary>
        /// Wraps an existing scene camera. It has no audio listener and starts disabled. Its logic
        /// and post-process logic are registered so they update each frame.
        /// </summary>
        private void CreateRenderCamera(Camera camera, bool preloaded )
        {            
            // Register existing rendering camera
            SceneCamera sceneCamera = new SceneCamera( camera, preloaded );
            CameraDirector director = new CameraDirector( sceneCamera, null );
            director.IsEnabled = false;
            m_renderCameraDirectors.Add( director );


            // add fixed camera behaviour, in our case we are replicating what the camera was already doing
            m_cameraLogics.Add(sceneCamera.AttachedLogic);
            sceneCamera.AttachedLogic.OnInitialise();
            m_postProcessLogics.Add(sceneCamera.AttachedPostProcessLogic);
            sceneCamera.AttachedPostProcessLogic.OnInitialise();
        }

        private void CreateStartupRenderCameras()
        {
            // create a root object to store the cameras in.
            GameManager gameMgr = GameManager.Instance();

            // Objects created between Begin and End go to the root scene, so they survive scene
            // unloads.
            gameMgr.BeginAddGameObjectsToRootScene();

            GameObject parentObj = new GameObject("RenderCameras");

            // always - need a cam to clear the back buffer up on startup, 
            // as we wont get rendering until it runs at least once!
            GameObject clearCamObject = new GameObject("ClearBackBufferCamera");
            clearCamObject.transform.SetParent(parentObj.transform);
            clearCamObject.hideFlags = HideFlags.DontSave;

            Camera clearCamera = clearCamObject.AddComponent<Camera>();
            clearCamera.depth = 0;
            clearCamera.cullingMask = 0;
            clearCamera.clearFlags = CameraClearFlags.SolidColor;
            clearCamera.backgroundColor = Color.black;
            clearCamera.renderingPath = RenderingPath.Forward;
            clearCamera.depthTextureMode = DepthTextureMode.None;

            int numCams = EnumUtils.Count<CameraID>();

            m_renderCameraDirectors = new List<CameraDirector>();

            string[] camNames = EnumUtils.Names<CameraID>();

            for (int i = 0; i < numCams; i++)
            {
                CreateRenderCamera((CameraID)i, parentObj, camNames[i]);
            }

            gameMgr.EndAddGameObjectsToScene();

            // Preloaded scenes were loaded before the directors list existed, so their cameras are
            // registered here instead of in OnSceneLoaded.
            var preloadedScenes = gameMgr.PreloadedSceneNames;

            for (int i = 0; i < preloadedScenes.Length; i++) {                
                CreateSceneRenderCameras( preloadedScenes[i] );
            }
        }

        /// <summary>
        /// The list is always empty at this point, so the loop never runs. This only allocates
        /// m_cameraLogics.
        /// </summary>
        private void CreateDefaultCameraLogics()
        {

            m_cameraLogics = new List<CameraLogic>();

            for ( int i = 0; i < m_cameraLogics.Count; i++ )
            {
                m_cameraLogics[i].OnInitialise();
            }
        }
        
        void CreateSceneRenderCameras( string sceneName )
        {
            var scene = GameManager.Instance().GetSceneByName(sceneName);
            var objs = scene.GetRootGameObjects();
            for (int i = 0; i < objs.Length; i++) {
                var cams = objs[i].GetComponentsInChildren<Camera>();
                for (int j = 0; j < cams.Length; j++) {
                    CreateRenderCamera( cams[j], false );
                }
            }
        }

        /// <summary>
        /// If a render camera is using a logic which will soon disappear, 
        /// snapshot its current state to keep it stable until a new CameraLogic
        /// is set on that RC
        /// </summary>
        void SnapshotCameraLogic( CameraLogic logic )
        {
            CameraLogicSnapshot snapshot = null;
            for ( int i = 0; i < m_renderCameraDirectors.Count; i++ ) {
                var director = m_renderCameraDirectors[i];

                if ( director.PreviousLogic == logic ) {
                    if ( snapshot == null ) {
                        snapshot = new CameraLogicSnapshot( logic );
                    }

                    director.PreviousLogic = snapshot;
                }

                if ( director.CurrentLogic == logic ) {
                    if ( snapshot == null ) {
                        snapshot = new CameraLogicSnapshot( logic );
                    }

                    director.CurrentLogic = snapshot;
                }
            }
        }

        /// <summary>
        /// Only cameras whose GameObject is in the unloading scene are removed. Their logics are
        /// snapshotted first, so any director still showing them keeps a stable pose.
        /// </summary>
        void RemoveSceneRenderCamerasAndLogics( string sceneName )
        {
            // must iterate backwards due to removal
            for ( int i = m_renderCameraDirectors.Count-1; i >= 0; i-- ) {
                var director = m_renderCameraDirectors[i];

                if ( director.RenderCamera.GetCameraType() == CameraType.Scene ) {
                    var renderCam = director.RenderCamera as SceneCamera;

                    var sceneCam = renderCam.GetCameraObject();
                    if ( sceneCam.gameObject.scene.name.Equals( sceneName ) ) {
                        SnapshotCameraLogic( renderCam.AttachedLogic );
                        m_cameraLogics.Remove(renderCam.AttachedLogic);
                        m_postProcessLogics.Remove(renderCam.AttachedPostProcessLogic);
                        m_renderCameraDirectors.RemoveAt(i);
                    }
                }
            }
        }   

        /// <summary>
        /// The first registered scene camera's logic becomes GameCamera0's logic, and no transition
        /// is used.
        /// </summary>
        private void SetDefaultCameraBehaviour(){

            // for each logic
            // find first scene cam and assign it to the game camera
            for ( int i = 0 ; i < m_cameraLogics.Count; i++ ){
                CameraLogicSceneCam logic = m_cameraLogics[i] as CameraLogicSceneCam;

                // will be null for non-base camera logic types
                if ( logic != null ) {
                    SetCameraLogic( CameraID.GameCamera0, logic );
                    break;
                }   
            }
        }  
        
        /// <summary>
        /// Right stick held plus D-pad down enters debug mode, copying the enabled cameras' logics.
        /// Each later press advances to the next logic marked InDebugCameraRotation. Passing the
        /// end exits debug mode and drops the debug camera's solo.
        /// </summary>
        private void UpdateDebugCameraBehaviour()
        {
            GameInputModule gameInput = GameManager.Instance().GetGameModule<GameInputModule>();
            if ( gameInput != null )
            {
                InputCollector input = gameInput.GetAnyInput();
                if ( input != null )
                {
                    UiGamePad gamePad = input.UiGamePad;
                    if(gamePad.GetButtonHeld(CommonGamePad.CommonButtons.BUTTON_RIGHT_STICK) && gamePad.GetButtonPressed(CommonGamePad.CommonButtons.BUTTON_DPAD_DOWN))
                    {
                        if(m_debugCameraActive == false)
                        {
                            m_currentDebugCameraLogic = 0;
                            m_debugCameraActive = true;
                            for(int i = 0; i < m_renderCameraDirectors.Count; ++i)
                            {
                                CameraDirector director = m_renderCameraDirectors[i];
                                if(director.IsEnabled == true)
                                {
                                    SetCameraLogic(CameraID.DebugCamera, director.CurrentLogic);
                                }
                            }
                        }
                        else
                        {
                            do
                            {
                                m_currentDebugCameraLogic++;
                            }while(m_currentDebugCameraLogic < m_cameraLogics.Count && m_cameraLogics[m_currentDebugCameraLogic].InDebugCameraRotation == false);

                            if(m_currentDebugCameraLogic >= m_cameraLogics.Count)
                            {
                                m_debugCameraActive = false;
                                DisableSolo((int)CameraID.DebugCamera);
                            }
                        }

                        if(m_debugCameraActive == true && m_currentDebugCameraLogic < m_cameraLogics.Count)
                        {
                            CameraLogic cameraLogic = m_cameraLogics[m_currentDebugCameraLogic];
                            SetCameraLogic(CameraID.DebugCamera, cameraLogic);
                            EnableSolo((int)CameraID.DebugCamera);
                        }
                    }                    
                }                    
            }
        }        
        #endregion
	}
    #endregion
}
