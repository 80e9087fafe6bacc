/// <summary>
/// Defines the logic for unlocking individual achievements.
/// </summary>
public class AchievementConveyorsDayOff : IAchievement
{
    /// <summary>
    /// Static, so one flag is shared by every instance and set from outside; no code in this class
    /// writes it, so it stays as the last writer left it.
    /// </summary>
    public static bool wasAnyEquipmentUsed = false;
    private AchievementManager.ACHIEVEMENT_TYPE achievementType;
    private IPlatformAchievementHandler platformAchievementHandler; //Handler for communicating with platform-specific achievements

    #region Private Functions
    public AchievementConveyorsDayOff(AchievementManager.ACHIEVEMENT_TYPE _achievementType, IPlatformAchievementHandler _platformAchievementHandler)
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
    /// Arguments are ignored; the decision rests only on the flag's value at the moment of this
    /// call.
    /// </summary>
    public void HandleStats(params object[] dataItems)
    {
        if (wasAnyEquipmentUsed == false)
            platformAchievementHandler.UnlockInstantly(achievementType);
    }
}
