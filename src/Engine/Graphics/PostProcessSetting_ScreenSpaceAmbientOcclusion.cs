/*
 * Scene SSAO values sent to the shader as _Intensity and _Radius; DebugMode makes ExecuteAOPass
 * use the debug-view pass.
 */
using System;
using UnityEngine;

namespace Engine.Graphics
{
    [Serializable]
    public class PostProcessSetting_ScreenSpaceAmbientOcclusion : PostProcessSetting
    {
        public bool DebugMode;
        
        [Range(0.0f, 4.0f)]
        public float Intensity = 1.0f;
        public float Radius = 0.3f;

        public override void Initialise()
        {

        }
    }

}
