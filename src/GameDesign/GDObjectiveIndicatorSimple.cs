/*
 * Exposes a designer-set sprite used to show this object as the target.
 */
using UnityEngine;
using Engine;

namespace GameDesign
{
	public class GDObjectiveIndicatorSimple : GDObjectiveIndicatorComponent
	{
		[Tooltip("The sprite to display when this is the target")]
		[SerializeField] private Sprite m_targetSprite;
		
		public Sprite TargetSprite
		{
			get { return m_targetSprite; }
		}
	}
}
