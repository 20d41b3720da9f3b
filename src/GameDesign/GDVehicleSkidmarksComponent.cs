/*
 * Lays skidmarks for a vehicle's wheels through the skidmarks subsystem, with one mark ID per
 * wheel. Each late update, every active wheel looks up the skidmarks asset for the physic material
 * under it. When the asset changes, HandleSkidmarkChange ends or closes the current mark, and
 * UpdateSkidmarks then adds a section at the wheel's ground point and records it as the last valid
 * position. Modifications select an enabled mode: HideVehicle stops drawing and forgets last
 * positions, while ImmuneToSurfaces treats every wheel as on a null material. Resetting to a
 * transform ends all marks.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
    public class GDVehicleSkidmarksComponent : GDComponent
    {
        /// <summary>
        /// Compared with the vehicle asset's DrawSkidmarksWith setting by integer value, so the
        /// member order of both enums must match.
        /// </summary>
        public enum EDraw
        {
            FrontWheels = 0,
            RearWheels,
            AllWheels
        }

        /// <summary>
        /// In SoftDisabled, sections keep being added but each wheel's material is treated as null;
        /// in HardDisabled, the late update is skipped entirely.
        /// </summary>
        private enum EEnabledMode
        {
            Enabled = 0,
            SoftDisabled,
            HardDisabled
        }

        /// <summary>
        /// Per-wheel state, indexed like the simulation state's wheel array; because it is a
        /// struct, changes made to a local copy must be stored back into m_wheelSkidmarks.
        /// </summary>
        private struct WheelSkidmark
        {
            public bool Active;
            public int UID;
            public PhysicMaterial CurrentMaterial;
            public GDSurfaceSkidmarks CurrentSkidmarksAsset;
            public bool LastPositionValid;
            public Vector3 LastPosition;
            public Vector3 LastNormal;
            public bool WasOnGround;
        }

        GDSurfaceSubsystem m_surfaceSubsystem;
        GDSkidMarksSubsystem m_skidmarksSubsystem;
        VehicleSimulationState m_vehicleSimulationState;
        WheelSkidmark[] m_wheelSkidmarks;
        EEnabledMode m_enabledMode;
        GDVehicleObject m_vehicle;

        void UpdateEnabledState()
        {
            EEnabledMode next = EEnabledMode.Enabled;
            // HideVehicle outranks ImmuneToSurfaces; with neither enabled, the mode returns to
            // Enabled.
            if( m_self.Modifications.IsEnabled( GDModification.HideVehicle ) )
            {
                next = EEnabledMode.HardDisabled;
            }
            else if( m_self.Modifications.IsEnabled( GDModification.ImmuneToSurfaces ) )
            {
                next = EEnabledMode.SoftDisabled;
            }

            if( m_enabledMode != next )
            {
                // Only a change of mode acts. Entering HardDisabled ends each active mark with
                // true and forgets its last position. Entering SoftDisabled ends marks with false
                // and keeps the last position. Returning to Enabled only records the mode.
                if( next == EEnabledMode.HardDisabled )
                {
                    int numWheelSkidmarks = m_wheelSkidmarks.Length;
                    for( int i = 0; i < numWheelSkidmarks; ++i )
                    {
                        if( m_wheelSkidmarks[ i ].Active )
                        {
                            m_skidmarksSubsystem.EndSkidMark( m_wheelSkidmarks[ i ].UID, true );
                            m_wheelSkidmarks[ i ].LastPositionValid = false;
                        }
                    }
                }
                else if( next == EEnabledMode.SoftDisabled )
                {
                    int numWheelSkidmarks = m_wheelSkidmarks.Length;
                    for( int i = 0; i < numWheelSkidmarks; ++i )
                    {
                        if( m_wheelSkidmarks[ i ].Active )
                        {
                            m_skidmarksSubsystem.EndSkidMark( m_wheelSkidmarks[ i ].UID, false );
                        }
                    }
                }

                m_enabledMode = next;
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        public override int GetUpdateOrder()
        {
            // One step after the physics component's order, the same placement the surface
            // interactions component uses, since both read the simulation state's wheels.
            return GDVehiclePhysicsComponent.UpdateOrder + 1;
        }

        //--------------------------------------------------------------------------------------------------------------
        public override void InitialiseComponent( GDObject self )
        {
            base.InitialiseComponent( self );
            self.OnModificationEnabled += OnModificationEnabled;
            self.OnModificationDisabled += OnModificationDisabled;
            self.OnLateUpdateComponent += LateUpdateComponent;
            self.OnResetToTransform += OnResetToTransform;
            
            m_vehicle = m_self as GDVehicleObject;

            var physicsComponent = m_self.GetGameplayComponent<GDVehiclePhysicsComponent>();
            m_vehicleSimulationState = physicsComponent.VehicleSimulator.getSimulationState();

            int wheelCount = m_vehicleSimulationState.m_wheels.Length;
            // One skidmark slot per simulated wheel, each given its own ID by the subsystem in the
            // loop below.
            m_wheelSkidmarks = new WheelSkidmark[ wheelCount ];

            m_surfaceSubsystem = GDSurfaceSubsystem.Instance();
            m_skidmarksSubsystem = GDSkidMarksSubsystem.Instance();

            for( int i = 0; i < m_wheelSkidmarks.Length; ++i )
            {
                m_wheelSkidmarks[ i ].UID = GDSkidMarksSubsystem.GetUID();
            }

            GDVehicle asset = m_vehicle.VehicleAsset;
            // Wheels 0 and 1 draw for FrontWheels or AllWheels, and wheels 2 and 3 for RearWheels
            // or AllWheels. Any further slots stay inactive, and these indices need at least four
            // wheels.
            m_wheelSkidmarks[ 0 ].Active = ( int )( asset.DrawSkidmarksWith ) == ( int )( EDraw.FrontWheels ) ||
                                           ( int )( asset.DrawSkidmarksWith ) == ( int )( EDraw.AllWheels );
            m_wheelSkidmarks[ 1 ].Active = m_wheelSkidmarks[ 0 ].Active;
            m_wheelSkidmarks[ 2 ].Active = ( int )( asset.DrawSkidmarksWith ) == ( int )( EDraw.RearWheels ) ||
                                           ( int )( asset.DrawSkidmarksWith ) == ( int )( EDraw.AllWheels);
            m_wheelSkidmarks[ 3 ].Active = m_wheelSkidmarks[ 2 ].Active;
        }

        //--------------------------------------------------------------------------------------------------------------
        public void OnModificationEnabled( GDModification modification )
        {
            // Any modification change re-evaluates the mode, and UpdateEnabledState acts only when
            // the mode actually changes.
            UpdateEnabledState();
        }

        //--------------------------------------------------------------------------------------------------------------
        public void OnModificationDisabled( GDModification modification )
        {
            UpdateEnabledState();
        }

        //--------------------------------------------------------------------------------------------------------------
        public void LateUpdateComponent()
        {
            if( m_enabledMode != EEnabledMode.HardDisabled )
            {
                int numWheelSkidmarks = m_wheelSkidmarks.Length;
                for( int i = 0; i < numWheelSkidmarks; ++i )
                {
                    // Works on a copy so that HandleSkidmarkChange can edit it by ref; the copy is
                    // written back only when the material has changed.
                    WheelSkidmark skidmark = m_wheelSkidmarks[ i ];
                    if( skidmark.Active )
                    {
                        VehiclePhysicsWheel wheel = m_vehicleSimulationState.m_wheels[ i ];

                        // While SoftDisabled, the wheel is treated as on a null material, so the
                        // lookup below runs for null whenever the wheel was last on some other
                        // material.
                        PhysicMaterial material = ( m_enabledMode == EEnabledMode.SoftDisabled )
                                                ? null
                                                : wheel.SurfaceMaterial;
                        // The asset lookup runs only when the material under the wheel changes; if
                        // the new material maps to the same asset, the current mark simply
                        // continues.
                        if( material != m_wheelSkidmarks[ i ].CurrentMaterial )
                        {
                            GDSurfaceSkidmarks next = m_surfaceSubsystem.GetSurfaceSkidmarks( material );
                            GDSurfaceSkidmarks current = skidmark.CurrentSkidmarksAsset;

                            if( next != current )
                            {
                                HandleSkidmarkChange( ref skidmark, wheel, next );
                            }

                            skidmark.CurrentMaterial = material;
                            m_wheelSkidmarks[ i ] = skidmark;
                        }

                        // Runs every frame for each active wheel, after any write-back, because
                        // UpdateSkidmarks rereads the stored slot.
                        UpdateSkidmarks( wheel, skidmark.UID, i );
                    }
                }
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        public void OnResetToTransform( ref GenericTransform transform, ref GDContext context )
        {
            // We can't really sync things up properly if we don't know where the new transform is going to be until a
			// frame after it is supposed to render which means our "speed" information is out of date, so just end things.
            int numWheelSkidmarks = m_wheelSkidmarks.Length;
            for( int i = 0; i < numWheelSkidmarks; ++i )
            {
                if( m_wheelSkidmarks[ i ].Active )
                {
                    // Ends with true, as entering HardDisabled does, and invalidates the last
                    // position so it is not used until UpdateSkidmarks records a new ground point.
                    m_skidmarksSubsystem.EndSkidMark( m_wheelSkidmarks[ i ].UID, true );
                    m_wheelSkidmarks[ i ].LastPositionValid = false;
                }
            }
        }

        private void HandleSkidmarkChange( ref WheelSkidmark skidmark, VehiclePhysicsWheel wheel, GDSurfaceSkidmarks next)
        {
            // There are three cases. A new asset ends any current mark with false and becomes
            // current. A change to null closes the current mark through StartSkidMark and clears
            // the asset. A null-to-null change never gets here, because the caller checks next !=
            // current.
            GDSurfaceSkidmarks current = skidmark.CurrentSkidmarksAsset;
            if( next != null ) // Starting or changing to a skidmark
            {
                if( current != null ) // Change, force the current to stop at last point
                {
                    m_skidmarksSubsystem.EndSkidMark( skidmark.UID, false );
                }

                skidmark.CurrentSkidmarksAsset = next;
            }
            else if( current != null ) // No change, but need to kill the end of the current skidmark!
            {
                Vector3 dir = wheel.getGroundVel();
                // The direction is the normalised ground velocity, or the wheel's world forward
                // axis when the wheel is nearly still, since a near-zero vector cannot be
                // normalised.
                if( dir.sqrMagnitude >= Mathf.Epsilon )
                {
                    dir = Vector3.Normalize( dir );
                }
                else
                {
                    dir = wheel.m_worldTransform.MultiplyVector( Vector3.forward );
                }

				// Take the last position as the end of our skidmark, since our current position
				// is one physics frame too far ahead and that causes visible artifacts.
				if( skidmark.LastPositionValid )
				{
					m_skidmarksSubsystem.StartSkidMark(
                        skidmark.UID,
                        current.Duration,
                        current.StayDuration,
						skidmark.LastPosition,
						skidmark.LastNormal,
						dir,
						m_vehicle.VehicleAsset.SkidmarksWidth,
						0.1f, current.Material );
				}
				else
				{
					m_skidmarksSubsystem.StartSkidMark(
						skidmark.UID,
						current.Duration,
						current.StayDuration,
						wheel.getGroundPos(),
						wheel.getGroundNormal(),
						dir,
						m_vehicle.VehicleAsset.SkidmarksWidth,
						0.1f, current.Material );
				}

                skidmark.CurrentSkidmarksAsset = null;
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        private void UpdateSkidmarks( VehiclePhysicsWheel wheel, int UID, int i )
        {
            if( m_enabledMode == EEnabledMode.HardDisabled )
            {
                // When HardDisabled, no section is added and the last position is invalidated, so
                // HandleSkidmarkChange falls back to the wheel's current ground point.
                m_wheelSkidmarks[ i ].LastPositionValid = false;
                return;
            }

            Vector3 dir = wheel.getGroundVel();
            if( dir.sqrMagnitude < Mathf.Epsilon )
            {
                // A nearly still wheel uses the object's forward direction; unlike in
                // HandleSkidmarkChange, the velocity here is passed on without normalising.
                dir = m_self.CachedRotation * Vector3.forward;
            }
            
            WheelSkidmark skidmark = m_wheelSkidmarks[ i ];
            skidmark.LastPosition = wheel.getGroundPos();
            skidmark.LastNormal = wheel.getGroundNormal();
            skidmark.WasOnGround = wheel.m_onGround;
            skidmark.LastPositionValid = true;

            // The section is added even when the wheel is off the ground; WasOnGround passes that
            // state on to the subsystem.
            m_skidmarksSubsystem.AddSection( UID, skidmark.LastPosition, skidmark.LastNormal, dir, skidmark.WasOnGround );
            m_wheelSkidmarks[ i ] = skidmark;
        }
    }
}
