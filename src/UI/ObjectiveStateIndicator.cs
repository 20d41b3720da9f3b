/*
 * Base for HUD objective indicators. It holds the objective object given to SetObjectiveObject,
 * and each _Update shows or hides the state icon from the sprite a subclass returns. While the
 * icon slot exists, it also drives an Animator's "Abandoned" bool and playback speed from the
 * objective's abandoned tween. Subclasses override GetCurrentSprite, IsAbandonedAnimActive,
 * GetActive and UpdateTeamColours to supply the mode-specific parts.
 */
using System;
using Engine.UI;
using UnityEngine;
using UnityEngine.Serialization;

namespace UI
{
    public class ObjectiveStateIndicator : UiControl
    {
        //-------------------------------------------------------------------
        #region Inner Types

        //-------------------------------------------------------------------
        [Serializable]
        private class AbandonedAnimProperties
        {
            /// <summary>
            /// The Animator bool parameter set each frame; the controller must define a parameter
            /// with this name.
            /// </summary>
            public const string c_propertyAbandoned = "Abandoned";

            [SerializeField]
            private Animator            m_abandonedAnimation;

            [SerializeField]
            private AnimationCurve      m_intensityCurve;

            /// <summary>
            /// The playback speed range; the intensity curve's output maps onto it while the object
            /// is abandoned.
            /// </summary>
            [SerializeField]
            private float               m_minIntensity = 1.0f;

            [SerializeField]
            private float               m_maxIntensity = 5.0f;

            public Animator AbandonedAnimation { get { return this.m_abandonedAnimation; } }
            public AnimationCurve IntensityCurve { get { return this.m_intensityCurve; } }
            public float MinIntensity { get { return this.m_minIntensity; } }
            public float MaxIntensity { get { return this.m_maxIntensity; } }
        }

        #endregion
        #region Variables

        protected GameDesign.GDContraptionObjectiveObject m_objectiveObject;

        [SerializeField]
        protected UiImage m_stateIcon = null;

        [SerializeField]
        private AbandonedAnimProperties m_abandonedAnimProperties = new AbandonedAnimProperties();

        #endregion
        #region Properties

        public GameDesign.GDContraptionObjectiveObject ObjectiveObject
        {
            get
            {
                return this.m_objectiveObject;
            }
        }

        #endregion

        //---------------------------------------------------------------
        #region Overides

        //-----------------------------------------------------------------------
        public override void Awake()
        {
            base.Awake();
            if (this.m_stateIcon != null)
            {
                // The icon starts blank and hidden until _Update finds a sprite.
                this.m_stateIcon.sprite = null;
                this.m_stateIcon._SetActive(false);
            }
        }
        //-----------------------------------------------------------------------
        public override void _Update()
        {
            base._Update();

            // Inactive means no objective object by default, and then the icon is hidden.
            if (this.GetActive())
            {
                if (this.m_stateIcon != null)
                {
                    Sprite currentSprite = this.GetCurrentSprite();
                    // The sprite is reassigned only on change. A null sprite also hides the icon.
                    if (this.m_stateIcon.sprite != currentSprite)
                    {
                        this.m_stateIcon.sprite = currentSprite;
                        this.m_stateIcon._SetActive(currentSprite != null);
                    }

                    // The animator is driven only once it is initialised and only while the icon
                    // slot exists.
                    if(this.m_abandonedAnimProperties.AbandonedAnimation != null && this.m_abandonedAnimProperties.AbandonedAnimation.isInitialized)
                    {
                        // Outside the abandoned state, speed is reset to 1 and the bool cleared.
                        float intensity = 1.0f;
                        bool abandoned = false;

                        if (this.IsAbandonedAnimActive())
                        {
                            abandoned = true;
                            float minIntesity = this.m_abandonedAnimProperties.MinIntensity;
                            float maxIntensity = this.m_abandonedAnimProperties.MaxIntensity;
                            float intensityT = this.m_objectiveObject.AbandonedTween;
                            float intensityWeight = this.m_abandonedAnimProperties.IntensityCurve.Evaluate(intensityT);

                            // Lerps by the curve value. For example, with min 1, max 5 and a curve
                            // output of 0.5, the speed is 3.
                            intensity = minIntesity + intensityWeight * (maxIntensity - minIntesity);
                        }

                        this.m_abandonedAnimProperties.AbandonedAnimation.SetBool(AbandonedAnimProperties.c_propertyAbandoned, abandoned);
                        this.m_abandonedAnimProperties.AbandonedAnimation.speed = intensity;
                    }
                }
            }
            else
            {
                if (this.m_stateIcon != null)
                {
                    this.m_stateIcon._SetActive(false);
                }
            }
        }

        //-----------------------------------------------------------------------
        public virtual void SetObjectiveObject(GameDesign.GDContraptionObjectiveObject objectiveObject)
        {
            this.m_objectiveObject = objectiveObject;
        }

        //-----------------------------------------------------------------------
        public virtual void UpdateTeamColours(bool isFriendly)
        {
            //empty in the base class
        }

        //-----------------------------------------------------------------------
        protected virtual Sprite GetCurrentSprite()
        {
            return null;
        }

        //-----------------------------------------------------------------------
        protected virtual bool GetActive()
        {
            // Subclasses may override this rule, but _Update relies on it to guard
            // m_objectiveObject.
            return this.m_objectiveObject != null;
        }

        //-----------------------------------------------------------------------
        protected virtual bool IsAbandonedAnimActive()
        {
            // m_objectiveObject must be non-null. The base _Update only calls this while GetActive
            // is true.
            return this.m_objectiveObject.CurrentState == GameDesign.GDContraptionObjectiveObject.EState.eAbandoned;
        }
        #endregion
    }
}
