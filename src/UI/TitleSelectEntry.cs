/*
 * Renders one row of a title picker from a TitleSelectEntryDescription, using the local lead
 * persona's customisation and unlock data. Refresh clears a shared string builder, lets
 * CheckSelected set the tick for the currently chosen title, and lets CheckUnlocked fill the
 * builder and set the lock, new badge and DLC label state. It then writes the builder to whichever
 * label CheckUnlocked selected. With no title description, the tick, lock and badge are hidden and
 * the last selected label gets EmptyString.
 */
using Engine.UI;
using UnityEngine;
using UnityEngine.UI;
using System.Text;

using Gameplay;
using Player;
using Gameplay.Progression;
using Progression;
using System;

namespace UI
{
	public class TitleSelectEntry : Engine.UI.ListEntry
	{
		[ShowInUiEditor]
		public UiText m_text;

		[ShowInUiEditor]
		public GameObject m_tick;

		[ShowInUiEditor]
		public GameObject m_lock;

        [ShowInUiEditor]
        public GameObject m_newIcon;

        [ShowInUiEditor]
        public UiText m_dlcText;

        [ShowInUiEditor]
        public GameObject m_star;

        /// <summary>
        /// Chosen in CheckUnlocked and null until the first refresh that finds a persona, so
        /// Refresh skips writing text until then.
        /// </summary>
        UiText m_selectedUiText;

		StringBuilder m_stringBuilder = new StringBuilder();

		public TitleSelectEntry()
		{

		}

		public override void Refresh()
		{
			base.Refresh();

			m_stringBuilder.Length = 0;

			if (m_description != null && m_description is TitleSelectEntryDescription)
			{
				TitleSelectEntryDescription entry = m_description as TitleSelectEntryDescription;

				// Unlocked/Tick State.
				CheckSelected(entry);

				// Lock State.
				CheckUnlocked(entry);
			}
			else
			{
				m_stringBuilder.Append(EmptyString);

				if (m_tick.activeSelf)
				{
					m_tick.SetActive(false);
				}

				if (m_lock.activeSelf)
				{
					m_lock.SetActive(false);
				}

				if (m_newIcon.activeSelf)
				{
					m_newIcon.SetActive(false);
				}
			}

			if (m_selectedUiText != null)
			{
				m_selectedUiText.text = m_stringBuilder.ToString();
			}
		}

		private void CheckSelected(TitleSelectEntryDescription entry)
		{
			Persona persona = PersonaManager.Instance().LocalLeadPersona;

			if (persona != null)
			{
				DAOPlayerCustomisation dayoCustomisation = persona.GetDAO<DAOPlayerCustomisation>();

                // The tick compares this row's loc tag with the persona's current title tag as
                // strings, not the title ID.
                if (entry.TitleLocTag.Equals(dayoCustomisation.GetTitleLoctag().ToString()))
				{
					if (!m_tick.activeSelf)
					{
						m_tick.SetActive(true);
					}
				}
				else
				{
					if (m_tick.activeSelf)
					{
						m_tick.SetActive(false);
					}
				}
			}
		}

		private void CheckUnlocked(TitleSelectEntryDescription entry)
		{
			Persona persona = PersonaManager.Instance().LocalLeadPersona;

			if (persona != null)
			{
                UnlockDescription title = Gameplay.Progression.ProgressionSystem.Instance().GetUnlockDescriptionFromId(entry.TitleID);

                // Check if it's unlocked.
                bool unlocked = persona.GetDAO<DAOPlayerUnlocks>().HasUnlock(title);

				if (unlocked)
				{
                    if (m_lock.activeSelf)
                    {
                        m_lock.SetActive(false);
                    }

                    // Caches the lock state on the description.
                    entry.Unlocked = true;

                    m_stringBuilder.Append(Engine.Localisation.GetTranslation(entry.TitleLocTag));

                    DAOPlayerUnlocks daoPlayerUnlocks = persona.GetDAO<DAOPlayerUnlocks>();

                    if (m_newIcon != null)
                    {
                        bool isNew = daoPlayerUnlocks.IsNew(title);

						if (m_newIcon.activeSelf != isNew)
						{
							m_newIcon.SetActive(isNew);
						}
					}


					// A row highlighted on an earlier refresh removes its title from the new list
					// once another row is current. Unlike the customisation list, this runs
					// whether or not the title is still new, and any refresh while the row is
					// current marks it highlighted.
					if (m_list.CurrentEntry != entry && entry.HasBeenHighlighted)
					{
						daoPlayerUnlocks.RemoveFromNewList(title);
						entry.HasBeenHighlighted = false;
					}
					if (m_list.CurrentEntry == entry)
					{
						entry.HasBeenHighlighted = true;
					}
				}
				else
				{
					if (m_newIcon.activeSelf)
					{
						m_newIcon.SetActive(false);
					}

					if (!m_lock.activeSelf)
					{
						m_lock.SetActive(true);
					}

					// Cache.
					entry.Unlocked = false;

					// A locked title earned through an achievement shows the required-achievement
					// text with the achievement title in brackets; any other locked title shows
					// its own name.
					if (title.RewardingAchievement != null)
					{
						// Add Lock text.
						m_stringBuilder.Append(Engine.Localisation.GetTranslation("lng_achievement_required"));

						m_stringBuilder.Append(" (");
						m_stringBuilder.Append(title.RewardingAchievement.Title);
						m_stringBuilder.Append(")");
					}
					else
					{
						// No achievement.
						m_stringBuilder.Append(Engine.Localisation.GetTranslation(entry.TitleLocTag));
					}
				}

                // Check if entry is an DLC.
                if (entry.IsDLC)
                {
                    m_selectedUiText = m_dlcText;
                }
                else
                {
                    m_selectedUiText = m_text;
                }

                // The label and star follow IsDLC for locked and unlocked titles alike.
                if(m_star.activeSelf != entry.IsDLC)
                {
                    m_star.SetActive(entry.IsDLC);
                }

                m_dlcText._SetActive(entry.IsDLC);
                m_text._SetActive(!entry.IsDLC);
			}
		}
	}
}
