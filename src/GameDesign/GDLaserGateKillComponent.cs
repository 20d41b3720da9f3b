/*
 * Remembers which vehicles have recently touched a laser gate. When the gate's object kills
 * something, it runs one action list on the killed vehicle and another on each vehicle that
 * touched the gate within m_triggererLifetime seconds. Vehicles are recorded through
 * AddCollidingObjects, which GDLaserGateTrackingComponent calls when the gate triggers, and each
 * new touch refreshes that vehicle's timestamp. Entries are never removed from the list; at kill
 * time, stale ones are simply skipped.
 */
using UnityEngine;
using System;
using Engine;
using System.Collections.Generic;
using Game;

namespace GameDesign
{
    /// <summary>
    /// Script component to help deal with the interactions between laser gates and vehicle objects.
    /// </summary>
    [DisallowMultipleComponent]
    public class GDLaserGateKillComponent : GDComponent
    {
        /// <summary>
        /// Actions to execute on every triggerer.
        /// </summary>
        [ExtendedArrayColour(0x9BDDDB)]
        [SerializeField]
        private GDActionArray m_onKillOnEachTriggerer = new GDActionArray(0);

        /// <summary>
        /// Actions to exectue on the target that was killed.
        /// </summary>
        [ExtendedArrayColour(0x9BDDDB)]
        [SerializeField]
        private GDActionArray m_onTargetKilled = new GDActionArray(0);

        /// <summary>
        /// The time in seconds before a triggerer fades out and no longer would receive the 'on kill' call.
        /// </summary>
        [SerializeField]
        private float m_triggererLifetime = 2;

        /// <summary>
        /// List of triggerers and the last frame they last touched the field.
        /// </summary>
        private List<TriggererDescription> m_triggerers = new List<TriggererDescription>();

        public override void InitialiseComponent(GDObject self)
        {
            base.InitialiseComponent(self);
            self.OnKilledObject += this.OnKilledObject;
        }

        public void AddCollidingObjects(List<GDObject> objects)
        {
            var count = objects.Count;
            for (int Idx = 0; Idx < count; ++Idx)
            {
                // Colliders that are not vehicles are ignored.
                var vehicle = objects[Idx] as GDVehicleObject;
                if (vehicle != null)
                {
                    AddVehicleObject(vehicle);
                }
            }
        }

        public void AddVehicleObject(GDVehicleObject vehicle)
        {
            int count = m_triggerers.Count;

            TriggererDescription triggerer = null;
            // The linear search keeps one entry per vehicle, so a repeated touch only refreshes
            // that vehicle's timestamp.
            for (int Idx = 0; Idx < count; ++Idx)
            {
                var with = m_triggerers[Idx];
                if (with.m_vehicle == vehicle)
                {
                    triggerer = with;
                }
            }

            if (triggerer == null)
            {
                triggerer = new TriggererDescription();
                triggerer.m_vehicle = vehicle;
                m_triggerers.Add(triggerer);
            }

            // Stored in game-time seconds and compared against m_triggererLifetime in
            // ExecuteOnEachTriggerer.
            triggerer.m_timestamp = (float)GameTime.Time;
        }

        public void OnKilledObject(ref GDContext context)
        {
            // The killed target's actions run before the actions for the triggerers.
            ExecuteOnKill(ref context);
            ExecuteOnEachTriggerer(ref context);
        }

        public void ExecuteOnKill(ref GDContext context)
        {
            var target = context.CurrentTarget as GDVehicleObject;
            if (target != null)
            {
                // The target's actions run in the target's own context, not in the incoming kill
                // context.
                var killContext = target.Context;
                m_onTargetKilled.Execute(ref killContext);
            }
        }

        public void ExecuteOnEachTriggerer(ref GDContext context)
        {
            int count = m_triggerers.Count;
            float now = (float)GameTime.Time;
            for (int Idx = 0; Idx < count; ++Idx)
            {
                // Example: with the default lifetime of 2 s, a vehicle that touched at 10.0 is
                // included for a kill at 11.5 but not for one at 12.0. Each included vehicle gets
                // its own context, with CurrentTarget set to the killed object.
                if (now - m_triggerers[Idx].m_timestamp < m_triggererLifetime)
                {
                    var vehicle = m_triggerers[Idx].m_vehicle;
                    var killContext = vehicle.Context;
                    killContext.CurrentTarget = context.CurrentTarget;
                    m_onKillOnEachTriggerer.Execute(ref killContext);
                }
            }
        }

        private class TriggererDescription
        {
            /// <summary>
            /// Game time of this vehicle's most recent touch.
            /// </summary>
            public float m_timestamp;
            public GDVehicleObject m_vehicle;
        }

    }

    [Serializable]
    public class GDLaserGateKillComponentArray : ExtendedArray<GDLaserGateKillComponent>
    {
        public GDLaserGateKillComponentArray(int size) : base(size)
        {
        }
    }
}
