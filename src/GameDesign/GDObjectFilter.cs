/*
 * Filters narrow a list of GDObjects in place. ApplyFilter resolves a reference object from the
 * context, removes every object whose TestObject returns false, and can then cut the survivors
 * down to the single object nearest the reference. Subclasses supply the test: by name hash,
 * category or type flags, deployable asset, vehicle team, conditions evaluated on each object, or
 * an all-must-pass set of other filters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Engine;

namespace GameDesign
{
	/// <summary>
	/// Base for all filters; m_useContextOf picks the reference object passed to TestObject as its
	/// second argument.
	/// </summary>
	[GameAsset( 8 , Category = "GameDesignObjectFilter" , PrefixWithType = true , RemovePrefix = "GDObjectFilter" )]
	[ DebugLogOptions(16769826, typeof(GDObjectFilter) , ShowLog = DebugEntryManager.ShowLogMode.On , ShowTimeStamp = false , ShowHierarchyIndicator = false , ShowPropertyLayout = true ) ]
	public abstract class GDObjectFilter : GDElement
	{
		// Exposed vars
		
		[SerializeField]
		[FormerlySerializedAs( "m_compareTo" )]
		protected GDObjectSelectorSingle m_useContextOf;

		/// <summary>
		/// When true, ApplyFilter keeps only the survivor nearest the reference object.
		/// </summary>
		[SerializeField]
		protected bool m_closestOnly;

		public abstract bool TestObject( GDObject testObj , GDObject referenceObj );

		// Functions

		public void ApplyFilter( List< GDObject > objects , ref GDContext context )
		{
			GDObject reverseObject = context.SelectObject( m_useContextOf );
			// Walking backwards lets RemoveAt drop items without skipping the one that shifts into
			// the removed slot.
			for ( int loop = objects.Count - 1 ; loop >= 0 ; --loop )
			{
				GDObject testObject = objects[loop];
				if ( !TestObject( testObject , reverseObject ) )
				{
					objects.RemoveAt( loop );
				}
			}

			// Uses the context object's position. If that object is null, the earliest object
			// is kept.
			if ( m_closestOnly && objects.Count > 1 )
			{
				Vector3 cachedPosition = reverseObject != null ? reverseObject.CachedPosition : objects[ 0 ].CachedPosition;
				
				// Squared distances give the same order as distances without square roots; the
				// strict less-than keeps the earlier object on a tie.
				float dist2 = Vector3.SqrMagnitude( cachedPosition - objects[ 0 ].CachedPosition );
				GDObject result = objects[ 0 ];
				for ( int loop = 1 ; loop < objects.Count ; ++loop )
				{
					GDObject testObject = objects[ loop ];
					float newDist2 = Vector3.SqrMagnitude( cachedPosition - testObject.CachedPosition );
					if ( newDist2 < dist2 )
					{
						result = testObject;
						dist2 = newDist2;
					}
				}

				// The list is emptied and refilled, so callers see exactly one object.
				objects.Clear();
				objects.Add( result );
			}
		}
	}

	public class GDObjectFilterByName : GDObjectFilter
	{
		// Exposed vars
		
		[SerializeField] private string m_name = string.Empty;
		
		// Members
		
		private int	m_hash;

		/// <summary>
		/// Only the hash is compared; m_hash is filled in OnAfterDeserialize and stays 0 until
		/// then.
		/// </summary>
		public override bool TestObject( GDObject testObj , GDObject referenceObj )
		{
			return testObj.NameHash == m_hash;
		}

		// Engine callbacks

		public override void OnAfterDeserialize()
		{
			base.OnAfterDeserialize();

			// Hashing once on load keeps TestObject to a single integer comparison.
			m_hash = HashUtils.HashString( m_name );
		}
		
		public override void OnBeforeSerialize()
		{
			base.OnBeforeSerialize();
		}
	}
	
	public class GDObjectFilterCategory : GDObjectFilter
	{
		// Exposed vars
		
		[SerializeField][EnumFlags]
		protected GDObjectCategory m_keepCategories;

		public override bool TestObject( GDObject testObj , GDObject referenceObj )
		{
			GDObjectCategory category = testObj.GetObjectCategory();
			// Passes when the object's category shares at least one flag with m_keepCategories; an
			// empty mask rejects everything.
			if ( ( category & m_keepCategories ) != 0 )
			{
				return true;
			}
			
			return false;
		}
	}

	public class GDObjectFilterComposite : GDObjectFilter
	{
		// Exposed vars
		
		[SerializeField]
		[ExtendedArrayColour( 0xfff8cc )]
		private GDObjectFilterArray m_filters = new GDObjectFilterArray( 2 );

		// Functions

		public override bool TestObject( GDObject testObj , GDObject referenceObj )
		{
			int filterCount = m_filters.Length;
			// Every sub-filter must pass, and with no sub-filters the result is true. The
			// reference object is passed through unchanged.
			for ( int loop = 0 ; loop < filterCount ; ++loop )
			{
				if ( !m_filters[ loop ].TestObject( testObj , referenceObj ) )
				{
					return false;
				}
			}

			return true;
		}
	}
	
	public class GDObjectFilterCondition : GDObjectFilter
	{
		// Exposed vars
		
		[SerializeField]
		[ExtendedArrayColour( 0xfff8cc )]
		private GDConditionArray m_conditionOnObjects = new GDConditionArray( 1 );

		// Functions

		public override bool TestObject( GDObject testObj , GDObject referenceObj )
		{
			// Without a reference object there is no context to evaluate the conditions in, so the
			// object is rejected.
			if ( referenceObj == null )
			{
				return false;
			}
			
			GDContext context = referenceObj.Context;
			// The copied context gets the tested object as its current object, so the conditions
			// are evaluated on it.
			context.CurrentObject = testObj;
			
			return m_conditionOnObjects.AreFulfilled( ref context );
		}
	}

	public class GDObjectFilterDeployableType : GDObjectFilter
	{
		// Exposed vars

		[SerializeField]
		private GDDeployable m_type;

		public override bool TestObject( GDObject testObj , GDObject referenceObj )
		{
			GDDeployableObject deployableObject = testObj as GDDeployableObject;
			if ( deployableObject != null )
			{
				// Non-deployable objects fail; deployables pass only when their asset is the
				// configured one.
				return deployableObject.DeployableAsset == m_type;
			}
		
			return false;
		}
	}
	
	public class GDObjectFilterType : GDObjectFilter
	{
		// Exposed vars
		
		[SerializeField]
		[EnumFlags]
		protected GDObjectType m_keepTypes = GDObjectType.Vehicle;

		[SerializeField][EnumFlags]
		protected GDObjectRelationship m_keepRelation;

		// Functions

		public override bool TestObject( GDObject testObj , GDObject referenceObj )
		{
			GDObjectType type = testObj.GetObjectType();
			if ( ( type & m_keepTypes ) != 0 )
			{
				// All skips the relationship check, so only the type flags matter.
				if ( m_keepRelation == GDObjectRelationship.All )
				{
					return true;
				}
				
				// Otherwise, the object's relationship to the reference must share a flag with
				// m_keepRelation.
				GDObjectRelationship relationship = testObj.CalculateObjectRelationship( referenceObj );
				
				if ( ( relationship & m_keepRelation ) != 0 )
				{
					return true;
				}
			}
			
			return false;
		}
	}
	
	public class GDObjectFilterVehicleByTeam : GDObjectFilter
	{
		// Exposed vars

		[SerializeField]
		private Gameplay.TeamManager.TeamID m_teamFilter;

		public override bool TestObject( GDObject testObj , GDObject referenceObj )
		{
			var testObject = (testObj as GDVehicleObject);
			// Non-vehicle objects fail; vehicles pass when their team ID equals m_teamFilter.
			return testObject != null && testObject.Team.ID == this.m_teamFilter;
		}
	}
}
