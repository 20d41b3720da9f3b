/*
 * Sets the sprite of an Image on the same GameObject every frame from a small configuration. The
 * sprite is either a button icon looked up from the input settings or a division emblem for the
 * local lead persona. UiImageData holds that configuration, and its m_type picks which of the
 * other fields is read. For button icons an optional text shows the button's label, while in
 * division mode that text is hidden. Whenever a lookup fails, the sprite keeps whatever it showed
 * before.
 */
using UnityEngine;

using Engine;
using Engine.UI;

using Player;

namespace UI
{
    [System.Serializable]
    public class UiImageData
    {
        /// <summary>
        /// Which of the local player's divisions to show: current, highest reached, one above or
        /// below the current, or the current or highest resolved through the elite rank lookup.
        /// </summary>
        public enum EDivisions
        {
            Division,
            HighestDivision,
            NextDivision,
            PreviousDivision,
            DivisionShowEliteRank,
            HighestDivisionShowEliteRank,
        }

        public enum EType
        {
            Divisions,
            InputButtons,
            InputExtendedButtons
        }

        [SerializeField]
        public EType m_type = EType.Divisions;

        [SerializeField]
        public EDivisions m_division = EDivisions.Division;
        [SerializeField]
        public UiInput.EInputType m_inputButton;
        [SerializeField]
        public bool m_isInputInGame = false;
        [SerializeField]
        public UiInputIcons m_inputExButton = UiInputIcons.A;
    }

    public class UiImageDataExtractor : UiControl
    {
        [SerializeField]
        private UiText  m_imageText = null;

        [SerializeField]
        private UiImageData m_imageData = new UiImageData();

        private UnityEngine.UI.Image m_image = null;

        public override void Awake()
        {
            base.Awake();

            // Found once here; without an Image component, _Update does nothing.
            m_image = GetComponent<UnityEngine.UI.Image>();
        }

        public override void _Update()
        {
            base._Update();

            if(m_image != null)
            {
                switch(m_imageData.m_type)
                {
                    case UiImageData.EType.InputButtons:
                    {
                        // If there is no icon data or no sprite, both the sprite and the label
                        // stay as they were.
                        UiKeyIconData uiKeyIconData = UiInputProperties.GetButtonIcon(null, m_imageData.m_inputButton, m_imageData.m_isInputInGame);
                        if (uiKeyIconData != null && uiKeyIconData.IconSprite != null)
                        {
                            ProcessInput(uiKeyIconData);
                        }

                        break;
                    }
                    case UiImageData.EType.InputExtendedButtons:
                    {
                        UiKeyIconData uiKeyIconData = UiInputProperties.GetButtonIcon(null, m_imageData.m_inputExButton, m_imageData.m_isInputInGame);
                        if (uiKeyIconData != null && uiKeyIconData.IconSprite != null)
                        {
                            ProcessInput(uiKeyIconData);
                        }
                        break;
                    }
                    case UiImageData.EType.Divisions:
                        if (m_imageText != null)
                        {
                            // Hidden every frame in this mode, even when no persona or division
                            // image is found.
                            m_imageText._SetActive(false);
                        }

                        // With no local lead persona, the sprite stays unchanged.
                        Persona persona = PersonaManager.Instance().LocalLeadPersona;
                        if (persona != null)
                        {
                            DAOPlayerSeason daoSeason = persona.GetDAO<DAOPlayerSeason>();
                            DAOPlayerStats daoStats = persona.GetDAO<DAOPlayerStats>();

                            DivisionProperties divisionProperties = GameAssetSystem.GetAsset<DivisionProperties>();

                            // Pick the division image for the local player, leaving it unchanged if it does not exist
                            switch (m_imageData.m_division)
                            {
                                case UiImageData.EDivisions.Division:
                                    DivisionElement divisionData = null;

                                    // The lookup reports success through its return value; false
                                    // leaves the sprite as it is.
                                    if (divisionProperties.GetDivisionElement(daoSeason.Division, out divisionData))
                                    {
                                        m_image.sprite = divisionData.DivisionImage;
                                    }
                                    break;

                                case UiImageData.EDivisions.HighestDivision:
                                    DivisionElement highestDivisionData = null;

                                    if (divisionProperties.GetDivisionElement(daoStats.HighestDivision, out highestDivisionData))
                                    {
                                        m_image.sprite = highestDivisionData.DivisionImage;
                                    }
                                    break;

                                case UiImageData.EDivisions.NextDivision:
                                    DivisionElement nextDivisionData = null;

                                    // Shows the division one above the current one: division 3
                                    // looks up element 4.
                                    if (daoSeason.Division - 1 < divisionProperties.Divisions.Length && divisionProperties.GetDivisionElement(daoSeason.Division + 1, out nextDivisionData))
                                    {
                                        m_image.sprite = nextDivisionData.DivisionImage;
                                    }
                                    break;

                                case UiImageData.EDivisions.PreviousDivision:
                                    DivisionElement previousDivisionData = null;

                                    // Division 0 has no previous division, so nothing is looked
                                    // up; division 3 looks up element 2.
                                    if (daoSeason.Division - 1 >= 0 && divisionProperties.GetDivisionElement(daoSeason.Division - 1, out previousDivisionData))
                                    {
                                        m_image.sprite = previousDivisionData.DivisionImage;
                                    }
                                    break;

                                case UiImageData.EDivisions.DivisionShowEliteRank:
                                    DivisionElement elevatedDivisionData = null;

                                    // Same division value, but resolved through
                                    // GetDivisionElementWithEliteRank instead.
                                    if (divisionProperties.GetDivisionElementWithEliteRank(daoSeason.Division, out elevatedDivisionData))
                                    {
                                        m_image.sprite = elevatedDivisionData.DivisionImage;
                                    }
                                    break;

                                case UiImageData.EDivisions.HighestDivisionShowEliteRank:
                                    DivisionElement highestElevatedDivisionData = null;

                                    if (divisionProperties.GetDivisionElementWithEliteRank(daoStats.HighestDivision, out highestElevatedDivisionData))
                                    {
                                        m_image.sprite = highestElevatedDivisionData.DivisionImage;
                                    }
                                    break;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Called only with icon data that has a sprite.
        /// </summary>
        private void ProcessInput(UiKeyIconData uiKeyIconData)
        {
            m_image.sprite = uiKeyIconData.IconSprite;

            if (m_imageText != null)
            {
                // A virtual key id of -1 hides the label; any other id shows the button string
                // through SetTranslation.
                if (uiKeyIconData.VirtualKeyId != -1)
                {
                    m_imageText._SetActive(true);
                    m_imageText.SetTranslation(uiKeyIconData.ButtonString, true);
                }
                else
                {
                    m_imageText._SetActive(false);
                }
            }
        }
    }
}
