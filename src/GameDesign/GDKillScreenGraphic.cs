/*
 * Serialized kill-screen settings set in the editor and exposed read-only: a texture, a message,
 * heading and subheading strings, a frame grid size and an animation time. Subclasses can override
 * GenerateKillMessage to build text from the killer and killed objects; the base ignores both and
 * returns the stored message.
 */
using System;
using UnityEngine;

namespace GameDesign
{
    [Engine.GameAsset(8, PrefixWithType = true, RemovePrefix = "GDKillScreenGraphic", Category = "GameDesignKillScreenGraphic")]
    public class GDKillScreenGraphic : GDElement
    {
        [SerializeField] private Texture m_killEmoji;
        [SerializeField] protected string m_killMessage = String.Empty;
        [SerializeField] private string m_killHeadingLng = String.Empty;
        [SerializeField] private string m_killSubheadingLng = String.Empty;
        [SerializeField] private int m_framesInX = 1;
        [SerializeField] private int m_framesInY = 1;
        [SerializeField] private float m_totalAnimationTime = 1f;

        /// <summary>
        /// Both arguments are unused here; m_killMessage is protected so that overrides can reuse
        /// it.
        /// </summary>
        public virtual string GenerateKillMessage(GDObject killerObject, GDObject killedObject)
        {
            return m_killMessage;
        }

        public string KillHeadingLng { get { return m_killHeadingLng; } }
        public string KillSubheadingLng { get { return m_killSubheadingLng; } }
        public Texture KillEmoji { get { return m_killEmoji; } }
        public int FramesInX { get { return m_framesInX; } }
        public int FramesInY { get { return m_framesInY; } }
        public float TotalAnimationTime { get { return m_totalAnimationTime; } }
    }
}
