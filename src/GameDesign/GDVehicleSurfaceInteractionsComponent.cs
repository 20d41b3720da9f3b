/*
 * Each update compares the distinct materials under the wheels with those from the previous
 * update. Materials that were left get exits and new ones get enters, and all exits run before any
 * enter. Enter and exit also enable and disable the surface's modifications, using the surface
 * gameplay as their source. Every current material is ticked on a countdown of
 * GDConstants.TickInterval. The ImmuneToSurfaces modification empties the current set, which exits
 * every surface being touched.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;

namespace GameDesign
{
	// Tracks the physic materials under the wheels and runs the linked surface gameplay: Enter, Exit and Tick
    // triggers, plus the modifications the surface applies while it is touched.
    public class GDVehicleSurfaceInteractionsComponent : GDComponent
    {
        /// <summary>
        /// Fetched in OnBecomeValid, so an update that reaches enter, exit or tick needs the
        /// component to have become valid first.
        /// </summary>
        GDSurfaceSubsystem m_surfaceSubsystem;
        VehicleSimulationState m_vehicleSimulationState;

        /// <summary>
        /// Three reused sets: previous holds the last update's materials, current holds this
        /// update's, and new holds those in current but not in previous.
        /// </summary>
        HashSet<PhysicMaterial> m_previousSurfaceMaterials;
        HashSet<PhysicMaterial> m_currentSurfaceMaterials;
        HashSet<PhysicMaterial> m_newSurfaceMaterials;

		/// <summary>
		/// Starts at zero, so the first update ticks immediately.
		/// </summary>
		float m_tickCountdownTimer;

        //--------------------------------------------------------------------------------------------------------------
        public override int GetUpdateOrder()
        {
            return GDVehiclePhysicsComponent.UpdateOrder + 1;
        }

        //--------------------------------------------------------------------------------------------------------------
        public override void InitialiseComponent( GDObject self )
        {
            base.InitialiseComponent( self );
            self.OnUpdateComponent += UpdateComponent;
        
            var physicsComponent = m_self.GetGameplayComponent<GDVehiclePhysicsComponent>();
            m_vehicleSimulationState = physicsComponent.VehicleSimulator.getSimulationState();

            m_previousSurfaceMaterials = new HashSet<PhysicMaterial>();
            m_currentSurfaceMaterials = new HashSet<PhysicMaterial>();
            m_newSurfaceMaterials = new HashSet<PhysicMaterial>();
        }

        //--------------------------------------------------------------------------------------------------------------
        public override void OnBecomeValid()
        {
            base.OnBecomeValid();
            m_surfaceSubsystem = GDSurfaceSubsystem.Instance();
        }

        //--------------------------------------------------------------------------------------------------------------
        public void UpdateComponent()
        {
            m_currentSurfaceMaterials.Clear();
            m_newSurfaceMaterials.Clear();

            // With immunity, the current set stays empty, so every previous material exits now and
            // enters again once immunity ends while a wheel still touches it.
            bool ignoreSurfaces = m_self.Modifications.IsEnabled( GDModification.ImmuneToSurfaces );
            if( !ignoreSurfaces )
            {
                int numWheels = m_vehicleSimulationState.m_wheels.Length;
                for( int i = 0; i < numWheels; ++i )
                {
                    PhysicMaterial material = m_vehicleSimulationState.m_wheels[ i ].SurfaceMaterial;
                    // Null materials are skipped, and a material under several wheels is counted
                    // once, so each surface fires once however many wheels touch it.
                    if( material != null && !m_currentSurfaceMaterials.Contains( material ) )
                    {
                        m_currentSurfaceMaterials.Add( material );
                        if( !m_previousSurfaceMaterials.Contains( material ) )
                        {
                            // There's now surface interaction on enter!
                            m_newSurfaceMaterials.Add( material );
                        }
                    }
                }
            }

            var materialEnumerator = m_previousSurfaceMaterials.GetEnumerator();
            while( materialEnumerator.MoveNext() )
            {
                PhysicMaterial material = materialEnumerator.Current;
                if( !m_currentSurfaceMaterials.Contains( material ) )
                {
                    // Exits run before enters, so leaving one surface and entering another in the
                    // same update processes the leave first.
                    ExitMaterial( material );
                }
            }

            materialEnumerator = m_newSurfaceMaterials.GetEnumerator();
            while( materialEnumerator.MoveNext() )
            {
                EnterMaterial( materialEnumerator.Current );
            }

            // Previous is rebuilt as a copy of current, ready for the next update's comparison.
            m_previousSurfaceMaterials.Clear();
            materialEnumerator = m_currentSurfaceMaterials.GetEnumerator();
            while( materialEnumerator.MoveNext() )
            {
                m_previousSurfaceMaterials.Add( materialEnumerator.Current );
            }

            // Example: with an interval of 0.5 and frames of 0.25, ticks land on frames 1 and 4,
            // because the timer reads 0.5, 0.25 and 0 before ticking again. The spacing is
            // therefore the interval plus one frame.
            if( m_tickCountdownTimer <= 0 )
            {
	            m_tickCountdownTimer = GDConstants.TickInterval;

	            materialEnumerator = m_currentSurfaceMaterials.GetEnumerator();
	            while( materialEnumerator.MoveNext() )
	            {
		            TickMaterial( materialEnumerator.Current );
	            }
            }
            else
            {
	            m_tickCountdownTimer -= Time.deltaTime;
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        private void EnterMaterial( PhysicMaterial material )
        {
            GDSurfaceGameplay surfaceGameplay = m_surfaceSubsystem.GetSurfaceGameplay( material );
            if( surfaceGameplay != null )
            {
                if( m_self.Modifications != null )
                {
                    int numSurfaceMods = surfaceGameplay.Modifications.Length;
                    for( int m = 0; m < numSurfaceMods; ++m )
                    {
                        GDModificationValue modValue = surfaceGameplay.Modifications[ m ];
                        // Each modification is enabled with its value and with the surface
                        // gameplay as its source; ExitMaterial disables the same list using that
                        // same source.
                        m_self.Modifications.EnableModification( modValue.Modification, modValue.Value, surfaceGameplay, false );
                    }
                }

                GDContext context = m_self.Context;
                // The vehicle is both the aggressor and the current object for the surface's
                // actions.
                context.CurrentAggressor = m_self;
                context.CurrentObject = m_self;
                surfaceGameplay.OnEnter.Execute( ref context );
            }
        }
        
        //--------------------------------------------------------------------------------------------------------------
        private void ExitMaterial( PhysicMaterial material )
        {
            GDSurfaceGameplay surfaceGameplay = m_surfaceSubsystem.GetSurfaceGameplay( material );
            if( surfaceGameplay != null )
            {
                if( m_self.Modifications != null )
                {
                    int numSurfaceMods = surfaceGameplay.Modifications.Length;
                    for( int m = 0; m < numSurfaceMods; ++m )
                    {
                        GDModificationValue modValue = surfaceGameplay.Modifications[ m ];
                        m_self.Modifications.DisableModification( modValue.Modification, surfaceGameplay );
                    }
                }

                GDContext context = m_self.Context;
                context.CurrentAggressor = m_self;
                context.CurrentObject = m_self;
                surfaceGameplay.OnExit.Execute( ref context );
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        private void TickMaterial( PhysicMaterial material )
        {
            // A tick only runs the OnTick actions; the modifications stay as they were set on
            // enter.
            GDSurfaceGameplay surfaceGameplay = m_surfaceSubsystem.GetSurfaceGameplay( material );
            if( surfaceGameplay != null )
            {
                GDContext context = m_self.Context;
                context.CurrentAggressor = m_self;
                context.CurrentObject = m_self;
                surfaceGameplay.OnTick.Execute( ref context );
            }
        }
    }
}
