/*
 * Defines a state that can be applied to a game object. It stores flags, a network replication
 * mode, a type, a list of modifications, an array of override states, and action arrays for
 * activation, refresh, tick, physics tick, deactivation, pause and unpause. It also maps each
 * object status to whether the state pauses, is removed or unpauses. CreateInstance pairs the
 * definition with an owner in a GDStateInstance, and none of the shown fields refer to an owner.
 */
using UnityEngine;
using System;

namespace GameDesign
{
   [Engine.GameAsset(8, Category = "GameDesignState", PrefixWithType = true, RemovePrefix = "GD")]
   [Engine.DebugLogOptions(0x52BFF3, typeof(GDState), ShowLog = Engine.DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = true)]
   public class GDState : GDElement, IGDModificationActor
   {
      [Serializable]
      public class StatusBehaviours : Engine.EnumeratedValues<GDObjectStatus, EStatusBehaviour>
      {
         public StatusBehaviours()
         {
         }

         /// <summary>
         /// Gives the default behaviour for one enum index, which is cast straight to
         /// GDObjectStatus. Inactive, Teleporting and Replaced pause the state, Destroyed and
         /// Disabled remove it, and every other status unpauses it.
         /// </summary>
         protected override EStatusBehaviour CreateValue(int enumIndex)
         {
            GDObjectStatus status = (GDObjectStatus)enumIndex;
            switch (status)
            {
               case GDObjectStatus.Inactive: return EStatusBehaviour.Pause;
               case GDObjectStatus.Destroyed: return EStatusBehaviour.Remove;
               case GDObjectStatus.Teleporting: return EStatusBehaviour.Pause;
               case GDObjectStatus.Replaced: return EStatusBehaviour.Pause;
               case GDObjectStatus.Disabled: return EStatusBehaviour.Remove;
            }
            return EStatusBehaviour.Unpause;
         }
      }

      public enum EStatusBehaviour
      {
         Unpause,
         Pause,
         Remove
      }	//EStatusBehaviour

      [SerializeField][Engine.EnumFlags]	private GDStateFlag m_flags;
      [SerializeField] private GDNetworkReplication m_networkMode;
      [SerializeField] private GDStateType m_type = GDStateType.Unspecified;
      /// <summary>
      /// These collections start empty rather than null, so their getters can be iterated on a new
      /// instance.
      /// </summary>
      [SerializeField] private GDModificationValueArray m_modifications = new GDModificationValueArray();
      [SerializeField] [Engine.ExtendedArrayColour(0x9BDDDB)] private GDStateArray m_overrides = new GDStateArray();
      [SerializeField] [Engine.ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onActivate = new GDActionArray();
      [SerializeField] [Engine.ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onRefresh = new GDActionArray();
      [SerializeField] [Engine.ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onTick = new GDActionArray();
      [SerializeField] private bool m_tickOnActivate = true;
      [SerializeField] [Engine.ExtendedArrayColour(0x9BDDDB)] private GDPhysicalActionArray m_onPhysicsTick = new GDPhysicalActionArray();
      [SerializeField] [Engine.ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onDeactivate = new GDActionArray();
      [SerializeField] private StatusBehaviours m_onObjectStatusChanges = new StatusBehaviours();    // The Object status to state behaviour mapping
      [SerializeField] [Engine.ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onPause = new GDActionArray();
      [SerializeField] [Engine.ExtendedArrayColour(0x9BDDDB)] private GDActionArray m_onUnpause = new GDActionArray();


      // Constructor -------------------------------------------------------------------------------------------------------
      public GDState()
      {
      }


      // Public properties -------------------------------------------------------------------------------------------------
      public GDStateType Type
      {
         get { return m_type; }
      } // Type

      public GDStateFlag Flags
      {
         get { return m_flags; }
      } // Flags

      public GDNetworkReplication NetworkMode
      {
         get { return m_networkMode; }
      } // NetworkMode

      public GDModificationValueArray Modifications
      {
         get { return m_modifications; }
      } // Modifications

      /// <summary>
      /// The getters for activation, tick and deactivation are named Activate, Tick and Deactivate,
      /// without the On prefix their fields use; OnRefresh, OnPhysicsTick, OnPause and OnUnpause
      /// keep the prefix.
      /// </summary>
      public GDActionArray Activate
      {
         get { return m_onActivate; }
      } // Activate

      public GDActionArray OnRefresh
      {
         get { return m_onRefresh; }
      } // OnRefresh

      public GDActionArray Tick
      {
         get { return m_onTick; }
      } // Tick

      public bool TickOnActivate
      {
         get { return m_tickOnActivate; }
      } // TickOnActivate

      public GDPhysicalActionArray OnPhysicsTick
      {
         get { return m_onPhysicsTick; }
      } // OnPhysicsTick

      public GDActionArray Deactivate
      {
         get { return m_onDeactivate; }
      } // Deactivate

      public GDStateArray Overrides
      {
         get { return m_overrides; }
      } // Overrides

      public StatusBehaviours OnObjectStatusChanges
      {
         get { return m_onObjectStatusChanges; }
      } // OnObjectStatusChanges

      public GDActionArray OnPause
      {
         get {return m_onPause;}
      } //  OnPause

      public GDActionArray OnUnpause
      {
         get {return m_onUnpause;}
      } // OnUnpause


      // Public methods ----------------------------------------------------------------------------------------------------
      public virtual GDStateInstance CreateInstance(GDObject owner)
      {
         // Virtual so a derived state can return its own instance type; this version creates a new
         // GDStateInstance on every call, pairing the definition with the owning object.
         return new GDStateInstance(this, owner);
      } // CreateInstance


      // IGDNamed implementation ---------------------------------------------------------------------------------------
      public string Name { get { return base.name; } }
      /// <summary>
      /// Fixed to "GDState" even for derived classes, while Name above comes from the base object's
      /// name.
      /// </summary>
      public string TypeName { get { return "GDState"; } }

      
      // GDElement implementation ------------------------------------------------------------
      public override void DebugDraw(ref GDContext context)
      {
         // Only the activate, tick and deactivate actions are drawn, after the base element.
         base.DebugDraw(ref context);
         m_onActivate.DebugDraw(ref context);
         m_onTick.DebugDraw(ref context);
         m_onDeactivate.DebugDraw(ref context);
      } // DebugDraw
   } // GDState
} // GameDesign
