// Stand-in for the engine's UnityEngine.UI.Graphic: the base of the UI elements that the canvas
// draws. Plain: nothing is drawn; it keeps its colour and cross-fades its renderer's colour over
// time.
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField]
        private Color m_Color = Color.white;

        [System.NonSerialized]
        private Coroutine m_ColorTween;

        protected Graphic()
        {
        }

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public CanvasRenderer canvasRenderer
        {
            get { return GetComponent<CanvasRenderer>(); }
        }

        // Nothing is drawn, so there is no geometry or layout to rebuild when an element changes.
        public void SetAllDirty()
        {
        }

        public void SetVerticesDirty()
        {
        }

        public void SetLayoutDirty()
        {
        }

        /// <summary>
        /// Fades the renderer's colour to the target over the duration (at once for zero, or when
        /// the element is not active), on scaled or unscaled time; the target's alpha is used only
        /// with useAlpha. A new fade replaces the running one.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CanvasRenderer renderer = canvasRenderer;
            Color start = renderer.GetColor();
            if (!useAlpha)
                targetColor.a = start.a;
            StopCoroutine(m_ColorTween);
            m_ColorTween = null;
            if (start == targetColor)
                return;
            if (duration <= 0.0f || !isActiveAndEnabled)
            {
                renderer.SetColor(targetColor);
                return;
            }
            m_ColorTween = StartCoroutine(TweenColor(renderer, start, targetColor, duration, ignoreTimeScale));
        }

        private IEnumerator TweenColor(CanvasRenderer renderer, Color start, Color target, float duration, bool ignoreTimeScale)
        {
            float elapsed = 0.0f;
            while (elapsed < duration)
            {
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                renderer.SetColor(Color.Lerp(start, target, Mathf.Clamp01(elapsed / duration)));
                yield return null;
            }
            m_ColorTween = null;
        }
    }
}
