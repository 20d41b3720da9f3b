/*
 * Debug overlay holding four lists of text widgets for the top left, top right, left and right of
 * the screen. Opening hides every non-null widget in all four lists. The private helpers write
 * into a list through an index passed by reference and check it against the list's count, so
 * entries past the last widget are dropped. The page draws with the UI module's current camera.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Engine;
using Engine.UI;
using Player;
using Gameplay;

namespace UI
{
    public class OP_UiDebug : OverlayPage
    {
        // Public hash
        public static readonly int c_pageId = HashUtils.HashString("OP_UiDebug");

        [ShowInUiEditor]
        public List<UiText> m_topLeftText = new List<UiText>();

        [ShowInUiEditor]
        public List<UiText> m_topRightText = new List<UiText>();

        [ShowInUiEditor]
        public List<UiText> m_leftText = new List<UiText>();

        [ShowInUiEditor]
        public List<UiText> m_rightText = new List<UiText>();

        public override int GetPageId() { return c_pageId; }

        #region UiPage

        /// Open/Close 
        public override void Open( UiPage originatorPage )
        {
            // Every widget starts hidden; null slots in the lists are skipped.
            base.Open( originatorPage );

            for( int i = 0; i < m_topLeftText.Count; i++ )
            {
                if( m_topLeftText[i] != null )
                {
                    m_topLeftText[i]._SetActive( false );
                }
            }

            for( int i = 0; i < m_topRightText.Count; i++ )
            {
                if( m_topRightText[i] != null )
                {
                    m_topRightText[i]._SetActive( false );
                }
            }

            for( int i = 0; i < m_leftText.Count; i++ )
            {
                if( m_leftText[i] != null )
                {
                    m_leftText[i]._SetActive( false );
                }
            }

            for( int i = 0; i < m_rightText.Count; i++ )
            {
                if( m_rightText[i] != null )
                {
                    m_rightText[i]._SetActive( false );
                }
            }
        }

        public override void Close( UiPage causativePage, bool force = false )
        {
            base.Close( causativePage, force );
        }

        public override void GameUpdate(UiTimeDelta timeDelta)
        {
            base.GameUpdate(timeDelta);

            // Returns early unless the page is fully on; nothing follows the check.
            if (m_state != EState.eState_On)
            {
                return;
            }
        }

        #endregion

        public int ShowPersonas( List<UiText> list, int id = 0, bool fillWithEmpty = true )
        {
            return id;
        }

        public int ShowMenus( List<UiText> list, int id = 0, bool fillWithEmpty = true )
        {
            return id;
        }

        public int ShowTunnels( List<UiText> list, int id = 0, bool fillWithEmpty = true )
        {
            return id;
        }

        public int ShowPS4SignalingStats( List<UiText> list, int id = 0, bool fillWithEmpty = true )
        {
            return id;
        }

        public int ShowConnections( List<UiText> list, int id = 0, bool fillWithEmpty = true )
        {
            return id;
        }

        public int ShowStates( List<UiText> list, int id = 0, bool fillWithEmpty = true )
        {
            return id;
        }

        public int ShowMisc( List<UiText> list, int id = 0, bool fillWithEmpty = true )
        {
            return id;
        }

        /// <summary>
        /// Sets the colour of the widget at the index, then passes the text to AddText; an index at
        /// or past the list's count does nothing.
        /// </summary>
        private void AddTextWithColour( ref int id, List<UiText> list, Color colour, string text )
        {
            if( id < list.Count )
            {
                list[id].color = colour;
                AddText( ref id, list, text );
            }
        }

        private void AddText( ref int id, List<UiText> list, string text )
        {

        }

        /// <summary>
        /// Same bound check and colour step as AddTextWithColour, for formatted text.
        /// </summary>
        private void AddTextFormatWithColour( ref int id, List<UiText> list, Color colour, string format, params object[] args )
        {
            if( id < list.Count )
            {
                list[id].color = colour;
                AddTextFormat( ref id, list, format, args );
            }
        }

        private void AddTextFormat( ref int id, List<UiText> list, string format, params object[] args )
        {

        }

        /// <summary>
        /// Hides the widget at the index and moves the index on by one; at or past the end it
        /// leaves id unchanged. With three widgets and id 2, the third is hidden and id becomes 3;
        /// a further call leaves id at 3.
        /// </summary>
        private void AddEmpty( ref int id, List<UiText> list )
        {
            if( id < list.Count )
            {
                list[id]._SetActive( false );
                id += 1;
            }
        }

        /// <summary>
        /// Renders with whatever camera the UI module currently reports.
        /// </summary>
        public override CameraID GetCameraId()
        {
            return EngineUiModule.Instance().GetCurrentCamera();
        }
    }
}
