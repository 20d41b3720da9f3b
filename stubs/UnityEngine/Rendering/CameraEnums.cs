// Stand-in for the engine's camera enums: what a camera clears to, its rendering path, and which
// depth textures it makes.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Nothing = 4
    }

    public enum RenderingPath
    {
        Forward = 1,
        DeferredShading = 3
    }

    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }
}
