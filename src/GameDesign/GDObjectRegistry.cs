using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// Registry of all active objects in the game.
    /// </summary>
    public class GDObjectRegistry
    {
        /// <summary>
        /// Set by the most recent constructor call; the static helpers below work only on this
        /// instance.
        /// </summary>
        private static GDObjectRegistry s_instance;

        private Dictionary<int, GDObject> m_registry;
        private Dictionary<GDObjectType, List<GDObject>> m_typeRegistry;
        private Dictionary<GDObjectCategory, List<GDObject>> m_categoryRegistry;

        /// <summary>
        /// Scratch list to use to avoid allocations during iteration.
        /// </summary>
        private List<GDObject> m_scratchList;

        /// <summary>
        /// Constructor.
        /// </summary>
        public GDObjectRegistry()
        {
            // A new registry replaces any earlier one as the static instance, even before
            // Initialise runs.
            s_instance = this;
        }

        /// <summary>
        /// Get the single active instance of this registry.
        /// </summary>
        public static GDObjectRegistry Instance()
        {
            return s_instance;
        }

        /// <summary>
        /// Called when the entire level is destroyed.
        /// </summary>
        public void OnDestroy()
        {
            // After this call, the static Register and Unregister become no-ops, while GetObject
            // and the query helpers would throw on the null instance.
            s_instance = null;
        }

        /// <summary>
        /// Get the objects in the registry.
        /// </summary>
        public Dictionary<int, GDObject> Registry
        {
            get { return m_registry; }
        }

        /// <summary>
        /// Initialise the registry.
        /// </summary>
        public void Initialise()
        {
            m_registry = new Dictionary<int, GDObject>();
            m_typeRegistry = new Dictionary<GDObjectType, List<GDObject>>();
            m_categoryRegistry = new Dictionary<GDObjectCategory, List<GDObject>>();
            m_scratchList = new List<GDObject>(256);

            // Picks up objects already in the loaded scene, since these may exist before the
            // registry did.
            GDObject[] gdObjects = UnityEngine.Object.FindObjectsOfType<GDObject>();
            int count = gdObjects.Length;
            for (int i = 0; i < count; ++i)
            {
                GDObject gdObject = gdObjects[i];
                AddObject(gdObject);
                // Each preloaded object is told only after it has been added, so it can already
                // look itself up.
                gdObject.OnPreloadedObjectRegistered();
            }
        }

        /// <summary>
        /// Register an object when it is instantiated.
        /// </summary>
        public static void Register(GDObject obj)
        {
            // Objects created while no registry exists are silently not tracked.
            if(s_instance == null)
            {
                return;
            }
            s_instance.AddObject(obj);
        }

        /// <summary>
        /// Unregister an object when it is destroyed.
        /// </summary>
        public static void Unregister(GDObject obj)
        {
            if(s_instance == null)
            {
                return;
            }
            s_instance.RemoveObject(obj);
        }

        /// <summary>
        /// Get the unique id for an object.
        /// </summary>
        public static int GetUniqueID(GDObject obj)
        {
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return obj.UniqueID;
            }
        }

        /// <summary>
        /// Get the GD object for a unique id.
        /// </summary>
        public static GDObject GetObject(int uniqueID)
        {
            // Reads s_instance without a null check, so this must not be called after OnDestroy.
            if (uniqueID == 0 || !s_instance.m_registry.ContainsKey(uniqueID))
            {
                return null;
            }
            return s_instance.m_registry[uniqueID];
        }

        /// <summary>
        /// Get objects of the specified type.
        /// </summary>
        public static void GetObjectsOfType(GDObjectType type, List<GDObject> objects)
        {
            // The caller's list is always cleared first, so it holds only the results even when
            // nothing matches.
            objects.Clear();

            // Only an exact key match counts; for a type made of several flags, use
            // GetObjectsOfTypes.
            if(s_instance.m_typeRegistry.TryGetValue(type, out var typeSpecificObjects))
            {
                objects.AddRange(typeSpecificObjects);
            }
        }

        /// <summary>
        /// Get objects by the set of types they match.
        /// </summary>
        public static void GetObjectsOfTypes(GDObjectType types, List<GDObject> objects)
        {
            objects.Clear();

            var enumerator = s_instance.m_typeRegistry.GetEnumerator();
            while(enumerator.MoveNext())
            {
                // Any shared flag matches, so an object whose type has several flags is returned
                // if it overlaps with any of the requested ones.
                if((enumerator.Current.Key & types) != 0)
                {
                    objects.AddRange(enumerator.Current.Value);
                }
            }
        }

        /// <summary>
        /// Get objects of the specified category.
        /// </summary>
        public static void GetObjectsOfCategory(GDObjectCategory category, List<GDObject> objects)
        {
            objects.Clear();

            // Only an exact key match counts; for a category made of several flags, use
            // GetObjectsOfCategories.
            if (s_instance.m_categoryRegistry.TryGetValue(category, out var categorySpecificObjects))
            {
                objects.AddRange(categorySpecificObjects);
            }
        }

        /// <summary>
        /// Get objects by the set of categories they match.
        /// </summary>
        public static void GetObjectsOfCategories(GDObjectCategory categories, List<GDObject> objects)
        {
            objects.Clear();

            var enumerator = s_instance.m_categoryRegistry.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if ((enumerator.Current.Key & categories) != 0)
                {
                    objects.AddRange(enumerator.Current.Value);
                }
            }
        }

        /// <summary>
        /// Call OnLevelStart on all objects in the registry that were activated on level load.
        /// </summary>
        public static void OnLevelStart()
        {
            // Copying to the scratch list lets OnLevelStart handlers register or unregister
            // objects without breaking the dictionary enumeration.
            s_instance.m_scratchList.Clear();
            var enumerator = s_instance.m_registry.GetEnumerator();
            while (enumerator.MoveNext())
            {
                s_instance.m_scratchList.Add(enumerator.Current.Value);
            }

            int count = s_instance.m_scratchList.Count;
            for (int counter = 0; counter < count; ++counter)
            {
                s_instance.m_scratchList[counter].OnLevelStart();
            }
        }

        /// <summary>
        /// Calls OnLevelStop on all objects in the registry.
        /// </summary>
        public static void OnLevelStop()
        {
            // Copied for the same reason as in OnLevelStart, so handlers may change the registry.
            s_instance.m_scratchList.Clear();
            var enumerator = s_instance.m_registry.GetEnumerator();
            while (enumerator.MoveNext())
            {
                s_instance.m_scratchList.Add(enumerator.Current.Value);
            }

            int count = s_instance.m_scratchList.Count;
            for (int counter = 0; counter < count; ++counter)
            {
                s_instance.m_scratchList[counter].OnLevelStop();
            }
        }

        /// <summary>
        /// Calls OnDisconnectedFromRemote on all objects in the registry.
        /// </summary>
        public static void OnDisconnectedFromRemote()
        {
            // Enumerates the live dictionary, so DisconnectedFromRemote handlers must not add or
            // remove registry entries.
            var enumerator = s_instance.m_registry.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var obj = enumerator.Current.Value;
                // The Unity null check skips entries whose object was destroyed but not
                // unregistered.
                if (obj != null)
                {
                    obj.DisconnectedFromRemote();
                }
            }
        }

        /// <summary>
        /// Calls NetworkSessionEnded on all objects in the registry.
        /// </summary>
        public static void OnNetworkSessionEnded()
        {
            // Same rule as above: NetworkSessionEnded handlers must not change the registry during
            // this loop.
            var enumerator = s_instance.m_registry.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var obj = enumerator.Current.Value;
                if (obj != null)
                {
                    obj.NetworkSessionEnded();
                }
            }
        }

        /// <summary>
        /// Clear all the registries.
        /// </summary>
        public void Clear()
        {
            // Objects are dropped without calling their Unregister path; their own state is
            // untouched.
            m_registry.Clear();
            m_typeRegistry.Clear();
            m_categoryRegistry.Clear();
        }

        /// <summary>
        /// Add an object.
        /// </summary>
        private void AddObject(GDObject obj)
        {
            int uniqueID = obj.UniqueID;
            // Dictionary.Add throws on a duplicate ID, so an object must not be registered twice.
            m_registry.Add(uniqueID, obj);

            // Type and category are read once here; RemoveObject reads them again, so they must
            // not change while the object is registered.
            GDObjectType type = obj.GetObjectType();
            GDObjectCategory category = obj.GetObjectCategory();

            // Set into type registry
            if(!m_typeRegistry.TryGetValue(type, out var typeList))
            {
                // Lists are created lazily and are never removed, so empty lists can remain after
                // all their objects are gone.
                typeList = new List<GDObject>(16);
                m_typeRegistry.Add(type, typeList);
            }
            typeList.Add(obj);

            // Set into category registry
            if (!m_categoryRegistry.TryGetValue(category, out var categoryList))
            {
                categoryList = new List<GDObject>(16);
                m_categoryRegistry.Add(category, categoryList);
            }
            categoryList.Add(obj);
        }

        /// <summary>
        /// Remove an object.
        /// </summary>
        private void RemoveObject(GDObject obj)
        {
            // Removing an object that was never registered, or was removed already, does nothing.
            if(m_registry.Remove(obj.UniqueID))
            {
                GDObjectType type = obj.GetObjectType();
                GDObjectCategory category = obj.GetObjectCategory();

                // The indexer throws if the type changed since registration and no list exists for
                // the new value.
                m_typeRegistry[type].Remove(obj);
                m_categoryRegistry[category].Remove(obj);
            }
        }
    }
}
