/*
 * Routes callbacks raised on the owning object to the peer that controls it. When this peer
 * controls the object the callback runs at once; otherwise the callback, its float value and the
 * context are serialized and sent to the component's owner. On the owner, the receive path
 * rebuilds them and invokes the callback there.
 */
using Engine;

namespace GameDesign
{
    public class GDCallbackComponent : GDComponent
    {
		#region Network

		private enum ENetMessageType
		{
			InvokeCallback,
		}

		#endregion

		#region GDComponent
		public override void InitialiseComponent(GDObject self)
		{
			base.InitialiseComponent(self);
			m_self.OnCallback += OnCallback;
		}
		#endregion

		#region GameDesign
		private void OnCallback(IGDCallback callback, float value, ref GDContext context)
		{
			if (IsLocallyControlled == true)
			{
				callback.Invoke(value, ref context);
			}
			else
			{
				SendInvokeCallback(callback, value, ref context);
			}
		}
		#endregion

		#region Functions
		private void SendInvokeCallback(IGDCallback callback, float value, ref GDContext context)
		{
			// The write order here (callback, float value, then context) must match the read order
			// in OnReceiveInvokeCallback.
			NetworkUtils.Writer message = m_self.Networking.StartComponentMessage(this, (uint)ENetMessageType.InvokeCallback);
			message.Write(callback);
			message.Write(value);
			context.Serialize(message);
			m_self.Networking.SendToComponentOwner(message, 0);
		}

		private void OnReceiveInvokeCallback(NetworkUtils.Reader reader)
		{
			IGDCallback callback = reader.ReadIGDCallback();
			float value = reader.ReadSingle();
			GDContext context = new GDContext();
			context.Deserialize(reader);

			// A callback that reads back as null is dropped, while its value and context have
			// already been consumed from the reader.
			if (callback != null)
			{
				callback.Invoke(value, ref context);
			}
		}
		#endregion

		#region Networking
		public override void OnNetworkReceiveMessage(uint messageTypeID, NetworkUtils.Reader reader)
		{
			// ENetMessageType has a single member, so every incoming message is read as an invoke
			// request without checking messageTypeID.
			OnReceiveInvokeCallback(reader);
		}
		#endregion
    }
}
