/*
 * Builds a tree of alpha multipliers over the Unity transform hierarchy and passes the combined
 * value down to registered text and image controls. Each instance calls Attach to find its nearest
 * ancestor UiAlphaScale and register as that scale's child. If it reaches a UiPage first, it
 * becomes that page's PageAlphaScale instead. UiText, UiImage and UiRawImage use the other Attach
 * overloads to register with the nearest UiAlphaScale on their own object or above it.
 * UpdateAlphaScale updates child scales first, then gives its own graphics the product of the
 * chain, but only when that product has changed since the last push. Extract can fill the lists by
 * walking child transforms instead.
 */
namespace Engine.UI
{
    using System.Collections.Generic;
    using UnityEngine;

    public class UiAlphaScale : UiControl
    {
        /// <summary>
        /// The local factor only; the effective alpha is this value times the factor of every
        /// linked ancestor scale.
        /// </summary>
        [ShowInUiEditor]
        public float m_alphaScale = 1f;

        /// <summary>
        /// Set only by the UiAlphaScale overload of Attach, when an ancestor scale is found. It
        /// stays null for a scale attached to a page or not attached at all, and null ends the
        /// multiplication chain in GetAlphaScale.
        /// </summary>
        private UiAlphaScale m_parentAlphaScale;
        private List<UiAlphaScale> m_listAlphaScale = new List<UiAlphaScale>();
        private List<UiText> m_listText = new List<UiText>();
        private List<UiImage> m_listImage = new List<UiImage>();
        private List<UiRawImage> m_listRawImage = new List<UiRawImage>();
        /// <summary>
        /// Starts at -1, below any normal alpha, so the first UpdateAlphaScale always pushes a
        /// value. _Initialise resets it to force another push.
        /// </summary>
        private float m_lastAlphaScale = -1f;
        /// <summary>
        /// True once Attach has found a parent scale or a page. OnTransformParentChanged checks it
        /// so it only tries again when no owner was found.
        /// </summary>
        private bool m_registered = false;
    
        #region dynamic properties

        public override void Awake()
        {
            base.Awake();
            m_registered = UiAlphaScale.Attach(gameObject.transform, this);
        }

        // reparenting of this GameObject: try to attach to the new parent if not yet registered
        void OnTransformParentChanged()
        {
            if (!m_registered) 
            {
                // Once registered, a later reparent keeps the old parent link and list entry,
                // because this branch is skipped.
                m_registered = UiAlphaScale.Attach(gameObject.transform, this); 
            }
        }

        public override void OnDestroy()
        {
            m_listRawImage.Clear();
            m_listAlphaScale.Clear();
            base.OnDestroy();
        }

        public override void _Initialise()
        {
            base._Initialise();
            // The result is not stored in m_registered here. Register ignores duplicates, so
            // attaching again to the same parent adds no second entry.
            UiAlphaScale.Attach(gameObject.transform, this);
            m_lastAlphaScale = -1;
        }

        public override void _Shutdown()
        {
            // Empties every list, so graphics and child scales get no further updates from this
            // scale until they are registered again.
            m_listText.Clear();
            m_listImage.Clear();
            m_listRawImage.Clear();
            m_listAlphaScale.Clear();
            base._Shutdown();
        }

        #endregion
    
        #region public functions
    
        /// <summary>
        /// Multiplies up the linked chain. For example, a page scale of 0.5, a child of 0.8 and a
        /// grandchild of 1.0 give 0.5 × 0.8 × 1.0 = 0.4 for the grandchild. With recursive false it
        /// returns only this scale's own factor.
        /// </summary>
        public float GetAlphaScale(bool recursive = true)
        {
            if (recursive && m_parentAlphaScale != null)
            {
                return m_parentAlphaScale.GetAlphaScale(recursive) * m_alphaScale;
            }
		
            return m_alphaScale;
        }
	
        public void SetAlphaScale(float scale)
        {
            // Only stores the factor; nothing on screen changes until UpdateAlphaScale runs.
            m_alphaScale = scale;
        }

        public void UpdateAlphaScale()
        {
            var newScale = GetAlphaScale();

            var listAlphaScaleCount = m_listAlphaScale.Count;
            for (var index = 0; index < listAlphaScaleCount; index++)
            {
                // Child scales are updated even when this scale's own product is unchanged. Each
                // child computes its own product, so a change made deeper in the tree is still
                // applied.
                m_listAlphaScale[index].UpdateAlphaScale();
            }
	
            // Mathf.Epsilon is tiny, so almost any change counts as a change. An equal value skips
            // all three push loops.
            if (newScale > m_lastAlphaScale + Mathf.Epsilon ||
                newScale < m_lastAlphaScale - Mathf.Epsilon)
            {
                for (var index = 0; index < m_listText.Count; index++)
                {
                    m_listText[index].SetAlphaScale(newScale);
                }
                for (var index = 0; index < m_listImage.Count; index++)
                {
                    m_listImage[index].SetAlphaScale(newScale);
                }
                for (var index = 0; index < m_listRawImage.Count; index++)
                {
                    m_listRawImage[index].SetAlphaScale(newScale);
                }
                m_lastAlphaScale = newScale;
            }
        }

        #endregion
    
        #region Private Functions
    
        /// <summary>
        /// Starts at the parent, so a scale never registers with itself. At each level it first
        /// takes a UiAlphaScale as its parent scale, then a UiPage as owner, and otherwise climbs
        /// one level. A page owner leaves m_parentAlphaScale null, which makes this scale a root.
        /// The method returns false when neither a scale nor a page is found.
        /// </summary>
        public static bool Attach(Transform transfrom, UiAlphaScale item)
        {
            if (transfrom.parent != null)
            {
                UiAlphaScale uiAlphaScale = transfrom.parent.gameObject.GetComponent<UiAlphaScale>();
                if (uiAlphaScale != null)
                {
                    item.m_parentAlphaScale = uiAlphaScale;
                    uiAlphaScale.Register(item);
                    return true;
                }
                else
                {
                    var uiPage = transfrom.parent.gameObject.GetComponent<UiPage>();
                    if (uiPage != null)
                    {
                        uiPage.PageAlphaScale = item;
                        return true;
                    }
                    // Recursion moves one level up. The top-level object is checked for a UiPage
                    // in the else branch below.
                    return Attach(transfrom.parent, item);
                }
            }
            else
            {
                // Reached only for the topmost transform, which has no parent. Only that object
                // itself can supply the page here.
                var uiPage = transfrom.gameObject.GetComponent<UiPage>();
                if (uiPage != null)
                {
                    uiPage.PageAlphaScale = item;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike the scale overload, this starts at the given transform itself, so a scale on the
        /// same GameObject counts. It stops at the first scale found, ignores pages, and returns
        /// false once it climbs past the root, where the transform is null.
        /// </summary>
        public static bool Attach(Transform transfrom, UiRawImage item)
        {
            if (transfrom != null)
            {
                UiAlphaScale uiAlphaScale = transfrom.gameObject.GetComponent<UiAlphaScale>();
                if (uiAlphaScale != null)
                {
                    uiAlphaScale.Register(item);
                    return true;
                }
                return Attach(transfrom.parent, item);
            }
            return false;
        }

        public static bool Attach(Transform transfrom, UiText item)
        {
            if (transfrom != null)
            {
                UiAlphaScale uiAlphaScale = transfrom.gameObject.GetComponent<UiAlphaScale>();
                if (uiAlphaScale != null)
                {
                    uiAlphaScale.Register(item);
                    return true;
                }
                return Attach(transfrom.parent, item);
            }
            return false;
        }

        public static bool Attach(Transform transfrom, UiImage item)
        {
            if (transfrom != null)
            {
                UiAlphaScale uiAlphaScale = transfrom.gameObject.GetComponent<UiAlphaScale>();
                if (uiAlphaScale != null)
                {
                    uiAlphaScale.Register(item);
                    return true;
                }
                return Attach(transfrom.parent, item);
            }
            return false;
        }

        /// <summary>
        /// Contains is a linear search that skips duplicates. The method returns this so calls can
        /// be chained. It does not set the item's m_parentAlphaScale, so a scale added only through
        /// Register or Extract does not multiply by this scale in GetAlphaScale.
        /// </summary>
        public UiAlphaScale Register(UiAlphaScale item)
        {
            if (m_listAlphaScale.Contains(item) == false)
            {
                m_listAlphaScale.Add(item);
            }
            return this;
        }

        public UiAlphaScale Register(UiText item)
        {
            if (m_listText.Contains(item) == false)
            {
                m_listText.Add(item);
            }
            return this;
        }

        public UiAlphaScale Register(UiImage item)
        {
            if (m_listImage.Contains(item) == false)
            {
                m_listImage.Add(item);
            }
            return this;
        }

        public UiAlphaScale Register(UiRawImage item)
        {
            if (m_listRawImage.Contains(item) == false)
            {
                m_listRawImage.Add(item);
            }
            return this;
        }

        /// <summary>
        /// For each direct child it registers the first component it finds, checking in this order:
        /// UiAlphaScale, UiText, UiImage, UiRawImage. A child with a UiAlphaScale is not descended
        /// into, so its subtree stays with it. Text and image children are registered and then
        /// searched. A child with none of these components is skipped together with its whole
        /// subtree.
        /// </summary>
        private void Extract(Transform item)
        {
            var childCount = item.childCount;
            for (var index = 0; index < childCount; index++)
            {
                var child = item.GetChild(index);

                // Reset for every child, so the scale check below always runs.
                var registered = false;
                if (!registered)
                {
                    var uiAlphaScale = child.gameObject.GetComponent<UiAlphaScale>();
                    if (uiAlphaScale != null)
                    {
                        Register(uiAlphaScale);
                        registered = true;
                    }
                }

                // extract UiText
                if (!registered)
                {
                    var uiText = child.gameObject.GetComponent<UiText>();
                    if (uiText != null)
                    {
                        Register(uiText);
                        Extract(child);
                        registered = true;
                    }
                }

                // extract UiImage
                if (!registered)
                {
                    var uiImage = child.gameObject.GetComponent<UiImage>();
                    if (uiImage != null)
                    {
                        Register(uiImage);
                        Extract(child);
                        registered = true;
                    }
                }

                // extract UiRawImage
                if (!registered)
                {
                    var uiRawImage = child.gameObject.GetComponent<UiRawImage>();
                    if (uiRawImage != null)
                    {
                        Register(uiRawImage);
                        Extract(child);
                        registered = true;
                    }
                }
            }
        }

        #endregion
    }
}
