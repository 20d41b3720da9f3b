/*
 * Pairs a RenderTexture with the info that describes that temporary target.
 */
using UnityEngine;

namespace Engine.Graphics
{
    public struct PostProcessTemporaryRenderTarget
    {
        public RenderTexture m_renderTarget;
        public PostProcessTemporaryRenderTargetInfo m_targetInfo;
    }
}
