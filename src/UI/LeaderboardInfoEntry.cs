/*
 * Renders one leaderboard row from a LeaderboardInfoEntryDescription. Refresh fills the texts and
 * the medal tab, division, prestige and level widgets from the description's entry and position.
 * _Update runs per frame to request the player's profile once and then poll for the avatar. The
 * description holds the per-row state both methods share: the entry, the position (-1 when unset),
 * a platform ID built from the entry, the profile accessor and the HaveRequestedData flag. When
 * the description is missing or of another type, both methods blank or hide the row's widgets.
 */
using UnityEngine;
using Engine;
using Engine.UI;
using Engine.UiCommon;
using OnlineServices;
using Player;
using UI;

namespace UI
{
    /// <summary>
    /// Widget references are assigned in the UI editor. The GameObject fields, m_level,
    /// m_levelParent and m_avatarImage go through null checks before use, so they may be left
    /// unassigned; the text and image fields are dereferenced directly in Refresh.
    /// </summary>
    public class LeaderboardInfoEntry : ListEntry
    {
        [ShowInUiEditor]
        public UiText m_positionValue;

        [ShowInUiEditor]
        public UiText m_nameText;

        [ShowInUiEditor]
        public UiText m_titleText;

        [ShowInUiEditor]
        public UiText m_rankNumberValue;

        [ShowInUiEditor]
        public UiText m_pointsValue;

        [ShowInUiEditor]
        public UiRawImage m_avatarImage;

        [ShowInUiEditor]
        public UiImage m_division;

        [ShowInUiEditor]
        public UiImage m_prestige;

        [ShowInUiEditor]
        public GameObject m_levelParent;

        [ShowInUiEditor]
        public UiText m_level;

        [ShowInUiEditor]
        public GameObject m_ptsText;

        [ShowInUiEditor]
        public UiImage m_tabImage;

        /// <summary>
        /// Tab backgrounds chosen by Position in Refresh: gold, silver and bronze for positions 1
        /// to 3, and blue for every other position, including zero and negative ones.
        /// </summary>
        [ShowInUiEditor]
        public Sprite m_spriteGold;

        [ShowInUiEditor]
        public Sprite m_spriteSilver;

        [ShowInUiEditor]
        public Sprite m_spriteBronze;

        [ShowInUiEditor]
        public Sprite m_spriteBlue;

        /// <summary>
        /// Marker pair shown only when this row's entry has the same platform ID as the local lead
        /// persona.
        /// </summary>
        [ShowInUiEditor]
        public GameObject m_triangleLeft;

        [ShowInUiEditor]
        public GameObject m_triangleRight;

        [ShowInUiEditor]
        public GameObject m_crown; // not used any more

        public override void Refresh()
        {
            // The row rebuilds its fields from m_description on every call, so a Refresh after the
            // description changes overwrites the previous row's values, except where noted below.
            base.Refresh();

            if (m_description != null && m_description is LeaderboardInfoEntryDescription)
            {
                LeaderboardInfoEntryDescription entryDescription = (m_description as LeaderboardInfoEntryDescription);

                var personaMgr = PersonaManager.Instance();
                // If there is no local lead persona, the triangles keep whatever activity an
                // earlier Refresh gave them.
                Persona leadPersona = personaMgr.LocalLeadPersona;

                if (leadPersona != null)
                {
                    // Compares the entry's raw platform ID with the value held inside the lead
                    // persona's PlatformID wrapper.
                    if (entryDescription.Entry.PlatformID == leadPersona.PlatformID.Value)
                    {
                        SetObjectActive(m_triangleLeft, true);
                        SetObjectActive(m_triangleRight, true);
                    }
                    else
                    {
                        SetObjectActive(m_triangleLeft, false);
                        SetObjectActive(m_triangleRight, false);
                    }
                }

                // Example: position 2 writes "2" and uses the silver tab. A position of 0 or below
                // (the description starts at -1) clears the text and uses blue, but does not
                // re-activate the tab image.
                if (entryDescription.Position > 0)
                {
                    m_positionValue.text = entryDescription.Position.ToString();
                    m_tabImage._SetActive(true);

                    switch (entryDescription.Position)
                    {
                        case 1:
                            m_tabImage.sprite = m_spriteGold;
                            break;

                        case 2:
                            m_tabImage.sprite = m_spriteSilver;
                            break;

                        case 3:
                            m_tabImage.sprite = m_spriteBronze;
                            break;

                        default:
                            m_tabImage.sprite = m_spriteBlue;
                            break;
                    }
                }
                else
                {
                    m_positionValue.text = EmptyString;
                    m_tabImage.sprite = m_spriteBlue;
                }

                // A null or empty leaderboard name falls back to the name the profile accessor
                // reports.
                if (entryDescription.Entry.Name != null && entryDescription.Entry.Name != string.Empty)
                {
                    m_nameText.text = entryDescription.Entry.Name;
                }
                else
                {
                    m_nameText.text = entryDescription.ProfileAccessor.GetPlayerName();
                }

                // Entry.Title is passed through the localisation lookup as a key, not shown as is.
                m_titleText.text = Localisation.GetTranslation(entryDescription.Entry.Title);
                m_rankNumberValue.text = entryDescription.Position.ToString();

                NumberFormatter nforma = new NumberFormatter();

                // Points are shown only for a ranked row with non-negative points; for example,
                // position -1 with 500 points leaves the points text empty.
                if (entryDescription.Entry.Points >= 0 && entryDescription.Position > 0)
                {
                    m_pointsValue.text = nforma.SplitNumberByThreeDigits(entryDescription.Entry.Points);
                }
                else
                {
                    m_pointsValue.text = EmptyString;
                }

                SetObjectActive(m_ptsText, true);

                // The division icon is looked up by the entry's Division. When no element is
                // found, the icon keeps its previous sprite and active state.
                var divProperties = GameAssetSystem.GetAsset<DivisionProperties>();
                DivisionElement divisionelement = null;
                divProperties.GetDivisionElement(entryDescription.Entry.Division, out divisionelement);

                if (divisionelement != null)
                {
                    m_division.sprite = divisionelement.DivisionImage;
                    m_division._SetActive(true);
                }

                var prestigeProperties = GameAssetSystem.GetAsset<PrestigeProperties>();
                PrestigeElement prestigeelement = null;
                // Prestige comes from the entry's UntrustedPrestige value; as with division, a
                // failed lookup leaves the prestige icon unchanged.
                prestigeProperties.GetPrestigeElement(entryDescription.Entry.UntrustedPrestige, out prestigeelement);

                if (prestigeelement != null)
                {
                    m_prestige.sprite = prestigeelement.PrestigeImage;
                    m_prestige._SetActive(true);
                }

                
                if (divisionelement != null && divisionelement.ID == GameAssetSystem.GetAsset<DivisionProperties>().Divisions.Length - 1)
                {
                    m_rankNumberValue._SetActive(false);
                }
                else
                {
                    m_rankNumberValue._SetActive(false);
                }

                // The level text is written whenever the widget exists, even on rows that hide the
                // level parent below.
                if (m_level != null)
                {
                    m_level.text = entryDescription.Entry.UntrustedLevel.ToString();
                }

                // Friend-leaderboard rows swap the division icon for the level display, but only
                // when both level widgets are assigned. Otherwise the division icon is forced on,
                // even if no division element was found above.
                if (entryDescription.FriendLeaderboard && m_levelParent != null && m_level != null)
                {
                    m_division._SetActive(false);
                    m_rankNumberValue._SetActive(false);
                    SetObjectActive(m_levelParent, true);
                }
                else
                {
                    m_division._SetActive(true);
                    SetObjectActive(m_levelParent, false);
                }

            } // if (m_description != null && m_description is LeaderboardInfoEntryDescription)
            else
            {
                // Why do we set all fields, but the avatar in this case?
                m_positionValue.text = EmptyString;
                m_nameText.text = EmptyString;
                m_titleText.text = EmptyString;
                m_rankNumberValue.text = EmptyString;
                m_pointsValue.text = EmptyString;
                m_rankNumberValue._SetActive(false);
                m_division._SetActive(false);
                m_prestige._SetActive(false);

                SetObjectActive(m_ptsText, false);

                SetObjectActive(m_triangleLeft, false);
                SetObjectActive(m_triangleRight, false);

                SetObjectActive(m_levelParent, false);
                m_tabImage._SetActive(false);
            }

            // This runs after both branches, so the crown object is hidden on every refresh.
            SetObjectActive(m_crown, false);
        }

        /// <summary>
        /// Null-tolerant toggle: unassigned objects are skipped, and SetActive is called only when
        /// the state actually changes.
        /// </summary>
        private void SetObjectActive(GameObject gm, bool turnOn)
        {
            if (gm != null && gm.activeSelf != turnOn)
            {
                gm.SetActive(turnOn);
            }
        }

        public override void _Update()
        {
            // The avatar is handled here rather than in Refresh. Polling it every update lets a
            // texture that becomes available after the profile request appear on a later frame.
            base._Update();

            if (m_description != null && m_description is LeaderboardInfoEntryDescription)
            {
                var entryDescription = (m_description as LeaderboardInfoEntryDescription);
                Texture2D tex = null;

                if (entryDescription.CanGetAvatar)
                {
                    // HaveRequestedData limits the user-information request to once per
                    // description; later frames only poll GetPlayerAvatar.
                    if (!entryDescription.HaveRequestedData)
                    {
                        entryDescription.ProfileAccessor.RequestUserInformation(entryDescription.PlatformID);
                        entryDescription.HaveRequestedData = true;
                    }

                    tex = entryDescription.ProfileAccessor.GetPlayerAvatar();
                }

                if (m_avatarImage != null)
                {
                    // Textures 8 pixels or smaller in either dimension are rejected in favour of
                    // the UI's default persona avatar. An 8x8 texture shows the default; a 64x64
                    // one is used.
                    if (tex != null && tex.width > 8 && tex.height > 8)
                    {
                        m_avatarImage.texture = tex;
                    }
                    else
                    {
                        var uiProperties = GameUiModule.Instance().UIProperties;
                        m_avatarImage.texture = uiProperties.DefaultPersonaAvatar.texture;
                    }

                    m_avatarImage._SetActive(true);
                }
            }
            else
            {
                if (m_avatarImage != null)
                {
                    m_avatarImage._SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Per-row data the row widget reads through m_description; CanGetAvatar and FriendLeaderboard
    /// start false until set.
    /// </summary>
    public class LeaderboardInfoEntryDescription : Engine.UI.ListEntryDescription
    {
        private OnlineServices.Contracts.LeaderboardEntry m_entry;
        private Player.PlatformID m_platformID = null;
        private int m_position = -1;
        private ProfileAccessor m_profileAccessor;
        private bool m_friendLeaderboard;
        private bool canGetAvatar;
        private bool m_requestedData;

        public LeaderboardInfoEntryDescription(int index, int position, OnlineServices.Contracts.LeaderboardEntry entry)
            : base(index)
        {
            m_position = position;
            m_entry = entry;
            // PlatformID is built from the entry only here. Assigning Entry later does not rebuild
            // it, so PlatformID and Entry.PlatformID can differ.
            m_platformID = new Player.PlatformID(entry.PlatformID);
            m_profileAccessor = ProfileAccessor.getInstance();
            m_requestedData = false;
        }

        public OnlineServices.Contracts.LeaderboardEntry Entry
        {
            get
            {
                return m_entry;
            }
            set
            {
                m_entry = value;
            }
        }

        public int Position
        {
            get
            {
                return m_position;
            }
            set
            {
                m_position = value;
            }
        }

        public PlatformID PlatformID
        {
            get
            {
                return m_platformID;
            }
        }

        public ProfileAccessor ProfileAccessor
        {
            get
            {
                return m_profileAccessor;
            }
        }

        public bool FriendLeaderboard
        {
            get
            {
                return m_friendLeaderboard;
            }
            set
            {
                m_friendLeaderboard = value;
            }
        }

        public bool CanGetAvatar
        {
            get
            {
                return canGetAvatar;
            }
            set
            {
                canGetAvatar = value;
            }
        }

        public bool HaveRequestedData
        {
            get
            {
                return m_requestedData;
            }
            set
            {
                m_requestedData = value;
            }
        }

        public override bool IsValid()
        {
            // A row is valid only with an entry and an assigned position. Only -1, the field's
            // initial value, counts as unassigned; 0 and other negatives pass.
            return m_entry != null && m_position != -1;
        }

    } // public class LeaderboardInfoEntryDescription : Engine.UI.ListEntryDescription

    // ----------------------------------------------

    [System.Serializable]
    public class LeaderboardInfoEntryArray : Engine.ExtendedArray<LeaderboardInfoEntry>
    {
        /// <summary>
        /// Creates a fixed-size array of row widgets through ExtendedArray.
        /// </summary>
        public LeaderboardInfoEntryArray(int size) : base(size)
        {
        }
    }
}
