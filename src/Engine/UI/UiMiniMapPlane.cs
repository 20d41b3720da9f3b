using UnityEngine;
using UnityEngine.UI;

namespace Engine.UI
{
	public class UiMiniMapPlane : UiControl
	{
		#region Public Members
		[ShowInUiEditor] public Sprite 	MiniMapSprite;
		
		public Sprite MaskSprite
		{
			get { return m_maskSprite; }
		}
		
		#endregion
		
		#region Public Methods
		/// <summary>
		/// The result is the local x and z of the point in this plane's space, with y dropped; it
		/// is not scaled by the sprite.
		/// </summary>
		public UnityEngine.Vector2 GetPositionOnMap(UnityEngine.Vector3 componentCoordinates)
		{
			//have to transform from world space to local space to get the value -1 -> 1.
			Vector2 uiCoord = new Vector2();
			//This is UI plane as has no height.
			Vector3 localCoords = transform.InverseTransformPoint(componentCoordinates);
			uiCoord = new Vector2(localCoords.x, localCoords.z);
			return uiCoord;
		}
		
		/// <summary>
		/// Width over height of the sprite rect, for example 512 by 256 gives 2. This throws if
		/// MiniMapSprite is unset.
		/// </summary>
		public float GetAspectRatio()
		{
			return ( MiniMapSprite.rect.width / MiniMapSprite.rect.height );
		}
		#endregion
		
		#region private Members
		[SerializeField] private Sprite 					m_maskSprite;									//maps the white part of the sprite to the mask section
		#endregion
	}
}
