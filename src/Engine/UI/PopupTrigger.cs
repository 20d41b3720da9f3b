/*
 * Serialized asset describing a kind of popup: its name, priority and popup page id. PopupSystem
 * matches popups by comparing references to these assets. GetMethodIds uses reflection to list the
 * methods on the concrete trigger type that can be bound as actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Engine.UI
{
	[GameAsset(GameAssetType.UI, LoadAtStartup = true, Category="PopupTrigger", DrawObjectInspector=true)]
	public abstract class PopupTrigger : ScriptableObject, IActionOwner
	{
		[SerializeField] protected string	m_triggerName;
		[SerializeField] protected int		m_priority;
		[SerializeField] protected int		m_popupId;
		

		public string Name
		{
			get { return m_triggerName; }
			set { m_triggerName = value; }
		}
		
		public int Priority
		{
			get { return m_priority; }
			set { m_priority = value; }
		}
		
		public int PopupId
		{
			get { return m_popupId; }
			set { m_popupId = value; }
		}

		[UiActionable]
		public virtual void OnSimpleDismiss()
		{
		}
		
		
		/// <summary>
		/// Collects the public instance methods that return void, take no parameters and carry
		/// UiActionable (attribute lookup includes inheritance). Inherited methods such as
		/// OnSimpleDismiss are included.
		/// </summary>
		public List<string> GetMethodIds()
		{
			MethodInfo[] methods = GetType().GetMethods( BindingFlags.Public | BindingFlags.Instance );
			var methodsMatchingDescription = methods.Where( x => x.ReturnType == typeof( void ) &&
                                                  x.GetParameters().Length == 0 &&
                                                  x.GetCustomAttributes( typeof( UiActionable ), true ).Length > 0 );
		  
			var methodNames = methodsMatchingDescription.Select( x => x.Name ).ToList();
			return methodNames;
		}
		
		public UnityEngine.Object GetObject()
		{
			return this;
		}

	}
}
