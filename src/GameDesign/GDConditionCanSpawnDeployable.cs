/*
 * Reports whether a referenced spawn action could spawn its deployable in the current context, by
 * asking that action directly.
 */
using UnityEngine;


namespace GameDesign
{
    public class GDConditionCanSpawnDeployable : GDCondition
    {
        [SerializeField]
        private GDActionSpawnDeployable m_spawnAction;

        public override bool IsFulfilledInternal( ref GDContext context )
        {
            return ( m_spawnAction.CanSpawnDeployable( ref context, true ) );
        }
    }
}
