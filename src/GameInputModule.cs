using System.Collections.Generic;
using Engine;
using UnityEngine;


/// <summary>
/// Stores controller input, and the types of controllers connected, and also which type of controller was last used.
/// </summary>
public class GameInputModule : GameModule
{
    /// <summary>
    /// Set by the constructor, so the most recently constructed module is the one Instance()
    /// returns.
    /// </summary>
    private static GameInputModule s_instance = null;

    public enum eInputType
    {
        SinglePlayer,
        Multiplayer
    };

    /// <summary>
    /// Several names share value 0, so Mouse and UnityPad use the same icon index as X360Pad.
    /// </summary>
    public enum eDeviceIcons
    {
        X360Pad = 0,
        XbOnePad = 1,
        PS4Pad = 2,
        SteamPad = 3,
        Keyboard = 4,
        Mouse = 0,
        UnityPad = 0
    };

    /// <summary>
    /// Values step by 1000 and XInputPad is 0; code that buckets devices by thousands depends on
    /// this spacing.
    /// </summary>
    public enum eDeviceType
    {
        XInputPad = 0000,
        XbOnePad = 1000,
        PS4Pad = 2000,
        SteamPad = 3000,
        Keyboard = 4000,
        Mouse = 5000,
        UnityPad = 6000
    };

    /// <summary>
    /// Compares and hashes the enum directly, so a dictionary keyed by device type can skip the
    /// default enum comparer.
    /// </summary>
    public struct DeviceTypeComparer : IEqualityComparer<eDeviceType>
    {
        public bool Equals(eDeviceType x, eDeviceType y)
        {
            return x == y;
        }

        public int GetHashCode(eDeviceType obj)
        {
            return (int)obj;
        }
    }


    private InputProvider[] m_allInputProviders = null;
    private InputProvider[] m_connectedInputProviders = null;
    /// <summary>
    /// Only the first this-many entries of m_connectedInputProviders are valid; the rest are null.
    /// </summary>
    private int m_connectedInputProvidersLength = 0;
    private InputProvider m_lastValidInputProvider = null;
    private bool m_hasFocus = true;
    private InputCollector m_anyInputCollector = null;
    /// <summary>
    /// Bit i is set when provider i was connected on the last focused update. Indices wrap at 32,
    /// so the mask only holds while there are at most 32 providers.
    /// </summary>
    private int m_connectedLastFrameMask = 0;
    private eInputType m_inputType;

    // Internal.
    public InputProvider[] ConnectedInputProviders
    {
        set { m_connectedInputProviders = value; }
        get { return m_connectedInputProviders; }
    }
    // External.
    public InputProvider[] AllInputProviders { get { return m_allInputProviders; } }

    // Member functions

    public static GameInputModule Instance()
    {
        return s_instance;
    }

    public InputProvider LastValidInputProvider
    {
        get { return m_lastValidInputProvider; }
    }

    public GameInputModule()
    {
        s_instance = this;
    }

    // Returns an InputProvider that can be used to block player input, or null
    public InputProvider CheckForPressStart()
    {
        // Without focus, and unless the boot config allows it, no pad can claim start.
        if (m_hasFocus || BootConfig.Instance.AllowInputWithoutFocus)
        {
            // Providers are scanned in connected-list order, so the lowest connected index wins
            // when several press start together.
            for (int i = 0; i < m_connectedInputProvidersLength; i++)
            {
                if (m_connectedInputProviders[i].IsStartPressed())
                {
                    return m_connectedInputProviders[i];
                }
            }
        }
        return null;
    }

    /// Method called by GameManager to initialise input module, it
    // must be called before using this module.
    public override void Initialise()
    {
        m_allInputProviders = new InputProvider[] {
        new XInputPad(0),
        new XInputPad(1),
        new XInputPad(2),
        new XInputPad(3),
        new SteamController(),
        new SteamController(),
        new SteamController(),
        new SteamController(),
        new KeyboardWin() };

        // Sized to hold every provider, so the rebuild in Update can never overflow it.
        m_connectedInputProviders = new InputProvider[m_allInputProviders.Length];
        m_connectedInputProvidersLength = 0;

        // Runs one scan before the collector exists, so the connected list is filled before first
        // use; the null check at the end of Update covers this call.
        Update();
        m_anyInputCollector = new InputCollector();
        for (int i = 0; i < m_allInputProviders.Length; ++i)
        {
            m_anyInputCollector.AddInputProvider(m_allInputProviders[i], false);
        }
    }

    // Cleanup function.
    public override void OnGameManagerDestroy()
    {
        m_allInputProviders = null;
        m_connectedInputProviders = null;
    }

    /// Method called every frame - number of active gamepads is bounded by render limits (local players, which
    // in current cases is 4 players, i.e. 4 times a 3D scene from a different camera position, and fill rate is
    // the main constraint).
    /// Order of returned gamepads remains consistent across screens (1:A, 2:B, 3:C, 4:D)
    public override void Update()
    {

        // Scan input provider to determine presence of connnected input devices.
        int ninputProviders = m_allInputProviders.Length;
        if (m_hasFocus || BootConfig.Instance.AllowInputWithoutFocus)
        {
            // All peripherals are read on each update call, needed mainly for internal peripherals that update
            // the state of peripheral buttons per time slice.
            int connectedDevices = 0;

            for (int iInputProv = 0; iInputProv < ninputProviders; iInputProv++)
            {
                // A change in this mask is what triggers a rebuild of the connected list, so it
                // has to be worked out every frame.
                if (m_allInputProviders[iInputProv].IsConnected())
                    connectedDevices |= (1 << (iInputProv & 31));
                // Every provider is updated, connected or not, so that each device's button state
                // keeps advancing per time slice.
                m_allInputProviders[iInputProv].Update();
            }

            // Rebuild the list of connected peripherals?
            if (connectedDevices != m_connectedLastFrameMask)
            {
                int list_idx = 0;
                for (int iInputProv = 0; iInputProv < ninputProviders; iInputProv++)
                {
                    // Clearing while compacting is safe because list_idx never runs ahead of
                    // iInputProv, so no entry is cleared after it has been filled.
                    m_connectedInputProviders[iInputProv] = null;

                    if (m_allInputProviders[iInputProv].IsConnected())
                    {
                        m_connectedInputProviders[list_idx++] = m_allInputProviders[iInputProv];
                    }
                }
                m_connectedInputProvidersLength = list_idx;
            }
            // The mask is left alone while unfocused, so any device changes made during that time
            // are picked up on the next focused frame.
            m_connectedLastFrameMask = connectedDevices;
        }
        else
        {
            for (int iInputProv = 0; iInputProv < ninputProviders; iInputProv++)
            {
                // While unfocused, inputs are zeroed rather than read, so stale presses never leak
                // into gameplay.
                m_allInputProviders[iInputProv].ZeroInput();
            }
        }

        // Check for last used device no longer being connected.
        if (m_lastValidInputProvider != null && !m_lastValidInputProvider.IsConnected())
        {
            eDeviceType type = m_lastValidInputProvider.GetDeviceType();
            m_lastValidInputProvider = null;
            // Falls back to another connected device of the same type; with several matches, the
            // last in the list is kept.
            for (int i = 0; i < m_connectedInputProvidersLength; i++)
            {
                if (m_connectedInputProviders[i].GetDeviceType() == type)
                {
                    m_lastValidInputProvider = m_connectedInputProviders[i];
                }
            }
        }

        // Check new devices, and use latest attempt.
        for (int i = 0; i < m_connectedInputProvidersLength; i++)
        {
            // The first provider activated this frame wins and overrides the fallback above.
            if (m_connectedInputProviders[i].ActivatedThisFrame())
            {
                m_lastValidInputProvider = m_connectedInputProviders[i];
                break;
            }
        }

        // Initial state?  Push down enumerator.
        if (m_lastValidInputProvider == null)
        {
            // Priority order is Steam pad (3), then other pads (1), then keyboard or mouse (4);
            // the numbers act only as tags, not as a ranking. PS4Pad has no case, so it is never
            // picked here.
            int priority = -1;
            InputProvider selection = null;
            for (int i = 0; i < m_connectedInputProvidersLength; i++)
            {
                if (m_connectedInputProviders[i] == null)
                    continue;

                eDeviceType newDevice = m_connectedInputProviders[i].GetDeviceType();

                switch (newDevice)
                {
                    case eDeviceType.SteamPad:
                        priority = 3;
                        selection = m_connectedInputProviders[i];
                        break;
                    case eDeviceType.XInputPad:
                    case eDeviceType.XbOnePad:
                    case eDeviceType.UnityPad:
                        if (priority != 3)
                        {
                            priority = 1;
                            selection = m_connectedInputProviders[i];
                        }
                        break;
                    case eDeviceType.Keyboard:
                    case eDeviceType.Mouse:
                        if (priority != 3 && priority != 1)
                        {
                            priority = 4;
                            selection = m_connectedInputProviders[i];
                        }
                        break;

                }
            }
            m_lastValidInputProvider = selection;

        }
        if (m_anyInputCollector != null)
        {
            m_anyInputCollector.Update(true);
        }
    }


    public override void OnApplicationFocus(bool focus)
    {
        m_hasFocus = focus;
    }

    public void SetInputType(eInputType typeId = eInputType.SinglePlayer)
    {
        m_inputType = typeId;
    }

    public eInputType GetInputType()
    {
        return m_inputType;
    }

    // Accessors:
    public InputProvider GetFirstValidInputProvider()
    {
        // Reads slot 0 without checking the count; it is null when nothing is connected, and it
        // throws if called before Initialise.
        if (m_connectedInputProviders[0] != null)
        {
            return m_connectedInputProviders[0];
        }
        return null;
    }

    /// <summary>
    /// Returns the first connected input of the given type, or null.
    /// </summary>
    public InputProvider GetFirstInputOfType(eDeviceType type)
    {
        for (int i = 0; i < m_connectedInputProvidersLength; i++)
        {
            if (m_connectedInputProviders[i].GetDeviceType() == type)
            {
                return m_connectedInputProviders[i];
            }
        }
        return null;
    }

    public InputProvider[] GetAllConnectedControllers(out int connectedControllerCount)
    {
        connectedControllerCount = m_connectedInputProvidersLength;
        // Returns the internal array, not a copy; callers must stop at the count and must not hold
        // on to it across an Update that rebuilds it.
        return m_connectedInputProviders;
    }

    public InputCollector GetAnyInput()
    {
        return m_anyInputCollector;
    }
};
