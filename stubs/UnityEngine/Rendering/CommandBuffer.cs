// Stand-in for the engine's CommandBuffer: a list of rendering commands that a camera runs at one of
// its events. Plain: it keeps the commands in order; when run, each does what the stand-in's
// rendering does (temporary targets come from the pool, blits and targets go through Graphics,
// global values are set on Shader); there is nothing to draw.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier
    {
        internal BuiltinRenderTextureType m_type;
        internal int m_nameID;
        internal Texture m_texture;

        public RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            m_type = type;
            m_nameID = -1;
            m_texture = null;
        }

        public RenderTargetIdentifier(int nameID)
        {
            m_type = BuiltinRenderTextureType.None;
            m_nameID = nameID;
            m_texture = null;
        }

        public RenderTargetIdentifier(Texture tex)
        {
            m_type = BuiltinRenderTextureType.None;
            m_nameID = -1;
            m_texture = tex;
        }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            return new RenderTargetIdentifier(type);
        }

        public static implicit operator RenderTargetIdentifier(int nameID)
        {
            return new RenderTargetIdentifier(nameID);
        }
    }

    public class CommandBuffer
    {
        /// <summary>What a command sees while it runs: the camera and the temporary targets by id.</summary>
        internal sealed class Context
        {
            public Camera m_camera;
            public readonly Dictionary<int, RenderTexture> m_temporaries = new Dictionary<int, RenderTexture>();
        }

        private readonly List<Action<Context>> m_commands = new List<Action<Context>>();

        public string name { get; set; }

        public void Clear()
        {
            m_commands.Clear();
        }

        /// <summary>Runs the commands in order, for the given camera (or none).</summary>
        internal void Execute(Camera camera)
        {
            Context context = new Context();
            context.m_camera = camera;
            foreach (Action<Context> command in m_commands.ToArray())
                command(context);
            // Temporaries the buffer forgot to release go back to the pool when it ends.
            foreach (RenderTexture texture in context.m_temporaries.Values)
                RenderTexture.ReleaseTemporary(texture);
        }

        /// <summary>The texture a target names while the buffer runs; null for the screen or a missing one.</summary>
        private static Texture Resolve(RenderTargetIdentifier target, Context context)
        {
            if (target.m_texture != null)
                return target.m_texture;
            RenderTexture temporary;
            if (target.m_nameID >= 0 && context.m_temporaries.TryGetValue(target.m_nameID, out temporary))
                return temporary;
            if (target.m_nameID >= 0)
                return Shader.GetGlobalTexture(target.m_nameID);
            if (target.m_type == BuiltinRenderTextureType.CameraTarget && context.m_camera != null)
                return context.m_camera.targetTexture;
            return null;
        }

        private void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            m_commands.Add(context =>
            {
                RenderTexture texture = RenderTexture.GetTemporary(width, height, depthBuffer, format, readWrite, antiAliasing);
                texture.filterMode = filter;
                RenderTexture previous;
                if (context.m_temporaries.TryGetValue(nameID, out previous))
                    RenderTexture.ReleaseTemporary(previous);
                context.m_temporaries[nameID] = texture;
                Shader.SetGlobalTexture(nameID, texture);
            });
        }

        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            GetTemporaryRT(nameID, width, height, depthBuffer, filter, format, readWrite, 1);
        }

        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format)
        {
            GetTemporaryRT(nameID, width, height, depthBuffer, filter, format, RenderTextureReadWrite.Default, 1);
        }

        public void ReleaseTemporaryRT(int nameID)
        {
            m_commands.Add(context =>
            {
                RenderTexture texture;
                if (context.m_temporaries.TryGetValue(nameID, out texture))
                {
                    context.m_temporaries.Remove(nameID);
                    RenderTexture.ReleaseTemporary(texture);
                }
            });
        }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass)
        {
            m_commands.Add(context => Graphics.Blit(Resolve(source, context), Resolve(dest, context) as RenderTexture, mat, pass));
        }

        public void Blit(Texture source, RenderTargetIdentifier dest, Material mat, int pass)
        {
            Blit(new RenderTargetIdentifier(source), dest, mat, pass);
        }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest)
        {
            Blit(source, dest, null, -1);
        }

        public void SetRenderTarget(RenderTargetIdentifier rt)
        {
            m_commands.Add(context => RenderTexture.active = Resolve(rt, context) as RenderTexture);
        }

        public void SetRenderTarget(RenderTargetIdentifier[] colors, RenderTargetIdentifier depth)
        {
            if (colors.Length > 0)
                SetRenderTarget(colors[0]);
        }

        /// <summary>Queues a mesh draw; with nothing to draw on, it is let go.</summary>
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass)
        {
        }

        public void SetGlobalFloat(string name, float value)
        {
            int nameID = Shader.PropertyToID(name);
            m_commands.Add(context => Shader.SetGlobalFloat(nameID, value));
        }

        public void SetGlobalVector(string name, Vector4 value)
        {
            int nameID = Shader.PropertyToID(name);
            m_commands.Add(context => Shader.SetGlobalVector(nameID, value));
        }

        public void SetGlobalTexture(string name, RenderTargetIdentifier value)
        {
            int nameID = Shader.PropertyToID(name);
            m_commands.Add(context => Shader.SetGlobalTexture(nameID, Resolve(value, context)));
        }
    }
}
