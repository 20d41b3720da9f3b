/*************************************************************************

Description:    Manages a pool of trails, where each trail is a ribbon of 
                quads that is added to section by section and fades out.

*************************************************************************/

using UnityEngine;

using Active = System.Collections.Generic;


namespace Engine.Graphics
{
    /// <summary>
    /// Pool of fading trails, each tagged with a caller-chosen unique ID. Start grows the pool when
    /// every trail is busy, and the pool never shrinks. A trail is reused once it is back in
    /// eNotInUse.
    /// </summary>
    public class SkidMarks
    {
        //
        // Const definitions...
        //

        // ...trails
        const int d_MaxSections = 256;                            // Sections to allocate per trail
        const float d_StartFadeInDistance = 0.0f;                 // Distance at which section starts to fade in (0 if head is always visible)
        const float d_EndFadeOutDistance = 10.0f;                 // Distance at which section finishes fading out

        const float d_DisappearFadeOutDurationInSeconds = 2.0f;   // If trail is faded out instead of being dropped, this is the duration of the fade

        const float d_WorldToUVScale = 0.04f;


        private Active.List<Trail> m_trails;  // Pool of trail objects

        private Transform m_parent;


        public SkidMarks()
        {



        }

        /// <summary>
        /// Perform any necessary setup
        /// </summary>
        public void Init(int numTrailsInitially, Transform trailGameObjectParent)
        {
            // Must run before Update, Start, End, AddSection or Shutdown, which all read m_trails.
            // numTrailsInitially must not be negative, because the list capacity rejects that.
            // Zero is allowed; trails are then made on demand.
            m_parent = trailGameObjectParent;

            // Create the pool of trails
            m_trails = MakeTrails(numTrailsInitially, trailGameObjectParent);
        }

        /// <summary>
        /// Update visual state of the skidmarks
        /// </summary>
        public void Update()
        {
            // Update the pool of trails
            for (int i = 0; i < m_trails.Count; ++i )
            {
                Trail trail = m_trails[i];
                // Free trails are skipped. Trails in every other state update each frame.
                if (trail.TrailState != Trail.TrailStates.eNotInUse)
                {
                    trail.Update();
                }
            }
        }

        /// <summary>
        /// Tear down
        /// </summary>
        public void Shutdown()
        {
            // Delete all trails
            for (int i = 0; i < m_trails.Count; ++i )
            {
                // Shuts down every trail, free ones included. The list itself is kept.
                Trail trail = m_trails[i];
                trail.Shutdown();
            }
        }


        /// <summary>
        /// Call when you want the trail to appear, typically when something is skidding
        /// </summary>
        public void Start(int uniqueID,
                          float durationInSeconds,
						  float visibleTimeInSeconds,
                          Vector3 startPosition,
                          Vector3 normal,
                          Vector3 velocity,
                          float widthInWorldUnits,
                          float upOffsetInWorldUnits,
                          Material material)
        {
            // Veto any degenerate trails that are just far too small to see
            if (velocity.magnitude < 0.0001f)
            {
                // A near-zero velocity starts nothing and leaves any current trail for this ID
                // running.
                return;               
            }

            // End all existing trails with the same unique ID
            for (int i = 0; i < m_trails.Count; ++i )
            {
                Trail trail = m_trails[i];
                // Only trails still in eAddingSections are cut off at once. Trails already in
                // eAddingSectionsEnding are left alone and, like the new trail, still receive
                // AddSection calls for this ID.
                if (trail.UniqueID == uniqueID && trail.TrailState == Trail.TrailStates.eAddingSections)
                {
                    trail.EndTrail(immediate:true, fadeOutDuration:-1.0f);
                }
            }


            // Find an available trail...


            // ...from the pool
            int indexToUse = -1;
            for (int i = 0; i < m_trails.Count; ++i )
            {
                Trail trail = m_trails[i];
                // Takes the free trail with the lowest index.
                if (trail.TrailState == Trail.TrailStates.eNotInUse)
                {
                    indexToUse = i;
                    break;
                }
            }

            // ...or by expanding the pool
            if (indexToUse == -1)
            {
                // There is no upper bound: each Start that finds no free trail adds one more,
                // allocating d_MaxSections sections.
                m_trails.Add( new Trail(
                            maxSections: d_MaxSections,
                            startFadeInDistance: d_StartFadeInDistance,
                            endFadeOutDistance: d_EndFadeOutDistance,
                            disappearFadeOutDurationInSeconds: d_DisappearFadeOutDurationInSeconds,
                            worldToUVScale: d_WorldToUVScale,
                            trailGameObjectParent: m_parent
                            ) );
                indexToUse = m_trails.Count - 1;
            }


            // Start the trail...
            m_trails[indexToUse].Init(uniqueID,
                                      durationInSeconds,
									  visibleTimeInSeconds,
                                      widthInWorldUnits,
                                      startPosition, 
                                      normal,
                                      velocity, 
                                      upOffsetInWorldUnits, 
                                      material);
        }



        /// <summary>
        /// Ends every trail with the given unique ID that is still adding sections
        /// </summary>
        public void End(int uniqueID, bool immediate = false)
        {
            // Ends every trail with this ID that still takes sections, including ones already
            // ending. An ID with no such trail does nothing.
            for (int i = 0; i < m_trails.Count; ++i )
            {
                Trail trail = m_trails[i];
                if( trail.UniqueID == uniqueID )
                {
                    if (trail.TrailState == Trail.TrailStates.eAddingSections || 
                        trail.TrailState == Trail.TrailStates.eAddingSectionsEnding)
                    {
                        trail.EndTrail(immediate, -1.0f);
                    }
                }
            }
        }




        /// <summary>
        /// Add a section
        /// </summary>
        public void AddSection(int       uniqueID, 
                               Vector3   pos,
                               Vector3   normal,
                               Vector3   velocity,
                               bool      visible)
        {
            // Feeds every trail with this ID that still takes sections, so an ending trail and a
            // newer one can both grow. An ID with no such trail is ignored.
            for (int i = 0; i < m_trails.Count; ++i )
            {
                Trail trail = m_trails[i];
                if( trail.UniqueID == uniqueID )
                {
                    if (trail.TrailState == Trail.TrailStates.eAddingSections || 
                        trail.TrailState == Trail.TrailStates.eAddingSectionsEnding)
                    {
                        trail.AddSection(pos, normal, velocity, visible);
                    }
                }
            }
        }





        /// <summary>
        /// Creates the initial pool of trails
        /// </summary>
        private Active.List<Trail> MakeTrails(int numTrails, Transform parent)
        {
            // Assigns m_trails as well as returning it, and Init then stores the same list again.
            m_trails = new Active.List<Trail>(numTrails);

            // With numTrails at 0 the loop adds nothing and the pool starts empty.
            for (int i = 0; i != numTrails; ++i)
            {
                m_trails.Add( new Trail(maxSections: d_MaxSections,
                                        startFadeInDistance: d_StartFadeInDistance,
                                        endFadeOutDistance: d_EndFadeOutDistance,
                                        disappearFadeOutDurationInSeconds: d_DisappearFadeOutDurationInSeconds,
                                        worldToUVScale: d_WorldToUVScale,
                                        trailGameObjectParent: parent) );
            }

            return m_trails;
        }
    }
}
