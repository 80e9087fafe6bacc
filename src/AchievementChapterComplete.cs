/// <summary>
/// Unlocks the achievement type given at construction on every HandleStats call and ignores the
/// arguments; the manager registers one instance per chapter type, while
/// TryUnlockChapterAchievements unlocks those same types straight through the platform handler.
/// </summary>
public class AchievementChapterComplete : IAchievement
{
    private AchievementManager.ACHIEVEMENT_TYPE achievementType;
    private IPlatformAchievementHandler platformAchievementHandler; //Handler for communicating with platform-specific achievements

    #region Private Functions
    public AchievementChapterComplete(AchievementManager.ACHIEVEMENT_TYPE _achievementType, IPlatformAchievementHandler _platformAchievementHandler)
    {
        platformAchievementHandler = _platformAchievementHandler;
        achievementType = _achievementType;
    }
    #endregion

    public void HandleStats(params object[] dataItems)
    {
        platformAchievementHandler.UnlockInstantly(achievementType);
    }

    public AchievementManager.ACHIEVEMENT_TYPE GetAchievementType() => achievementType;
}
