/// <summary>
/// Defines the logic for unlocking individual achievements. Unlocks if race mode is completed within a set amount of timed dependant on gamemode.
/// </summary>
public class AchievementMechanicsMenace : IAchievement
{
    private const int SINGLEPLAYER_RACE_THRESHOLD = 10; 
    /// <summary>
    /// Both limits are strict: a coop time of exactly 8.67 or a solo time of exactly 10 does not
    /// unlock. Coop has the tighter limit.
    /// </summary>
    private const float COOP_RACE_THRESHOLD = 8.67f;
    private AchievementManager.ACHIEVEMENT_TYPE achievementType;
    private IPlatformAchievementHandler platformAchievementHandler; //Handler for communicating with platform-specific achievements

    #region Private Functions
    public AchievementMechanicsMenace(AchievementManager.ACHIEVEMENT_TYPE _achievementType, IPlatformAchievementHandler _platformAchievementHandler)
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
    /// Recieves statistics and determines if an achievement should be unlocked
    /// </summary>
    /// <param name="_dataItems">The amount of time taken to race (argument[0] expected to be a float) and gamemode (argument[1] expected to be a boolean true meaning coop or false meaning singleplayer).</param>
    public void HandleStats(params object[] _dataItems)
    {
        // Unboxing needs an exact boxed float and bool; an int or double time, or fewer than two
        // items, throws.
        float achievedTime = (float)_dataItems[0];
        bool isCoop = (bool)_dataItems[1];
        if (isCoop)
        {
            if (achievedTime < COOP_RACE_THRESHOLD)
            {
                platformAchievementHandler.UnlockInstantly(achievementType);
                return;
            }
        }
        else
        {
            if (achievedTime < SINGLEPLAYER_RACE_THRESHOLD)
            {
                platformAchievementHandler.UnlockInstantly(achievementType);
                return;
            }
        }
    }
}
