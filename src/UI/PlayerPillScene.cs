/*
 * Places a player pill in the world. Set fills the pill for a non-null persona, moves and rotates
 * this object to the given pose, then shows it; Unset hides it and drops the persona. A null
 * persona in Set leaves the object as it was.
 */
using UnityEngine;
using Player;
using Engine.UI;

namespace UI
{
    public class PlayerPillScene : UiControl
    {
        [ShowInUiEditor] public UiCanvas m_canvas = null;
        [ShowInUiEditor] public PlayerPill m_pill = null;

        private Persona m_persona = null; // local reference


        public void Set(Vector3 position, Quaternion rotation, Persona persona)
        {
            if (persona != null)
            {
                m_persona = persona;
                m_pill.Set(m_persona);

                gameObject.transform.position = position;
                gameObject.transform.rotation = rotation;
                _SetActive(true);
            }
        }

        public void Unset()
        {
            _SetActive(false);
            m_persona = null;
        }
    }
}
