/// <summary>
/// Platform bridge for achievements and stats: it unlocks an achievement at once, and reads or
/// writes integer and float stats keyed by AchievementManager enums.
/// </summary>
public interface IPlatformAchievementHandler
{
    
    void UnlockInstantly(AchievementManager.ACHIEVEMENT_TYPE _endPointName);

    int RequestStatsInt(AchievementManager.STATS_TYPE _endPointName);
    float RequestStatsFloat(AchievementManager.STATS_TYPE _endPointName);
    void SendStatsFloat(AchievementManager.STATS_TYPE _endPointName, float _data);
    void SendStatsInt(AchievementManager.STATS_TYPE _endPointName, int _data);
}
