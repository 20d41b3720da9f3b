/*
 * Returns elements of an ExtendedArray in random order without repeats within a pass. It keeps a
 * permutation of indices and reshuffles it with a Fisher–Yates pass each time the previous order
 * is used up. Array exposes the underlying unshuffled order.
 */
using System;

namespace Engine.Audio
{
    public class Shuffler<T>
    {
        private ExtendedArray<T> m_extendedArray;
        private int[] m_shuffledInternalIndices;
        private int m_currentIndex;

        public Shuffler(ExtendedArray<T> array)
        {
            m_extendedArray = array;
            m_shuffledInternalIndices = new int[Count];
            for (int i=0; i<Count; i++)
            {
                m_shuffledInternalIndices[i] = i;
            }
            // Starting at Count makes the first Next reshuffle before returning anything.
            m_currentIndex = Count; // Will shuffle on next query
        }

        public int Count
        {
            get
            {
                return m_extendedArray.Length;
            }
        }
        
        public T Next
        {
            get
            {
                ++m_currentIndex;
                if (m_currentIndex >= Count)
                {
                    int n = Count;
                    while (n > 1)
                    {
                        n--;
                        // The integer overload of Random.Range excludes its maximum, so k lies in
                        // [0, n]. With Count 3, n=2 swaps with an index from 0..2, then n=1 swaps
                        // with 0..1.
                        int k = UnityEngine.Random.Range(0, n+1);
                        int value = m_shuffledInternalIndices[k];
                        m_shuffledInternalIndices[k] = m_shuffledInternalIndices[n];
                        m_shuffledInternalIndices[n] = value;
                    }
                    m_currentIndex = 0;
                }
                // With an empty array this indexes an empty permutation and throws; MusicManager
                // checks Count>0 before calling Next.
                return m_extendedArray[m_shuffledInternalIndices[m_currentIndex]];
            }
        }
        
        public ExtendedArray<T> Array
        {
            get
            {
                return m_extendedArray;
            }
        }
    }
}
