/*
 * Shows the local lead entrant's race position as a one-based number, plus a suffix given as a
 * localisation key. The progress component of that entrant's vehicle is looked up on open and
 * again on each update while it is missing; both cached values are cleared on close. _Update
 * rewrites the texts only when the position changes. After the first value, changes are taken only
 * while the level flow is in the Playing state.
 */
using System.Text;
using GameDesign;
using Gameplay;
using UnityEngine;
using Engine.UI;
using Engine;

namespace UI
{
    public class PositionIndicator : UiControl
    {
        private const int c_textCapacity = 32;

        [ShowInUiEditor] public UiText m_positionText = null;
        [ShowInUiEditor] public UiText m_suffixText = null;
        
        private GDProgressComponent m_cachedProgressComponent = null;

        private StringBuilder m_textBuilder = new StringBuilder(c_textCapacity);// max 2 chars for the position format, eg. 99
        private StringBuilder m_suffixBuilder = new StringBuilder(c_textCapacity);// max 2 chars for the position format, eg. 99

        /// <summary>
        /// -1 means no position has been taken yet, so the next _Update writes whatever value it
        /// reads.
        /// </summary>
        private int m_cachedRacingPosition = -1;


        public override void Awake()
        {
            base.Awake();
        }

        public override void _Open()
        {
            base._Open();

            m_cachedRacingPosition = -1;
            InitialsieProgressComponent();

            // Until a real value arrives, open shows "1" and the suffix key lng_hud_pos1_suffix.
            var displayPosition = 1;
            if(m_positionText != null)
            {
                m_textBuilder.Length = 0;
                m_textBuilder.Concat(displayPosition);
                m_positionText.text = m_textBuilder.ToString();
            }

            if(m_suffixText != null)
            {
                m_suffixBuilder.Length = 0;
                m_suffixBuilder.AppendFormatNoAlloc("lng_hud_pos{0}_suffix", displayPosition);
                m_suffixText.text = m_suffixBuilder.ToString();
            }
        }

        public override void _Close()
        {
            base._Close();

            m_cachedRacingPosition = -1;
            // Dropping the component makes the next open or update look it up again.
            m_cachedProgressComponent = null;
        }

        public override void _Update()
        {
            base._Update();
            if(m_cachedProgressComponent == null)
            {
                InitialsieProgressComponent();
            }

            // Stays -1 when no progress component was found.
            var racingPosition = -1;
            if(m_cachedProgressComponent != null)
            {
                racingPosition = m_cachedProgressComponent.RacingPosition;
            }

            // if the last value was -1, this is the first iteration, OR, it's more than 0 but we're not in the playing state therefore don't worry
            var needsUpdate = false;
            // Example: with the cache at -1, RacingPosition 2 updates in any state, giving "3" and
            // the key lng_hud_pos3_suffix. With the cache at 2 and the flow not Playing, a new
            // value 1 is ignored. With no component and the cache at -1, nothing changes.
            if (m_cachedRacingPosition != racingPosition)
            {
                if (LevelFlow.Instance().CurrentState == ELevelFlowState.Playing || m_cachedRacingPosition == -1)
                {
                    needsUpdate = true;
                }
            }

            if(needsUpdate == true)
            {
                m_cachedRacingPosition = racingPosition;

                var displayPosition = racingPosition + 1;
                // The number is written only while a component exists; the suffix key is written
                // either way.
                if(m_positionText != null && m_cachedProgressComponent != null)
                {
                    m_textBuilder.Length = 0;
                    m_textBuilder.Concat(displayPosition);
                    m_positionText.text = m_textBuilder.ToString();
                }

                if(m_suffixText != null)
                {
                    m_suffixBuilder.Length = 0;
                    m_suffixBuilder.AppendFormatNoAlloc("lng_hud_pos{0}_suffix", displayPosition);
                    m_suffixText.text = m_suffixBuilder.ToString();
                }
            }
        }

        /// <summary>
        /// Leaves the cache untouched when there is no EntrantSystem. Sets it to null when there is
        /// no local lead entrant, or when its vehicle is missing or not valid.
        /// </summary>
        private void InitialsieProgressComponent()
        {
            var entrantSystem = EntrantSystem.Instance();
            if (entrantSystem != null)
            {
                // localise our hud elements to the player
                var localEntrant = entrantSystem.LocalLeadEntrant;
                var localVehicle = localEntrant != null ? localEntrant.Vehicle : null;

                m_cachedProgressComponent = (localVehicle != null && localVehicle.IsValid) ? localVehicle.GetGameplayComponent<GDProgressComponent>() : null;
            }
        }

    }// end of PositionIndicator
}// end of namespace
