/*
 * Builds up a separate charge for each locally controlled aggressor that keeps hitting the owner,
 * and runs OnReachFullCharge when one charge reaches the threshold. Activation and each refresh
 * add ChargePerRefresh and restart that aggressor's discharge delay. Each update grows the charge
 * while the delay runs and drains it afterwards. It also drops entries that empty or fire, and
 * deactivates the state once no entries remain.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Engine;
using UnityEngine;

namespace GameDesign
{
	public class GDStateChargeable : GDState
	{
		[SerializeField]
		float m_chargePerRefresh;

		[SerializeField]
		float m_chargeThreshold = 100;

		[SerializeField]
		float m_chargePerSecond = 50;

		[SerializeField]
		float m_dischargePerSecond = 50;

		[SerializeField]
		float m_delayBeforeDischarge = 0.5f;

		[SerializeField]
		GDActionArray m_onReachFullCharge = new GDActionArray(1);

		public GDStateChargeable()
		{
		}

		// How much "charge" points are required to trigger OnReachFullCharge.
		public float ChargeThreshold	{ get { return m_chargeThreshold; } }

		// How much charge does being hit give the "charge" points.
		public float ChargePerRefresh	{ get { return m_chargePerRefresh; } }

		// How many "charge" points per second is earned when consistently hit.
		public float ChargePerSecond	{ get { return m_chargePerSecond; } }

		// How many "charge" points per second is lost when NOT hit.
		public float DischargePerSecond	{ get { return m_dischargePerSecond; } }

		// How long after last being hit before discharging starts.
		public float DelayBeforeDischarge	{ get { return m_delayBeforeDischarge; } }

		// Executed when the "charge" points reach the ChargeThreshold.
		public GDActionArray OnReachFullCharge	{ get { return m_onReachFullCharge; } }

		public override GDStateInstance CreateInstance(GDObject owner)
		{
			return new GDStateChargeableInstance(this, owner);
		}
	}

	public class GDStateChargeableInstance : GDStateInstance
	{
		struct ChargeState
		{
			public GDObject Aggressor;
			public float Charge;
			public float DischargeCountdownTimer;
		}

		/// <summary>
		/// Holds one entry per aggressor. Entries are struct copies, so any change must be written
		/// back into the dictionary.
		/// </summary>
		Dictionary<GDObject, ChargeState> m_chargeStates;

		public GDStateChargeableInstance(GDState state, GDObject owner) : base(state, owner)
		{
			m_chargeStates = new Dictionary<GDObject, ChargeState>();
		}

		/// <summary>
		/// Scratch list shared by every instance. It holds a snapshot so the dictionary can be
		/// changed while the entries are processed.
		/// </summary>
		static List<ChargeState> s_tmpStates = new List<ChargeState>(11);

		protected override void OnActivate(ref GDContext context)
		{
			base.OnActivate(ref context);

			var me = m_state as GDStateChargeable;
			var aggressor = context.CurrentAggressor;

			if (aggressor == null)
				aggressor = context.Self;

			// Aggressors that are not locally controlled get no entry. If no entry exists, the
			// first update deactivates the state.
			if (aggressor.IsLocallyControlled)
			{
				var chargeState = new ChargeState();
				chargeState.Charge = me.ChargePerRefresh;
				chargeState.DischargeCountdownTimer = me.DelayBeforeDischarge;
				chargeState.Aggressor = aggressor;
				m_chargeStates[aggressor] = chargeState;
			}
		}

		protected override void OnRefresh(ref GDContext context)
		{
			base.OnRefresh(ref context);

			var me = m_state as GDStateChargeable;
			var aggressor = context.CurrentAggressor;

			if (aggressor == null)
				aggressor = context.Self;

			if (aggressor.IsLocallyControlled)
			{
				ChargeState chargeState;
				// TryGetValue returns a copy, which is written back below in both branches. A
				// missing entry starts from the default struct.
				if (m_chargeStates.TryGetValue(aggressor, out chargeState))
				{
					chargeState.Charge += me.ChargePerRefresh;
					chargeState.DischargeCountdownTimer = me.DelayBeforeDischarge;
				}
				else
				{
					chargeState.Charge = me.ChargePerRefresh;
					chargeState.DischargeCountdownTimer = me.DelayBeforeDischarge;
					chargeState.Aggressor = aggressor;
				}
				m_chargeStates[aggressor] = chargeState;
			}
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();
			s_tmpStates.Clear();
			var me = m_state as GDStateChargeable;

			foreach (var state in m_chargeStates)
			{
				s_tmpStates.Add(state.Value);
			}

			for (int i = s_tmpStates.Count, j = 0; j < i; j++)
			{
				var chargeState = s_tmpStates[j];

				// Increase/Decrease charge
				if (chargeState.DischargeCountdownTimer > 0)
				{
					chargeState.Charge += me.ChargePerSecond * Time.deltaTime;
					chargeState.DischargeCountdownTimer = Mathf.Max(0, chargeState.DischargeCountdownTimer - Time.deltaTime);
				}
				else
				{
					chargeState.Charge -= me.DischargePerSecond * Time.deltaTime;
				}

				// On no charge
				if (chargeState.Charge <= 0)
				{
					m_chargeStates.Remove(chargeState.Aggressor);
				}
				// On reach max charge
				else if (chargeState.Charge >= me.ChargeThreshold)
				{
					// The entry is removed before the actions run, so the next hit from this
					// aggressor starts a fresh charge.
					m_chargeStates.Remove(chargeState.Aggressor);

					var context = m_owner.Context;
					context.CurrentAggressor = s_tmpStates[j].Aggressor;
					me.OnReachFullCharge.Execute(ref context);
				}
				else
				{
					m_chargeStates[chargeState.Aggressor] = chargeState;
				}
			}

			s_tmpStates.Clear();

			// Deactivate when done
			if (m_chargeStates.Count == 0)
			{
				var context = m_owner.Context;
				m_owner.DeactivateState(m_state, GDRemoveStateMode.Clear, GDConstants.DefaultRemoteAffectMode, ref context);
			}
		}
	}
}
