/// <summary>
/// Defines the logic for unlocking individual achievements.
/// </summary>
public class AchievementButterfingers : IAchievement
{
    private AchievementManager.ACHIEVEMENT_TYPE achievementType;
    private IPlatformAchievementHandler platformAchievementHandler; //Handler for communicating with platform-specific achievements

    #region Private Functions
    /// <summary>
    /// Keeps only the achievement key and the shared platform handler; there is no stat to load.
    /// </summary>
    public AchievementButterfingers(AchievementManager.ACHIEVEMENT_TYPE _achievementType, IPlatformAchievementHandler _platformAchievementHandler)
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
    /// Unlocks on every call whatever the arguments, even an empty array, so the caller alone
    /// decides when the condition is met.
    /// </summary>
    public void HandleStats(params object[] dataItems)
    {
        platformAchievementHandler.UnlockInstantly(achievementType);
    }
}
