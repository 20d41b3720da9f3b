using UnityEngine.Networking;

namespace Multiplayer.ControlSignals
{
    public interface IControlSignalData
    {
        /// <summary>
        /// Gets the signal type enum value as an integer so it can be serialised
        /// </summary>
        /// <returns></returns>
        int GetSignalType();

        /// <summary>
        /// Serializes the concrete members of the class for network transport.
        /// </summary>
        /// <param name="writer">Message writer</param>
        void Serialise(NetworkWriter writer);

        /// <summary>
        /// Deserializes the concrete members of the class on the receiving device.
        /// </summary>
        /// <param name="reader">Message reader</param>
        void Deserialise(NetworkReader reader);

        /// <summary>
        /// Runs on the receiver after Deserialise, with the sending connection and the group it
        /// arrived through.
        /// </summary>
        void OnReceived(NetworkConnection senderConnection, IMultiplayerGroupInfo groupOwner);
        /// <summary>
        /// Runs on the sender after transmission; error carries the send result code.
        /// </summary>
        void OnSent(NetworkConnection networkConnection, int error);
    }
}
