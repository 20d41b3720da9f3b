/*
 * Overlay page that drives two voice-chat indicators, one used while the loading page is current
 * and one for every other page. Open initialises both indicators and Close shuts them down, each
 * after the base call. Each GameUpdate picks the indicator that matches the current page,
 * activates its object and passes it the frame timing, then hides the other indicator's object.
 */
using UnityEngine;
using Engine;
using Engine.UI;

namespace UI
{
    public class OP_Voip : OverlayPage
    {
        [ShowInUiEditor] public VoipIndicator m_voipIndicator = null;
        [ShowInUiEditor] public VoipIndicator m_voipIndicatorLoading = null;
        [ShowInUiEditor] public GameObject m_voipIndicatorObject = null;
        [ShowInUiEditor] public GameObject m_voipIndicatorLoadingObject = null;

        /// <summary>
        /// The page identity is the hash of the class name, computed once and returned by
        /// GetPageId.
        /// </summary>
        public static readonly int c_pageId = HashUtils.HashString("OP_Voip");
        public override int GetPageId()
        {
            return c_pageId;
        }

        public override void Open(UiPage originatorPage)
        {
            base.Open(originatorPage);

            if (m_voipIndicator != null)
            {
                m_voipIndicator.Initilise();
            }

            if (m_voipIndicatorLoading != null)
            {
                m_voipIndicatorLoading.Initilise();
            }
        }

        public override void Close(UiPage causativePage, bool force = false)
        {
            base.Close(causativePage, force);

            if (m_voipIndicator != null)
            {
                m_voipIndicator.Shutdown();
            }

            if (m_voipIndicatorLoading != null)
            {
                m_voipIndicatorLoading.Shutdown();
            }
        }

        public override void GameUpdate(UiTimeDelta timeDelta)
        {
            base.GameUpdate(timeDelta);

            // Checked every frame, so moving onto or off the loading page swaps the indicators on
            // the next update without reopening this overlay.
            if (MenuSystem.Instance().GetCurrentPageId() == MP_Loading.c_pageId)
            {
                if (m_voipIndicatorLoading != null)
                {
                    if (m_voipIndicatorLoadingObject.activeSelf == false)
                    {
                        m_voipIndicatorLoadingObject.SetActive(true);
                    }

                    // Only the visible indicator gets CustomUpdate with scaled and unscaled time;
                    // the hidden one is not ticked.
                    m_voipIndicatorLoading.CustomUpdate(timeDelta.m_deltaTime, timeDelta.m_unscaledTime);
                }

                if (m_voipIndicatorObject.activeSelf == true)
                {
                    m_voipIndicatorObject.SetActive(false);
                }
            }
            else
            {
                if (m_voipIndicator != null)
                {
                    if (m_voipIndicatorObject.activeSelf == false)
                    {
                        m_voipIndicatorObject.SetActive(true);
                    }

                    m_voipIndicator.CustomUpdate(timeDelta.m_deltaTime, timeDelta.m_unscaledTime);
                }

                if (m_voipIndicatorLoadingObject.activeSelf == true)
                {
                    m_voipIndicatorLoadingObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Uses whatever camera the UI module currently reports, so the overlay follows camera
        /// changes.
        /// </summary>
        public override CameraID GetCameraId()
        {
            return (EngineUiModule.Instance().GetCurrentCamera());
        }
    }
}
