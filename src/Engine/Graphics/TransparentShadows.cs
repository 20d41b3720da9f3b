using UnityEngine;

namespace Engine.Graphics
{
	/// <summary>
	/// On a game camera: while that camera renders, the global shader keyword that lets
	/// transparent materials sample the shadow maps is on, so transparent objects receive shadows
	/// in its view only.
	/// </summary>
	public class TransparentShadows : MonoBehaviour
	{
		public const string c_keyword = "_TRANSPARENT_SHADOWS";

		private void OnPreRender()
		{
			Shader.EnableKeyword(c_keyword);
		}

		private void OnPostRender()
		{
			Shader.DisableKeyword(c_keyword);
		}
	}
}
