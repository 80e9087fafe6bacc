/*
 * When an object tagged Player enters, updates the SPACE_SPRINKLE achievement's stats if the
 * manager and achievement exist.
 */
using UnityEngine;

public class DecompressionPlayerTrigger : MonoBehaviour
{
    private void OnTriggerEnter(Collider _other)
    {
        if (_other.CompareTag("Player"))
        {
            IAchievement achievement = AchievementManager.Instance?.GetAchievement(AchievementManager.ACHIEVEMENT_TYPE.SPACE_SPRINKLE);

            achievement?.HandleStats();
        }
    }
}
