/*
 * Picks the sprite, or keyboard key text, that the UI shows for a controller button, stick
 * direction or trigger, depending on which input device is currently driving a player. Each public
 * overload turns its own input enum into a UiInputIcons value and forwards it to
 * GetButtonIcon(Persona, UiInputIcons, bool). That method loads and caches this asset, finds the
 * device from the persona's input, and indexes a per-device sprite array by the icon's enum value.
 * When the in-game flag is set, gamepad icons are first passed through the persona's control
 * remapping, and keyboard icons are resolved from the key actually bound to the action.
 */
using UnityEngine;
using Object = UnityEngine.Object;

namespace Engine.UI
{
	/// <summary>
	/// Loaded at startup through the game asset system; GetButtonIcon fetches this single instance
	/// lazily and reads both serialized arrays from it.
	/// </summary>
	[GameAsset(GameAssetType.UI, FriendlyName = "UI Input Properties", DrawObjectInspector = true, LoadAtStartup = true) ]
	public class UiInputProperties : ScriptableObject
	{
		/// <summary>
		/// Per-device icon sets, indexed by the device index chosen in GetButtonIcon: 1 for
		/// Xbox-style and Unity pads, 2 for PS4 pads, 3 for Steam pads and 4 for keyboard or mouse.
		/// Inside each set, ButtonSprites is indexed by the UiInputIcons value, so its order must
		/// follow that enum.
		/// </summary>
		[SerializeField] protected UiButtonIconArray m_array;
		/// <summary>
		/// Sprites for keyboard keys. Index i pairs with s_VirtualKeyIds[i]. Slots 0 and 1 also
		/// serve as the fallback sprites that ProcessKeyboardIcons uses for unmatched keys and for
		/// keys drawn as text.
		/// </summary>
		[SerializeField] protected UiKeyboardIconsArray m_keyboardIconsArray;
		/// <summary>
		/// Key codes compared against the value from KeyboardWin.GetKeyForKnownAction. A match at
		/// position i selects KeyboardIconsArray[i]; for example, a key of 162 sits at position 5
		/// and so yields sprite 5.
		/// </summary>
		private static readonly int[] s_VirtualKeyIds = new int[] {
			1000, 1001, 48, 57, 8, 162, 46, 40, 35, 13, 27,
			112, 113, 114, 115, 116, 117, 118, 119, 120, 121, 122, 123,
			36, 37, 39, 160, 161, 32, 9, 38, 163, 20, 18, 45, 33, 34, 44, 145, 19, 144,
		};

		/// <summary>
		/// Cached asset instance, shared by every static lookup. The lookup retries it on each call
		/// while it is still null.
		/// </summary>
		static private UiInputProperties s_properties = null;
		public UiKeyboardIconsArray KeyboardIconsArray
		{
			get
			{
				return m_keyboardIconsArray;
			}
			set
			{
				m_keyboardIconsArray = value;
			}
		}

		/// <summary>
		/// Translates a UI input type into an icon id without touching any device state. Values
		/// outside the ten listed cases give UiInputIcons.Unknown.
		/// </summary>
		static public UiInputIcons GetButtonId( UiInput.EInputType id )
		{
			UiInputIcons retVal = UiInputIcons.Unknown;
			switch (id)
			{
				case UiInput.EInputType.A:
					retVal = UiInputIcons.A;
					break;
				case UiInput.EInputType.B:
					retVal = UiInputIcons.B;
					break;
				case UiInput.EInputType.X:
					retVal = UiInputIcons.X;
					break;
				case UiInput.EInputType.Y:
					retVal = UiInputIcons.Y;
					break;
				case UiInput.EInputType.LB:
					retVal = UiInputIcons.LB;
					break;
				case UiInput.EInputType.RB:
					retVal = UiInputIcons.RB;
					break;
				case UiInput.EInputType.LT:
					retVal = UiInputIcons.LT;
					break;
				case UiInput.EInputType.RT:
					retVal = UiInputIcons.RT;
					break;
				case UiInput.EInputType.Start:
					retVal = UiInputIcons.Start;
					break;
				case UiInput.EInputType.Back:
					retVal = UiInputIcons.Back;
					break;
				default:
					break;
			}
			return retVal;
		}

		/// <summary>
		/// Picks the icon for one direction of an axis: Positive gives right/up and Negative gives
		/// left/down for sticks and D-pad, while both trigger axes give LT or RT whatever the
		/// direction. Any other direction or axis returns null. The last argument is forwarded as
		/// the in-game flag of the core overload.
		/// </summary>
		static public UiKeyIconData GetButtonIcon(Player.Persona persona, CommonGamePad.CommonAxes id, CommonAxisDirections directionId, bool isGamePad = false)
		{
			UiKeyIconData retVal = null;

			switch (directionId)
			{
				case CommonAxisDirections.Positive:
					switch (id)
					{
						case CommonGamePad.CommonAxes.AXIS_LEFT_STICK_X:
							retVal = GetButtonIcon(persona, UiInputIcons.L3_Right, isGamePad);
							break;
						case CommonGamePad.CommonAxes.AXIS_LEFT_STICK_Y:
							retVal = GetButtonIcon(persona, UiInputIcons.L3_Up, isGamePad);
							break;
						case CommonGamePad.CommonAxes.AXIS_RIGHT_STICK_X:
							retVal = GetButtonIcon(persona, UiInputIcons.R3_Right, isGamePad);
							break;
						case CommonGamePad.CommonAxes.AXIS_RIGHT_STICK_Y:
							retVal = GetButtonIcon(persona, UiInputIcons.R3_Up, isGamePad);
							break;
						case CommonGamePad.CommonAxes.AXIS_DPAD_X:
							retVal = GetButtonIcon(persona, UiInputIcons.Dpad_Right, isGamePad);
							break;
						case CommonGamePad.CommonAxes.AXIS_DPAD_Y:
							retVal = GetButtonIcon(persona, UiInputIcons.Dpad_Up, isGamePad);
							break;
						case CommonGamePad.CommonAxes.AXIS_LEFT_TRIGGER:
							retVal = GetButtonIcon(persona, UiInputIcons.LT, isGamePad);
							break;
						case CommonGamePad.CommonAxes.AXIS_RIGHT_TRIGGER:
							retVal = GetButtonIcon(persona, UiInputIcons.RT, isGamePad);
							break;
					}
					break;
				case CommonAxisDirections.Negative:
					switch (id)
					{
						case CommonGamePad.CommonAxes.AXIS_LEFT_STICK_X:
							retVal = GetButtonIcon(persona, UiInputIcons.L3_Left, isGamePad);
							break;
						case CommonGamePad.CommonAxes.AXIS_LEFT_STICK_Y:
							retVal = GetButtonIcon(persona, UiInputIcons.L3_Down, isGamePad);
							break;
						case CommonGamePad.CommonAxes.AXIS_RIGHT_STICK_X:
							retVal = GetButtonIcon(persona, UiInputIcons.R3_Left, isGamePad);
							break;
						case CommonGamePad.CommonAxes.AXIS_RIGHT_STICK_Y:
							retVal = GetButtonIcon(persona, UiInputIcons.R3_Down, isGamePad);
							break;
						case CommonGamePad.CommonAxes.AXIS_DPAD_X:
							retVal = GetButtonIcon(persona, UiInputIcons.Dpad_Left, isGamePad);
							break;
						case CommonGamePad.CommonAxes.AXIS_DPAD_Y:
							retVal = GetButtonIcon(persona, UiInputIcons.Dpad_Down, isGamePad);
							break;
						case CommonGamePad.CommonAxes.AXIS_LEFT_TRIGGER:
							retVal = GetButtonIcon(persona, UiInputIcons.LT, isGamePad);
							break;
						case CommonGamePad.CommonAxes.AXIS_RIGHT_TRIGGER:
							retVal = GetButtonIcon(persona, UiInputIcons.RT, isGamePad);
							break;
					}
					break;
			}
			return retVal;
		}

		/// <summary>
		/// Maps gamepad buttons to icons; the stick clicks become L3 and R3. Unlisted buttons
		/// return null instead of an icon.
		/// </summary>
		static public UiKeyIconData GetButtonIcon(Player.Persona persona, CommonGamePad.CommonButtons id, bool isGamePad = false)
		{
			UiKeyIconData retVal = null;
			switch (id)
			{
				case CommonGamePad.CommonButtons.BUTTON_A:
					retVal = GetButtonIcon(persona, UiInputIcons.A, isGamePad);
					break;
				case CommonGamePad.CommonButtons.BUTTON_B:
					retVal = GetButtonIcon(persona, UiInputIcons.B, isGamePad);
					break;
				case CommonGamePad.CommonButtons.BUTTON_X:
					retVal = GetButtonIcon(persona, UiInputIcons.X, isGamePad);
					break;
				case CommonGamePad.CommonButtons.BUTTON_Y:
					retVal = GetButtonIcon(persona, UiInputIcons.Y, isGamePad);
					break;
				case CommonGamePad.CommonButtons.BUTTON_LEFT_BUMPER:
					retVal = GetButtonIcon(persona, UiInputIcons.LB, isGamePad);
					break;
				case CommonGamePad.CommonButtons.BUTTON_RIGHT_BUMPER:
					retVal = GetButtonIcon(persona, UiInputIcons.RB, isGamePad);
					break;
				case CommonGamePad.CommonButtons.BUTTON_LEFT_STICK:
					retVal = GetButtonIcon(persona, UiInputIcons.L3, isGamePad);
					break;
				case CommonGamePad.CommonButtons.BUTTON_RIGHT_STICK:
					retVal = GetButtonIcon(persona, UiInputIcons.R3, isGamePad);
					break;
				case CommonGamePad.CommonButtons.BUTTON_START_BUTTON:
					retVal = GetButtonIcon(persona, UiInputIcons.Start, isGamePad);
					break;
				case CommonGamePad.CommonButtons.BUTTON_BACK_BUTTON:
					retVal = GetButtonIcon(persona, UiInputIcons.Back, isGamePad);
					break;
				default:
					break;
			}
			return retVal;
		}

		/// <summary>
		/// Covers the same ten cases as GetButtonId, but an unlisted value returns null rather than
		/// the Unknown icon.
		/// </summary>
		static public UiKeyIconData GetButtonIcon( Player.Persona persona, UiInput.EInputType id, bool isGamePad = false )
		{
			UiKeyIconData retVal = null;
			switch (id)
			{
				case UiInput.EInputType.A:
					retVal = GetButtonIcon(persona, UiInputIcons.A, isGamePad);
					break;
				case UiInput.EInputType.B:
					retVal = GetButtonIcon(persona, UiInputIcons.B, isGamePad);
					break;
				case UiInput.EInputType.X:
					retVal = GetButtonIcon(persona, UiInputIcons.X, isGamePad);
					break;
				case UiInput.EInputType.Y:
					retVal = GetButtonIcon(persona, UiInputIcons.Y, isGamePad);
					break;
				case UiInput.EInputType.LB:
					retVal = GetButtonIcon(persona, UiInputIcons.LB, isGamePad);
					break;
				case UiInput.EInputType.RB:
					retVal = GetButtonIcon(persona, UiInputIcons.RB, isGamePad);
					break;
				case UiInput.EInputType.LT:
					retVal = GetButtonIcon(persona, UiInputIcons.LT, isGamePad);
					break;
				case UiInput.EInputType.RT:
					retVal = GetButtonIcon(persona, UiInputIcons.RT, isGamePad);
					break;
				case UiInput.EInputType.Start:
					retVal = GetButtonIcon(persona, UiInputIcons.Start, isGamePad);
					break;
				case UiInput.EInputType.Back:
					retVal = GetButtonIcon(persona, UiInputIcons.Back, isGamePad);
					break;
				default:
					break;
			}
			return retVal;
		}

		/// <summary>
		/// Core lookup that the other overloads call. It returns null only when the asset cannot be
		/// found. When isInGame is true, gamepad ids are remapped and keyboard ids are resolved
		/// from key bindings; without it, the device's default sprite for id is used directly.
		/// </summary>
		static public UiKeyIconData GetButtonIcon(Player.Persona persona, UiInputIcons id, bool isInGame = false)
		{
			// Lazy load: the first call that finds the asset caches it for later calls.
			if (s_properties == null)
			{
				s_properties = GameAssetSystem.GetAsset<UiInputProperties>();
			}
			if (s_properties != null)
			{
				int deviceIdx = 4;		// Fall back to Keyboard, if there is no device
				if (persona == null)
				{
					// A null persona means the local lead player, so UI code can ask without
					// knowing which player it is for.
					persona = Player.PersonaManager.Instance().LocalLeadPersona;
				}

				bool hasFoundController = false; // flag to indicate whether we have found a connected controller

				if (persona != null)
				{
					InputProvider provider = persona.LastInput;
					// Read before the provider is chosen, so the remapping always uses this
					// persona's mapping whichever provider ends up being used.
					int mappingId = persona.InputCollector.GetMappingId();
					// With no last input yet, the first currently attached provider stands in; an
					// empty list leaves provider null and falls through to the global fallback
					// below.
					if (provider == null)
					{
						var lst = persona.InputCollector.GetCurrentProviders();
						if (lst.Count > 0)
						{
							provider = lst[0];
						}
					}
					if (provider != null)
					{
						GameInputModule.eDeviceType deviceType = provider.GetDeviceType();
						switch (deviceType)
						{
							case GameInputModule.eDeviceType.XInputPad:
							case GameInputModule.eDeviceType.XbOnePad:
							case GameInputModule.eDeviceType.UnityPad:
								deviceIdx = 1;
								hasFoundController = true;
								// Only in-game prompts follow the player's control scheme; menu
								// prompts keep the physical button. For example, with mappingId 1,
								// A is shown as RT.
								if (isInGame)
								{
									id = GetRemappedButtons(id, mappingId);
								}
								break;
							case GameInputModule.eDeviceType.PS4Pad:
								deviceIdx = 2;
								hasFoundController = true;
								if (isInGame)
								{
									id = GetRemappedButtons(id, mappingId);
								}
								break;
							case GameInputModule.eDeviceType.SteamPad:
								deviceIdx = 3;
								hasFoundController = true;
								if (isInGame)
								{
									id = GetRemappedButtons(id, mappingId);
								}
								break;
							case GameInputModule.eDeviceType.Keyboard:
								deviceIdx = 4;
								hasFoundController = true;
								// Returns early, so keyboard in-game prompts never reach the
								// per-device sprite array below.
								if (isInGame)
								{
									return ProcessKeyboardIcons(provider, id);
								}
								break;
							default:
								break;
						}
					}
				}
				// Reached when there is no persona, no provider, or a device type outside the
				// handled cases (for example Mouse). The game-wide last valid provider then
				// decides the index, and Mouse counts as keyboard. If there is no such provider,
				// index 4 stays in place.
				if (!hasFoundController)
				{
					var lastInput = GameInputModule.Instance().LastValidInputProvider;
					if (lastInput != null)
					{
						GameInputModule.eDeviceType deviceType = lastInput.GetDeviceType();
						switch (deviceType)
						{
							case GameInputModule.eDeviceType.SteamPad:
								deviceIdx = 3;
								break;
							case GameInputModule.eDeviceType.XInputPad:
							case GameInputModule.eDeviceType.XbOnePad:
							case GameInputModule.eDeviceType.UnityPad:
								if (deviceIdx != 3)
									deviceIdx = 1;
								break;
							case GameInputModule.eDeviceType.Keyboard:
							case GameInputModule.eDeviceType.Mouse:
								if (deviceIdx != 3 && deviceIdx != 1)
									deviceIdx = 4;
								break;
						}
					}
				}
				UiButtonIcons deviceBtnIcons = s_properties.m_array[deviceIdx];
				// The enum value indexes the sprite array directly: UiInputIcons.A shows whatever
				// sprite sits at position (int)UiInputIcons.A in the chosen device's set.
				return new UiKeyIconData(deviceBtnIcons.ButtonSprites[(int)id]);
			}

			return null;
		}

		/// <summary>
		/// Resolves an in-game keyboard prompt from the key bound to the matching game action, in
		/// three tiers: a dedicated sprite for known key codes, then slot 1 with the key's name as
		/// text, then slot 0 with empty text.
		/// </summary>
		private static UiKeyIconData ProcessKeyboardIcons(InputProvider provider, UiInputIcons id)
		{
			KeyboardWin.KnownActions action = KeyboardWin.KnownActions.ButtonA;
			switch (id)
			{
				case UiInputIcons.L3_Left:
					action = KeyboardWin.KnownActions.GameLeftStickLeft;
					break;
				case UiInputIcons.L3_Right:
					action = KeyboardWin.KnownActions.GameLeftStickRight;
					break;
				case UiInputIcons.LT:
					action = KeyboardWin.KnownActions.GameLT;
					break;
				case UiInputIcons.RT:
					action = KeyboardWin.KnownActions.GameRT;
					break;
				case UiInputIcons.Dpad_Left:
					action = KeyboardWin.KnownActions.GameDpadLeft;
					break;
				case UiInputIcons.Dpad_Right:
					action = KeyboardWin.KnownActions.GameDpadRight;
					break;
				case UiInputIcons.Dpad_Up:
					action = KeyboardWin.KnownActions.GameDpadUp;
					break;
				case UiInputIcons.Dpad_Down:
					action = KeyboardWin.KnownActions.GameDpadDown;
					break;
				case UiInputIcons.A:
					action = KeyboardWin.KnownActions.GameButtonA;
					break;
				case UiInputIcons.X:
					action = KeyboardWin.KnownActions.GameButtonX;
					break;
				case UiInputIcons.B:
					action = KeyboardWin.KnownActions.GameButtonB;
					break;
				case UiInputIcons.Y:
					action = KeyboardWin.KnownActions.GameButtonY;
					break;
			}

			// Ids not listed above keep ButtonA. They return null exactly when ButtonA is the zero
			// member of KnownActions.
			if (action != 0)
			{
				// Expects the provider the caller chose to be a KeyboardWin. The caller reaches here
				// only after that provider reported the Keyboard device type.
				KeyboardWin keyboard = (provider as KeyboardWin);

				int key = keyboard.GetKeyForKnownAction(action);

				// check if it maps to a preset array of icons
				int arrayLength = s_properties.KeyboardIconsArray.Count;
				// The loop runs for as many entries as KeyboardIconsArray holds and indexes
				// s_VirtualKeyIds with the same counter, so the two arrays are read in parallel.
				for (int i = 0; i < arrayLength; i++)
				{
					if (key == s_VirtualKeyIds[i])
					{
						return new UiKeyIconData(s_properties.KeyboardIconsArray[i]);
					}
				}

				// otherwise try and find it from the known list of keys...
				bool isTranslated = false;
				string keyName = string.Empty;
				string buttonText = string.Empty;
				// Keys without a dedicated sprite are looked up by name. The flag says whether the
				// name is a localisation key that must be translated before display.
				bool hasMatch = keyboard.GetNameForKey(key, out keyName, out isTranslated);
				if (hasMatch)
				{
					//output icon as text
					if (isTranslated)
					{
						buttonText = Localisation.GetTranslation(keyName);
					}
					else
					{
						buttonText = keyName;
					}
					// The returned data carries the key code and text as well as the sprite, so
					// the UI can draw the text over the generic key sprite.
					return new UiKeyIconData(s_properties.KeyboardIconsArray[1], key, buttonText);
				}

				// failing that, return unknown key icon
				return new UiKeyIconData(s_properties.KeyboardIconsArray[0], key, buttonText);
			}
			return null;
		}

		/// <summary>
		/// Converts an icon id into the button that performs the same action under control scheme
		/// mappingId. Stick directions, stick clicks, Start and Back pass through every scheme
		/// unchanged.
		/// </summary>
		private static UiInputIcons GetRemappedButtons(UiInputIcons id, int mappingId)
		{
			switch (mappingId)
			{
				// Mapping 0, and any id without a case, keeps the physical button.
				case 0: // players default settings
				default:
					break;
				// Face buttons move onto the shoulders (A to RT, B to RB, X to LB, Y to LT), and
				// the shoulders move back onto face buttons (RT to A, RB to Y, LB to X, LT to B).
				// So B and RB, and Y and LT, do not simply swap.
				case 1:	// CTL_TYPE_A
					//NOTE: D-Pad and Left Stick are not remapped in game logic
					if (id == UiInputIcons.A)
						return UiInputIcons.RT;
					if (id == UiInputIcons.B)
						return UiInputIcons.RB;
					if (id == UiInputIcons.X)
						return UiInputIcons.LB;
					if (id == UiInputIcons.Y)
						return UiInputIcons.LT;
					if (id == UiInputIcons.Dpad_Down)
						return UiInputIcons.Dpad_Down;
					if (id == UiInputIcons.Dpad_Left)
						return UiInputIcons.Dpad_Left;
					if (id == UiInputIcons.Dpad_Right)
						return UiInputIcons.Dpad_Right;
					if (id == UiInputIcons.Dpad_Up)
						return UiInputIcons.Dpad_Up;
					if (id == UiInputIcons.RB)
						return UiInputIcons.Y;
					if (id == UiInputIcons.RT)
						return UiInputIcons.A;
					if (id == UiInputIcons.LB)
						return UiInputIcons.X;
					if (id == UiInputIcons.LT)
						return UiInputIcons.B;
					break;
				// Each face button swaps with the D-pad direction in the same position (A and
				// Dpad_Down, B and Dpad_Right, X and Dpad_Left, Y and Dpad_Up); the shoulders map
				// to themselves.
				case 2:	// CTL_TYPE_B	note swapped D-Pad
						//NOTE: Left Stick is not remapped in game logic 
					if (id == UiInputIcons.A)
						return UiInputIcons.Dpad_Down;
					if (id == UiInputIcons.B)
						return UiInputIcons.Dpad_Right;
					if (id == UiInputIcons.X)
						return UiInputIcons.Dpad_Left;
					if (id == UiInputIcons.Y)
						return UiInputIcons.Dpad_Up;
					if (id == UiInputIcons.Dpad_Down)
						return UiInputIcons.A;
					if (id == UiInputIcons.Dpad_Left)
						return UiInputIcons.X;
					if (id == UiInputIcons.Dpad_Right)
						return UiInputIcons.B;
					if (id == UiInputIcons.Dpad_Up)
						return UiInputIcons.Y;
					if (id == UiInputIcons.RB)
						return UiInputIcons.RB;
					if (id == UiInputIcons.RT)
						return UiInputIcons.RT;
					if (id == UiInputIcons.LB)
						return UiInputIcons.LB;
					if (id == UiInputIcons.LT)
						return UiInputIcons.LT;
					break;
				// Three-way rotation: face buttons go to the shoulders as in mapping 1, the D-pad
				// goes to face buttons as in mapping 2, and the shoulders go to the D-pad (RB to
				// Dpad_Right, RT to Dpad_Up, LB to Dpad_Left, LT to Dpad_Down).
				case 3:	// CTL_TYPE_C	note swapped bumpers and D-Pad.
						//NOTE: Left Stick is not remapped in game logic 
					if (id == UiInputIcons.A)
						return UiInputIcons.RT;
					if (id == UiInputIcons.B)
						return UiInputIcons.RB;
					if (id == UiInputIcons.X)
						return UiInputIcons.LB;
					if (id == UiInputIcons.Y)
						return UiInputIcons.LT;
					if (id == UiInputIcons.Dpad_Down)
						return UiInputIcons.A;
					if (id == UiInputIcons.Dpad_Left)
						return UiInputIcons.X;
					if (id == UiInputIcons.Dpad_Right)
						return UiInputIcons.B;
					if (id == UiInputIcons.Dpad_Up)
						return UiInputIcons.Y;
					if (id == UiInputIcons.RB)
						return UiInputIcons.Dpad_Right;
					if (id == UiInputIcons.RT)
						return UiInputIcons.Dpad_Up;
					if (id == UiInputIcons.LB)
						return UiInputIcons.Dpad_Left;
					if (id == UiInputIcons.LT)
						return UiInputIcons.Dpad_Down;
					break;
			}

			// Ids not matched by the selected scheme are returned unchanged.
			return id;
		}

		/// <summary>
		/// Always throws. Its body only has to mention the Sprite constructor so that an
		/// ahead-of-time compiler keeps code for it.
		/// </summary>
		static public void AOTCodeGenerationHelper()
		{
			new Sprite();
			throw new System.InvalidOperationException("You should never actually call this function - it exists for AOT reasons");
		}
	}

	/// <summary>
	/// Result of an icon lookup: a sprite, plus a key code and display text for keyboard prompts.
	/// </summary>
	[System.Serializable]
	public class UiKeyIconData
	{
		/// <summary>
		/// Gamepad results pass only the sprite, leaving key id -1 and empty text. Keyboard results
		/// that fall back to a generic sprite also pass the key code and name.
		/// </summary>
		public UiKeyIconData(Sprite sprite = null, int id = -1, string text = "")
		{
			m_iconSprite = sprite;
			m_virtualKeyId = id;
			m_buttonString = text;
		}
		public int VirtualKeyId
		{
			get
			{
				return m_virtualKeyId;
			}
			set
			{
				m_virtualKeyId = value;
			}
		}
		public Sprite IconSprite
		{
			get
			{
				return m_iconSprite;
			}
			set
			{
				m_iconSprite = value;
			}
		}
		public string ButtonString
		{
			get
			{
				return m_buttonString;
			}
			set
			{
				m_buttonString = value;
			}
		}

		private Sprite m_iconSprite;
		private string m_buttonString = string.Empty;
		/// <summary>
		/// -1 means no keyboard key is attached to this icon.
		/// </summary>
		private int m_virtualKeyId = -1;
	}
}
