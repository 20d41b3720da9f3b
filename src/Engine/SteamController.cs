using UnityEngine;

namespace Engine
{
	/// <summary>
	/// A controller read through Steam Input. Each instance takes the next slot in Steam's list of
	/// connected controllers, in construction order; it reads as disconnected while Steam is not
	/// running or fewer controllers are connected. Buttons and axes are Steam Input actions of the
	/// "GameControls" action set, named after ButtonType and the sticks and triggers. The reading
	/// itself (Update, SetRumble) is in SteamController.SteamInput.cs.
	/// </summary>
	public partial class SteamController : InputProvider
	{
		public enum ButtonType
		{
			ButtonA,
			ButtonB,
			ButtonX,
			ButtonY,
			ButtonLeftBumper,
			ButtonRightBumper,
			ButtonBack,
			ButtonStart,
			ButtonLeftStickPress,
			ButtonRightStickPress,
			DpadLeft,
			DpadRight,
			DpadUp,
			DpadDown,

			NumButtons
		}

		public enum AxisType
		{
			LeftStickX,
			LeftStickY,
			RightStickX,
			RightStickY,
			LeftTrigger,
			RightTrigger,

			NumAxes
		}

		/// <summary>
		/// One controller per local player, as with XInput pads; a fifth instance (a second set
		/// made when the input module starts again) takes slot 0 again.
		/// </summary>
		private const int						c_slotCount				= 4;
		private static int						s_nextSlot				= 0;
		private int								m_slot;
		private bool							m_connected				= false;
		private bool							m_activatedThisFrame	= false;
		private bool[]							m_buttonsDown			= new bool[(int)ButtonType.NumButtons];
		private float[]							m_axisValues			= new float[(int)AxisType.NumAxes];

		//////////////////////////////////////////////////////////////////////////
		public SteamController()
			:base(GameInputModule.eDeviceType.SteamPad)
		{
			m_slot = s_nextSlot;
			s_nextSlot = (s_nextSlot + 1) % c_slotCount;
		}

		//////////////////////////////////////////////////////////////////////////
		public override void ZeroInput()
		{
			m_activatedThisFrame = false;
			for (int i = 0; i < m_buttonsDown.Length; ++i)
			{
				m_buttonsDown[i] = false;
			}
			for (int i = 0; i < m_axisValues.Length; ++i)
			{
				m_axisValues[i] = 0.0f;
			}
		}

		//////////////////////////////////////////////////////////////////////////
		public override bool ActivatedThisFrame()
		{
			return (m_activatedThisFrame);
		}

		//////////////////////////////////////////////////////////////////////////
		public override bool IsStartPressed()
		{
			// The A button also counts as start, as on the other pads.
			return (m_buttonsDown[(int)ButtonType.ButtonStart] || m_buttonsDown[(int)ButtonType.ButtonA]);
		}

		//////////////////////////////////////////////////////////////////////////
		public bool GetButtonHeld(ButtonType button)
		{
			return (m_buttonsDown[(int)button]);
		}

		//////////////////////////////////////////////////////////////////////////
		public float GetAxisValue(AxisType axis)
		{
			return (m_axisValues[(int)axis]);
		}

		//////////////////////////////////////////////////////////////////////////
		public override bool IsConnected()
		{
			return (m_connected);
		}

		//////////////////////////////////////////////////////////////////////////
		public override int GetPadNum()
		{
			return (m_slot);
		}

		//////////////////////////////////////////////////////////////////////////
		public override void GetPlayerName(out string playerName)
		{
			playerName = "invalid";
		}
	}
}
