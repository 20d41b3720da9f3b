/*
 * Marker attribute that adds nothing to ElementNameOnlyAttribute and inherits its behaviour.
 */
using UnityEngine;

namespace GameDesign
{
   public class StateNameOnlyAttribute : ElementNameOnlyAttribute
   {
      public StateNameOnlyAttribute() { }
   } // StateNameOnlyAttribute
} // GameDesign
