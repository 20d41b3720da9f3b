/*
 * Exposes the team layout of a results table as read-only properties over references assigned in
 * the editor. It covers a red and a blue panel, an image array of tabs for each side, and texts
 * for the team score and heading, on top of the TableOfPlayersResults base.
 */
using Engine;
using Engine.UI;
using UnityEngine;
using UnityEngine.UI;

using Player;

using Gameplay;

namespace UI
{
    public class TableOfPlayersResultsTeam : TableOfPlayersResults
    {
        public UiImageArray BlueTabs
        {
            get { return m_BlueTabs; }
        }


        public UiImageArray RedTabs
        {
            get { return m_RedTabs; }
        }


        public GameObject RedPanel
        {
            get { return m_RedPanel; }
        }


        public GameObject BluePanel
        {
            get { return m_BluePanel; }
        }


        public UiText TeamScore
        {
            get { return m_TeamScore; }
        }


        public UiText HeadingText
        {
            get { return m_HeadingText; }
        }


        [SerializeField] GameObject m_RedPanel;
        [SerializeField] GameObject m_BluePanel;

        /// <summary>
        /// Both tab arrays are built with size zero here, and serialized data assigned in the
        /// editor replaces them.
        /// </summary>
        [SerializeField] UiImageArray m_BlueTabs = new UiImageArray(0);
        [SerializeField] UiImageArray m_RedTabs = new UiImageArray(0);

        [SerializeField] UiText m_TeamScore;
        [SerializeField] UiText m_HeadingText;
    }
}
