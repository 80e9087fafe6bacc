/// <summary>
/// Defines the logic for unlocking individual achievements. Unlocks if level was completed with no conveyors running.
/// </summary>
public class AchievementEnvironmentalFriendly : IAchievement
{
    private AchievementManager.ACHIEVEMENT_TYPE achievementType;
    private IPlatformAchievementHandler platformAchievementHandler; //Handler for communicating with platform-specific achievements

    #region Private Functions
    public AchievementEnvironmentalFriendly(AchievementManager.ACHIEVEMENT_TYPE _achievementType, IPlatformAchievementHandler _platformAchievementHandler)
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
    /// <param name="dataItems">All LevelStages (the argument array itself expected to be an array of LevelStages)</param>
    public void HandleStats(params object[] dataItems)
    {
        // The params array itself must be a LevelStage[] passed directly; passing stages as
        // separate arguments builds an object[], fails the cast and returns.
        LevelStage[] levelStages = dataItems as LevelStage[];
        if (levelStages == null)
            return;

        if(IsLevelCompletedWithConveyorsDisabled(levelStages))
            platformAchievementHandler.UnlockInstantly(achievementType);
    }

    private bool IsLevelCompletedWithConveyorsDisabled(LevelStage[] _levelStages)
    {
        // An empty stage list, or stages with no conveyors, counts as having none running and
        // unlocks.
        foreach (LevelStage levelStage in _levelStages)
        {
            foreach (Conveyer conveyer in levelStage.ReturnStageConveyors())
            {
                if (conveyer.ReturnConveyerState() == Conveyer.CONVEYER_STATE.RUNNING)
                {
                    return false;
                }
            }
        }

        return true;
    }
}
