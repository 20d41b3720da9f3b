/*
 * Kill feed row showing who killed whom. KillFeedEntrantDetails displays one entrant's name,
 * platform avatar and team-tinted images, and hides its root by zero scale when no entrant is
 * attached. KillFeedMessageControl passes a KillFeedMessage's aggressor and victim to its two
 * detail panels, reattaching only when the entrant differs. It resets itself for any other
 * message.
 */
using UnityEngine;
using Gameplay;
using Engine.UI;

namespace UI
{
    public class KillFeedEntrantDetails : UiControl
    {
        [SerializeField]
        private GameObject  m_root = null;
        [SerializeField]
        private UiText      m_nameText = null;
        [SerializeField]
        private PlayerAvatar m_avatar = null;
        [SerializeField]
        private ImageArray  m_colouredElements = new ImageArray(3);

        private GameDesign.GDEntrantObject m_attachedEntrant;
        public GameDesign.GDEntrantObject AttachedEntrant { get { return m_attachedEntrant; } }

        /// <summary>
        /// Passing null hides the root by scaling it to zero, while name, avatar and colours keep
        /// their old values until the next entrant is attached. A non-null entrant needs a Persona
        /// and a Team, and the name text and avatar must be assigned.
        /// </summary>
        public void AttachEntrant(GameDesign.GDEntrantObject entrant)
        {
            m_attachedEntrant = entrant;
            if (m_attachedEntrant != null)
            {
                if (m_root != null)
                {
                    m_root.transform.localScale = Vector3.one;
                }
                m_nameText.text = entrant.Persona.GetName();
                m_avatar.SetPlatformId(entrant.Persona.PlatformID);

                Color teamColour = entrant.Team.GetColor();
                int arrayLength = m_colouredElements.Length;
                for(int i=0; i < arrayLength; i++)
                {
                    if(m_colouredElements[i] != null)
                    {
                        //respect the visibility of the element
                        teamColour.a = m_colouredElements[i].color.a;
                        m_colouredElements[i].color = teamColour;
                    }
                }
            }
            else if (m_root != null)
            {
                m_root.transform.localScale = Vector3.zero;
            }
        }

        /// <summary>
        /// Same as attaching null.
        /// </summary>
        public void Reset()
        {
            AttachEntrant(null);
        }

        /// <summary>
        /// Called on each UpdateMessage with a kill message; its body has no effect.
        /// </summary>
        public void UpdateComponent(KillFeedMessage message)
        {
            //do nothing for now
        }
    }

    public class KillFeedMessageControl : NotificationMessageControl
    {
        [SerializeField]
        private KillFeedEntrantDetails m_aggressorDetails = null;

        [SerializeField]
        private KillFeedVictim m_victimDetails = null;

        public override void ResetControl()
        {
            base.ResetControl();

            if (m_aggressorDetails != null)
            {
                m_aggressorDetails.Reset();
            }
            if(m_victimDetails != null)
            {
                m_victimDetails.Reset();
            }
        }

        public override void UpdateMessage(int index, NotificationMessage message)
        {
            base.UpdateMessage(index, message);

            KillFeedMessage feedMessage = message as KillFeedMessage;
            if(feedMessage != null)
            {
                if (m_aggressorDetails != null)
                {
                    // Comparing by reference skips re-setting name, avatar and colours when the
                    // same entrant stays in this row.
                    if (m_aggressorDetails.AttachedEntrant != feedMessage.Aggressor)
                    {
                        m_aggressorDetails.AttachEntrant(feedMessage.Aggressor);
                    }
                    m_aggressorDetails.UpdateComponent(feedMessage);
                }
                if(m_victimDetails != null)
                {
                    if (m_victimDetails.AttachedEntrant != feedMessage.Victim)
                    {
                        m_victimDetails.AttachEntrant(feedMessage.Victim);
                    }
                    m_victimDetails.UpdateComponent(feedMessage);
                }
            }
            else
            {
                // base.UpdateMessage has just set RequiresReset and ResetControl clears it again.
                // A message that is not a KillFeedMessage therefore leaves the row reset and the
                // flag false.
                ResetControl();
            }
        }
    }
}
