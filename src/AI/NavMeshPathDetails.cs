/*
 * Holds one public get/set flag, IsGoingViaContraption, which starts false.
 */
using UnityEngine;

namespace AI
{
    public class NavMeshPathDetails
    {
        public NavMeshPathDetails()
        {
        }

        public bool IsGoingViaContraption { get; set; }
    }
}
