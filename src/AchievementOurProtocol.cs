/// <summary>
/// Defines the logic for unlocking achievements based on stats. Will always add to current stat.
/// </summary>
public class AchievementOurProtocol : IAchievement
{
    private AchievementManager.ACHIEVEMENT_TYPE achievementType;
    private AchievementManager.STATS_TYPE statsEndPoint;
    private IPlatformAchievementHandler platformAchievementHandler; //Handler for communicating with platform-specific achievements

    /// <summary>
    /// Starts at 0 but is overwritten from the stored stat in the constructor, so the count
    /// continues across sessions.
    /// </summary>
    private int totalBoxesThrown = 0;

    #region Private Functions
    public AchievementOurProtocol(AchievementManager.STATS_TYPE _statsEndPoint, AchievementManager.ACHIEVEMENT_TYPE _achievementType, IPlatformAchievementHandler _platformAchievementHandler)
    {
        statsEndPoint = _statsEndPoint;
        platformAchievementHandler = _platformAchievementHandler;
        achievementType = _achievementType;
        LoadStoredStats();
    }

    private void LoadStoredStats()
    {
        totalBoxesThrown = platformAchievementHandler.RequestStatsInt(statsEndPoint);
    }

    /// <summary>
    /// Returns the achievement type of the current achievement handler.
    /// </summary>
    /// <returns>Returns the achievement type.</returns>
    public AchievementManager.ACHIEVEMENT_TYPE GetAchievementType()
    {
        return achievementType;
    }
    #endregion

    /// <summary>
    /// Recieves statistics and determines if an achievement should be unlocked
    /// </summary>
    /// <param name="dataItems">Boxes thrown by the mainframe (argument[0] expected to be an integer).</param>
    public void HandleStats(params object[] dataItems)
    {
        // Adds to the running total before sending it, e.g. 12 stored plus 3 thrown sends 15. A
        // missing or non-int item throws before the total changes.
        totalBoxesThrown += (int)dataItems[0];

        platformAchievementHandler.SendStatsInt(statsEndPoint, totalBoxesThrown);
    }
}
