/// <summary>
/// Defines the logic for unlocking individual achievements.
/// </summary>
public class AchievementSafetyViolation : IAchievement
{
    /// <summary>
    /// Achievement key passed in by the manager; HandleStats unlocks exactly this type.
    /// </summary>
    private AchievementManager.ACHIEVEMENT_TYPE achievementType;
    private IPlatformAchievementHandler platformAchievementHandler; //Handler for communicating with platform-specific achievements

    #region Private Functions
    /// <summary>
    /// Needs no stat key, since the unlock is a single flag rather than a counted value.
    /// </summary>
    public AchievementSafetyViolation(AchievementManager.ACHIEVEMENT_TYPE _achievementType, IPlatformAchievementHandler _platformAchievementHandler)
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
    /// Unlocks on every call and ignores dataItems, so the caller must invoke it only once the
    /// condition has happened; repeat calls simply request the unlock again.
    /// </summary>
    public void HandleStats(params object[] dataItems)
    {
        platformAchievementHandler.UnlockInstantly(achievementType);
    }
}
