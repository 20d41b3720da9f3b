/*
 * Holds inspector data for a catapult contraption: a firing delay and two action arrays, each
 * exposed read-only through a property. Nothing in this class runs the actions or applies the
 * delay.
 */
using UnityEngine;

using Engine;
namespace GameDesign
{
	public class GDContraptionCatapult : GDContraption
	{
		/// <summary>
		/// Read through DelayToFire, and defaults to 1.0.
		/// </summary>
		[SerializeField]
		private float m_DelayToFire = 1.00f;

		[Tooltip("Called when the contraption is activated, both at the start of a level if 'Start Active' is set on the component, and when an ActivateObject action is called on the contraption")]
		[ExtendedArrayColour(0x9BDDDB)]
		[SerializeField]
		GDActionArray m_onActivate = new GDActionArray(0);

		/// <summary>
		/// Exposed as OnTrigger; the property name differs from the field name.
		/// </summary>
		[SerializeField]
		[Tooltip("Called when the someone first drives on to the catapult, and the animation begins")]
		[ExtendedArrayColour(0x9BDDDB)]
		GDActionArray m_onTriggered = new GDActionArray(0);

		public float DelayToFire
		{
			get { return m_DelayToFire; }
		}
		public GDActionArray OnActivate
		{
			get
			{
				return m_onActivate;
			}
		}

		/// <summary>
		/// Returns the m_onTriggered array itself rather than a copy made here.
		/// </summary>
		public GDActionArray OnTrigger
		{
			get
			{
				return m_onTriggered;
			}
		}
	}

}
