using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using FMODUnity;
using FMOD.Studio;

// Manages the elements necessary to run a game at the moment the game starts
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// PAUSED is checked by OnDeviceChange so a disconnect does not pause twice.
    /// </summary>
    public enum LEVEL_STATE
    {
        IDLE,
        COMPLETED,
        FAILED,
        OUT_OF_TIME,
        PAUSED,
    }

    public enum GAME_MODE
    {
        SINGLEPLAYER,
        LOCAL_COOP,
        ONLINE_COOP
    }

    public delegate void DoActionAfterTime(); // use this at time for things that need to happen after a certain amount of time when the func is call

    public Material m_conveyerMaterialInActive;
    public Material m_conveyerMaterialActive;

    // instance of the game manager that can be accessed from any file
    public static GameManager m_instance;
    public static bool enablePlayerInput;

    // This is used to restart a level, the checkpoints manager will look for it when starting a level and look for checkpoint to start from
    public static bool restartFromCheckpoint;

    //We can use this to skip menu shortcut for mono versions
    public static bool specificStage;
    public static int specificStageIndex;

    // This stores the current level at start up, is not used for loading levels but could be used for stuff like save systems
    public static int level;

    // the GameManager will keep a list of the sound instances that are playing so that we can destroy them if we load to a different scene
    public static List<EventInstance> soundEventInstances;
    private static EventInstance musicInstance;
    private static List<ManufacturingPart> manufBoxes;

    /// <summary>
    /// Seconds; zero disables the delayed destroy or appear, and negatives are made positive.
    /// </summary>
    public BoxCollider m_cameraBounds; // use to get max and min bounds values where the players can roam and the camera can follow
    private EventInstance ambienceInstance;

    public LEVEL_STATE levelState;

    public LayerMask placementObstructionLayerMask;

    private GAME_MODE gameMode; // this is to not manually add the player prefab in the editor but load from code the prefab required at level

    private Player[] m_players;

    [SerializeField] private bool isCustomLevel;

    [SerializeField] private CameraController m_cameraController;
    [SerializeField] private UISystem m_canvas;
    [SerializeField] private LevelObject m_levelObject;
    [SerializeField] private LevelStage[] m_levelStages;
    [SerializeField] private FirstLevelControlMapping firstLevelControls;

    [SerializeField] private EventReference levelFinish;

    private StudioEventEmitter gameplayMusic;

    private System.Action<UnityEngine.InputSystem.InputDevice, UnityEngine.InputSystem.InputDeviceChange> OnDeviceChangeAction;
    private int currentStage;

    private bool isLoadingOut;

    public static bool CoffeeDrank { get; set; }

    public GAME_MODE GameMode { get { return gameMode; } }


    public bool UnlimitedSprint
    {
        get { return GameSettings.developmentMode; }
    }

    private void Awake()
    {
        // The box list is static and filled once per run, so later level loads reuse it.
        if(manufBoxes == null)
        {
            manufBoxes = new List<ManufacturingPart>();
            manufBoxes.AddRange(ManufacturingPart.LoadBoxes());
        }

        m_instance = this;
        // Rebuilt per scene so instances from the previous scene are not kept here.
        soundEventInstances = new List<EventInstance>();

        FMODUnity.RuntimeManager.WaitForAllSampleLoading();

        // Global FMOD parameters persist across scenes, so each level resets them to 0 before its
        // music starts.
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("LS Coming From Level", 0);
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("1 Minute Left", 0);
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Speed", 0);
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Conveyor Off-On", 0);

        gameplayMusic = GetComponent<StudioEventEmitter>();
        // Cached static so StopMusic can unpause it even after the emitter's scene changes.
        musicInstance = gameplayMusic.EventInstance;

        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Curing Game", 0);

        LevelStage.playersInTransitNextStage = false;

        TwoOptionPopUp.isActive = false;

        // Lets a level scene started directly run with save and settings data loaded.
        if (GameSaveData.instance == null)
        {
            GameSaveData.Init();
            GameSettingData.Init();
            GameSettings.Init();
        }

        level = SceneManager.GetActiveScene().buildIndex; // save the level as build index

        WorldSpaceCanvas.Init();
        // Must run before players are created below, or it would still hold players from the
        // previous scene.
        PlayerManager.ClearPlayerManager(); // reset player manager so that it does not contain players prefabs from a different scene
        // Init the UI manager instead of relying on play mode, this ensures that Init are all called in the right frame and in the right order
        m_canvas.Initialize();
        m_cameraController.Initialize();

        enablePlayerInput = true; // enable the player input if it's not already enabled (if player is pressing a button during the fade out animation for example)

        // Depends on enum order: SINGLEPLAYER is 0, LOCAL_COOP is 1; ONLINE_COOP is never chosen
        // here.
        gameMode = (GAME_MODE)(GameSettings.isP2Joined ? 1 : 0);// 1 == local Coop

        // A specific stage inits every stage; otherwise only stages from currentStage onward are
        // inited.
        if (specificStage)
        {
            currentStage = specificStageIndex;

            for(int i = 0; i < m_levelStages.Length; ++i)
            {
                m_levelStages[i].Init(i);
            }
        }
        else
        {
            if (restartFromCheckpoint)
            {
                // Restarting resumes at the saved stage; a fresh start keeps currentStage at 0 and
                // resets the stage save data to this level's stage count.
                currentStage = LevelStageSaveData.ReturnCurrentStageIndex();
            }
            else
            {
                LevelStageSaveData.SetNewStageSaveData(m_levelStages.Length);
            }

            for (int i = currentStage; i < m_levelStages.Length; ++i)
            {
                m_levelStages[i].Init(i);
            }
        }

        var levelProgress = FindObjectOfType<LevelProgressBar>();
        if (levelProgress != null && !isCustomLevel)
        {
            levelProgress.Init();

            if (!specificStage)
                LevelStageSaveData.SetSavedDataToStages(m_levelStages);
            else
            {
                // Marks stars on the three progress-bar stages other than the current one.
                for (int i = 0; i < 3; ++i)
                {
                    if (i != currentStage)
                        levelProgress.SetSpecificStageStarsCompleted(i);
                }
            }
        }

        // Levels without stages skip bounds and StartStage, yet the player setup below still
        // indexes m_levelStages and needs at least one.
        if (m_levelStages.Length > 0)
        {
            m_levelStages[currentStage].StartStage();

            // init the cam bounds
            BoxCollider bounds = m_instance.m_levelStages[m_instance.currentStage].ReturnBounds();
            BoxCollider elevatorBounds = m_instance.m_levelStages[m_instance.currentStage].GetSPBounds();
            float camMaxY = m_instance.m_levelStages[m_instance.currentStage].GetCamMaxY();

            CameraController.m_instance.ChangeBounds(bounds, elevatorBounds);
        }

        switch (gameMode)
        {
            case GAME_MODE.SINGLEPLAYER:
                m_players = new Player[1];

                m_players[0] = Instantiate(Skin.GetSkinByIndex(GameSaveData.ReturnCurrentSaveSlot().p1SelectedSkinID).playerPrefab).GetComponent<Player>();
                m_players[0].Init(m_levelStages[currentStage].ReturnSpawnPoint(0), Player.PLAYER_INDEX.PLAYER_1);

                StandingInidcator.CreateIndicator(Player.PLAYER_INDEX.PLAYER_1, UISystem.ReturnCanvas());

                break;

            case GAME_MODE.LOCAL_COOP:
                m_players = new Player[2];

                m_players[0] = PlayerInput.Instantiate(Skin.GetSkinByIndex(GameSaveData.ReturnCurrentSaveSlot().p1SelectedSkinID).playerPrefab).GetComponent<Player>();
                m_players[0].Init(m_levelStages[currentStage].ReturnSpawnPoint(0), Player.PLAYER_INDEX.PLAYER_1);

                StandingInidcator.CreateIndicator(Player.PLAYER_INDEX.PLAYER_1, UISystem.ReturnCanvas());

                m_players[1] = PlayerInput.Instantiate(Skin.GetSkinByIndex(GameSaveData.ReturnCurrentSaveSlot().p2SelectedSkinID).playerPrefab).GetComponent<Player>();
                m_players[1].Init(m_levelStages[currentStage].ReturnSpawnPoint(1), Player.PLAYER_INDEX.PLAYER_2);

                StandingInidcator.CreateIndicator(Player.PLAYER_INDEX.PLAYER_2, UISystem.ReturnCanvas());
                break;
        }

        // Kept in a field so the same delegate can be removed later; a fresh method group would
        // not unsubscribe.
        OnDeviceChangeAction += OnDeviceChange;
        UnityEngine.InputSystem.InputSystem.onDeviceChange += OnDeviceChangeAction;

        SendLevelStartedAnalytic();
    }

    private void Start()
    {
        gameplayMusic.Play();
        musicInstance.setPaused(false);

        if (!m_levelObject.GetAmbience().IsNull)
        {
            ambienceInstance = RuntimeManager.CreateInstance(m_levelObject.GetAmbience());
            RuntimeManager.AttachInstanceToGameObject(ambienceInstance, transform, false);
            ambienceInstance.start();
            // Added to the list so scene changes can find and destroy it.
            ambienceInstance.setVolume(0.5f);
            soundEventInstances.Add(ambienceInstance);
        }
    }

    /// <summary>
    /// Linear search by boxID; returns null when no box matches.
    /// </summary>
    public static ManufacturingPart GetManufBoxById(int _id)
    {
        for (int i = 0; i < manufBoxes.Count; ++i)
        {
            if (manufBoxes[i].boxID == _id)
                return manufBoxes[i];
        }

        return null;
    }

    public EventReference GetLevelFinishCue()
    {
        return levelFinish;
    }

    public void SetGameplayMusicPaused(bool _state)
    {
        gameplayMusic.EventInstance.setPaused(_state);
    }

    public void SetCurlingGame()
    {
        RuntimeManager.StudioSystem.setParameterByName("Curing Game", 1);
    }

    /// <summary>
    /// _FXname is a path under Resources/LoadableObjects/Fx. _destroyTime and _appearTime are
    /// seconds; zero skips the destroy or the delayed appear. Needs m_instance to run the
    /// coroutines.
    /// </summary>
    public static UnityEngine.GameObject CreateFX(string _FXname, Vector3 _FXposition, Transform _parent = null, float _destroyTime = 0, float _appearTime = 0)
    {
        UnityEngine.GameObject fx = null;

        _destroyTime = Mathf.Abs(_destroyTime);

        fx = Instantiate(Resources.Load("LoadableObjects/Fx/" + _FXname, typeof(UnityEngine.GameObject))) as UnityEngine.GameObject;
        if (_parent != null)
        {
            fx.transform.SetParent(_parent, false);
        }
        // Set after parenting so the FX lands at the world position given.
        fx.transform.position = _FXposition;

        if (_destroyTime != 0)
        {
            m_instance.StartCoroutine(m_instance.DestroyObjectAfterTime(_destroyTime, fx));
        }

        if (_appearTime != 0)
        {
            _appearTime = Mathf.Abs(_appearTime);

            fx.SetActive(false);
            m_instance.StartCoroutine(m_instance.FXCreateAfterTime(_appearTime, fx));
        }

        return fx;
    }

    public void OnApplicationQuit()
    {
        RemoveOnDeviceChangeCallback();
    }

    // Remove the callback on the input system, used mainly when the player are not in a game Scene
    public void RemoveOnDeviceChangeCallback()
    {
        UnityEngine.InputSystem.InputSystem.onDeviceChange -= OnDeviceChangeAction;
    }

    // Go back to the level select screen
    public void ReturnToLevelSelection(bool _restart)
    {
        if (isLoadingOut)
            return;

        isLoadingOut = true;

        // Load back the level selection scene
        int index = 2;

        InputSystem.onDeviceChange -= OnDeviceChangeAction;

        if (_restart)
        {
            index = level;

            // A full restart wipes stage progress; a checkpoint restart keeps it.
            if(!GameManager.restartFromCheckpoint)
                LevelStageSaveData.SetNewStageSaveData(m_levelStages.Length);
        }
        else
        {
            BossLevelMgr.isGameplay = false;
            specificStage = false;
        }

        // Resets any slow-down so the transition and the next scene run at normal speed and the
        // default 0.02 s physics step.
        Time.timeScale = 1f;
        Time.fixedDeltaTime = 0.02f;

        TransitionEffect.Init(TransitionEffect.TRANSITION_TYPE.TRANS_OUT, UISystem.ReturnCanvas(), .5f, () =>
        {
            LoadingScreen.SceneLoad(index);
            StopMusic();
        });
    }


    public void InvokeActionAfterTime(float _time, DoActionAfterTime _action)
    {
        StartCoroutine(ActionAfterTime(_time, _action));
    }

    public static LevelStage ReturnCurrentLevelStage()
    {
        if (m_instance.m_levelStages.Length == 0)
            return null;

        return m_instance.m_levelStages[m_instance.currentStage];
    }

    public static LevelStage[] ReturnAllStages()
    {
        return m_instance.m_levelStages;
    }

    public int[] ReturnLevelTimers()
    {
        return m_levelObject.LevelTimer();
    }

    public LevelObject ReturnLevelObject()
    {
        return m_levelObject;
    }

    public void LoadScene(int _index)
    {
        if (isLoadingOut)
            return;

        isLoadingOut = true;

        TransitionEffect.Init(TransitionEffect.TRANSITION_TYPE.TRANS_OUT, UISystem.ReturnCanvas(), .5f, () =>
        {
            LoadingScreen.SceneLoad(_index);
            StopMusic();
        });

        GameTime.SetGameSpeed(GameTime.GAME_SPEED.IDLE);
        enablePlayerInput = false;

        specificStage = false;
        InputSystem.onDeviceChange -= OnDeviceChangeAction;

        Time.timeScale = 1f;
        Time.fixedDeltaTime = 0.02f;

        // Stops delayed FX and actions so none fire during the transition; run after the
        // transition starts on the UI canvas.
        StopAllCoroutines();
    }

    public void SetCinematicToReturnTo(int _index)
    {
        CinematicsTransitionControl.sceneToLoadAfterCinematicFinish = _index;
    }

    public void RunOutOfTime()
    {
        if (levelState == LEVEL_STATE.OUT_OF_TIME)
            return;

        levelState = LEVEL_STATE.OUT_OF_TIME;

        GameTime.SetGameSpeed(GameTime.GAME_SPEED.SLOW_DOWN);
        UISystem.CreateOutOfTimeImage();
    }

    public static int ReturnCurrentStageIndex()
    {
        return m_instance.currentStage;
    }

    // set the variables of each stage when cimple one
    public static void SetNextStage()
    {
        // No upper check: calling this on the last stage indexes past the array.
        m_instance.currentStage++;

        if(!m_instance.isCustomLevel && LevelProgressBar.instance != null)
        {
            LevelProgressBar.instance.SetLevelStage();
        }

        BoxCollider bounds = m_instance.m_levelStages[m_instance.currentStage].ReturnBounds();
        BoxCollider elevatorBounds = m_instance.m_levelStages[m_instance.currentStage].GetSPBounds();
        float camMaxY = m_instance.m_levelStages[m_instance.currentStage].GetCamMaxY();

        CameraController.m_instance.ChangeBounds(bounds, elevatorBounds);
    }

    public static GAME_MODE ReturnGameMode()
    {
        return m_instance.gameMode;
    }

    private void SendLevelStartedAnalytic()
    {
        string analyticID = "LevelStarted";
        UnityEngine.Analytics.Analytics.CustomEvent(analyticID, new Dictionary<string, object> { { "LevelBuildIndex", level } });
    }

    private void StopMusic()
    {
        gameplayMusic.Stop();

        if (WinScreenUI.instance != null)
            WinScreenUI.instance.StopWinMusic();

        // Unpaused after Stop so the static instance is not left paused.
        musicInstance.setPaused(false);
        PauseScreen.GetInstance().StopMusic();

        Elevator.ClearElevatorList();
    }

    // Handle the input Controls prompt if device changes during runtime (mainly a playstation controller)
    public void OnDeviceChange(InputDevice _i, InputDeviceChange _c)
    {
        // change the Keybinds popup' to controller or Keyboard version
        if (PlayerManager.ReturnPlayers() != null)
        {
            PlayerManager.RefreshPlayersInputs();
        }

        // Refresh pause screen control UI
        PauseScreen.GetInstance().GetControlsUI().SetControlType();

        // Refresh the keybinds popups
        PlayerManager.RefreshPlayersKeybindsPopups();

        // Refresh The input instructions popup in the first level if any
        if (firstLevelControls != null)
        {
            firstLevelControls.SetInputTypeActive();
        }

        // Only resets the controller line while the pause screen is up.
        if (ControllerInputLineMainMenu.instance != null && PauseScreen.GetInstance().isPaused)
        {
            ControllerInputLineMainMenu.instance.Reset();
        }

        // pause the game when a device is disconnected or removed
        if (_c == InputDeviceChange.Disconnected || _c == InputDeviceChange.Removed)
        {
            // A dropped controller pauses the game unless it is already paused.
            if (levelState != LEVEL_STATE.PAUSED)
            {
                PauseScreen.GetInstance().SetGamePauseState(true);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // update shader for out of time
        if (levelState == LEVEL_STATE.OUT_OF_TIME)
        {
            UISystem.UpdateRunOutOfTimeMaterial();
        }
    }

    // Destroy the given object after the given amount of seconds
    public IEnumerator DestroyObjectAfterTime(float _time, UnityEngine.GameObject _objectToDestroy)
    {
        yield return new WaitForSeconds(_time);
        if (_objectToDestroy != null)
        {
            Destroy(_objectToDestroy);
        }
    }

    // Do the action in param after the given amount of time
    private IEnumerator ActionAfterTime(float _time, DoActionAfterTime _action)
    {
        yield return new WaitForSeconds(_time);
        _action();
    }

    private IEnumerator FXCreateAfterTime(float _time, UnityEngine.GameObject _fx)
    {
        yield return new WaitForSeconds(_time);
        // _fx is not null-checked; if destroyed before it appears, this throws.
        _fx.SetActive(true);
    }

}
