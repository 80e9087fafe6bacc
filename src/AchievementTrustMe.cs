/// <summary>
/// Defines the logic for unlocking individual achievements.
/// </summary>
public class AchievementTrustMe : IAchievement
{
    private AchievementManager.ACHIEVEMENT_TYPE achievementType;
    private IPlatformAchievementHandler platformAchievementHandler; //Handler for communicating with platform-specific achievements

    #region Private Functions
    public AchievementTrustMe(AchievementManager.ACHIEVEMENT_TYPE _achievementType, IPlatformAchievementHandler _platformAchievementHandler)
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
    /// ForkliftForkBuddyCheck calls this without data once a player rides the fork of a driven
    /// forklift that is half-way up; the unlock is asked for at once.
    /// </summary>
    public void HandleStats(params object[] dataItems)
    {
        platformAchievementHandler.UnlockInstantly(achievementType);
    }
}
