/// <summary>
/// Defines the logic for unlocking achievements based on stats.
/// </summary>
public class AchievementCoffeeAddict : IAchievement
{
    private AchievementManager.ACHIEVEMENT_TYPE achievementType;
    private AchievementManager.STATS_TYPE statsEndPoint;
    private IPlatformAchievementHandler platformAchievementHandler; //Handler for communicating with platform-specific achievements

    #region Private Functions
    public AchievementCoffeeAddict(AchievementManager.STATS_TYPE _statsEndPoint, AchievementManager.ACHIEVEMENT_TYPE _achievementType, IPlatformAchievementHandler _platformAchievementHandler)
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
    /// <param name="dataItems">Coffee used in the level (argument[0] expected to be an integer).</param>
    public void HandleStats(params object[] dataItems)
    {
        // The value replaces the stat rather than adding to a stored total. An empty call throws
        // IndexOutOfRangeException and a non-int first item throws InvalidCastException.
        platformAchievementHandler.SendStatsInt(statsEndPoint, (int)dataItems[0]);
    }
}
