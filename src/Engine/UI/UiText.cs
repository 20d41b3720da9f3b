/*
 * Extends the standard UI Text so its content is localised, optionally shown in upper or lower
 * case, and optionally cut to fit its rect with a trailing ellipsis or resized to the text's own
 * width. Setting text stores the raw string, clears cached results and stores a fresh translation
 * through SetTranslation. The text getter builds the truncated form lazily, and SetWidth resizes
 * the rect from glyph advances. Both measurements need the font's glyphs to be in its texture:
 * when any glyph is missing, they ask the font to add it and stay dirty, and _Update retries them
 * later.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Engine.UI
{
    public class UiText : Text
    {
        /// <summary>
        /// When false, m_Text is shown as written and is not looked up in Localisation.
        /// </summary>
        [ShowInUiEditor]
        public bool m_requiresTranslation = true;
        /// <summary>
        /// When set, SetWidth makes the rect's width match the measured text.
        /// </summary>
        [ShowInUiEditor]
        public bool m_requiresSetWidth = false;
        [ShowInUiEditor]
        public bool m_requiresTruncate = false;

        public enum ECase
        {
            Mixed,
            Upper,
            Lower
        }

        /// <summary>
        /// Applied when the text is shown or measured; the stored translation keeps its original
        /// case.
        /// </summary>
        [ShowInUiEditor]
        public ECase m_case = ECase.Mixed;

        protected UiPage m_ownerPage = null;
        /// <summary>
        /// Localised form of m_Text; while it is null, the getter falls back to m_Text.
        /// </summary>
        protected string m_translation = null;
        /// <summary>
        /// Cached ellipsis-cut string, valid only while m_truncateIsDirty is false.
        /// </summary>
        protected string m_truncated = null;
        protected bool m_truncateIsDirty = true;
        private CharacterInfo m_characterInfo = new CharacterInfo();
        /// <summary>
        /// Shared by every instance and cleared before each use in SetTruncate.
        /// </summary>
        static private System.Text.StringBuilder s_stringBuilder = new System.Text.StringBuilder(256);

        private RectTransform m_transform = null;
        private bool m_widthIsDirty = true;

        protected GameObject m_cachedGameObject = null;
        public GameObject CachedGameObject { get { return m_cachedGameObject; } }

        /// <summary>
        /// Alpha that SetAlphaScale multiplies by its scale.
        /// </summary>
        protected float m_baseAlpha = 1.0f;

        protected override void Awake()
        {
            base.Awake();

            m_cachedGameObject = gameObject;
            m_transform = GetComponent<RectTransform>();
            m_ownerPage = GetComponentInParent<UiPage>();

            if (m_ownerPage != null)
            {
                // The second argument tells the page whether this text needs size work, either
                // width setting or truncation.
                m_ownerPage.RegisterText(this, (m_requiresSetWidth || m_requiresTruncate));
            }

            // Keeps a translation already stored before Awake ran.
            if (m_translation == null)
            {
                if (m_requiresTranslation)
                {
                    SetTranslation(Localisation.GetTranslation(m_Text), true);
                }
                else
                {
                    SetTranslation(m_Text, true);
                }
            }

            UiAlphaScale.Attach(gameObject.transform, this);
        }

        protected override void OnDestroy()
        {
            if (m_ownerPage != null)
            {
                m_ownerPage.UnregisterText(this);
                m_ownerPage = null;
            }
        }

        public string rawText
        {
            get
            {
                return m_Text;
            }

            // Unlike the text setter, this leaves the translation and truncation caches untouched;
            // null becomes an empty string.
            set
            {
                m_Text = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        public override string text
        {
            get
            {
                // Truncation takes precedence, and until it succeeds the getter returns an empty
                // string.
                if (m_requiresTruncate)
                {
                    SetTruncate();

                    return m_truncated == null ? string.Empty : m_truncated;
                }
                else if (m_translation != null)
                {
                    if (m_case == ECase.Upper)
                    {
                        return m_translation.ToUpper();
                    }
                    else if (m_case == ECase.Lower)
                    {
                        return m_translation.ToLower();
                    }
                    else
                    {
                        return m_translation;
                    }
                }
                else
                {
                    if (m_case == ECase.Upper)
                    {
                        return m_Text.ToUpper();
                    }
                    else if (m_case == ECase.Lower)
                    {
                        return m_Text.ToLower();
                    }
                    else
                    {
                        return m_Text;
                    }
                }
            }

            set
            {
                bool isDirty = false;
                bool isEmpty = false;

                // Only a changed value clears the caches and translates again, and an empty value
                // is never looked up.
                if (value != m_Text)
                {
                    isEmpty = string.IsNullOrEmpty(value);
                    if (isEmpty)
                    {
                        m_Text = string.Empty;
                    }
                    else
                    {
                        m_Text = value;
                    }

                    isDirty = true;
                    m_translation = null;
                    m_truncated = null;
                    m_truncateIsDirty = true;
                }

                if (isDirty)
                {
                    if (m_requiresTranslation && !isEmpty)
                    {
                        SetTranslation(Localisation.GetTranslation(m_Text), true);
                    }
                    else
                    {
                        SetTranslation(m_Text, true);
                    }
                }

            }
        }

        /// <summary>
        /// While the truncated string is still missing, marks the graphic fully dirty so its
        /// rebuild reads text again and SetTruncate retries.
        /// </summary>
        public void _Update()
        {
            if (m_requiresTruncate && m_truncated == null)
            {
                SetAllDirty();
            }

            SetWidth();
        }

        /// <summary>
        /// Only a different string resets the caches and requests a redraw and relayout. forceDirty
        /// runs SetWidth even for an unchanged string, which does nothing unless the width is still
        /// dirty.
        /// </summary>
        public void SetTranslation(string text, bool forceDirty = true)
        {
            if (m_translation != text)
            {
                m_translation = text;
                m_truncated = null;
                m_truncateIsDirty = true;
                m_widthIsDirty = true;

                SetVerticesDirty();
                SetLayoutDirty();
            }

            if (forceDirty) { SetWidth(); }
        }

        /// <summary>
        /// Looks the translation up again from m_Text instead of returning the cached value.
        /// </summary>
        public string GetTranslation()
        {
            if (m_requiresTranslation)
            {
                return Localisation.GetTranslation(m_Text);
            }
            else
            {
                return m_Text;
            }
        }

        public void SetAlphaScale(float scale)
        {
            // Example: a base alpha of 1 and a scale of 0.5 give 0.5; the colour is reassigned
            // only when its alpha differs by more than Mathf.Epsilon.
            float target = m_baseAlpha * scale;

            if (color.a > (target + Mathf.Epsilon) ||
                color.a < (target - Mathf.Epsilon))
            {
                Color col = color;
                col.a = target;
                color = col;
            }
        }

        private void SetTruncate()
        {
            if (m_requiresTruncate && m_truncateIsDirty && m_translation != null)
            {
                string translation = m_translation;

                if (m_case == ECase.Upper)
                {
                    translation = m_translation.ToUpper();
                }
                else if (m_case == ECase.Lower)
                {
                    translation = m_translation.ToLower();
                }

                s_stringBuilder.Length = 0;

                bool isValid = true;

                float maxwidth = 0.0f;

                if (m_transform != null)
                {
                    maxwidth = m_transform.rect.width;
                }
                else
                {
                    RectTransform rect_tfm = transform as RectTransform;
                    maxwidth = rect_tfm.rect.width;
                }

                float ellipsesWidth = 0.0f;
                float totalWidth = 0.0f;

                //NOTE: This assumes the dot is the biggest character its going to render
                if (font.GetCharacterInfo('.', out m_characterInfo, fontSize))
                {
                    // The ellipsis is measured as three dot advances, so a dot advance of 5
                    // reserves 15.
                    ellipsesWidth = (m_characterInfo.advance * 3);
                }
                else
                {
                    isValid = false;
                }


                if (isValid)
                {
                    //Get our string length in pixels
                    char[] cA = translation.ToCharArray();
                    int len = cA.Length;
                    for (int i = 0; i < len; ++i)
                    {
                        if (font.GetCharacterInfo(cA[i], out m_characterInfo, fontSize))
                        {
                            totalWidth += m_characterInfo.advance;
                        }
                        else
                        {
                            isValid = false;
                            break;
                        }
                    }

                }

                if (isValid)
                {
                    // The text is kept as is when its summed advances do not exceed the rect
                    // width.
                    if (totalWidth <= maxwidth)
                    {
                        //No need to do it 
                        m_truncated = translation;
                        m_truncateIsDirty = false;
                    }
                    else
                    {
                        //Start at beginning of line and start adding characters until we go over the fixed space and append ... after
                        char[] cA = translation.ToCharArray();
                        int len = cA.Length;
                        int width = 0;
                        for (int i = 0; i < len; ++i)
                        {
                            if (font.GetCharacterInfo(cA[i], out m_characterInfo, fontSize))
                            {
                                width += m_characterInfo.advance;

                                // Example: with a width of 100, an ellipsis of 15 and every
                                // advance 10, eight glyphs are kept at 80; the ninth brings the
                                // total to 90, which reaches 85, so the dots are added instead.
                                // Glyphs the font cannot report are skipped and add no width.
                                if (width >= (maxwidth - ellipsesWidth))
                                {
                                    s_stringBuilder.Append("...");
                                    break;
                                }
                                else
                                {
                                    s_stringBuilder.Append(cA[i]);
                                }
                            }
                        }

                        m_truncated = s_stringBuilder.ToString();
                        m_truncateIsDirty = false;
                    }
                }
                else
                {
                    // Asks the font to add the missing glyphs; the cache stays dirty, so the next
                    // call measures again.
                    font.RequestCharactersInTexture(translation, fontSize);
                    font.RequestCharactersInTexture(".", fontSize);
                }
            }
        }

        /// <summary>
        /// Sets the rect width to the summed glyph advances of the cased translation; for example,
        /// ten glyphs of advance 12 give a width of 120.
        /// </summary>
        private void SetWidth()
        {
            if (m_requiresSetWidth && m_widthIsDirty && m_translation != null && m_transform != null)
            {
                string translation = m_translation;

                if (m_case == ECase.Upper)
                {
                    translation = m_translation.ToUpper();
                }
                else if (m_case == ECase.Lower)
                {
                    translation = m_translation.ToLower();
                }

                int totalWidth = 0;
                bool isValid = true;

                char[] cA = translation.ToCharArray();
                int len = cA.Length;
                for (int i = 0; i < len; ++i)
                {
                    if (font.GetCharacterInfo(cA[i], out m_characterInfo, fontSize))
                    {
                        totalWidth += m_characterInfo.advance;
                    }
                    else
                    {
                        isValid = false;
                        break;
                    }
                }

                if (isValid)
                {
                    Vector2 size = m_transform.sizeDelta;
                    size.x = totalWidth;
                    m_transform.sizeDelta = size;
                    m_widthIsDirty = false;
                }
                else
                {
                    // The width is set to zero and stays dirty until every glyph is available.
                    font.RequestCharactersInTexture(translation, fontSize);

                    Vector2 size = m_transform.sizeDelta;
                    size.x = 0;
                    m_transform.sizeDelta = size;
                }
            }
        }

        /// <summary>
        /// Calls SetActive only when activeSelf differs, and caches the GameObject if Awake has not
        /// run yet.
        /// </summary>
        virtual public void _SetActive(bool active)
        {
            if (m_cachedGameObject == null)
            {
                m_cachedGameObject = gameObject;
            }

            if (m_cachedGameObject.activeSelf != active)
            {
                m_cachedGameObject.SetActive(active);
            }
        }

    }

    /// <summary>
    /// Serialisable array type holding UiText entries; the size goes straight to the base
    /// constructor.
    /// </summary>
    [System.Serializable]
    public class UITextArray : ExtendedArray<UiText>
    {
        public UITextArray(int size) : base(size) { }
    }
}
