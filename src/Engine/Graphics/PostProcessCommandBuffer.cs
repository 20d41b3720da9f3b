/*
 * Owns a named CommandBuffer and a hidden material tied to one camera event. It uses the base
 * cache's rebuild hooks to clear and detach the buffer before a rebuild and re-attach it
 * afterwards, so the rebuild delegate refills Commands while the buffer is off the camera.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Engine.Graphics
{
	public class PostProcessCommandBuffer : PostProcessEffectCache
	{
		private CameraEvent				m_cameraEvent;
		private CommandBuffer			m_commands;
		private Material				m_bufferMaterial;
		
		public PostProcessCommandBuffer(Camera camera, string bufferName, CameraEvent cameraEvent, Shader shader)
		: base (camera)
		{
			m_commands					= new CommandBuffer();
			m_commands.name				= bufferName;
			m_bufferMaterial			= new Material(shader);
			m_bufferMaterial.hideFlags	= HideFlags.HideAndDontSave;

			m_cameraEvent				= cameraEvent;
		}

		public Material BufferMaterial								{ get { return m_bufferMaterial; } }
		public CommandBuffer Commands								{ get { return m_commands; } }
		
		/// <summary>
		/// Clears and detaches the buffer before destroying the material. Afterwards Commands and
		/// BufferMaterial return null.
		/// </summary>
		public override void Destroy()
		{
			m_commands.Clear();
			this.CachedCamera.RemoveCommandBuffer(m_cameraEvent, m_commands);
			m_commands		= null;

			GameObject.DestroyImmediate(m_bufferMaterial);
			m_bufferMaterial = null;
		}

		protected override void PreCacheRebuild()
		{
			m_commands.Clear();
			this.CachedCamera.RemoveCommandBuffer(m_cameraEvent, m_commands);
		}

		protected override void PostCacheRebuild()
		{
			this.CachedCamera.AddCommandBuffer(m_cameraEvent, m_commands);
		}
	}
}
