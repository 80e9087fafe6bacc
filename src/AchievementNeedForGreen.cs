/// <summary>
/// Defines the logic for unlocking achievements based on stats.
/// </summary>
public class AchievementNeedForGreen : IAchievement
{
    private AchievementManager.ACHIEVEMENT_TYPE achievementType;
    private AchievementManager.STATS_TYPE statsEndPoint;
    private IPlatformAchievementHandler platformAchievementHandler; //Handler for communicating with platform-specific achievements
    #region Private Functions
    public AchievementNeedForGreen(AchievementManager.STATS_TYPE _statsEndPoint, AchievementManager.ACHIEVEMENT_TYPE _achievementType, IPlatformAchievementHandler _platformAchievementHandler)
    {
        statsEndPoint = _statsEndPoint;
        platformAchievementHandler = _platformAchievementHandler;
        achievementType = _achievementType;
    }

    public AchievementManager.ACHIEVEMENT_TYPE GetAchievementType()
    {
        return achievementType;
    }
    #endregion

    /// <summary>
    /// Recieves statistics and determines if an achievement should be unlocked
    /// </summary>
    /// <param name="dataItems">Represents the total note usage in a level</param>
    public void HandleStats(params object[] dataItems)
    {
        // The value replaces the stored stat and nothing is summed here, so the caller must pass
        // the total the stat should hold. Empty or non-int input throws.
        platformAchievementHandler.SendStatsInt(statsEndPoint, (int)dataItems[0]);
    }
}
