/*
 * Scales a vehicle's modification values by how far its race progress trails the vehicle in racing
 * position 0, but only while the vehicle's AI is not actively controlling it. Initialisation picks
 * race or elimination parameters from the game mode. In any other mode the parameters stay null,
 * the update handler is never subscribed and no modification is enabled. Activate and Deactivate
 * enable or release the same set of modifications with this component as owner, and the update
 * writes interpolated values for the catchup set through the object's modification component.
 */
using Player;
using Engine;
using System.Collections.Generic;
using UnityEngine;
using Gameplay;

namespace GameDesign
{
    public class GDVehicleCatchupComponent : GDComponent
    {
        private VehicleCatchupProperties.Parameters m_parameters;
        private Dictionary<GDModification, float> m_defaultModifications;
        private GDVehicleObject m_vehicle;

        private bool m_isActive = false;

        /// <summary>
        /// Places this component one step after GDModificationComponent.UpdateOrder.
        /// </summary>
        public override int GetUpdateOrder()
        {
            return GDModificationComponent.UpdateOrder + 1;
        }

        public override void InitialiseComponent(GDObject self)
        {
            base.InitialiseComponent(self);

            // UpdateComponent and GetDistanceToLeadPlayer read VehicleAI and Progress through this
            // cast, so the object is expected to be a GDVehicleObject.
            m_vehicle = m_self as GDVehicleObject;
            switch (LevelLoadingContext.Instance().GameMode)
            {
                case EGameMode.Race:
                    m_parameters = GameAssetSystem.GetAsset<VehicleCatchupProperties>().RaceParameters;
                    break;
                case EGameMode.Elimination:
                    m_parameters = GameAssetSystem.GetAsset<VehicleCatchupProperties>().EliminationParameters;
                    break;
            }

            if (m_parameters != null)
            {
                m_self.OnUpdateComponent += UpdateComponent;

                // Dictionary.Add throws on a repeated key, so each modification may appear only
                // once in DefaultModifications.
                m_defaultModifications = new Dictionary<GDModification, float>();
                for (int i = 0, count = m_parameters.DefaultModifications.Length; i < count; i++)
                {
                    GDModificationValue modVal = m_parameters.DefaultModifications[i];
                    m_defaultModifications.Add(modVal.Modification, modVal.Value);
                }

                // The component starts active, and the first update switches it off if the AI is
                // actively controlling the vehicle.
                Activate();
            }
        }

        public void UpdateComponent()
        {
            // Activation follows the AI control state on every update, and Activate or Deactivate
            // run only when that state changes.
            bool isActive = !m_vehicle.VehicleAI.IsBeingActivelyControlled;
            if (m_isActive != isActive)
            {
                if (isActive)
                {
                    Activate();
                }
                else
                {
                    Deactivate();
                }
            }

            if (m_isActive)
            {
                float distanceToLead = GetDistanceToLeadPlayer();

                // Normalises the gap into 0..1. With StartCatchupDistance 50 and
                // MaxCatchupDistance 150, a gap of 100 gives 0.5. A gap of 30, or a negative gap
                // when this vehicle is ahead, gives 0, and a gap of 200 gives 1.
                float catchupLerp = (distanceToLead - m_parameters.StartCatchupDistance) / (m_parameters.MaxCatchupDistance - m_parameters.StartCatchupDistance);
                catchupLerp = Mathf.Clamp01(catchupLerp);

                GDModificationComponent modificationComponent = m_self.Modifications;
                for (int i = 0, count = m_parameters.CatchupModificationsValues.Length; i < count; i++)
                {
                    GDModificationValue modVal = m_parameters.CatchupModificationsValues[i];
                    float defaultValue;
                    // Catchup modifications without a configured default interpolate from the
                    // setup's global default instead.
                    if (!m_defaultModifications.TryGetValue(modVal.Modification, out defaultValue))
                    {
                        defaultValue = GDModificationSetup.GetDefaultValue(modVal.Modification);
                    }
                    // For example, a default of 1.0, a catchup value of 1.5 and a lerp of 0.5
                    // write 1.25.
                    float newVal = Mathf.Lerp(defaultValue, modVal.Value, catchupLerp);
                    modificationComponent.SetModificationValue(modVal.Modification, newVal, this);
                }
            }
        }

        /// <summary>
        /// Returns the lead vehicle's progress minus this vehicle's, taken from the first valid
        /// vehicle in racing position 0. It returns 0 when no such vehicle is found or when this
        /// vehicle is the leader.
        /// </summary>
        private float GetDistanceToLeadPlayer()
        {
            float progress = m_vehicle.Progress.Progress;
            float distanceToLead = 0.0f;
            VehicleSystem vehicleSystem = VehicleSystem.Instance();
            for (int i = 0, count = vehicleSystem.GetVehicleCount(); i < count; i++)
            {
                GDVehicleObject vehicle = vehicleSystem.GetVehicle(i);
                if (vehicle.IsValid && vehicle.Progress.RacingPosition == 0)
                {
                    distanceToLead = vehicle.Progress.Progress - progress;
                    break;
                }
            }
            return distanceToLead;
        }

        /// <summary>
        /// Defaults are enabled with their configured values. Catchup-only modifications are
        /// enabled without a value, and UpdateComponent sets them while active. Deactivate mirrors
        /// both loops so that exactly the same modifications are released.
        /// </summary>
        private void Activate()
        {
            m_isActive = true;
            GDModificationComponent modificationComponent = m_self.Modifications;
            int count = m_parameters.DefaultModifications.Length;
            for (int i = 0; i < count; i++)
            {
                GDModificationValue modVal = m_parameters.DefaultModifications[i];
                modificationComponent.EnableModification(modVal.Modification, modVal.Value, this, false);
            }
            count = m_parameters.CatchupModificationsValues.Length;
            for (int i = 0; i < count; i++)
            {
                GDModificationValue modVal = m_parameters.CatchupModificationsValues[i];
                if (!m_defaultModifications.ContainsKey(modVal.Modification))
                {
                    modificationComponent.EnableModification(modVal.Modification, this);
                }
            }
        }

        private void Deactivate()
        {
            m_isActive = false;
            GDModificationComponent modificationComponent = m_self.Modifications;
            int count = m_parameters.DefaultModifications.Length;
            for (int i = 0; i < count; i++)
            {
                GDModificationValue modVal = m_parameters.DefaultModifications[i];
                modificationComponent.DisableModification(modVal.Modification, this);
            }
            count = m_parameters.CatchupModificationsValues.Length;
            for (int i = 0; i < count; i++)
            {
                GDModificationValue modVal = m_parameters.CatchupModificationsValues[i];
                if (!m_defaultModifications.ContainsKey(modVal.Modification))
                {
                    modificationComponent.DisableModification(modVal.Modification, this);
                }
            }
        }
    }
}
