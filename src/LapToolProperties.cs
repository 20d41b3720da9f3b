/*
 * Defines the LapTool asset, which is loaded at startup and holds the levels and vehicles to cycle
 * through. It also holds the time scale that both speeds up play and rescales reported times, and
 * the lap count that reported totals are divided by. The two array classes are non-generic
 * subclasses of the engine's generic array, so the asset's fields can be declared as serialized
 * concrete types.
 */
using UnityEngine;
using Engine;

[System.Serializable]
public class LevelSetupArray : Engine.ExtendedArray<Engine.LevelSetup>
{
    public LevelSetupArray( int size )
        : base( size )
    {
    }
}

[System.Serializable]
public class VehiclePropertiesArray : Engine.ExtendedArray<Gameplay.VehicleProperties>
{
    public VehiclePropertiesArray( int size )
        : base( size )
    {
    }
}

[System.Serializable]
[Engine.GameAsset( GameAssetType.UI, FriendlyName = "LapTool", LoadAtStartup = true )]
[Engine.DebugLogOptions( 0xc95bae, typeof( LapToolProperties ), ShowLog = Engine.DebugEntryManager.ShowLogMode.ForceOff, ShowTimeStamp = false, ShowHierarchyIndicator = true, ShowPropertyLayout = true )]
public class LapToolProperties : Engine.GVDB.GVDBAsset
{
    /// <summary>
    /// Private and without SerializeField, so it is not saved with the asset.
    /// </summary>
    private bool m_active;

    /// <summary>
    /// The level order here is the order in which the lap tool visits levels.
    /// </summary>
    [UnityEngine.SerializeField]
    private LevelSetupArray m_levels = new LevelSetupArray( 0 );

    /// <summary>
    /// Every level is run once with each vehicle, in this order.
    /// </summary>
    [UnityEngine.SerializeField]
    private VehiclePropertiesArray m_vehicles = new VehiclePropertiesArray( 0 );

    [UnityEngine.SerializeField]
    private bool m_hideScene = true;

    [UnityEngine.SerializeField]
    private bool m_hideGame = true;

    /// <summary>
    /// The lap tool applies this value to Time.timeScale while active, and multiplies finish times
    /// by it. A value of 10 therefore runs races ten times faster while reports stay in real-time
    /// units.
    /// </summary>
    [UnityEngine.SerializeField]
    private float m_timeScale = 10.0f;

    /// <summary>
    /// Used as the divisor for the average lap time in each report, so it should match the laps
    /// actually raced.
    /// </summary>
    [UnityEngine.SerializeField]
    private int m_lapCount = 10;

    public bool Activated
    {
        get
        {
            return m_active;
        }

        set
        {
            m_active = value;
        }
    }

    public LevelSetupArray Levels
    {
        get
        {
            return m_levels;
        }

        set
        {
            m_levels = value;
        }
    }

    public VehiclePropertiesArray Vehicles
    {
        get
        {
            return m_vehicles;
        }

        set
        {
            m_vehicles = value;
        }
    }

    public bool HideScene
    {
        get
        {
            return m_hideScene;
        }

        set
        {
            m_hideScene = value;
        }
    }

    public bool HideGame
    {
        get
        {
            return m_hideGame;
        }

        set
        {
            m_hideGame = value;
        }
    }

    public float TimeScale
    {
        get
        {
            return m_timeScale;
        }

        set
        {
            m_timeScale = value;
        }
    }

    public int LapCount
    {
        get
        {
            return m_lapCount;
        }

        set
        {
            m_lapCount = value;
        }
    }
}
