/// <summary>
/// Defines the logic for unlocking individual achievements.
/// </summary>
public class AchievementCareAboutPlanet : IAchievement
{
    private AchievementManager.ACHIEVEMENT_TYPE achievementType;
    private IPlatformAchievementHandler platformAchievementHandler; //Handler for communicating with platform-specific achievements

    #region Private Functions
    public AchievementCareAboutPlanet(AchievementManager.ACHIEVEMENT_TYPE _achievementType, IPlatformAchievementHandler _platformAchievementHandler)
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
        // No condition is checked here; every call goes to the platform, even with no arguments,
        // so the caller must only call this once the feat is done.
        platformAchievementHandler.UnlockInstantly(achievementType);
    }
}
