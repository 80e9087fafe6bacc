/// <summary>
/// Defines the logic for unlocking achievements based on stats.
/// </summary>
public class AchievementGetARaise : IAchievement
{
    private AchievementManager.ACHIEVEMENT_TYPE achievementType;
    /// <summary>
    /// Stat key that receives the value; the unlock itself is left to the platform's stat rules.
    /// </summary>
    private AchievementManager.STATS_TYPE statsEndPoint;
    private IPlatformAchievementHandler platformAchievementHandler; //Handler for communicating with platform-specific achievements
    #region Private Functions
    public AchievementGetARaise(AchievementManager.STATS_TYPE _statsEndPoint, AchievementManager.ACHIEVEMENT_TYPE _achievementType, IPlatformAchievementHandler _platformAchievementHandler)
    {
        statsEndPoint = _statsEndPoint;
        platformAchievementHandler = _platformAchievementHandler;
        achievementType = _achievementType;
    }
    #endregion

    /// <summary>
    /// Sends dataItems[0] as the new absolute stat value instead of adding it to a running total;
    /// an empty array or a value that is not a boxed int makes the index or unboxing cast throw.
    /// </summary>
    public void HandleStats(params object[] dataItems)
    {
        platformAchievementHandler.SendStatsInt(statsEndPoint, (int)dataItems[0]);
    }

    public AchievementManager.ACHIEVEMENT_TYPE GetAchievementType()
    {
        return achievementType;
    }
}
