/// <summary>
/// Defines the logic for unlocking individual achievements.
/// </summary>
public class AchievementSpaceSprinkle : IAchievement
{
    private AchievementManager.ACHIEVEMENT_TYPE achievementType;
    private IPlatformAchievementHandler platformAchievementHandler; //Handler for communicating with platform-specific achievements

    #region Private Functions
    public AchievementSpaceSprinkle(AchievementManager.ACHIEVEMENT_TYPE _achievementType, IPlatformAchievementHandler _platformAchievementHandler)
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
        // Arguments are ignored and each call forwards an unlock to the platform handler, so the
        // condition for this feat must be checked before calling.
        platformAchievementHandler.UnlockInstantly(achievementType);
    }
}
