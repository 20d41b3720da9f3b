/*
 * Game modes, archetypes and playlist types, starting at 0 with Race, Racing and Random;
 * EGameArchetype keeps an Invalid member after Debug.
 */
using System;

namespace Gameplay
{
    public enum EGameMode
    {
        Race = 0,
        Elimination,
        TeamDeathmatch,
        KingOfTheHill,   
        CaptureTheFlag,
        Bounty,
        BombDelivery,
        Territory,
        Debug,
        LocalDeathmatch,
        TutorialRace,
        TutorialBattle
    }

    public enum EGameArchetype
    {
        Racing = 0,
        Battle,
        Debug,
        Invalid,
    } ;

    public enum EPlaylistType
    {
        Random = 0,
        Battle,
        Race,
        Elimination
    } ;
}
