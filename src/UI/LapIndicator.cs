/*
 * Shows the local lead entrant's lap as current/total, or only the current lap when there is no
 * lap limit, and rebuilds the text only when the lap number changes. Initialise must run first to
 * read the limit and reset the cached lap. _Update then polls the vehicle's progress component
 * each frame while the level is playing.
 */
using System.Text;
using Engine;
using Engine.UI;
using Gameplay;
using GameDesign;


namespace UI
{
    public class LapIndicator : UiControl
    {
        private const int c_lapTextCapacity = 64;

        [ShowInUiEditor]
        public UiText m_lapText = null;


        private int                     m_totalLapCount         = 0;
        /// <summary>
        /// -1 marks that no lap has been shown yet, so the first lap read differs from it and gets
        /// written.
        /// </summary>
        private int                     m_currentLapIndex       = -1;

        private StringBuilder           m_lapTextBuilder        = new System.Text.StringBuilder(c_lapTextCapacity);



        public override void Awake()
        {
            base.Awake();
        }


        public void Initialise()
        {
            LevelLoadingContext context = LevelLoadingContext.Instance();
            m_totalLapCount = context.LapLimit;

            m_currentLapIndex = -1;
        }


        public override void _Update()
        {
            base._Update();

            if (m_lapText != null)
            {
                LevelFlow levelFlow = LevelFlow.Instance();
                if (levelFlow != null)
                {
                    ELevelFlowState levelState = levelFlow.CurrentState;
                    // Only updated from Playing up to just before Finishing, so the final lap text
                    // stays on screen afterwards.
                    if (levelState >= ELevelFlowState.Playing && levelState < ELevelFlowState.Finishing)
                    {
                        // Starts from the cached value, so with no valid vehicle or progress
                        // component the text is left unchanged.
                        int currentLapIndex = m_currentLapIndex;

                        GDEntrantObject entrant = Gameplay.EntrantSystem.Instance().LocalLeadEntrant;

                        GDVehicleObject vehicle = entrant != null ? entrant.Vehicle : null;
                        if (vehicle != null && vehicle.IsValid == true)
                        {
                            GDProgressComponent progressComponent = vehicle.GetGameplayComponent<GDProgressComponent>();
                            if (progressComponent != null)
                            {
                                currentLapIndex = progressComponent.Lap;
                            }
                        }

                        if (m_currentLapIndex != currentLapIndex)
                        {
                            m_currentLapIndex = currentLapIndex;

                            m_lapTextBuilder.Length = 0;
                            // A limit of zero or less prints the bare lap number.
                            if (m_totalLapCount <= 0)
                            {
                                m_lapTextBuilder.Concat(currentLapIndex);
                            }
                            else
                            {
                                // Laps past the limit are clamped for display: lap 4 with a limit
                                // of 3 shows 3/3, while lap 2 shows 2/3.
                                currentLapIndex = System.Math.Min(currentLapIndex, m_totalLapCount);

                                m_lapTextBuilder.AppendFormatNoAlloc("{0}/{1}", currentLapIndex, m_totalLapCount);
                            }

                            m_lapText.text = m_lapTextBuilder.ToString();
                        }
                    }
                }
            }
        }
    }
}
