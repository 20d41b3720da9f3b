/*
 * Network messaging for an object and its components. Start*Message returns a NetworkUtils.Writer
 * that the Send overloads taking a writer accept, while the other overloads take just the
 * component and message type. Each send has a channelId that defaults to 0 and targets either the
 * object or its owner. Incoming messages reach OnReceiveMessage with a command ID and a Reader.
 */
using UnityEngine;

namespace GameDesign
{
    public interface IGDObjectNetworking
    {
        void OnReceiveMessage(uint commandID, NetworkUtils.Reader reader);
        NetworkUtils.Writer StartComponentMessage(GDComponent component, uint messageType);
        void SendToComponent(NetworkUtils.Writer writer, int channelId = 0);
        void SendToComponent(GDComponent component, uint messageType, int channelId = 0);
        void SendToComponentOwner(NetworkUtils.Writer writer, int channelId = 0);
        void SendToComponentOwner(GDComponent component, uint messageType, int channelId = 0);
        NetworkUtils.Writer StartObjectMessage(uint messageType);
        void SendToObject(NetworkUtils.Writer writer, int channelId = 0);
        void SendToObject(uint messageType, int channelId = 0);
        void SendToObjectOwner(NetworkUtils.Writer writer, int channelId = 0);
        void SendToObjectOwner(uint messageType, int channelId = 0);

        int NetworkID { get; }
        bool SynchronizeCollisions { get; }
        GDEntrantObject OwnerEntrant { get; }
    }
}
