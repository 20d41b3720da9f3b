/*
 * Abstract base for track contraptions that carry objects entering their trigger, using pooled
 * GDTransporter instances built from an asset the subclass supplies. Initialise has to run first:
 * it caches that asset and pre-creates four transporters, and UpdateObject returns inactive
 * transporters to the pool. A trigger entry reaches OnObjectEntered either directly or, in
 * networked games with remote transport or synchronised motion, through RequestObjectEntered and
 * NotifyObjectEntered messages via the contraption's owner. OnObjectEntered assigns a transporter
 * and records the entry time. With SynchroniseMotion, the locally controlled side counts down
 * StartMotionDelay from the first waiting entry. It then sends the ordered waiting list with a
 * start time, and receivers stagger each object's start by its position in that list.
 */
namespace GameDesign
{
    using System.Collections.Generic;
    using Engine;
    using UnityEngine;

    public abstract class GDContraptionTransporterObject : GDContraptionObject, IGDModificationActor
    {
        /// <summary>
        /// These IDs are cast to uint message types and dispatched in OnNetworkReceiveMessage after
        /// the base class handles the message.
        /// </summary>
        protected enum EContraptionTransporterNetMessage
        {
            // NOTE: please make sure these values don't clash with base class declarations
            NotifyStartTransportation = 7,
            RequestObjectEntered = 8,
            NotifyObjectEntered = 9,
        }

        /// <summary>
        /// TimeEntered keeps m_waitingObjects sorted, and the list position later sets the ejection
        /// stagger.
        /// </summary>
        private struct WaitingObject
        {
            public double TimeEntered;
            public GDObject Object;
        }

        /// <summary>
        /// Initial pool size. The pool grows on demand in GetAvailableTransporter.
        /// </summary>
        private static readonly int s_startingAvailableTransporters = 4;

        /// <summary>
        /// A transporter moves from the available list into the active list when assigned, and back
        /// once it reports it is no longer active.
        /// </summary>
        private List<GDTransporter> m_availableTransporters;
        private List<GDTransporter> m_activeTransporters;

        /// <summary>
        /// True while the start-motion countdown runs, on the locally controlled side only.
        /// </summary>
        private bool m_motionSyncActive;
        private float m_motionSyncTimer;
        /// <summary>
        /// Sorted ascending by entry time and cleared after each synchronised start.
        /// </summary>
        private List<WaitingObject> m_waitingObjects;

        /// <summary>
        /// Null until Initialise runs. Every transporter and every setting is read from it
        /// afterwards.
        /// </summary>
        private GDContraptionTransporter m_baseTransporterAsset;

        public abstract GDContraptionTransporter GetTransporterAsset();

        public string Name
        {
            get { return name; }
        }

        public string TypeName
        {
            get { return "TransporterContraption"; }
        }

        public override GDObjectCategory GetObjectCategory()
        {
            return GDObjectCategory.TrackFeature;
        }

        public override void Initialise()
        {
            base.Initialise();
            m_availableTransporters = new List<GDTransporter>(s_startingAvailableTransporters);
            m_activeTransporters = new List<GDTransporter>(s_startingAvailableTransporters);
            m_waitingObjects = new List<WaitingObject>(s_startingAvailableTransporters);

            int startingTransporters = s_startingAvailableTransporters;
            m_baseTransporterAsset = this.GetTransporterAsset();
            for (int i = 0; i < startingTransporters; i++)
            {
                GDTransporter transporter = m_baseTransporterAsset.CreateTransporter();
                transporter.Initialise(this);
                m_availableTransporters.Add(transporter);
            }
        }

        public override void UpdateObject()
        {
            base.UpdateObject();

            if (IsValid)
            {
                int activeTransportersCount = m_activeTransporters.Count;
                // Iterates backwards so RemoveAt does not skip the element that shifts into the
                // removed slot.
                for (int i = activeTransportersCount - 1; i >= 0; i--)
                {
                    GDTransporter active = m_activeTransporters[i];
                    if (!active.IsActive)
                    {
                        m_activeTransporters.RemoveAt(i);
                        m_availableTransporters.Add(active);
                    }
                }

                // Only the controlling side runs the countdown. Other peers start motion only when
                // NotifyStartTransportation arrives.
                if (IsLocallyControlled && m_baseTransporterAsset.SynchroniseMotion)
                {
                    if (m_motionSyncActive)
                    {
                        m_motionSyncTimer -= UnityEngine.Time.deltaTime;
                        if (m_motionSyncTimer <= 0.0f)
                        {
                            m_motionSyncActive = false;

                            if (Networking != null)
                            {
                                // Sent before StartSynchronisedMotion, because that call clears
                                // the waiting list the message serialises.
                                SendNotifyStartTransportation();
                            }
                            StartSynchronisedMotion(Engine.GameTime.Time);
                        }
                    }
                    else
                    {
                        // The countdown starts at the first waiting entry. Objects that enter
                        // during it join the same batch.
                        if (m_waitingObjects.Count > 0)
                        {
                            m_motionSyncActive = true;
                            m_motionSyncTimer = m_baseTransporterAsset.StartMotionDelay;
                        }
                    }
                }
            }
        }

        protected override GDUpdateType GetRequiredUpdates()
        {
            GDUpdateType ret = base.GetRequiredUpdates();
            ret |= GDUpdateType.Update;
            return ret;
        }

        /// <summary>
        /// Takes from the end of the pool, so reuse is last-in first-out. When the pool is empty, a
        /// new transporter is created and initialised against this contraption.
        /// </summary>
        private GDTransporter GetAvailableTransporter()
        {
            GDTransporter ret;
            if (m_availableTransporters.Count > 0)
            {
                ret = m_availableTransporters[m_availableTransporters.Count - 1];
                m_availableTransporters.RemoveAt(m_availableTransporters.Count - 1);
            }
            else
            {
                ret = m_baseTransporterAsset.CreateTransporter();
                ret.Initialise(this);
            }
            return ret;
        }

        public override void OnObjectTriggerEnterLocal(GDObject obj, Collider collider)
        {
            base.OnObjectTriggerEnterLocal(obj, collider);

            // The entering object becomes both aggressor and current object before the
            // OnEnterTriggerLocal actions run. Those actions run even when obj is null.
            GDContext context = m_context;
            context.CurrentAggressor = obj;
            context.CurrentObject = obj;
            m_baseTransporterAsset.OnEnterTriggerLocal.Execute(ref context);

            if (obj != null)
            {
                if (Networking != null && (m_baseTransporterAsset.TransportRemotePlayersLocally || m_baseTransporterAsset.SynchroniseMotion))
                {
                    // Entries are reported only by the peer that controls the entering object.
                    // Other peers do nothing here and wait for the network message.
                    if (obj.IsLocallyControlled)
                    {
                        if (IsLocallyControlled)
                        {
                            // The owner stamps the entry with its own time, tells the other peers,
                            // then handles the entry itself.
                            NetworkUtils.Writer writer = Networking.StartObjectMessage((uint)EContraptionTransporterNetMessage.NotifyObjectEntered);
                            writer.Write(obj);
                            writer.Write(Engine.GameTime.Time);
                            Networking.SendToObject(writer, 0);

                            OnObjectEntered(obj, Engine.GameTime.Time);
                        }
                        else
                        {
                            // A non-owner sends the request to the owner, stamped with its local
                            // time.
                            NetworkUtils.Writer writer = Networking.StartObjectMessage((uint)EContraptionTransporterNetMessage.RequestObjectEntered);
                            writer.Write(obj);
                            writer.Write(Engine.GameTime.Time);
                            Networking.SendToObjectOwner(writer, 0);
                        }
                    }
                }
                else
                {
                    // Offline, or with neither option set, the entry is handled at once with no
                    // messaging.
                    OnObjectEntered(obj, Engine.GameTime.Time);
                }
            }
        }

        /// <summary>
        /// A transporter is assigned only to a local object, or to any object when
        /// TransportRemotePlayersLocally is set. It is skipped if the object has no transporter
        /// component or is already being carried. With SynchroniseMotion, the object is queued
        /// either way.
        /// </summary>
        public void OnObjectEntered(GDObject obj, double time)
        {
            if (obj.IsLocallyControlled || m_baseTransporterAsset.TransportRemotePlayersLocally)
            {
                GDTransporterComponent transportComp = obj.GetGameplayComponent<GDTransporterComponent>();
                if (transportComp != null && transportComp.CurrentTransporter == null)
                {
                    GDTransporter transporter = GetAvailableTransporter();
                    m_activeTransporters.Add(transporter);
                    transportComp.StartTransportation(transporter);
                }
            }

            if (m_baseTransporterAsset.SynchroniseMotion)
            {
                int waitingObjectsCount = m_waitingObjects.Count;
                bool added = false;
                WaitingObject newWaitingObj;
                newWaitingObj.TimeEntered = time;
                newWaitingObj.Object = obj;

                for (int i = 0; i < waitingObjectsCount; i++)
                {
                    // Inserted before the first strictly later time, so equal times keep arrival
                    // order. Times [1,2,3] with a new 2 put it at index 2.
                    if (time < m_waitingObjects[i].TimeEntered)
                    {
                        added = true;
                        m_waitingObjects.Insert(i, newWaitingObj);
                        break;
                    }
                }

                if (!added)
                {
                    m_waitingObjects.Add(newWaitingObj);
                }
            }
        }

        protected void StartSynchronisedMotion(double startTime)
        {
            // Only transporters waiting on sync whose object is in the waiting list get started.
            // Example: EjectionStaggerDelay 0.5 and waiting index 2 give a 1.0 s delay. Others
            // stay waiting.
            int activeTransporterCount = m_activeTransporters.Count;
            for (int i = 0; i < activeTransporterCount; i++)
            {
                GDTransporter transporter = m_activeTransporters[i];
                if (transporter.IsWaitingOnSync)
                {
                    int waitingIndex;
                    if (GetWaitingIndex(transporter.Object, out waitingIndex))
                    {
                        float staggerDelay = m_baseTransporterAsset.EjectionStaggerDelay * waitingIndex;
                        StartMotion(transporter.Object, startTime, staggerDelay);
                    }
                }
            }

            m_waitingObjects.Clear();
        }

        protected void StartMotion(GDObject obj, double startTime, float delay)
        {
            // Starts every active transporter carrying obj, if there is more than one.
            foreach (GDTransporter transporter in m_activeTransporters)
            {
                if (transporter.Object == obj)
                {
                    transporter.StartMotion(startTime, delay);
                }
            }
        }

        protected bool GetWaitingIndex(GDObject obj, out int index)
        {
            int count = m_waitingObjects.Count;
            for (int i = 0; i < count; i++)
            {
                if (obj == m_waitingObjects[i].Object)
                {
                    index = i;
                    return true;
                }
            }

            // When not found, index is set to the list count and the method returns false.
            index = count;
            return false;
        }

        protected override GDEntrantObject GetNetworkOwnerEntrant()
        {
            // this object has no owner
            return null;
        }

        public override void OnNetworkReceiveMessage(uint messageTypeID, NetworkUtils.Reader reader)
        {
            base.OnNetworkReceiveMessage(messageTypeID, reader);

            // Unknown IDs are left to the base class, which already ran above.
            EContraptionTransporterNetMessage type = (EContraptionTransporterNetMessage)messageTypeID;
            switch (type)
            {
                case EContraptionTransporterNetMessage.NotifyStartTransportation:
                    OnReceiveNotifyStartTransportation(reader);
                    break;

                case EContraptionTransporterNetMessage.RequestObjectEntered:
                    OnReceiveRequestObjectEntered(reader);
                    break;

                case EContraptionTransporterNetMessage.NotifyObjectEntered:
                    OnReceiveNotifyObjectEntered(reader);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Layout: packed count, the waiting objects in sorted order, then the sender's current
        /// time. OnReceiveNotifyStartTransportation reads it back in the same order.
        /// </summary>
        protected void SendNotifyStartTransportation()
        {
            NetworkUtils.Writer writer = Networking.StartObjectMessage((uint)EContraptionTransporterNetMessage.NotifyStartTransportation);
            int waitingObjectsCount = m_waitingObjects.Count;
            writer.WritePackedUInt32((uint)waitingObjectsCount);

            for (int i = 0; i < waitingObjectsCount; i++)
            {
                writer.Write(m_waitingObjects[i].Object);
            }

            writer.Write(Engine.GameTime.Time);
            Networking.SendToObject(writer, 0);
        }

        protected void OnReceiveNotifyStartTransportation(NetworkUtils.Reader reader)
        {
            // The receiver replaces its own list with the sender's order. Entry times are zeroed
            // because only the order matters for staggering.
            int count = (int)reader.ReadPackedUInt32();
            m_waitingObjects.Clear();
            for (int i = 0; i < count; i++)
            {
                WaitingObject waitingObj;
                waitingObj.TimeEntered = 0.0;
                waitingObj.Object = reader.ReadGDObject();
                m_waitingObjects.Add(waitingObj);
            }

            double startTime = reader.ReadDouble();
            StartSynchronisedMotion(startTime);
        }

        /// <summary>
        /// Owner-side handler. It relays NotifyObjectEntered stamped with its own time, but records
        /// the entry locally with the requester's time. An object that cannot be resolved to null
        /// is ignored.
        /// </summary>
        public void OnReceiveRequestObjectEntered(NetworkUtils.Reader reader)
        {
            GDObject obj = reader.ReadGDObject();
            double time = reader.ReadDouble();

            if (obj != null)
            {
                NetworkUtils.Writer writer = Networking.StartObjectMessage((uint)EContraptionTransporterNetMessage.NotifyObjectEntered);
                writer.Write(obj);
                writer.Write(Engine.GameTime.Time);
                Networking.SendToObject(writer, 0);
            }

            if (obj != null)
            {
                OnObjectEntered(obj, time);
            }
        }

        /// <summary>
        /// Handles the owner's broadcast, using the time carried in the message.
        /// </summary>
        public void OnReceiveNotifyObjectEntered(NetworkUtils.Reader reader)
        {
            GDObject obj = reader.ReadGDObject();
            double time = reader.ReadDouble();

            if (obj != null)
            {
                OnObjectEntered(obj, time);
            }
        }
    }
}
