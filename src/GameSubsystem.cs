/*
 * Base class for game-wide services that the subsystem manager constructs by type, initialises,
 * ticks and destroys; every hook is an empty virtual, so a subclass overrides only what it needs.
 * Over the network a subsystem is addressed by a hash of its type's full name. Its send helpers
 * pass payloads to the manager's networking object, which on the receiving side calls
 * OnReceiveNetworkMessage on the subsystem with the same hash.
 */
using UnityEngine;
using Engine;
using GameDesign;
using Gameplay;
using Rendering;
using AI;
using UnityEngine.Networking;
using Player;


public abstract class GameSubsystem
{
    public delegate GameSubsystem Allocator();

    protected GameSubsystem()
    {
    }

    /// <summary>
    /// The UID depends only on the runtime type, so two instances of one class collide; the generic
    /// form gives the same value for T.
    /// </summary>
    static public int GetUID(GameSubsystem subsystem)
    {
        return HashUtils.HashString(subsystem.GetType().FullName);
    }
    static public int GetUID<T>() where T : GameSubsystem
    {
        return HashUtils.HashString(typeof(T).FullName);
    }

    public virtual void Initialise()
    {
    }
    public virtual void OnFinishedInitialising()
    {
    }
    public virtual void OnDestroy()
    {
    }
    public virtual bool UpdateDuringStateTransitions()
    {
        return false;
    }
    public virtual void Update()
    {

    }
    public virtual void FixedUpdate()
    {

    }
    public virtual void LateUpdate()
    {

    }
    public virtual void OnApplicationFocus(bool focus)
    {
    }

    public virtual void OnApplicationPause(bool pause)
    {
    }

    public virtual void OnApplicationQuit()
    {
    }
    /// <summary>
    /// The returned flags pick which of the manager's update lists the subsystem joins; this
    /// default joins none.
    /// </summary>
    public virtual GDUpdateType GetRequiredUpdates()
    {
        return GameDesign.GDUpdateType.NoUpdate;
    }

    public bool IsNetworkActive
    {
        get
        {
            return NetworkManager.singleton.isNetworkActive;
        }
    }
    public bool IsHost
    {
        get
        {
            // Offline play also counts as host, so host-only logic still runs without a network
            // session.
            return !NetworkManager.singleton.isNetworkActive || NetworkServer.active;
        }
    }

    /// <summary>
    /// Clears and returns the one writer shared by all subsystems, so build and send one message
    /// before starting another.
    /// </summary>
    public NetworkUtils.Writer StartNetworkMessage()
    {
        GameSubsystemsNetworking net = GameSubsystemManager.Instance().Networking;
        return net.StartGameSubsystemMessage();
    }

    public void SendNetworkMessageToHost(uint commandID, NetworkUtils.Writer writer = null, int channel = 0)
    {
        GameSubsystemsNetworking net = GameSubsystemManager.Instance().Networking;
        net.SendGameSubsystemMessageToHost(this, commandID, writer, channel);
    }

    public void SendNetworkMessageToClients(uint commandID, NetworkUtils.Writer writer = null, int channel = 0)
    {
        GameSubsystemsNetworking net = GameSubsystemManager.Instance().Networking;
        net.SendGameSubsystemMessageToClients(this, commandID, writer, channel);
    }

    
    // called when a network message addressed to this subsystem is received
    public virtual void OnReceiveNetworkMessage(uint commandID, NetworkUtils.Reader reader)
    {

    }
}
