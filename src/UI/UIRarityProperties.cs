/*
 * Describes how each item rarity is drawn in the UI: for each ERarityType, a localisation tag,
 * coin rarity text, two holo-circle sprites, and a fill colour and a text colour.
 * UiRarityProperties holds the list, and GetElementFromId scans it for the first entry with a
 * matching rarity, returning null when none is configured.
 */
using System;
using Engine;
using Progression.Shared;
using UnityEngine;

namespace UI
{
	[Serializable]
	public class RarityElement
	{
		[SerializeField]
		private ERarityType m_id;

		[SerializeField]
		private Sprite m_holoCircleNormal;

		/// <summary>
		/// Read by the HoloCircleHighlight property; Unity stores the value under this field name,
		/// so renaming the field loses sprites already saved.
		/// </summary>
		[SerializeField]
		private Sprite m_holoCircleHightlight;

		[SerializeField]
		private string m_coinRarityText;
		
		[SerializeField]
		private string m_localisation = string.Empty;

		[SerializeField]
		private Color m_colour = new Color(255, 255, 255, 255);
		
		[SerializeField]
		private Color m_textColour = new Color(255, 255, 255, 255);

		public ERarityType Id
		{
			get { return this.m_id; }
		}

		public string Localisation
		{
			get { return this.m_localisation; }
		}

		public Color Colour
		{
			get { return this.m_colour; }
		}

		public Color TextColour
		{
			get { return this.m_textColour; }
		}
		
		public Sprite HoloCircleNormal
		{
			get { return this.m_holoCircleNormal; }
		}
		
		public Sprite HoloCircleHighlight
		{
			get { return this.m_holoCircleHightlight; }
		}

		public string CoinRarityText
		{
			get { return this.m_coinRarityText; }
		}
	}

	[Serializable]
	public class RarityElementArray : ExtendedArray<RarityElement>
	{
		public RarityElementArray(int size) : 
      base (size)
		{
		}
	}

	[GameAsset(FriendlyName = "UI Rarity Properties", LoadAtStartup = true)]
	public class UiRarityProperties : ScriptableObject
	{
		[SerializeField]
		private RarityElementArray m_rarity = new RarityElementArray(0);

		public RarityElementArray Rarity
		{
			get
			{
				return m_rarity;
			}
		}

		/// <summary>
		/// Linear search, so if two entries share an id the earlier one wins.
		/// </summary>
		public RarityElement GetElementFromId(ERarityType id)
		{
			for (int i = 0; i < m_rarity.Length; ++i)
			{
				if (m_rarity[i].Id == id)
				{
					return m_rarity[i];
				}
			}

			return null;
		}
	}
}
