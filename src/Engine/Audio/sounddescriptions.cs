/*
 * Serializable identifiers and descriptions for sound assets. BankId and SoundEventId wrap names
 * that convert implicitly to and from string and count as invalid when null or empty. SoundEventId
 * adds value equality on its name. SoundEventDescription pairs a play id and a stop id with a
 * category type and level; it is a loop exactly when its stop id is valid.
 */
using System;
using UnityEngine;

namespace Engine.Audio
{
    [Serializable]
    public class BankId
    {
        [SerializeField]
        private string m_bankName; // The path with some arbitrary character replaced to be friendly to tools
        
        public BankId()
        {
            m_bankName = null;
        }
        
        public BankId(string bankName)
        {
            m_bankName = bankName;
        }
        
        public bool IsValid() { return !string.IsNullOrEmpty(m_bankName); }
        public override string ToString() { return IsValid() ? m_bankName : "<None>"; }
        
        // Implicit conversion to base type
        public static implicit operator string (BankId bankId)
        {
            // Returns the raw name, which may be null; a null bankId throws because its field is
            // read directly.
            return bankId.m_bankName;
        }
        
        // Implicit construction from base type
        public static implicit operator BankId (string bankName)
        {
           return new BankId(bankName);
        }
    }
    
    [Serializable]
    public class SoundEventId
    {
        [SerializeField]
        private string m_wwiseEventName = null;
        
        public SoundEventId()
        {
            m_wwiseEventName = null;
        }
        
        public SoundEventId(string eventName)
        {
            m_wwiseEventName = eventName;
        }
        
        public bool IsValid() { return !string.IsNullOrEmpty(m_wwiseEventName); }
        public override string ToString() { return IsValid() ? m_wwiseEventName : "<None>"; }

        public override bool Equals(object obj) 
        { 
        	// Names are compared exactly: two null names are equal, but a null name does not equal
        	// an empty one, even though both are invalid.
        	if (m_wwiseEventName == null) return ((SoundEventId)obj).m_wwiseEventName == null;
        	return m_wwiseEventName.Equals(((SoundEventId)obj).m_wwiseEventName); 
        }
        public override int GetHashCode() 
        {
        	// Null names hash to 0, matching the null-equals-null rule above.
        	if (m_wwiseEventName == null) return 0;
			return m_wwiseEventName.GetHashCode();
        }

        // Implicit conversion to base type
        public static implicit operator string (SoundEventId uiAudioEventId)
        {
            return uiAudioEventId.m_wwiseEventName;
        }
        
        // Implicit construction from base type
        public static implicit operator SoundEventId (string eventName)
        {
           return new SoundEventId(eventName);
        }
    }
    
    [Serializable]
    [DebugLogOptions(13196206, typeof(SoundEventDescription), ShowLog = DebugEntryManager.ShowLogMode.ForceOff,
                     ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = true)]
    public class SoundEventDescription
    {
        [SerializeField]
        private CategoryType m_categoryType;
        [SerializeField]
        private SoundEventId m_playEventId = new SoundEventId();
        [SerializeField]
        private SoundEventId m_stopEventId = new SoundEventId();
        /// <summary>
        /// New descriptions default to Vital unless the serialized data or the constructor sets
        /// another level.
        /// </summary>
        [SerializeField]
        private CategoryLevel m_categoryLevel = CategoryLevel.Vital;

        public SoundEventDescription()
        {
        }

        public SoundEventDescription(SoundEventId playEventId, SoundEventId stopEventId, CategoryType categoryType, CategoryLevel categoryLevel)
        {
            // Null ids become empty ids so accessors never return null; MusicManager's null stop
            // id therefore yields a non-loop description.
            m_playEventId = playEventId == null ? new SoundEventId() : playEventId;
            m_stopEventId = stopEventId == null ? new SoundEventId() : stopEventId;
            m_categoryType = categoryType;
            m_categoryLevel = categoryLevel;
        }

        // Accessors
        public SoundEventId PlayEventId { get { return m_playEventId; } }
        public SoundEventId StopEventId { get { return m_stopEventId; } }
        public CategoryType CategoryType { get { return m_categoryType; } }
        public CategoryLevel CategoryLevel { get { return m_categoryLevel; } }
        public bool IsValid() { return m_playEventId.IsValid(); }
        /// <summary>
        /// SoundEvent uses this to register the event in LoopData and to require LoopManager to be
        /// active before posting.
        /// </summary>
        public bool IsALoop { get { return m_stopEventId.IsValid(); } }
        public override bool Equals(object obj)
        {
            SoundEventDescription soundEventDescription = (SoundEventDescription)obj;
            // Category type and level are ignored; only the two event ids decide equality.
            return       m_playEventId.Equals(soundEventDescription.m_playEventId) 
                    &&   m_stopEventId.Equals(soundEventDescription.m_stopEventId);
        }
        public override int GetHashCode()
        { 
            // XOR of the two hashes, so a description whose play and stop names are identical
            // hashes to 0.
            return m_playEventId.GetHashCode() ^ m_stopEventId.GetHashCode(); 
        }
    }
}
