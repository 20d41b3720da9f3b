/*
 * A zone is an ordered list of sections, each a stretch of a circular track given as start and end
 * distances in track space, wrapped into [0, track length). Adding and editing take the track
 * length from the TrackSpaceComponent, move values onto the same lap as the gap they belong in,
 * and clamp them so a section stays between its neighbours. The constructor subscribes to
 * OnTrackSpaceChanged, which shifts every bound when the track is edited; OnDestroy must be called
 * to remove that subscription. CheckIntegrity drops out-of-range sections and restores start
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Engine;

namespace Engine
{
    [Serializable]
    public class TrackSpaceZone
    {
        /// <summary>
        /// An end smaller than its start means the section crosses zero, e.g. start 95 and end 5 on
        /// a 100-long track.
        /// </summary>
        [Serializable]
        public class TrackSpaceZoneSection
        {
            [SerializeField]
            public float m_startDistance;       // track space distance
            [SerializeField]
            public float m_endDistance;         // track space distance

            public TrackSpaceZoneSection(float startDistance, float endDistance)
            {
                m_startDistance = startDistance;
                m_endDistance = endDistance;
            }
        }

        [SerializeField]
        private TrackSpaceComponent m_trackSpaceComponent;
        [SerializeField]
        private List<TrackSpaceZoneSection> m_sectionList;
        [SerializeField]
        private TrackSpaceZoneType m_type;

        public TrackSpaceZone(TrackSpaceComponent trackSpace, TrackSpaceZoneType type)
        {
            m_trackSpaceComponent = trackSpace;
            m_type = type;

            m_sectionList = new List<TrackSpaceZoneSection>();

            m_trackSpaceComponent.OnTrackSpaceChanged += OnTrackSpaceChanged;
        }

        public void OnDestroy()
        {
            if (m_trackSpaceComponent != null)
            {
                m_trackSpaceComponent.OnTrackSpaceChanged -= OnTrackSpaceChanged;
            }
        }

        /// <summary>
        /// Returns the live list; CheckIntegrity swaps in a new list, so a reference taken before
        /// it misses later changes.
        /// </summary>
        public List<TrackSpaceZoneSection> SectionList { get { return m_sectionList; } }
        public TrackSpaceZoneType Type { get { return m_type; } set { m_type = value; } }

        /// <summary>
        /// Uses median interpolant for when there is 2 or more sections.
        /// 
        /// Assumes an order of startDistance, endDistance.
        /// Removes wrapping and nudges sections which overlap.
        /// </summary>
        public void AddSection(float startDistance, float endDistance)
        {
            // Both ends are wrapped first, so 130 on a 100-long track becomes 30.
            float trackLength = m_trackSpaceComponent.GetTrackLength();
            startDistance = FloatExtensions.Mod(startDistance, trackLength);
            endDistance   = FloatExtensions.Mod(endDistance, trackLength);

            int insertionIndex = m_sectionList.Count;

            // Find where we should insert this new section.
            for (int index = 0; index < m_sectionList.Count; ++index)
            {
                var section = m_sectionList[index];
                // The new section goes before the first section starting at or after it, clamped
                // between the end of the section before that one (taken circularly) and its start;
                // if none qualifies it is appended unclamped. On a 100-long track with [10,20] and
                // [50,60], adding (30,70) inserts at index 1 and clamps the end to 50, giving
                // [30,50].
                if (section.m_startDistance >= startDistance)
                {
                    insertionIndex = index;

                    int previousIndex = IntExtensions.Mod(index - 1, m_sectionList.Count);
                    var previousSection = m_sectionList[previousIndex];

                    ClampSectionBounds(ref startDistance, ref endDistance, previousSection, section);
                    break;
                }
            }

            var newSection = new TrackSpaceZoneSection(startDistance, endDistance);
            if (insertionIndex >= m_sectionList.Count)
            {
                m_sectionList.Add(newSection);
            }
            else
            {
                m_sectionList.Insert(insertionIndex, newSection);
            }
        }

        public void AddSectionAfterIndex(int atIndex)
        {
            float trackLength = m_trackSpaceComponent.GetTrackLength();

            // An empty zone gets a section over the middle half of the track.
            if (m_sectionList.Count == 0)
            {
                AddSection(trackLength * 0.25f, trackLength * 0.75f);
            }
            else
            {
                atIndex = atIndex % m_sectionList.Count;

                var nextSection = m_sectionList[IntExtensions.Mod(atIndex + 1, m_sectionList.Count)];
                var itemSection = m_sectionList[IntExtensions.Mod(atIndex, m_sectionList.Count)];

                // Fills the middle half of the gap after section atIndex: end 20 and next start 60
                // give [30,50]; end 90 and next start 10 become 90..110, giving 95..105, which
                // AddSection wraps to end 5.
                float previousDisplacement = itemSection.m_endDistance;
                float nextDisplacement = nextSection.m_startDistance;
                if(nextDisplacement < previousDisplacement)
                {
                    nextDisplacement += trackLength;
                }
                float newStart = Mathf.Lerp(previousDisplacement, nextDisplacement, 0.25f);
                float newEnd = Mathf.Lerp(previousDisplacement, nextDisplacement, 0.75f);

                AddSection(newStart, newEnd);
            
            }
        }

        public void RemoveSection(int atIndex)
        {
            // No clamping or re-sorting; the neighbours are left as they are.
            m_sectionList.RemoveAt(atIndex);
        }

        public void SetSectionStart(float value, int atIndex)
        {
            float trackLength = m_trackSpaceComponent.GetTrackLength();
            // With a single section the start is only wrapped, not clamped against its own end.
            if (m_sectionList.Count <= 1)
            {
                var currentSection = m_sectionList[atIndex];
                currentSection.m_startDistance = FloatExtensions.Mod(value, trackLength);
            }
            else
            {
                var currentSection = m_sectionList[atIndex];
                var previousSection = m_sectionList[IntExtensions.Mod(atIndex - 1, m_sectionList.Count)];

                // The start is kept between the previous section's end and this section's own end,
                // adding a lap when that range crosses zero. On a 100-long track, previous end 80
                // and own end 20 give 80..120 with mean 100; a value of 10 is below 100 - 50,
                // becomes 110, stays inside the range, and is stored as 10.
                float previousDisplacement = previousSection.m_endDistance;
                float current_displacement = currentSection.m_endDistance;
                if(current_displacement < previousDisplacement)
                {
                    current_displacement += trackLength;
                }
                float meanDisplacement = (current_displacement + previousDisplacement) / 2;

                value = FloatExtensions.Mod(value, trackLength);
                if(value < meanDisplacement - trackLength/2)
                {
                    value += trackLength;
                }

                value = Mathf.Clamp(value, previousDisplacement, current_displacement);

                // The modulo brings a lapped result back under the track length.
                currentSection.m_startDistance = value % trackLength;
            }
        }

        public void SetSectionEnd(float value, int atIndex)
        {
            float trackLength = m_trackSpaceComponent.GetTrackLength();
            if (m_sectionList.Count <= 1)
            {
                var currentSection = m_sectionList[atIndex];
                currentSection.m_endDistance = FloatExtensions.Mod(value, trackLength);
            }
            else
            {
                var currentSection = m_sectionList[atIndex];
                var nextSection = m_sectionList[IntExtensions.Mod(atIndex + 1, m_sectionList.Count)];

                // Mirror of SetSectionStart: the end is kept between this section's start and the
                // next section's start.
                float previousDisplacement = currentSection.m_startDistance;
                float next_displacement = nextSection.m_startDistance;
                if(next_displacement < previousDisplacement)
                {
                    next_displacement += trackLength;
                }
                float meanDisplacement = (next_displacement + previousDisplacement) / 2;

                value = FloatExtensions.Mod(value, trackLength);
                if(value < meanDisplacement - trackLength/2)
                {
                    value += trackLength;
                }

                value = Mathf.Clamp(value, previousDisplacement, next_displacement);

                currentSection.m_endDistance = value % trackLength;
            }
        }

        public void CheckIntegrity()
        {
            float trackLength = m_trackSpaceComponent.GetTrackLength();

            // Drops sections with a bound at or beyond the current length, as after the track
            // shrinks, then stably re-sorts by start.
            m_sectionList.RemoveAll(item => item.m_startDistance >= trackLength || item.m_endDistance >= trackLength);
            m_sectionList = m_sectionList.OrderBy(o => o.m_startDistance).ToList();
        }

        public void Draw(Color color)
        {
            for (int index = 0; index < m_sectionList.Count; index++)
            {
                DrawSection(index, color);
            }
        }

        public void DrawSection(int index, Color colour)
        {
        }

        private void OnTrackSpaceChanged(object sender, TrackSpaceComponent.TrackSpaceChangedArgs args)
        {
            // Bounds strictly past the change point move by the length change, every bound then
            // moves by the offset, and all are wrapped into the new length. With a change at 40,
            // length 100 to 120 and offset 0, a start of 50 becomes 70 and an end of 30 stays.
            float lengthDelta = args.m_lengthAfter - args.m_lengthBefore;
            for (int i = 0; i < m_sectionList.Count; ++i)
            {
                var section = m_sectionList[i];
                if (section.m_startDistance > args.m_changeDistance)
                {
                    section.m_startDistance += lengthDelta;
                }
                section.m_startDistance += args.m_offsetDistance;
                section.m_startDistance = FloatExtensions.Mod(section.m_startDistance, args.m_lengthAfter);

                if (section.m_endDistance > args.m_changeDistance)
                {
                    section.m_endDistance += lengthDelta;
                }
                section.m_endDistance += args.m_offsetDistance;
                section.m_endDistance = FloatExtensions.Mod(section.m_endDistance, args.m_lengthAfter);
            }
        }

        private void ClampSectionBounds(ref float startDistance, ref float endDistance, TrackSpaceZoneSection previousSection, TrackSpaceZoneSection nextSection)
        {
            float trackLength = m_trackSpaceComponent.GetTrackLength();

            // The new section needs to be between these existing sections.
            float previousDisplacement = previousSection.m_endDistance;
            float nextDisplacement = nextSection.m_startDistance;
            // A gap that crosses zero has its far edge moved a lap on, so previous end is below
            // next start.
            if(nextDisplacement < previousDisplacement)
            {
                nextDisplacement += trackLength;
            }
            float meanDisplacement = (nextDisplacement + previousDisplacement) / 2;

            startDistance = FloatExtensions.Mod(startDistance, trackLength);
            // Values more than half a lap below the gap's middle are moved up a lap: previous end
            // 90 and next start 10 become 90..110 with mean 100, and a start of 5 is below 50, so
            // it becomes 105.
            if(startDistance < meanDisplacement - trackLength/2)
            {
                startDistance += trackLength;
            }

            endDistance = FloatExtensions.Mod(endDistance, trackLength);
            if (endDistance < meanDisplacement - trackLength / 2)
            {
                endDistance += trackLength;
            }

            // Both bounds are clamped into the gap, so a requested range lying outside it
            // collapses onto a gap edge; the modulo turns 105 back into 5.
            startDistance = Mathf.Clamp(startDistance, previousDisplacement, nextDisplacement) % trackLength;
            endDistance = Mathf.Clamp(endDistance, previousDisplacement, nextDisplacement) % trackLength;
        }
    }
}
