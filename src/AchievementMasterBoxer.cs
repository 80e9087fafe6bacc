/// <summary>
/// Defines the logic for unlocking achievements based on stats. Will always add to current stat. 
/// </summary>
public class AchievementMasterBoxer : IAchievement
{
    /// <summary>
    /// Seeded from the stored stat when constructed, so totals carry across sessions; e.g. stored
    /// 100 plus a call with 5 sends 105.
    /// </summary>
    private int boxesFoldedPacked;
    private AchievementManager.ACHIEVEMENT_TYPE achievementType;
    private AchievementManager.STATS_TYPE statsEndPoint;
    private IPlatformAchievementHandler platformAchievementHandler; //Handler for communicating with platform-specific achievements

    #region Private Functions
    public AchievementMasterBoxer(AchievementManager.STATS_TYPE _statsEndPoint, AchievementManager.ACHIEVEMENT_TYPE _achievementType, IPlatformAchievementHandler _platformAchievementHandler)
    {
        statsEndPoint = _statsEndPoint;
        platformAchievementHandler = _platformAchievementHandler;
        achievementType = _achievementType;
        LoadStoredStats();
    }

    private void LoadStoredStats()
    {
        boxesFoldedPacked = platformAchievementHandler.RequestStatsInt(statsEndPoint);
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
    /// <param name="dataItems">The amount of boxes created (argument[0] expected to be an integer)</param>
    public void HandleStats(params object[] dataItems)
    {
        // There is no guard here: an empty call or a non-int first item throws, and the total is
        // left unchanged.
        boxesFoldedPacked += (int)dataItems[0];
        platformAchievementHandler.SendStatsInt(statsEndPoint, boxesFoldedPacked);
    }
}
