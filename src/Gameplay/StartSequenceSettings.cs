/*
 * Start-sequence choices: intro or game camera, on-screen element visibility, and the lights stage
 * from Hidden through ReadyUp, three lights and Go.
 */
using Engine;

namespace Gameplay
{
    public enum EStartSequenceIntroCamera
    {
        IntroCamera = 0,
        GameCamera,
    }

    public enum EStartSequenceOsdElement
    {
        Hidden = 0,
        Visible = 1,
    }

    public enum EStartSequenceLights
    {
        Hidden = 0,
        ReadyUp,
        Light1,
        Light2,
        Light3,
        Go,
    }
}
