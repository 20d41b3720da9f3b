/*
 * Runs voice chat for the local player's frontend lobby each frame. It starts or stops microphone
 * capture based on lobby size and player options. Captured voice is packed with the sender's
 * platform ID and sent in a star pattern: the lobby leader sends to every other member, and
 * everyone else sends only to the leader. Received packets are unpacked, decompressed and played
 * when voice chat is enabled, and the leader relays each packet to members other than itself and
 * the sender. Static send and receive buffers grow on demand and are reused, so packed data stays
 * valid only until the next pack or receive.
 */
using System;
using Multiplayer;
using Player;
using Steam;

namespace VOIP
{
    /// <summary>
    /// What follows here is a VOIP singleton object composed of multiple classes including a GameChat object and a VoicePlayback object.
    /// GameChat handles recording and networking VOIP data. VoicePlayback handles playing back VOIP data locally.
    /// </summary>
    public class VOIPGameModule : Engine.GameModule
    {
        /// <summary>
        /// Width of the length prefix. A packet is one byte holding the platform ID length, then
        /// that many ASCII ID bytes, then the compressed voice bytes.
        /// </summary>
        const uint c_platformIdSizeTypeLength = 1;
        /// <summary>
        /// Starts at 32768 bytes and is replaced by a larger array when a payload exceeds it; it
        /// never shrinks.
        /// </summary>
        static uint m_voiceReceiveBufferLength = 32768;
        static byte[] m_voiceReceiveBuffer = new byte[m_voiceReceiveBufferLength];
        /// <summary>
        /// outData handed to senders points at this array, so a packet must be sent before the next
        /// PrepareVoiceDataForSend call overwrites it.
        /// </summary>
        static uint m_voiceSendBufferLength = 32768;
        static byte[] m_voiceSendBuffer = new byte[m_voiceSendBufferLength];
        private static VOIPGameModule s_instance;
        IGameChat m_gameChat = new SteamChat();
        IVoicePlayback m_voicePlayback = new VoicePlayback_Windows();
        /// <summary>
        /// A single instance is reused for outgoing capture and incoming playback, so each use
        /// overwrites its fields.
        /// </summary>
        AvailableVoiceData m_voiceData = new AvailableVoiceData();

        /// <summary>
        /// Each construction replaces the static instance, so Instance returns the most recently
        /// built module.
        /// </summary>
        public VOIPGameModule()
        {
            s_instance = this;
        }

        public static VOIPGameModule Instance()
        {
            return s_instance;
        }

        #region GameModule methods

        public override void Initialise()
        {
            if (m_gameChat != null)
            {
                m_gameChat.Initialise();
            }

            if (m_voicePlayback != null)
            {
                m_voicePlayback.Initialise();
            }
        }

        public override void OnGameManagerDestroy()
        {
            if (m_voicePlayback != null)
            {
                m_voicePlayback.Shutdown();
            }
        }

        public void SetVolume(float volume)
        {
            if (m_voicePlayback != null)
            {
                m_voicePlayback.SetVolume(volume);
            }
        }

        public void StartLocalVoiceRecording()
        {
            if (m_gameChat != null)
            {
                m_gameChat.StartLocalVoiceRecording();
            }
        }

        public void StopLocalVoiceRecording()
        {
            if (m_gameChat != null)
            {
                m_gameChat.StopLocalVoiceRecording();
            }
        }

        public bool IsRecording()
        {
            if (m_gameChat != null)
            {
                return m_gameChat.IsRecording();
            }
            return false;
        }

        /// <summary>
        /// Recording is wanted only when a local lead persona exists, its frontend lobby has at
        /// least two members, and both the mic and voice chat options are on. For example, a lobby
        /// with MemberCount 1 stops any recording in progress.
        /// </summary>
        public void UpdateVoiceChatRecordingState()
        {
            bool voiceRecordingDesired = false;
            PersonaManager personaManager = PersonaManager.Instance();
            Persona localPersona = personaManager.LocalLeadPersona;
            if (localPersona != null)
            {
                FrontendLobbyGroup frontendLobby = personaManager.FrontendLobby;
                if (frontendLobby != null && frontendLobby.MemberCount > 1)
                {
                    DAOPlayerOptions options = localPersona.GetDAO<DAOPlayerOptions>();
                    if (options.MicToggle && options.VoiceChatToggle)
                    {
                        voiceRecordingDesired = true;
                    }
                }
            }

            // Start and stop are called only on a change, so a steady state makes no Steam calls
            // each frame.
            bool isVoiceRecording = IsRecording();
            if (voiceRecordingDesired)
            {
                if (!isVoiceRecording)
                {
                    Instance().StartLocalVoiceRecording();
                }
            }
            else if (isVoiceRecording)
            {
                Instance().StopLocalVoiceRecording();
            }
        }

        public override void Update()
        {
            // Order each frame: refresh the recording state, send any captured voice, then let
            // playback run.
            UpdateVoiceChatRecordingState();

            if (m_gameChat != null && m_gameChat.IsRecording())
            {
                // Check for available voice data and send it to the sender's leader
                PersonaManager personaManager = PersonaManager.Instance();
                Persona localPersona = personaManager.LocalLeadPersona;

                FrontendLobbyGroup myLobby = personaManager.FrontendLobby;
                if (myLobby != null && localPersona != null)
                {
                    // Returns false when nothing is buffered; in that case no packet is sent and
                    // the timestamp is not updated this frame.
                    if (m_gameChat.GetLocalVoiceData(ref m_voiceData))
                    {
                        byte[] outData;
                        uint outDataSize;
                        // Example: a 17-character platform ID and 200 voice bytes give a packet of
                        // 1 + 17 + 200 = 218 bytes.
                        PrepareVoiceDataForSend(ref m_voiceData, localPersona.PlatformID.Value, out outData, out outDataSize);

                        // Send data to all other group members if we are the lobby leader
                        if (myLobby.IsLobbyLeader(localPersona.PlatformID))
                        {
                            var members = myLobby.InternalMembers;
                            for (int i = 0; i < members.Count; ++i)
                            {
                                // Skips the leader itself so its own voice is not sent back to it.
                                if (members[i].PlatformId != localPersona.PlatformID.Value)
                                {
                                    SendVoiceDataToGroupMember(members[i], outData, outDataSize);
                                }
                            }
                        }
                        // Else, send our data to the group leader
                        else
                        {
                            GroupMember groupLeader = myLobby.GroupLeader;
                            if (groupLeader != null)
                            {
                                SendVoiceDataToGroupMember(groupLeader, outData, outDataSize);
                            }
                        }

                        // Uses the same clock as PlayVoiceData, so local and remote speaking times
                        // can be compared.
                        localPersona.LastVoiceDataReceivedTime = Engine.UiCommon.TimeFormatter.ForceGetUTCTime();
                    }
                }
            }

            // Play back all buffered voice data
            if (m_voicePlayback != null)
            {
                m_voicePlayback.Update();
            }
        }

        /// <summary>
        /// Re-build and play back VOIP data received from the network if we are in a LobbyGroup (PersonaManager.FrontEndLobby)
        /// Also, if we are the lobby leader, forward the VOIP data on to all other members of our LobbyGroup
        /// </summary>
        public void OnReceivedVoiceData(byte[] data, uint dataSize)
        {
            // An exception from parsing, playback or forwarding is discarded, and that packet is
            // simply dropped.
            try
            {

                if (m_gameChat != null)
                {
                    PersonaManager personaManager = PersonaManager.Instance();
                    FrontendLobbyGroup frontendLobby = personaManager.FrontendLobby;
                    Persona localPersona = personaManager.LocalLeadPersona;
                    if (frontendLobby != null && (frontendLobby.MemberCount > 0) && localPersona != null)
                    {
                        // Rejects packets too short for the length byte, then packets too short
                        // for the ID it announces; for example, a length byte of 17 needs a
                        // dataSize of at least 18.
                        if (dataSize < c_platformIdSizeTypeLength) return;
                        byte platformIdLength = data[0];
                        if (dataSize < (platformIdLength + 1)) return;
                        // Reads bytes 1 through the ID length as ASCII, matching the layout
                        // written by PrepareVoiceDataForSend.
                        string senderPlatformId = System.Text.Encoding.ASCII.GetString(data, 1, platformIdLength);
                        // only play voice data if the local player does not have mute toggled
                        DAOPlayerOptions options = localPersona.GetDAO<DAOPlayerOptions>();
                        if (options.VoiceChatToggle)
                        {
                            // Voice from a sender with no known persona is not played, but the
                            // packet can still be forwarded below.
                            Persona senderPersona = personaManager.GetPersonaFromPlatformId(senderPlatformId);
                            if (senderPersona != null)
                            {
                                // With dataSize 218 and an ID length of 17, the offset is 18 and
                                // 200 voice bytes remain.
                                uint voiceDataOffset = (c_platformIdSizeTypeLength + platformIdLength);
                                uint voiceDataSize = dataSize - voiceDataOffset;
                                // Grows the shared receive buffer so the copy fits; the new array
                                // is reused for later packets.
                                if (voiceDataSize > m_voiceReceiveBufferLength)
                                {
                                    m_voiceReceiveBufferLength = voiceDataSize;
                                    m_voiceReceiveBuffer = new byte[m_voiceReceiveBufferLength];
                                }
                                Buffer.BlockCopy(data, (int)voiceDataOffset, m_voiceReceiveBuffer, 0, (int)voiceDataSize);
                                m_voiceData.Data = m_voiceReceiveBuffer;
                                m_voiceData.DataSize = voiceDataSize;
                                // Incoming payloads are always marked compressed, so PlayVoiceData
                                // decompresses them before playback.
                                m_voiceData.Compressed = true;
                                PlayVoiceData(ref m_voiceData, senderPersona);
                            }
                        }

                        // forward on voice data to other group members if the local persona is the group/lobby leader
                        if (frontendLobby.IsLobbyLeader(localPersona.PlatformID))
                        {
                            var members = frontendLobby.InternalMembers;
                            int membersLength = members.Count;
                            for (int i = 0; i < membersLength; ++i)
                            {
                                // Forwards the original packet unchanged so the sender's ID stays
                                // intact, and skips both the leader and the original sender to
                                // avoid an echo.
                                if (members[i].PlatformId != localPersona.PlatformID.Value && members[i].PlatformId != senderPlatformId)
                                {
                                    SendVoiceDataToGroupMember(members[i], data, dataSize);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// Re-pack the voice data into a message format that is O(n) complexity for sending over network to all other players.
        /// Rebuilding and forwarding voice chat data to all group members is not supported at the group/lobby level, so we are
        /// doing that work in this specific case.
        /// </summary>
        private void PrepareVoiceDataForSend(ref AvailableVoiceData voiceData, string senderPlatformId, out byte[] outData, out uint outDataSize)
        {
            // The ID must be at most 255 ASCII bytes to fit the one-byte length prefix written
            // below.
            byte[] platformIdData = System.Text.Encoding.ASCII.GetBytes(senderPlatformId);
            uint messageDataLength = (uint)(c_platformIdSizeTypeLength + platformIdData.Length + voiceData.DataSize);
            if (messageDataLength > m_voiceSendBufferLength)
            {
                m_voiceSendBufferLength = messageDataLength;
                m_voiceSendBuffer = new byte[m_voiceSendBufferLength];
            }
            m_voiceSendBuffer[0] = (byte)platformIdData.Length;
            Buffer.BlockCopy(platformIdData, 0, m_voiceSendBuffer, (int)c_platformIdSizeTypeLength, platformIdData.Length);
            Buffer.BlockCopy(voiceData.Data, 0, m_voiceSendBuffer, (int)(c_platformIdSizeTypeLength + platformIdData.Length), (int)voiceData.DataSize);
            // The caller gets the shared buffer itself, not a copy; outDataSize marks the valid
            // prefix, and the array may be longer.
            outData = m_voiceSendBuffer;
            outDataSize = messageDataLength;
        }

        private void SendVoiceDataToGroupMember(GroupMember destinationGroupMember, byte[] data, uint dataSize)
        {
            // Only Steam connections carry voice; members with any other connection type are
            // skipped without error.
            SteamNetworkConnection steamNetworkConnection = destinationGroupMember.NetworkConnection() as SteamNetworkConnection;
            if (steamNetworkConnection != null)
            {
                steamNetworkConnection.SendVOIPData(data, dataSize);
                // Reports the sent byte count against the VOIP channel of that connection.
                steamNetworkConnection.NotifySend((int)dataSize, CommonNetworkConnection.CommonChannel.VOIP);
            }
        }

        private void PlayVoiceData(ref AvailableVoiceData voiceData, Persona senderPersona)
        {
            if (voiceData.Compressed)
            {
                // Zero is passed when there is no playback, and DecompressVoiceData passes that
                // rate on to Steam.
                uint outputSampleRate = 0;
                if (m_voicePlayback != null)
                {
                    outputSampleRate = m_voicePlayback.GetSampleRate();
                }
                m_gameChat.DecompressVoiceData(ref voiceData, outputSampleRate);
            }

            // Playback needs decompressed data with a known rate and at least one byte. A failed
            // decompression leaves Compressed true, so nothing plays.
            if (m_voicePlayback != null && !voiceData.Compressed && voiceData.SampleRate != 0 && voiceData.DataSize > 0)
            {
                m_voicePlayback.PlayBuffer(senderPersona, ref voiceData);
            }

            // Set even when nothing was played, as long as a packet from this sender arrived.
            senderPersona.LastVoiceDataReceivedTime = Engine.UiCommon.TimeFormatter.ForceGetUTCTime();
        }
    }
}
