using System.Collections.Generic;
using Engine;
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// Game design module.
    /// Handles object registry and updates.
    /// </summary>
    public class GDModule : GameModule
    {
        /// <summary>
        /// Each value indexes m_pooledUpdates, so adding one also needs a pool created in
        /// Initialise.
        /// </summary>
        public enum EPooledUpdates
        {
            FXAutoStop,
            ParticleFXDisabling,
            StandaloneAudio,
        }

        private static GDModule s_instance;

        private GDObjectRegistry m_registry;
        private List<List<GDObject>> m_availableObjectLists;
        private HashSet<List<GDObject>> m_usedObjectLists;
        private List<GDObject> m_scratchList;

        private List<GDObject> m_updatableObjects;
        private List<GDObject> m_preFixedUpdatableObjects;
        private List<GDObject> m_fixedUpdatableObjects;
        private List<GDObject> m_lateUpdatableObjects;
        private List<GDObject> m_triggerStayUpdatableObjects;
        private List<GDObject> m_delayedActionsUpdatableObjects;
        private List<GDObject> m_triggerCleanupUpdatableObject;

        private GDStaggeredUpdatesPlayer m_staggeredUpdates;
        private GDParallelUpdatesPlayer m_parallelUpdates;
        private GDUpdatePool[] m_pooledUpdates;

        private GDSystemProperties m_properties;

        /// <summary>
        /// Set true on every physics step and consumed once per frame in Update.
        /// </summary>
        private bool m_triggerClean; // Wait until fixed update to clean triggers - need to track enter and exit on the same frame

        /// <summary>
        /// Constructor.
        /// </summary>
        public GDModule()
        {
            // The registry is created here but stays unusable until Initialise runs.
            s_instance = this;
            m_registry = new GDObjectRegistry();
        }

        /// <summary>
        /// Get the single instance of this module if it's currently alive.
        /// </summary>
        public static GDModule Instance()
        {
            return s_instance;
        }

        /// <summary>
        /// Get the system properties.
        /// </summary>
        public GDSystemProperties Properties
        {
            get { return m_properties; }
        }

        /// <summary>
        /// Initialise this module.
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();

            m_registry.Initialise();

            m_availableObjectLists = new List<List<GDObject>>(32);
            m_usedObjectLists = new HashSet<List<GDObject>>();
            m_scratchList = new List<GDObject>(256);

            // Pre-fills 32 reusable lists of capacity 8 so early calls to AcquireGDObjectList do
            // not allocate.
            for (int counter = 0, count = 32; counter < count; ++counter)
            {
                m_availableObjectLists.Add(new List<GDObject>(8));
            }

            // General updatable objects
            m_updatableObjects = new List<GDObject>(64);
            m_preFixedUpdatableObjects = new List<GDObject>(64);
            m_fixedUpdatableObjects = new List<GDObject>(64);
            m_lateUpdatableObjects = new List<GDObject>(64);
            m_triggerStayUpdatableObjects = new List<GDObject>(64);
            m_delayedActionsUpdatableObjects = new List<GDObject>(64);
            m_triggerCleanupUpdatableObject = new List<GDObject>(64);

            // The array is sized from the enum, and each entry must be filled below or Update will
            // hit a null.
            m_pooledUpdates = new GDUpdatePool[EnumUtils.Count<EPooledUpdates>()];
            m_pooledUpdates[(int)EPooledUpdates.FXAutoStop] = new GDUpdatePool(32, 256);
            m_pooledUpdates[(int)EPooledUpdates.ParticleFXDisabling] = new GDUpdatePool(10, 256);
            m_pooledUpdates[(int)EPooledUpdates.StandaloneAudio] = new GDUpdatePool(10, 256);

            // The registry and the update lists are cleared once the level state has torn down.
            GameStateLevel levelState = GameStateLevel.Instance();
            if (levelState != null)
            {
                levelState.OnAfterFinishedDeactivating += OnLevelFinishedDeactivating;
            }

            // Covers both orders: assets already loaded, or loaded later through the event.
            if (GameAssetSystem.IsLoaded())
            {
                OnGameAssetsLoaded();
            }
            else
            {
                GameAssetSystem.OnGameAssetsLoaded += OnGameAssetsLoaded;
            }
        }

        /// <summary>
        /// Unity update entry.
        /// </summary>
        public override void Update()
        {
            base.Update();

            // Clean triggers here - fixed update is too frequent to just clean that when not necessary (it seems that the list allocates)
            int count = 0;
            // Cleanup runs at most once per frame, only if at least one physics step ran since the
            // last frame.
            if (m_triggerClean)
            {
                m_triggerClean = false;
                m_scratchList.Clear();
                // Objects are copied first so cleanup handlers can unsubscribe themselves during
                // the loop.
                m_scratchList.AddRange(m_triggerCleanupUpdatableObject);

                count = m_scratchList.Count;
                for (int counter = 0; counter < count; ++counter)
                {
                    GDObject obj = m_scratchList[counter];
                    obj.CleanupTriggerStay();
                }
            }

            var registry = GDObjectRegistry.Instance().Registry;
            var enumerator = registry.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var obj = enumerator.Current.Value;
                // Positional data is refreshed for every registered object before any of the
                // update stages below read it.
                obj.UpdateCachedPositionalData(false);
                obj.PreUpdateObject();
            }

            // Staggered updates
            if (m_staggeredUpdates != null)
            {
                m_staggeredUpdates.Update(GDStandardUpdateType.Update);
            }

            // Main update
            m_scratchList.Clear();
            // Iterates a copy, so objects may subscribe or unsubscribe during UpdateObject; those
            // changes take effect next frame.
            m_scratchList.AddRange(m_updatableObjects);

            count = m_scratchList.Count;
            for (int counter = 0; counter < count; ++counter)
            {
                GDObject obj = m_scratchList[counter];
                obj.UpdateObject();
            }

            m_scratchList.Clear();
            // Delayed actions run after every main update in this frame.
            m_scratchList.AddRange(m_delayedActionsUpdatableObjects);

            count = m_scratchList.Count;
            for (int counter = 0; counter < count; ++counter)
            {
                GDObject obj = m_scratchList[counter];
                obj.UpdateDelayedActions();
            }

            // Pooled updates
            count = m_pooledUpdates.Length;
            for (int counter = 0; counter < count; ++counter)
            {
                m_pooledUpdates[counter].Update();
            }
        }

        /// <summary>
        /// Unity fixed update entry.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();

            int count = 0;

            // Setup the intent for trigger clean
            m_triggerClean = true;

            // Broadcast the tasks immediately to start the work in parallel on the worker threads
            // These updates will start once the PreFixed stage is complete

            // Parallel Updates
            if (m_parallelUpdates != null)
            {
                // Parallel pre-fixed work is started first, so it overlaps with the main-thread
                // work below.
                m_parallelUpdates.Start(GDStandardUpdateType.PreFixedUpdate);
            }

            // Staggered updates
            if (m_staggeredUpdates != null)
            {
                m_staggeredUpdates.Update(GDStandardUpdateType.PreFixedUpdate);
            }

            // Pre-Fixed update stage
            // Must be completed before the update work can begin
            m_scratchList.Clear();
            m_scratchList.AddRange(m_preFixedUpdatableObjects);

            count = m_scratchList.Count;
            for (int counter = 0; counter < count; ++counter)
            {
                GDObject obj = m_scratchList[counter];
                obj.PreFixedUpdateObject();
            }

            // Wait for parallel pre-physics to complete
            if (m_parallelUpdates != null)
            {
                // Busy-waits on the main thread; it does not return if the parallel work never
                // completes.
                while (!m_parallelUpdates.IsComplete(GDStandardUpdateType.PreFixedUpdate))
                {
                }

                // Call to schedule as it took time to process
                m_parallelUpdates.Start(GDStandardUpdateType.FixedUpdate);
            }

            // Update stage

            // Staggered updates
            // They need to update after the physics prefixed update so it applies properly.
            if (m_staggeredUpdates != null)
            {
                // Runs after the prefixed stage so the staggered fixed updates see its results.
                m_staggeredUpdates.Update(GDStandardUpdateType.FixedUpdate);
            }

            // Main updates
            m_scratchList.Clear();
            m_scratchList.AddRange(m_fixedUpdatableObjects);

            count = m_scratchList.Count;
            for (int counter = 0; counter < count; ++counter)
            {
                GDObject obj = m_scratchList[counter];
                obj.FixedUpdateObject();
            }

            // Wait for the work to complete
            if (m_parallelUpdates != null)
            {
                // The trigger stay updates below must see the finished parallel fixed results.
                while (!m_parallelUpdates.IsComplete(GDStandardUpdateType.FixedUpdate))
                {
                }
            }

            // Stay trigger updates 
            m_scratchList.Clear();
            m_scratchList.AddRange(m_triggerStayUpdatableObjects);

            count = m_scratchList.Count;
            for (int counter = 0; counter < count; ++counter)
            {
                GDObject obj = m_scratchList[counter];
                obj.StayTriggerUpdate();
            }
        }

        /// <summary>
        /// Unity late update entry.
        /// </summary>
        public override void LateUpdate()
        {
            // Staggered updates
            if (m_staggeredUpdates != null)
            {
                m_staggeredUpdates.Update(GDStandardUpdateType.LateUpdate);
            }

            m_scratchList.Clear();
            m_scratchList.AddRange(m_lateUpdatableObjects);

            int count = m_scratchList.Count;
            for (int counter = 0; counter < count; ++counter)
            {
                GDObject obj = m_scratchList[counter];
                obj.LateUpdateObject();
            }
        }

        /// <summary>
        /// Acquire a list instance.
        /// </summary>
        public List<GDObject> AcquireGDObjectList(int capacityIfCreateNew = 8)
        {
            List<GDObject> list = null;
            // Lists are reused last in, first out; a new list is made only when the pool is empty.
            if (m_availableObjectLists.Count > 0)
            {
                list = m_availableObjectLists[m_availableObjectLists.Count - 1];
                m_availableObjectLists.RemoveAt(m_availableObjectLists.Count - 1);
            }
            else
            {
                list = new List<GDObject>(capacityIfCreateNew);
            }

            // Tracked so that a release only accepts lists handed out by this pool.
            m_usedObjectLists.Add(list);
            return list;
        }

        /// <summary>
        /// Acquire a list instance.
        /// </summary>
        public List<GDObject> AcquireGDObjectListAndCopy(IEnumerable<GDObject> original)
        {
            List<GDObject> list = AcquireGDObjectList();
            // The acquired list is always empty, so inserting at 0 is the same as appending.
            list.InsertRange(0, original);
            return list;
        }

        /// <summary>
        /// Release a list instance.
        /// </summary>
        public void ReleaseGDObjectList(List<GDObject> list)
        {
            // Releasing a list twice or releasing a foreign list does nothing, so the pool cannot
            // hold duplicates.
            if (m_usedObjectLists.Remove(list))
            {
                list.Clear();
                m_availableObjectLists.Add(list);
            }
        }

        /// <summary>
        /// Subscribe to update notifications for the given object.
        /// </summary>
        public static void SubscribeToUpdates(GDObject obj, GDUpdateType updateTypes)
        {
            if (s_instance == null)
            {
                return;
            }
            // A flag set may name several stages; the object is added to each matching list.
            if ((updateTypes & GDUpdateType.Update) != 0)
            {
                // There is no duplicate check, so subscribing twice makes the object update twice
                // per frame.
                s_instance.m_updatableObjects.Add(obj);
            }
            if ((updateTypes & GDUpdateType.PreFixedUpdate) != 0)
            {
                s_instance.m_preFixedUpdatableObjects.Add(obj);
            }
            if ((updateTypes & GDUpdateType.FixedUpdate) != 0)
            {
                s_instance.m_fixedUpdatableObjects.Add(obj);
            }
            if ((updateTypes & GDUpdateType.LateUpdate) != 0)
            {
                s_instance.m_lateUpdatableObjects.Add(obj);
            }
            if ((updateTypes & GDUpdateType.TriggerStayUpdate) != 0)
            {
                s_instance.m_triggerStayUpdatableObjects.Add(obj);
            }
            if ((updateTypes & GDUpdateType.DelayedActionsUpdate) != 0)
            {
                s_instance.m_delayedActionsUpdatableObjects.Add(obj);
            }
            if ((updateTypes & GDUpdateType.TriggerCleanUpdate) != 0)
            {
                s_instance.m_triggerCleanupUpdatableObject.Add(obj);
            }
        }

        /// <summary>
        /// Unsubscribe to update notifications for the given object.
        /// </summary>
        public static void UnsubscribeFromUpdates(GDObject obj, GDUpdateType updateTypes)
        {
            if (s_instance == null)
            {
                return;
            }
            if ((updateTypes & GDUpdateType.Update) != 0)
            {
                // List.Remove takes out only one entry, so a double subscription leaves one
                // behind.
                s_instance.m_updatableObjects.Remove(obj);
            }
            if ((updateTypes & GDUpdateType.PreFixedUpdate) != 0)
            {
                s_instance.m_preFixedUpdatableObjects.Remove(obj);
            }
            if ((updateTypes & GDUpdateType.FixedUpdate) != 0)
            {
                s_instance.m_fixedUpdatableObjects.Remove(obj);
            }
            if ((updateTypes & GDUpdateType.LateUpdate) != 0)
            {
                s_instance.m_lateUpdatableObjects.Remove(obj);
            }
            if ((updateTypes & GDUpdateType.TriggerStayUpdate) != 0)
            {
                s_instance.m_triggerStayUpdatableObjects.Remove(obj);
            }
            if ((updateTypes & GDUpdateType.DelayedActionsUpdate) != 0)
            {
                s_instance.m_delayedActionsUpdatableObjects.Remove(obj);
            }
            if ((updateTypes & GDUpdateType.TriggerCleanUpdate) != 0)
            {
                s_instance.m_triggerCleanupUpdatableObject.Remove(obj);
            }
        }

        /// <summary>
        /// Unsubscribe the given object to all update notifications.
        /// </summary>
        public static void UnsubscribeFromAllUpdates(GDObject obj)
        {
            if (s_instance == null)
            {
                return;
            }
            // This does not cover the staggered, parallel or pooled updates, which have their own
            // unsubscribe methods.
            s_instance.m_updatableObjects.Remove(obj);
            s_instance.m_preFixedUpdatableObjects.Remove(obj);
            s_instance.m_fixedUpdatableObjects.Remove(obj);
            s_instance.m_lateUpdatableObjects.Remove(obj);
            s_instance.m_triggerStayUpdatableObjects.Remove(obj);
            s_instance.m_delayedActionsUpdatableObjects.Remove(obj);
            s_instance.m_triggerCleanupUpdatableObject.Remove(obj);
        }

        /// <summary>
        /// Subscribe to staggered updates.
        /// </summary>
        public static void SubscribeToStaggeredUpdates(GDObject obj)
        {
            if (s_instance == null)
            {
                return;
            }
            // The staggered player is made only on first subscription, so the update loops skip it
            // until then.
            if (s_instance.m_staggeredUpdates == null)
            {
                s_instance.m_staggeredUpdates = new GDStaggeredUpdatesPlayer();
            }
            s_instance.m_staggeredUpdates.AddObject(obj);
        }

        /// <summary>
        /// Subscribe to pooled GD Object Custom Updates
        /// </summary>
        public static void SubscribeToPooledUpdates(EPooledUpdates updateCategory, GDUpdatePool.UpdateDelegate updateFunc)
        {
            if (s_instance == null)
            {
                return;
            }
            // Indexes the array directly; the category must be a defined enum value.
            s_instance.m_pooledUpdates[(int)updateCategory].AddUpdate(updateFunc);
        }

        /// <summary>
        /// Subscribe to parallel updates.
        /// </summary>
        public static void SubscribeToParallelUpdates(GDObject obj)
        {
            if (s_instance == null)
            {
                return;
            }
            // The parallel player is made on first subscription; FixedUpdate skips the parallel
            // stages until then.
            if (s_instance.m_parallelUpdates == null)
            {
                s_instance.m_parallelUpdates = new GDParallelUpdatesPlayer();
            }
            s_instance.m_parallelUpdates.AddObject(obj);
        }

        /// <summary>
        /// Unsubscribe to staggered updates.
        /// </summary>
        public static void UnsubscribeFromStaggeredUpdates(GDObject obj)
        {
            if (s_instance == null)
            {
                return;
            }
            if (s_instance.m_staggeredUpdates != null)
            {
                s_instance.m_staggeredUpdates.RemoveObject(obj);
            }
        }

        /// <summary>
        /// Unsubscribe to pooled updates.
        /// </summary>
        public static void UnsubscribeFromPooledUpdates(EPooledUpdates updateCategory, GDUpdatePool.UpdateDelegate updateFunc)
        {
            if (s_instance == null)
            {
                return;
            }
            s_instance.m_pooledUpdates[(int)updateCategory].RemoveUpdate(updateFunc);
        }

        /// <summary>
        /// Unsubscribe to parallel updates.
        /// </summary>
        public static void UnsubscribeFromParallelUpdates(GDObject obj)
        {
            if (s_instance == null)
            {
                return;
            }
            if (s_instance.m_parallelUpdates != null)
            {
                s_instance.m_parallelUpdates.RemoveObject(obj);
            }
        }

        /// <summary>
        /// Subscribe and unsubscribe from trigger cleanup updates.
        /// </summary>
        public static void SubscribeToTriggerCleanupUpdates(GDObject obj)
        {
            if (s_instance == null)
            {
                return;
            }
            // Same list as GDUpdateType.TriggerCleanUpdate, so subscribing both ways adds the
            // object twice.
            s_instance.m_triggerCleanupUpdatableObject.Add(obj);
        }
        public static void UnsubscribeToTriggerCleanupUpdates(GDObject obj)
        {
            if (s_instance == null)
            {
                return;
            }
            s_instance.m_triggerCleanupUpdatableObject.Remove(obj);
        }

        /// <summary>
        /// Call when game assets load.
        /// </summary>
        private void OnGameAssetsLoaded()
        {
            // Properties is null until this has run.
            m_properties = GameAssetSystem.GetAsset<GDSystemProperties>();
        }

        /// <summary>
        /// Called when the level is torn down.
        /// </summary>
        private void OnLevelFinishedDeactivating()
        {
            // Clear the registry as such so no objects can update, it'll all be outdated after the level destroy anyway
            m_registry.Clear();

            // Clear updatable objects
            m_updatableObjects.Clear();
            // Every stage list is emptied so that no object from the old level gets updates.
            m_preFixedUpdatableObjects.Clear();
            m_fixedUpdatableObjects.Clear();
            m_lateUpdatableObjects.Clear();
            m_triggerStayUpdatableObjects.Clear();
            m_delayedActionsUpdatableObjects.Clear();
            m_triggerCleanupUpdatableObject.Clear();

            // Reset parallel playback
            if (m_parallelUpdates != null)
            {
                m_parallelUpdates.Reset();
            }

            // Reset staggered updates
            if (m_staggeredUpdates != null)
            {
                m_staggeredUpdates.Reset();
            }
        }
    }
}
