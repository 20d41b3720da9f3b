/*
 * Fills one season prize panel for the division index in m_divisionId. The title and icon come
 * from the DivisionProperties asset, the points threshold from the progression division bands, and
 * the prize from the matching division prize code. The prize is shown either as a loot box count
 * or as an unlockable title, depending on the awards that code yields. Unset does nothing.
 */
using UnityEngine;

using Engine.UI;
using Engine.UiCommon;

using OnlineServices.Contracts;

namespace UI
{
    public class UiSeasonPrizePanel : UiControl
    {
		//-------------------------------------------------------------------------
		[ShowInUiEditor] public int m_divisionId = 0;
		[ShowInUiEditor] public UiImage m_divisionIcon;
		[ShowInUiEditor] public UiText m_divisionTitle;
		[ShowInUiEditor] public UiText m_pointsText;
		[ShowInUiEditor] public UiImage m_prizeLootBoxIcon;
		[ShowInUiEditor] public UiText m_prizeLootBoxText;
		[ShowInUiEditor] public UiImage m_prizeTitleIcon;
		[ShowInUiEditor] public UiText m_prizeTitleText;

		NumberFormatter m_numberFormatter;

		//---------------------------------------------------------------------
        public UiSeasonPrizePanel()
        {
			m_numberFormatter = new NumberFormatter();
        }

		//---------------------------------------------------------------------
		public void Set()
		{
			DivisionProperties divisionProperties = Engine.GameAssetSystem.GetAsset<DivisionProperties>();

			DivisionElement d;
			// If the division id is unknown, nothing on the panel changes.
			if (divisionProperties.GetDivisionElement(m_divisionId, out d))
			{
				m_divisionTitle.text = d.LngTag;
				m_divisionIcon.sprite = d.DivisionImage;

				DivisionBands divisionBands = Gameplay.Progression.ProgressionSystem.Instance().ConfigurationData.DivisionBands;
				DivisionPrizes divisionPrizes = Gameplay.Progression.ProgressionSystem.Instance().ConfigurationData.DivisionPrizes;
			
				// Bands and prizes are indexed by the same division id, so both lists must be long
				// enough; otherwise only the title and icon are updated.
				if (m_divisionId < divisionBands.Entries.Count && m_divisionId < divisionPrizes.Entries.Count)
				{
					DivisionBandEntry divisionBand = divisionBands.Entries[m_divisionId];
					DivisionPrizeEntry divisionPrize = divisionPrizes.Entries[m_divisionId];

					// Formats the band's MinPoints with its digits grouped by three.
					m_pointsText.text = m_numberFormatter.SplitNumberByThreeDigits(divisionBand.MinPoints.ToString());

					// get prize
					string prizeCode = divisionPrize.PrizeCode;

					bool hasTitleReward = false;

					int numAwards = 0;
					Gameplay.Progression.ProgressionSystem.AwardDescription[] awardDescription = Gameplay.Progression.ProgressionSystem.Instance().GetAwardDescriptionFromPrizeCode(prizeCode, Gameplay.Progression.ProgressionSystem.AwardReason.LevelUp, out numAwards);

					// Later awards override earlier ones: an Unlock shows its name tag and sets
					// the title flag, and a Boxes award clears it again. Awards of [Unlock, Boxes]
					// therefore end up showing the loot box count.
					for (int i = 0; i < numAwards; ++i)
					{
						if (awardDescription[i].m_type == Gameplay.Progression.ProgressionSystem.AwardType.Unlock)
						{
							Progression.UnlockDescription unlockDesc = Gameplay.Progression.ProgressionSystem.Instance().GetUnlockDescriptionFromId(awardDescription[i].m_awardId);
							m_prizeTitleText.text = unlockDesc.m_nameLocTag;
							hasTitleReward = true;
						}
						else if (awardDescription[i].m_type == Gameplay.Progression.ProgressionSystem.AwardType.Boxes)
						{
							m_prizeLootBoxText.text = awardDescription[i].m_amount.ToString();
							hasTitleReward = false;
						}
					}

					// The two widget pairs are toggled opposite each other, so only one form of
					// prize is visible.
					m_prizeLootBoxIcon._SetActive(!hasTitleReward);
					m_prizeLootBoxText._SetActive(!hasTitleReward);
					m_prizeTitleIcon._SetActive(hasTitleReward);
					m_prizeTitleText._SetActive(hasTitleReward);
				}
			}
		}

		//---------------------------------------------------------------------
		public void Unset()
		{
			
		}
    }


	/// <summary>
	/// Concrete fixed-size array of prize panels, sized by its constructor.
	/// </summary>
	[System.Serializable]
	public class UiSeasonPrizePanelFixedArray : Engine.FixedArray<UiSeasonPrizePanel>
	{
		//-------------------------------------------------------------------------------------------
		public UiSeasonPrizePanelFixedArray(int size) : base(size)
		{
		}
	}
}
