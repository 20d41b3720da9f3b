/*
 * Holds one player's progression record as a data access object: owner id, XP, level, prestige,
 * boxes, duplicates, streak and deserter counters, handshake values, tutorial state and an award
 * history. The Previous* fields and AwardHistory are flagged EventReset, every other field is
 * CloudAuthored, and Level and Prestige also carry the server, network and front-end signal flags.
 * Reset lets the base class reset first and then, when the requested flags include CloudAuthored,
 * seeds starting values from the ProgressionSystem singleton's properties.
 */
using Engine.DataAccessSystem;
using Gameplay;
using Gameplay.Progression;
using System.Collections.Generic;

namespace Player
{
    [Engine.DebugLogOptions(
        Engine.DebugManager_Log.EEntry.Data_Progression,
        typeof(DAOPlayerProgression),
        ShowLog = Engine.DebugEntryManager.ShowLogMode.On,
        ShowHierarchyIndicator = false,
        ShowTimeStamp = false,
        ShowPropertyLayout = true)
    ]
    public class DAOPlayerProgression : DataAccessObject
    {
        /// <summary>
        /// Set by a CloudAuthored Reset from DataManager.GetId(), so the record carries whatever id
        /// is current at that moment.
        /// </summary>
        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, IgnoreDefaultReset = true)]
        public string OwnerId;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, IgnoreDefaultReset = true)]
        public ObfuscatedInt XP;

        [DataAccessProperty(DataAccessPropertyFlags.EventReset, 0)]
        public int PreviousXP = 0;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored | DataAccessPropertyFlags.ServerShared|DataAccessPropertyFlags.NetworkShared | DataAccessPropertyFlags.NetworkSignal_FrontEndInfo, IgnoreDefaultReset = true)]
        public ObfuscatedInt Level;

        [DataAccessProperty(DataAccessPropertyFlags.EventReset, 1)]
        public int PreviousLevel = 0;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored | DataAccessPropertyFlags.ServerShared|DataAccessPropertyFlags.NetworkShared | DataAccessPropertyFlags.NetworkSignal_FrontEndInfo, IgnoreDefaultReset = true)]
        public ObfuscatedInt Prestige;

        [DataAccessProperty(DataAccessPropertyFlags.EventReset, 0)]
        public int PreviousPrestige = 0;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 0L)]
        public long LastPlayOfTheDayTimestamp = 0;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, IgnoreDefaultReset = true)]
        public ObfuscatedInt Boxes;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, IgnoreDefaultReset = true)]
        public ObfuscatedInt Duplicates;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 0)]
        public int RankedWinStreakCount = 0;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 0)]
        public int UnrankedStreakCount = 0;

        /// <summary>
        /// The attribute gives 100, but a CloudAuthored Reset assigns DeserterPointsStart after the
        /// base reset has run, so the configured start value is what the field ends up holding.
        /// </summary>
        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 100)]
        public int DeserterPoints;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, false)]
        public bool IsDeserter = false;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, true)]
        public bool HandshakeValidationAllowed;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 0)]
        public int HandshakeTrophies = 0;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 0)]
        public int HandshakeDeserterPoints = 0;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, false)]
        public bool TutorialComplete;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, -1)]
        public long LastRewardEventId;

        [DataAccessProperty(DataAccessPropertyFlags.EventReset)]
        public List<ProgressionSystem.AwardDescription> AwardHistory = null;

        public override void Reset(DataAccessPropertyFlags flags)
        {
            // Runs first so that whatever the base reset writes, the starting values assigned in
            // the branch below are the last writes to these fields.
            base.Reset(flags);

            // use starting point if cloud authored and we are not skipping full cloud load!
            if ((flags & DataAccessPropertyFlags.CloudAuthored) != 0)
            {
                ProgressionSystem prog = ProgressionSystem.Instance();
                ProgressionProperties properties = prog.ProgressionProperties;

                DeserterPoints = properties.DeserterPointsStart;

                // Unlike DeserterPoints, these attributes set IgnoreDefaultReset and name no
                // default value; the values come from the Starting* properties of the progression
                // tuning.
                XP = properties.StartingXP;
                Level = properties.StartingLevel;
                Prestige = properties.StartingPrestige;
                Boxes = properties.StartingBoxes;
                Duplicates = properties.StartingDuplicates;
                OwnerId = DataManager.GetId();
            }
        }
    }
}
