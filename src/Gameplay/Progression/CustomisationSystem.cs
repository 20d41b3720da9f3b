/*
 * Answers which DLC content is owned or offered for purchase, and selects a persona's cosmetic
 * unlocks per vehicle, either as defaults or as an explicit choice. DLC state is held as two
 * bitmasks indexed by content ID. OnDLCChanged rebuilds them; it is subscribed once game assets
 * load, a hook set up in Initialise, and unsubscribed in OnDestroy. Default selection walks the
 * progression unlock tree, keyed by vehicle (or sAll for items that fit any vehicle), then reward
 * type, then rarity, and takes the first Common leaf flagged as unlocked by default. The
 * constructor makes the newest object the one that Instance returns.
 */
using Engine;
using Engine.DataAccessSystem;
using Player;
using System;
using Progression.Shared;

namespace Gameplay.Progression
{
    public class CustomisationSystem : GameModule
    {
        /// <summary>
        /// Bit i is set when content ID i is owned; both masks stay zero until the first DLC change
        /// is handled.
        /// </summary>
        private int m_dlcOwnedFlag = 0;
        private int m_dlcAvailableForPurchase = 0;
        private static CustomisationSystem s_instance;


        public CustomisationSystem()
        {
            s_instance = this;
        }

        public bool IsDLCOwned(DLCModule.ContentID id)
        {
            // DLCPack_Max is also the number of content IDs and the bound OnDLCChanged loops to,
            // so it has no bit and is answered true.
            if (id == DLCModule.ContentID.DLCPack_Max)
            {
                return true;
            }
            // For ID 3 the test mask is 1 << 3 = 8.
            return ((m_dlcOwnedFlag & (1 << (int)id)) != 0);
        }

        public bool IsDLCAvailableForPurchase(DLCModule.ContentID id)
        {
            if (id == DLCModule.ContentID.DLCPack_Max)
            {
                return true;
            }
            return ((m_dlcAvailableForPurchase & (1 << (int)id)) != 0);
        }

        public static CustomisationSystem Instance()
        {
            // When no instance exists, the new object's constructor stores itself in s_instance,
            // so later calls return it.
            return (s_instance != null) ? s_instance : new CustomisationSystem();
        }

        public void OnDestroy()
        {
            s_instance = null;

            // The unsubscribe is skipped when no DLCModule instance exists.
            if (DLCModule.Instance != null)
            {
                DLCModule.Instance.DLCChanged -= OnDLCChanged;
            }
        }

        public override void Initialise()
        {
            // The DLC subscription is deferred to OnGameAssetsLoaded, which runs once assets have
            // loaded.
            GameAssetSystem.OnGameAssetsLoaded += OnGameAssetsLoaded;
            Engine.Console.RegisterConsoleCommandHandler("cs_select", cmdSelectCustomisation);
        }

        void OnGameAssetsLoaded()
        {
            if (DLCModule.Instance != null)
            {
                DLCModule.Instance.DLCChanged += OnDLCChanged;
            }
        }

        /// <summary>
        /// Sets the default unlock for one customisation slot of a vehicle. A vehicle-specific
        /// default is preferred, then one from the sAll branch, and an assert fires when neither
        /// branch has a Common default. Each tree level is checked with ContainsKey, so an absent
        /// branch just falls through.
        /// </summary>
        public void SelectDefault(DataAccessManager dataManager, EVehicleCustomisationType type, VehicleProperties vehicleReference)
        {
            var daoPlayerCustomisations = dataManager.GetDAO<DAOPlayerCustomisation>();
            VehicleChoice vehicleCustomisation = daoPlayerCustomisations.GetVehicleCustomisation(vehicleReference, null);

            ProgressionSystem ps = ProgressionSystem.Instance();
            global::Progression.UnlockDescriptionTreeHelper.TreeNode unlockDescriptionsTree = ps.UnlockDescriptionsTree;

            Nullable<ERewardType> rewardType = GetRewardTypeFromVehicleCustomisationType(type);
            // Slots with no reward mapping are left unchanged.
            if (!rewardType.HasValue)
            {
                return;
            }

            bool set = false;

            if (unlockDescriptionsTree.m_children.ContainsKey(vehicleReference))
            {
                var vehiclesChildren = unlockDescriptionsTree.m_children[vehicleReference];
                if (vehiclesChildren.m_children.ContainsKey(rewardType.Value))
                {
                    var rewardChildren = vehiclesChildren.m_children[rewardType.Value];
                    if (rewardChildren.m_children.ContainsKey(ERarityType.Common))
                    {
                        var rarityChildren = rewardChildren.m_children[ERarityType.Common];
                        // Takes the first default-flagged leaf in m_children's enumeration order;
                        // later defaults for the same slot are ignored.
                        foreach (var rewardItemData in rarityChildren.m_children)
                        {
                            var rewardLeaf = rewardItemData.Value as global::Progression.UnlockDescriptionTreeHelper.Leaf;
                            var unlockDescription = rewardLeaf.m_description;
                            if (unlockDescription.m_unlockedByDefault)
                            {
                                // The slot is addressed by the enum value, so m_selectedUnlocks is
                                // indexed in EVehicleCustomisationType order.
                                vehicleCustomisation.m_selectedUnlocks[(int)type] = unlockDescription.name;
                                set = true;
                                break;
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                }
            }

            if (!set)
            {
                // see if there are any unlocks available for any vehicle
                if (unlockDescriptionsTree.m_children.ContainsKey(global::Progression.UnlockDescriptionTreeHelper.sAll))
                {
                    var vehiclesChildren = unlockDescriptionsTree.m_children[global::Progression.UnlockDescriptionTreeHelper.sAll];
                    if (vehiclesChildren.m_children.ContainsKey(rewardType.Value))
                    {
                        var rewardChildren = vehiclesChildren.m_children[rewardType.Value];
                        if (rewardChildren.m_children.ContainsKey(ERarityType.Common))
                        {
                            var rarityChildren = rewardChildren.m_children[ERarityType.Common];
                            foreach (var rewardItemData in rarityChildren.m_children)
                            {
                                var rewardLeaf = rewardItemData.Value as global::Progression.UnlockDescriptionTreeHelper.Leaf;
                                var unlockDescription = rewardLeaf.m_description;
                                if (unlockDescription.m_unlockedByDefault)
                                {
                                    vehicleCustomisation.m_selectedUnlocks[(int)type] = unlockDescription.name;
                                    set = true;
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }
                    }
                }
            }

            if (!set)
            {
                // Reached only when neither the vehicle branch nor the sAll branch had a default
                // for this slot; the slot keeps whatever it held before.
                DebugLog.Assert(false, "This should never happen");
            }
        }

        public void SelectDefault(Persona persona, VehicleProperties vehicleReference)
        {
            SelectDefault(persona.DataManager, vehicleReference);
        }

        public void SelectDefaultTitle(Persona persona)
        {
            SelectDefaultTitle(persona.DataManager);
        }

        public void SelectDefaultTitle(DataAccessManager dataManager)
        {
            var daoPlayerCustomisations = dataManager.GetDAO<DAOPlayerCustomisation>();
            // GetDefaultTitle can return null, which is then stored as the selected title.
            daoPlayerCustomisations.SelectedTitleUnlockId = GetDefaultTitle(dataManager);
        }

        public string GetDefaultTitle(DataAccessManager dataManager)
        {
            ProgressionSystem ps = ProgressionSystem.Instance();
            global::Progression.UnlockDescriptionTreeHelper.TreeNode unlockDescriptionsTree = ps.UnlockDescriptionsTree;

            // Unlike SelectDefault, these lookups are not guarded with ContainsKey, so the tree
            // must have sAll, PlayerTitle and Common nodes.
            var playerTitleChildren = unlockDescriptionsTree.m_children[global::Progression.UnlockDescriptionTreeHelper.sAll].m_children[ERewardType.PlayerTitle];
            var rarityChildren = playerTitleChildren.m_children[ERarityType.Common];
            foreach (var playerTitle in rarityChildren.m_children)
            {
                var playerTitleDescription = playerTitle.Value as global::Progression.UnlockDescriptionTreeHelper.Leaf;
                var unlockDescription = playerTitleDescription.m_description;
                if (unlockDescription.m_unlockedByDefault)
                {
                    return unlockDescription.name;
                }
            }

            // Null when no Common title is flagged unlocked by default.
            return null;
        }

        public void SelectDefault(DataAccessManager dataManager, VehicleProperties vehicleReference)
        {
            // Each index from 0 to count minus 1 is cast to the enum, which covers every slot when
            // the enum's values run from zero without gaps.
            int count = EnumUtils.Count<EVehicleCustomisationType>();
            for (int index = 0; index < count; index++)
            {
                SelectDefault(dataManager, (EVehicleCustomisationType)index, vehicleReference);
            }
        }

        /// <summary>
        /// Stores an owned unlock as the persona's selection and reports whether it was accepted;
        /// an unowned unlock is refused with false before anything is written.
        /// </summary>
        public bool SelectCustomisation(Persona persona, global::Progression.UnlockDescription unlockDescription, VehicleProperties vehicleReference)
        {
            DAOPlayerUnlocks daoPlayerUnlocks = persona.GetDAO<DAOPlayerUnlocks>();
            DAOPlayerCustomisation daoPlayerCustomisation = persona.GetDAO<DAOPlayerCustomisation>();
            if (!daoPlayerUnlocks.HasUnlock(unlockDescription))
            {
                return false;
            }

            if (vehicleReference != null)
            {
                // this is a vehicle related customisation (outcomes)
                EVehicleCustomisationType? vehicleCustomisation = GetVehicleCustomisationTypeFromRewardType(unlockDescription.GetUnlockType());
                if (vehicleCustomisation.HasValue)
                {
                    // A null m_vehicleReference marks an item usable with any vehicle; an item
                    // tied to another vehicle is refused.
                    if (unlockDescription.m_vehicleReference == null || unlockDescription.m_vehicleReference == vehicleReference)
                    {
                        // this only makes sense for generic peronalisation items or those that relate to this vehicle
                        VehicleChoice vehicleChoice = daoPlayerCustomisation.GetVehicleCustomisation(vehicleReference, daoPlayerUnlocks);
                        vehicleChoice.m_selectedUnlocks[(int)vehicleCustomisation.Value] = unlockDescription.name;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // this is not a vehicle related customisation
                if (unlockDescription.GetUnlockType() == ERewardType.PlayerTitle)
                {
                    daoPlayerCustomisation.SelectedTitleUnlockId = unlockDescription.name;
                }
            }

            return true;
        }

        public void OnDLCChanged()
        {
            // Both masks are cleared first so content that is no longer owned or offered loses its
            // bit.
            m_dlcOwnedFlag = 0;
            m_dlcAvailableForPurchase = 0;
            int dlcEntries = (int)DLCModule.ContentID.DLCPack_Max;
            for ( int i = 0; i < dlcEntries; ++i )
            {
                bool owned;
                bool availableForPurchase;
                // Each ID is queried on its own, and its two out flags set the matching bit in
                // each mask.
                DLCModule.Instance.IsDLCAvailable( (DLCModule.ContentID)i, out owned, out availableForPurchase );
                if (owned)
                {
                    // set flags
                    m_dlcOwnedFlag |= (1 << i);
                }
                if (availableForPurchase)
                {
                    m_dlcAvailableForPurchase |= (1 << i);
                }
            }
        }

        public static Nullable<ERewardType> GetRewardTypeFromVehicleCustomisationType(EVehicleCustomisationType vehicleCustomisationType)
        {
            // Element i is the reward for the slot whose value is i, so the entry order must line
            // up with EVehicleCustomisationType's values; a value past the last entry throws
            // IndexOutOfRangeException.
            Nullable<ERewardType>[] vehicleCustomisationToRewardMap = new Nullable<ERewardType>[]
            {
                ERewardType.Emote,               //  EVehicleCustomisationType.Emote
                ERewardType.KillMarker,          //  EVehicleCustomisationType.KillMarker
                ERewardType.VehicleSkin,         //  EVehicleCustomisationType.VehicleSkin,
                ERewardType.KillScreenGraphic,   //  EVehicleCustomisationType.KillScreenGraphic,
            };

            return vehicleCustomisationToRewardMap[(int)vehicleCustomisationType];
        }

        public static Nullable<EVehicleCustomisationType> GetVehicleCustomisationTypeFromRewardType(ERewardType rewardType)
        {
            // Indexed by ERewardType value; null marks reward types that fill no vehicle slot, and
            // SelectCustomisation refuses a vehicle selection for those types.
            Nullable<EVehicleCustomisationType>[] rewardToVehicleCustomisationMap = new Nullable<EVehicleCustomisationType>[]
            {
                EVehicleCustomisationType.Emote,                //  ERewardType.Emote,
                EVehicleCustomisationType.KillMarker,           //  ERewardType.KillMarker,
                null,                                           //  ERewardType.PlayerInstrumentBinding,
                EVehicleCustomisationType.VehicleSkin,          //  ERewardType.VehicleSkin,
                EVehicleCustomisationType.KillScreenGraphic,    //  ERewardType.KillScreenGraphic,
                null,                                           //  ERewardType.PlayerTitle,
            };

            return rewardToVehicleCustomisationMap[(int)rewardType];
        }

        /// <summary>
        /// Console handler for cs_select: args[0] names a vehicle and the optional args[1] an
        /// unlock ID, applied to the local lead persona. Without an unlock ID, every slot of that
        /// vehicle gets its default.
        /// </summary>
        public string cmdSelectCustomisation(string[] args)
        {
            if (args.Length < 1 || string.IsNullOrEmpty(args[0]))
            {
                return "Invalid parameters (VehicleReference name)";
            }
            VehicleLoaderModule vehicleLoader = VehicleLoaderModule.Instance();
            VehicleProperties vehicleReference = vehicleLoader.GetVehicleProperties(args[0]);
            if (vehicleReference == null)
            {
                return "Invalid parameters (VehicleReference name)";
            }

            PersonaManager persona_mgr = PersonaManager.Instance();
            Persona persona = persona_mgr.LocalLeadPersona;

            if (args.Length < 2 || string.IsNullOrEmpty(args[1]))
            {
                // selecting all defaults for selected vehicle
                this.SelectDefault(persona, vehicleReference);
                return "OK";
            }

            global::Progression.UnlockDescription unlockDescription = ProgressionSystem.Instance().GetUnlockDescriptionFromId(args[1]);
            if (unlockDescription == null)
            {
                return "Invalid parameters (VehicleReference name)";
            }

            // The result is not checked, so a refused selection still reports OK.
            this.SelectCustomisation(persona, unlockDescription, vehicleReference);

            return "OK";
        }
    }
}
