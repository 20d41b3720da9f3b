/*
 * Adds to the shared game mode settings one action array, exposed as VehicleDestroyed, for
 * designers to fill with actions tied to a vehicle being destroyed.
 */
using System;
using UnityEngine;

namespace Gameplay
{
    /// -------------------------------------------------------------------------------------------------
    [Serializable]
    public class GameModeBountyProperties : GameModeProperties
    {
        /// ---------------------------------------------------------------------------------------------
        [SerializeField]
        private GameDesign.GDActionArray    m_onVehicleDestroyed = new GameDesign.GDActionArray( 1 );
        public GameDesign.GDActionArray     VehicleDestroyed { get { return m_onVehicleDestroyed; } }
    }
}
