/*
 * Kinds of lobby; Debug is 0 and so the default.
 */
using GameDesign;

namespace Gameplay
{
    public enum ELobbyType
    {
        Debug,
        Quick,
        Ranked,
        Event,
        Local,
        Tutorial
    }
}
