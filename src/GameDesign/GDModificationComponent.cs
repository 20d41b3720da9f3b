/*
 * Tracks, for each GDModification value, which actors currently apply it, with what value and
 * since when. A modification counts as enabled while at least one actor holds an entry for it.
 * Enabling and disabling notify the owning object only when that enabled state flips, not for
 * every actor added or removed. Queries can combine all entries into one value using the
 * modification's configured stacking mode. InitialiseComponent must run first, since it allocates
 * one dictionary per enum member; every other member except the single-argument IsEnabled checks
 * IsInitialised and otherwise does nothing or returns false and zero.
 */
using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

namespace GameDesign
{
    public class GDModificationComponent : GDComponent
    {
        #region 'Types, Constants, & Delegates'

        /// <summary>
        /// The array of modification types.
        /// </summary>
        private struct Modification
        {
            /// <summary>
            /// Dictionary of actor to Instance that amendments.
            /// </summary>
            public Dictionary<IGDModificationActor, Instance> Instances;
        }

        /// <summary>
        /// Kind of paired value, that records both value, and when pair was created (host time).
        /// </summary>
        private struct Instance
        {
            /// <summary>
            /// This actor's value, which CalculateValue combines with the values of the other
            /// actors.
            /// </summary>
            public float Value;
            /// <summary>
            /// Game time when this actor last enabled or set the value. The Oldest and MostRecent
            /// stacking modes use it.
            /// </summary>
            public double ActivationTime;
        }
        #endregion

        #region 'Member Variables'
        /// <summary>
        /// Array of all modification types.
        /// </summary>
        private Modification[] m_modifications = null;

        private static readonly int s_updateOrder = 500;
        #endregion

        #region 'Properties'
        /// <summary>
        /// Calculate the update order. Low values are called earlier.
        /// </summary>
        public static int UpdateOrder
        {
            get { return s_updateOrder; }
        }
        #endregion

        #region 'Public Methods'

        /// <summary>
        /// Initialise the GDComponent, sub-classed components should override this to perform what they need to last after all initialisation is complete.
        /// </summary>
        /// <param name="self">GDObject we're being called to initialise as part of.</param>
        public override void InitialiseComponent(GDObject self)
        {
            base.InitialiseComponent(self);
            
            // There is one slot per enum member, indexed by casting the modification to int. So
            // the enum values must run from 0 without gaps for every member to fit.
            int count = EnumUtils.Count<GDModification>();
            m_modifications = new Modification[count];
            for (int iModification = 0; iModification < count; ++iModification)
            {
                m_modifications[iModification].Instances = new Dictionary<IGDModificationActor, Instance>();
            }
        }
        

        public bool IsEnabled(GDModification modification)
        {
            // Enabled means at least one actor holds an entry, whatever its value, so an entry
            // with a value of zero still counts as enabled.
            return m_modifications[(int)modification].Instances.Count > 0;
        }

        public bool IsEnabled(GDModification modification, out float value)
        {
            if (IsInitialised)
            {
                // The value is the stacked value, which equals the setup default when no actor
                // holds an entry. The return value separately reports whether any entry exists.
                value = CalculateValue(modification);
                return IsEnabled(modification);
            }

            value = 0.0f;
            return false;
        }

        public bool IsEnabled(GDModification modification, IGDModificationActor byState)
        {
            if (IsInitialised)
            {
                // Checks only this one actor's entry and ignores any others.
                return m_modifications[(int)modification].Instances.ContainsKey(byState);
            }
            return false;
        }

        public bool IsEnabled(GDModification modification, IGDModificationActor byState, out float value)
        {
            if (IsInitialised)
            {
                // The default is written before the lookup, so a missing entry returns false with
                // the setup default as the value.
                value = GDModificationSetup.GetSetup(modification).m_defaultValue;

                Instance instance;
                if(m_modifications[(int)modification].Instances.TryGetValue(byState, out instance))
                {
                    value = instance.Value;
                    return true;
                }
                return false;
            }

            value = 0.0f;
            return false;
        }

        public void GetEnabledBy(GDModification modification, List<IGDModificationActor> outEnabledBy)
        {
            // The caller's list is cleared even when the component is not initialised, so it comes
            // back empty in that case.
            outEnabledBy.Clear();

            if (IsInitialised)
            {
                // Actors come out in dictionary enumeration order, which is not specified.
                var states = m_modifications[(int)modification].Instances.Keys;
                var enumerator = states.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    outEnabledBy.Add(enumerator.Current);
                }
            }
        }

        public void EnableModification(GDModification modification, IGDModificationActor source)
        {
            if (IsInitialised)
            {
                //If previously not enabled, send event.
                bool wasEnabled = IsEnabled(modification);

                //Add new instance for this source if not already present.
                var instances = m_modifications[(int)modification].Instances;
                Instance instance;
                // An existing entry keeps its value and only gets a fresh activation time. A new
                // entry starts at the setup default.
                if(instances.TryGetValue(source, out instance))
                {
                    instance.ActivationTime = GameTime.Time;
                    // Instance is a struct, so the changed copy must be stored back; otherwise the
                    // dictionary keeps the old time.
                    instances[source] = instance;
                }
                else
                {
                    instance.Value = GDModificationSetup.GetSetup(modification).m_defaultValue;
                    instance.ActivationTime = GameTime.Time;
                    instances.Add(source, instance);
                }

                //CIRCUIT: Notify modification enabled...
                if (!wasEnabled)
                {
                    // Notifies only when the first actor's entry is added; entries from later
                    // actors are added silently.
                    m_self.NotifyModificationEnabled(modification);
                }
            }
        }

        public void EnableModification(GDModification modification, float value, IGDModificationActor source, bool zeroIsFalse = false)
        {
            if (IsInitialised)
            {
                //If zero is enabled and everything is zero - don't save state. Mainly for booleans.
                if (zeroIsFalse &&
                    GDModificationSetup.GetSetup(modification).m_behaviour == GDModificationDescription.Behaviour.BinaryEnabled &&
                    value == 0)
                {
                    // With zeroIsFalse set, a zero value for a BinaryEnabled modification is
                    // dropped before any entry is made. An existing entry for this actor is left
                    // as it was, not removed.
                    return;
                }

                //If previously not enabled, send event.
                bool wasEnabled = IsEnabled(modification);

                //Edit/add new instance for this source.
                var instances = m_modifications[(int)modification].Instances;
                Instance instance;
                if(instances.TryGetValue(source, out instance))
                {
                    // Unlike the overload that takes only an actor, this one replaces the stored
                    // value as well as the time.
                    instance.Value = value;
                    instance.ActivationTime = GameTime.Time;
                    instances[source] = instance;
                }
                else
                {
                    instance.Value = value;
                    instance.ActivationTime = GameTime.Time;
                    instances.Add(source, instance);
                }

                //CIRCUIT: Notify modification enabled...
                if (!wasEnabled)
                {
                    m_self.NotifyModificationEnabled(modification);
                }
            }
        }

        public void SetModificationValue(GDModification modification, float value, IGDModificationActor source)
        {
            if (IsInitialised)
            {
                //Edit instance for this source.
                var instances = m_modifications[(int)modification].Instances;
                Instance instance;
                if(instances.TryGetValue(source, out instance))
                {
                    // Only updates an actor that already has an entry. It never enables the
                    // modification and never notifies.
                    instance.Value = value;
                    instance.ActivationTime = GameTime.Time;
                    instances[source] = instance;
                }
                else
                {
                    //Ignore. This variant should not create data if it doesn't exist.
                }
            }
        }

        public void DisableModification(GDModification modification, IGDModificationActor source)
        {
            if (IsInitialised)
            {
                //If previously enabled, send event.
                bool wasEnabled = IsEnabled(modification);

                //Remove state and it's data.
                m_modifications[(int)modification].Instances.Remove(source);

                //CIRCUIT: Notify modification disabled...
                if (wasEnabled && !IsEnabled(modification))
                {
                    // Removing an actor that has no entry changes nothing. Notification happens
                    // only when the last entry goes.
                    m_self.NotifyModificationDisabled(modification);
                }
            }
        }

        public void ClearModification(GDModification modification)
        {
            if (IsInitialised)
            {
                //If previously enabled, send event.
                bool wasEnabled = IsEnabled(modification);

                //Clear old list.
                m_modifications[(int)modification].Instances.Clear();

                //CIRCUIT: Notify modification disabled...
                if (wasEnabled)
                {
                    // Removes every actor's entry at once and notifies a single time if anything
                    // was enabled.
                    m_self.NotifyModificationDisabled(modification);
                }
            }
        }


        #endregion

        #region 'Private Methods'
        /// <summary>
        /// Calculate a value based on default value, and stacking mode.
        /// </summary>
        /// <param name="modification">Which modification to calculate values for.</param>
        /// <returns>A value constructed only of stacked amendments.</returns>
        private float CalculateValue(GDModification modification)
        {
            var modificationState = m_modifications[(int)modification];
            var setup = GDModificationSetup.GetSetup(modification);
            var instances = modificationState.Instances;
            var enumerator = instances.GetEnumerator();

            // Every mode starts from the setup default, so the default takes part in the result.
            // Example, multiplicative: a default of 1 with entries 2 and 0.5 gives 1. Additive: a
            // default of 0 with entries 2 and 3 gives 5.
            float value = setup.m_defaultValue;

            switch(setup.m_stackingMode)
            {
                case GDModificationDescription.StackingMode.Additively:
                    while(enumerator.MoveNext())
                    {
                        value += enumerator.Current.Value.Value;
                    }
                    break;
                case GDModificationDescription.StackingMode.Multiplicatively:
                    while (enumerator.MoveNext())
                    {
                        value *= enumerator.Current.Value.Value;
                    }
                    break;
                case GDModificationDescription.StackingMode.Max:
                    while (enumerator.MoveNext())
                    {
                        value = Mathf.Max(enumerator.Current.Value.Value, value);
                    }
                    break;
                case GDModificationDescription.StackingMode.Min:
                    while (enumerator.MoveNext())
                    {
                        value = Mathf.Min(enumerator.Current.Value.Value, value);
                    }
                    break;
                case GDModificationDescription.StackingMode.Oldest:
                    // Starting one second past the current time makes any entry activated up to
                    // now count as older, so the first such entry replaces the default. Because
                    // the comparison is strict, a tie keeps the entry enumerated first.
                    double oldest = GameTime.Time + 1;
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Current.Value.ActivationTime < oldest)
                        {
                            value = enumerator.Current.Value.Value;
                            oldest = enumerator.Current.Value.ActivationTime;
                        }
                    }
                    break;
                case GDModificationDescription.StackingMode.MostRecent:
                    // The comparison is strict, so among entries with equal activation times the
                    // one enumerated first wins.
                    double newest = 0;
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Current.Value.ActivationTime > newest)
                        {
                            value = enumerator.Current.Value.Value;
                            newest = enumerator.Current.Value.ActivationTime;
                        }
                    }
                    break;
            }


            // A stacking mode that no case handles returns the setup default unchanged.
            return value;
        }
        #endregion
    }
}
