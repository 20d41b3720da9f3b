using System.Collections.Generic;
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// Registry of all unique game design elements in the game.
    /// </summary>
    public static class GDElementRegistry
    {
        public delegate void OnWorldFXRegisteredDelegate(GDWorldFX worldFX);
        public delegate void OnWorldFXUnregisteredDelegate(GDWorldFX worldFX);

        private static Dictionary<int, GDElement> s_registry;
        private static HashSet<GDWorldFX> s_worldFX;
        private static OnWorldFXRegisteredDelegate s_onWorldFXRegistered;
        private static OnWorldFXUnregisteredDelegate s_onWorldFXUnregistered;

        /// <summary>
        /// Called anytime a GDWorldFX is registered.
        /// </summary>
        public static event OnWorldFXRegisteredDelegate OnWorldFXRegistered
        {
            add { s_onWorldFXRegistered += value; }
            remove { s_onWorldFXRegistered -= value; }
        }

        /// <summary>
        /// Called anytime a GDWorldFX is unregistered.
        /// </summary>
        public static event OnWorldFXUnregisteredDelegate OnWorldFXUnregistered
        {
            add { s_onWorldFXUnregistered += value; }
            remove { s_onWorldFXUnregistered -= value; }
        }

        /// <summary>
        /// Get all the current world effects.
        /// </summary>
        public static HashSet<GDWorldFX> WorldFX
        {
            get { return s_worldFX; }
        }

        /// <summary>
        /// Static constructor.
        /// </summary>
        static GDElementRegistry()
        {
            s_registry = new Dictionary<int, GDElement>(256);
            s_worldFX = new HashSet<GDWorldFX>();
        }

        /// <summary>
        /// Register a unique game design element to get its id automatically generated.
        /// </summary>
        public static void Register(GDElement obj)
        {
            // The ID comes from the element itself; this registry only indexes it and never
            // generates one.
            int uniqueID = obj.UniqueID;
            // A duplicate ID leaves the first registered element in place and ignores the new one,
            // so no world FX event fires for it.
            if (s_registry.ContainsKey(uniqueID))
            {
                var existingGDObject = s_registry[uniqueID];
            }
            else
            {
                s_registry.Add(uniqueID, obj);

                GDWorldFX worldFX = obj as GDWorldFX;
                // Uses Unity's object bool conversion, so a destroyed GDWorldFX is treated as
                // absent and not added to the set.
                if (worldFX)
                {
                    s_worldFX.Add(worldFX);
                    // Listeners are told only after the effect is already in both the registry and
                    // the WorldFX set.
                    if (s_onWorldFXRegistered != null)
                    {
                        s_onWorldFXRegistered(worldFX);
                    }
                }
            }
        }

        /// <summary>
        /// Unregister an object when it is destroyed.
        /// </summary>
        public static void Unregister(GDElement obj)
        {
            int uniqueID = obj.UniqueID;
            s_registry.Remove(uniqueID);

            GDWorldFX worldFX = obj as GDWorldFX;
            // Unlike Register, this null check does not use the Unity bool test, so a destroyed
            // effect still raises the unregistered event.
            if (worldFX != null)
            {
                if (s_onWorldFXUnregistered != null)
                {
                    // Listeners run before the effect leaves the WorldFX set, so they can still
                    // find it there.
                    s_onWorldFXUnregistered(worldFX);
                }
                s_worldFX.Remove(worldFX);
            }
        }

        /// <summary>
        /// Get the unique id for an object.
        /// </summary>
        public static int GetUniqueID(GDElement obj)
        {
            // Zero stands for "no element"; GetElement maps it back to null.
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
        /// Returns null for zero or an unknown ID instead of throwing.
        /// </summary>
        public static GDElement GetElement(int uniqueID)
        {
            if (uniqueID == 0)
            {
                return null;
            }

            if (s_registry.ContainsKey(uniqueID) == false)
            {
                return null;
            }
            return s_registry[uniqueID];
        }
    }
}
