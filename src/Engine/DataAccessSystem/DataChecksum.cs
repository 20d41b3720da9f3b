/*
 * Enumerations for the data-access layer: the kinds of data object (cloud, network, several
 * network signals, server and platform), the owners a piece of data can belong to, and the routes
 * data takes between peers and host.
 */
using System.Security.Cryptography;
using UnityEngine;

namespace Engine.DataAccessSystem
{
    public enum DataObjectTypes
    {
        Cloud,
        NetworkShared,
        NetworkAuthored,
        NetworkSignal_VehicleSelection,
        NetworkSignal_SyncPoints,
        NetworkSignal_DataChecksum,
        NetworkSignal_FrontEndInfo,
        Server,
        Platform
    }

    public enum DataOwnerType
    {
        Config,
        Lobby,
        LevelLoadingContext,
        PersonaLeadPlayer,
        PersonaGuest,
        Persona,
        PersonaNPC,
        PersonaClone
    }

    public enum PropagationBehaviour
    {
        PeerToHost,
        PeerToHostToAll,
        PeerToHostOrHostToAll,
    }
}
