/*
 * Owns every game subsystem, sorted into groups keyed by GameSubsystemGroup. Types are registered
 * per group up front; InitGroup instantiates a group and DestroyGroup tears it down. Live
 * instances are also indexed by type hash, so subsystems and the networking layer can find each
 * other. On Update, FixedUpdate and LateUpdate the manager walks its groups in index order and
 * ticks only the subsystems that asked for that update. While the current game state is not fully
 * active, only subsystems that opt in are ticked. Initialise must run before any Register call.
 */
using System.Collections.Generic;
using UnityEngine;
using Engine;
using Gameplay;
using GameDesign;

public class GameSubsystemManager : Engine.GameModule
{
    private static GameSubsystemManager s_instance;

    /// <summary>
    /// Per-group state: the registered types survive DestroyGroup, while Subsystems and the three
    /// update lists are null whenever the group is not active.
    /// </summary>
    private struct Group
    {
        public List<System.Type> RegisteredSubsystems;
        public List<GameSubsystem> Subsystems;
        public List<GameSubsystem> UpdateList;
        public List<GameSubsystem> FixedUpdateList;
        public List<GameSubsystem> LateUpdateList;
    }

    private Group[] m_groups;

    /// <summary>
    /// Maps a type hash to its live instance across all groups; Dictionary.Add throws on a
    /// duplicate key, so the same type cannot be live in two groups at once or listed twice in one.
    /// </summary>
    private Dictionary<int, GameSubsystem> m_activeSubsystems;

    private GameSubsystemsNetworking m_networking;

    public GameSubsystemManager()
    {
        s_instance = this;
    }

    public static GameSubsystemManager Instance()
    {
        return s_instance;
    }

    public GameSubsystemsNetworking Networking
    {
        get { return m_networking; }
    }

    /// <summary>
    /// Only records the type; nothing is constructed until InitGroup runs, so a type registered
    /// while its group is active is not picked up until the group is destroyed and initialised
    /// again.
    /// </summary>
    public void Register<T>(GameSubsystemGroup group) where T : GameSubsystem
    {
        m_groups[(int)group].RegisteredSubsystems.Add(typeof(T));
    }

    public void InitGroup(GameSubsystemGroup group)
    {
        // A group that is already active is left untouched, so repeated calls are harmless.
        if (m_groups[(int)group].Subsystems == null)
        {
            {
                List<GameSubsystem> subsystems = new List<GameSubsystem>();
                List<System.Type> registered = m_groups[(int)group].RegisteredSubsystems;
                int numRegistered = registered.Count;
                for (int i = 0; i < numRegistered; ++i)
                {
                    // Construction uses the type's public parameterless constructor, in
                    // registration order, and the instance is indexed before Initialise so peers
                    // can look it up during their own Initialise.
                    GameSubsystem subsystem = (GameSubsystem)System.Activator.CreateInstance(registered[i]);
                    subsystems.Add(subsystem);
                    m_activeSubsystems.Add(GameSubsystem.GetUID(subsystem), subsystem);
                }
                m_groups[(int)group].Subsystems = subsystems;

                int numSubsystems = subsystems.Count;

                List<GameSubsystem> updateList = null;
                List<GameSubsystem> fixedUpdateList = null;
                List<GameSubsystem> lateUpdateList = null;

                // Every subsystem in the group finishes Initialise before any of them gets
                // OnFinishedInitialising, so the second pass can rely on all peers being
                // initialised.
                for (int i = 0; i < numSubsystems; ++i)
                {
                    subsystems[i].Initialise();
                }
                for (int i = 0; i < numSubsystems; ++i)
                {
                    GameSubsystem s = subsystems[i];
                    s.OnFinishedInitialising();
                    // The flags are read once, after OnFinishedInitialising; a subsystem returning
                    // Update and LateUpdate, for example, lands in two lists, and a list stays
                    // null when no subsystem wants it.
                    GDUpdateType updatetype = s.GetRequiredUpdates();
                    if ((updatetype & GDUpdateType.Update) != 0)
                    {
                        if (updateList == null)
                            updateList = new List<GameSubsystem>(numSubsystems);
                        updateList.Add(s);
                    }
                    if ((updatetype & GDUpdateType.FixedUpdate) != 0)
                    {
                        if (fixedUpdateList == null)
                            fixedUpdateList = new List<GameSubsystem>(numSubsystems);
                        fixedUpdateList.Add(s);
                    }
                    if ((updatetype & GDUpdateType.LateUpdate) != 0)
                    {
                        if (lateUpdateList == null)
                            lateUpdateList = new List<GameSubsystem>(numSubsystems);
                        lateUpdateList.Add(s);
                    }
                }

                m_groups[(int)group].UpdateList = updateList;
                m_groups[(int)group].FixedUpdateList = fixedUpdateList;
                m_groups[(int)group].LateUpdateList = lateUpdateList;
            }
        }
    }

    public void DestroyGroup(GameSubsystemGroup group)
    {
        List<GameSubsystem> list = m_groups[(int)group].Subsystems;
        if (list != null)
        {
            // Teardown runs in reverse registration order, and each instance leaves the UID index
            // before its OnDestroy, so during OnDestroy it can still find earlier-registered peers
            // in this group but not itself or later ones.
            for (int i = list.Count - 1; i >= 0; --i)
            {
                m_activeSubsystems.Remove(GameSubsystem.GetUID(list[i]));
                list[i].OnDestroy();
            }
        }
        m_groups[(int)group].Subsystems = null;
        m_groups[(int)group].UpdateList = null;
        m_groups[(int)group].FixedUpdateList = null;
        m_groups[(int)group].LateUpdateList = null;
    }

    public bool IsGroupActive(GameSubsystemGroup group)
    {
        return m_groups[(int)group].Subsystems != null;
    }

    /// <summary>
    /// Returns null for an unknown UID, which is how incoming messages for inactive subsystems are
    /// recognised.
    /// </summary>
    public GameSubsystem GetActiveSubsystem(int UID)
    {
        GameSubsystem subsystem;
        if (m_activeSubsystems.TryGetValue(UID, out subsystem))
        {
            return subsystem;
        }
        return null;
    }

    public T GetActiveSubsystem<T>() where T : GameSubsystem
    {
        return GetActiveSubsystem(GameSubsystem.GetUID<T>()) as T;
    }

    // -- game module
    public void StartNetworking()
    {
        if (UnityEngine.Networking.NetworkManager.singleton.isNetworkActive)
        {
            m_networking = new GameSubsystemsNetworking(this);
        }
    }
    public void StopNetworking()
    {
        if (m_networking != null)
        {
            m_networking.OnDestroy();
            m_networking = null;
        }
    }

    /// <summary>
    /// Builds one Group per enum value; Register and InitGroup index the array by casting the enum,
    /// so this must run first and the enum values must fall between 0 and the count minus one.
    /// </summary>
    public override void Initialise()
    {
        m_activeSubsystems = new Dictionary<int, GameSubsystem>();
        int numGroups = EnumUtils.Count<GameSubsystemGroup>();
        m_groups = new Group[numGroups];
        for (int i = 0; i < numGroups; ++i)
        {
            m_groups[i].RegisteredSubsystems = new List<System.Type>();
            m_groups[i].Subsystems = null;
            m_groups[i].UpdateList = null;
            m_groups[i].FixedUpdateList = null;
            m_groups[i].LateUpdateList = null;
        }
    }

    public override void Update()
    {
        // The fully-active flag is sampled once, so every group and subsystem in this pass sees
        // the same answer.
        bool isFullyActive = GameStateManager.Instance().GetCurrentGameState().IsFullyActive;
        for (int i = 0; i < m_groups.Length; ++i)
        {
            List<GameSubsystem> updateList = m_groups[i].UpdateList;
            if (updateList != null)
            {
                for (int j = 0; j < updateList.Count; ++j)
                {
                    if (isFullyActive || updateList[j].UpdateDuringStateTransitions())
                    {
                        updateList[j].Update();
                    }
                }
            }
        }
    }

    public override void FixedUpdate()
    {
        bool isFullyActive = GameStateManager.Instance().GetCurrentGameState().IsFullyActive;
        for (int i = 0; i < m_groups.Length; ++i)
        {
            List<GameSubsystem> fixedUpdateList = m_groups[i].FixedUpdateList;
            if (fixedUpdateList != null)
            {
                for (int j = 0; j < fixedUpdateList.Count; ++j)
                {
                    if (isFullyActive || fixedUpdateList[j].UpdateDuringStateTransitions())
                    {
                        fixedUpdateList[j].FixedUpdate();
                    }
                }
            }
        }
    }
    public override void LateUpdate()
    {
        bool isFullyActive = GameStateManager.Instance().GetCurrentGameState().IsFullyActive;
        for (int i = 0; i < m_groups.Length; ++i)
        {
            List<GameSubsystem> lateUpdateList = m_groups[i].LateUpdateList;
            if (lateUpdateList != null)
            {
                for (int j = 0; j < lateUpdateList.Count; ++j)
                {
                    if (isFullyActive || lateUpdateList[j].UpdateDuringStateTransitions())
                    {
                        lateUpdateList[j].LateUpdate();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Application events go to every subsystem in every active group, whether or not it joined an
    /// update list.
    /// </summary>
    public override void OnApplicationFocus(bool focus)
    {
        for (int i = 0; i < m_groups.Length; ++i)
        {
            List<GameSubsystem> list = m_groups[i].Subsystems;
            if (list != null)
            {
                for (int j = 0; j < list.Count; ++j)
                {
                    list[j].OnApplicationFocus(focus);
                }
            }
        }
    }

    public override void OnApplicationPause(bool pause)
    {
        for (int i = 0; i < m_groups.Length; ++i)
        {
            List<GameSubsystem> list = m_groups[i].Subsystems;
            if (list != null)
            {
                for (int j = 0; j < list.Count; ++j)
                {
                    list[j].OnApplicationPause(pause);
                }
            }
        }
    }

    public override void OnApplicationQuit()
    {
        for (int i = 0; i < m_groups.Length; ++i)
        {
            List<GameSubsystem> list = m_groups[i].Subsystems;
            if (list != null)
            {
                for (int j = 0; j < list.Count; ++j)
                {
                    list[j].OnApplicationQuit();
                }
            }
        }
    }
}
