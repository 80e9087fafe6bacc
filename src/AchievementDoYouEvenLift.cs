/// <summary>
/// Defines the logic for unlocking individual achievements. Unlocks when the level at LEVEL_INDEX is completed.
/// </summary>
public class AchievementDoYouEvenLift : IAchievement
{
    private const int LEVEL_INDEX = 6;
    private AchievementManager.ACHIEVEMENT_TYPE achievementType;
    private IPlatformAchievementHandler platformAchievementHandler; //Handler for communicating with platform-specific achievements

    #region Private Functions
    public AchievementDoYouEvenLift(AchievementManager.ACHIEVEMENT_TYPE _achievementType, IPlatformAchievementHandler _platformAchievementHandler)
    {
        platformAchievementHandler = _platformAchievementHandler;
        achievementType = _achievementType;
    }

    public AchievementManager.ACHIEVEMENT_TYPE GetAchievementType()
    {
        return achievementType;
    }
    #endregion

    public void HandleStats(params object[] dataItems)
    {
        // Checks the saved data of the current slot rather than the arguments, so any call after
        // level 6 is recorded as completed unlocks it, even when another level was played.
        if(GameSaveData.ReturnCurrentSlotLevelData().IsLevelCompleted(LEVEL_INDEX))
            platformAchievementHandler.UnlockInstantly(achievementType);
    }
}
