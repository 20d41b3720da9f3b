/*
 * Tests one button on the owner's gameplay pad in the mode set in the inspector. Each mode maps to
 * the matching pad query for pressed, held or released. The result is false when the context has
 * no owner or the owner has no pad.
 */
using UnityEngine;
using Engine;
namespace GameDesign
{
	[Condition("Input/PadButton")]
	public class GDConditionPadButton : GDConditionInputActive
	{
		/// <summary>
		/// IsPressed is the first member, so an unset serialized field gives that mode.
		/// </summary>
		enum Mode
		{
			IsPressed,
			IsHeld,
			IsReleased
		}
		[SerializeField]
		[Tooltip("The pad button")]
		private CommonGamePad.CommonButtons m_button;

		[SerializeField]
		[Tooltip("The type of action that will trigger the condition")]
		private Mode m_pressMode;

		public CommonGamePad.CommonButtons Button
		{
			get
			{
				return m_button;
			}
		}



		#region Gameplay Members
		public override bool IsFulfilledInternal(ref GDContext context)
		{
			bool result = false;
			GDEntrantObject owner = context.Owner;
			if (owner != null)
			{
				CommonGamePad gamePad = owner.GameplayGamePad();
				if (gamePad != null)
				{
					// A stored mode outside these three cases matches nothing and leaves the
					// result false.
					switch (m_pressMode)
					{
						case Mode.IsPressed:
							result = gamePad.GetButtonPressed(m_button);
							break;
						case Mode.IsHeld:
							result = gamePad.GetButtonHeld(m_button);
							break;
						case Mode.IsReleased:
							result = gamePad.GetButtonReleased(m_button);
							break;
					}
				}
			}
			return result;
		}
		#endregion
	}
}
