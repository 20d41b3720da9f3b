/*
 * Holds the serialized progression settings: display properties for each reward type, plus a game
 * asset loaded at startup. The asset stores starting values, deserter point values, the ranked
 * play unlock level, text keys, the XP required for each level, and the reward and luck protection
 * data. Each value lives in a serialized field and is exposed through a get-only property, so code
 * elsewhere can read the values but not assign them.
 */
using System;
using UnityEngine;
using Engine;
using Engine.GVDB;
using Progression.Shared;

// Serializable class to keep track of the different properties of the unlock types
[Serializable]
public class UnlockTypeProperties
{
    public string m_loctag;

    public Sprite m_icon;

    /// <summary>
    /// Both colours default to white, so an entry whose colours are never set in serialized data
    /// gets white for both the highlighted and the non-highlighted state.
    /// </summary>
    public Color m_nonHighlightColor = Color.white;
    public Color m_highlightColor = Color.white;
}

// Convenience class for properties
[Serializable]
public class UnlockTypePropertiesArray : EnumeratedProperties<ERewardType, UnlockTypeProperties>
{
}
namespace Gameplay.Progression
{
    /// <summary>
    /// Game asset holding the progression settings.
    /// </summary>
    [DebugLogOptions(0xD4A430, typeof(ProgressionProperties),
        ShowLog = DebugEntryManager.ShowLogMode.ForceOff,
        ShowTimeStamp = false,
        ShowHierarchyIndicator = true,
        ShowPropertyLayout = true)]
    [GameAsset(0, FriendlyName = "Progression", LoadAtStartup = true)]
    public class ProgressionProperties : GVDBAsset
    {
        /// <summary>
        /// Defaults used when serialized data gives no value: the starting level defaults to 1 and
        /// the other starting values default to 0.
        /// </summary>
        [SerializeField] private int m_startingXP = 0;
        [SerializeField] private int m_startingLevel = 1;
        [SerializeField] private int m_startingPrestige = 0;
        [SerializeField] private int m_startingBoxes = 0;
        [SerializeField] private int m_startingDuplicates = 0;

        /// <summary>
        /// Plain ints with no range checks. The percentage is stored as a whole number, so the
        /// default 25 means twenty-five percent, not a fraction.
        /// </summary>
        [SerializeField] private int m_deserterPointsLoss = 30;
        [SerializeField] private int m_deserterPointsStart = 100;
        [SerializeField] private int m_deserterPointsRecharge = 10;
        [SerializeField] private int m_deserterModifierPercentage = 25;

        [SerializeField] private int m_rankedPlayUnlockLevel = 10;

        /// <summary>
        /// Default text keys; serialized data can override them.
        /// </summary>
        [SerializeField] private string m_unlockNoCarText = "lng_all";
        [SerializeField] private string m_unlockCoinsText = "lng_coins";

        // XP needed for each level
        [SerializeField] private IntArray m_xpRequiredArray = new IntArray(0);

        /// <summary>
        /// Unlike the reward and luck protection fields, this one has no initializer, so it gets
        /// its value only from serialization.
        /// </summary>
        [SerializeField]
        protected UnlockTypePropertiesArray m_unlockTypes;

        // Boxes, prizes per box, and the coin prices and duplicate values of the unlocks by rarity
        [SerializeField] private ProgressionRewardData m_rewardData = new ProgressionRewardData();

        // The luck protection of each luck type, used when boxes are drawn
        [SerializeField] private ProgressionLuckProtectionData m_luckProtectionData = new ProgressionLuckProtectionData();

        // Accessors to data
        public IntArray XPRequiredArray { get { return m_xpRequiredArray; } }
        /// <summary>
        /// Every property is get-only, so these values can only come from serialized data.
        /// </summary>
        public int StartingXP { get { return m_startingXP; } }
        public int StartingLevel { get { return m_startingLevel; } }
        public int StartingPrestige { get { return m_startingPrestige; } }
        public int StartingBoxes { get { return m_startingBoxes; } }
        public int StartingDuplicates { get { return m_startingDuplicates; } }
        public int DeserterPointsLoss { get { return m_deserterPointsLoss; } }
        public int DeserterPointsStart { get { return m_deserterPointsStart; } }
        public int DeserterPointsRecharge { get { return m_deserterPointsRecharge; } }
        public int DeserterModifierPercentage { get { return m_deserterModifierPercentage; } }

        public int RankedPlayUnlockLevel { get { return m_rankedPlayUnlockLevel; } }
        public string UnlockNoCarText { get { return m_unlockNoCarText; } }
        public string UnlockCoinsText { get { return m_unlockCoinsText; } }
        public UnlockTypePropertiesArray UnlockTypes { get { return m_unlockTypes; } }
        public ProgressionRewardData RewardData { get { return m_rewardData; } }
        public ProgressionLuckProtectionData LuckProtectionData { get { return m_luckProtectionData; } }
    }
}
