/// <summary>
/// Defines the logic for unlocking achievements based on stats. Each level there's a check for successful order.
/// </summary>
public class AchievementGettingHandOfIt : IAchievement
{
    private AchievementManager.ACHIEVEMENT_TYPE achievementType;
    private AchievementManager.STATS_TYPE statsEndPoint;
    private IPlatformAchievementHandler platformAchievementHandler; //Handler for communicating with platform-specific achievements
    #region Private Functions
    public AchievementGettingHandOfIt(AchievementManager.STATS_TYPE _statsEndPoint, AchievementManager.ACHIEVEMENT_TYPE _achievementType, IPlatformAchievementHandler _platformAchievementHandler)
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

    public void HandleStats(params object[] dataItems)
    {
        // The value passed becomes the stat as is, with no running total kept here. Missing
        // arguments or a non-int first item throw, unlike AchievementBoxBuster, which returns.
        platformAchievementHandler.SendStatsInt(statsEndPoint, (int)dataItems[0]);
    }
}
