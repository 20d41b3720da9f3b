/*
 * Spawns a display vehicle for an entrant and fits it to a spawn point. OnSpawn either initialises
 * at once when the loader already holds the chosen vehicle, or starts an asynchronous load whose
 * callback does the same work later. InitialiseLoadedVehicle resolves the model and setup,
 * instantiates the render prefab under the "Model" child and then runs Initialise. Initialise
 * caches model nodes, finds the body node, sets up gameplay components, measures local bounds and
 * records wheel poses. It then validates the object and scales and positions it against the spawn
 * point's "Cube" child. Wheels can be detached to wobble on their own in the late update pass and
 * reattached later; the object is never findable or targetable and refuses every status change.
 */
using UnityEngine;
using Engine.Audio;
using Gameplay;
using Gameplay.Progression;
using Engine;
using GameDesign;

namespace GameDesign
{
    // ----------------------------------------

    public class GDAvatarVehicleObject : GDObject
    {
        /// <summary>
        /// Load state; OnDespawn relies on Loading to know that a loader callback is still
        /// registered and must be cancelled.
        /// </summary>
        private enum VehicleLoadingMode
        {
            Loading,
            Loaded,
            Unloaded,
        }

        /// <summary>
        /// Per-wheel record for moving a wheel between its original parent (attached) and the
        /// vehicle root (detached), where it can be vibrated apart from the model.
        /// </summary>
        private struct WheelLockEntry
        {
            public bool IsAttached;
            public ModelNode Wheel;
            /// <summary>
            /// Parent the wheel had when wheel attachment was initialised; AttachWheels reparents
            /// back to it.
            /// </summary>
            public Transform WheelAttachedParent;
            /// <summary>
            /// Wheel pose in this object's local space, captured in InitialiseWheelAttachment;
            /// applied on detach and used as the base that vibration offsets move away from.
            /// </summary>
            public GenericTransform DetachedBaseTransform;
            /// <summary>
            /// Half the mesh bounds height (extents.y), used as the distance from the wheel centre
            /// to its lowest point.
            /// </summary>
            public float WheelRadius;
        }

        private VehicleLoadingMode m_loadingMode;
        private VehicleChoice m_vehicleChoice;
        private VehicleModel m_vehicleModel;
        private VehicleSetup m_vehicleSetup;
        private GameObject m_vehicleRenderObject;
        private GameObject m_vehicleRenderOffsetObject;
        private ModelNode m_bodyNode;
        private Transform m_spawnPointTransform;
        private Transform m_modelTransform;
        /// <summary>
        /// Copy of this object's transform taken at the start of Initialise; HoldPosition and
        /// CalculateAndSetPositionAndScale both build on it.
        /// </summary>
        private GenericTransform m_initialPosition;
        /// <summary>
        /// UIVehicleScale times the spawn point's x scale, set in CalculateAndSetPositionAndScale.
        /// </summary>
        private float m_totalVehicleScale;
        private GDVehiclePhysicsComponent m_vehiclePhysics;
        private GDVehicleAnimComponent m_animations;
        private GDAvatarVehicleAudioComponent m_avatarVehicleAudioComponent;
        private WheelLockEntry[] m_wheelLockEntries;
        /// <summary>
        /// Set by DetachWheels and zeroed by AttachWheels; UpdateVibratingWheels does nothing while
        /// it is zero or negative.
        /// </summary>
        public float m_wheelVibrationAmount;
        // -----------------------------------------------------------

        public bool IsLoaded
        {
            get
            {
                // Loading and Unloaded both report false.
                return m_loadingMode == VehicleLoadingMode.Loaded;
            }
        }

        public VehicleChoice VehicleChoice
        {
            get
            {
                return m_vehicleChoice;
            }
        }


        public GDEntrantObject Entrant
        {
            get
            {
                return m_context.Owner;
            }
        }


        public VehicleSetup VehicleSetup
        {
            get
            {
                return m_vehicleSetup;
            }
        }


        public VehicleProperties VehicleProperties
        {
            get
            {
                return m_vehicleChoice.VehicleProperties;
            }
        }


        public VehicleModel VehicleModel
        {
            get
            {
                return m_vehicleModel;
            }
        }


        public GDVehicle VehicleAsset
        {
            get
            {
                // Dereferences VehicleSetup, so this is only usable once InitialiseLoadedVehicle
                // has set m_vehicleSetup.
                return VehicleSetup.VehicleGameplay;
            }
        }


        public GameObject VehicleRenderObject
        {
            get
            {
                return m_vehicleRenderObject;
            }
        }


        public GameObject VehicleRenderOffsetObject
        {
            get
            {
                return m_vehicleRenderOffsetObject;
            }
        }


        public Team Team
        {
            get
            {
                return Entrant.Team;
            }
        }


        public GenericTransform HoldPosition
        {
            get
            {
                // Starts from the initial pose, then adds the model's UI offset and the body
                // node's local offset; if Initialise found no Body node, m_bodyNode is null and
                // the access below throws.
                GenericTransform holdPosition = this.m_initialPosition;

                holdPosition.Position += VehicleModel.UIVehiclePositionOffset; // adjust height

                // if the body is offset from us, use this offset
                holdPosition.Position += m_bodyNode.transform.localPosition;

                return holdPosition;
            }
        }


        public GDVehiclePhysicsComponent VehiclePhysics
        {
            get
            {
                return m_vehiclePhysics;
            }
        }


        public GDVehicleAnimComponent Animations
        {
            get
            {
                return m_animations;
            }
        }


        public GDAvatarVehicleAudioComponent AvatarVehicleAudioComponent
        {
            get
            {
                return m_avatarVehicleAudioComponent;
            }
        }

        // -----------------------------------------------------------

        //
        // Overridden GDObject Methods
        //
        public override GDObjectType GetObjectType()
        {
            return GDObjectType.AvatarVehicle;
        }

        public override GDObjectCategory GetObjectCategory()
        {
            return GDObjectCategory.AbstractObject;
        }

        /// <summary>
        /// Order matters: model nodes are cached before the body search, the render object must
        /// already exist for the bounds, and bounds must be known before
        /// CalculateAndSetPositionAndScale uses them.
        /// </summary>
        public override void Initialise()
        {
            m_initialPosition.CopyFrom(this.transform);
            m_modelTransform = this.Transform.FindChild("Model");
            RefreshModelNodesCache();

            m_bodyNode = null;

            // Keeps the last ModelNodeVehicle of type Body; if there is none, m_bodyNode stays
            // null.
            for (int i = 0, count = m_modelNodes.Length; i < count; i++)
            {
                ModelNodeVehicle node = m_modelNodes[i] as ModelNodeVehicle;

                if (node != null)
                {
                    if (node.m_nodeType == ModelNodeVehicle.VehicleNodeType.Body)
                    {
                        m_bodyNode = node;
                    }
                }
            }
            InitialiseObject();
            InitialiseGameplayComponents();
            // Bounds are measured over the instantiated render object, so
            // CreateVehicleRenderObject must have run first.
            CalculateObjectBounds(m_vehicleRenderObject.transform);
            this.InitialiseWheelAttachment();

            // The override below calls OnBecomeValid only if the object is not already valid; the
            // deferred-load path in OnSpawn clears m_isValid beforehand.
            InitialiseValidity();
            // Needs m_bounds from above and m_spawnPointTransform from OnSpawn.
            CalculateAndSetPositionAndScale();
        }

        public override void UpdateObject()
        {
            if (m_isValid)
            {
                this.UpdateGameplayComponents();
                m_continuingActionController.Update();
            }
        }


        public override void FixedUpdateObject()
        {
            if (m_isValid)
            {
                this.FixedUpdateGameplayComponents();
            }
        }

        public override void LateUpdateObject()
        {
            if (m_isValid)
            {
                // Runs in the late update pass that GetRequiredUpdates opts into.
                this.UpdateVibratingWheels();
            }
        }

        /// <summary>
        /// Rebuilds m_bounds in this object's local space; since it starts as a zero-size box at
        /// the origin, the result always contains the local origin.
        /// </summary>
        protected override void CalculateObjectBounds(Transform rootTransform)
        {
            m_bounds = new Bounds(Vector3.zero, Vector3.zero);

            foreach (MeshFilter mesh in rootTransform.GetComponentsInChildren<MeshFilter>())
            {
                // only mesh with a model node will be used for bounds 
                if (mesh.sharedMesh != null && mesh.GetComponent<ModelNodeVehicle>() != null)
                {
                    Bounds eachMeshBound = mesh.sharedMesh.bounds;

                    // Only the two opposite corners are transformed, so under rotation the result
                    // is the box spanning those two points, not all eight corners.
                    Vector3 worldMin = mesh.transform.TransformPoint(eachMeshBound.min);
                    Vector3 worldMax = mesh.transform.TransformPoint(eachMeshBound.max);
                    Vector3 localMin = this.transform.InverseTransformPoint(worldMin);
                    Vector3 localMax = this.transform.InverseTransformPoint(worldMax);

                    m_bounds.Encapsulate(localMin);
                    m_bounds.Encapsulate(localMax);
                }
            }
        }

        protected override GDUpdateType GetRequiredUpdates()
        {
            // Adding LateUpdate makes LateUpdateObject run, which drives the wheel vibration.
            return base.GetRequiredUpdates() | GDUpdateType.LateUpdate;
        }


        protected override GDEntrantObject GetNetworkOwnerEntrant()
        {
            return Entrant;
        }

        public override bool IsFindableBy(GDObject obj)
        {
            return false;
        }


        public override bool IsTargetableBy(GDObject obj)
        {
            return false;
        }

        /// <summary>
        /// Every status change is refused through this check.
        /// </summary>
        public override bool CanChangeStatusTo(GDObjectStatus status, GDStatusChangeType statusChangeType, ref GDContext context)
        {
            return false;
        }

        // -----------------------------------------------------------

        public void OnSpawn(GDEntrantObject entrant, VehicleChoice vehicleChoice, Transform spawnPointTransform)
        {
            // The spawn point is stored here because CalculateAndSetPositionAndScale reads it
            // later, whichever path initialises the vehicle.
            VehicleLoaderModule loaderModule = VehicleLoaderModule.Instance();

            SetInitialStatus(GDObjectStatus.Inactive);
            m_vehicleChoice = vehicleChoice;
            m_spawnPointTransform = spawnPointTransform;
            bool isLoaded = loaderModule.IsLoaded(m_vehicleChoice);

            if (isLoaded)
            {
                m_loadingMode = VehicleLoadingMode.Loaded;
                InitialiseLoadedVehicle();
            }
            else
            {
                // Invalid while loading, so the update methods skip the object until
                // InitialiseValidity makes it valid.
                m_isValid = false;
                m_loadingMode = VehicleLoadingMode.Loading;
                loaderModule.StartLoading(m_vehicleChoice, OnVehicleLoaded);
            }
        }


        public void OnDespawn()
        {
            // Only a load still in flight is cancelled; the mode moves to Unloaded and the same
            // callback is passed to StopLoading so the loader can remove it.
            if (m_loadingMode == VehicleLoadingMode.Loading)
            {
                VehicleLoaderModule loaderModule = VehicleLoaderModule.Instance();

                m_loadingMode = VehicleLoadingMode.Unloaded;
                loaderModule.StopLoading(m_vehicleChoice, OnVehicleLoaded);
            }

            if (IsValid)
            {
                OnBecomeInvalid();
            }
        }

        protected override void InitialiseValidity()
        {
            if (!m_isValid)
            {
                OnBecomeValid();
            }
        }


        /// <summary>
        /// Does nothing when the object has no rotation component.
        /// </summary>
        public void EnableFrontendRotations(bool enable)
        {
            GDAvatarVehicleRotationComponent component = GetGameplayComponent<GDAvatarVehicleRotationComponent>();

            if (component != null)
            {
                if (enable)
                {
                    component.Activate();
                }
                else
                {
                    component.Deactivate();
                }
            }
        }

        /// <summary>
        /// Loader callback; its arguments are ignored and the choice stored in OnSpawn is used
        /// instead.
        /// </summary>
        private void OnVehicleLoaded(VehicleLoaderEntry loaderEntry, VehicleChoice vehicleChoice)
        {
            m_loadingMode = VehicleLoadingMode.Loaded;
            InitialiseLoadedVehicle();
        }


        private void InitialiseLoadedVehicle()
        {
            VehicleLoaderModule loaderModule = VehicleLoaderModule.Instance();
            // The loader entry is found by vehicle properties, then the model by the skin's model
            // name.
            VehicleLoaderEntry loaderEntry = loaderModule.GetVehicleLoaderEntry(m_vehicleChoice.VehicleProperties);
            VehicleLoaderEntry.VehicleModelEntry modelEntry = loaderEntry.GetModelEntry(m_vehicleChoice.SkinDescription.ModelName);

            m_vehicleModel = modelEntry.Model;
            m_vehicleSetup = loaderEntry.Setup;
            CreateVehicleRenderObject();

            // Initialise needs m_vehicleModel and the render object, so it runs after both; the
            // component lookups below follow it because it runs InitialiseGameplayComponents.
            this.Initialise();


            // Physics / Animations
            m_vehiclePhysics = GetGameplayComponent<GDVehiclePhysicsComponent>();
            m_animations = GetGameplayComponent<GDVehicleAnimComponent>();
            m_avatarVehicleAudioComponent = GetGameplayComponent<GDAvatarVehicleAudioComponent>();
        }

        public void CreateVehicleRenderObject()
        {
            // The prefab is placed at the world origin, then parented with worldPositionStays
            // false, so it ends up at identity under "Model Offset", which is itself at identity
            // under the "Model" child.
            m_vehicleRenderObject = GameObject.Instantiate(m_vehicleModel.Prefab);
            m_vehicleRenderObject.name = "Animation Root";
            m_vehicleRenderObject.transform.position = Vector3.zero;
            m_vehicleRenderObject.transform.rotation = Quaternion.identity;

            m_vehicleRenderOffsetObject = new GameObject("Model Offset");
            m_vehicleRenderObject.transform.SetParent(m_vehicleRenderOffsetObject.transform, false);
            GameObject modelEmpty = this.transform.Find("Model").gameObject;
            m_vehicleRenderOffsetObject.transform.SetParent(modelEmpty.transform, false);
        }

        // Calculates total scale due to configuration and owner rules
        private void CalculateAndSetPositionAndScale()
        {
            // Example: UIVehicleScale 0.5 on a spawn point with x scale 2 gives 1.0. Without a
            // "Cube" child, only this field is set and the object is not moved or rescaled.
            m_totalVehicleScale = VehicleModel.UIVehicleScale * m_spawnPointTransform.localScale.x;
            Transform targetCubeTransform = m_spawnPointTransform.FindChild("Cube");

            if (targetCubeTransform == null)
            {
                return;
            }

            // Spawn frame without scale, so points taken into it are in world units relative to
            // the spawn point.
            GenericTransform genericXFormAtSpawn = new GenericTransform(m_spawnPointTransform.position,
                                                                        m_spawnPointTransform.rotation,
                                                                        Vector3.one);

            // Lowest and front-most extents of the vehicle, scaled to match the scale about to be
            // applied.
            float baseMinY = m_bounds.min.y * m_totalVehicleScale;
            float baseMaxZ = m_bounds.max.z * m_totalVehicleScale;

            // When the model names a front-align node that has a mesh, that node's front edge
            // replaces the whole vehicle's front for the Z alignment; its bounds are measured in
            // the spawn frame, not this object's frame.
            ModelNode nodeToFrontAlign = this.GetModelNode(m_vehicleModel.NodeToFrontAlign);

            if (nodeToFrontAlign != null)
            {
                MeshFilter meshFilter = nodeToFrontAlign.GetComponent<MeshFilter>();

                if (meshFilter != null)
                {
                    Bounds frontAlignBounds = new Bounds(Vector3.zero, Vector3.zero);
                    Bounds eachMeshBound = meshFilter.sharedMesh.bounds;

                    Vector3 worldMin = meshFilter.transform.TransformPoint(eachMeshBound.min);
                    Vector3 worldMax = meshFilter.transform.TransformPoint(eachMeshBound.max);
                    Vector3 localMin = genericXFormAtSpawn.InverseTransformPoint(worldMin);
                    Vector3 localMax = genericXFormAtSpawn.InverseTransformPoint(worldMax);

                    frontAlignBounds.Encapsulate(localMin);
                    frontAlignBounds.Encapsulate(localMax);

                    baseMaxZ = frontAlignBounds.max.z * m_totalVehicleScale;
                }
            }

            // Half a unit down and forward in the cube's local space; for a unit cube this is the
            // middle of its bottom front edge.
            Vector3 adjustedSpawnPointWorld = targetCubeTransform.TransformPoint(0.5f * (Vector3.down + Vector3.forward));
            Vector3 adjustedSpawnPoint = genericXFormAtSpawn.InverseTransformPoint(adjustedSpawnPointWorld);
            // Example: with that point at y 0, z 2 in spawn space, baseMinY -0.3 and baseMaxZ 1.5,
            // the offsets are 0.3 and 0.5, so the vehicle bottom rests on the cube's floor and its
            // front meets the cube's front edge.
            float offsetY = (adjustedSpawnPoint.y - baseMinY);
            float offsetZ = (adjustedSpawnPoint.z - baseMaxZ);

            GenericTransform targetTransform = m_initialPosition;

            // Offsets move along the initial pose's up and forward axes, and the scale becomes
            // uniform; Context goes through a local because the call takes it by ref.
            targetTransform.Position = m_initialPosition.TransformPoint(Vector3.up * offsetY + Vector3.forward * offsetZ);
            targetTransform.Scale = m_totalVehicleScale * Vector3.one;

            GDContext context = m_context;
            this.ResetToTransform(targetTransform, ref context);
        }


        /// <summary>
        /// Verlet wheels fill the first entries and static hubs the rest, all starting as attached.
        /// </summary>
        private void InitialiseWheelAttachment()
        {
            ModelNodeVerletWheel[] verletWheels = this.GetComponentsInChildren<ModelNodeVerletWheel>();
            ModelNodeStaticHub[] staticHubs = this.GetComponentsInChildren<ModelNodeStaticHub>();

            int numVerletWheels = verletWheels.Length;
            int totalWheels = numVerletWheels + staticHubs.Length;

            m_wheelLockEntries = new WheelLockEntry[totalWheels];
            Quaternion inverseRotation = Quaternion.Inverse(this.CachedRotation);

            for (int i = 0; i < totalWheels; ++i)
            {
                WheelLockEntry newEntry = new WheelLockEntry();
                newEntry.IsAttached = true;

                ModelNode newNode;

                if (i < numVerletWheels)
                {
                    newNode = verletWheels[i];
                }
                else
                {
                    newNode = staticHubs[i - numVerletWheels];
                }

                newEntry.Wheel = newNode;
                newEntry.WheelAttachedParent = newEntry.Wheel.Transform.parent;

                MeshFilter meshFilter = newEntry.Wheel.GetComponent<MeshFilter>();
                // Each wheel node needs a MeshFilter with a shared mesh for this radius.
                newEntry.WheelRadius = meshFilter.sharedMesh.bounds.extents.y;

                // The position is taken through the inverse transform and the rotation is
                // premultiplied by the inverse of this object's rotation, so setting them as local
                // values under this transform reproduces the wheel's current world pose.
                Vector3 newWheelLocalPosition = this.CachedInverseTransformPoint(newEntry.Wheel.Transform.position);
                Quaternion newWheelConjugateRotation = inverseRotation * newEntry.Wheel.Transform.rotation;
                newEntry.DetachedBaseTransform = new GenericTransform(newWheelLocalPosition, newWheelConjugateRotation, Vector3.one);

                m_wheelLockEntries[i] = newEntry;
            }
        }


        public void AttachWheels()
        {
            // Zeroed first so UpdateVibratingWheels stops moving the wheels.
            m_wheelVibrationAmount = 0.0f;

            for (int i = 0, count = m_wheelLockEntries.Length; i < count; ++i)
            {
                // WheelLockEntry is a struct, so each modified copy has to be written back into
                // the array.
                WheelLockEntry wheelEntry = m_wheelLockEntries[i];

                if (!wheelEntry.IsAttached)
                {
                    // Back under the original parent with worldPositionStays false, after which
                    // the node resets its own transform.
                    wheelEntry.Wheel.Transform.SetParent(wheelEntry.WheelAttachedParent, false);
                    wheelEntry.Wheel.ResetTransform();
                    wheelEntry.IsAttached = true;
                    m_wheelLockEntries[i] = wheelEntry;
                }
            }
        }


        public void DetachWheels(float wheelVibrationAmount)
        {
            m_wheelVibrationAmount = wheelVibrationAmount;

            for (int i = 0, count = m_wheelLockEntries.Length; i < count; ++i)
            {
                WheelLockEntry wheelEntry = m_wheelLockEntries[i];

                if (wheelEntry.IsAttached)
                {
                    // Moved directly under the vehicle root so it stops following the Model
                    // hierarchy, then given the stored local pose.
                    wheelEntry.Wheel.Transform.SetParent(this.Transform, false);
                    wheelEntry.DetachedBaseTransform.CopyToLocal(wheelEntry.Wheel.Transform);
                    wheelEntry.IsAttached = false;
                    m_wheelLockEntries[i] = wheelEntry;
                }
            }
        }


        public void UpdateVibratingWheels()
        {
            if (m_wheelVibrationAmount > 0.0f)
            {
                Quaternion modelRotation = m_modelTransform.localRotation;
                // LerpUnclamped with t = -amount extrapolates past identity, away from the model's
                // tilt: amount 0.5 gives roughly half the opposite tilt, and amount 1 roughly the
                // full opposite for small angles.
                modelRotation = Quaternion.LerpUnclamped(Quaternion.identity, modelRotation, -m_wheelVibrationAmount);

                for (int i = 0, count = m_wheelLockEntries.Length; i < count; ++i)
                {
                    WheelLockEntry wheelEntry = m_wheelLockEntries[i];

                    if (!wheelEntry.IsAttached)
                    {
                        // Rotates the point one radius below the centre and shifts the centre by
                        // minus that point's movement, so the wheel pivots about its bottom; with
                        // radius 0.4, a tilt that moves that point by 0.05 moves the centre 0.05
                        // the other way.
                        Vector3 localBottomPosition = Vector3.down * wheelEntry.WheelRadius;
                        Vector3 localBottomDelta = modelRotation * localBottomPosition - localBottomPosition;
                        wheelEntry.Wheel.Transform.localPosition = wheelEntry.DetachedBaseTransform.Position - localBottomDelta;
                        wheelEntry.Wheel.Transform.localRotation = modelRotation;
                    }
                }
            }
        }
    }
}
