/*
 * Game-side UI module that owns the debug, server, matchmaking and pad-removal UI subsystems and
 * passes its Initialise and Update calls to each in turn, while OnApplicationQuit shuts down only
 * server and matchmaking. Initialise also publishes the instance for Instance(), registers it with
 * EngineUiModule and subscribes to the asset-loaded event that fills UIProperties.
 * StartLoadingSpecialEventSprite begins an image download, and SpecialEventSprite turns the result
 * into a sprite the first time it is read after the download finishes.
 */
using Engine;
using Engine.UI;
using UnityEngine;

namespace UI
{
    public class GameUiModule : GameModule, IGameUiModule
    {
        private UiMatchmaking     m_matchMaking = new UiMatchmaking();
        private UiServer          m_server      = new UiServer();
        private UiDebug           m_debug       = new UiDebug();
        private UiPadRemoval      m_padRemoval  = new UiPadRemoval();
        private WWW               m_www;
        private Sprite            m_specialEventSprite;
        private Texture2D         m_specialEventText;

        /// <summary>
        /// Null until GameAssetSystem raises AfterGameAssetsLoadedTriggered, so UIProperties can
        /// return null early in startup.
        /// </summary>
        private UiProperties      m_cachedUiProperties;
        public  UiProperties      UIProperties
        {
            get { return m_cachedUiProperties; }
        }

        public  Sprite            SpecialEventSprite
        {
            get
            {
                // Reading the property is what polls the download. It returns null while there is
                // no request, while the request is still running or when the request gave no
                // texture, and it tries again on the next read. Once the sprite is built, later
                // reads return it without touching m_www.
                if (m_specialEventText == null && m_specialEventSprite == null)
                {
                    if (m_www != null)
                    {
                        if (m_www.isDone)
                        {
                            if (m_www.texture != null)
                            {
                                // The downloaded pixels are copied into a separately owned texture
                                // of the same size and format, with mipmaps kept only when the
                                // source has more than one level.
                                m_specialEventText = new Texture2D(m_www.texture.width, m_www.texture.height, m_www.texture.format, m_www.texture.mipmapCount > 1, false);
                                byte[] imageRaw    = m_www.texture.GetRawTextureData();
                                m_specialEventText.LoadRawTextureData(imageRaw);
                                m_specialEventText.Apply();

                                // The sprite covers the whole texture, with its pivot at the
                                // centre.
                                m_specialEventSprite = Sprite.Create(m_specialEventText, new
                                    Rect(0.0f, 0.0f, m_specialEventText.width, m_specialEventText.height), new Vector2(0.5f, 0.5f));
                            }
                        }
                    }

                    return m_specialEventSprite;
                }

                return m_specialEventSprite;
            }
        }

        public override void Initialise()
        {
            base.Initialise();

            s_instance = this;

            EngineUiModule.Instance().SetGameUIModule(this);

            m_debug.Initialise();
            m_server.Initialise();
            m_matchMaking.Initialise();
            m_padRemoval.Initialise();

            GameAssetSystem.AfterGameAssetsLoadedTriggered += AfterGameAssetsLoaded;
        }

        public override void OnApplicationQuit()
        {
            m_server.Shutdown();
            m_matchMaking.Shutdown();
        }

        public override void Update()
        {
            base.Update();

            m_debug.Update();
            m_server.Update();
            m_matchMaking.Update();
            m_padRemoval.Update();
        }

        public void OnUIStart()
        {
            MenuSystem.Instance().Forward(MP_Boot.c_pageId, false);
        }

        public void StartLoadingSpecialEventSprite(string url)
        {
            // Replaces any earlier request and clears the built sprite, so the getter rebuilds it
            // from the new download.
            m_www                = new WWW(url);
            m_specialEventSprite = null;
            m_specialEventText   = null;
        }

        private void AfterGameAssetsLoaded()
        {
            m_cachedUiProperties = GameAssetSystem.GetAsset<UiProperties>();
        }

        private static GameUiModule s_instance;
        public static      GameUiModule Instance()
        {
            return s_instance;
        }
    }
}
