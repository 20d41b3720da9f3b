/*
 * Describes a temporary render target to be created later: whether its size is relative to a
 * source, its width and height, depth bits, format and sampling modes. The three constructors
 * chain, each calling the shorter one first and then overwriting only the fields it takes.
 */
using UnityEngine;

namespace Engine.Graphics
{
    public struct PostProcessTemporaryRenderTargetInfo
    {
        public bool m_isSourceRelativeSize;
        public float m_width;
        public float m_height;
        public int m_depthBuffer;
        public bool m_isSourceFormat;
        public bool m_isHDR;
        public RenderTextureFormat m_format;
        public FilterMode m_filterMode;
        public RenderTextureReadWrite m_readWriteMode;

        /// <summary>
        /// Every field is set here, giving the defaults: a source-relative 1.0 by 1.0 size, no
        /// depth buffer, bilinear filtering and the default read/write mode.
        /// </summary>
        public PostProcessTemporaryRenderTargetInfo( bool isHDR )
        {
            m_isSourceRelativeSize = true;
            m_width = 1.0f;
            m_height = 1.0f;
            m_depthBuffer = 0;
            m_isSourceFormat = false;
            m_isHDR = isHDR;
            m_filterMode = FilterMode.Bilinear;
            m_readWriteMode = RenderTextureReadWrite.Default;
            
            // HDR picks a half-float format; otherwise the format is 8 bits per channel.
            if ( isHDR )
            {
                m_format = RenderTextureFormat.ARGBHalf;
            }
            else
            {
                m_format = RenderTextureFormat.ARGB32;
            }
        }

        public PostProcessTemporaryRenderTargetInfo(
            bool isHDR,
            bool isSourceRelativeSize,
            float width,
            float height
        )
        : this( isHDR )
        {
            // These assignments run after this( isHDR ), so they replace the 1.0 by 1.0
            // source-relative defaults while keeping the format chosen from isHDR.
            m_isSourceRelativeSize = isSourceRelativeSize;
            m_width = width;
            m_height = height;
        }

        public PostProcessTemporaryRenderTargetInfo(
            bool isHDR,
            bool isSourceRelativeSize,
            float width,
            float height,
            RenderTextureFormat format
        )
        : this( isHDR, isSourceRelativeSize, width, height )
        {
            // The given format replaces the one chosen from isHDR, while m_isHDR keeps the flag as
            // it was passed.
            m_isSourceFormat = false;
            m_format = format;
        }
    }
}
