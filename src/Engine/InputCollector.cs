using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// The input of one player (or of every device, for GameInputModule's any-input collector):
	/// the providers it reads and the game pads it turns them into. Single player play reads the
	/// providers added with AddInputProvider; local multiplayer only the player's own ones, added
	/// with AddLocalInputProvider.
	/// </summary>
	public class InputCollector
	{
		private List<InputProvider>			m_inputProviders			= new List<InputProvider>();
		private List<InputProvider>			m_localInputProviders		= new List<InputProvider>();

		private UiGamePad					m_uiGamePad					= new UiGamePad();
		private GameplayGamePad				m_gameplayGamePad			= new GameplayGamePad();
		private VehicleInputTransformer		m_vehicleInputTransformer	= new VehicleInputTransformer();

		private IInputEffectPlayer			m_effectPlayer				= null;
		private int							m_mappingId					= 0;
		private bool						m_rumbleApplied				= false;

		public UiGamePad UiGamePad								{ get { return m_uiGamePad; } }
		public GameplayGamePad GameplayGamePad					{ get { return m_gameplayGamePad; } }
		public VehicleInputTransformer VehicleInputTransformer	{ get { return m_vehicleInputTransformer; } }

		/// <summary>
		/// addFirst puts the provider at the front, so it is the one read first and shown first.
		/// A provider already in the list is not added again.
		/// </summary>
		public void AddInputProvider(InputProvider provider, bool addFirst)
		{
			Add(m_inputProviders, provider, addFirst);
		}

		public void AddLocalInputProvider(InputProvider provider, bool addFirst)
		{
			Add(m_localInputProviders, provider, addFirst);
		}

		public void RemoveInputProvider(InputProvider provider)
		{
			Remove(m_inputProviders, provider);
		}

		public void RemoveLocalInputProvider(InputProvider provider)
		{
			Remove(m_localInputProviders, provider);
		}

		public void ClearLocalInputProviders()
		{
			for (int i = m_localInputProviders.Count - 1; i >= 0; --i)
			{
				Remove(m_localInputProviders, m_localInputProviders[i]);
			}
		}

		public bool HasInputProvider(InputProvider provider)
		{
			return m_inputProviders.Contains(provider);
		}

		public bool HasLocalInputProvider(InputProvider provider)
		{
			return m_localInputProviders.Contains(provider);
		}

		/// <summary>
		/// The list itself, not a copy.
		/// </summary>
		public List<InputProvider> GetInputProviders()
		{
			return m_inputProviders;
		}

		public List<InputProvider> GetLocalInputProviders()
		{
			return m_localInputProviders;
		}

		/// <summary>
		/// The providers read in the input type GameInputModule is in now.
		/// </summary>
		public List<InputProvider> GetCurrentProviders()
		{
			GameInputModule inputModule = GameInputModule.Instance();
			bool singlePlayer = (inputModule == null) || (inputModule.GetInputType() == GameInputModule.eInputType.SinglePlayer);
			return singlePlayer ? m_inputProviders : m_localInputProviders;
		}

		/// <summary>
		/// The control scheme (0 to 3) the pads and transformers map buttons with.
		/// </summary>
		public int GetMappingId()
		{
			return m_mappingId;
		}

		public void SetMappingId(int mappingId)
		{
			m_mappingId = mappingId;
		}

		/// <summary>
		/// The player's rumble; until one is set, effects are ignored.
		/// </summary>
		public void SetEffectPlayer(IInputEffectPlayer effectPlayer)
		{
			m_effectPlayer = effectPlayer;
		}

		public void PlayEffect(object effect, object effectParams)
		{
			if (m_effectPlayer != null)
			{
				m_effectPlayer.Play(effect, effectParams);
			}
		}

		public void StopEffect(object effect)
		{
			if (m_effectPlayer != null)
			{
				m_effectPlayer.Stop(effect);
			}
		}

		public void StopAllEffects()
		{
			if (m_effectPlayer != null)
			{
				m_effectPlayer.StopAll();
			}
		}

		public void SetEffectsVolume(float volume)
		{
			if (m_effectPlayer != null)
			{
				m_effectPlayer.SetVolume(volume);
			}
		}

		/// <summary>
		/// Once a frame: turns the providers into this frame's pad states, then plays the rumble on
		/// them. singlePlayer picks the providers added with AddInputProvider, otherwise the local
		/// ones. The rumble stays off while the effect player is inactive or BootConfig disables
		/// it.
		/// </summary>
		public void Update(bool singlePlayer)
		{
			List<InputProvider> providers = singlePlayer ? m_inputProviders : m_localInputProviders;

			m_uiGamePad.Transform(providers, m_mappingId);
			m_gameplayGamePad.Transform(providers, m_mappingId);
			m_vehicleInputTransformer.Transform(providers, m_mappingId);

			if (m_effectPlayer != null)
			{
				m_effectPlayer.Update();

				bool rumble = m_effectPlayer.IsActive() && !(BootConfig.Instance != null && BootConfig.Instance.DisablePadRumble);
				// The motors are stopped once when the rumble turns off, not every frame.
				if (rumble || m_rumbleApplied)
				{
					for (int i = 0, count = providers.Count; i < count; ++i)
					{
						if (!providers[i].IsConnected())
						{
							continue;
						}

						if (rumble)
						{
							m_effectPlayer.Apply(providers[i]);
						}
						else
						{
							m_effectPlayer.Reset(providers[i]);
						}
					}
				}
				m_rumbleApplied = rumble;
			}
		}

		private static void Add(List<InputProvider> list, InputProvider provider, bool addFirst)
		{
			if (provider == null || list.Contains(provider))
			{
				return;
			}

			if (addFirst)
			{
				list.Insert(0, provider);
			}
			else
			{
				list.Add(provider);
			}
		}

		/// <summary>
		/// A removed pad's motors are stopped, so it does not keep rumbling for nobody.
		/// </summary>
		private void Remove(List<InputProvider> list, InputProvider provider)
		{
			if (list.Remove(provider) && m_effectPlayer != null && provider.IsConnected())
			{
				m_effectPlayer.Reset(provider);
			}
		}
	}
}
