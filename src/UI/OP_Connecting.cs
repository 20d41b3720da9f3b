using UnityEngine;
using Engine;
using Engine.UI;
using Engine.Audio;


namespace UI
{
	/// <summary>
	/// The page in charge of blocking while we logout, wait for network connection and then login again.
	/// </summary>
	public class OP_Connecting : OverlayPage
	{
		/// <summary>
		/// Page id is the hash of the class name, so renaming the string changes which page is
		/// resolved.
		/// </summary>
		public static readonly int c_pageId = HashUtils.HashString("OP_Connecting");

		public override int GetPageId()
		{
			return c_pageId;
		}
	}
}
