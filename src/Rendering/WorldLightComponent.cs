using UnityEngine;

// Tag a light to be managed by the world light manager.
// You should only use this on the main 'Game' light, i.e. the directional one.
namespace Rendering
{
	/// <summary>
	/// Registers in Awake, so the manager must exist before this component's scene loads, or the
	/// light is never tracked.
	/// </summary>
	[RequireComponent(typeof(Light))]
	public class WorldLightComponent : MonoBehaviour 
	{
		Light m_light;
		public WorldLightMode Mode;

		public void Awake()
		{
			m_light = GetComponent<Light>();
			WorldLightManager.Register(m_light, Mode);
		}

		public void OnDestroy()
		{
			// Mode is read again here, so changing it after Awake removes the light from the wrong
			// list.
			WorldLightManager.Unregister(m_light, Mode);
		}
	}
}
