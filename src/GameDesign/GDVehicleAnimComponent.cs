/*
 * Turns a vehicle's configured animation name lists into hash sets during initialisation, and
 * plays or stops each set as FX on the owning object. For a GDVehicleObject it also follows the
 * entrant's player flow. Entering StartingBlocks or EliminationCountdown plays the start-line set
 * in racing games and the idle set otherwise, and leaving those states stops that set. Avatar
 * vehicles only get the sets and depend on the public play and stop calls.
 */
using UnityEngine;
using System.Collections.Generic;
using Gameplay;
using Engine;
using Engine.Audio;

namespace GameDesign
{
	public class GDVehicleAnimComponent : GDComponent
	{
		private GDVehicleObject m_vehicle;
		private GDAvatarVehicleObject m_avatarVehicle;

		private HashSet<int> m_idleAnimHashes;
		private HashSet<int> m_startLineAnimHashes;
		private HashSet<int> m_podiumAnimHashes;
		private HashSet<int> m_podiumBattleAnimHashes;
		private HashSet<int> m_victoryAnimHashes;
		private HashSet<int> m_defeatAnimHashes;

		public GDVehicleAnimComponent()
		{
		}

		/// <summary>
		/// Computed once so that this component updates right after the player flow component.
		/// </summary>
		static readonly int s_updateOrder = GDPlayerFlowComponent.UpdateOrder + 1;
		public override int GetUpdateOrder()
		{
			return s_updateOrder;
		}

		/// <summary>
		/// Takes its animations from the GDVehicleObject setup, or from the avatar vehicle setup
		/// when self is not a GDVehicleObject.
		/// </summary>
		public override void InitialiseComponent(GDObject self)
		{
			base.InitialiseComponent(self);
			m_vehicle = self as GDVehicleObject;
			m_avatarVehicle = self as GDAvatarVehicleObject;

			GDVehicleAnimations Anims = null;
			if (m_vehicle != null)
			{
				Anims = m_vehicle.VehicleSetup.VehicleAnimations;
			} 
			else
			{
				Anims = m_avatarVehicle.VehicleSetup.VehicleAnimations;
			}

			// The sets are always created, so play and stop calls see empty sets rather than null
			// when no animations are configured.
			m_idleAnimHashes = new HashSet<int>();
			m_startLineAnimHashes = new HashSet<int>();
			m_podiumAnimHashes = new HashSet<int>();
			m_podiumBattleAnimHashes = new HashSet<int>();
			m_victoryAnimHashes = new HashSet<int>();
			m_defeatAnimHashes = new HashSet<int>();
			if(Anims != null)
			{
				int animStringCount = Anims.IdleFX.Length;
				for(int i = 0; i < animStringCount; ++i)
				{
					// A HashSet stores each hash once, so a name listed twice is played once.
					m_idleAnimHashes.Add(HashUtils.HashString(Anims.IdleFX[i]));
				}

				animStringCount = Anims.StartLineFX.Length;
				for(int i = 0; i < animStringCount; ++i)
				{
					m_startLineAnimHashes.Add(HashUtils.HashString(Anims.StartLineFX[i]));
				}

				animStringCount = Anims.PodiumAnim.Length;
				for(int i = 0; i < animStringCount; ++i)
				{
					m_podiumAnimHashes.Add(HashUtils.HashString(Anims.PodiumAnim[i]));
				}

				animStringCount = Anims.PodiumBattleAnim.Length;
				for(int i = 0; i < animStringCount; ++i)
				{
					m_podiumBattleAnimHashes.Add(HashUtils.HashString(Anims.PodiumBattleAnim[i]));
				}

				animStringCount = Anims.VictoryFX.Length;
				for(int i = 0; i < animStringCount; ++i)
				{
					m_victoryAnimHashes.Add(HashUtils.HashString(Anims.VictoryFX[i]));
				}

				animStringCount = Anims.DefeatFX.Length;
				for(int i = 0; i < animStringCount; ++i)
				{
					m_defeatAnimHashes.Add(HashUtils.HashString(Anims.DefeatFX[i]));
				}

			}

			if(m_vehicle != null) // for now, all idle anims should be handled by the vehicle, since avatar vehicles only show the podium
			{
				PlayerFlow playerFlow = m_vehicle.Entrant.PlayerFlow.PlayerFlow;
				if(playerFlow != null)
				{
					playerFlow.OnStateChanged += OnPlayerFlowStateStateChanged;

					// The state event only reports later changes, so a component initialised
					// mid-countdown starts its animation here.
					if(playerFlow.CurrentState == EPlayerFlowState.StartingBlocks || playerFlow.CurrentState == EPlayerFlowState.EliminationCountdown)
					{
						if(LevelLoadingContext.Instance().GameArchetype == EGameArchetype.Racing)
						{
							PlayStartLineAnim();
						}
						else
						{
							PlayIdleAnim();
						}
					}
				}
			}
		}

		/// <summary>
		/// Unsubscribes from the same PlayerFlow that InitialiseComponent subscribed to, looked up
		/// through the entrant again.
		/// </summary>
		public override void OnDestroyComponent()
		{
			base.OnDestroyComponent();
			if(m_vehicle != null)
			{
				PlayerFlow playerFlow = m_vehicle.Entrant.PlayerFlow.PlayerFlow;
				if(playerFlow != null)
				{
					playerFlow.OnStateChanged -= OnPlayerFlowStateStateChanged;
				}
			}
		}

		public void PlayVictoryAnim()
		{
			m_self.PlayFX(m_victoryAnimHashes);
		}

		public void PlayDefeatAnim()
		{
			m_self.PlayFX(m_defeatAnimHashes);
		}

		public void StopDefeatAnim()
		{
			m_self.StopFX(m_defeatAnimHashes, false);
		}

		public void PlayIdleAnim()
		{
			m_self.PlayFX(m_idleAnimHashes);
		}

		public void StopIdleAnim()
		{
			m_self.StopFX(m_idleAnimHashes, false);
		}

		public void PlayStartLineAnim()
		{
			m_self.PlayFX(m_startLineAnimHashes);
		}

		public void StopStartLineAnim()
		{
			m_self.StopFX(m_startLineAnimHashes, false);
		}

		public void PlayPodiumAnim()
		{
			m_self.PlayFX(m_podiumAnimHashes);
		}

		public void StopPodiumAnim()
		{
			m_self.StopFX(m_podiumAnimHashes, false);
		}

		public void PlayBattlePodiumAnim()
		{
			m_self.PlayFX(m_podiumBattleAnimHashes);
		}

		public void StopBattlePodiumAnim()
		{
			m_self.StopFX(m_podiumBattleAnimHashes, false);
		}

		/// <summary>
		/// The old state's set is stopped before the new state's set is played. Moving from
		/// StartingBlocks to EliminationCountdown in a racing game therefore stops and then
		/// restarts the start-line set. The game archetype is read again on each change.
		/// </summary>
		private void OnPlayerFlowStateStateChanged(EPlayerFlowState previousState, EPlayerFlowState newState)
		{
			switch(previousState)
			{
			case EPlayerFlowState.StartingBlocks:
			case EPlayerFlowState.EliminationCountdown:
				if(LevelLoadingContext.Instance().GameArchetype == EGameArchetype.Racing)
				{
					StopStartLineAnim();
				}
				else
				{
					StopIdleAnim();
				}
				break;
			}
			switch(newState)
			{
			case EPlayerFlowState.StartingBlocks:
			case EPlayerFlowState.EliminationCountdown:
				if(LevelLoadingContext.Instance().GameArchetype == EGameArchetype.Racing)
				{
					PlayStartLineAnim();
				}
				else
				{
					PlayIdleAnim();
				}
				break;
			}
		}
	}
}
