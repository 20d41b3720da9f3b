/*
 * Steps through every pairing of configured level and vehicle, and reports the race result of each
 * pairing to listeners. SetActive(true) speeds up game time, turns off error popups and selects
 * the first pairing. Each later Increment(true) publishes a report for the finished race and then
 * advances, vehicles first and then levels. When the pairings run out, it marks progress complete
 * and deactivates, which restores normal time and reloads the error handler options. The
 * properties come from the LapTool asset, which must be loaded before SetActive or Increment are
 * used.
 */
using UnityEngine;

public class LapToolModule : Engine.GameModule
{
    public delegate void OnReportEntryDelegate( LapToolReportEntry entry );

    private LapToolCurrentState m_currentState;
    private LapToolProperties m_properties;
    private bool m_activated;
    /// <summary>
    /// Set by the constructor and cleared on game manager destroy, so Instance() returns null
    /// outside that span.
    /// </summary>
    private static LapToolModule s_instance = null;

    /// <summary>
    /// The event is static, so subscribers receive reports from whichever instance publishes them.
    /// </summary>
    public static event OnReportEntryDelegate OnReportEntry
    {
        add
        {
            s_onReportEntry += value;
        }

        remove
        {
            s_onReportEntry -= value;
        }
    }

    private static OnReportEntryDelegate s_onReportEntry;

    public LapToolModule()
    {
        s_instance = this;
    }

    public LapToolCurrentState CurrentState
    {
        get { return m_currentState; }
    }

    public LapToolProperties Properties
    {
        get { return m_properties; }
    }

    public bool Activated
    {
        get { return m_activated; }
    }

    public static LapToolModule Instance()
    {
        return s_instance;
    }

    /// <summary>
    /// If assets are not loaded yet, fetching the properties waits for the load event.
    /// </summary>
    public override void Initialise()
    {
        if ( Engine.GameAssetSystem.IsLoaded() )
        {
            OnGameAssetsLoaded();
        }
        else
        {
            Engine.GameAssetSystem.OnGameAssetsLoaded += OnGameAssetsLoaded;
        }
    }

    public override void OnGameManagerDestroy()
    {
        s_instance = null;
    }

    private void OnGameAssetsLoaded()
    {
        m_properties = Engine.GameAssetSystem.GetAsset<LapToolProperties>();
    }

    public override void Update()
    {
    }

    /// <summary>
    /// Does nothing when no one has subscribed.
    /// </summary>
    public void AddReportEntry( LapToolReportEntry entry )
    {
        if ( s_onReportEntry != null )
        {
            s_onReportEntry( entry );
        }
    }

    /// <summary>
    /// Repeating the current state is ignored, so the time scale and error options are only applied
    /// on a real change.
    /// </summary>
    public void SetActive( bool active )
    {
        if ( m_activated == active )
        {
            return;
        }

        ShowSceneAndGame( !active );

        Time.timeScale = active ? m_properties.TimeScale : 1.0f;

        m_activated = active;

        if ( active )
        {
            // A fresh state has no track or vehicle, so the Increment call below finds neither and
            // selects level 0 with vehicle 0.
            m_currentState = new LapToolCurrentState();

            Increment( false );

            var options = new Engine.ErrorHandlerOptions();

            options.PauseOnPopup = false;
            options.PopupOnAssert = false;
            options.PopupOnError = false;
            options.PopupOnException = false;
            options.PopupOnWarning = false;

            Engine.ErrorHandler.Instance().Options = options;
        }
        else
        {
            Engine.ErrorHandler.Instance().LoadOptions();
        }
    }

    /// <summary>
    /// Returns true when the move went to a new level and false when it stayed on the same level.
    /// Also returns false when every level is done and the tool has deactivated.
    /// </summary>
    public bool Increment( bool publishReport )
    {
        if ( publishReport )
        {
            var local = Gameplay.EntrantSystem.Instance().LocalLeadEntrant;
            var levelFlow = Gameplay.LevelFlow.Instance() as Gameplay.LevelFlowRace;

            Gameplay.LevelFlowRace.FinishEntry finishEntry = new Gameplay.LevelFlowRace.FinishEntry();

            // A report is only published if the local lead entrant has a finish entry.
            if ( levelFlow.GetEntrantFinishEntry( local, out finishEntry ) )
            {
                var report = new LapToolReportEntry();

                report.m_trackName = m_currentState.m_trackName;
                report.m_vehicle = m_currentState.m_vehicle;
                report.m_death = local.Persona.GetDAO<Player.DAOPlayerStats>().NumberOfDeathsInEvent;
                // Race time is multiplied by the time scale, and the average divides by the
                // configured lap count. For example, a finish time of 30 at scale 10 gives 300,
                // and with 10 laps the average is 30. A lap count of zero would not throw but
                // gives a non-finite average.
                report.m_totalTime = finishEntry.FinishTime * m_properties.TimeScale;
                report.m_averageLapTime = report.m_totalTime / m_properties.LapCount;

                AddReportEntry( report );
            }
        }

        // Despite the name, this holds the number of configured levels.
        int incremented = m_properties.Levels.Length;
        int level = -1;

        for ( int i = 0; i < incremented; i++ )
        {
            // Levels are matched by name, so level setups with duplicate names resolve to the
            // first one.
            if ( m_properties.Levels[i].name == m_currentState.m_trackName )
            {
                level = i;
                break;
            }
        }

        bool levelIncremented = false;

        int maxVehicles = m_properties.Vehicles.Length;

        int vehiclePosition = -1;

        for ( int i = 0; i < maxVehicles; i++ )
        {
            if ( m_properties.Vehicles[i] == m_currentState.m_vehicle )
            {
                vehiclePosition = i;
                break;
            }
        }

        // Advances to the next vehicle. A vehicle that is not found (-1) becomes 0.
        vehiclePosition++;

        // Wrapping past the last vehicle, or an unknown track, moves on to the next level,
        // starting again at vehicle 0.
        if ( ( vehiclePosition >= maxVehicles ) || ( level < 0 ) )
        {
            levelIncremented = true;

            vehiclePosition = 0;
            level++;

            if ( level >= incremented )
            {
                m_currentState.m_percentage = 1;

                SetActive( false );

                return false;
            }
        }

        m_currentState.m_trackName = m_properties.Levels[level].name;
        m_currentState.m_vehicle = m_properties.Vehicles[vehiclePosition];
        // Progress is the index of the pairing over the total number of pairings. For example,
        // with 3 levels and 4 vehicles, level 1 and vehicle 2 give (4+2)/12 = 0.5.
        m_currentState.m_percentage = ( level * maxVehicles + vehiclePosition ) / ( float )( maxVehicles * incremented );

        return levelIncremented;

    }

    public void ShowSceneAndGame( bool show )
    {
    }

    public class LapToolReportEntry
    {
        public Gameplay.VehicleProperties m_vehicle;
        public string m_trackName;
        public double m_averageLapTime;
        public double m_totalTime;
        public int m_death;
    }

    public class LapToolCurrentState
    {
        public string m_trackName;
        public Gameplay.VehicleProperties m_vehicle;
        public float m_percentage;
    }
}
