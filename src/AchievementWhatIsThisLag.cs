/// <summary>
/// Achievement whose HandleStats ignores whatever data it is given and tells the platform handler
/// from its constructor to unlock its stored achievement type at once.
/// </summary>
public class AchievementWhatIsThisLag : IAchievement
{
    AchievementManager.ACHIEVEMENT_TYPE achievementType;

    IPlatformAchievementHandler platformAchievementHandler;

    public AchievementWhatIsThisLag(AchievementManager.ACHIEVEMENT_TYPE _achievementType, IPlatformAchievementHandler _platformAchievementHandler)
    {
        platformAchievementHandler = _platformAchievementHandler;
        achievementType = _achievementType;
    }

    public AchievementManager.ACHIEVEMENT_TYPE GetAchievementType()
    {
        return achievementType;
    }

    public void HandleStats(params object[] dataItems)
    {
        platformAchievementHandler.UnlockInstantly(achievementType);
    }
}
