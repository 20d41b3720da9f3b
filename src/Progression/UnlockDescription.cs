/*
 * Base asset for every unlockable customisation item: it holds the designer-set fields shared by
 * all unlock kinds and turns them into a validity bit set and an unlock condition. ComputeValidity
 * must run before Validity or UnlockConditionType are read, because both are refreshed only there.
 * ComputeValidity resets the flags, parses the availability date, applies the shared checks, sets
 * Available through ComputeDateValidity and finally calls the subclass hook
 * ComputeValidityInternal. Index and RewardingAchievement are runtime values assigned from outside
 * and are not serialized.
 */
using UnityEngine;
using GameDesign;
using Gameplay;
using Engine;
using System;
using System.Globalization;

namespace Progression
{
	[GameAsset( Category = "Customisation", PrefixWithType = true, RemovePrefix = "UnlockDescription", LoadAtStartup = true )]
	[DebugLogOptions(16769826, typeof(UnlockDescription), 
	                 ShowLog = DebugEntryManager.ShowLogMode.On, 
	                 ShowTimeStamp = false, 
	                 ShowHierarchyIndicator = false, 
	                 ShowPropertyLayout = true)]
	public abstract class UnlockDescription : ScriptableObject, ISerializationCallbackReceiver
	{
		/// <summary>
		/// A set bit means that check passed; failures are marked by clearing bits from All.
		/// </summary>
		[Flags]
		public enum ValidityFlags
		{
			Approved = 0x1, // valid == true
			ErrorFree = 0x2,
			Available = 0x4,
			All = 0xff,
			None = 0x00
		}

		[SerializeField]
		public Shared.ERarityType m_rarityType;
		[SerializeField]
		public Gameplay.VehicleProperties m_vehicleReference;
		[SerializeField]
		public string m_nameLocTag;
		[SerializeField]
		public string m_availableFromDate = "DD/MM/YYYY";
		[SerializeField]
		public bool m_availableForPurchase = true;
		[SerializeField]
		public bool m_availableInBoxes = true;
		[SerializeField]
		public bool m_unlockedByDefault;
		[SerializeField]
		public bool m_valid;
		[SerializeField]
		public DLCModule.ContentID m_dlc = DLCModule.ContentID.DLCPack_Max;

		private System.DateTime m_availableFromDateTime;
		private Engine.Achievements.AchievementDescription m_rewardingAchievement;
		/// <summary>
		/// Stays -1 until a value is assigned through Index.
		/// </summary>
		private int m_index = -1;

		protected ValidityFlags m_validityFlags = ValidityFlags.All;

		private Shared.EUnlockConditionType m_unlockConditionType = Shared.EUnlockConditionType.Box;
		/// <summary>
		/// Takes the first matching source in the order default, box, achievement, DLC, prize. For
		/// example, an item that is not unlocked by default and not in boxes but has a rewarding
		/// achievement gets Achievement, even when it also names a DLC pack.
		/// </summary>
		private Shared.EUnlockConditionType ComputeUnlockConditionType()
		{
			if ( m_unlockedByDefault )
			{
				return Shared.EUnlockConditionType.Default;
			}
			else
			{
				if ( m_availableInBoxes )
				{
					return Shared.EUnlockConditionType.Box;
				}
				else
				{
					if ( RewardingAchievement != null )
					{
						return Shared.EUnlockConditionType.Achievement;
					}
					else
					{
						if ( m_dlc != DLCModule.ContentID.DLCPack_Max )
						{
							return Shared.EUnlockConditionType.DLC;
						}
						else
						{
							return Shared.EUnlockConditionType.Prize;
						}
					}
				}
			}
		}

		public int Index { get { return m_index; } set { m_index = value; } }
		public abstract Shared.ERewardType GetUnlockType();
		public Engine.Achievements.AchievementDescription RewardingAchievement{ get { return m_rewardingAchievement; } set { m_rewardingAchievement = value; } }
		public ValidityFlags Validity{ get { return m_validityFlags; } }
		public Shared.EUnlockConditionType UnlockConditionType { get { return m_unlockConditionType; } }

		protected virtual void ComputeValidityInternal()
		{

		}


		public void ComputeDateValidity( ref System.DateTime time )
		{
			// Strictly after the start date, so a time equal to it is not yet available.
			bool afterDate = time > m_availableFromDateTime;
			if ( afterDate )
			{
				m_validityFlags |= ValidityFlags.Available;
			}
			else
			{
				m_validityFlags &= ~ValidityFlags.Available;
			}
		}
		public void ComputeValidity( ref System.DateTime time )
		{
			m_unlockConditionType = ComputeUnlockConditionType();
			System.DateTime.TryParseExact( m_availableFromDate, "d/M/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out m_availableFromDateTime );
			// Reset before any check so that flags cleared on an earlier run, including by the
			// subclass hook, do not linger.
			m_validityFlags = ValidityFlags.All;
			if ( ! m_valid )
			{
				m_validityFlags &= ~ValidityFlags.Approved;
			}
			if ( string.IsNullOrEmpty( m_nameLocTag ) )
			{
				m_validityFlags &= ~ValidityFlags.ErrorFree;
			}
			ComputeDateValidity( ref time );
			// Runs last, so subclass checks only add failures on top of the shared ones.
			ComputeValidityInternal();
		}

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
		}
	}
}
