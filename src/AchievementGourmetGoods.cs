/// <summary>
/// Defines the logic for unlocking individual achievements.
/// </summary>
public class AchievementGourmetGoods : IAchievement
{
    private AchievementManager.ACHIEVEMENT_TYPE achievementType;
    private IPlatformAchievementHandler platformAchievementHandler; //Handler for communicating with platform-specific achievements

    #region Private Functions
    public AchievementGourmetGoods(AchievementManager.ACHIEVEMENT_TYPE _achievementType, IPlatformAchievementHandler _platformAchievementHandler)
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
    /// Unlocks the achievement.
    /// </summary>
    /// <param name="dataItems">Not used.</param>
    public void HandleStats(params object[] dataItems)
    {
        // Every call unlocks, whatever is passed, so this must only be reached when the feat is
        // met; no stat is kept or checked here.
        platformAchievementHandler.UnlockInstantly(achievementType);
    }
}
