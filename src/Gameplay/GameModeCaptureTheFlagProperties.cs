/*
 * Holds capture the flag settings: the state applied to a flag carrier, a respawn delay after a
 * score, and four action arrays that split returns and scores by whether the player's own flag or
 * the enemy's flag is involved. All fields are serialized and read through the properties grouped
 * at the end.
 */
using System;
using UnityEngine;

namespace Gameplay
{
    /// -------------------------------------------------------------------------------------------------
    [Serializable]
    public class GameModeCaptureTheFlagProperties : BattleModeProperties
    {
        /// ---------------------------------------------------------------------------------------------
        [Tooltip("The state that gets applied when carrying the flag")]
        [SerializeField] protected GameDesign.GDState   m_carryingFlagState;

        /// ---------------------------------------------------------------------------------------------
        [Tooltip("How long it takes the flag to respawn after a score event")]
        [SerializeField] protected float                m_respawnDuration = 5.0f;

        /// ---------------------------------------------------------------------------------------------
        [Tooltip("Actions on flag returned")]
        [SerializeField]    protected GameDesign.GDActionArray m_onFlagReturned = new GameDesign.GDActionArray( 0 );

        /// ---------------------------------------------------------------------------------------------
        [Tooltip("Actions on enemy flag returned")]
        [SerializeField]    protected GameDesign.GDActionArray m_onEnemyFlagReturned = new GameDesign.GDActionArray( 0 );

        /// ---------------------------------------------------------------------------------------------
        [Tooltip("Actions on flag scored")]
        [SerializeField]    protected GameDesign.GDActionArray m_onFlagScored = new GameDesign.GDActionArray( 0 );

        /// ---------------------------------------------------------------------------------------------
        [Tooltip("Actions on enemy flag scored")]
        [SerializeField]    protected GameDesign.GDActionArray m_onEnemyFlagScored = new GameDesign.GDActionArray( 0 );

        /// ---------------------------------------------------------------------------------------------
        public GameDesign.GDState   CarryingFlagState { get { return m_carryingFlagState; } }

        /// <summary>
        /// Reads 5.0 unless it is changed on the asset; this class does not reject zero or negative
        /// values.
        /// </summary>
        public float                RespawnDuration { get { return m_respawnDuration; } }

        /// <summary>
        /// The own-flag and enemy-flag arrays let the same event run different actions depending on
        /// which side's flag was involved. Code outside this class chooses which array to run.
        /// </summary>
        public GameDesign.GDActionArray   OnFlagReturned { get { return m_onFlagReturned; } }

        public GameDesign.GDActionArray   OnEnemyFlagReturned { get { return m_onEnemyFlagReturned; } }

        public GameDesign.GDActionArray   OnFlagScored { get { return m_onFlagScored; } }

        public GameDesign.GDActionArray   OnEnemyFlagScored { get { return m_onEnemyFlagScored; } }
    }
}
