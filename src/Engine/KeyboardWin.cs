using UnityEngine;

namespace Engine
{
	/// <summary>
	/// The keyboard (and the two main mouse buttons) as an input provider. Each known action is
	/// bound to a key given as a Windows virtual-key code, as the key binding options store them;
	/// 1000 and 1001 stand for the left and right mouse buttons. The default binding set is used
	/// until SwitchToCustomBindingSet; the custom set takes the lead player's key binding options.
	/// </summary>
	public class KeyboardWin : InputProvider
	{
		/// <summary>
		/// ButtonA is 0, which callers also read as "no action". Menu actions come first, then the
		/// Game actions that drive the vehicle.
		/// </summary>
		public enum KnownActions
		{
			ButtonA,
			ButtonB,
			ButtonX,
			ButtonY,
			Back,
			Start,
			LB,
			RB,
			LT,
			RT,
			DpadLeft,
			DpadRight,
			DpadUp,
			DpadDown,
			GameButtonA,
			GameButtonB,
			GameButtonX,
			GameButtonY,
			GameDpadLeft,
			GameDpadRight,
			GameDpadUp,
			GameDpadDown,
			GameLT,
			GameRT,
			GameLeftStickLeft,
			GameLeftStickRight,

			NumActions
		}

		public const int c_mouseLeftKey = 1000;
		public const int c_mouseRightKey = 1001;

		/// <summary>
		/// Default key of each action, in KnownActions order.
		/// </summary>
		private static readonly int[] s_defaultBindings = new int[]
		{
			13,		// ButtonA: Enter
			27,		// ButtonB: Escape
			32,		// ButtonX: Space
			9,		// ButtonY: Tab
			8,		// Back: Backspace
			13,		// Start: Enter
			81,		// LB: Q
			69,		// RB: E
			33,		// LT: Page Up
			34,		// RT: Page Down
			37,		// DpadLeft: Left arrow
			39,		// DpadRight: Right arrow
			38,		// DpadUp: Up arrow
			40,		// DpadDown: Down arrow
			c_mouseLeftKey,	// GameButtonA: left mouse button
			32,		// GameButtonB: Space
			c_mouseRightKey,	// GameButtonX: right mouse button
			160,	// GameButtonY: Left Shift
			52,		// GameDpadLeft: 4
			50,		// GameDpadRight: 2
			49,		// GameDpadUp: 1
			51,		// GameDpadDown: 3
			83,		// GameLT: S
			87,		// GameRT: W
			65,		// GameLeftStickLeft: A
			68,		// GameLeftStickRight: D
		};

		/// <summary>
		/// The action each key binding option rebinds, in EControlsKeybindingsSettings order:
		/// accelerate, brake, steering, the four abilities (pad A, X, B, Y) and the four emotes.
		/// </summary>
		private static readonly KnownActions[] s_customisableActions = new KnownActions[]
		{
			KnownActions.GameRT,
			KnownActions.GameLT,
			KnownActions.GameLeftStickLeft,
			KnownActions.GameLeftStickRight,
			KnownActions.GameButtonA,
			KnownActions.GameButtonX,
			KnownActions.GameButtonB,
			KnownActions.GameButtonY,
			KnownActions.GameDpadUp,
			KnownActions.GameDpadRight,
			KnownActions.GameDpadDown,
			KnownActions.GameDpadLeft,
		};

		private int[]							m_customBindings		= (int[])s_defaultBindings.Clone();
		private int[]							m_bindings				= s_defaultBindings;
		private bool[]							m_actionsDown			= new bool[(int)KnownActions.NumActions];
		private bool							m_activatedThisFrame	= false;

		//////////////////////////////////////////////////////////////////////////
		public KeyboardWin()
			:base(GameInputModule.eDeviceType.Keyboard)
		{
		}

		//////////////////////////////////////////////////////////////////////////
		public override void Update()
		{
			base.Update();

			m_activatedThisFrame = false;
			for (int i = 0; i < m_actionsDown.Length; ++i)
			{
				m_actionsDown[i] = IsKeyHeld(m_bindings[i]);
				if (m_actionsDown[i])
				{
					m_activatedThisFrame = true;
				}
			}
		}

		//////////////////////////////////////////////////////////////////////////
		public override void ZeroInput()
		{
			m_activatedThisFrame = false;
			for (int i = 0; i < m_actionsDown.Length; ++i)
			{
				m_actionsDown[i] = false;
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
			return (m_actionsDown[(int)KnownActions.Start] || m_actionsDown[(int)KnownActions.ButtonA]);
		}

		//////////////////////////////////////////////////////////////////////////
		public bool GetButtonHeld(KnownActions action)
		{
			return (m_actionsDown[(int)action]);
		}

		//////////////////////////////////////////////////////////////////////////
		public override bool IsConnected()
		{
			/// Always connected
			return (true);
		}

		//////////////////////////////////////////////////////////////////////////
		public override int GetPadNum()
		{
			return (0);
		}

		//////////////////////////////////////////////////////////////////////////
		public override void GetPlayerName(out string playerName)
		{
			playerName = "invalid";
		}

		/// <summary>
		/// The virtual-key code the action is bound to in the set in use.
		/// </summary>
		public int GetKeyForKnownAction(KnownActions action)
		{
			return (m_bindings[(int)action]);
		}

		/// <summary>
		/// Reads the lead player's key binding options into the custom set; an option left unset
		/// (-1) keeps the action's default key. Without a lead player the custom set is the default
		/// one.
		/// </summary>
		public void UpdateCustomBindingSet()
		{
			s_defaultBindings.CopyTo(m_customBindings, 0);

			global::Player.PersonaManager personaManager = global::Player.PersonaManager.Instance();
			global::Player.Persona lead = (personaManager != null) ? personaManager.LocalLeadPersona : null;
			if (lead == null)
			{
				return;
			}

			global::Player.DAOPlayerOptions options = lead.GetDAO<global::Player.DAOPlayerOptions>();
			if (options == null)
			{
				return;
			}

			for (int i = 0; i < s_customisableActions.Length; ++i)
			{
				int key = options.GetCustomKeyForSetting((global::UI.ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings)i);
				if (key >= 0)
				{
					m_customBindings[(int)s_customisableActions[i]] = key;
				}
			}
		}

		public void SwitchToCustomBindingSet()
		{
			m_bindings = m_customBindings;
		}

		/// <summary>
		/// The virtual-key code of a key (or main mouse button) pressed this frame, -1 when none
		/// was.
		/// </summary>
		public int GetKeyPressed()
		{
			for (int key = 0; key <= c_mouseRightKey; ++key)
			{
				KeyCode keyCode = ToKeyCode(key);
				if (keyCode != KeyCode.None && Input.GetKeyDown(keyCode))
				{
					return key;
				}
			}
			return -1;
		}

		/// <summary>
		/// The text shown for a key. Letters, digits and function keys are their own text; other
		/// keys have a name. isLocalisation is false for all of them. False for an unknown key.
		/// </summary>
		public bool GetNameForKey(int key, out string name, out bool isLocalisation)
		{
			isLocalisation = false;
			name = string.Empty;

			if ((key >= 'A' && key <= 'Z') || (key >= '0' && key <= '9'))
			{
				name = ((char)key).ToString();
				return true;
			}
			if (key >= 0x60 && key <= 0x69)
			{
				name = "Num " + (key - 0x60);
				return true;
			}
			if (key >= 0x70 && key <= 0x7B)
			{
				name = "F" + (key - 0x70 + 1);
				return true;
			}

			switch (key)
			{
				case c_mouseLeftKey:	name = "Left Mouse";	break;
				case c_mouseRightKey:	name = "Right Mouse";	break;
				case 8:		name = "Backspace";		break;
				case 9:		name = "Tab";			break;
				case 13:	name = "Enter";			break;
				case 18:	name = "Alt";			break;
				case 19:	name = "Pause";			break;
				case 20:	name = "Caps Lock";		break;
				case 27:	name = "Esc";			break;
				case 32:	name = "Space";			break;
				case 33:	name = "Page Up";		break;
				case 34:	name = "Page Down";		break;
				case 35:	name = "End";			break;
				case 36:	name = "Home";			break;
				case 37:	name = "Left";			break;
				case 38:	name = "Up";			break;
				case 39:	name = "Right";			break;
				case 40:	name = "Down";			break;
				case 44:	name = "Print Screen";	break;
				case 45:	name = "Insert";		break;
				case 46:	name = "Delete";		break;
				case 144:	name = "Num Lock";		break;
				case 145:	name = "Scroll Lock";	break;
				case 160:	name = "Left Shift";	break;
				case 161:	name = "Right Shift";	break;
				case 162:	name = "Left Ctrl";		break;
				case 163:	name = "Right Ctrl";	break;
				case 0xBA:	name = ";";				break;
				case 0xBB:	name = "=";				break;
				case 0xBC:	name = ",";				break;
				case 0xBD:	name = "-";				break;
				case 0xBE:	name = ".";				break;
				case 0xBF:	name = "/";				break;
				case 0xC0:	name = "`";				break;
				case 0xDB:	name = "[";				break;
				case 0xDC:	name = "\\";			break;
				case 0xDD:	name = "]";				break;
				case 0xDE:	name = "'";				break;
				default:
					return false;
			}
			return true;
		}

		/// <summary>
		/// Whether the key with the given virtual-key code is held, read through the engine's
		/// key state.
		/// </summary>
		private static bool IsKeyHeld(int key)
		{
			KeyCode keyCode = ToKeyCode(key);
			return (keyCode != KeyCode.None) && Input.GetKey(keyCode);
		}

		private static KeyCode ToKeyCode(int key)
		{
			if (key >= 'A' && key <= 'Z')
				return KeyCode.A + (key - 'A');
			if (key >= '0' && key <= '9')
				return KeyCode.Alpha0 + (key - '0');
			if (key >= 0x60 && key <= 0x69)
				return KeyCode.Keypad0 + (key - 0x60);
			if (key >= 0x70 && key <= 0x7B)
				return KeyCode.F1 + (key - 0x70);

			switch (key)
			{
				case c_mouseLeftKey:	return KeyCode.Mouse0;
				case c_mouseRightKey:	return KeyCode.Mouse1;
				case 8:		return KeyCode.Backspace;
				case 9:		return KeyCode.Tab;
				case 13:	return KeyCode.Return;
				case 18:	return KeyCode.LeftAlt;
				case 19:	return KeyCode.Pause;
				case 20:	return KeyCode.CapsLock;
				case 27:	return KeyCode.Escape;
				case 32:	return KeyCode.Space;
				case 33:	return KeyCode.PageUp;
				case 34:	return KeyCode.PageDown;
				case 35:	return KeyCode.End;
				case 36:	return KeyCode.Home;
				case 37:	return KeyCode.LeftArrow;
				case 38:	return KeyCode.UpArrow;
				case 39:	return KeyCode.RightArrow;
				case 40:	return KeyCode.DownArrow;
				case 44:	return KeyCode.Print;
				case 45:	return KeyCode.Insert;
				case 46:	return KeyCode.Delete;
				case 144:	return KeyCode.Numlock;
				case 145:	return KeyCode.ScrollLock;
				case 160:	return KeyCode.LeftShift;
				case 161:	return KeyCode.RightShift;
				case 162:	return KeyCode.LeftControl;
				case 163:	return KeyCode.RightControl;
				case 0xBA:	return KeyCode.Semicolon;
				case 0xBB:	return KeyCode.Equals;
				case 0xBC:	return KeyCode.Comma;
				case 0xBD:	return KeyCode.Minus;
				case 0xBE:	return KeyCode.Period;
				case 0xBF:	return KeyCode.Slash;
				case 0xC0:	return KeyCode.BackQuote;
				case 0xDB:	return KeyCode.LeftBracket;
				case 0xDC:	return KeyCode.Backslash;
				case 0xDD:	return KeyCode.RightBracket;
				case 0xDE:	return KeyCode.Quote;
			}
			return KeyCode.None;
		}
	}
}
