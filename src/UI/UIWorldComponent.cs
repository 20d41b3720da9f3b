/*
 * Holds one GDOsdComponent reference: LinkWorldObjectComponent sets it and
 * UnlinkWorldObjectComponent clears it to null. OsdComponent exposes it read-only, and subclasses
 * may override both virtual methods.
 */
using UnityEngine;
using GameDesign;

namespace UI
{
	public class UIWorldComponent : MonoBehaviour 
	{
		//------------------------------------------------------
		protected GDOsdComponent			m_component;

		//------------------------------------------------------
		public GDOsdComponent				OsdComponent	{get{return m_component;}}
		
		//------------------------------------------------------
		public virtual void LinkWorldObjectComponent( GDOsdComponent component )
		{
			m_component = component;
		}

		//------------------------------------------------------
		public virtual void UnlinkWorldObjectComponent()
		{
			m_component = null;
		}
	}
}
