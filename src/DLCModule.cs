/*
 * Tracks which skin packs the player owns by mapping each Steam DLC id to one or more ContentID
 * values and asking Steam whether that DLC is installed. Initialise builds a two-entry table and
 * registers an install callback. EnumerateDLC clears every entry's enabled flag and then sets it
 * again for each installed DLC, so ownership reflects only the latest enumeration. IsDLCAvailable
 * combines that ownership with a server configuration flag that controls whether a skin is offered
 * for purchase. A Steam install notification re-enumerates and then raises DLCChanged, so
 * listeners read fresh state; errors from Steam calls are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Engine;
using Steamworks;
using UnityEngine;

public class DLCModule : GameModule
{
    /// <summary>
    /// One platform item: its Steam id as a decimal string, the skins it unlocks, and whether the
    /// last enumeration found it installed.
    /// </summary>
    private class DLCEntry
    {
        public string m_platformContentId;
        public List<ContentID> m_contentIds;
        public bool m_enabled;
    }

    public enum ContentID
    {
        DLCPack_Skin1 = 0,
        DLCPack_Skin2,
        DLCPack_Skin3,
        DLCPack_Skin4,
        DLCPack_Skin5,
        DLCPack_Skin6,
        /// <summary>
        /// Count of skins, not a real pack; the console command loops up to it. A skin added before
        /// it also needs a case in IsDLCAvailable, or its check stays Invalid and it is never
        /// offered for purchase.
        /// </summary>
        DLCPack_Max
    }

    public delegate void OnDLCChangedDelegate();

    /// <summary>
    /// Raised only after an install notification, once the table has been re-enumerated.
    /// </summary>
    public event OnDLCChangedDelegate DLCChanged;

    private Callback<DlcInstalled_t> m_dlcDOwnloadedCallback = null;

    private List<DLCEntry> m_DLCList = new List<DLCEntry>();

    /// <summary>
    /// Set by the constructor and cleared in OnGameManagerDestroy, so Instance is null before
    /// construction and after shutdown.
    /// </summary>
    private static DLCModule s_instance = null;
    public static DLCModule Instance
    {
        get
        {
            return s_instance;
        }
    }

    public DLCModule()
    {
        s_instance = this;
    }

    public override void Initialise()
    {
        Engine.Console.RegisterConsoleCommandHandler("enumdlc", ConsoleCommand_EnumDLC);

        // A failing Steam setup is logged so initialisation continues; if it fails before the
        // entries are added, the table stays empty and every skin reports not owned.
        try
        {
            InitialiseDLCSteam();
        }
        catch (Exception e)
        {
            Debug.LogError("DLC: " + e.Message);
        }
    }

    public override void OnGameManagerDestroy()
    {
        ShutdownDLCSteam();

        s_instance = null;
    }

    public void EnumerateDLC()
    {
        // clear any old flags
        int n = m_DLCList.Count;
        for (int i = 0; i < n; i++)
        {
            m_DLCList[i].m_enabled = false;
        }

        // If Steam is not initialised or throws, the flags stay cleared, so skins not yet checked
        // read as not owned.
        try
        {
            EnumerateDLCSteam();
        }
        catch (Exception e)
        {
            Debug.LogError("DLC: " + e.Message);
        }
    }

    private string ConsoleCommand_EnumDLC(string[] args)
    {
        EnumerateDLC();

        StringBuilder statusMsg = new StringBuilder();
        // Each skin becomes a token such as "  Skin5 O1 A0", meaning owned but not offered; index
        // 4 prints as Skin5 because of the +1.
        for (int i = 0; i<(int)ContentID.DLCPack_Max; i++)
        {
            bool isOwned;
            bool isAvailable;
            IsDLCAvailable((ContentID)i, out isOwned, out isAvailable);
            statusMsg.Append("  Skin" + (i+1) + " O"+ (isOwned?1:0) + " A" + (isAvailable?1:0));
        }

        return "Enumerated DLC - " + statusMsg.ToString();
    }

    /// <summary>
    /// Ownership comes from the enabled flags of the last EnumerateDLC, not from a fresh Steam
    /// query. A skin is owned if any enabled entry lists it, so a skin listed in two packs is owned
    /// when either pack is installed.
    /// </summary>
    public void IsDLCAvailable(ContentID id, out bool isOwned, out bool isAvailableForPurchase)
    {
        isAvailableForPurchase = false;

        // first, do we even want to see it at the moment?
        {
            OnlineServices.ServerConfiguration.KnowValues check = OnlineServices.ServerConfiguration.KnowValues.Invalid;

            switch (id)
            {
                case ContentID.DLCPack_Skin1:
                    check = OnlineServices.ServerConfiguration.KnowValues.Config_DLCSkin1Available_Steam; 
                    break;
                case ContentID.DLCPack_Skin2:
                    check = OnlineServices.ServerConfiguration.KnowValues.Config_DLCSkin2Available_Steam;
                    break;
                case ContentID.DLCPack_Skin3:
                    check = OnlineServices.ServerConfiguration.KnowValues.Config_DLCSkin3Available_Steam;
                    break;
                case ContentID.DLCPack_Skin4:
                    check = OnlineServices.ServerConfiguration.KnowValues.Config_DLCSkin4Available_Steam;
                    break;
                case ContentID.DLCPack_Skin5:
                    check = OnlineServices.ServerConfiguration.KnowValues.Config_DLCSkin5Available_Steam;
                    break;
                case ContentID.DLCPack_Skin6:
                    check = OnlineServices.ServerConfiguration.KnowValues.Config_DLCSkin6Available_Steam;
                    break;

            }

            int value;
            // Unmapped ids and values missing from the server config leave purchase availability
            // false; any non-zero value means available.
            if (check != OnlineServices.ServerConfiguration.KnowValues.Invalid && OnlineServices.ServerConfiguration.GetValue(check, out value))
            {
                isAvailableForPurchase = (value != 0); 
            }
        }

        int n = m_DLCList.Count;
        for (int i = 0; i < n; i++)
        {
            if (m_DLCList[i].m_enabled == false)
            {
                continue;
            }

            int contentN = m_DLCList[i].m_contentIds.Count;
            for (int j = 0; j < contentN; j++)
            {
                if (m_DLCList[i].m_contentIds[j] == id)
                {
                    isOwned = true;
                    return;
                }
            }
        }

        isOwned = false;
    }

    void InitialiseDLCSteam()
    {
        // The callback object is kept in a field so it stays referenced for the module's lifetime.
        m_dlcDOwnloadedCallback = Callback<DlcInstalled_t>.Create(OnDLCDownloaded);
        
        // The first entry unlocks skins 1 to 4 and the second unlocks skins 5 and 6.
        m_DLCList.Add(new DLCEntry
        {
            m_platformContentId = "612340",
            m_contentIds = new List<ContentID>() { ContentID.DLCPack_Skin1, ContentID.DLCPack_Skin2, ContentID.DLCPack_Skin3, ContentID.DLCPack_Skin4 }
        });

        m_DLCList.Add(new DLCEntry
        {
            m_platformContentId = "612341",
            m_contentIds = new List<ContentID>() { ContentID.DLCPack_Skin5, ContentID.DLCPack_Skin6 }
        });
    }

    void ShutdownDLCSteam()
    {
    }

    void EnumerateDLCSteam()
    {
        if (Steam.SteamModule.Instance().IsInitialised)
        {
            int n = m_DLCList.Count;
            for (int i = 0; i < n; i++)
            {
                // Ids are stored as strings and parsed on each pass; a non-numeric id throws,
                // EnumerateDLC catches it, and later entries in the table go unchecked.
                uint contentId = System.Convert.ToUInt32(m_DLCList[i].m_platformContentId);
                if (SteamApps.BIsDlcInstalled(new AppId_t(contentId)))
                {
                    m_DLCList[i].m_enabled = true;
                }
            }
        }
    }

    void OnDLCDownloaded (DlcInstalled_t details)
    {
        // Incase they decide to patch in new content.
        EnumerateDLC();

        // Copied to a local before the null check, so a handler removed between the check and the
        // call cannot cause a null invocation.
        DLCModule.OnDLCChangedDelegate handler = DLCChanged;
        if (handler != null)
        {
            handler.Invoke();
        }
    }

    // Utility functions to flag certain parameters as used to avoid compiler warnings
    void _FlagAsUsed()
    {
        if (m_dlcDOwnloadedCallback != null)
        {
        }
    }


}
