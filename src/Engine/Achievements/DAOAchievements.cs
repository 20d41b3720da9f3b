/*
 * Stores achievement progress in two lists, one flagged as cloud-authored and one flagged as
 * platform, and reconciles them when the data access layer reads or writes either set of flags.
 * Read copies platform entries into the cloud list and drops cloud entries with no description.
 * Write copies cloud entries into the platform list. Both clear the pending completion,
 * notification and push markers. Lookups match entries by their description with == and add a new
 * entry when none matches. Because of that, asking for an unknown achievement adds it to the list.
 */
using System.Collections.Generic;

using Engine.DataAccessSystem;
using Engine.UiCommon;

namespace Engine.Achievements
{
  [DebugLogOptions( 0xBB88BB, typeof( DAOAchievements ), ShowLog = DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = true )]
  public class DAOAchievements : DataAccessObject
  {
    [DataAccessProperty( DataAccessPropertyFlags.CloudAuthored )]
    public List<AchievementProgress> AchievementProgresses;

    [DataAccessProperty( DataAccessPropertyFlags.Platform )]
    public List<AchievementProgress> PlatformAchievementProgresses;

    public DAOAchievements() {}

    /// <summary>
    /// Runs base.Read first, then merges. The pending markers are cleared on every cloud entry
    /// whatever flags were passed.
    /// </summary>
    public override void Read( DataAccessPropertyFlags flags )
    {
      base.Read( flags );

      // Each platform entry is found or created in the cloud list and filled from the platform
      // copy with true as the second argument. Write passes false in the reverse direction.
      if( ( flags & DataAccessPropertyFlags.Platform ) != 0 )
      {
        int step = PlatformAchievementProgresses.Count;
        for( int i = 0; i < step; ++i )
        {
          AchievementProgress platformAchievement = PlatformAchievementProgresses[i];
          AchievementProgress achievement = GetAchievementProgress( platformAchievement.Achievement );
          achievement.FillFrom( platformAchievement, true );
        }
      }

      if( ( flags & DataAccessPropertyFlags.CloudAuthored ) != 0 )
      {
        int nunAchievement = AchievementProgresses.Count;
        for( int i = 0; i < nunAchievement; ++i )
        {
          AchievementProgress achievement = AchievementProgresses[i];
          if( achievement.Achievement == null )
          {
            // Stepping i back after RemoveAt re-checks the entry that moved into this slot, and
            // the bound is refreshed to the shorter count. For example, with [A, null, null, B],
            // both nulls go and the loop ends on [A, B].
            AchievementProgresses.RemoveAt( i );
            --i;
            nunAchievement = AchievementProgresses.Count;
          }
        }
      }

      int count = AchievementProgresses.Count;
      for( int i = 0; i < count; ++i )
      {
        AchievementProgress achievement = AchievementProgresses[i];
        achievement.NeedsCompletion = false;
        achievement.NeedsNotification = false;
        achievement.NeedsPush = false;
      }
    }

    /// <summary>
    /// Each cloud entry is pushed into its platform counterpart before base.Write runs. Its markers
    /// are cleared only when the Platform flag is set.
    /// </summary>
    public override void Write( DataAccessPropertyFlags flags )
    {
      if( ( flags & DataAccessPropertyFlags.Platform ) != 0 )
      {
        int step = AchievementProgresses.Count;
        for( int i = 0; i < step; ++i )
        {
          AchievementProgress achievement = AchievementProgresses[i];
          AchievementProgress platformAchievement = GetPlatformAchievementProgress( achievement.Achievement );
          platformAchievement.FillFrom( achievement, false );
          achievement.NeedsCompletion = false;
          achievement.NeedsNotification = false;
          achievement.NeedsPush = false;
        }
      }

      base.Write( flags );
    }


    public int ComputeNumberOfAchievedAchievements()
    {
      int count = AchievementProgresses.Count;
      int result = 0;
      for( int i = 0; i < count; ++i )
      {
        AchievementProgress achievement = AchievementProgresses[i];

        if( achievement.IsAchieved )
        {
          ++result;
        }
      }

      return result;
    }

    /// <summary>
    /// Linear search. On a miss it appends a new entry for the description, so callers always get a
    /// non-null progress that is already stored in the list.
    /// </summary>
    public AchievementProgress GetAchievementProgress( AchievementDescription achievement )
    {
      int step = AchievementProgresses.Count;
      for( int i = 0; i < step; ++i )
      {
        AchievementProgress candidate = AchievementProgresses[i];
        if( candidate.Achievement == achievement )
          return candidate;
      }

      AchievementProgress result = new AchievementProgress( achievement );
      AchievementProgresses.Add( result );
      return result;
    }

    private AchievementProgress GetPlatformAchievementProgress( AchievementDescription achievement )
    {
      int step = PlatformAchievementProgresses.Count;
      for( int i = 0; i < step; ++i )
      {
        AchievementProgress candidate = PlatformAchievementProgresses[i];
        if( candidate.Achievement == achievement )
          return candidate;
      }

      AchievementProgress result = new AchievementProgress( achievement );
      PlatformAchievementProgresses.Add( result );
      return result;
    }
  }
}
