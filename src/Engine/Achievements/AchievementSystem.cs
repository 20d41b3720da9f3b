/*
 * Loads achievement descriptions from the game asset system, indexes them by name, by reference
 * and by load order, and turns gameplay events into per-persona progress. Gameplay code calls
 * Trigger with a monitor kind and parameters. Trigger picks one increment and hands it to
 * IncrementProgress, either for a single named bespoke achievement or for every description whose
 * condition watches that monitor. IncrementProgress folds the increment into the persona's stored
 * AchievementProgress by counter type, sets the pending flags, grants any unlock reward and marks
 * the persona's achievement data out of sync. Update then writes that data for the platform.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Player;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Engine.Achievements
{
    /// <summary>
    /// Groups a monitor kind with the persona it concerns and one integer parameter.
    /// </summary>
    public class AchievementMonitorContext
    {
        public AchievementMonitor m_monitor;

        public Persona m_persona;

        public int m_parameter;
    }

    /// <summary>
    /// Groups a monitor kind and a persona with a progress value held as an unsigned 64-bit number.
    /// </summary>
    public class AchievementMonitorSuccess
    {
        public AchievementMonitor m_monitor;

        public Persona m_persona;

        // The visible progress.
        public ulong m_progress;
    }

    /// <summary>
    /// Authored achievement asset, flagged to load at startup, that AchievementSystem indexes once
    /// assets are loaded. It holds the approval flag, the reference used for reference lookups, the
    /// condition whose monitor Trigger matches, the objective that sets target and counter type,
    /// and an unlock reward. Index is assigned at load time, and Title is not serialized and is set
    /// at runtime.
    /// </summary>
    [DebugLogOptions(0x00BB88BB, typeof(AchievementDescription), ShowLog=DebugEntryManager.ShowLogMode.ForceOff, ShowTimeStamp=false, ShowHierarchyIndicator =false, ShowPropertyLayout=true)]
    [GameAsset(GameAssetType.Achievements,
        Category = "Achievements",
        PrefixWithType = true,
        RemovePrefix = "AchievementDescription",
        LoadAtStartup = true)]
    [Serializable]
    public class AchievementDescription : ScriptableObject, ISerializationCallbackReceiver
    {
        /// <summary>
        /// These are the bits ComputeValidity clears. All sets every bit of the low byte, so a
        /// description is fully valid only while Validity still equals All.
        /// </summary>
        [Flags]
        public enum ValidityFlags
        {
            Approved = 1 << 0, // This is already exported
            ErrorFree = 1 << 1, // The data test are able to find the relevant information

            All = 0xFF,
            None = 0,
        }
        /// <summary>
        /// This is the source of the Approved bit: when false, ComputeValidity clears Approved.
        /// </summary>
        [SerializeField]
        private bool m_valid =false; // This has to be approved by the validation file 

        /// <summary>
        /// This is the key for GetAchievementFromReference. Null or empty clears ErrorFree in
        /// ComputeValidity.
        /// </summary>
        [SerializeField]
        private string m_achievementReference = null; // Reference in the cms

        // separate this from the name.
        private string m_title = null; // Title of the achievement 

        [SerializeField]
        private AchievementCondition m_achievementCondition = new AchievementCondition() ; // The condition to acheive the achievement 

        [SerializeField]
        private AchievementObjective m_achievementObjective = new AchievementObjective() ; // The progress info

        [SerializeField]
        private AssetReference m_unlockReward = new AssetReference(); // The reward to recieve for achieving this 

        /// <summary>
        /// Stays -1 until OnGameAssetsLoaded sets it to the description's position in load order.
        /// </summary>
        private int m_index = -1;

        /// <summary>
        /// Starts as All and stays All until ComputeValidity runs, so a description not yet checked
        /// reports every flag set.
        /// </summary>
        protected ValidityFlags m_validityFlags = ValidityFlags.All;

        public bool Valid
        {
            get
            {
                return m_valid;
            }
        }

        public string AchievementReference
        {
            get { return m_achievementReference; }
        }

        public AchievementCondition AchievementCondition
        {
            get { return m_achievementCondition; }
        }

        public AchievementObjective AchievementObjective
        {
            get { return m_achievementObjective; }
        }

        /// <summary>
        /// Resolved on each read by asking ProgressionSystem for the unlock whose id is the stored
        /// reference name. Callers in this file check the result for null, so a description may
        /// carry no reward.
        /// </summary>
        public Progression.UnlockDescription UnlockReward
        {
            get { return Gameplay.Progression.ProgressionSystem.Instance().GetUnlockDescriptionFromId(m_unlockReward.ReferenceName); }
        }

        public string Title
        {
            get { return m_title; }
            set { m_title = value; }
        }
        
        public int Index
        {
            get { return m_index; }
            set { m_index = value; }
        }

        /// <summary>
        /// Backed by the Unity object name, which is the key for the by-name lookup and the name
        /// AchievementProgress records store.
        /// </summary>
        public string AchievementName
        {
            get{ return this.name; }
            set { this.name=value; }
        }

        public ValidityFlags Validity
        {
            get { return m_validityFlags; }
        }

        /// <summary>
        /// Rebuilds the flags from scratch. Starting at All, a false m_valid clears Approved, and
        /// an empty reference or a zero objective clears ErrorFree. Example: an approved
        /// description with a reference and objective 0 ends as All without ErrorFree.
        /// </summary>
        public void ComputeValidity()
        {
            m_validityFlags = ValidityFlags.All;

            if (!m_valid)
            {
                m_validityFlags &= ~ValidityFlags.Approved;
            }

            if (string.IsNullOrEmpty(m_achievementReference))
            {
                m_validityFlags &= ~ValidityFlags.ErrorFree;
            }

            if (m_achievementObjective.m_objective == 0)
            {
                m_validityFlags &= ~ValidityFlags.ErrorFree;
            }
        }

        #region Serialization
        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
        }
        #endregion

    }

    /// <summary>
    /// Holds per-persona, per-achievement state: a raw progress word whose meaning depends on the
    /// objective's counter type, an achieved flag, and three pending flags. It keeps only the
    /// achievement name and resolves the description through AchievementSystem on every access, so
    /// the system's lookups must already be filled.
    /// </summary>
    [Serializable]
    public class AchievementProgress
    {
        /// <summary>
        /// Starts at zero progress and not achieved. Only the name is kept, not the description
        /// itself.
        /// </summary>
        public AchievementProgress(AchievementDescription achievement)
        {
            m_progress = 0;
            m_achievementName = achievement.AchievementName;
        }

        public ulong Progress { get { return m_progress; } set { m_progress = value; } }
        /// <summary>
        /// Once this is true, IncrementProgress ignores every further increment for this record.
        /// </summary>
        public bool IsAchieved { get { return m_isAchieved; } set { m_isAchieved = value; } }

        /// <summary>
        /// Copies the name, the achieved state and all three pending flags unconditionally.
        /// Progress is copied only when onlyIfBetter is false or the other record's percentage is
        /// strictly higher. Example: with onlyIfBetter true, this record at 0.5 and the other at
        /// 0.4, progress stays, but IsAchieved still takes the other's value.
        /// </summary>
        public void FillFrom(AchievementProgress otherProgress, bool onlyIfBetter)
        {
            m_achievementName = otherProgress.Achievement.AchievementName;
            m_isAchieved = otherProgress.IsAchieved;
            if (!onlyIfBetter || otherProgress.PercentageProgress > PercentageProgress)
            {
                m_progress = otherProgress.Progress;
            }
            m_needsCompletion = otherProgress.NeedsCompletion;
            m_needsNotification = otherProgress.NeedsNotification;
            m_needsPush = otherProgress.NeedsPush;
        }

        /// <summary>
        /// Set by IncrementProgress whenever the stored progress changes, and copied across by
        /// FillFrom.
        /// </summary>
        public bool NeedsPush
        {
            get { return m_needsPush; }
            set { m_needsPush = value; }
        }

        /// <summary>
        /// Set by IncrementProgress when the display value crosses a multiple of the objective's
        /// notification step.
        /// </summary>
        public bool NeedsNotification
        {
            get { return m_needsNotification; }
            set { m_needsNotification = value; }
        }

        /// <summary>
        /// Set together with IsAchieved when the percentage reaches 1.
        /// </summary>
        public bool NeedsCompletion
        {
            get { return m_needsCompletion; }
            set { m_needsCompletion = value; }
        }

        /// <summary>
        /// Returns the progress that applying increment would give, without storing it. For
        /// increment it adds (3 + 2 = 5). For bitfieldCount it ORs bits in (0b0101 | 0b0010 =
        /// 0b0111). For max it keeps the larger (max(7, 4) = 7). Any other type returns the current
        /// value, which IncrementProgress then treats as no change.
        /// </summary>
        public ulong ComputePotentialNewProgress(ulong increment)
        {
            ulong progress = m_progress;
            switch (Achievement.AchievementObjective.m_counterIncrementType)
            {
                case AchievementCounterIncrementType.increment:
                    progress += increment;
                    break;
                case AchievementCounterIncrementType.bitfieldCount:
                    progress |= increment;
                    break;
                case AchievementCounterIncrementType.max:
                    progress = Math.Max(progress, increment);
                    break;
                default:
                    break;
            }

            return progress;
        }

        [SerializeField]
        private string m_achievementName;
        [SerializeField]
        private ulong m_progress;
        [SerializeField]
        private bool m_isAchieved;

        /// <summary>
        /// These three flags are not marked for serialization, unlike the three fields above.
        /// </summary>
        private bool m_needsPush;
        private bool m_needsNotification;
        private bool m_needsCompletion;

        /// <summary>
        /// Looked up by name through the AchievementSystem singleton on every read. It gives null
        /// when the name is unknown.
        /// </summary>
        public AchievementDescription Achievement
        {
            get { return AchievementSystem.Instance().GetAchievementFromName(m_achievementName); }
        }

        /// <summary>
        /// Counts set bits in a 64-bit word with the standard parallel sum. Pairs, then nibbles,
        /// then bytes are summed in place, and the multiply gathers all byte counts into the top
        /// byte, which the shift by 56 brings down. Example: 0b1011 gives 3.
        /// </summary>
        private int NumberOfSetBits(ulong i)
        {
            i = i - ((i >> 1) & 0x5555555555555555ul);
            i = (i & 0x3333333333333333ul) + ((i >> 2) & 0x3333333333333333ul);
            return (int)((((i + (i >> 4)) & 0xF0F0F0F0F0F0F0Ful) * 0x101010101010101ul) >> 56);
        }

        /// <summary>
        /// This is the display value of progress. Increment and max counters give the raw value,
        /// bitfield counters give the number of set bits (0b1011 gives 3), and any other type gives
        /// 0.
        /// </summary>
        public uint CurrentProgressAsInt
        {
            get
            {
                uint result = 0;
                switch (Achievement.AchievementObjective.m_counterIncrementType)
                {
                    case AchievementCounterIncrementType.increment:
                        result = (uint)m_progress;
                        break;
                    case AchievementCounterIncrementType.bitfieldCount:
                        result = (uint)NumberOfSetBits(m_progress);
                        break;
                    case AchievementCounterIncrementType.max:
                        result = (uint)m_progress;
                        break;
                    default:
                        break;
                }

                return result;
            }
        }

        /// <summary>
        /// Returns the objective's m_objective as uint for every counter type. A bitfield objective
        /// is therefore a count of bits to set, not a mask to match.
        /// </summary>
        public uint MaxProgressAsInt
        {
            get
            {
                uint result = 0;
                AchievementDescription achievement = Achievement;
                AchievementObjective objective = achievement.AchievementObjective;
                AchievementCounterIncrementType counterType = objective.m_counterIncrementType;
                // This is currently the same for increment and bitfield counters.
                result = (uint)Achievement.AchievementObjective.m_objective;

                return result;
            }
        }

        /// <summary>
        /// Divides CurrentProgressAsInt by MaxProgressAsInt and clamps the result to 0..1.
        /// IncrementProgress treats 1 as complete. Example: 3 of 5 bits set gives 0.6, and 7 of 5
        /// clamps to 1.
        /// </summary>
        public float PercentageProgress
        {
            get
            {
                float progress = CurrentProgressAsInt / (float)MaxProgressAsInt;
                progress = UnityEngine.Mathf.Clamp01(progress);
                return progress;
            }
        }
    }

    /// <summary>
    /// This GameModule owns the achievement lookups and turns triggers into stored progress. A
    /// single instance is published through s_instance.
    /// </summary>
    public class AchievementSystem : GameModule
    {
        private const int DefaultDebugColor = 0x00BB88BB;
        public static int s_defaultDebugColor = DefaultDebugColor;

        private bool m_initialised = false;
        /// <summary>
        /// Set by the constructor, so the most recently constructed system is the one Instance
        /// returns. It is null again after OnGameManagerDestroy.
        /// </summary>
        private static AchievementSystem s_instance = null;

        // Map for fast solving of type / params => achievement , built from set up data in init 
        private Dictionary<string, AchievementDescription> m_achievementsHashTableByName = new Dictionary<string, AchievementDescription>();
        // Map for assigning eXAchievement with Achievementname in case they differ 
        private Dictionary<string, AchievementDescription> m_achievementsHashTableByReference = new Dictionary<string, AchievementDescription>();

        /// <summary>
        /// Holds descriptions in load order. A description's Index is its position here, Trigger
        /// scans this list, and its count is GetNumberOfAchievements. Unlike the two maps, it keeps
        /// repeated names.
        /// </summary>
        List<AchievementDescription> m_achievementsOrderedList = new List<AchievementDescription>();

        #region Init terminate methods

        public AchievementSystem()
        {
            s_instance = this;
        }

        public bool Initialised
        {
            get { return m_initialised; }
        }

        public static AchievementSystem Instance()
        {
            return s_instance;
        }

        /// <summary>
        /// True only once an instance exists and OnGameAssetsLoaded has filled the lookups.
        /// </summary>
        public static bool IsInitialised()
        {
            return (s_instance != null && s_instance.m_initialised);
        }

        public static bool IsReady()
        {
            return IsInitialised();
        }

        /// <summary>
        /// Clears the published instance, so Instance returns null and IsInitialised returns false.
        /// </summary>
        public override void OnGameManagerDestroy()
        {
            s_instance = null;
        }

        /// <summary>
        /// Subscribes to the game asset load event, which retrieves achievements
        /// and finishes initialization, and registers the debug commands
        /// </summary>
        public override void Initialise()
        {
            //Subscribe to load events so we can use achievements.
            GameAssetSystem.OnGameAssetsLoaded += OnGameAssetsLoaded;

            //Register debug commands
            Engine.Console.RegisterConsoleCommandHandler("as_progress", cmdProgress);
            // as_reset takes no arguments. as_progress expects an achievement name and an
            // increment.
            Engine.Console.RegisterConsoleCommandHandler("as_reset", cmdReset);
        }

        /// <summary>
        /// Runs when the asset system reports its assets loaded. For each description, in the order
        /// the asset system returns them, it stores the load index, links and validates any unlock
        /// reward, adds the description to both maps, and appends it to the ordered list.
        /// m_initialised is set only after every description is added, which is what opens Update
        /// and IsInitialised.
        /// </summary>
        private void OnGameAssetsLoaded()
        {
            //Now get the achievements from game asset system.
            List<ScriptableObject> achievements = GameAssetSystem.GetAssets<AchievementDescription>();
            int achievementCount = achievements.Count;
            int index = 0;
            
            // Read once before the loop and passed by reference to each reward's ComputeValidity,
            // so every reward is judged against the same time.
            DateTime serverTime = global::UI.UiServer.Instance().ServerDateTime.GetServerDateTimeOrOffline(true);
            
            for (int i = 0; i < achievementCount; ++i)
            {
                AchievementDescription achievement = achievements[i] as AchievementDescription;
                // Index follows the position in m_achievementsOrderedList, which grows by one each
                // pass.
                achievement.Index = index;

                //If the newly acquired achievement has an associated unlock, setup the unlock reference :
                Progression.UnlockDescription unlockReward = achievement.UnlockReward;
                if (unlockReward != null)
                {
                    // The reward points back to the achievement that grants it before its validity
                    // is computed.
                    unlockReward.RewardingAchievement = achievement;

                    // Compute validity and flags for this unlock description
                    unlockReward.ComputeValidity(ref serverTime);
                }

                // For a repeated name or reference, the first description loaded keeps the map
                // entry. Every description still goes into the ordered list with its own Index.
                if (!m_achievementsHashTableByName.ContainsKey(achievement.AchievementName))
                {
                    m_achievementsHashTableByName.Add(achievement.AchievementName, achievement);
                }
                if (!m_achievementsHashTableByReference.ContainsKey(achievement.AchievementReference))
                {
                    m_achievementsHashTableByReference.Add(achievement.AchievementReference, achievement);
                }

                m_achievementsOrderedList.Add(achievement);
                ++index;
            }

            m_initialised = true;
        }

        #endregion

        /// Called every frame so achievement system can do its thing.
        public override void Update()
        {
            // Sync is skipped until the lookups have been built.
            if (!m_initialised)
                return;

            // The lead's achievements go to the platform when they are out of sync there.
            Persona leadPersona = PersonaManager.Instance().LocalLeadPersona;
            if (leadPersona != null)
            {
                DAOAchievements daoAchievements = leadPersona.GetDAO<DAOAchievements>();
                // IncrementProgress marks the DAO out of sync after a change, and this check picks
                // that up on a later frame. The DAO is written for the platform first, then the
                // persona's data manager writes its platform data.
                if (!daoAchievements.IsSync(DataAccessSystem.DataAccessPropertyFlags.Platform))
                {
                    daoAchievements.Write(DataAccessSystem.DataAccessPropertyFlags.Platform);
                    leadPersona.DataManager.Write(DataAccessSystem.DataAccessPropertyFlags.Platform, false);
                }
            }
        }

        #region Interface

        /// <summary>
        /// This is the entry point for gameplay events, and only the local lead persona's events
        /// count. The switch turns the monitor and its parameters into one increment and sets
        /// needUpdate only when something should be recorded. Monitors not listed record nothing.
        /// </summary>
        public void Trigger(Persona persona, AchievementMonitor monitor, int parameterInt = 0, string parameterString = null)
        {
            Persona leadPersona = PersonaManager.Instance().LocalLeadPersona;
            if (persona != leadPersona)
            {
                return;
            }

            ulong progressIncrement = 0;
            bool needUpdate = false;
            AchievementDescription bespokeAchievement = null;

            switch (monitor)
            {
                case AchievementMonitor.LevelUp:
                case AchievementMonitor.PrestigeUp:
                case AchievementMonitor.DivisionUp:
                {
                    // The parameter is used as the increment as it stands. The counter type of
                    // each watching achievement decides whether it is added, ORed in or kept as a
                    // maximum.
                    progressIncrement = (ulong)parameterInt;
                    needUpdate = true;
                    break;
                }
                case AchievementMonitor.MatchCompletedOnlineWithVehicle:
                case AchievementMonitor.RaceWonWithoutBeingDestroyed:
                {
                    int vehicleIndex = parameterInt;
                    // Each vehicle gets its own bit for bitfield counters. Vehicle index 3 gives
                    // 0b1000, and repeating the same vehicle changes nothing once that bit is ORed
                    // in.
                    progressIncrement = 1ul << vehicleIndex;
                    needUpdate = true;
                    break;
                }
                case AchievementMonitor.CollectNonSpecial:
                {
                    var customisation = persona.GetDAO<Player.DAOPlayerUnlocks>();
                    // The count of owned player-bio unlocks becomes the increment, so it is a
                    // whole value rather than a single step.
                    progressIncrement = (ulong)(customisation.ComputeNumberOfAvailableUnlocks(Player.DAOPlayerUnlocks.CountingType.PlayerBioOwned, null));
                    needUpdate = true;

                    break;
                }
                case AchievementMonitor.CollectAllNonSpecialOnOneVehicle:
                {
                    var customisation = persona.GetDAO<Player.DAOPlayerUnlocks>();
                    Gameplay.VehicleLoaderModule vehicleSystem = Gameplay.VehicleLoaderModule.Instance();

                    // Check for all vehicles
                    if (parameterString == null)
                    {
                        // With no vehicle name, every vehicle is checked. One fully collected
                        // vehicle records a single step, and the break stops at the first such
                        // vehicle.
                        int numVehicles = vehicleSystem.GetVehicleCount();
                        for (int vehicleIndex = 0; vehicleIndex < numVehicles; ++vehicleIndex)
                        {
                            Gameplay.VehicleProperties vehicleProperties = Gameplay.VehicleLoaderModule.Instance().GetVehicleProperties(vehicleIndex);
                            var owned = customisation.ComputeNumberOfAvailableUnlocks(Player.DAOPlayerUnlocks.CountingType.VehicleSpecificOwned, vehicleProperties);
                            var total = customisation.ComputeNumberOfAvailableUnlocks(Player.DAOPlayerUnlocks.CountingType.VehicleSpecificTotal, vehicleProperties);

                            if (owned >= total)
                            {
                                progressIncrement = 1;
                                needUpdate = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A named vehicle is checked on its own. An unknown name records nothing.
                        Gameplay.VehicleProperties vehicleProperties = Gameplay.VehicleLoaderModule.Instance().GetVehicleProperties(parameterString);
                        if (vehicleProperties != null)
                        {
                            var owned = customisation.ComputeNumberOfAvailableUnlocks(Player.DAOPlayerUnlocks.CountingType.VehicleSpecificOwned, vehicleProperties);
                            var total = customisation.ComputeNumberOfAvailableUnlocks(Player.DAOPlayerUnlocks.CountingType.VehicleSpecificTotal, vehicleProperties);

                            if (owned >= total)
                            {
                                progressIncrement = 1;
                                needUpdate = true;
                            }
                        }
                    }

                    break;
                }
                case AchievementMonitor.Equip:
                {
                    bool isEquipped = false;

                    // Counts as equipped when the title, or failing that any customisation slot
                    // selected on the vehicle named by parameterString, holds an unlock whose
                    // condition type is not Default.
                    var customisation = persona.GetDAO<Player.DAOPlayerCustomisation>();
                    {
                        var title = customisation.GetTitleUnlockDescription();
                        if (title.UnlockConditionType != Progression.Shared.EUnlockConditionType.Default)
                        {
                            isEquipped = true;
                        }
                    }
                    if (!isEquipped)
                    {
                        var unlocks = persona.GetDAO<Player.DAOPlayerUnlocks>();
                        Gameplay.VehicleProperties vehicleProperties = Gameplay.VehicleLoaderModule.Instance().GetVehicleProperties(parameterString);
                        if (vehicleProperties != null)
                        {
                            var vehicleChoice = customisation.GetVehicleCustomisation(vehicleProperties, unlocks, false);
                            int numCustomisationTypes = EnumUtils.Count<Gameplay.Progression.EVehicleCustomisationType>();
                            for (int i = 0; i < numCustomisationTypes; ++i)
                            {
                                var unlock = vehicleChoice.GetSelectedUnlockDescription((Gameplay.Progression.EVehicleCustomisationType)i);
                                if (unlock.UnlockConditionType != Progression.Shared.EUnlockConditionType.Default)
                                {
                                    isEquipped = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (isEquipped)
                    {
                        progressIncrement = 1;
                        needUpdate = true;
                    }
                    break;
                }
                case AchievementMonitor.MatchCompletedInAGroup:
                case AchievementMonitor.MatchCompletedSpecial:
                case AchievementMonitor.MatchCompletedRanked:
                case AchievementMonitor.MatchCompletedOnline:
                case AchievementMonitor.TutorialCompleted:
                case AchievementMonitor.MathCompletedTerritoryWithNoOpponentPoints:
                case AchievementMonitor.EliminationWonPerfectly:
                case AchievementMonitor.PerfectBomb:
                case AchievementMonitor.Platinum:
                    {
                        progressIncrement = 1;
                        needUpdate = true;
                        break;
                    }
                // Outside tutorial lobbies each use records one step. In a tutorial nothing is
                // recorded.
                case AchievementMonitor.UseUltimate:
                    {
                        // don't forward tutorial achievements
                        if (LevelLoadingContext.Instance().LobbyType != Gameplay.ELobbyType.Tutorial)
                        {
                            progressIncrement = 1;
                            needUpdate = true;
                        }
                        break;
                    }
                case AchievementMonitor.Bespoke:
                {
                    // don't forward tutorial achievements
                    if (LevelLoadingContext.Instance().LobbyType != Gameplay.ELobbyType.Tutorial)
                    {
                        progressIncrement = 1;
                        needUpdate = true;
                        // parameterString names the single achievement to advance. If the name is
                        // unknown the lookup gives null, and the code below falls back to
                        // advancing every achievement whose condition watches Bespoke.
                        bespokeAchievement = GetAchievementFromName(parameterString);
                    }
                    break;
                }
                default:
                    break;
            }
            if (needUpdate)
            {
                if (bespokeAchievement)
                {
                    IncrementProgress(persona, bespokeAchievement, progressIncrement);
                }
                else
                {
                    // Every description whose condition watches this monitor receives the same
                    // increment, in load order.
                    int numAchievements = m_achievementsOrderedList.Count;
                    for (int i = 0; i < numAchievements; ++i)
                    {
                        AchievementDescription achievement = m_achievementsOrderedList[i];
                        if (achievement.AchievementCondition.m_monitor == monitor)
                        {
                            IncrementProgress(persona, achievement, progressIncrement);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fires the Platinum monitor once the persona has achieved at least one fewer than the
        /// number of loaded descriptions; for example, 40 loaded and 39 achieved triggers it.
        /// IncrementProgress calls this after every completion. If completing a Platinum-watching
        /// achievement calls it again, the repeat stops at the IsAchieved check.
        /// </summary>
        public void TestPlatinum(Persona persona)
        {
            var daoAchievements = persona.GetDAO<DAOAchievements>();
            var numberOfAchievedAchievements = daoAchievements.ComputeNumberOfAchievedAchievements();

            var numberOfUnlackAvailableAchievements = GetNumberOfAchievements() - 1;

            if (numberOfUnlackAvailableAchievements <= numberOfAchievedAchievements )
            {
                Trigger(persona, AchievementMonitor.Platinum);
            }
        }

        /// <summary>
        /// Applies one increment to a persona's record, leaving achieved records untouched. When
        /// the combined value differs from the stored one, it is stored, NeedsPush is set, and
        /// NeedsNotification is set if the display value crosses a multiple of the objective's
        /// notification step.
        /// </summary>
        public void IncrementProgress(Persona persona, AchievementDescription achievement, ulong progressIncrement)
        {
            var daoAchievements = persona.GetDAO<DAOAchievements>();
            AchievementProgress progress = daoAchievements.GetAchievementProgress(achievement);
            // Don't need to do anything else if we've already achieved it
            if (progress.IsAchieved)
                return;

            // The raw word is compared here. A bitfield increment whose bits are already set gives
            // the same word and counts as no change.
            ulong originalProgress = progress.Progress;
            ulong newProgress = progress.ComputePotentialNewProgress(progressIncrement);
            // No need to do anything if it didn't really increment
            if (newProgress != originalProgress)
            {
                // The display value is read before the new word is stored, because for bitfield
                // counters it differs from the raw word.
                uint originalProgress_int = progress.CurrentProgressAsInt;
                progress.Progress = newProgress;
                progress.NeedsPush = true;
                uint newProgress_int = progress.CurrentProgressAsInt;
                uint progressPerNotification = achievement.AchievementObjective.m_notificationIncrement;
                // Example: with a step of 5, a display value going from 4 to 6 gives 6/5 = 1
                // against 4/5 = 0, so a notification is due. Going from 6 to 9 stays at 1, so none
                // is due. A step of 0 turns notifications off.
                if (progressPerNotification != 0 &&
                    (newProgress_int / progressPerNotification > originalProgress_int / progressPerNotification)
                   )
                {
                    progress.NeedsNotification = true;
                }
            }
            // Completion is checked even when nothing changed, so a zero increment can still
            // finish a record that already sits at its target.
            if (progress.PercentageProgress >= 1)
            {
                progress.NeedsCompletion = true;
                progress.IsAchieved = true;
                Progression.UnlockDescription unlockDescription = progress.Achievement.UnlockReward;
                if (unlockDescription != null)
                {
                    // Awards one unit of the reward as an unlock, with the achievement given as
                    // the reason.
                    var unlockAward = new Gameplay.Progression.ProgressionSystem.AwardDescription(Gameplay.Progression.ProgressionSystem.AwardType.Unlock, 1, Gameplay.Progression.ProgressionSystem.AwardReason.Achievement, unlockDescription.name);
                    Gameplay.Progression.ProgressionSystem.Instance().Award(persona, unlockAward, false);
                }
                // Each completion checks whether the persona now qualifies for platinum.
                TestPlatinum(persona);
            }

            // if any flags need to be set, mark as desync
            if (progress.NeedsPush || progress.NeedsNotification || progress.NeedsCompletion)
            {
                // Flags still set from an earlier call mark the DAO out of sync again, even when
                // this call changed nothing.
                daoAchievements.MarkAsDesync(DataAccessSystem.DataAccessPropertyFlags.All);
            }
        }

        public AchievementProgress GetAchievementProgress(Persona persona, AchievementDescription achievement)
        {
            var daoAchievements = persona.GetDAO<DAOAchievements>();
            return daoAchievements.GetAchievementProgress(achievement); ;
        }

        /// Grabs an specific achievement.
        public AchievementDescription GetAchievementFromName(string achievementName)
        {
            // Null, empty and unknown names all give null, so callers cannot tell them apart.
            if (string.IsNullOrEmpty(achievementName))
                return null;
            if (!m_achievementsHashTableByName.ContainsKey(achievementName))
                return null;
            return m_achievementsHashTableByName[achievementName];
        }

        // Achievement reference are entered in the cms
        public AchievementDescription GetAchievementFromReference(string achievementReference)
        {
            if (string.IsNullOrEmpty(achievementReference))
                return null;
            if (!m_achievementsHashTableByReference.ContainsKey(achievementReference))
                return null;
            return m_achievementsHashTableByReference[achievementReference];
        }

        /// Grabs an specific achievement.
        public AchievementDescription GetAchievementFromIndex(int achievementIndex)
        {
            // This index matches AchievementDescription.Index, because both come from load order.
            if (achievementIndex < 0 || achievementIndex >= m_achievementsOrderedList.Count)
                return null;
            return m_achievementsOrderedList[achievementIndex];
        }

        /// Guess what? It gets the number of achievements.
        public int GetNumberOfAchievements()
        {
            return m_achievementsOrderedList.Count;
        }

        /// <summary>
        /// Console command that takes exactly two arguments, an achievement name and an unsigned
        /// increment, and applies them to the local lead persona. A non-numeric increment parses as
        /// 0, which changes nothing but still runs the completion check. The reply shows the
        /// resulting percentage as a 0..1 fraction.
        /// </summary>
        public string cmdProgress(string[] args)
        {
            if(args.Length != 2)
                return "Invalid parameters";

            var personaManager = PersonaManager.Instance();
            var persona = personaManager.LocalLeadPersona;

            var achievement = GetAchievementFromName(args[0]);
            if (achievement == null)
                return "Invalid achievement";

            UInt64 inc = 0;
            UInt64.TryParse(args[1], out inc);

            IncrementProgress(persona, achievement, inc);

            return string.Format("Achievement {0} updated : {1}", achievement.AchievementName, GetAchievementProgress(persona, achievement).PercentageProgress);
        }
        /// <summary>
        /// Console command that ignores its arguments. It resets the lead persona's cloud-authored
        /// and platform achievement data, writes it back for those groups, then deletes the
        /// persona's platform data.
        /// </summary>
        public string cmdReset(string[] args)
        {
            var personaManager = PersonaManager.Instance();
            var persona = personaManager.LocalLeadPersona;

            var daoAchievements = persona.GetDAO<DAOAchievements>();
            daoAchievements.Reset(DataAccessSystem.DataAccessPropertyFlags.CloudAuthored | DataAccessSystem.DataAccessPropertyFlags.Platform);
            daoAchievements.Write(DataAccessSystem.DataAccessPropertyFlags.CloudAuthored | DataAccessSystem.DataAccessPropertyFlags.Platform);
            persona.DataManager.Delete(DataAccessSystem.DataAccessPropertyFlags.Platform);

            return "OK";
        }
        #endregion
    }
}
