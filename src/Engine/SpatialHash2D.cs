/*
 * Buckets objects into square cells on the XZ plane, so nearby objects can be found by looking up
 * one cell. Insert adds an object to every cell its circle overlaps and records those cell keys
 * per object in m_objects. Remove and UpdatePosition use those recorded keys to take the object
 * out without searching. Cells are identified by a hashed integer key rather than by coordinates,
 * and lookups return the stored cell list itself.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;

namespace Engine
{
    public class SpatialHash2D<T>
    {
        /// <summary>
        /// Maps a cell key to the objects in that cell. The lists stay in place, possibly empty,
        /// after removals.
        /// </summary>
        private Dictionary<int, List<T>> m_dict;
        /// <summary>
        /// Maps an object to the cell keys it was inserted under, at most four per Insert.
        /// </summary>
        private Dictionary<T, List<int>> m_objects;

        private float m_cellSize;
        private float m_invCellSize;
        private const int BIG_ENOUGH_INT = 16384;
        private const double BIG_ENOUGH_FLOOR = BIG_ENOUGH_INT;

        public SpatialHash2D(float cellSize)
        {
            m_cellSize = cellSize;
            m_invCellSize = 1f / cellSize;
            m_dict = new Dictionary<int, List<T>>();
            m_objects = new Dictionary<T, List<int>>();
        }

        public void Insert(T obj, Vector3 position, float radius)
        {
            // Clamp to maximum 1/2 cellsize for now
            if( radius * 2 > m_cellSize )
            {
                // With the radius capped at half a cell, the circle can cross at most one cell
                // edge per axis, so it lands in at most 2 by 2 cells.
                radius = m_cellSize / 2;
            }

            // Initial capacity 4. May need tweaking. 4 keys could happen in regular circumstances.
            List<int> objectKeys;
            // An object inserted again without Remove keeps its old keys and gains the new ones,
            // which is why UpdatePosition removes it first.
            if( !m_objects.TryGetValue(obj, out objectKeys) )
            {
                objectKeys = new List<int>(4);
                m_objects.Add(obj, objectKeys);
            }

            float invCellRadius = radius * m_invCellSize;

            float inMinusX = position.x * m_invCellSize;
            float inMinusZ = position.z * m_invCellSize;
            // This is the fractional position inside the cell in cell units, from 0 up to 1.
            // Example with cell size 2: x = 3.9 gives 1.95, which is cell 1 with a fraction of
            // 0.95.
            float minusX = inMinusX - FastFloor(inMinusX);
            float minusZ = inMinusZ - FastFloor(inMinusZ);

            int key;

            // These flags show whether the circle reaches past the low or high edge of its cell on
            // each axis. Continuing the example with radius 0.5 (0.25 cells), 0.95 + 0.25 = 1.2
            // sets plusX_plusEnd. The object is then also stored in the cell at x + radius = 4.4,
            // which is cell 2.
            bool plusX_minusOrigin = minusX - invCellRadius < 0f;
            bool plusZ_minusOrigin = minusZ - invCellRadius < 0f;
            bool plusX_plusEnd = minusX + invCellRadius >= 1f;
            bool plusZ_plusEnd = minusZ + invCellRadius >= 1f;

            if (plusX_minusOrigin)
            {
                if (plusZ_minusOrigin)
                {
                    key = Key(position.x - radius, position.z - radius);
                    InsertInternal(obj, key);
                    objectKeys.Add(key);
                }
                key = Key(position.x - radius, position.z);
                InsertInternal(obj, key);
                objectKeys.Add(key);
                if (plusZ_plusEnd) 
                {
                    key = Key(position.x - radius, position.z + radius);
                    InsertInternal(obj, key);
                    objectKeys.Add(key);
                }
            }

            if (plusZ_minusOrigin)
            {
                key = Key(position.x, position.z - radius);
                InsertInternal(obj, key);
                objectKeys.Add(key);
            }
            // The centre cell is always added. Neighbouring cells are added only when the matching
            // edge flag is set, and a corner cell needs both of its flags.
            key = Key(position.x, position.z);
            InsertInternal(obj, key);
            objectKeys.Add(key);
            if (plusZ_plusEnd)
            {
                key = Key(position.x, position.z + radius);
                InsertInternal(obj, key);
                objectKeys.Add(key);
            }

            if (plusX_plusEnd)
            {
                if (plusZ_minusOrigin)
                {
                    key = Key(position.x + radius, position.z - radius);
                    InsertInternal(obj, key);
                    objectKeys.Add(key);
                }
                key = Key(position.x + radius, position.z);
                InsertInternal(obj, key);
                objectKeys.Add(key);
                if (plusZ_plusEnd)
                {
                    key = Key(position.x + radius, position.z + radius);
                    InsertInternal(obj, key);
                    objectKeys.Add(key);
                }
            }
        }

        public void Remove(T obj)
        {
            List<int> keys;
            if (m_objects.TryGetValue(obj, out keys))
            {
                int count = keys.Count;
                for (int i = 0; i < count; ++i)
                {
                    // List.Remove takes out the first occurrence in each stored cell. The object's
                    // key list is then cleared, but its entry in m_objects stays for reuse.
                    m_dict[keys[i]].Remove(obj);
                }
                keys.Clear();
            }
        }

        public void UpdatePosition(Vector3 position, T obj, float radius)
        {
            Remove(obj);
            Insert(obj, position, radius);
        }

        public List<T> QueryPosition(Vector3 position)
        {
            // Only the cell containing the point is checked, not its neighbours. The returned list
            // is the live cell list, so changing it changes the hash. Null means no object was
            // ever inserted under this key.
            int key = Key(position);
            List<T> ret;
            if (m_dict.TryGetValue(key, out ret))
            {
                return ret;
            }
            return null;
        }

        public bool ContainsKey(Vector3 position)
        {
            // Returns true for any cell that ever held an object, even if that cell is empty now.
            int key = Key(position);
            return m_dict.ContainsKey(key);
        }

        public void Clear()
        {
            // Empties the lists but keeps every dictionary entry and its allocation, unlike Reset,
            // which drops them.
            foreach (KeyValuePair<int, List<T>> keyValuePair in m_dict)
            {
                keyValuePair.Value.Clear();
            }

            foreach (KeyValuePair<T, List<int>> objectKeys in m_objects)
            {
                objectKeys.Value.Clear();
            }
        }
        
        public void Reset()
        {
            m_dict.Clear();
            m_objects.Clear();
        }

        private void InsertInternal(T obj, int key)
        {
            List<T> objIndices;
            if (!m_dict.TryGetValue(key, out objIndices))
            {
                objIndices = new List<T>();
                m_dict.Add(key, objIndices);
            }
            objIndices.Add(obj);
        }
        private static int FastFloor(float f)
        {
            // Casting to int truncates toward zero, so shifting by 16384 first makes it round down
            // for negative values too. For example, -0.5 becomes 16383.5, then 16383, then -1.
            // This holds only for values above -16384.
            return (int)(f + BIG_ENOUGH_FLOOR) - BIG_ENOUGH_INT;
        }

        private int Key(Vector3 v)
        {
            // The two cell indices are mixed by multiplying each with a large constant and
            // combining them with XOR. The products wrap on overflow in the default unchecked
            // context, and different cells can produce the same key and then share one list.
            return FastFloor(v.x * m_invCellSize) * 73856093 ^ FastFloor(v.z * m_invCellSize) * 83492791;
        }

        private int Key(float x, float z)
        {
            return FastFloor(x * m_invCellSize) * 73856093 ^ FastFloor(z * m_invCellSize) * 83492791;
        }
    }
}
