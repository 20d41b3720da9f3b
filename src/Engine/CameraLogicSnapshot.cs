/*
 * Camera logic whose data is captured once at construction, from Default, a given struct, another
 * logic's Data or the director's current state. No Update of its own moves it afterwards.
 */
using UnityEngine;


namespace Engine
{
    public class CameraLogicSnapshot : CameraLogic
    {
        public CameraLogicSnapshot()
        {
        }


        public CameraLogicSnapshot(ref CameraLogicData data)
        {
            m_data = data;
        }


        public CameraLogicSnapshot(CameraLogic other)
        {
            m_data = other.Data;
        }


        public CameraLogicSnapshot(CameraDirector director)
        {
            director.GetCurrentState(out m_data);
        }
    }
}
