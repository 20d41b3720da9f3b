/*
 * Caches sprites loaded asynchronously from Resources, keyed by a hash of the requested path. Get
 * returns the cached item, resetting its lifetime, or creates one that starts loading at once.
 * Update, called per frame, moves finished loads to On or Error, and drops items that are Off or
 * have not been requested for over a second. Callers poll the returned item's state and image.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace Engine.UI
{
	public class UiStreamLoader
	{
		public class Item
		{
			public enum EState
			{
				Off,
				Loading,
				On,
				Error,
			}
			
			#region Public Members
			
			public EState m_state;
			public float m_lifeTime;
			
			public int m_id;
			public string m_path = string.Empty;
			public ResourceRequest m_loader = null;
			public Sprite m_image = null;
			
			#endregion
			
			#region Constructor/Destructor
			
			public Item()
			{
				m_state = EState.Off;
				m_lifeTime = 0;
				
				m_id = 0;
				m_path = string.Empty;
				m_loader = null;
				m_image = null;
			}
			
			public Item(int id, string path)
			{
				m_lifeTime = 0;
				m_state = EState.Loading;
				m_id = id;
				// Turns an asset path into a Resources path. For example,
				// "Assets/Resources/UI/Icon.tga" becomes "UI/Icon".
				m_path = path.Replace("Assets/Resources/", string.Empty);
				m_path = m_path.Replace(".tga", string.Empty);
				
				m_image = null;
				m_loader = Resources.LoadAsync<Sprite>(m_path);
			}
			
			#endregion
		}
		
		#region Public Methods
		
		public UiStreamLoader()
		{
		}
		
		public void Initialise()
		{
		}

		public void Update()
		{
			int count = m_itemList.Count;
			for (int i = 0; i < count; i++)
			{
				if (m_itemList[i].m_state == Item.EState.Loading)
				{
					// A finished load with a null asset becomes Error. Either way the request is
					// released.
					if (m_itemList[i].m_loader.isDone == true)
					{
						if (m_itemList[i].m_loader.asset == null)
						{
							m_itemList[i].m_state = Item.EState.Error;
							m_itemList[i].m_image = null;
							m_itemList[i].m_loader = null;
						}
						else
						{
							m_itemList[i].m_state = Item.EState.On;
							m_itemList[i].m_image = (Sprite) m_itemList[i].m_loader.asset;
							m_itemList[i].m_loader = null;
						}
					}
				}
			}

			// Walks backwards so RemoveAt does not skip entries. Loading items age but are never
			// removed; On and Error items go once more than one second has passed since the last
			// Get.
			for(int i = m_itemList.Count - 1; i >= 0; i--)
			{
				m_itemList[i].m_lifeTime += Time.deltaTime;
				if (m_itemList[i].m_state == Item.EState.Off)
				{
					m_itemList.RemoveAt(i);
				}
				else if (m_itemList[i].m_state != Item.EState.Loading)
				{
					if (m_itemList[i].m_lifeTime > 1.0f)
					{
						m_itemList.RemoveAt(i);
					}
				}
			}
		}

		public Item Get(string name)
		{
			// The id hashes the name exactly as passed, before the path is trimmed in the Item
			// constructor.
			int nameIndex = HashUtils.HashString(name);
			Item retItem = null;
			
			int count = m_itemList.Count;
			for (int i = 0; i < count; i++)
			{
				if (m_itemList[i].m_id == nameIndex)
				{
					retItem = m_itemList[i];
					retItem.m_lifeTime = 0.0f;
				}
			}
			
			if (retItem == null)
			{
				retItem = new Item(nameIndex, name);
				m_itemList.Add(retItem);
			}
			
			return retItem;
		}
		
		#endregion
		
		#region Private Members
		
		private List<Item> m_itemList = new List<Item>();
		#endregion
	}
}
