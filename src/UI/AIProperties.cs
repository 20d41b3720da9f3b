/*
 * Configuration asset for AI players, marked by its GameAsset attribute to load at startup. It
 * holds a title unlock ID, gameplay tuning and a serialized array of AI entries, each with a name
 * and an avatar sprite. The entries, their fields and the unlock ID have getters only, so they
 * come solely from serialized data. Gameplay is a public field and can be replaced from code.
 */
using System;
using UnityEngine;
using Engine;
using GameDesign;

namespace UI
{
    [GameAsset(0, FriendlyName = "AI Properties", LoadAtStartup = true)]
    public class AIProperties : ScriptableObject
    {
        //============================================================================

        public AIProperties()
        {
        }


        //==================================================================================
        // Title

        public string TitleUnlockID
        {
            get { return m_titleUnlockID; }
        }

        //==================================================================================
        // Gameplay

        [SerializeField] public AiGameplay Gameplay = new AiGameplay();



        //==================================================================================

        public AiDataArray AiDataArray
        {
            get { return m_aiDataArray; }
        }

        //==================================================================================
        // Member variables
        //==================================================================================

        [SerializeField] private string m_titleUnlockID;
        /// <summary>
        /// Starts as an empty array of size 0, so a fresh asset exposes an empty array rather than
        /// null.
        /// </summary>
        [SerializeField] private AiDataArray m_aiDataArray = new AiDataArray(0);


    } //class AIProperties


    [Serializable]
    public class AiDataArray : Engine.ExtendedArray<AiData>
    {
        public AiDataArray(int size)
            : base(size)
        { }
    }

    [Serializable]
    public class AiData
    {
        public string Name
        {
            get { return m_name; }
        }

        public Sprite Avatar
        {
            get { return m_avatar; }
        }

        [SerializeField] private string m_name;
        [SerializeField] private Sprite m_avatar = null;
    }

    [Serializable]
    public class AiGameplay
    {
        /// <summary>
        /// Defaults are built from the pair 0.5f and 1.0f, which serialized data can override.
        /// </summary>
        [SerializeField] public GDRandomFloat DelayBeforeNerfUsage = new GDRandomFloat(0.5f, 1.0f);
    }

} //namespace UI
