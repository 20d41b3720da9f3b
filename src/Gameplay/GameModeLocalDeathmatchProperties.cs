/*
 * Maps each of up to four local players to a pair of action arrays for when that player scores or
 * loses a point. GetPlayerActions turns an integer player index into the stored entry for that
 * player.
 */
using System;
using UnityEngine;

namespace Gameplay
{
    /// -------------------------------------------------------------------------------------------------
    [Serializable]
    public class GameModeLocalDeathmatchProperties : BattleModeProperties
    {
        public enum ELocalPlayerIndex
        {
            PlayerOne = 0,
            PlayerTwo,
            PlayerThree,
            PlayerFour,
        }
        [Serializable]
        public class PerPlayerActions
        {
            [SerializeField]
            private GameDesign.GDActionArray m_onPointScoredActions;
            [SerializeField]
            private GameDesign.GDActionArray m_onPointLostActions;

            public GameDesign.GDActionArray OnPointScoredActions { get { return m_onPointScoredActions; } }
            public GameDesign.GDActionArray OnPointLostActions { get { return m_onPointLostActions; } }
        }

        [Serializable]
        public class PlayerSpecificActions : Engine.EnumeratedProperties<ELocalPlayerIndex,PerPlayerActions>
        {
            /// <summary>
            /// Supplies null for every enum index instead of creating a new PerPlayerActions.
            /// </summary>
            protected override PerPlayerActions CreateInstance(int enumIndex)
            {
                return null;
            }
        }

        [SerializeField]
        private PlayerSpecificActions m_playerSpecificActions;

        /// <summary>
        /// Casting to ELocalPlayerIndex and back leaves the integer unchanged, so 2 reads the
        /// PlayerThree entry. The cast does not reject values outside 0 to 3.
        /// </summary>
        public PerPlayerActions GetPlayerActions( int playerIndex )
        {
            PerPlayerActions retVal = null;

            ELocalPlayerIndex playerEnum = (ELocalPlayerIndex)playerIndex;
            retVal = m_playerSpecificActions[( int )playerEnum];

            return retVal;
        }
    }
}
