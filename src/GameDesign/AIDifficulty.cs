/*
 * Turns a difficulty level and a vehicle's weapon setup into randomised reaction delays for the
 * AI. The constructor picks one offset for weapons and one for seeking from the difficulty. For
 * each weapon type it reads the minimum and maximum reaction time from the AI manager's weapon
 * info, or uses the defaults below when none exists. It subtracts the offset and stores the pair
 * in a nested ReactionTime, which orders the bounds and clamps them to 0–10 seconds.
 * GetWeaponReactionTime and GetSeekingReactionTime then draw a random value between the stored
 * bounds on every call.
 */
using UnityEngine;

namespace GameDesign
{
	/// <summary>
	/// Stores various information based on difficulty for the AI.
	/// </summary>
    public class AIDifficulty
    {
		/*********************************************************************/
		// Constants
		/*********************************************************************/
		#region Constants
		
		#region Reaction Times
		
		// Defaults (Should not be hit)
		private const float c_defaultPrimaryWeaponReactionTimeMax = 1.6f;
        /// <summary>
        /// A default pair is used only when WeaponsInfoForWeapon returns null for that weapon type.
        /// With the Hard offset of 1.2, the primary 1.3–1.6 becomes 0.1–0.4, and the secondary
        /// minimum of 1.2 becomes exactly 0.
        /// </summary>
        private const float c_defaultPrimaryWeaponReactionTimeMin = 1.3f;
        private const float c_defaultSecondaryWeaponReactionTimeMax = 2.2f;
        private const float c_defaultSecondaryWeaponReactionTimeMin = 1.2f;
        private const float c_defaultTertiaryWeaponReactionTimeMax = 2.0f;
        private const float c_defaultTertiaryWeaponReactionTimeMin = 1.5f;
		private const float c_defaultMegaWeaponReactionTimeMax = 2.0f;
        private const float c_defaultMegaWeaponReactionTimeMin = 1.0f;
        private const float c_defaultAlternativePrimaryWeaponReactionTimeMax = 2.0f;
        private const float c_defaultAlternativePrimaryWeaponReactionTimeMin = 1.0f;
		private const float c_defaultGameModeSpecificyWeaponReactionTimeMax = 2.0f;
        private const float c_defaultGameModeSpecificyWeaponReactionTimeMin = 1.0f;
		
		// Difficulties
		// NOTE: These will make the min/max times negative if the two are close to each other, but the constants mentioned above are reasonably far away
		private const float c_weaponReactionTimeEasyOffset = 0.5f;
        private const float c_weaponReactionTimeMediumOffset = 0.75f;
        /// <summary>
        /// Each offset is subtracted from both bounds, so it moves the window earlier without
        /// changing its width unless clamping at zero cuts it. For example, Medium turns the
        /// default tertiary 1.5–2.0 into 0.75–1.25.
        /// </summary>
        private const float c_weaponReactionTimeHardOffset = 1.2f;
		#endregion
		
		#region Seeking
		private const float c_seekingReactionTimeMin = 2.0f;
		/// <summary>
		/// Worked seeking windows: Easy gives 1.5–3.5 s and Medium 0.5–2.5 s. Hard gives
		/// 4.0−3.5=0.5 for the maximum and 2.0−3.5=−1.5 for the minimum, which ReactionTime clamps
		/// to 0, so 0–0.5 s.
		/// </summary>
		private const float c_seekingReactionTimeMax = 4.0f;
		
		// Difficulties
		private const float c_seekingReactionTimeEasyOffset = 0.5f;
        private const float c_seekingReactionTimeMediumOffset = 1.5f;
        private const float c_seekingReactionTimeHardOffset = 3.5f;
		#endregion
		
		#endregion
		
		
		/*********************************************************************/
		// Enumerations
		/*********************************************************************/
		#region Enums
        public enum EAIDifficulty
        {
            Easy = 0,
            Medium = 1,
            Hard = 2
        }
		#endregion
		
		
		/*********************************************************************/
		// Members
		/*********************************************************************/
        private EAIDifficulty m_difficulty;
        /// <summary>
        /// Has one slot per name in GDWeaponType and is indexed by casting the weapon type to uint,
        /// so the enum values must run from 0 to count−1. Any slot the constructor does not assign
        /// stays null.
        /// </summary>
        private ReactionTime[] m_reactionTimeWeapons = new ReactionTime[System.Enum.GetNames(typeof(GDWeaponType)).Length];
        private ReactionTime m_startSeekingReactionTime = new ReactionTime();
        

		/*********************************************************************/
		// Public Member Data & Methods 
		/*********************************************************************/
        /// <summary>
        /// Difficulty
        /// </summary>
        public EAIDifficulty Difficulty
        {
            get{ return m_difficulty; }
        }       

        /// <summary>
        /// Constructor
        /// </summary>
		/// <param name="aiDifficulty"></param>
        public AIDifficulty(EAIDifficulty aiDifficulty, GDVehicleObject vehicleObject)
        {
            m_difficulty = aiDifficulty;

            float weaponReactionTimeoffset = 0.0f, seekingReactionTimeOffset = 0.0f;
            // There is no default case, so a value outside the three members leaves both offsets
            // at 0 and the unmodified base ranges are used.
            switch (aiDifficulty)
            {
                //Easy
                case EAIDifficulty.Easy:

                    weaponReactionTimeoffset = c_weaponReactionTimeEasyOffset;
                    seekingReactionTimeOffset = c_seekingReactionTimeEasyOffset;
                    break;

                //Medium
                case EAIDifficulty.Medium:

                    weaponReactionTimeoffset = c_weaponReactionTimeMediumOffset;
                    seekingReactionTimeOffset = c_seekingReactionTimeMediumOffset;
                    break;

                //Hard
                case EAIDifficulty.Hard:

                    weaponReactionTimeoffset = c_weaponReactionTimeHardOffset;
                    seekingReactionTimeOffset = c_seekingReactionTimeHardOffset;
                    break;
            }

			// Start seeking
			m_startSeekingReactionTime = new ReactionTime(c_seekingReactionTimeMax - seekingReactionTimeOffset, c_seekingReactionTimeMin - seekingReactionTimeOffset);
            
			// Weapon reaction times
            float primaryWeaponReactionTimeMin  		= ( AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.Primary ) != null ? AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.Primary ).ReactionTimeMin : c_defaultPrimaryWeaponReactionTimeMin );
            // Each bound calls WeaponsInfoForWeapon twice, once for the null test and once to read
            // the value. The vehicle's own tuning replaces the class default only when that info
            // exists.
            float primaryWeaponReactionTimeMax  		= ( AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.Primary ) != null ? AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.Primary ).ReactionTimeMax : c_defaultPrimaryWeaponReactionTimeMax );
            float alternativePrimaryWeaponReactionTimeMin  	= ( AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.AlternativePrimary ) != null ? AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.AlternativePrimary ).ReactionTimeMin : c_defaultAlternativePrimaryWeaponReactionTimeMin );
            float alternativePrimaryWeaponReactionTimeMax  	= ( AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.AlternativePrimary ) != null ? AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.AlternativePrimary ).ReactionTimeMax : c_defaultAlternativePrimaryWeaponReactionTimeMax );
			float secondaryWeaponReactionTimeMin  			= ( AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.Secondary ) != null ? AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.Secondary ).ReactionTimeMin : c_defaultSecondaryWeaponReactionTimeMin );
            float secondaryWeaponReactionTimeMax  			= ( AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.Secondary ) != null ? AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.Secondary ).ReactionTimeMax : c_defaultSecondaryWeaponReactionTimeMax );
			float tertiaryWeaponReactionTimeMin  			= ( AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.Tertiary ) != null ? AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.Tertiary ).ReactionTimeMin : c_defaultTertiaryWeaponReactionTimeMin );
            float tertiaryWeaponReactionTimeMax  			= ( AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.Tertiary ) != null ? AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.Tertiary ).ReactionTimeMax : c_defaultTertiaryWeaponReactionTimeMax );
            float megaWeaponReactionTimeMin  				= ( AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.Mega ) != null ? AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.Mega ).ReactionTimeMin : c_defaultMegaWeaponReactionTimeMin );
            float megaWeaponReactionTimeMax  				= ( AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.Mega ) != null ? AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.Mega ).ReactionTimeMax : c_defaultMegaWeaponReactionTimeMax );
			float gameModeSpecificWeaponReactionTimeMin  	= ( AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.GameModeSpecific ) != null ? AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.GameModeSpecific ).ReactionTimeMin : c_defaultGameModeSpecificyWeaponReactionTimeMin );
            float gameModeSpecificWeaponReactionTimeMax  	= ( AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.GameModeSpecific ) != null ? AI.AIManager.WeaponsInfoForWeapon( vehicleObject, (uint) GDWeaponType.GameModeSpecific ).ReactionTimeMax : c_defaultGameModeSpecificyWeaponReactionTimeMax );
						
			// Each stored pair is the tuning minus the weapon offset. For example, Easy on the
			// default Mega 1.0–2.0 stores 0.5–1.5.
			m_reactionTimeWeapons[(uint) GDWeaponType.Primary] = new ReactionTime( primaryWeaponReactionTimeMax - weaponReactionTimeoffset, primaryWeaponReactionTimeMin - weaponReactionTimeoffset, GDWeaponType.Primary );
            m_reactionTimeWeapons[(uint) GDWeaponType.Secondary] = new ReactionTime( secondaryWeaponReactionTimeMax - weaponReactionTimeoffset, secondaryWeaponReactionTimeMin - weaponReactionTimeoffset, GDWeaponType.Secondary );
            m_reactionTimeWeapons[(uint) GDWeaponType.Tertiary] = new ReactionTime( tertiaryWeaponReactionTimeMax - weaponReactionTimeoffset, tertiaryWeaponReactionTimeMin - weaponReactionTimeoffset, GDWeaponType.Tertiary );
            m_reactionTimeWeapons[(uint) GDWeaponType.Mega] = new ReactionTime( megaWeaponReactionTimeMax - weaponReactionTimeoffset, megaWeaponReactionTimeMin  - weaponReactionTimeoffset, GDWeaponType.Mega );
			// This slot is built from the GameModeSpecific times, and the next slot from the
			// AlternativePrimary times.
			m_reactionTimeWeapons[(uint) GDWeaponType.GameModeSpecific] = new ReactionTime( gameModeSpecificWeaponReactionTimeMax - weaponReactionTimeoffset, gameModeSpecificWeaponReactionTimeMin  - weaponReactionTimeoffset, GDWeaponType.GameModeSpecific );
			m_reactionTimeWeapons[(uint) GDWeaponType.AlternativePrimary] = new ReactionTime( alternativePrimaryWeaponReactionTimeMax - weaponReactionTimeoffset, alternativePrimaryWeaponReactionTimeMin  - weaponReactionTimeoffset, GDWeaponType.AlternativePrimary );
        }

        /// <summary>
        /// Gets the random reaction time from the starting point
        /// </summary>
        /// <param name="weaponType">weaponType</param>
        /// <returns>random reaction time</returns>
        public float GetWeaponReactionTime(GDWeaponType weaponType)
        {
			// weaponType must be one of the six types assigned in the constructor. Any other value
			// finds a null slot, or an index outside the array, and the lookup throws.
			ReactionTime reactionTime = m_reactionTimeWeapons[(uint)weaponType];
            // Unity's float Random.Range returns a value between both bounds inclusive. The
            // constructors ensure MinimumTime is not above MaximumTime, so the argument order
            // holds.
            return Random.Range(reactionTime.MinimumTime, reactionTime.MaximumTime);
        }
		
		/// <summary>
		/// Gets the random seeking start point
		/// </summary>
		/// <returns>the starting location where the ai can choose to start seeking</returns>
		public float GetSeekingReactionTime()
		{
			// Each call makes a fresh draw, so repeated calls on Hard give different delays within
			// the same 0–0.5 s window.
			return Random.Range(m_startSeekingReactionTime.MinimumTime, m_startSeekingReactionTime.MaximumTime);
		}

        /// <summary>
        /// Tuple that represents reaction time with minimum and maximum seconds
        /// </summary>
        public class ReactionTime
        {
            /*********************************************************************/
		    // Constants
		    /*********************************************************************/
		    #region Constants
			private const float c_maxRangeCap = 10.0f;
			/// <summary>
			/// Every time written through the properties is clamped to 0–10 seconds. This absorbs
			/// the negative results that large difficulty offsets produce.
			/// </summary>
			private const float c_minRangeCap = 0.0f; 
		    #endregion
			
			
			/*********************************************************************/
		    // Members
		    /*********************************************************************/
            private float m_maximumTime;
			private float m_minimumTime;
			private GDWeaponType m_weaponType;
			
			/// <summary>
			/// Maximum time in range
			/// </summary>
			public float MaximumTime
            {
				get { return m_maximumTime; }
				// Each setter clamps only its own bound. The order against the other bound is
				// enforced only by the constructors' swap.
				set { m_maximumTime = Mathf.Clamp(value, c_minRangeCap, c_maxRangeCap); }            
            }
			
			/// <summary>
			/// Minimum time in range
			/// </summary>
			public float MinimumTime
            {
                get { return m_minimumTime; }
				set { m_minimumTime = Mathf.Clamp(value, c_minRangeCap, c_maxRangeCap); }
            }
			
			/// <summary>
			/// Weapon Type
			/// </summary>
			public GDWeaponType weaponType
			{
				get { return m_weaponType; }
				set { m_weaponType = value; }
			}

            /// <summary>
            /// Constructor
            /// </summary>
            public ReactionTime()
            {
                // Creates a zero-width range, so draws from it always return 0, with the weapon
                // type set to Primary.
                MaximumTime = 0.0f;
                MinimumTime = 0.0f;
				m_weaponType = GDWeaponType.Primary;
            }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="max">maximum</param>
            /// <param name="min">minimum</param>
            public ReactionTime(float max, float min)
            {
                // The swap happens before assigning, so the pair is ordered before clamping.
                // Clamping both bounds to the same 0–10 range keeps that order: max 0.5 and min
                // −1.5 stay ordered and become 0–0.5.
                if (min > max)
                {
                    float temp = max;
                    max = min;
                    min = temp;
                }
                
                MaximumTime = max;
                // This overload leaves m_weaponType at the enum's default zero value.
                MinimumTime = min;
            }
			
			/// <summary>
            /// Constructor
            /// </summary>
            /// <param name="max">maximum</param>
            /// <param name="min">minimum</param>
			/// <param name="weaponType">weapon type</param>
            public ReactionTime(float max, float min, GDWeaponType weaponType)
            {
                // Orders and clamps exactly like the two-argument constructor, and also records
                // the weapon type.
                if (min > max)
                {
                    float temp = max;
                    max = min;
                    min = temp;
                }
                
                MaximumTime = max;
                MinimumTime = min;
				m_weaponType = weaponType;
            }
       }
    }
}
