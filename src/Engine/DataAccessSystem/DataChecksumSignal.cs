/*
 * Carries two integers, a header and a checksum, stored under the DAOLobby key. It is sent peer to
 * host and then relayed to all. WriteInternal copies them out of the store when they are present,
 * and ReadInternal writes both back in.
 */
using UnityEngine;
using UnityEngine.Networking;

using Multiplayer.ControlSignals;

namespace Engine.DataAccessSystem
{
    public class DataChecksumSignal : DONetworkSignal.Signal
    {
        public int m_dataChecksumHeader;
        public int m_dataCheksum;

        public DataChecksumSignal()
            : base()
        { }

        public override DataObjectTypes GetDataObjectType()
        {
            return DataObjectTypes.NetworkSignal_DataChecksum;
        }

        public override DataAccessPropertyFlags GetDataAccessPropertyFlag()
        {
            return DataAccessPropertyFlags.NetworkSignal_DataChecksum;
        }

        public override PropagationBehaviour GetPropagationBehaviour()
        {
            return PropagationBehaviour.PeerToHostToAll;
        }

        /// <summary>
        /// The header goes before the checksum; DeserialiseInternal reads them in the same order.
        /// </summary>
        public override void SerialiseInternal(NetworkWriter writer)
        {
            writer.Write(m_dataChecksumHeader);
            writer.Write(m_dataCheksum);
        }

        public override void DeserialiseInternal(NetworkReader reader)
        {
            m_dataChecksumHeader = reader.ReadInt32();
            m_dataCheksum = reader.ReadInt32();
        }

        public override void WriteInternal()
        {
            // read all from shared
            object next = null;

            // A property that is missing leaves the field at its previous value; a present one
            // must be a boxed int or the unboxing cast throws.
            int typeOfVehicleSelection = HashUtils.HashString(typeof(Player.DAOLobby).FullName);
            next = m_owner.ReadProperty(typeOfVehicleSelection, "DataChecksumHeader");
            if (next != null)
            {
                m_dataChecksumHeader = (int)next;
            }
            next = m_owner.ReadProperty(typeOfVehicleSelection, "DataChecksum");
            if (next != null)
            {
                m_dataCheksum = (int)next;
            }
        }

        /// <summary>
        /// Both values are written back unconditionally, so fields never filled write zeros into
        /// the store.
        /// </summary>
        public override void ReadInternal()
        {
            int typeOfVehicleSelection = HashUtils.HashString(typeof(Player.DAOLobby).FullName);
            m_owner.WriteProperty(typeOfVehicleSelection, "DataChecksumHeader", m_dataChecksumHeader);
            m_owner.WriteProperty(typeOfVehicleSelection, "DataChecksum", m_dataCheksum);
        }
    }
}
