/*
 * Feeds the elimination air-strike targeting HUD for an entrant. It holds targeting state values
 * set through public properties, decides whether targeting should show, and reads left-stick input
 * and the configured fire button from the entrant's gameplay gamepad. The entrant and gamepad are
 * cached once at initialisation. A non-entrant object gives an invalid controller, and a missing
 * input collector gives zero input and no fire.
 */
namespace GameDesign
{
	using Engine;
	using UI;
	using UnityEngine;

	public class GDOsdEliminationTargetController : GDOsdComponent
	{
		[TooltipAttribute("Which button to press to trigger the airstrike once locked on")]		  
		[SerializeField]
		private CommonGamePad.CommonButtons m_fireButton;
		private GDEntrantObject m_entrantObject;
		private GameplayGamePad m_vehicleInput;
		EliminationAirStrikeTarget.ETargetingState m_targetingState;
		/// <summary>
		/// These are stored only through the public properties; nothing in this class reads or
		/// changes them.
		/// </summary>
		private float m_targetingStateTween;
		private float m_targetingStateDuration;

		public EliminationAirStrikeTarget.ETargetingState TargetingState
		{
			set { m_targetingState = value; }
			get { return m_targetingState; }
		}

		public float TargetingStateTween
		{
			set { m_targetingStateTween = value; }
			get { return m_targetingStateTween; }
		}

		public float TargetingStateDuration
		{
			set { m_targetingStateDuration = value; }
			get { return m_targetingStateDuration; }
		}

		public CommonGamePad.CommonButtons FireButton
		{
			get { return m_fireButton; }
		}

		public override void InitialiseComponent(GDObject self)
		{
			base.InitialiseComponent(self);

			if (self is GDEntrantObject)
			{
				m_entrantObject = self as GDEntrantObject;
			}
			else { }

			m_vehicleInput = null;
			if (m_entrantObject != null && m_entrantObject.GetInputCollector() != null)
			{
				m_vehicleInput = m_entrantObject.GetInputCollector().GameplayGamePad;
			}
		}

		public bool IsValidController()
		{
			if (m_entrantObject != null)
			{
				Player.Persona persona = m_entrantObject.Persona;
				// Only a local persona that is not an NPC counts as a valid controller.
				if (persona != null && persona.IsLocal && !persona.IsNPC)
				{
					return true;
				}
			}

			return false;
		}

		public bool IsTargettingActive()
		{
			bool isActive = false;

			if (IsValidController())
			{
				// Only display targeting UI if our current vehicle is destroyed, and enemies remain alive on the level
				if (m_entrantObject.Vehicle == null || m_entrantObject.Vehicle.IsDestroyed)
				{
					Gameplay.EntrantSystem entrantSystem = Gameplay.EntrantSystem.Instance();
					if (entrantSystem != null)
					{
						int playerCount = 0;
						int entrantCount = entrantSystem.GetEntrantCount();
						for (int i = 0; i < entrantCount; ++i)
						{
							GDEntrantObject entrant = entrantSystem.GetEntrant(i);
							if (entrant != m_entrantObject)
							{
								// Counts only other entrants whose vehicle exists and is not
								// destroyed; each entrant returned for an index below the count is
								// dereferenced, so it must be non-null.
								if (entrant.Vehicle != null && !entrant.Vehicle.IsDestroyed)
								{
									playerCount++;
								}
							}
						}
						// Needs more than one other live vehicle: with two survivors besides this
						// entrant targeting is active, with only one it is not.
						isActive = (playerCount > 1);
					}
				}
			}

			return isActive;
		}

		public void GetInput(ref Vector2 inputVector)
		{
			inputVector.x = 0.0f;
			inputVector.y = 0.0f;

			if (m_vehicleInput != null)
			{
				inputVector.x = m_vehicleInput.GetAxisValue(CommonGamePad.CommonAxes.AXIS_LEFT_STICK_X);
				inputVector.y = m_vehicleInput.GetAxisValue(CommonGamePad.CommonAxes.AXIS_LEFT_STICK_Y);
			}
		}

		public bool GetFirePressed()
		{
			bool pressed = false;
			if (m_vehicleInput != null)
			{
				// Uses the held state, so this stays true on every frame the button is down.
				pressed = m_vehicleInput.GetButtonHeld(m_fireButton);
			}
			return pressed;
		}

		public int GetColorIndex()
		{
			// Stays -1 when there is no entrant or persona; otherwise it is the lobby index from
			// the persona's lobby data.
			int colorIndex = -1;

			if (m_entrantObject != null && m_entrantObject.Persona != null)
			{
				Player.DAOLobby lobbyDAO = m_entrantObject.Persona.GetDAO<Player.DAOLobby>();
				colorIndex = lobbyDAO.LobbyIndex;
			}

			return colorIndex;
		}
	};

}
