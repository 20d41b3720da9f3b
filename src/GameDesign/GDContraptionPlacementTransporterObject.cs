/*
 * Moves vehicles that enter the trigger onto numbered slots and releases them in batches on a
 * timed cycle. A vehicle that enters gets a slot from AssignObjectSlot. The contraption's
 * controlling machine allocates it directly; any other machine asks that owner with a RequestSlot
 * message. The per-object transport event starts at once either way. UpdateObject runs an Idle,
 * Arming, Reseting loop: the first allocation sets a deadline and starts the sequence, the
 * deadline releases the current batch, and a reset countdown returns to Idle. The slot and batch
 * counters, the allocation map and the ejected set are shared across these steps, and network
 * messages copy allocations and the arming start to other machines.
 */
using UnityEngine;
using GameDesign;
using Engine;
using System;
using System.Collections.Generic;


namespace GameDesign
{

    public class GDContraptionPlacementTransporterObject : GDContraptionObject
    {
        #region Inspector properties and objects

        /// <summary>
        /// Asset that holds the event lists and the timings used here: the sequence duration, the
        /// minimum transportation duration and the reset duration.
        /// </summary>
        [SerializeField]
        public GDContraptionPlacementTransporter m_contraptionAsset = null;

        /// <summary>
        /// Each child of this object is one slot, in hierarchy order, so slot index N is child N.
        /// Initialise reads them once, and later changes to the children are not picked up.
        /// </summary>
        [SerializeField]
        public GameObject m_slotGroup = null;

        #endregion

        #region Types
        
        /// <summary>
        /// The same length that UpdateObject adds to GameTime.Time to set the release deadline when
        /// arming.
        /// </summary>
        public float Duration
        {
            get
            {
                return m_contraptionAsset.TransportationSequenceDuration;
            }
        }

        /// <summary>
        /// Cycle driven by UpdateObject. Idle becomes Arming when the controlling machine has any
        /// allocated slot, or when a StartArming message arrives. Arming becomes Reseting at the
        /// deadline, and Reseting becomes Idle when the reset countdown runs out.
        /// </summary>
        private enum EState
        {
            // Transportation loop inactive
            Idle,
            // Transportation loop turning on, maybe still receiving objects. It will be turned off after the deadline
            Arming,
            // Transportation loop turned off
            Reseting,
        }

        // Potential network messages
        private enum EContraptionPlacementTransporterMessageType
        {
            // To notify everyone about a slot that has been assigned to an object
            NotifyAllocatedSlot = GDContraption.ETrackNetMessageType.TypesCount,

            // To request a slot to specific contraption owner on emplacement
            RequestSlot = GDContraption.ETrackNetMessageType.TypesCount + 1,

            // First activation of the transportation loop
            StartArming = GDContraption.ETrackNetMessageType.TypesCount + 2,
        }

        /// <summary>
        /// Batch ties a slot to one release. Entries whose Batch is at most m_currentBatch are
        /// released at the next deadline; later batches wait for the following cycle.
        /// </summary>
        private struct SlotEntry
        {
            public int Slot;
            public int Batch;
        }

        #endregion

        #region GDObject implementation

        public override GDObjectCategory GetObjectCategory()
        {
            return GDObjectCategory.TrackFeature;
        }

        #endregion

        #region GDContraptionObject implementation

        public override void Initialise()
        {
            base.Initialise();

            // Load slots data
            int slotCount = m_slotGroup.transform.childCount;
            m_slots = new GameObject[slotCount];

            for (int i = 0; i < slotCount; i++)
            {
                m_slots[i] = m_slotGroup.transform.GetChild(i).gameObject;
            }

            // Start
            m_allocatedSlotCounter = 0;
            m_nextAllocatedSlotCounter = 0;
            m_allocatedSlots = new Dictionary<GDObject, SlotEntry>();
            m_ejectedObjects = new HashSet<GDObject>();
            m_state = EState.Idle;
        }

        /// <summary>
        /// Ignores anything that is not a vehicle, and any vehicle in m_ejectedObjects. That set
        /// holds vehicles released this cycle until the reset countdown ends, so a vehicle still
        /// inside the trigger is not captured again during the reset.
        /// </summary>
        public override void OnObjectTriggerEnterLocal(GDObject obj, Collider collider)
        {
            base.OnObjectTriggerEnterLocal(obj, collider);

            // Only process vehicles
            if (obj != null && obj.GetObjectType() == GDObjectType.Vehicle && !m_ejectedObjects.Contains(obj))
            {
                if (Networking != null)
                {
                    // In network game, the owner of the object might be different

                    // Only deal with locally controlled objects event
                    if (obj.IsLocallyControlled)
                    {
                        // The controlling machine allocates directly. Any other machine asks the
                        // owner with RequestSlot, and the slot comes back later through
                        // NotifyAllocatedSlot.
                        if (IsLocallyControlled)
                        {
                            AssignObjectSlot(obj);
                        }
                        else
                        {
                            SendRequestObjectSlot(obj);
                        }
                    }
                }
                else
                {
                    // Only locally controlled game:

                    // Just assign a slot to this object
                    AssignObjectSlot(obj);
                }

                // No matter if this is a locally controlled game or a network game, start transporting the object
                StartTransportationInternal(obj);
            }
        }

        /// <summary>
        /// Applies a slot broadcast by the controlling machine. A batch below m_currentBatch has
        /// already been released, so that object is stopped instead of stored. For example, with
        /// m_currentBatch 3, an entry for batch 2 stops transport, while one for batch 3 or 4 is
        /// recorded and replaces any earlier entry.
        /// </summary>
        public void OnReceiveAssignedSlot(GDObject obj, int slot, int batch)
        {
            if (obj != null)
            {
                if (batch < m_currentBatch)
                {
                    StopTransportationInternal(obj);
                }
                else
                {
                    SlotEntry slotEntry = new SlotEntry();
                    slotEntry.Slot = slot;
                    slotEntry.Batch = batch;

                    m_allocatedSlots[obj] = slotEntry;
                }
            }
        }

        #endregion

        #region GDObject overrides

        public override void UpdateObject()
        {
            base.UpdateObject();

            switch (m_state)
            {
                // Only the controlling machine leaves Idle by itself; other machines wait for the
                // StartArming message.
                case EState.Idle:
                    // If we have any objects insite, activate the transportation loop
                    if (IsLocallyControlled)
                    {
                        // Any allocated entry starts a cycle. The deadline is fixed here, so
                        // objects that arrive later share it; at GameTime 20.0 with a sequence
                        // duration of 5.0, the deadline is 25.0.
                        if (m_allocatedSlots.Count > 0)
                        {
                            // Set a deadline
                            m_activationDeadline = GameTime.Time + m_contraptionAsset.TransportationSequenceDuration;

                            if (Networking != null)
                            {
                                SendStartArming(m_activationDeadline);
                            }

                            StartArmingInternal();
                        }
                    }
                    break;

                case EState.Arming:
                    // Until we reach the deadline, keep allocating new slots for arriving objects if need it
                    if (GameTime.Time >= m_activationDeadline /* Activate as soon as the deadline is reached */ )
                    {
                        // Each machine checks the shared deadline itself, so no message is sent
                        // for the release.
                        TriggerInternal();
                    }
                    break;

                case EState.Reseting:
                    // Counts down by frame time. Idle is entered on the first update after the
                    // timer reaches zero or below, so a reset duration of 1.5 ends after about 1.5
                    // seconds of frames.
                    if (m_resetCountdownTimer <= 0.0f)
                    {
                        ResetToIdleInternal();
                    }
                    else
                    {
                        m_resetCountdownTimer -= Time.deltaTime;
                    }
                    break;
            }
        }

        /// <summary>
        /// Update is always requested because the state loop must run every frame.
        /// </summary>
        protected override GDUpdateType GetRequiredUpdates()
        {
            GDUpdateType updates = base.GetRequiredUpdates();
            updates = updates | GDUpdateType.Update;
            return updates;
        }

        #endregion

        #region Interface for GDObjectTransportableDetector

        /// <summary>
        /// Writes the stored deadline in every state but returns true only while Arming, so callers
        /// should ignore the value when the result is false.
        /// </summary>
        public bool GetDeadline(out double deadline)
        {
            deadline = m_activationDeadline;
            return m_state == EState.Arming;
        }

        /// <summary>
        /// Where the object is to be placed: the slot allocated to it. False when it has none, or
        /// more objects came than the contraption has slots.
        /// </summary>
        public bool GetObjectSlotTransform(GDObject obj, out Engine.GenericTransform slotTransform)
        {
            SlotEntry slotEntry;
            // SlotEntry.Slot indexes m_slots directly. A counter that has run past the number of
            // slots gives no transform.
            if (m_allocatedSlots.TryGetValue(obj, out slotEntry) && slotEntry.Slot < m_slots.Length)
            {
                slotTransform = new Engine.GenericTransform(m_slots[slotEntry.Slot].transform);
                return true;
            }

            slotTransform = Engine.GenericTransform.Identity;
            return false;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Shared by the local arming path and the StartArming message, so every machine runs the
        /// sequence start event the same way.
        /// </summary>
        private void StartArmingInternal()
        {
            m_state = EState.Arming;

            // Start the transportation sequence
            StartTransportationSequenceInternal();
        }

        /// <summary>
        /// Releases the current batch at the deadline. Entries with a Batch above m_currentBatch
        /// were allocated close to the deadline and stay for the next cycle. Example: deadline
        /// 10.0, minimum duration 2.0, current batch 0. A vehicle arriving at 8.5 gets slot 0 of
        /// batch 1 and is kept. After the counter swap it holds slot 0 of the new current batch 1,
        /// and the next arrival gets slot 1.
        /// </summary>
        private void TriggerInternal()
        {
            m_state = EState.Reseting;

            // Start transportation with all entries that have been assigned
            s_objectsToRemove.Clear();

            // Removal is deferred through s_objectsToRemove because a Dictionary cannot be
            // modified while it is being enumerated.
            foreach (KeyValuePair<GDObject, SlotEntry> entry in m_allocatedSlots)
            {
                if (entry.Value.Batch <= m_currentBatch)
                {
                    GDObject obj = entry.Key;

                    StopTransportationInternal(obj);

                    m_ejectedObjects.Add(obj);
                    s_objectsToRemove.Add(obj);
                }
            }

            // Remove items so that they can be readded if the transportation sequence gets cancelled
            for (int i = 0, count = s_objectsToRemove.Count; i < count; i++)
            {
                m_allocatedSlots.Remove(s_objectsToRemove[i]);
            }

            s_objectsToRemove.Clear();

            // Start reseting loop timer
            m_resetCountdownTimer = m_contraptionAsset.ResetDuration;

            // Start filling new slots
            m_allocatedSlotCounter = m_nextAllocatedSlotCounter;
            // The new batch continues after the slots already handed out near the deadline, and
            // the pre-allocation counter starts again from zero.
            m_nextAllocatedSlotCounter = 0;
            // Raising the batch number makes late NotifyAllocatedSlot messages for the released
            // batch stop their object in OnReceiveAssignedSlot.
            m_currentBatch++;

            // Stop transportation loop
            StopTransportationSequenceInternal();
        }

        /// <summary>
        /// Clearing the ejected set lets released vehicles be captured again once the contraption
        /// is Idle.
        /// </summary>
        private void ResetToIdleInternal()
        {
            m_state = EState.Idle;

            m_ejectedObjects.Clear();
        }

        /// <summary>
        /// Gives obj a slot only once; a repeat call keeps the existing entry but still
        /// rebroadcasts it in a network game. Within MinTransportationDuration of the deadline, new
        /// objects take a slot of the next batch from the separate counter, so they wait for the
        /// following release instead of the current one.
        /// </summary>
        private void AssignObjectSlot(GDObject obj)
        {
            SlotEntry slotEntry;
            if (!m_allocatedSlots.TryGetValue(obj, out slotEntry))
            {
                // If there are still objects inside and the transportation sequence is about to end (MinTransportationDuration seconds)
                // then available slots are not there, create a brand new slot
                if (m_state == EState.Arming && GameTime.Time > (m_activationDeadline - m_contraptionAsset.MinTransportationDuration))
                {
                    // Create a brand new slot for new incoming objects
                    slotEntry.Slot = m_nextAllocatedSlotCounter++;
                    slotEntry.Batch = m_currentBatch + 1;
                }
                else
                {
                    // Give the next available slot
                    slotEntry.Slot = m_allocatedSlotCounter++;
                    slotEntry.Batch = m_currentBatch;
                }

                m_allocatedSlots.Add(obj, slotEntry);
            }

            // Broadcast so that other machines record the same slot and batch through
            // OnReceiveAssignedSlot.
            if (Networking != null)
            {
                SendNotifyAllocatedSlot(obj, slotEntry.Slot, slotEntry.Batch);
            }
        }

        private void StartTransportationSequenceInternal()
        {
            GDContext context = m_context;
            m_contraptionAsset.OnStartTransportationSequence.Execute(ref context);
        }

        /// <summary>
        /// Sets obj as both the current object and the aggressor in the context passed to the
        /// per-object start event.
        /// </summary>
        private void StartTransportationInternal(GDObject obj)
        {
            GDContext context = m_context;
            context.CurrentObject = obj;
            context.CurrentAggressor = obj;
            m_contraptionAsset.OnStartTransportationOnObject.Execute(ref context);
        }

        private void StopTransportationInternal(GDObject obj)
        {
            GDContext context = m_context;
            context.CurrentObject = obj;
            context.CurrentAggressor = obj;
            m_contraptionAsset.OnStopTransportationOnObject.Execute(ref context);
        }

        private void StopTransportationSequenceInternal()
        {
            GDContext context = m_context;
            m_contraptionAsset.OnFinishTransportationSequence.Execute(ref context);
        }

        #endregion

        #region Network Utils

        /// <summary>
        /// Message IDs are compared against this class's values, which are numbered after the base
        /// contraption's message types. Any other ID falls through the switch untouched.
        /// </summary>
        public override void OnNetworkReceiveMessage(uint messageTypeID, NetworkUtils.Reader reader)
        {
            base.OnNetworkReceiveMessage(messageTypeID, reader);

            EContraptionPlacementTransporterMessageType netMessageType = (EContraptionPlacementTransporterMessageType)messageTypeID;
            switch(netMessageType)
            {
                case EContraptionPlacementTransporterMessageType.NotifyAllocatedSlot:
                    OnReceiveNotifyAllocatedSlot(reader);
                    break;

                case EContraptionPlacementTransporterMessageType.RequestSlot:
                    OnReceiveRequestAllocatedSlot(reader);
                    break;

                case EContraptionPlacementTransporterMessageType.StartArming:
                    OnReceiveStartAiming(reader);
                    break;
            }
        }

        /// <summary>
        /// Sent only to the contraption's owner, which allocates through AssignObjectSlot and
        /// broadcasts the result.
        /// </summary>
        private void SendRequestObjectSlot(GDObject obj)
        {
            NetworkUtils.Writer writer = Networking.StartObjectMessage((uint)EContraptionPlacementTransporterMessageType.RequestSlot);

            // Serialize
            writer.Write(obj);

            Networking.SendToObjectOwner(writer);
        }

        /// <summary>
        /// Slot and batch are written as packed unsigned values. Both come from counters that start
        /// at zero and only grow, so the casts keep their values.
        /// </summary>
        private void SendNotifyAllocatedSlot(GDObject obj, int slot, int batch)
        {
            NetworkUtils.Writer writer = Networking.StartObjectMessage((uint)EContraptionPlacementTransporterMessageType.NotifyAllocatedSlot);

            // Serialize
            writer.Write(obj);
            writer.WritePackedUInt32((uint)slot);
            writer.WritePackedUInt32((uint)batch);

            Networking.SendToObject(writer);
        }


        private void OnReceiveNotifyAllocatedSlot(NetworkUtils.Reader reader)
        {
            // Deserialize
            GDObject obj = reader.ReadGDObject();
            int slot = (int)reader.ReadPackedUInt32();
            int batch = (int)reader.ReadPackedUInt32();

            OnReceiveAssignedSlot(obj, slot, batch);
        }

        private void OnReceiveRequestAllocatedSlot(NetworkUtils.Reader reader)
        {
            // Deserialize
            GDObject obj = reader.ReadGDObject();

            AssignObjectSlot(obj);
        }

        /// <summary>
        /// Carries the deadline and the batch number so that receivers arm with the same values as
        /// the controlling machine.
        /// </summary>
        private void SendStartArming(double deadline)
        {
            NetworkUtils.Writer writer = Networking.StartObjectMessage((uint)EContraptionPlacementTransporterMessageType.StartArming);

            // Serialize
            writer.Write(m_activationDeadline);
            writer.WritePackedUInt32((uint)m_currentBatch);

            Networking.SendToObject(writer);
        }

        /// <summary>
        /// Read order must match SendStartArming: the deadline first, then the batch. Arming starts
        /// here without checking for Idle.
        /// </summary>
        private void OnReceiveStartAiming(NetworkUtils.Reader reader)
        {
            // Deserialize
            m_activationDeadline = reader.ReadDouble();
            m_currentBatch = (int)reader.ReadPackedUInt32();

            StartArmingInternal();
        }

        #endregion

        #region Private variables

        private EState m_state;
        /// <summary>
        /// Slot anchors, indexed by SlotEntry.Slot.
        /// </summary>
        private GameObject[] m_slots;
        /// <summary>
        /// Objects waiting for release, each with its slot and batch.
        /// </summary>
        private Dictionary<GDObject, SlotEntry> m_allocatedSlots;
        /// <summary>
        /// Vehicles released this cycle; cleared on return to Idle.
        /// </summary>
        private HashSet<GDObject> m_ejectedObjects;
        /// <summary>
        /// Next slot index for the current batch.
        /// </summary>
        private int m_allocatedSlotCounter;

        private int m_currentBatch;
        /// <summary>
        /// Next slot index for the batch after the current one; used only near the deadline.
        /// </summary>
        private int m_nextAllocatedSlotCounter;

        /// <summary>
        /// In GameTime.Time units; set when arming locally or from a StartArming message.
        /// </summary>
        private double m_activationDeadline;
        private float m_resetCountdownTimer;

        /// <summary>
        /// Static scratch list shared by every instance. TriggerInternal empties it before and
        /// after each use.
        /// </summary>
        private static List<GDObject> s_objectsToRemove = new List<GDObject>(12);

        #endregion
    }
}
