namespace Engine
{
	/// <summary>
	/// One input device: a pad, a Steam controller or the keyboard. GameInputModule calls Update
	/// on every provider once a frame, connected or not; the game pads and transformers then read
	/// the device-specific state through the subclass.
	/// </summary>
	public abstract class InputProvider
	{
		private GameInputModule.eDeviceType		m_deviceType;

		protected InputProvider(GameInputModule.eDeviceType deviceType)
		{
			m_deviceType = deviceType;
		}

		public GameInputModule.eDeviceType GetDeviceType()
		{
			return (m_deviceType);
		}

		/// <summary>
		/// Reads the device's state for this frame. Subclasses call this first.
		/// </summary>
		public virtual void Update()
		{
		}

		/// <summary>
		/// Sets the rumble motors, 0 to 1 each. A device without motors ignores it.
		/// </summary>
		public virtual void SetRumble(float leftMotor, float rightMotor)
		{
		}

		/// <summary>
		/// Clears the state read so far, so nothing reads as held, pressed or released.
		/// </summary>
		public abstract void ZeroInput();

		/// <summary>
		/// True when any button was down or any axis past the dead zone in the last Update.
		/// </summary>
		public abstract bool ActivatedThisFrame();

		public abstract bool IsStartPressed();

		public abstract bool IsConnected();

		public abstract int GetPadNum();

		public abstract void GetPlayerName(out string playerName);
	}
}
