/*
 * Runs the shared lifecycle of gameplay components attached to a GDObject. InitialiseComponent
 * binds the owning object, and the validity, control and controllability properties then read
 * through it. The virtual methods are empty or fixed-value defaults. Subclasses override them to
 * take part in update ordering, lifecycle notices, network serialization and per-component network
 * messages. The two network bookkeeping properties only hold values that outside code reads and
 * writes.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace GameDesign
{
	//--------------------------------------------------------------------------------------------------------------------------------
	public abstract class GDComponent : MonoBehaviour, IGDModificationActor
	{
		// ----------------------------------------------------------------------------------------------------------------------------
		protected enum EUpdateOrder
		{
			/// <summary>
			/// Values sit 250 apart, so an override of GetUpdateOrder can return a number between
			/// two named steps, for example 600 between Normal and Late.
			/// </summary>
			First = 0,
			Early = 250,
			Normal = 500,
			Late = 750,
			Last = 1000,
		}

		// ----------------------------------------------------------------------------------------------------------------------------
		protected GDObject m_self;
		/// <summary>
		/// Plain storage behind UniqueID; nothing in this class assigns it, so it stays 0 until set
		/// from outside.
		/// </summary>
		private int m_uniqueID;
		/// <summary>
		/// Only stored and returned through its property; this class never computes or compares it.
		/// </summary>
		private int m_networkSerializedDataHash;
		/// <summary>
		/// Only stored and returned through its property; this class never reads the clock itself.
		/// </summary>
		private double m_lastNetworkSendTime;

		// ----------------------------------------------------------------------------------------------------------------------------
		public GDObject Object { get { return m_self; } }
		public int UniqueID { get { return m_uniqueID; } set { m_uniqueID = value; } }
		/// <summary>
		/// True once InitialiseComponent has run with a non-null object; IsValid additionally
		/// requires the object itself to report valid.
		/// </summary>
		public bool IsInitialised { get { return m_self != null; } }
		public bool IsValid { get { return (m_self != null && m_self.IsValid); } }
		/// <summary>
		/// Reads the global NetworkManager.singleton, so this and IsLocallyControlled both need
		/// that singleton to exist when read.
		/// </summary>
		public bool IsNetworkActive { get { return NetworkManager.singleton.isNetworkActive; } }
		public bool IsLocallyControlled
		{
			get
			{
				bool networked = NetworkManager.singleton.isNetworkActive;
				// Offline play counts as locally controlled, and so does a component not yet
				// initialised; only with an active network and a bound object does the object
				// decide.
				return !networked || m_self == null || m_self.IsLocallyControlled;
			}
		}
		/// <summary>
		/// Unlike IsLocallyControlled this has no null guard, so reading it before
		/// InitialiseComponent throws a NullReferenceException.
		/// </summary>
		public bool IsControllable { get { return m_self.IsControllable; } }
		public string Name { get { return name; } }
		/// <summary>
		/// GetType returns the runtime type, so a subclass reports its own namespace-qualified
		/// name, for example GameDesign.GDEmotesComponent.
		/// </summary>
		public string TypeName { get { return this.GetType().ToString(); } }
		public int NetworkSerializedDataHash { get { return m_networkSerializedDataHash; } set { m_networkSerializedDataHash = value; } }
		public double LastNetworkSendTime { get { return m_lastNetworkSendTime; } set { m_lastNetworkSendTime = value; } }

		// ----------------------------------------------------------------------------------------------------------------------------
		public virtual int GetUpdateOrder()
		{
			// Default slot of 500; subclasses override to return another EUpdateOrder value.
			return (int)EUpdateOrder.Normal;
		}

		// ----------------------------------------------------------------------------------------------------------------------------
		public virtual void InitialiseComponent(GDObject self)
		{
			// This is the only place m_self is assigned, so overrides must call this base method
			// before using m_self, as GDEmotesComponent does.
			m_self = self;
		}

		// ----------------------------------------------------------------------------------------------------------------------------
		public virtual void OnNetworkInitialised()
		{
		}

		// ----------------------------------------------------------------------------------------------------------------------------
		public virtual void DebugDraw()
		{
		}

		// ----------------------------------------------------------------------------------------------------------------------------
		public virtual void OnBecomeValid()
		{
		}

		// ----------------------------------------------------------------------------------------------------------------------------
		public virtual void OnBecomeInvalid()
		{
		}

		// ----------------------------------------------------------------------------------------------------------------------------
		public virtual void OnDestroyComponent()
		{
		}

		// ----------------------------------------------------------------------------------------------------------------------------
		public virtual float GetNetworkSendInterval()
		{
			// 0.1 seconds between sends, which is 10 sends per second.
			return 1.0f / 10.0f;		// per sec
		}

		// ----------------------------------------------------------------------------------------------------------------------------
		public virtual int NetworkSendChannel()
		{
			// Default channel index 0; subclasses override to pick another channel.
			return 0;
		}

		// ----------------------------------------------------------------------------------------------------------------------------
		public virtual bool IsNetworkSerializationEnabled()
		{
			// Off by default; a subclass that serializes state overrides this to return true.
			return false;
		}

		// ----------------------------------------------------------------------------------------------------------------------------
		public virtual void OnNetworkSerialize(NetworkUtils.Writer writer)
		{
		}

		// ----------------------------------------------------------------------------------------------------------------------------
		public virtual void OnNetworkDeserialize(NetworkUtils.Reader reader)
		{
		}

		// ----------------------------------------------------------------------------------------------------------------------------
		public virtual void OnNetworkReceiveMessage(uint messageType, NetworkUtils.Reader reader)
		{

		}

		// ----------------------------------------------------------------------------------------------------------------------------
		public virtual void OnDebugButtonPressed()
		{

		}
	}

	//--------------------------------------------------------------------------------------------------------------------------------
	public abstract class GDEntrantComponent : GDComponent
	{
		// ----------------------------------------------------------------------------------------------------------------------------
		public virtual void OnRemoveVehicle(GDVehicleObject vehicle)
		{
		}

		// ----------------------------------------------------------------------------------------------------------------------------
		public virtual void OnSetVehicle(GDVehicleObject vehicle)
		{
		}
	}
}
