/*
 * Declares the serialized settings for further game modes. Team deathmatch reuses the battle score
 * and time limit as they are, and territory adds an applied state, its timing phases and a points
 * table. The tutorial battle adds nothing of its own, and the tutorial race keeps its own
 * wrong-way thresholds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using GameDesign;

namespace Gameplay {

[Serializable]
public class GameModeTeamDeathmatchProperties : BattleModeProperties
{
}

// Territory Object
[Serializable]
public class GameModeTerritoryProperties : BattleModeProperties 
{
	[TooltipAttribute("The state that gets applied while in a territory")]
	[SerializeField]
	protected GDState m_inTerritoryState = null;			        // Vehicle power-up or power-down for being in the territory (zone + flare + checkpoints)
	
	[TooltipAttribute("How long to wait before spawning the bomb for the first time")]
	[SerializeField]
	protected float m_initialSpawnDelay = 0.0f;

	[SerializeField]
	[TooltipAttribute("How long the territory is in standby (flare but no zone) before becoming active")]
	protected float m_activatingDuration = 0.0f;

	[TooltipAttribute("How long the territory remains active before switching to another territory")]
	[SerializeField]
	protected float m_activeDuration = 0.0f;

	[SerializeField]
	[TooltipAttribute("How long the territory must be uncontested before the controlling team gets awarded points")]
	protected float m_scoreDuration = 0.0f;

	/// <summary>
	/// This field has no initialiser, so a newly constructed instance holds null until Unity's
	/// serializer fills it. PointsIncrements returns this same list, so edits made through it
	/// change the asset's data.
	/// </summary>
	[TooltipAttribute("How points get awarded per team member in the score zone")]
	[SerializeField]
	protected List<int> m_scorePerTeamMember;

	public GDState InTerritoryState
	{
		get
		{
			return m_inTerritoryState;
		}
	}

	public float InitialSpawnDelay
	{
		get
		{
			return m_initialSpawnDelay;
		}
	}

	public float ActivatingDuration
	{
		get
		{
			return m_activatingDuration;
		}
	}

	public float ActiveDuration
	{
		get
		{
			return m_activeDuration;
		}
	}

	public float ScoreDuration
	{
		get
		{
			return m_scoreDuration;
		}
	}

	public List<int> PointsIncrements
	{
		get
		{
			return m_scorePerTeamMember;
		}
	}
}

[Serializable]
public class GameModeTutorialBattleProperties : GameModeProperties
{
}

/// <summary>
/// Repeats the race wrong-way thresholds with the same defaults of 30 and 100 instead of deriving
/// from GameModeRaceProperties, so the two sets are tuned separately.
/// </summary>
[Serializable]
public class GameModeTutorialRaceProperties : GameModeProperties
{
    [SerializeField]
    float m_wrongWayWarningProgressThreshold = 30.0f;
    [SerializeField]
    float m_wrongWayResetProgressThreshold = 100.0f;

    public float WrongWayWarningProgressThreshold
    {
        get
        {
            return m_wrongWayWarningProgressThreshold;
        }
    }

    public float WrongWayResetProgressThreshold
    {
        get
        {
            return m_wrongWayResetProgressThreshold;
        }
    }
}

}
