/*
 * When its object leaves the Disabled status, this sets the mesh's main texture to the last
 * aggressor's kill marker for the owner vehicle. The texture is left unchanged when there is no
 * owner vehicle or no marker.
 */
using UnityEngine;
using Engine;
using Player;

namespace GameDesign
{
	public class GDKillMarkerTexture : GDComponent
	{
		MeshRenderer m_meshRenderer;
		int m_mainTextShaderID;

		public override void InitialiseComponent(GDObject self)
		{
			base.InitialiseComponent(self);

			m_self.OnObjectStatusChanged += OnObjectStatusChanged;

			m_meshRenderer = GetComponent<MeshRenderer>();
			m_mainTextShaderID = Shader.PropertyToID("_MainTex");
		}

		public void OnObjectStatusChanged(GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context)
		{
			if (previousStatus == GDObjectStatus.Disabled)
			{
				var killMarker = m_self.Context.OwnerVehicle != null ? m_self.Context.OwnerVehicle.LastAggressorKillMarker : null;

				if (killMarker != null)
				{
					// Using material rather than sharedMaterial gives this renderer its own copy,
					// so other renderers sharing the material keep their texture.
					m_meshRenderer.material.SetTexture(m_mainTextShaderID, killMarker.Texture);
				}
			}
		}
	}
}
