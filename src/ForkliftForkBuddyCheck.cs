/*
 * Awards the TRUST_ME_I_GOT_THIS achievement stats once, when a Player-tagged collider is inside
 * this trigger while a second player has joined, the linked forklift has a driver and its fork is
 * above half height.
 */
using UnityEngine.Scripting;

using UnityEngine;

public class ForkliftForkBuddyCheck : MonoBehaviour
{
    [SerializeField] ForkliftController controller;
    bool isPlayerOnFork;
    /// <summary>
    /// Cleared after the first award, so stats are reported at most once per component.
    /// </summary>
    bool canUpdate = true;
    private void OnTriggerEnter(Collider _other)
    {
        if (_other.CompareTag("Player") && GameSettings.isP2Joined)
        {
            isPlayerOnFork = true;
        }
    }
    private void OnTriggerExit(Collider _other)
    {
        if (_other.CompareTag("Player") && GameSettings.isP2Joined)
        {
            isPlayerOnFork = false;
        }
    }
    void Update()
    {
        if(!isPlayerOnFork)
        {
            return;
        }
        bool isPlayerDriving = controller.IsDriving;
        bool isFinishedUp = controller.IsForkHalfWayUp();
        if (isPlayerDriving && isFinishedUp && canUpdate)
        {
            canUpdate = false;
            AchievementManager.Instance?.GetAchievement(AchievementManager.ACHIEVEMENT_TYPE.TRUST_ME_I_GOT_THIS)?.HandleStats();
        }
    }
}
