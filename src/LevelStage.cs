/*
 * Runs one stage of a level. Init totals the boxes on the stage's conveyors, derives three star
 * thresholds and prepares the exit points. StartStage hands control to the players and starts the
 * auto-start conveyors. Complete saves the results and, on the final or chosen stage, ends the
 * level. On other stages a delayed flag lets Update poll CheckPlayersCanExit each frame until
 * every exit point holds a player; that opens the door, walks the players through and, via
 * ExitStage, advances GameManager and starts the next stage. The static playersInTransitNextStage
 * is shared by all stages and stays true from that exit until the next StartStage.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using FMODUnity;
using UnityEngine.Playables;
using FMOD;
using FMOD.Studio;

public class LevelStage : MonoBehaviour
{
    private const string STAGE_COMPLETE_SOUND = "stageComplete";
    private const float STAGE_COMPLETE_DELAY = 1.5f;
    /// <summary>
    /// Static, so it is shared by every stage: CheckPlayersCanExit sets it when players start
    /// leaving, and StartStage clears it.
    /// </summary>
    public static bool playersInTransitNextStage = false;
    /// <summary>
    /// Box counts needed for one, two and three stars, filled by Init; the last entry always equals
    /// allStageBoxes.
    /// </summary>
    public int[] boxRequirementForEachStar {get; protected set;}
    public int starsEarned
    {
        get { return starsEarnedPointer; }
        // Every assignment of one or more stars fires OnStarEarnedEvent when it has subscribers,
        // including restores from LevelStageSaveData.SetSavedDataToStages; assigning zero fires
        // nothing.
        set
        {
            starsEarnedPointer = value;
            if (starsEarnedPointer >= 1 && OnStarEarnedEvent != null)
            {
                OnStarEarnedEvent();
            }
        }
    }
    public float timeSpent { get; set; }
    public int boxesShipped { get; set; }
    public int boxesDestroyed { get; set; }
    public int allStageBoxes { get; set; }

    public LevelStageBounds StageBounds { get; protected set; }
    public Conveyer[] AllConveyers { get; protected set; }

    private int starsEarnedPointer;

    public delegate void OnStarEarned();
    public OnStarEarned OnStarEarnedEvent;

    [SerializeField] Conveyer[] m_allConveyers;
    [SerializeField] LevelStageBounds stageBounds;
    [SerializeField] Door m_doorToOpen;
    [SerializeField] BoxCollider m_bounds;
    [SerializeField] BoxCollider m_spBounds;
    /// <summary>
    /// Each entry pairs the spot where a player stands to leave with the spot where that player
    /// enters the next stage; in single player Init cuts the list down to one entry.
    /// </summary>
    [SerializeField] List<LeavingTarget> leavingTargets;
    [SerializeField] Transform m_spawnPointCont;

    [SerializeField] private int stageStartingObjective;
    [SerializeField] private int stageStartingDialogLine;

    [SerializeField, Header("LEAVE 0 IF NO EXTRA BOXES GIVEN")] private int boxesGiven;

    /// <summary>
    /// Boats that SwimAway once the players exit this stage.
    /// </summary>
    [SerializeField] Boat[] boatsAssigned;

    [Serializable]
    public class LeavingTarget
    {
        public Transform m_stageLeavePoint;
        public Transform m_nextStageEnterPoint;
        [HideInInspector] public Player m_playerInRange;
        [HideInInspector] public InteractionBubble m_bubble;
    }

    CabinsManager cabinsMgr;

    /// <summary>
    /// isStageStarted is set by StartStage and cleared by the first full Complete. isStageFinished
    /// is set after a delay when a non-final stage completes. leavingStage and stageIsLeft make the
    /// exit sequence run only once.
    /// </summary>
    bool isStageStarted = false, isStageFinished = false, leavingStage = false, stageIsLeft = false;

    int stageIndex;

    private void Awake()
    {
        StageBounds = stageBounds;
        AllConveyers = m_allConveyers;
    }

    public void Init(int _stageIndex)
    {
        stageIndex = _stageIndex;
        allStageBoxes = 0;
        cabinsMgr = GetComponent<CabinsManager>();

        for (int i = 0; i < m_allConveyers.Length; i++)
        {
            allStageBoxes += m_allConveyers[i].GetAllBoxesCount();
        }

        boxRequirementForEachStar = new int[3];
        // Each threshold is a third of the boxes, rounded up, then clamped between 40% and 70% of
        // the total (floored). With 10 boxes the per-star count is 4. One star needs 4-1=3, which
        // the clamp raises to 4. Two stars need 4+4-1=7, which stays 7. Three stars need all 10.
        // With zero boxes every threshold is 0.
        int boxNumPerStar = Mathf.CeilToInt(allStageBoxes / 3f);

        for (int i = 0; i < boxRequirementForEachStar.Length; i++)
        {
            if (i == boxRequirementForEachStar.Length - 1)
            {
                boxRequirementForEachStar[i] = allStageBoxes;
                break;
            }

            boxRequirementForEachStar[i] = Mathf.Clamp(boxNumPerStar + (i * boxNumPerStar) - 1, Mathf.FloorToInt(allStageBoxes * 0.4f), Mathf.FloorToInt(allStageBoxes * 0.7f));
        }

        bool multiplayer = GameManager.m_instance.GameMode == GameManager.GAME_MODE.LOCAL_COOP;
        for (int i = 0; i < leavingTargets.Count; i++)
        {
            // Co-op keeps every exit point, each with its own reach bubble.
            if (multiplayer)
                SetLeavingTargets(i);
            else if (i == 0)
            {
                SetLeavingTargets(i);
                // Single player keeps only the first exit point and moves it halfway toward the
                // second, so at least two entries must be configured.
                leavingTargets[0].m_stageLeavePoint.position = leavingTargets[0].m_stageLeavePoint.position + (leavingTargets[i + 1].m_stageLeavePoint.position - leavingTargets[0].m_stageLeavePoint.position) / 2;
            }
            else
            {
                // Removing shifts the next item into index i, so i steps back to look at it too.
                Destroy(leavingTargets[i].m_stageLeavePoint.gameObject);
                leavingTargets.RemoveAt(i);
                i--;
            }
        }
    }

    public void SetCustomStartPoint(Vector3 _pos, int _index)
    {
        // Spawn points are children of m_spawnPointCont, ordered by player index; _index must be
        // below its child count.
        m_spawnPointCont.GetChild(_index).position = _pos;
    }
    public Vector3 ReturnSpawnPoint(int _index)
    {
        return m_spawnPointCont.GetChild(_index).position;
    }

    public bool GetIsStageStarted()
    {
        return isStageStarted;
    }

    public void StartStage()
    {
        // The FMOD global parameter takes the 1-based stage number; stageIndex 1 sends 2.
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Stage # (1-3)", stageIndex + 1);

        Elevator.SetLevelElevatorsOff();
        playersInTransitNextStage = false;
        isStageStarted = true;
        Player[] allPlayers = PlayerManager.ReturnPlayers();
        for (int i = 0; i < allPlayers.Length; i++)
        {
            allPlayers[i].ChangeState(Player.PLAYER_STATE.Running);
            allPlayers[i].enablePlayerMovement = true;
        }
        GameManager.enablePlayerInput = true;

        Conveyer.conveyorInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

        // The first stage's conveyors are not started here.
        if (stageIndex != 0)
        {
            SetConveyorsRunning();
        }

        if (cabinsMgr != null)
        {
            cabinsMgr.isActive = true;
        }

        // The next-stage and boss-start events are raised only when GameManager's current stage is
        // not the first.
        if (GameManager.ReturnCurrentStageIndex() != 0)
        {
            EventTracker.CallEvent(new EventTracker.GameEvent
                        (EventTracker.GameEvent.EVENT_TYPE.GO_TO_NEXT_STAGE));

            if (BossLevelMgr.instance != null)
            {
                EventTracker.CallEvent(new EventTracker.GameEvent(EventTracker.GameEvent.EVENT_TYPE.BOSS_STAGE_START));
            }
        }

        CameraController.m_instance.SetSplitscreenActive(splitscreenEnabled);

        AchievementConveyorsDayOff.wasAnyEquipmentUsed = false;
    }

    public int GetAllBoxesGiven()
    {
        return boxesGiven;
    }

    /// <summary>
    /// Can run many times. Each call refreshes the saved values, but only the first call while the
    /// stage is started finishes it.
    /// </summary>
    public void Complete()
    {
        // With a progress bar present and every box destroyed, IsStageFailed shows the failure
        // dialog and nothing is saved or finished.
        if (LevelProgressBar.instance != null && IsStageFailed())
        {
            return;
        }

        // Playing a single chosen stage writes no save data.
        if (!GameManager.specificStage)
        {
            LevelStageSaveData.SetStageValuesToSavedData(stageIndex, starsEarned, boxesShipped, allStageBoxes, Mathf.RoundToInt(timeSpent));
            LevelStageSaveData.lastTimer = (int)TimerUI.instance.GetCurrentTimer();
        }

        // A stage completes once; later calls (one per box a truck ships) only update its saved values.
        if (!isStageStarted)
            return;

        isStageStarted = false;

        for (int j = 0; j < m_allConveyers.Length; j++)
        {
            m_allConveyers[j].SetTruckDriveOff();
        }

        EventTracker.CallEvent(new EventTracker.GameEvent
                (EventTracker.GameEvent.EVENT_TYPE.STAGE_CLEARED));

        var achievement = AchievementManager.Instance?.GetAchievement(AchievementManager.ACHIEVEMENT_TYPE.CONVEYORS_DAY_OFF);
        achievement?.HandleStats();

        bool specificStageState = GameManager.specificStage && GameManager.specificStageIndex == stageIndex;
        // Index 2 is treated as the level's final stage; when a single stage was chosen, that
        // stage ends the level instead.
        if (stageIndex == 2 || specificStageState)
        {
            EventTracker.CallEvent(new EventTracker.GameEvent(EventTracker.GameEvent.EVENT_TYPE.LEVEL_COMPLETED));

            if (BossLevelMgr.instance != null && GameManager.specificStage)
            {
                // A chosen stage inside a boss level leaves through BossLevelMgr rather than the
                // level-complete screen.
                BossLevelMgr.LoadOutBossLevel();
                return;
            }

            WorldSpaceCanvas.LevelCompleteTrigger();
        }
        else
        {
            RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + STAGE_COMPLETE_SOUND);
            // After the sound, isStageFinished turns on STAGE_COMPLETE_DELAY seconds later, and
            // only then does Update start checking the exits.
            GameManager.m_instance.InvokeActionAfterTime(STAGE_COMPLETE_DELAY, () => { isStageFinished = true; });
        }
    }

    private void CheckPlayersCanExit()
    {
        bool everyPlayersInRange = true;

        for (int i = 0; i < leavingTargets.Count; i++)
        {
            LeavingTarget leavingTarget = leavingTargets[i];

            // The 0.5 radius matches the reach bubble created in SetLeavingTargets.
            Player[] playersInRange = PlayerManager.PlayersWithinRange(leavingTarget.m_stageLeavePoint.transform.position, .5f);

            if (playersInRange.Length != 0)
            {
                // Only the first player found near a point is recorded for it.
                if (leavingTarget.m_playerInRange == null || leavingTarget.m_playerInRange != playersInRange[0])
                {
                    leavingTarget.m_playerInRange = playersInRange[0];
                }
            }
            else
            {
                leavingTarget.m_playerInRange = null;
                everyPlayersInRange = false;
            }

            // The bubble and the leave marker show only while nobody stands on that point.
            leavingTarget.m_bubble.SetActiveAndUpdate(playersInRange.Length == 0);
            leavingTarget.m_stageLeavePoint.gameObject.SetActive(playersInRange.Length == 0);
        }

        if (everyPlayersInRange && !leavingStage)
        {
            playersInTransitNextStage = true;
            GameManager.enablePlayerInput = false;
            leavingStage = true;
            m_doorToOpen.OpenDoorWithCallback(ExitStage);

            for (int i = 0; i < leavingTargets.Count; i++)
            {
                LeavingTarget leavingTarget = leavingTargets[i];

                // Each player's entry point becomes their spawn slot in the next stage, so a stage
                // must exist at stageIndex + 1. Every m_playerInRange is set here, because every
                // point held a player.
                GameManager.ReturnAllStages()[stageIndex + 1].SetCustomStartPoint(leavingTarget.m_nextStageEnterPoint.position, (int)leavingTarget.m_playerInRange.playerIndex);
                leavingTarget.m_playerInRange.SetMovingItself(leavingTarget.m_stageLeavePoint.position, leavingTarget.m_nextStageEnterPoint.position, null);
            }
        }
    }

    private void SetConveyorsRunning()
    {
        for (int i = 0; i < m_allConveyers.Length; i++)
        {
            if (m_allConveyers[i].IsAutoStart == true)
            {
                m_allConveyers[i].SetConveyorRunning(true);
            }
        }
    }

    /// <summary>
    /// Pausing stores each conveyor's state in initialState and sets it to IDLE; unpausing restores
    /// the stored state. Two pauses in a row store IDLE as the state to restore.
    /// </summary>
    public void SetAllConveyorsPaused(bool _state)
    {
        for (int i = 0; i < m_allConveyers.Length; i++)
        {
            if (_state == true)
            {
                m_allConveyers[i].initialState = m_allConveyers[i].ReturnConveyerState();
                m_allConveyers[i].ChangeConveyerState(Conveyer.CONVEYER_STATE.IDLE);
            }
            else
            {
                m_allConveyers[i].ChangeConveyerState(m_allConveyers[i].initialState);
            }
        }
    }

    bool IsStageFailed()
    {
        // The stage fails only when every box is destroyed: 10 of 10 fails, 9 of 10 does not.
        if (boxesDestroyed == allStageBoxes)
        {
            string[] allPhrases = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.STAGE_FAILED);
            // The dialog shows one randomly picked phrase followed by the array's last phrase.
            string phrase01 = allPhrases[UnityEngine.Random.Range(0, allPhrases.Length - 2)];
            string phrase02 = allPhrases[allPhrases.Length - 1];

            allPhrases = new string[] { phrase01, phrase02 };

            Dialog.OnDialogEndAction myAction = null;
            // When the dialog ends, the restart-from-checkpoint flag is set first, then the game
            // returns to level selection.
            myAction += delegate () { GameManager.restartFromCheckpoint = true; };
            myAction += delegate () { GameManager.m_instance.ReturnToLevelSelection(true); };

            // While paused, the dialog waits until the pause screen closes.
            if (GameManager.m_instance.levelState == GameManager.LEVEL_STATE.PAUSED)
            {
                PauseScreen.GetInstance().AddActionAfterPausePopOff(delegate ()
                {
                    Dialog.SetDialogUI(true, allPhrases, myAction);
                });
            }
            else
            {
                Dialog.SetDialogUI(true, allPhrases, myAction);
            }

            return true;
        }

        return false;
    }

    [SerializeField] bool splitscreenEnabled;

    [SerializeField, Header("TESTING PURPOSE")] bool completeStage;

    public Conveyer[] ReturnStageConveyors()
    {
        return m_allConveyers;
    }

    public BoxCollider ReturnBounds()
    {
        return m_bounds;
    }

    public float GetCamMaxY()
    {
        return stageBounds.MaxCameraY;
    }

    public BoxCollider GetSPBounds()
    {
        return m_spBounds;
    }

    public bool GetSplitscreenState()
    {
        return splitscreenEnabled;
    }

    public int GetStageObjectiveIndex()
    {
        return stageStartingObjective;
    }

    private void OnValidate()
    {
        // OnValidate runs on Inspector edits, so ticking completeStage calls Complete from the
        // editor.
        if (completeStage)
        {
            Complete();
        }
    }

    public int GetStageStartingDialogLine()
    {
        return stageStartingDialogLine;
    }

    void ExitStage()
    {
        if (!stageIsLeft)
        {
            stageIsLeft = true;
            m_doorToOpen.CloseDoor(null);
            Player[] allPlayers = PlayerManager.ReturnPlayers();

            for (int i = 0; i < leavingTargets.Count; i++)
            {
                LeavingTarget leavingTarget = leavingTargets[i];

                Player.MovingItselfFinished myAction = null;

                // Only the first player gets a finish callback, so StartStage runs once. The
                // current stage is looked up when the callback runs, not when it is built.
                if (i == 0)
                {
                    myAction = delegate ()
                    {
                        GameManager.ReturnCurrentLevelStage().StartStage();
                    };
                }

                // Start and end are both the entry point, so players continue from wherever the
                // first movement left them.
                leavingTarget.m_playerInRange.SetMovingItself(leavingTarget.m_nextStageEnterPoint.position, leavingTarget.m_nextStageEnterPoint.position, myAction);
            }

            for (int i = 0; i < boatsAssigned.Length; i++)
            {
                boatsAssigned[i].SwimAway();
            }

            // Advances GameManager to the next stage.
            GameManager.SetNextStage();
        }
    }

    void SetLeavingTargets(int _index)
    {
        LeavingTarget leavingTarget = leavingTargets[_index];

        leavingTarget.m_stageLeavePoint.gameObject.SetActive(false);
        // The 0.5 reach radius matches the distance check in CheckPlayersCanExit.
        leavingTarget.m_bubble = new InteractionBubble(leavingTarget.m_stageLeavePoint, 0.5f, KeyBindPopup.ACTION.REACH);
        leavingTarget.m_bubble.SetInactive();
    }

    private void Update()
    {
        if (isStageFinished && !leavingStage)
        {
            CheckPlayersCanExit();
        }
    }

    void ChangeSpawnPointPos(Vector3 _pos, Player.PLAYER_INDEX _index)
    {
        m_spawnPointCont.GetChild((int)_index).position = _pos;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Entering this stage's trigger moves the player's spawn slot to their current position.
        if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            Player[] allPlayers = PlayerManager.ReturnPlayers();

            for (int i = 0; i < allPlayers.Length; i++)
            {
                if (allPlayers[i].gameObject == other.gameObject)
                {
                    ChangeSpawnPointPos(allPlayers[i].transform.position, allPlayers[i].playerIndex);
                    return;
                }
            }
        }
    }
}
