using UnityEngine;

namespace Engine
{
	/// <summary>
	/// A controller read through Steam Input. Each instance takes the next slot in Steam's list of
	/// connected controllers, in construction order; it reads as disconnected while Steam is not
	/// running or fewer controllers are connected. Buttons and axes are Steam Input actions of the
	/// "GameControls" action set, named after ButtonType and the sticks and triggers.
	/// </summary>
	public class SteamController : InputProvider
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

		private const string					c_actionSetName			= "GameControls";
		private static readonly string[]		s_analogActionNames		= { "left_stick", "right_stick", "left_trigger", "right_trigger" };

		/// <summary>
		/// Same activity threshold as the other pads.
		/// </summary>
		protected const float					c_deadzoneValue			= 0.2f;

		/// <summary>
		/// One controller per local player, as with XInput pads; a fifth instance (a second set
		/// made when the input module starts again) takes slot 0 again.
		/// </summary>
		private const int						c_slotCount				= 4;
		/// <summary>
		/// Shared by every instance: construction order hands out slots 0, 1, 2, 3, then 0 again.
		/// </summary>
		private static int						s_nextSlot				= 0;
		/// <summary>
		/// Sized to Steam's maximum so GetConnectedControllers can fill in every connected
		/// controller.
		/// </summary>
		private static Steamworks.ControllerHandle_t[] s_handles		= new Steamworks.ControllerHandle_t[Steamworks.Constants.STEAM_CONTROLLER_MAX_COUNT];
		private static int						s_connectedCount		= 0;
		private static int						s_polledFrame			= -1;
		private static bool						s_actionsResolved		= false;
		private static Steamworks.ControllerActionSetHandle_t s_actionSet;
		private static Steamworks.ControllerDigitalActionHandle_t[] s_digitalActions = new Steamworks.ControllerDigitalActionHandle_t[(int)ButtonType.NumButtons];
		/// <summary>
		/// Indexed in the order of s_analogActionNames: left stick, right stick, left trigger,
		/// right trigger.
		/// </summary>
		private static Steamworks.ControllerAnalogActionHandle_t[] s_analogActions = new Steamworks.ControllerAnalogActionHandle_t[4];

		private int								m_slot;
		private bool							m_connected				= false;
		private Steamworks.ControllerHandle_t	m_handle;
		private bool							m_activatedThisFrame	= false;
		private bool[]							m_buttonsDown			= new bool[(int)ButtonType.NumButtons];
		private float[]							m_axisValues			= new float[(int)AxisType.NumAxes];

		//////////////////////////////////////////////////////////////////////////
		public SteamController()
			:base(GameInputModule.eDeviceType.SteamPad)
		{
			m_slot = s_nextSlot;
			// Wraps at c_slotCount, so a fifth instance shares slot 0 with the first.
			s_nextSlot = (s_nextSlot + 1) % c_slotCount;
		}

		//////////////////////////////////////////////////////////////////////////
		public override void Update()
		{
			base.Update();

			global::Steam.SteamModule steam = global::Steam.SteamModule.Instance();
			if (steam == null || !steam.IsInitialised)
			{
				m_connected = false;
				ZeroInput();
				return;
			}

			// This must run before the connection test, because it refreshes s_connectedCount; it
			// does the Steam query only once per frame for all instances.
			PollControllers();

			// With two controllers connected, only slots 0 and 1 read as connected.
			m_connected = (m_slot < s_connectedCount);
			if (!m_connected)
			{
				ZeroInput();
				return;
			}

			m_handle = s_handles[m_slot];
			// The action set is activated on every update, before its actions are read.
			Steamworks.SteamController.ActivateActionSet(m_handle, s_actionSet);

			// This is rebuilt from this frame's buttons and axes only.
			m_activatedThisFrame = false;
			for (int i = 0; i < (int)ButtonType.NumButtons; ++i)
			{
				m_buttonsDown[i] = Steamworks.SteamController.GetDigitalActionData(m_handle, s_digitalActions[i]).bState != 0;
				m_activatedThisFrame |= m_buttonsDown[i];
			}

			Steamworks.ControllerAnalogActionData_t leftStick = Steamworks.SteamController.GetAnalogActionData(m_handle, s_analogActions[0]);
			Steamworks.ControllerAnalogActionData_t rightStick = Steamworks.SteamController.GetAnalogActionData(m_handle, s_analogActions[1]);
			m_axisValues[(int)AxisType.LeftStickX] = leftStick.x;
			m_axisValues[(int)AxisType.LeftStickY] = leftStick.y;
			m_axisValues[(int)AxisType.RightStickX] = rightStick.x;
			m_axisValues[(int)AxisType.RightStickY] = rightStick.y;
			// Triggers are one-dimensional, so only x is read.
			m_axisValues[(int)AxisType.LeftTrigger] = Steamworks.SteamController.GetAnalogActionData(m_handle, s_analogActions[2]).x;
			m_axisValues[(int)AxisType.RightTrigger] = Steamworks.SteamController.GetAnalogActionData(m_handle, s_analogActions[3]).x;

			for (int i = 0; i < (int)AxisType.NumAxes; ++i)
			{
				// Only values beyond ±0.2 count; exactly 0.2 does not.
				m_activatedThisFrame |= (m_axisValues[i] > c_deadzoneValue || m_axisValues[i] < -c_deadzoneValue);
			}
		}

		/// <summary>
		/// Asks Steam once a frame for the connected controllers, looking up the action handles the
		/// first time.
		/// </summary>
		private static void PollControllers()
		{
			// The first instance to update in a frame does the query; the others reuse its
			// results.
			if (s_polledFrame == Time.frameCount)
			{
				return;
			}
			s_polledFrame = Time.frameCount;

			if (!s_actionsResolved)
			{
				s_actionSet = Steamworks.SteamController.GetActionSetHandle(c_actionSetName);
				for (int i = 0; i < (int)ButtonType.NumButtons; ++i)
				{
					// Actions are looked up by the enum member name as written, so renaming a
					// ButtonType member changes which Steam action it reads.
					s_digitalActions[i] = Steamworks.SteamController.GetDigitalActionHandle(((ButtonType)i).ToString());
				}
				for (int i = 0; i < s_analogActions.Length; ++i)
				{
					s_analogActions[i] = Steamworks.SteamController.GetAnalogActionHandle(s_analogActionNames[i]);
				}
				// Handles are resolved only once, on the first poll after Steam is initialised.
				s_actionsResolved = true;
			}

			s_connectedCount = Steamworks.SteamController.GetConnectedControllers(s_handles);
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
		public override void SetRumble(float leftMotor, float rightMotor)
		{
			if (m_connected)
			{
				// Clamped to 0..1 and scaled to the ushort range: 0.5 gives 32767, and 2 gives
				// 65535.
				Steamworks.SteamController.TriggerVibration(m_handle, (ushort)(Mathf.Clamp01(leftMotor) * ushort.MaxValue), (ushort)(Mathf.Clamp01(rightMotor) * ushort.MaxValue));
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
			// This is the slot, which is returned even while disconnected.
			return (m_slot);
		}

		//////////////////////////////////////////////////////////////////////////
		public override void GetPlayerName(out string playerName)
		{
			playerName = "invalid";
		}
	}
}
