using System;
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// A pair of whole numbers, such as the columns and rows of an animation sheet.
    /// </summary>
    [Serializable]
    public class GDVector2
    {
        [SerializeField]
        private int m_x;

        [SerializeField]
        private int m_y;

        public GDVector2(int x, int y)
        {
            m_x = x;
            m_y = y;
        }

        public int X
        {
            get { return m_x; }
        }

        public int Y
        {
            get { return m_y; }
        }
    }
}
