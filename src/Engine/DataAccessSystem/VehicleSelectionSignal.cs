/*
 * Carries a player's vehicle choice under the DAOLobby key: an unvalidated index and state plus a
 * validated index. It asks for loopback reads, so its values go back through ReadInternal even
 * when sent locally or offline. ReadInternal doesn't replace the stored property; it updates the
 * existing selection object in place.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;

using Multiplayer.ControlSignals;

namespace Engine.DataAccessSystem
{
    public class VehicleSelectionSignal : DONetworkSignal.Signal
    {
        private Int16 m_unsafeIndex;
        private Int16 m_validatedIndex;
        private byte m_unsafeState;

        public VehicleSelectionSignal()
            : base()
        { }

        /// <summary>
        /// Returning true makes write() read back even offline, and makes OnReceived read even over
        /// local loopback on the authoritative manager.
        /// </summary>
        public override bool RequiresLocalLoopBackRead()
        {
            return true;
        }

        public override DataObjectTypes GetDataObjectType()
        {
            return DataObjectTypes.NetworkSignal_VehicleSelection;
        }

        public override DataAccessPropertyFlags GetDataAccessPropertyFlag()
        {
            return DataAccessPropertyFlags.NetworkSignal_VehicleSelection;
        }

        public override PropagationBehaviour GetPropagationBehaviour()
        {
            return PropagationBehaviour.PeerToHostToAll;
        }

        /// <summary>
        /// The validated index goes first, then the unsafe index, then the state byte;
        /// DeserialiseInternal mirrors this order.
        /// </summary>
        public override void SerialiseInternal(NetworkWriter writer)
        {
            writer.Write(m_validatedIndex);
            writer.Write(m_unsafeIndex);
            writer.Write(m_unsafeState);
        }

        public override void DeserialiseInternal(NetworkReader reader)
        {
            m_validatedIndex = reader.ReadInt16();
            m_unsafeIndex = reader.ReadInt16();
            m_unsafeState = reader.ReadByte();
        }

        /// <summary>
        /// The selection's indices are narrowed to Int16 and its state to a byte; with no stored
        /// selection, the fields keep their previous values.
        /// </summary>
        public override void WriteInternal()
        {
            // read all from shared
            object next = null;

            int typeOfVehicleSelection = HashUtils.HashString(typeof(Player.DAOLobby).FullName);
            next = m_owner.ReadProperty(typeOfVehicleSelection, "VehicleSelection");
            if (next != null)
            {
                Player.VehicleSelectionDescription vehicleSelection = next as Player.VehicleSelectionDescription;
                m_unsafeIndex = (Int16)vehicleSelection.UnsafeIndex;
                m_unsafeState = (byte)vehicleSelection.UnsafeState;
                m_validatedIndex = (Int16)vehicleSelection.ValidatedIndex;
            }
        }
        /// <summary>
        /// Calls Set on the stored selection object with SetValidated instead of writing a new
        /// property; if no selection is stored, the received values are discarded.
        /// </summary>
        public override void ReadInternal()
        {

            // read all from shared
            object next = null;

            int typeOfVehicleSelection = HashUtils.HashString(typeof(Player.DAOLobby).FullName);
            next = m_owner.ReadProperty(typeOfVehicleSelection, "VehicleSelection");
            if (next != null)
            {
                Player.VehicleSelectionDescription vehicleSelection = next as Player.VehicleSelectionDescription;
                vehicleSelection.Set((Player.VehicleSelectionDescription.VehicleSelectionState)m_unsafeState, m_unsafeIndex, Player.VehicleSelectionDescription.ValidationMethod.SetValidated, m_validatedIndex);
            }
        }
    }
}
