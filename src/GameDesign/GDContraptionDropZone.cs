/*
 * Team-tagged drop zone trigger. When a vehicle or an objective bomb enters or leaves, it forwards
 * an EnteredDropZone or ExitedDropZone custom event, to the vehicle's entrant player flow or to
 * the bomb itself. While valid it registers with the level flow if that flow is a bomb-delivery
 * flow. It also caches its box or sphere collider to answer ApproximateRadius.
 */
using UnityEngine;
using Gameplay;

namespace GameDesign
{
    // ------------------------------------------------------------------
    public class GDContraptionDropZone : GDContraptionObject
    {
        // ------------------------------------------------------------------

        //
        // Parameters
        //
        [SerializeField]
        protected TeamManager.TeamID m_teamId;


        // ------------------------------------------------------------------

        // internal
        private BoxCollider m_boxCollider;
        /// <summary>
        /// Cached in OnBecomeValid and cleared in OnBecomeInvalid, like the box collider.
        /// </summary>
        private SphereCollider m_sphereCollider;


        // ------------------------------------------------------------------

        // accessors
        public TeamManager.TeamID TeamId
        {
            get
            {
                return m_teamId;
            }
        }

        public float ApproximateRadius
        {
            get
            {
                // A box wins over a sphere and gives the mean of its half x and half z sizes: a 4
                // by 6 box gives (4 + 6) * 0.25 = 2.5. Collider sizes are used as set, without the
                // transform's scale, and the result is 0 while no collider is cached.
                if (m_boxCollider != null)
                {
                    return (m_boxCollider.size.x + m_boxCollider.size.z) * 0.25f;
                }
                else if (m_sphereCollider != null)
                {
                    return m_sphereCollider.radius;
                }
                else
                {
                    return 0.0f;
                }
            }
        }


        // ------------------------------------------------------------------

        //
        // Overridden GDObject Methods
        //


        public override GDObjectCategory GetObjectCategory() 
        { 
            return GDObjectCategory.GameModeFeature; 
        }

        public override void OnObjectTriggerEnter(GDObject obj)
        {
            base.OnObjectTriggerEnter(obj);

            // A vehicle is checked first; any other kind of object only gets the base handling.
            if (obj is GDVehicleObject)
            {
                // Context is read into a local because a property cannot be passed by ref.
                GDContext newContext = this.Context;
                GDVehicleObject vehicleObj = obj as GDVehicleObject;

                vehicleObj.Entrant.PlayerFlow.OnCustomEventTriggered(GDActionCustomEvent.ECustomEvent.EnteredDropZone, ref newContext);      
            }
            else if (obj is GDContraptionObjectiveBomb)
            {
                GDContext newContext = this.Context;
                GDContraptionObjectiveBomb bombObj = obj as GDContraptionObjectiveBomb;

                bombObj.NotifyCustomEventTriggered(GDActionCustomEvent.ECustomEvent.EnteredDropZone,  ref newContext);
            }
        }

        /// <summary>
        /// Mirrors OnObjectTriggerEnter with the Exited event.
        /// </summary>
        public override void OnObjectTriggerExit(GDObject obj)
        {
            base.OnObjectTriggerExit(obj);

            if (obj is GDVehicleObject)
            {
                GDContext newContext = this.Context;
                GDVehicleObject vehicleObj = obj as GDVehicleObject;

                vehicleObj.Entrant.PlayerFlow.OnCustomEventTriggered(GDActionCustomEvent.ECustomEvent.ExitedDropZone, ref newContext);
            }
            else if (obj is GDContraptionObjectiveBomb)
            {
                GDContext newContext = this.Context;
                GDContraptionObjectiveBomb bombObj = obj as GDContraptionObjectiveBomb;

                bombObj.NotifyCustomEventTriggered(GDActionCustomEvent.ECustomEvent.ExitedDropZone, ref newContext);
            }
        }


        public override void OnBecomeValid()
        {
            base.OnBecomeValid();
            // Registers only while the current level flow is a bomb-delivery flow; the colliders
            // are cached after that.
            LevelFlow levelFlow = LevelFlowSystem.Instance().LevelFlow;

            if (levelFlow is LevelFlowBombDelivery)
            {
                LevelFlowBombDelivery flow = (LevelFlowBombDelivery)levelFlow;
                flow.RegisterContraptionDropZone(this);
            }

            m_boxCollider = GetComponent<BoxCollider>();
            m_sphereCollider = GetComponent<SphereCollider>();
        }


        public override void OnBecomeInvalid()
        {
            // Clearing the caches first makes ApproximateRadius return 0; base teardown runs last,
            // the reverse of OnBecomeValid.
            m_boxCollider = null;
            m_sphereCollider = null;
            LevelFlow levelFlow = LevelFlow.Instance();

            if (levelFlow is LevelFlowBombDelivery)
            {
                LevelFlowBombDelivery flow = (LevelFlowBombDelivery)levelFlow;
                flow.UnregisterContraptionDropZone(this);
            }

            base.OnBecomeInvalid();
        }


        protected override GDEntrantObject GetNetworkOwnerEntrant()
        {
            return null; // i.e. not possessed
        }
    }
}
