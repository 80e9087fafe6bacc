/*
 * Miss makes the boss laugh, stop patrolling and block box spawns, then slide to x = 0 and call
 * PrepForAttack.
 */
using UnityEngine;

public class BossMissZone : MonoBehaviour    
{
    [SerializeField] BossPhysics bossPhys;

    [SerializeField] Boss boss;

    public void Miss()
    {
        bossPhys.SetHappy();
        boss.SetState(Boss.BOSS_STATE.OFFENSIVE);
        bossPhys.SetOnPatrool(false);
        bossPhys.MoveToPosition(0f, boss.PrepForAttack);
        boss.canSpawnBox = false;
    }


}
