/*
 * Sets up the boss scene and ends the boss level. Start records this component as instance and,
 * when gameplay is on (static flag, specific-stage mode or forceGameplay), swaps object sets and
 * fires the gameplay event; otherwise it stops the boss music. The static LoadOutBossLevel, called
 * by Boss on the final hit, grants achievements, gives every stage three stars, stops stage 2's
 * conveyors, saves the summed time and one second later fades out and loads the scene at
 * loadOutIndex. Other methods set the global FMOD "Boss State" parameter or static flags.
 */
using UnityEngine;

public class BossLevelMgr : MonoBehaviour
{
    [SerializeField] bool forceGameplay = false;
    /// <summary>
    /// Ticking this in the inspector runs LoadOutBossLevel through OnValidate.
    /// </summary>
    [SerializeField] bool loadOut = false;

    [Header("On Gameplay Event")]
    [SerializeField] GameObject[] itemsToDisable;
    [SerializeField] GameObject[] itemsToEnable;
    [SerializeField] UnityEngine.Events.UnityEvent eventOnGameplay;
    [SerializeField] int loadOutIndex = 0;
    [SerializeField] FMODUnity.StudioEventEmitter musicEmitter;
    public static bool isGameplay = false;
    public static BossLevelMgr instance;

    /// <summary>
    /// Static, so the flag lasts until the next load-out clears it.
    /// </summary>
    static bool died = false;
    public static void LoadOutBossLevel()
    {
        // FIREWALL is granted only if SetDeadForAchievement was not called since the last load-out
        // and the run is not a single-stage play.
        if (!died && !GameManager.specificStage)
        {
            AchievementManager.Instance?.GetAchievement(AchievementManager.ACHIEVEMENT_TYPE.FIREWALL)?.HandleStats();
        }

        AchievementManager.Instance?.GetAchievement(AchievementManager.ACHIEVEMENT_TYPE.WHAT_IS_THIS_LAG)?.HandleStats();

        died = false;

        GameManager.enablePlayerInput = false;

        LevelStage[] _allStages = GameManager.ReturnAllStages();
        for(int i = 0; i < _allStages.Length; i++)
        {
            // Every stage is recorded with 3 stars, whatever was earned.
            _allStages[i].starsEarned = 3;
        }

        TwoOptionPopUp.isActive = true;

        // Indexes 0 to 2 here and below need at least three stages.
        for (int i = 0; i < GameManager.ReturnAllStages()[2].ReturnStageConveyors().Length; i++)
        {
            GameManager.ReturnAllStages()[2].ReturnStageConveyors()[i].SetConveyorRunning(false);
        }

        GameManager.m_instance.RemoveOnDeviceChangeCallback();

        // Each stage time is rounded before summing, e.g. 10.4 + 20.6 + 5.2 gives 10 + 21 + 5 =
        // 36.
        int levelTimer = Mathf.RoundToInt(GameManager.ReturnAllStages()[0].timeSpent) +
                            Mathf.RoundToInt(GameManager.ReturnAllStages()[1].timeSpent) +
                            Mathf.RoundToInt(GameManager.ReturnAllStages()[2].timeSpent);

        GameManager.m_instance.ReturnLevelObject().SetLevelDataForLevel(_allStages, levelTimer);

        GameManager.DoActionAfterTime loadScene = delegate{
            // The callback reads instance.loadOutIndex after the delay and fade, so instance must
            // still be set then; it is cleared after the load call.
            TransitionEffect.Init(TransitionEffect.TRANSITION_TYPE.TRANS_OUT, UISystem.ReturnCanvas(), 0.5f, delegate{ UnityEngine.SceneManagement.SceneManager.LoadScene(instance.loadOutIndex); instance = null; });
        };
        FMODUnity.RuntimeManager.PlayOneShot(GameManager.m_instance.GetLevelFinishCue());
        GameManager.m_instance.SetGameplayMusicPaused(true);
        GameManager.m_instance.InvokeActionAfterTime(1f, loadScene);
        GameManager.ReturnCurrentLevelStage().SetAllConveyorsPaused(true);
        // With the flag cleared, the next Start takes the non-gameplay branch unless specificStage
        // or forceGameplay is set.
        isGameplay = false;
    }

    private void Start()
    {

        instance = this;
        GameManager.enablePlayerInput = true;
        if (GameManager.specificStage)
        {
            isGameplay = true;
        }
        if (isGameplay || forceGameplay)
        {
            for (int i = 0; i < itemsToDisable.Length; i++)
            {
                itemsToDisable[i].SetActive(false);
            }

            for (int i = 0; i < itemsToEnable.Length; i++)
            {
                itemsToEnable[i].SetActive(true);
            }

            eventOnGameplay.Invoke();
        }
        else
        {
            // The emitter's event is stopped, released and the component disabled, so no boss
            // music plays outside gameplay.
            musicEmitter.EventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            musicEmitter.EventInstance.release();
            musicEmitter.enabled = false;
        }
    }

    public void SetDeadForAchievement()
    {
        died = true;
    }

    public void SetBossLevelGameplay()
    {
        isGameplay = true;
    }

    public void SetAttackParameter()
    {
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Boss State", 0f);
    }

    public void SetWaitingState()
    {
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Boss State", 2f);
    }

    public void SetDefenseState()
    {
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Boss State", 1f);
    }

    private void OnValidate()
    {
        if(loadOut)
        {
            LoadOutBossLevel();
        }
    }
}
