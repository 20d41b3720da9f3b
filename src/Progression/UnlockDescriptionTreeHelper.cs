/*
 * Builds and sorts a tree of unlock descriptions for browsing. GenerateTreeView filters each
 * description through the rules of a SelectRequest, then walks it down one level per LayerRuleType
 * in the LayerRequest. Along the way it creates grouping nodes keyed by vehicle, type, rarity and
 * so on, ending in a Leaf keyed by the asset name. An existing tree is reused: the root is marked
 * invalidated, every node reached in the pass is validated again, and Cleanse drops the rest, so
 * surviving nodes keep state such as m_expanded. ToList flattens any node into a list sorted by a
 * SortRequest, and ComputeIsValid folds leaf validity upward by bitwise AND.
 */
using UnityEngine;
using System.Collections.Generic;
using Gameplay;
using Gameplay.Progression;
using Engine;
using UnityEngine.UI;
using Player;

namespace Progression
{
	public static class UnlockDescriptionTreeHelper
	{
		public enum LayerRuleType
		{
			Invalidated,
			Vehicle,
			Type,
			Rarity,
			Leaf
		}
		/// <summary>
		/// Key for descriptions with no vehicle under the Vehicle layer; sInvalidated groups
		/// unapproved descriptions under the Invalidated layer.
		/// </summary>
		static public string sAll = "_All";
		static public string sInvalidated = "_Invalidated";
		/// <summary>
		/// Returns the child of currentNode for this description at the given layer, creating it if
		/// needed, or currentNode itself when the layer yields no key. Keys mix strings,
		/// VehicleProperties objects and enum values in one dictionary.
		/// </summary>
		static public UnlockDescriptionTreeHelper.TreeNode GenerateNodeFor( TreeNode currentNode, int index, UnlockDescription currentDescription, LayerRuleType type, ref System.DateTime nowTime )
		{
			object key = null;
			switch( type )
			{
			case LayerRuleType.Invalidated:

				// Approved descriptions get no key, so they skip this layer and stay at the
				// current level instead of going under _Invalidated.
				if ( ( currentDescription.Validity & UnlockDescription.ValidityFlags.Approved ) == 0 )
				{
					key = sInvalidated;
				}
				break;
			case LayerRuleType.Vehicle:
				
				if ( currentDescription.m_vehicleReference != null )
				{
					key = currentDescription.m_vehicleReference;
				}
				else
				{
					key = sAll;
				}
				
				break;
			case LayerRuleType.Type:
				key = currentDescription.GetUnlockType();
				break;
			case LayerRuleType.Rarity:
				key = currentDescription.m_rarityType;
				break;
			case LayerRuleType.Leaf:
				key = currentDescription.name;
				break;
			}
			if ( key != null )
			{
				if ( !currentNode.m_children.ContainsKey( key ) )
				{
					if ( type == LayerRuleType.Leaf )
					{
						// Date availability is refreshed only when a leaf is created; a reused
						// leaf keeps the Available bit it had before.
						currentDescription.ComputeDateValidity( ref nowTime );
						currentNode.m_children.Add( key, new Leaf( currentDescription, index ) );
					}
					else
					{
						currentNode.m_children.Add( key, new TreeNode() );
					}
				}
				else
				{
					if ( type == LayerRuleType.Leaf )
					{

						// A leaf already validated in this pass and holding another description
						// keeps that description, since the key stays the same name. Otherwise the
						// leaf left from an earlier pass is pointed at this description and its
						// array index.
						Leaf existing = currentNode.m_children[key] as Leaf;
						if ( !existing.m_invalidated && existing.m_description != currentDescription )
						{
							key = currentDescription.name;
						}
						else
						{
							existing.m_description = currentDescription;
							existing.m_arrayIndex = index;
						}
					}
				}
				// Validating the returned child is what keeps it from being removed by Cleanse at
				// the end of GenerateTreeView.
				currentNode.m_children[key].Validate();
				return currentNode.m_children[key];
			}
			else
			{
				return currentNode;
			}
		}

		public enum SelectRuleType
		{
			Valid,
			InBox,
			Purchasable,
			AchievementsReward,
			Owned,
			Vehicle,
			Type,
			Rarity,
			UnlockConditionType,
			AvailableDLC
		}

		public class LayerRequest
		{
			public List<LayerRuleType> m_listOfTypes = new List<LayerRuleType>();

			public void Add( LayerRuleType type )
			{
				m_listOfTypes.Add( type );
			}
		}

		/// <summary>
		/// m_value is compared with the description's field for m_type, and is cast to bool or an
		/// enum or compared by reference, so its runtime type must match the rule. A match admits
		/// the description when m_inclusive is set and rejects it when m_reject is set; a mismatch
		/// rejects it when m_exclusive is set.
		/// </summary>
		public class SelectRule
		{
			public SelectRuleType m_type;
			public object m_value = true;
			public bool m_inclusive = true;
			public bool m_exclusive = true;
			public bool m_reject = false;

			public SelectRule( SelectRuleType type, object value, bool inclusive, bool exclusive, bool reject )
			{
				m_type = type;
				m_value = value;
				m_inclusive = inclusive;
				m_exclusive = exclusive;
				m_reject = reject;
			}
		}

		public class SelectRequest
		{
			/// <summary>
			/// Read only by Owned rules.
			/// </summary>
			public Player.DAOPlayerUnlocks m_daoPlayerUnlocks;
			public List<SelectRule> m_listOfRules = new List<SelectRule>();
			public void Add( SelectRule rule )
			{
				m_listOfRules.Add( rule );
			}
		}

		public enum ListSortRuleType
		{
			Owned,
			Vehicle,
			Name,
			LocalisedName,
			Rarity,
			Index,
			UnlockConditionType,
			RequiresAchievementOnlyIfNotOwned
		}
		public class SortRule
		{
			public ListSortRuleType m_type;
			public bool m_asc;

			public SortRule( ListSortRuleType type, bool asc )
			{
				m_type = type;
				m_asc = asc;
			}
		}
		public class SortRequest
		{
			/// <summary>
			/// Read only by the Owned and RequiresAchievementOnlyIfNotOwned sort rules.
			/// </summary>
			public Player.DAOPlayerUnlocks m_daoPlayerUnlocks;
			public List<SortRule> m_listOfRules = new List<SortRule>();
			public void Add( SortRule rule )
			{
				m_listOfRules.Add( rule );
			}
		}

		/// <summary>
		/// Each description's index i is passed down to its leaf, so leaves remember their position
		/// in unlockDescriptionArray. A null array adds nothing, and because the tree was
		/// invalidated first, Cleanse then empties it.
		/// </summary>
		static public void GenerateTreeView( TreeNode root, UnlockDescription[] unlockDescriptionArray, LayerRequest layerRequest, SelectRequest selectRequest, SortRequest sortRequest, ref System.DateTime nowTime  )
		{
			const bool hasAllRequired = true; // we now want to have a list of all candidates, keeping indices identical. Some may be invalid, but are kept in the list solely to keep proper indices

			root.Invalidate();
			if ( unlockDescriptionArray != null )
			{
				for ( int i = 0; i < unlockDescriptionArray.Length; ++i )
				{
					UnlockDescription unlockDescription = unlockDescriptionArray[i];
					TreeNode current = root;
					int selectRuleCount = selectRequest.m_listOfRules.Count;
					// Starts false, so a description is added only if some inclusive rule matches;
					// with an empty rule list nothing is added. Example: with rules Type ==
					// VehicleSkin (inclusive, exclusive) and then Owned == true (reject), an owned
					// skin is admitted by the first rule and dropped by the second. An unowned
					// skin stays admitted, and any non-skin fails the first, exclusive rule and
					// stops at once.
					bool validToAdd = false;
					for ( int ruleIndex = 0; ruleIndex < selectRuleCount; ++ruleIndex)
					{
						SelectRule rule = selectRequest.m_listOfRules[ruleIndex];
						bool validRule = true;
						switch( rule.m_type )
						{
						case SelectRuleType.Owned:
							validRule = selectRequest.m_daoPlayerUnlocks.HasUnlock( unlockDescription ) == (bool)rule.m_value;
							break;
						case SelectRuleType.Purchasable:
							validRule = (unlockDescription.m_availableForPurchase == (bool)rule.m_value);
							break;
						case SelectRuleType.Valid:
							validRule = ((unlockDescription.Validity & UnlockDescription.ValidityFlags.Approved) != 0) == (bool)rule.m_value;
							break;
						case SelectRuleType.InBox:
							validRule = unlockDescription.m_availableInBoxes == (bool)rule.m_value;
							break;
						case SelectRuleType.AchievementsReward:
							validRule = ( unlockDescription.RewardingAchievement != null ) == (bool)rule.m_value;
							break;
						case SelectRuleType.Vehicle:
							// Compares by reference because m_value is typed object; a null value
							// selects descriptions with no vehicle.
							validRule = rule.m_value == unlockDescription.m_vehicleReference;
							break;
						case SelectRuleType.Rarity:
							validRule = unlockDescription.m_rarityType == (Progression.Shared.ERarityType)rule.m_value;
							break;
						case SelectRuleType.Type:
							validRule = unlockDescription.GetUnlockType() == (Progression.Shared.ERewardType)rule.m_value;
							break;
						case SelectRuleType.UnlockConditionType:
							validRule = unlockDescription.UnlockConditionType == (Progression.Shared.EUnlockConditionType)rule.m_value;
							break;
						case SelectRuleType.AvailableDLC:
						{
							// No DLC, a DLC still on sale and a DLC the player owns all count as
							// available.
							bool available = unlockDescription.m_dlc == DLCModule.ContentID.DLCPack_Max || CustomisationSystem.Instance().IsDLCAvailableForPurchase( unlockDescription.m_dlc ) || CustomisationSystem.Instance().IsDLCOwned( unlockDescription.m_dlc );
							validRule = available == (bool)rule.m_value;
							break;
						}
						default:
							validRule = true;
							break;
						}
						if ( validRule )
						{
							// A matching reject rule overrides every rule before it and ends the
							// checks.
							if ( rule.m_reject )
							{
								validToAdd = false;
								break;
							}
							else if ( rule.m_inclusive )
							{
								validToAdd |= hasAllRequired;
							}
						}
						else
						{
							// A failing exclusive rule likewise ends the checks with the
							// description excluded; a failing non-exclusive rule changes nothing.
							if ( rule.m_exclusive )
							{
								validToAdd = false;
								break;
							}
						}
					}
					if ( validToAdd )
					{
						int layerRulesCount = layerRequest.m_listOfTypes.Count;
						for ( int ruleIndex = 0; ruleIndex < layerRulesCount; ++ruleIndex )
						{
							LayerRuleType ruleName = layerRequest.m_listOfTypes[ruleIndex];
							// Each layer returns the node the next layer starts from, so the order
							// of the layer list sets the tree's nesting. A final Leaf layer is
							// needed for the description to be stored at all.
							current = GenerateNodeFor( current, i, unlockDescription, ruleName, ref nowTime );
						}
					}
				}
			}
			// Cleanse must follow the whole pass so it removes exactly the nodes no description
			// reached; ComputeIsValid then runs on the pruned tree.
			root.Cleanse();
			root.ComputeIsValid();
		}

		public class Tree :  Dictionary <object,TreeNode> {}

		public class TreeNode
		{

			public bool m_expanded = false;
			public bool m_invalidated = false;
			public Tree m_children = new Tree();
			/// <summary>
			/// AND of the validity flags of every leaf below this node after ComputeIsValid; a node
			/// with no children keeps All.
			/// </summary>
			public UnlockDescription.ValidityFlags m_validity = UnlockDescription.ValidityFlags.All;

			public int Width
			{
				get { return m_children.Count; }
			}

			/// <summary>
			/// Gathers descriptions from every leaf below and sorts the combined list again at each
			/// level. The sort request reaches Compare through a static field set just around the
			/// Sort call, so calling Compare outside that Sort finds no request.
			/// </summary>
			public virtual List<UnlockDescription> ToList(SortRequest sortRequest)
			{
				List<UnlockDescription> list = new List<UnlockDescription>();
				List<UnlockDescription> fromChild;
				foreach ( var child in m_children )
				{
					fromChild = child.Value.ToList( sortRequest );
					list.AddRange( fromChild );
				}
				s_sortRequest = sortRequest;
				list.Sort( Compare );
				s_sortRequest = null;
 				return list;
			}

			static private SortRequest s_sortRequest = null;
			/// <summary>
			/// Applies the sort rules in order until one tells the two apart, negating the result
			/// for descending rules. It falls back to Index so that ties keep array order, and rule
			/// types not named in the switch, such as Index, also compare by Index.
			/// </summary>
			static public int Compare( UnlockDescription lhs, UnlockDescription rhs )
			{
				for (int i = s_sortRequest.m_listOfRules.Count, j = 0; j < i; ++j )
				{
					int value = 0;

					switch( s_sortRequest.m_listOfRules[j].m_type )
					{
					case ListSortRuleType.LocalisedName:
						value = Localisation.GetTranslation( lhs.m_nameLocTag ).CompareTo( Localisation.GetTranslation( rhs.m_nameLocTag ) );
						break;
					case ListSortRuleType.Name:
						value = lhs.name.CompareTo( rhs.name );
						break;
					case ListSortRuleType.Owned:
						bool lhsOwned = s_sortRequest.m_daoPlayerUnlocks.HasUnlock( lhs );
						value = lhsOwned.CompareTo( s_sortRequest.m_daoPlayerUnlocks.HasUnlock( rhs ) );
						break;
					case ListSortRuleType.Rarity:
						value = lhs.m_rarityType.CompareTo( rhs.m_rarityType );
						break;
					case ListSortRuleType.UnlockConditionType:
						value = lhs.UnlockConditionType.CompareTo( rhs.UnlockConditionType );
						break;
					case ListSortRuleType.Vehicle:
						// In ascending order, descriptions with no vehicle come first, followed by
						// vehicle-specific ones ordered by vehicle name.
						bool lhsSpec = lhs.m_vehicleReference != null;
						bool rhsSpec = rhs.m_vehicleReference != null;
						if ( lhsSpec )
						{
							if ( rhsSpec )
							{
								value = lhs.m_vehicleReference.VehicleName.CompareTo( rhs.m_vehicleReference.VehicleName );
							}
							else
							{
								value = 1; // cool item goes on top
							}
						}
						else
						{
							if ( rhsSpec )
							{
								value = -1; // cool item goes on top
							}
							else
							{
								value = 0;
							}
						}
						break;
					case ListSortRuleType.RequiresAchievementOnlyIfNotOwned:
						{
							// Ascending order puts unowned items first. Between two unowned items,
							// those without a rewarding achievement come first, and two
							// achievement rewards are ordered by translated achievement title.
							bool lhsOwnedA = s_sortRequest.m_daoPlayerUnlocks.HasUnlock( lhs );
							bool rhsOwnedA = s_sortRequest.m_daoPlayerUnlocks.HasUnlock( rhs );
							if ( lhsOwnedA )
							{
								if ( rhsOwnedA )
								{
									value = 0; // same state; useless to compare
								}
								else
								{
									value = 1; // but if one isn't owned, it goes first in list
								}
							}
							else
							{
								if ( rhsOwnedA )
								{
									value = -1; // but if one isn't owned, it goes first in list
								}
								else
								{
									bool lhsRequires = lhs.RewardingAchievement!= null;
									bool rhsRequires = rhs.RewardingAchievement!= null;
									value = lhsRequires.CompareTo( rhsRequires );
									if ( value == 0 && lhsRequires && ! string.IsNullOrEmpty( lhs.RewardingAchievement.Title ) 
									    && ! string.IsNullOrEmpty( rhs.RewardingAchievement.Title ) )
									{
										string translatedLhs = Localisation.GetTranslation( lhs.RewardingAchievement.Title );
										string translatedRhs = Localisation.GetTranslation( rhs.RewardingAchievement.Title );
										value = translatedLhs.CompareTo(translatedRhs);
									}
								}
							}
						}
						break;

					default:
						value = lhs.Index.CompareTo( rhs.Index );
						break;
					}
					if ( value != 0 )
					{
						return s_sortRequest.m_listOfRules[j].m_asc ? value : -value;
					}
				}
				return lhs.Index.CompareTo( rhs.Index );
			}

			/// <summary>
			/// Example: two leaves with All and with All minus Available give their parent All
			/// minus Available, so one unavailable leaf clears Available on every ancestor.
			/// </summary>
			public virtual void ComputeIsValid()
			{
				m_validity = UnlockDescription.ValidityFlags.All;
				foreach ( var child in m_children )
				{
					child.Value.ComputeIsValid();
					m_validity &= child.Value.m_validity;
				}
			}
			
			/// <summary>
			/// Marks this node and its whole subtree; GenerateNodeFor clears the mark on each node
			/// it reaches.
			/// </summary>
			public void Invalidate()
			{
				m_invalidated = true;
				foreach ( var child in m_children)
				{
					child.Value.Invalidate();
				}
			}
			
			public void Validate()
			{
				m_invalidated = false;
			}
			
			public void Cleanse()
			{
				// Keys are copied first because removing from m_children while enumerating it
				// would throw. Removed nodes are not descended into, and kept ones are cleansed
				// recursively.
				List<object> keysCopy = new List<object>( m_children.Keys);
				int keyCount = keysCopy.Count;
				for ( int iKey = 0; iKey < keyCount; ++iKey )
				{
					if ( m_children[keysCopy[iKey]].m_invalidated )
					{
						m_children.Remove( keysCopy[iKey] );
					}
					else
					{
						m_children[keysCopy[iKey]].Cleanse();
					}
				}
			}
			
		}


		
		/// <summary>
		/// End node holding one description and its position in the source array; its list and
		/// validity come straight from that description.
		/// </summary>
		public class Leaf : TreeNode
		{

			public int m_arrayIndex;
			public UnlockDescription m_description;

			public Leaf( UnlockDescription description, int arrayIndex )
			{
				m_description = description;
				m_arrayIndex = arrayIndex;
			}

			public override List<UnlockDescription> ToList(SortRequest sortRequest)
			{
				List<UnlockDescription> list = new List<UnlockDescription>();
				list.Add( m_description );
				return list;
			}

			public override void ComputeIsValid()
			{
				m_validity = m_description.Validity;
			}
		}
	}
}
