/*
 * Holds serialized vehicle settings in one game asset that is marked to load at startup. These
 * cover the entrant and avatar vehicle prefabs, the default kill-screen graphic and its X and Y
 * offsets, and the kill-marker background and spawn action. They also cover hitbox height, a
 * per-game-mode health regeneration delay, the intersection push-away force and rumble timings
 * after destruction. Values are set on the asset and exposed only through getters, so game code
 * cannot change them through this type.
 */
using UnityEngine;
using Engine;
using GameDesign;

namespace Gameplay
{
    [GameAsset(0, FriendlyName = "Common Vehicle Properties", LoadAtStartup = true)]
    public class CommonVehicleProperties : ScriptableObject
    {
        [SerializeField]
        GameObject m_entrantPrefab;
        [SerializeField]
        GameObject m_avatarVehiclePrefab;
        [SerializeField]
        GDKillScreenGraphic m_defaultKillScreenGraphic;
        [SerializeField]
        Texture m_killMarkerBackground;        
        [SerializeField]
        GDAction m_killMarkerSpawnAction;
        [SerializeField]
        float m_killScreenGraphicXOffset;
        [SerializeField]
        float m_killScreenGraphicYOffset;
        /// <summary>
        /// Field initialisers here are only defaults for a new asset; values saved in the asset
        /// replace them when it loads.
        /// </summary>
        [SerializeField]
        float m_hitboxHeight = 6;
        /// <summary>
        /// Constructed inline so that a new asset never hands out a null game-mode value from
        /// HealthRegenerationDelay.
        /// </summary>
        [SerializeField]
        GDGameModeInt m_healthRegenerationDelay = new GDGameModeInt();
        [SerializeField]
        float m_intersectionPushAwayForce = 10.0f;

        /// <summary>
        /// The two-second defaults set how long rumble holds, and then how long it fades, after the
        /// vehicle is destroyed.
        /// </summary>
        [SerializeField]
        float m_rumbleStayDurationAfterDestroyed = 2;

        [SerializeField]
        float m_rumbleFadeDurationAfterDestroyed = 2;

        public GDKillScreenGraphic DefaultKillScreenGraphic
        {
            get { return m_defaultKillScreenGraphic; }
        }

        public float HitboxHeight
        {
           get { return m_hitboxHeight; }
        }

        public GameObject EntrantPrefab
        {
            get { return m_entrantPrefab; }
        }

        public GameObject AvatarVehiclePrefab
        {
            get { return m_avatarVehiclePrefab; }
        }

        public Texture KillMarkerBackground
        {
            get { return m_killMarkerBackground; }
        }

        public GDAction KillMarkerSpawnAction
        {
            get { return m_killMarkerSpawnAction; }
        }

        public float KillScreenGraphicXOffset
        {
            get { return m_killScreenGraphicXOffset; }
        }

        public float KillScreenGraphicYOffset
        {
            get { return m_killScreenGraphicYOffset; }
        }

        public GDGameModeInt HealthRegenerationDelay
        {
            get { return m_healthRegenerationDelay; }
        }

        public float IntersectionPushAwayForce
        {
            get { return m_intersectionPushAwayForce; }
        }

        public float RumbleStayDurationAfterDestroyed
        {
            get { return m_rumbleStayDurationAfterDestroyed; }
        }

        public float RumbleFadeDurationAfterDestroyed
        {
            get { return m_rumbleFadeDurationAfterDestroyed; }
        }
    }
}
