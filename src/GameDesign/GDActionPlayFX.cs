/*
 * Plays named FX on each selected object, identifying them by string hashes rather than by names.
 * The hash set is built from m_FXList in OnAfterDeserialize, so Execute and IsFXPlaying use the
 * set from the last deserialization, and list edits take effect only after the next one. Both
 * methods pair SelectObjects with ReleaseSelectedObjects.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;

namespace GameDesign
{
    /// <summary>
    /// Plays one or more FX (each with names as defined in the 'GDFX' Unity component). The object
    /// and its children will be searched for the components.
    /// </summary>
    public class GDActionPlayFX : GDAction
    {
        [Tooltip("The object to play the FX on")]
        [SerializeField]
        private GDObjectSelectorAny m_onObject;

        /// <summary>
        /// Null until OnAfterDeserialize runs; it then holds one hash per FX name, and duplicate
        /// names collapse into one entry.
        /// </summary>
        private HashSet<int> m_nameHash = null;

        [ExtendedArrayColour(0xB5EB43)]
        [Tooltip("The list of FX to play, as per their names in their respective GDFX components.")]
        [SerializeField]
        private StringArray m_FXList = new StringArray(1);
        [SerializeField]
        [Tooltip("The scale to be applied to the FX's object.")]
        private float m_scale = 1.0f;

        public StringArray FXList
        {
            get { return m_FXList;}
        }

        public override void Execute(ref GDContext context)
        {
            var objects = context.SelectObjects(m_onObject);
            
            // A scale of exactly 1 takes the overload without a scale argument.
            if(m_scale != 1.0f )
            {
                for(int i =0; i < objects.Count; ++i)
                { 
                    objects[i].PlayFX(m_nameHash, m_scale);
                }
            }
            else
            {
                for (int i = 0; i < objects.Count; ++i)
                {
                    objects[i].PlayFX(m_nameHash);
                }
            }

            context.ReleaseSelectedObjects(objects);
        }

        public bool IsFXPlaying(ref GDContext context)
        {
            bool returnValue = false;
            var objects = context.SelectObjects(m_onObject);
            for (int i = 0; i < objects.Count; ++i)
            {
                // Results are OR-combined, so this is true if any selected object is playing any
                // of the listed FX, and false for an empty selection.
                returnValue |= objects[i].IsFXPlaying(m_nameHash);
            }
            context.ReleaseSelectedObjects(objects);
            return returnValue;
        }

        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();

            // A new set is built on each deserialization, so hashes from an earlier list are
            // dropped.
            m_nameHash = new HashSet<int>();
            for (int i = 0; i < m_FXList.Length; ++i)
            {
                int hash = HashUtils.HashString(m_FXList[i]);
                m_nameHash.Add(hash);
            }
        }

        public override void OnBeforeSerialize()
        {
            base.OnBeforeSerialize();
        }
    }
}
