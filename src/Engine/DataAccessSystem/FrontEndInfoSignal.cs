/*
 * Shares a player's level, prestige, selected title index and two voice toggles, gathered from
 * three DAO keys: customisation, options and progression. The signal goes peer to host and is
 * relayed to all. WriteInternal gathers whichever properties exist, SerialiseInternal sends the
 * five fields in a fixed order, and ReadInternal writes all five back into the store.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;

using Multiplayer.ControlSignals;

namespace Engine.DataAccessSystem
{
    public class FrontEndInfoSignal : DONetworkSignal.Signal
    {
        public Int16 Level;
        public Int16 Prestige;
        public Int16 SelectedTitleUnlockIndex;
        public bool VoiceChatToggle;
        public bool MicToggle;

        public FrontEndInfoSignal()
            : base()
        { }

        public override DataObjectTypes GetDataObjectType()
        {
            return DataObjectTypes.NetworkSignal_FrontEndInfo;
        }

        public override DataAccessPropertyFlags GetDataAccessPropertyFlag()
        {
            return DataAccessPropertyFlags.NetworkSignal_FrontEndInfo;
        }

        public override PropagationBehaviour GetPropagationBehaviour()
        {
            return PropagationBehaviour.PeerToHostToAll;
        }

        /// <summary>
        /// The fixed order is three Int16 values, then two booleans; DeserialiseInternal must read
        /// the same sequence.
        /// </summary>
        public override void SerialiseInternal(NetworkWriter writer)
        {
            writer.Write(Level);
            writer.Write(Prestige);
            writer.Write(SelectedTitleUnlockIndex);
            writer.Write(VoiceChatToggle);
            writer.Write(MicToggle);
        }

        public override void DeserialiseInternal(NetworkReader reader)
        {
            Level = reader.ReadInt16();
            Prestige = reader.ReadInt16();
            SelectedTitleUnlockIndex = reader.ReadInt16();
            VoiceChatToggle = reader.ReadBoolean();
            MicToggle = reader.ReadBoolean();
        }

        public override void WriteInternal()
        {
            // read all from shared
            object next = null;

            // customisation
            int typeDAO_PlayerCustomisation = HashUtils.HashString(typeof(Player.DAOPlayerCustomisation).FullName);
            // The stored value must be a boxed Int16, since unboxing a boxed int as Int16 throws
            // InvalidCastException.
            next = m_owner.ReadProperty(typeDAO_PlayerCustomisation, "SelectedTitleUnlockIndex");
            if (next != null)
            {
                SelectedTitleUnlockIndex = (Int16)next;
            }

            // options
            int typeDAO_PlayerOptions = HashUtils.HashString(typeof(Player.DAOPlayerOptions).FullName);
            next = m_owner.ReadProperty(typeDAO_PlayerOptions, "VoiceChatToggle");
            if (next != null)
            {
                VoiceChatToggle = (bool)next;
            }
            next = m_owner.ReadProperty(typeDAO_PlayerOptions, "MicToggle");
            if (next != null)
            {
                MicToggle = (bool)next;
            }

            // progression
            int typeDAO_PlayerProgression = HashUtils.HashString(typeof(Player.DAOPlayerProgression).FullName);
            next = m_owner.ReadProperty(typeDAO_PlayerProgression, "Level");
            if (next != null)
            {
                Level = (Int16)((ObfuscatedInt)next).Value;
            }
            next = m_owner.ReadProperty(typeDAO_PlayerProgression, "Prestige");
            if (next != null)
            {
                Prestige = (Int16)((ObfuscatedInt)next).Value;
            }
        }

        /// <summary>
        /// All five values are written back unconditionally; fields that WriteInternal never filled
        /// carry zero or false into the store.
        /// </summary>
        public override void ReadInternal()
        {

            int typeDAO_PlayerCustomisation = HashUtils.HashString(typeof(Player.DAOPlayerCustomisation).FullName);
            m_owner.WriteProperty(typeDAO_PlayerCustomisation, "SelectedTitleUnlockIndex", SelectedTitleUnlockIndex);

            int typeDAO_PlayerOptions = HashUtils.HashString(typeof(Player.DAOPlayerOptions).FullName);
            m_owner.WriteProperty(typeDAO_PlayerOptions, "VoiceChatToggle", VoiceChatToggle);
            m_owner.WriteProperty(typeDAO_PlayerOptions, "MicToggle", MicToggle);

            int typeDAO_PlayerProgression = HashUtils.HashString(typeof(Player.DAOPlayerProgression).FullName);
            m_owner.WriteProperty(typeDAO_PlayerProgression, "Level", new ObfuscatedInt(Level));
            m_owner.WriteProperty(typeDAO_PlayerProgression, "Prestige", new ObfuscatedInt(Prestige));
        }

    }
}
