/*
 * Lays out a fixed set of RectTransforms in a horizontal row centred on this node's origin. Each
 * _Update reads every item's width. When any width has changed since the last call, it places each
 * item's centre along x with m_spacing gaps and sets this node's width to the total. It also sets
 * the linked UiAlphaScale factor to 0 while any item has zero width and to 1 otherwise, so the row
 * stays hidden until every item has been sized.
 */
using UnityEngine;

namespace Engine.UI
{
    class UiCenterNode : UiControl
    {
        [SerializeField]
        private float m_spacing = 0;

        [SerializeField]
        private UiAlphaScale m_alphaScale = null;

        [SerializeField]
        private RectTransformExtendedArray m_transformArray = new RectTransformExtendedArray(0);

        private RectTransform m_transform;
        /// <summary>
        /// Widths from the previous update, indexed in parallel with m_transformArray. They start
        /// at zero, so items that are still zero-width do not trigger a layout.
        /// </summary>
        private float[] m_widths;

        public override void Awake()
        {
            base.Awake();
            m_transform = gameObject.GetComponent<RectTransform>();
            var lenth = m_transformArray.Length;
            // The array is sized once here, so m_transformArray should keep the same length after
            // Awake.
            m_widths = new float[lenth];
            for(var i = 0; i < lenth; i++)
            {
                m_widths[i] = 0;
            }
        }
        
        public override void _Update()
        {
            base._Update();

            var lenth = m_transformArray.Length;
            var widthUpdated = false;

            var totalWidth = 0f;
            var allVisible = true;
            for (var i = 0; i < lenth; i++)
            {
                var transform = m_transformArray[i];
                if (transform.rect.width != m_widths[i])
                {
                    widthUpdated = true;
                }
                m_widths[i] = transform.rect.width;
                if (transform.rect.width == 0)
                {
                    allVisible = false;
                }

                totalWidth += m_widths[i];
                if (i < lenth - 1)
                {
                    totalWidth += m_spacing;
                }
            }

            if (allVisible)
            {
                if (m_alphaScale != null)
                {
                    // Writes the field directly; the change shows up when that scale's
                    // UpdateAlphaScale next runs.
                    m_alphaScale.m_alphaScale = 1.0f;
                }
            }
            else
            {
                if (m_alphaScale != null)
                {
                    m_alphaScale.m_alphaScale = 0.0f;
                }
            }

            // Example: widths 100 and 50 with spacing 10 give a total of 160 and an offset of -80.
            // The first centre is -80 + 50 = -30. The end moves to 30 after the gap, so the second
            // centre is 30 + 25 = 55.
            var offset = -(totalWidth/2.0f);
            var lastPosEnd = offset;

            if (widthUpdated)
            {
                for (var i = 0; i < lenth; i++)
                {
                    var transform = m_transformArray[i];

                    var newWidth = transform.rect.width;

                    var halfWidth = newWidth/2.0f;
                    var newPos = lastPosEnd + halfWidth;

                    var tempCenter = transform.localPosition;
                    tempCenter.x = newPos;
                    transform.localPosition = tempCenter;

                    lastPosEnd += newWidth;
                    if (i < lenth - 1)
                    {
                        lastPosEnd += m_spacing;
                    }
                }

                // Only the x of sizeDelta is set, to the row's total width including gaps.
                var tmpDelta = m_transform.sizeDelta;
                tmpDelta.x = totalWidth;
                m_transform.sizeDelta = tmpDelta;
            }
        }
    }

    /// <summary>
    /// A concrete serializable type for the RectTransform array used in the inspector.
    /// </summary>
    [System.Serializable]
    public class RectTransformExtendedArray : ExtendedArray<RectTransform>
    {
        public RectTransformExtendedArray(int size) : base(size)
        {
        }
    }
}
