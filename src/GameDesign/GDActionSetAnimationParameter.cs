/*
 * Sets one animation parameter on every selected object, limited to the FX whose names are listed.
 * The names are hashed once after deserialization into m_nameHash. Execute then passes that set
 * and the parameter to SetAnimationParameter on each object.
 */
using Engine;
using System.Collections.Generic;
using UnityEngine;

namespace GameDesign
{
    public class GDActionSetAnimationParameter : GDAction
    {
        [SerializeField]
        [Tooltip("The object that holds the animation to edit")]
        GDObjectSelectorAny m_onObject;

        [ExtendedArrayColour(0xB5EB43)]
        [SerializeField]
        [Tooltip("The list of FX to set the animation parameters of. They must be GD Animation FX Components.")]
        StringArray m_FXList = new StringArray(1);
        /// <summary>
        /// Filled in OnAfterDeserialize from m_FXList. It has no SerializeField attribute, so it
        /// holds data only after deserialization has run.
        /// </summary>
        private HashSet<int> m_nameHash;

        [SerializeField]
        [Tooltip("The parameter and value to set")]
        GDAnimationParameter m_parameter = new GDAnimationParameter();

        //////////////////////////////////////////////////
        public override void Execute(ref GDContext context)
        {
            List<GDObject> objectsToPlayAnimationOn = context.SelectObjects(m_onObject);

            for (int i = 0; i < objectsToPlayAnimationOn.Count; i++)
            {
                objectsToPlayAnimationOn[i].SetAnimationParameter(m_nameHash, m_parameter);
            }
            context.ReleaseSelectedObjects(objectsToPlayAnimationOn);
        }

        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            // The set is rebuilt from scratch each time, so duplicate names in the list collapse
            // into a single hash.
            m_nameHash = new HashSet<int>();
            for (int i = 0; i < m_FXList.Length; i++)
            {
                int hash = HashUtils.HashString(m_FXList[i]);
                m_nameHash.Add(hash);
            }
        }

        //pre-serializer that is going to be called by the unity serializer
        public override void OnBeforeSerialize()
        {
            base.OnBeforeSerialize();
        }
    }
}
