/*
 * Audio flow states numbered 0 to 16 without gaps, with None placed last at 16.
 */
namespace Engine.Audio
{
    public enum FlowType : int
    {
        /// <summary>
        /// Boot, not None, is 0, so an uninitialized FlowType field reads as Boot unless None is
        /// assigned explicitly.
        /// </summary>
        Boot = 0,
        FrontEnd = 1,
        LoadingFrontEnd = 2,
        EventIntro = 3,
        EventInProgress = 4,
        EventPaused = 5,
        EventPlayerOut = 6,
        EventResults = 7,
        Loading = 8,
        PressStartScreen = 9,
        EventInterRound = 10,
        EventPlayerOutActive = 11,
        EventVehicleSelect = 12,
        EventPausedMuffled = 13,
        EventVehicleSelectPreRace = 14,
        EventIntroTutorial = 15,
        /// <summary>
        /// No flow: the state before the first flow starts.
        /// </summary>
        None = 16,
    }
}
