/*
 * Defines the settings every game mode shares: the design layers needed when the mode loads, an
 * optional mode-specific weapon with its UI data, and action arrays for game end, timer start and
 * stop, and overtime. It also holds localisation tags for the mode's name and three descriptions,
 * plus switches for whether the mode is offered and whether weapons are on. Values live in
 * serialized fields behind read-only properties. OnEnable is an empty virtual hook that subclasses
 * such as the elimination settings override to prepare derived data, calling this base version
 * first.
 */
using System;
using UnityEngine;

namespace Gameplay
{
    /// -------------------------------------------------------------------------------------------------
    [Serializable]
    public class DesignLayers : Engine.ExtendedArray< Engine.LevelLayer >
    {
        /// <summary>
        /// Passes the size straight to Engine.ExtendedArray; the required layers field below is
        /// built with size 1.
        /// </summary>
        public DesignLayers( int size ) : base( size ) { }
    }

    /*_________________________________________________________________________________________________
    * Game Mode Properties
    * Base class for all game mode properties
    *_______________________________________________________________________________________________*/
    /// -------------------------------------------------------------------------------------------------

    [Serializable]
    public class GameModeProperties
    {
        //Layers that are required for the correct functioning of this mode. Can be configured per-mode.
        [SerializeField]    
        [Tooltip("Which design layers are required when loading this mode")]
        private DesignLayers    m_requiredLayers = new DesignLayers( 1 );

        /// ---------------------------------------------------------------------------------------------
        [Tooltip("An ability that is specific to this game mode and available to all vehicles")]
        [SerializeField]    protected   GameDesign.GDWeaponEntry     m_customWeapon;

        [Tooltip("The UI properties of the custom weapon")]
        [SerializeField]    protected   UI.UiWeapon                  m_customWeaponProperties;

        [Tooltip("Actions to trigger at the end of a game")]
        [SerializeField]    protected   GameDesign.GDActionArray     m_eventFinishedActions;
        [Tooltip("Actions to trigger when the timer starts ticking (start of a game)")]
        [SerializeField]    protected   GameDesign.GDActionArray     m_timerStartActions;
        [Tooltip("Actions to trigger when the timer stops ticking (end of game)")]
        [SerializeField]    protected   GameDesign.GDActionArray     m_timerStopActions;
        /// <summary>
        /// Kept as a raw string and returned as-is by TimeRemainingParameter. Unlike the zoom
        /// parameter in the elimination settings, no hash is cached for it.
        /// </summary>
        [Tooltip("The time remaining parameter")]
        [SerializeField]    private string                          m_timerUiAudioParameter;
        [Tooltip("Actions to trigger when overtime mode is activated")]
        [SerializeField]    protected   GameDesign.GDActionArray     m_overtimeTriggeredActions;
        /// <summary>
        /// Sets the overtime length, 30.0 by default, which OvertimeDuration exposes.
        /// </summary>
        [Tooltip("The state that gets applied when carrying the flag")]
        [SerializeField]    protected   float                       m_overtimeDuration = 30.0f;

        // Localisation tag
        [Tooltip("Localisation tag for game mode")]
        [SerializeField]    protected   string                      m_localisationTag;

        [Tooltip("Description 1 for game mode")]
        [SerializeField]    protected   string                      m_description1Tag;

        [Tooltip("Description 2 for game mode")]
        [SerializeField]    protected   string                      m_description2Tag;

        [Tooltip("Description 3 for game mode")]
        [SerializeField]    protected   string                      m_description3Tag;

        /// <summary>
        /// Both switches default to true, so a new mode is listed and has weapons unless either is
        /// turned off on the asset.
        /// </summary>
        [Tooltip("Whether the game mode is enabled and accessible within the UI")]
        [SerializeField]    private     bool                        m_enabled = true;
        [Tooltip("Whether the vehicle weapons are enabled or disabled in this game mode")]
        [SerializeField]    private     bool                        m_enableWeapons = true;

        public bool Enabled
        {
            get { return m_enabled; }
        }

        public bool EnableWeapons
        {
            get { return m_enableWeapons; }
        }

        /// <summary>
        /// Returns the held DesignLayers instance, so callers all see the same layers object.
        /// </summary>
        public DesignLayers RequiredDesignLayers { get { return m_requiredLayers; } }

        public float OvertimeDuration { get { return m_overtimeDuration; } }
        public GameDesign.GDWeaponEntry CustomWeapon { get { return m_customWeapon; } }
        public UI.UiWeapon CustomWeaponProperties { get { return m_customWeaponProperties; } }
        public GameDesign.GDActionArray EventFinishedActions { get { return m_eventFinishedActions; } }
        public GameDesign.GDActionArray TimerStartedActions { get { return m_timerStartActions; } }
        public GameDesign.GDActionArray TimerStoppedActions { get { return m_timerStopActions; } }
        public GameDesign.GDActionArray OvertimeTriggeredActions { get { return m_overtimeTriggeredActions; } }
        public string TimeRemainingParameter { get { return m_timerUiAudioParameter; } }

        public string LocalisationTag { get { return m_localisationTag; } }
        public string Description1Tag { get { return m_description1Tag; } }
        public string Description2Tag { get { return m_description2Tag; } }
        public string Description3Tag { get { return m_description3Tag; } }

        /// <summary>
        /// Empty here. Overrides should call base.OnEnable first, as the elimination settings do,
        /// so that any setup placed here still runs.
        /// </summary>
        public virtual void OnEnable()
        {

        }
    }
}
