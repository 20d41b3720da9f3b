/*
 * Shows a scrolling credits page that cycles credit sections through a fixed pool of title and
 * body text slots. Open loads the CreditsProperties asset and calls PopulateList, which stacks the
 * first sections below m_bottom. GameUpdate then moves every slot up by m_scrollspeed and, once a
 * slot passes m_top, refills it with the next section through PopulateEntry. m_currentEntry is
 * shared between these methods to track the next section. Open must run before GameUpdate, because
 * the offset arrays are created there.
 */
using UnityEngine;
using UnityEngine.UI;
using Engine;
using Engine.UI;
using System.Text;

namespace UI
{
    public class MP_Settings_Credits : MenuPage
    {
        static public readonly int c_pageId = HashUtils.HashString("MP_Settings_Credits");
        [ShowInUiEditor]
        public UITextArray m_titleArray = new UITextArray(0);
        [ShowInUiEditor]
        public UITextArray m_bodyArray = new UITextArray(0);
        [ShowInUiEditor]
        public float m_scrollspeed;
        [ShowInUiEditor]
        public float m_top = 200, m_bottom = -400;




        [ShowInUiEditor]
        public GameObject m_logosPC;
        [ShowInUiEditor]
        public GameObject m_logosConsole;

        CreditsProperties m_creditsProperties;
        /// <summary>
        /// m_yOffsets and m_enrtySize are indexed by slot, parallel to m_titleArray, while
        /// m_currentEntry indexes CreditElementArray.
        /// </summary>
        float[] m_yOffsets;
        float[] m_enrtySize;
        int m_currentEntry;

        public override int GetPageId()
        {
            return c_pageId;
        }

        public override void Open(UiPage originatorPage)
        {
            base.Open(originatorPage);
            if (m_logosConsole.activeSelf)
            { m_logosConsole.SetActive(false); }
            if (!m_logosPC.activeSelf)
            { m_logosPC.SetActive(true); }

            m_creditsProperties = GameAssetSystem.GetAsset<CreditsProperties>();
            // Restarting at zero makes each opening begin with the first section.
            m_currentEntry = 0;
            PopulateList();
        }

        void PopulateList()
        {
            // Every slot starts at m_bottom with zero size, so the first PopulateEntry call places
            // slot 0 exactly at m_bottom.
            m_yOffsets = new float[m_titleArray.Length];
            int offsetLength = m_yOffsets.Length;
            for (int i = 0; i < offsetLength; i++)
            {
                m_yOffsets[i] = m_bottom;
            }

            m_enrtySize = new float[m_titleArray.Length];
            offsetLength = m_enrtySize.Length;
            for (int i = 0; i < offsetLength; i++)
            {
                m_enrtySize[i] = 0.0f;
            }

            // Only the smaller of the slot count and the section count is filled; with 5 slots and
            // 3 sections, slots 3 and 4 keep their existing text and stay at m_bottom.
            int entriesToPopulate = 0;
            if (m_titleArray.Length > m_creditsProperties.CreditElementArray.Length)
            {
                entriesToPopulate = m_creditsProperties.CreditElementArray.Length;
            }
            else
            {
                entriesToPopulate = m_titleArray.Length;
            }

            for (int i = 0; i < entriesToPopulate; i++)
            {
                PopulateEntry(m_currentEntry, i);
                m_currentEntry++;
            }
        }

        /// <summary>
        /// Places slot listID below the others: its new y is the greatest of m_bottom and all slot
        /// offsets, minus the sum of every slot's recorded size. With m_bottom -400 and sizes 100
        /// then 150, PopulateList puts slots at -400, -500 and -650. The slot's own previous
        /// position and size count in these sums, since they are overwritten only afterwards.
        /// </summary>
        void PopulateEntry(int entryID, int listID)
        {
            float totalYOffset = 0;
            int offsetLength = m_enrtySize.Length;
            for (int i = 0; i < offsetLength; i++)
            {
                totalYOffset += m_enrtySize[i];
            }

            float lowestPoint = m_bottom;
            offsetLength = m_yOffsets.Length;
            for (int i = 0; i < offsetLength; i++)
            {
                if (m_yOffsets[i] > lowestPoint)
                {
                    lowestPoint = m_yOffsets[i];
                }
            }

            m_titleArray[listID].text = m_creditsProperties.CreditElementArray[entryID].Sectiontitle;
            m_yOffsets[listID] = lowestPoint - totalYOffset;
            // This section's SectionOffset becomes the slot's height when later slots are placed.
            m_enrtySize[listID] = m_creditsProperties.CreditElementArray[entryID].SectionOffset;

            StringArray bodyList = m_creditsProperties.CreditElementArray[entryID].Sectionbodylist;
            // Clearing Length empties the shared builder before the body lines are joined with
            // newlines.
            m_sb.Length = 0;
            for (int i = 0; i < bodyList.Length; i++)
            {
                if (i > 0)
                {
                    m_sb.Append("\n");
                }

                // The flag is read from the section, so either all of its lines are translated or
                // none are.
                if (m_creditsProperties.CreditElementArray[entryID].BodyNeedsTranslation)
                {
                    m_sb.Append(Localisation.GetTranslation(bodyList[i]));
                }
                else
                {
                    m_sb.Append(bodyList[i]);
                }
            }
            m_bodyArray[listID].text = m_sb.ToString();
        }

        public override void Close(UiPage causativePage, bool force = false)
        {
            base.Close(causativePage, force);
        }

        public override void GameUpdate(UiTimeDelta timeDelta)
        {
            base.GameUpdate(timeDelta);
            for (int i = 0; i < m_yOffsets.Length; i++)
            {
                // Slots move by m_scrollspeed on each call, without using timeDelta.
                m_yOffsets[i] += 1.0f * m_scrollspeed;
                if (m_yOffsets[i] > m_top)
                {
                    // Wraps back to the first section after the last one has been shown.
                    if (m_currentEntry >= m_creditsProperties.CreditElementArray.Length)
                    {
                        m_currentEntry = 0;
                    }
                    PopulateEntry(m_currentEntry, i);
                    m_currentEntry++;
                }
                // Only the title's local y changes; its x and z are kept.
                Vector3 pos = new Vector3(m_titleArray[i].rectTransform.localPosition.x, m_yOffsets[i], m_titleArray[i].rectTransform.localPosition.z);
                m_titleArray[i].rectTransform.localPosition = pos;
            }
        }

  

        /// <summary>
        /// Buffer reused by every PopulateEntry call, with a starting capacity of 1000 characters.
        /// </summary>
        StringBuilder m_sb = new StringBuilder(1000);
    }
}
