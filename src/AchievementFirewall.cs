/// <summary>
/// Defines the logic for unlocking individual achievements.
/// </summary>
public class AchievementFirewall : IAchievement
{
    private AchievementManager.ACHIEVEMENT_TYPE achievementType;
    private IPlatformAchievementHandler platformAchievementHandler; //Handler for communicating with platform-specific achievements

    #region Private Functions
    public AchievementFirewall(AchievementManager.ACHIEVEMENT_TYPE _achievementType, IPlatformAchievementHandler _platformAchievementHandler)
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
        // No check happens here; arguments are ignored and every call is forwarded to the platform
        // handler, so the caller alone decides when the feat is earned.
        platformAchievementHandler.UnlockInstantly(achievementType);
    }
}
