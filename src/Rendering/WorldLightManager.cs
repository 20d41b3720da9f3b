using System.Collections.Generic;
using UnityEngine;
using Game;

namespace Rendering
{
	// Controls the active 'World Lighting' setup
	// Only light objects tagged with WorldLightComponent will be managed by the WorldLightManager
	public class WorldLightManager : GameSubsystem
	{
		static WorldLightManager s_instance;

		List<Light> 				m_levelLights;
		List<Light> 				m_frontendSceneLights;
		/// <summary>
		/// Starts in FrontendScene, so any Level light registered before the first SetMode starts
		/// out disabled.
		/// </summary>
		WorldLightMode 				m_mode = WorldLightMode.FrontendScene;

		public WorldLightManager()
		{
			s_instance = this;
		}

		public static WorldLightManager Instance()
		{
			return s_instance;
		}

		public override void OnDestroy()
		{
			s_instance = null;
		}

		public override void Initialise()
		{
			base.Initialise();

			m_levelLights = new List<Light>(1);
			m_frontendSceneLights = new List<Light>(1);
		}

        // Static Interface
		static public void Register(Light light, WorldLightMode mode)
		{
			if (s_instance != null)
			{
				switch (mode)
				{
					case WorldLightMode.Level:
						s_instance.m_levelLights.Add(light);
						break;
					case WorldLightMode.FrontendScene:
						s_instance.m_frontendSceneLights.Add(light);
						break;
					default:
						break;
				}

				// A light joining after a mode switch still matches the current mode.
				light.enabled = (mode == s_instance.m_mode); // Refreshes the light output state.
			}
			else
			{
				// Running in a new scene such as Res - ignore this event.
			}
		}

		static public void Unregister(Light light, WorldLightMode mode)
		{
			if (s_instance != null)
			{
				switch (mode)
				{
					case WorldLightMode.Level:
						s_instance.m_levelLights.Remove(light);
						break;
					case WorldLightMode.FrontendScene:
						s_instance.m_frontendSceneLights.Remove(light);
						break;
					default:
						break;
				}
			}
			else
			{
				// Running in a new scene such as CloudDome - ignore this event.
			}
		}

		static public void SetMode(WorldLightMode mode)
		{
			if (s_instance != null)
			{
				s_instance.SetModeInternal(mode);
			}
		}

		void SetModeInternal(WorldLightMode mode)
		{
			// Setting the same mode twice does nothing, so lights toggled by hand stay as they are
			// until a real change.
			if (m_mode != mode)
			{
				// Disable the current light's rendering.
				switch (m_mode)
				{
					case WorldLightMode.Level:
					{
						int count = m_levelLights.Count;
						for (int i = 0; i < count; ++i)
						{
							m_levelLights[i].enabled = false;
						}
					}
					break;

					case WorldLightMode.FrontendScene:
					{
						int count = m_frontendSceneLights.Count;
						for (int i = 0; i < count; ++i)
						{
							m_frontendSceneLights[i].enabled = false;
						}
					}
					break;

					default: break;
				}

				// Changed between the two loops, so the disable pass uses the old mode and the
				// enable pass the new one.
				m_mode = mode;

				// Enable the target light's rendering.
				switch (mode)
				{
					case WorldLightMode.Level:
					{
						int count = m_levelLights.Count;
						for (int i = 0; i < count; ++i)
						{
							m_levelLights[i].enabled = true;
						}
					}
					break;
						
					case WorldLightMode.FrontendScene:
					{
						int count = m_frontendSceneLights.Count;
						for (int i = 0; i < count; ++i)
						{
							m_frontendSceneLights[i].enabled = true;
						}
					}
					break;
						
					default: break;
				}
			}
		}
	}
}
