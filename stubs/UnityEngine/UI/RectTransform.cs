// Stand-in for the engine's RectTransform: the transform of a UI element, a rectangle placed in
// its parent's rectangle by anchors, a pivot, a size delta and an anchored position. The rect is
// computed from them and from the parent's rect; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        private Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_pivot = new Vector2(0.5f, 0.5f);
        private Vector2 m_sizeDelta = new Vector2(100.0f, 100.0f);

        private RectTransform()
        {
        }

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            RectTransform otherRect = other as RectTransform;
            if (otherRect == null)
                return;
            m_anchorMin = otherRect.m_anchorMin;
            m_anchorMax = otherRect.m_anchorMax;
            m_pivot = otherRect.m_pivot;
            m_sizeDelta = otherRect.m_sizeDelta;
        }

        /// <summary>The rectangle in local space: its origin is the pivot.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = Size();
                return new Rect(-m_pivot.x * size.x, -m_pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 pivot
        {
            get { return m_pivot; }
            set { ChangeKeepingPositions(() => m_pivot = value); }
        }

        public Vector2 sizeDelta
        {
            get { return m_sizeDelta; }
            set { ChangeKeepingPositions(() => m_sizeDelta = value); }
        }

        /// <summary>The position of the pivot relative to the anchors' reference point.</summary>
        public Vector2 anchoredPosition
        {
            get
            {
                Vector3 local = localPosition;
                Vector2 reference = AnchorReference();
                return new Vector2(local.x - reference.x, local.y - reference.y);
            }
            set
            {
                Vector2 reference = AnchorReference();
                localPosition = new Vector3(reference.x + value.x, reference.y + value.y, localPosition.z);
            }
        }

        private RectTransform ParentRect
        {
            get { return m_parent as RectTransform; }
        }

        private Vector2 Size()
        {
            RectTransform parentRect = ParentRect;
            Vector2 parentSize = parentRect == null ? Vector2.zero : parentRect.Size();
            return new Vector2(parentSize.x * (m_anchorMax.x - m_anchorMin.x) + m_sizeDelta.x,
                parentSize.y * (m_anchorMax.y - m_anchorMin.y) + m_sizeDelta.y);
        }

        /// <summary>Where the anchors put the pivot, in the parent's local space.</summary>
        private Vector2 AnchorReference()
        {
            RectTransform parentRect = ParentRect;
            if (parentRect == null)
                return Vector2.zero;
            Rect parent = parentRect.rect;
            float x = Mathf.Lerp(m_anchorMin.x, m_anchorMax.x, m_pivot.x);
            float y = Mathf.Lerp(m_anchorMin.y, m_anchorMax.y, m_pivot.y);
            return new Vector2(parent.x + parent.width * x, parent.y + parent.height * y);
        }

        /// <summary>
        /// Applies a change of the layout values while this element and the elements below it keep
        /// their anchored positions, as the engine does.
        /// </summary>
        private void ChangeKeepingPositions(System.Action change)
        {
            List<RectTransform> elements = new List<RectTransform>();
            CollectRects(this, elements);
            List<Vector2> positions = elements.ConvertAll(r => r.anchoredPosition);
            change();
            for (int i = 0; i < elements.Count; i++)
                elements[i].anchoredPosition = positions[i];
        }

        private static void CollectRects(RectTransform rectTransform, List<RectTransform> elements)
        {
            elements.Add(rectTransform);
            foreach (Transform child in rectTransform.m_children)
            {
                RectTransform childRect = child as RectTransform;
                if (childRect != null)
                    CollectRects(childRect, elements);
            }
        }
    }
}
