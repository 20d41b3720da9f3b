using UnityEngine;

namespace Engine.Graphics
{
	/// <summary>
	/// Marks the child camera that draws the visual effects into the main camera's target. The
	/// post-process bindings find it on the camera rig and hand it to each effect's render calls.
	/// </summary>
	public class VFXCameraAttachment : MonoBehaviour
	{
	}
}
