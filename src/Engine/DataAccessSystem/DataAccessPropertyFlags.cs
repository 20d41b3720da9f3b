/*
 * Flags on a data-access property for reset, sharing, authority and network signals; each named
 * flag is one bit and they combine with |, so CloudShared | ServerShared is 10.
 */
using System;

namespace Engine.DataAccessSystem
{
    [Flags]
    public enum DataAccessPropertyFlags : int
    {
        None = 0,
        EventReset = 1,
        CloudShared = 2,
        CloudAuthored = 4,
        ServerShared = 8,
        ServerAuthored = 16,
        NetworkShared = 32,
        NetworkAuthored = 64,
        Platform = 128,
        NetworkSignal_VehicleSelection = 256,
        NetworkSignal_SyncPoints = 512,
        NetworkSignal_DataChecksum = 1024,
        NetworkSignal_FrontEndInfo = 2048,
        /// <summary>
        /// All is 65535, which sets bits 0 to 15 and so covers the twelve single-bit flags above
        /// plus four higher bits.
        /// </summary>
        All = 65535,
    }
}
