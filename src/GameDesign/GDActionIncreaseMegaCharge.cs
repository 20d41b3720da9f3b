/*
 * Adds a fixed amount of mega charge, 5 unless configured otherwise, to one selected object, and
 * does nothing when the selector resolves to no object.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDActionIncreaseMegaCharge : GDAction
	{
        [Tooltip("The object to increase the mega charge of")]
        [SerializeField]
        private GDObjectSelectorSingle m_object;

        [Tooltip("The amount of mega charge to add")]
        [SerializeField]
        private float m_amount = 5;

		public override void Execute(ref GDContext context)
		{
            GDObject objectToProcess = context.SelectObject(m_object);
            if (objectToProcess != null)
            {
                // The amount is added as is, with no tick-rate, critical-hit or modification
                // scaling.
                objectToProcess.IncreaseMegaCharge(m_amount, ref context);
            }
		}
	}
}
