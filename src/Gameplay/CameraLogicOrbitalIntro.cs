/*
 * Builds an intro camera from an animated prefab rig and mirrors its child camera into the shared
 * camera data. OnInitialise picks and instantiates the prefab, turns it to the level's pan angle,
 * and caches the child Camera and animation components. OnActivate must run before Update: it
 * places the rig at the mean vehicle centre of the chosen local entrants and sets the focus
 * transform. StartIntroSequence plays the rig's animation, and Update copies the animated camera's
 * pose and lens values each frame.
 */
using UnityEngine;
using Engine; 
using GameDesign;
using Player;

namespace Gameplay
{
    public class CameraLogicOrbitalIntro : CameraLogicIntro
    {
        // If or not the camera should look and follow the average of the entrants positions.
        private bool m_averagePositionForAllEntrants;

        // Pan angle in the Y axis to offset start orientation of the camera.
        private float m_panAngle;

        // Reference to the camera's parent.
        private GameObject m_orbitalCameraAnimationObject;

        // Camera component is kept to be able to take the parameters of the camera.
        private Camera m_cameraComponent;

        // Animation component that encapslates the camera animation to keep it separate from any other material or light animations.
        private GDAnimationFX m_animationFX;

        // Reference to the transform which the camera is positioned and oriented.
        private GenericTransform m_focusTransform;
        public GenericTransform FocusTransform
        {
            get { return m_focusTransform; }
        }

        public override void OnInitialise()
        {
            LevelProperties levelProperties = Engine.LevelManager.Instance().GetCurrentLevelProperties() as LevelProperties;
            m_panAngle = levelProperties.CameraProperties.TopDown.PanAngle;
            GameObject cameraPrefab = null;
            // In Elimination mode the prefab depends on how many local, non-NPC lobby members
            // there are. More than one picks the group prefab and makes OnActivate average every
            // local entrant, NPCs included. Otherwise the solo prefab is used. Other modes use the
            // level's own prefab, or the default intro prefab when the level sets none.
            if (LevelLoadingContext.Instance().GameMode == EGameMode.Elimination)
            {
                CameraProperties cameraAssetProperties = GameAssetSystem.GetAsset<CameraProperties>();
                int localEntrantCount = 0;
                GameLobbyGroup lobby = PersonaManager.Instance().GameLobby;
                int lobbyCount = lobby.MemberCount;
                for (int i = 0; i < lobbyCount; ++i)
                {
                    Persona persona = lobby.GetMemberByArrayIndex(i);
                    if (persona != null && persona.IsLocal && !persona.IsNPC)
                    {
                        localEntrantCount++;
                    }
                }

                if (localEntrantCount > 1)
                {
                    m_averagePositionForAllEntrants = true;
                    cameraPrefab = cameraAssetProperties.GroupEliminationIntro.DefaultOrbitalIntroCameraPrefab;
                }
                else
                {
                    m_averagePositionForAllEntrants = false;
                    cameraPrefab = cameraAssetProperties.SoloEliminationIntro.DefaultOrbitalIntroCameraPrefab;
                }  
            }
            else
            {
                cameraPrefab = levelProperties.CameraProperties.OrbitalIntroCameraPrefab;
                if (cameraPrefab == null)
                {
                    CameraProperties cameraAssetProperties = GameAssetSystem.GetAsset<CameraProperties>();
                    cameraPrefab = cameraAssetProperties.Intro.DefaultOrbitalIntroCameraPrefab;
                }
            }
            m_orbitalCameraAnimationObject = UnityEngine.Object.Instantiate<GameObject>(cameraPrefab);

            m_orbitalCameraAnimationObject.transform.rotation = Quaternion.Euler(0.0f, m_panAngle, 0.0f);

            m_cameraComponent = m_orbitalCameraAnimationObject.GetComponentInChildren<Camera>();
            // The child Camera is disabled so it never renders itself. It only serves as the
            // animated source of the transform and lens values that Update copies each frame.
            m_cameraComponent.enabled = false;

            m_animationFX = m_orbitalCameraAnimationObject.GetComponentInChildren<GDAnimationFX>();
        }

        public override void OnActivate(CameraLogic previousLogic)
        {
            Vector3 groupPosition = Vector3.zero;
            int entrantCount = 0;
            Vector3 positionSum = new Vector3();
            EntrantSystem eSystem = EntrantSystem.Instance();
            int count = eSystem.GetEntrantCount();
            for (int i = 0; i < count; ++i)
            {
                GDEntrantObject entrant = eSystem.GetEntrant(i);
                if (entrant != null && entrant.IsLocal)
                {
                    // Local NPC entrants are counted only when the group option is on, and
                    // entrants without a vehicle are skipped.
                    if (!entrant.Persona.IsNPC || m_averagePositionForAllEntrants)
                    {
                        if (entrant.Vehicle != null)
                        {
                            positionSum += entrant.Vehicle.CachedCentre;
                            entrantCount++;
                        }
                    }
                }
            }

            // With no qualifying vehicle the rig stays at the world origin. For example, vehicles
            // at (0,0,0) and (10,0,4) put it at (5,0,2).
            if (entrantCount > 0)
            {
                groupPosition = positionSum / entrantCount;
            }
            Quaternion startingRotation = Quaternion.Euler(0.0f, m_panAngle, 0.0f);
            m_orbitalCameraAnimationObject.transform.position = groupPosition;
            // The rotation is set again here, so every activation starts at the level's pan angle
            // around Y.
            m_orbitalCameraAnimationObject.transform.rotation = startingRotation;
            // The focus is the rig root placed at the group position, not the animated child
            // camera.
            m_focusTransform = (GenericTransform)m_orbitalCameraAnimationObject.transform;
        }

        public override void Update()
        {
            m_data.Transform.CopyFrom( m_cameraComponent.transform );
            m_data.FieldOfView = m_cameraComponent.fieldOfView;
            m_data.NearClip = m_cameraComponent.nearClipPlane;
            m_data.FarClip = m_cameraComponent.farClipPlane;
            // The audio transform copies the camera transform, so the listener sits exactly at the
            // camera.
            m_data.AudioTransform = m_data.Transform;
        }

        public override void StartIntroSequence()
        {
            // Playing this animation is what moves the child camera. Until it plays, Update keeps
            // copying the rig's starting pose.
            m_animationFX.Play();
        }
    }
}
