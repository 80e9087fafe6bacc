/*
 * Drops a wave of bombs near live players. Start fills a pool of twenty inactive bombs, and
 * StartSpawning allows twenty spawns. Update takes one bomb from the pool every 0.75 seconds of
 * IDLE time, and exploded bombs come back through AddToPool.
 */
using System.Collections.Generic;
using UnityEngine;

public class TimerBombManager : MonoBehaviour
{
    //------------------------------ CONST FIELDS ------------------------------//
    private const float SPAWN_RATE = 0.75f; 
    private const int BOMB_COUNT = 20; 

    //------------------------------ NF FIELDS ------------------------------//
    int bombsToSpawnCount;
    bool isActive;
    float spawnDelta;

    //------------------------------ SF FIELDS ------------------------------//
    [SerializeField]
    TimerBomb bomb;

    //------------------------------ NF FIELDS ------------------------------//
    List<TimerBomb> availableBombPool;

    private void Start()
    {
        CreatePool();
    }

    public void StartSpawning()
    {
        isActive = true;
        spawnDelta = 0f;
        bombsToSpawnCount = BOMB_COUNT;
    }

    public void AddToPool(TimerBomb _bomb)
    {
        availableBombPool.Add(_bomb);
    }

    private void CreatePool()
    {
        availableBombPool = new List<TimerBomb>();

        // The pool size equals the spawn count, so a whole wave can be placed without waiting for
        // bombs to return.
        for (int i = 0; i < BOMB_COUNT; i++)
        {
            var _bomb = Instantiate(bomb);
            _bomb.SetManager(this);
            _bomb.gameObject.SetActive(false);
            availableBombPool.Add(_bomb);
        }
    }

    private Vector3 GetTargetToAttack()
    {
        List<Player> _livePlayers = new List<Player>();
        var _mirror = PlayerManager.ReturnPlayers();
        for (int i = 0; i < _mirror.Length; i++)
        {
            if (_mirror[i].GetPlayerState() != Player.PLAYER_STATE.Dead)
                _livePlayers.Add(_mirror[i]);
        }

        if (_livePlayers.Count == 0) return Vector3.zero;

        // The target is a random live player's position, offset by up to 2 units on x and z;
        // Vector3.zero signals that no player is alive.
        return _livePlayers[Random.Range(0,_livePlayers.Count)].ReturnPosition()+ new Vector3(Random.Range(-2f, 2f), 0f, Random.Range(-2f, 2f));
    }

    private void Update()
    {
        if (GameManager.m_instance == null || GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE)
        {
            return;
        }

        if (!isActive) return;

        if(bombsToSpawnCount > 0)
        {
            spawnDelta += Time.deltaTime;
            if (spawnDelta >= SPAWN_RATE)
            {
                // With an empty pool spawnDelta keeps growing, so the next returned bomb is placed
                // on the next frame.
                if (availableBombPool.Count > 0)
                {
                    var _getTarget = GetTargetToAttack();
                    // With nobody alive the frame is skipped without resetting the timer or the
                    // count, so spawning resumes as soon as a player is alive.
                    if (_getTarget == Vector3.zero) return;
                    
                    // The bomb is enabled and armed before it is moved onto the target; the count
                    // drops only when a bomb is actually placed.
                    availableBombPool[0].gameObject.SetActive(true);
                    availableBombPool[0].SetActive();
                    availableBombPool[0].transform.position = _getTarget;
                    spawnDelta = 0f;
                    bombsToSpawnCount--;
                    //---
                    availableBombPool.RemoveAt(0);
                }

            }


        }

    }

}
