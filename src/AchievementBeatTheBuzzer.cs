/// <summary>
/// Defines the logic for unlocking achievements based on stats. Arguments are {levelTimelimit} and {achievedTime}. Unlocks when achievedTime is within [levelTimelimit][levelTimelimit + 7).
/// </summary>
public class AchievementBeatTheBuzzer : IAchievement
{
    /// <summary>
    /// Inclusive lower bound of the offset window: finishing exactly on the time limit (offset 0)
    /// still counts.
    /// </summary>
    private const int UNLOCK_THRESHOLD_HIGH = 7;
    private const int UNLOCK_THRESHOLD_LOW = 0;
    private AchievementManager.ACHIEVEMENT_TYPE achievementType;
    private IPlatformAchievementHandler platformAchievementHandler; //Handler for communicating with platform-specific achievements
    #region Private Functions
    public AchievementBeatTheBuzzer(AchievementManager.ACHIEVEMENT_TYPE _achievementType, IPlatformAchievementHandler _platformAchievementHandler)
    {
        platformAchievementHandler = _platformAchievementHandler;
        achievementType = _achievementType;
    }

    public AchievementManager.ACHIEVEMENT_TYPE GetAchievementType()
    {
        return achievementType;
    }
    #endregion

    /// <summary>
    /// Needs two boxed ints, limit then achieved time; with fewer items or any other type it
    /// returns without doing anything, and items after the second are ignored.
    /// </summary>
    public void HandleStats(params object[] dataItems)
    {
        if (dataItems.Length < 2)
            return;

        int levelTimelimit;
        int achievedTime;

        object dataPoint = dataItems[0];
        // The is-int test rejects boxed floats or longs, so a time passed as a float never unlocks
        // this.
        if (dataPoint is int)
        {
            levelTimelimit = (int)dataPoint;
        }
        else
        {
            return;
        }

        dataPoint = dataItems[1];
        if (dataPoint is int)
        {
            achievedTime = (int)dataPoint;
        }
        else
        {
            return;
        }

        // Example: limit 120 and achieved 125 give offset 5, which unlocks; 127 gives 7, which
        // fails the strict upper test; 119 gives -1, which fails the lower test.
        int achievementOffsetFromTimelimit = achievedTime - levelTimelimit;

        if (UNLOCK_THRESHOLD_LOW <= achievementOffsetFromTimelimit && achievementOffsetFromTimelimit < UNLOCK_THRESHOLD_HIGH)
        {
            platformAchievementHandler.UnlockInstantly(achievementType);
        }
    }
}
