/*
 * An avatar that also sets a prestige foreground image. After the base avatar setup, it loads the
 * PrestigeProperties asset once into a static field shared by all instances, then picks the
 * element for the persona's prestige. Prestige N uses index N-1 with a floor of 0, so prestige 0
 * and 1 both use index 0 and prestige 3 uses index 2.
 */
using Player;
using UnityEngine;
using UnityEngine.UI;
using Engine.UI;
using Engine;

namespace UI
{
    public class PreviousPlayerAvatarWithPrestige : PlayerAvatar
    {
        [ShowInUiEditor] public Image m_prestigeBackground = null;
        [ShowInUiEditor] public Image m_prestigeForeground = null;

        private static PrestigeProperties s_properties = null;

        protected override void Set(Persona persona)
        {
            base.Set(persona);

            // Stays null if the asset is not found, so the load is retried on the next Set.
            if (s_properties == null)
            {
                s_properties = GameAssetSystem.GetAsset<PrestigeProperties>();
            }

            // and now the prestige bit
            if (persona != null && s_properties != null)
            {
                var dao = persona.GetDAO<DAOPlayerProgression>();

                // the current prestige we have
                PrestigeElement element = null;

                var maxIndex = 0;
                if ((int)dao.Prestige - 1 >= 0)
                {
                    maxIndex = (int)dao.Prestige - 1;
                }

                s_properties.GetPrestigeElement(maxIndex, out element);

                if (element != null)
                {
                    m_prestigeForeground.sprite = element.PrestigeImage;
                }
            }
        }
    }
}
