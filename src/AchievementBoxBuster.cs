/// <summary>
/// Defines the logic for unlocking achievements based on stats. Will always add to current stat. 
/// </summary>
public class AchievementBoxBuster : IAchievement
{
    /// <summary>
    /// Running total seeded from the stored stat at construction, so counts carry across sessions.
    /// </summary>
    private int boxesSmashed;
    private AchievementManager.ACHIEVEMENT_TYPE achievementType;
    private AchievementManager.STATS_TYPE statsEndPoint;
    private IPlatformAchievementHandler platformAchievementHandler; //Handler for communicating with platform-specific achievements
    #region Private Functions
    public AchievementBoxBuster(AchievementManager.STATS_TYPE _statsEndPoint, AchievementManager.ACHIEVEMENT_TYPE _achievementType, IPlatformAchievementHandler _platformAchievementHandler)
    {
        statsEndPoint = _statsEndPoint;
        platformAchievementHandler = _platformAchievementHandler;
        achievementType = _achievementType;
        LoadStoredStats();
    }

    private void LoadStoredStats()
    {
        boxesSmashed = platformAchievementHandler.RequestStatsInt(statsEndPoint);
    }

    /// <summary>
    /// Returns the achievement type of the current achievement handler.
    /// </summary>
    /// <returns>Returns the achievement type.</returns>
    public AchievementManager.ACHIEVEMENT_TYPE GetAchievementType()
    {
        return achievementType;
    }
    #endregion

    /// <summary>
    /// Recieves statistics and determines if an achievement should be unlocked
    /// </summary>
    /// <param name="dataItems">Relevant statistics (argument[0] expected to be an integer)</param>
    public void HandleStats(params object[] dataItems)
    {
        // An empty call or a non-int first item returns without sending; only the first item is
        // read.
        if (dataItems.Length == 0)
            return;

        int amountToAdd;

        object dataPoint = dataItems[0];
        if (dataPoint is int)
        {
            amountToAdd = (int)dataPoint;
            // Adds to the total and sends the whole sum, e.g. stored 40 plus 3 sends 43. In
            // unchecked int arithmetic a sum past int.MaxValue wraps negative.
            boxesSmashed += amountToAdd;
        }
        else
        {
            return;
        }

        platformAchievementHandler.SendStatsInt(statsEndPoint, boxesSmashed);
    }
}
