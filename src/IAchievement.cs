/*
 * Contract for an achievement that reports its type and takes stat updates as arbitrary data
 * items.
 */
using UnityEngine;

public interface IAchievement
{
    AchievementManager.ACHIEVEMENT_TYPE GetAchievementType();
    void HandleStats(params object[] dataItems);
}
