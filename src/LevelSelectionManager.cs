/*
 * Runs the level selection screen: it lists the levels for the current mode in pages of five,
 * moves a highlight between them and starts a level or the stage popup. Init runs first in Start.
 * It picks the coop or single-player levels, builds one list item per level and chooses the
 * starting page and row. Start then fills in the page and hands save totals to achievements. Each
 * frame Update reads the input and calls SelectNextElement to move within a page or SetNextPage to
 * change page. A confirm goes through TryToLoad, which either opens StageSelectionUI or calls
 * LoadCurrentSelected. enablePlayerInput and DropdownMenu.isActive decide when Update may act.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using FMODUnity;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using FMOD.Studio;

public class LevelSelectionManager : MonoBehaviour
{
    public const string LEVEL_SELECTION_GLOBAL_PARAM = "LS Coming From Level";
    private const string PAGE_FLIP_SOUND = "playerThrow";
    /// <summary>
    /// Y of the first row on a page; each further row sits 190 lower, so a full page uses 275, 85,
    /// -105, -295 and -485.
    /// </summary>
    private const float Y_START_POS = 275f;
    private const float Y_BETWEEN_LIST_ITEMS = 190f;
    /// <summary>
    /// Rate per second at which selectionYDelta rises, so the highlight reaches its target in 1/16
    /// of a second (about 0.06 s) before the curve reshapes the motion.
    /// </summary>
    private const float SELECTION_Y_SPEED = 16f;
    /// <summary>
    /// Levels per page; a level's overall index is currentPage * GROUP_SIZE +
    /// currentSelectionIndex, so page 1, row 2 is level 7.
    /// </summary>
    private const int GROUP_SIZE = 5;

    /// <summary>
    /// Set in Init; the static SetStarsActive and the stage buttons reach the manager through it,
    /// so it must be assigned before they run.
    /// </summary>
    public static LevelSelectionManager instance;

    [SerializeField]
    private StageSelectionUI stageSelectionUI;
    [SerializeField]
    private AnimationCurve m_selectionMovementCurve;
    [SerializeField]
    private RectTransform m_selectionCont;
    [SerializeField]
    private Transform m_listCont;
    [SerializeField]
    private TextMeshProUGUI m_levelSelectionText;
    [SerializeField]
    private TextMeshProUGUI m_pagesIndexText;
    [SerializeField]
    private CurrentSelectedLevelUI m_currentSelected;
    [SerializeField]
    private Animator m_foldablePaperAnim;
    [SerializeField]
    private Transform m_transitionCanvas;
    [SerializeField]
    private TextMeshProUGUI m_levelSelectionType;
    [SerializeField]
    private Button m_playBtn;
    [SerializeField]
    private TextMeshProUGUI m_playBtnText;
    [SerializeField]
    private TextMeshProUGUI m_allStarsText;
    [SerializeField]
    private GameObject m_keyboardCont;
    [SerializeField]
    private Button m_nextPageBtn;
    [SerializeField]
    private Button m_prevPageBtn;
    [SerializeField]
    private ChaptersLock chaptersLockManager;
    [SerializeField]
    private StudioEventEmitter musicEmitter;
    [Header("PLAYER POINTS")]
    [SerializeField]
    private Transform p1Cont;
    [SerializeField]
    private Transform p2Cont;
    [HideInInspector]
    public bool enablePlayerInput;

    // Colors
    public Color32 lockedColor;
    public Color32 notCompletedColor;
    // Timers colors
    public Color32[] timerColors;
    public Color32[] timerBackgroundColors;
    // Stars sprites
    public Sprite starActive;
    public Sprite starInactive;

    [SerializeField]
    [ParamRef]
    private string globalValue;
    [SerializeField]
    private StudioEventEmitter emitter;
    [SerializeField]
    private AudioFadeOutController audioFadeOut;
    [SerializeField]
    private InputManager playerInput;
    [SerializeField]
    private CharacterUnlockManager charUnlockManager;


    /// <summary>
    /// Kept as a field so the exact delegate added to InputSystem.onDeviceChange in Start can be
    /// removed again when leaving for the main menu or loading a level.
    /// </summary>
    private System.Action<InputDevice, InputDeviceChange> OnDeviceChangeAction;

    #region privateVariables
    private LevelObject[] m_levels;
    private int highestLevelAvailable;
    private Animator m_selectionAnimator;
    int yAxis;
    public LevelListItem m_listPrefab;
    private LevelListItem[] m_levelsList;
    private List<LevelListItem> m_activePage;
    private int pageCount;
    /// <summary>
    /// Row within the current page, from 0 up to the page's item count minus one; it is not an
    /// index into m_levels on its own.
    /// </summary>
    private int currentPage;
    private bool canScroll;
    private int currentSelectionIndex;
    float selectionYDelta;
    float selectedTargetY;
    float selectedStartY;
    float selectedCurrentY;
    float inputCD = 0f;
    #endregion

    #region Init

    /// <summary>
    /// Builds the state that Start relies on: the instance, the level array for the current mode,
    /// the list items and the starting page and row. LoadLevels must run before InitLevelList, and
    /// InitLevelList before SetCurrentSelectedAtStart, since each reads what the one before built.
    /// </summary>
    private void Init()
    {
        instance = this;

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        DropdownMenu.isActive = false;
        chaptersLockManager.CheckForChapterUnlock();

        LoadLevels();

        // levels display text
        SetLevelSelectionTypeText();

        TransitionEffect.Init(TransitionEffect.TRANSITION_TYPE.TRANS_IN, m_transitionCanvas, 0.5f);

        enablePlayerInput = true;

        m_levelSelectionText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)[0];

        // Level list
        InitLevelList();

        SetCurrentSelectedAtStart();
    }

    #endregion

    #region MonoBehaviours

    /// <summary>
    /// Runs after Init and builds the runtime selection state. m_activePage and m_selectionAnimator
    /// are created before RefreshPage because it reads both.
    /// </summary>
    void Start()
    {
        Init();

        GameSettings.LoadFontAsset();


        playerInput.Init(Player.PLAYER_INDEX.PLAYER_1);

        //Creates players on the menu
        PlayerLevelSelection.CreatePlayers(p1Cont, p2Cont);

        GameManager.restartFromCheckpoint = false;
        m_activePage = new List<LevelListItem>();
        m_selectionAnimator = m_selectionCont.GetComponent<Animator>();
        m_pagesIndexText.text = (currentPage + 1) + "/" + pageCount;
        int starsCount = 0;
        int coffesCount = 0;
        int greentimesCount = 0;
        // Totals come from the save slot for the mode in play: coop counts when a second player
        // has joined, single-player counts otherwise.
        if (GameSettings.isP2Joined)
        {
            starsCount = GameSaveData.ReturnCurrentSlotLevelData().GetCollectedStarsByLevelType(LevelObject.LEVEL_TYPE.COOP);
            greentimesCount = GameSaveData.ReturnCurrentSlotLevelData().GetAllLevelsCompletedWithGreenTime(LevelObject.LEVEL_TYPE.COOP);
            coffesCount = GameSaveData.ReturnCurrentSlotLevelData().GetCoffeesByLevelType(LevelObject.LEVEL_TYPE.COOP);
        }
        else
        {
            starsCount = GameSaveData.ReturnCurrentSlotLevelData().GetCollectedStarsByLevelType(LevelObject.LEVEL_TYPE.SINGLEPLAYER);
            coffesCount = GameSaveData.ReturnCurrentSlotLevelData().GetCoffeesByLevelType(LevelObject.LEVEL_TYPE.SINGLEPLAYER);
            greentimesCount = GameSaveData.ReturnCurrentSlotLevelData().GetAllLevelsCompletedWithGreenTime(LevelObject.LEVEL_TYPE.SINGLEPLAYER);
        }

        RefreshPage();

        // RefreshPage already aimed the tween from 0 toward the selected row; reading its Y here
        // and resetting the targets makes start and target equal, so the highlight appears in
        // place instead of sliding in.
        selectedCurrentY = m_levelsList[currentSelectionIndex].m_rectTransform.anchoredPosition.y;
        SetSelectionTargets();

        // Overall index, e.g. page 1 with row 2 gives 1 * 5 + 2 = 7.
        int selectedIndex = currentPage * GROUP_SIZE + currentSelectionIndex;
        m_levelsList[selectedIndex].SetSelectedAnimator(true);
        m_currentSelected.SelectLevelObject(m_levels[selectedIndex], m_levelsList[selectedIndex].isLocked);

        m_allStarsText.text = starsCount.ToString();

        m_keyboardCont.gameObject.SetActive(playerInput.inputType == GameSettings.InputType.Keyboard);

        m_playBtnText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)[9];

        ControllerInputLineMainMenu.instance.Reset();

        OnDeviceChangeAction += OnDeviceChange;


        if (charUnlockManager.isActiveAndEnabled)
        {
            PauseMusic(true);
        }


        InputSystem.onDeviceChange += OnDeviceChangeAction;

        //Achievements
        IAchievement canIGetARaise = AchievementManager.Instance?.GetAchievement(AchievementManager.ACHIEVEMENT_TYPE.CAN_I_GET_A_RAISE);
        if (canIGetARaise != null)
        {
            canIGetARaise.HandleStats(starsCount);
        }

        IAchievement coffeeAddict = AchievementManager.Instance?.GetAchievement(AchievementManager.ACHIEVEMENT_TYPE.COFFEE_ADDICT);
        if (coffeeAddict != null)
        {
            coffeeAddict.HandleStats(coffesCount);
        }

        IAchievement needForGreen = AchievementManager.Instance?.GetAchievement(AchievementManager.ACHIEVEMENT_TYPE.NEED_FOR_GREEN);
        if (needForGreen != null)
        {
            needForGreen.HandleStats(greentimesCount);
        }

        IAchievement gettingTheHangOfIt = AchievementManager.Instance?.GetAchievement(AchievementManager.ACHIEVEMENT_TYPE.GETTING_THE_HANG_OF_IT);
        if (gettingTheHangOfIt != null)
        {
            gettingTheHangOfIt.HandleStats(greentimesCount);
        }

        IAchievement doYouEvenLift = AchievementManager.Instance?.GetAchievement(AchievementManager.ACHIEVEMENT_TYPE.DO_YOU_EVEN_LIFT);
        if (doYouEvenLift != null)
        {
            doYouEvenLift.HandleStats();
        }
    }

    /// <summary>
    /// Ignores which device changed and how; on any change it re-reads the input type so the
    /// keyboard hints and the controller input line match the active device.
    /// </summary>
    void OnDeviceChange(InputDevice _i, InputDeviceChange _c)
    {
        if (playerInput == null) return;
        playerInput.RefreshInputs();
        m_keyboardCont.gameObject.SetActive(playerInput.inputType == GameSettings.InputType.Keyboard);
        ControllerInputLineMainMenu.instance.Reset();
    }

    /// <summary>
    /// Chooses the coop array when a second player has joined, else the single-player array; the
    /// rest of the class indexes into whichever was picked.
    /// </summary>
    private void LoadLevels()
    {
        if (GameSettings.isP2Joined)
            m_levels = LevelsDataManager.m_coopLevels;
        else
            m_levels = LevelsDataManager.m_spLevels;
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Sets each star image to active or inactive by position: with _activeCount 2 and three
    /// images, the first two get starActive and the third starInactive. A null array does nothing;
    /// the sprites come from instance, so the manager must already be initialised.
    /// </summary>
    public static void SetStarsActive(int _activeCount = 0, Image[] _cont = null)
    {
        if (_cont == null) return;

        for (int i = 0; i < _cont.Length; i++)
        {
            if (i + 1 <= _activeCount)
                _cont[i].sprite = instance.starActive;
            else
                _cont[i].sprite = instance.starInactive;
        }
    }

    public void PauseMusic(bool _state)
    {
        musicEmitter.EventInstance.setPaused(_state);
    }

    #region List Control
    /// <summary>
    /// Swaps in the items for currentPage: it hides those of the previous page, then places up to
    /// GROUP_SIZE items starting at currentPage * 5, each fading in 0.1 s after the one above it.
    /// On page 2 of 12 levels only items 10 and 11 are added.
    /// </summary>
    public void RefreshPage()
    {
        // The page buttons may have been hidden by RefreshPageAnimation(true); this brings them
        // back with the new page.
        if (!m_nextPageBtn.gameObject.activeInHierarchy)
        {
            m_nextPageBtn.gameObject.SetActive(true);
            m_prevPageBtn.gameObject.SetActive(true);
        }

        m_selectionAnimator.SetTrigger("Refresh");

        for (int i = 0; i < m_activePage.Count; i++)
        {
            if (m_activePage[i] != null)
                m_activePage[i].SetActive(0.0f, false);
        }

        int firstId = currentPage * GROUP_SIZE;

        m_activePage.Clear();

        for (int i = 0; i < GROUP_SIZE; i++)
        {
            int newItem = i + firstId;
            if (newItem < m_levelsList.Length)
            {
                m_activePage.Add(m_levelsList[newItem]);
                // Rows are placed by their slot i on the page, not by their overall index, so
                // every page starts at the same top position.
                m_levelsList[newItem].m_rectTransform.anchoredPosition = new Vector2(0, Y_START_POS - Y_BETWEEN_LIST_ITEMS * i);
                m_levelsList[newItem].SetActive(i * 0.1f + 0.1f, true);
            }
        }

        // Direction 0 keeps the current row and only reapplies its highlight, the play button hook
        // and the detail panel. If the row is past the end of a short page, that call returns
        // before doing any of this.
        SelectNextElement(0);

        m_pagesIndexText.text = (currentPage + 1) + "/" + pageCount;
    }
    public void SetInteractable()
    {
        enablePlayerInput = true;
    }
    /// <summary>
    /// Selects a row by reference; items not on the current page are ignored. The old row is
    /// deselected here because SelectNextElement(0) sees no change of row and leaves it
    /// highlighted.
    /// </summary>
    public void SelectSpecificElement(LevelListItem _levelListItem)
    {
        for (int i = 0; i < m_activePage.Count; i++)
        {
            if (m_activePage[i] == _levelListItem)
            {
                m_activePage[currentSelectionIndex].SetSelectedAnimator(false);
                currentSelectionIndex = i;
                SelectNextElement(0);
                return;
            }
        }
    }

    /// <summary>
    /// Moves one page left or right, clamped to the first and last page: on page 0 a direction of
    /// -1 leaves the page unchanged and returns with no sound. The new page is not drawn here;
    /// RefreshPageAnimation only resets the row and starts the paper animation.
    /// </summary>
    public void SetNextPage(int _direction)
    {
        if (enablePlayerInput == false)
            return;

        int targetPage = currentPage;
        currentPage = Mathf.Clamp(currentPage + _direction, 0, pageCount - 1);

        if (targetPage == currentPage) return;

        FMODUnity.RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + PAGE_FLIP_SOUND);

        RefreshPageAnimation();
    }

    /// <summary>
    /// Leaves for the main menu. Input is shut off and the device hook removed at once, the FMOD
    /// global parameter named by globalValue is set to 0, and the main menu is told to open on
    /// character selection. The scene at build index 1 loads only when the outro transition
    /// finishes.
    /// </summary>
    private void ReturnToMainMenu()
    {
        enablePlayerInput = false;

        InputSystem.onDeviceChange -= OnDeviceChangeAction;

        audioFadeOut.FadeOut();
        RuntimeManager.StudioSystem.setParameterByName(globalValue, 0);
        MainMenuUIController.currentScreenAtStart = MainMenuUIController.MENU_TYPE.CHARACTER_SELECTION;
        TransitionEffect.Init(TransitionEffect.TRANSITION_TYPE.TRANS_OUT, m_transitionCanvas, 0.5f, () =>
        {
            SceneManager.LoadScene(1);
            emitter.Stop();
        });
    }
    #endregion
    #endregion
    /// <summary>
    /// Entry 1 of the level type texts is used for single player and entry 0 when a second player
    /// has joined.
    /// </summary>
    private void SetLevelSelectionTypeText()
    {
        string text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVELS_TYPE)[1];

        if (GameSettings.isP2Joined)
            text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVELS_TYPE)[0];

        m_levelSelectionType.text = text;
    }

    /// <summary>
    /// Picks the first level that is locked or not completed. A locked level selects the one before
    /// it; an open level not completed is selected itself. If every level is completed, the last
    /// one is selected. With item 7: page 7/5 floored = 1, index 7 - 5 = 2.
    /// </summary>
    private void SetCurrentSelectedAtStart()
    {
        for (int i = 0; i < m_levelsList.Length; i++)
        {
            if (m_levelsList[i].isLocked || !m_levelsList[i].IsCompleted())
            {

                int newItem = 0;

                // Clamping keeps a locked first level at index 0 instead of -1.
                if (m_levelsList[i].isLocked) newItem = Mathf.Clamp(i - 1, 0, m_levelsList.Length - 1);
                else if (!m_levelsList[i].IsCompleted()) newItem = Mathf.Clamp(i, 0, m_levelsList.Length - 1);

                currentPage = Mathf.FloorToInt(newItem / (float)GROUP_SIZE);
                currentSelectionIndex = newItem - currentPage * GROUP_SIZE;
                return;
            }
        }

        // Reached when every level is unlocked and completed; with 12 levels, item 11 gives page
        // 11/5 floored = 2 and row 11 - 10 = 1.
        int _newItem = m_levelsList.Length - 1;

        currentPage = Mathf.FloorToInt(_newItem / (float)GROUP_SIZE);
        currentSelectionIndex = _newItem - currentPage * GROUP_SIZE;
    }

    /// <summary>
    /// Builds one list item per level, in order, so m_levelsList[i] always pairs with m_levels[i].
    /// The page count rounds up: 12 levels give 3 pages, the last holding 2.
    /// </summary>
    private void InitLevelList()
    {
        pageCount = Mathf.CeilToInt(m_levels.Length / (float)GROUP_SIZE);
        m_levelsList = new LevelListItem[m_levels.Length];
        for (int i = 0; i < m_levels.Length; i++)
        {
            // Saves data
            LevelsDataManager.LevelData levelData = GameSaveData.ReturnCurrentSlotLevelData().ReturnByBuildIndex(m_levels[i].BuildIndex());

            // Sets data on LevelObject
            m_levels[i].SetLevelData(levelData);
            // Creates and setup a list item
            LevelListItem newListItem = Instantiate(m_listPrefab, m_listCont);
            newListItem.SetLevelObject(m_levels[i]);

            // These positions follow the overall index; RefreshPage later moves the items of the
            // shown page to their page slots.
            newListItem.m_rectTransform.anchoredPosition = new Vector2(0, Y_START_POS - Y_BETWEEN_LIST_ITEMS * i);
            m_levelsList[i] = newListItem;
        }
    }

    /// <summary>
    /// Moves the highlight one row within the current page and updates everything tied to it. A
    /// direction of -1 (stick or key down) moves to the next row and +1 to the previous one. At
    /// either end of the page the row stays put and never moves to another page.
    /// </summary>
    private void SelectNextElement(int _direction)
    {
        int oldItem = currentSelectionIndex;
        if (_direction == -1)
        {
            if (currentSelectionIndex < m_activePage.Count - 1)
            {
                currentSelectionIndex += 1;
            }
        }
        else if (_direction == 1)
        {
            if (currentSelectionIndex > 0)
            {
                currentSelectionIndex -= 1;
            }
        }

        if (oldItem != currentSelectionIndex)
            m_activePage[oldItem].SetSelectedAnimator(false);

        // A short page can leave the row past its last item, e.g. row 4 on a page with 2 items;
        // then nothing is highlighted or bound.
        if (m_activePage.Count - 1 < currentSelectionIndex)
        {
            return;
        }

        // Listeners are cleared first so the play button never stacks several TryToLoad handlers
        // over repeated selections.
        m_playBtn.onClick.RemoveAllListeners();
        m_playBtn.onClick.AddListener(() =>
        {
            TryToLoad();
        });
        m_activePage[currentSelectionIndex].SetSelectedAnimator(true);
        m_currentSelected.SelectLevelObject(m_levels[currentPage * GROUP_SIZE + currentSelectionIndex], m_levelsList[currentPage * GROUP_SIZE + currentSelectionIndex].isLocked);

        SetSelectionTargets();
    }

    /// <summary>
    /// Restarts the highlight tween: it begins where the highlight is now, aims at the selected
    /// row's Y and restarts from zero progress, and Update performs the movement.
    /// </summary>
    private void SetSelectionTargets() 
    {
        selectedStartY = selectedCurrentY; 
        selectedTargetY = m_levelsList[currentSelectionIndex].m_rectTransform.anchoredPosition.y; 
        selectionYDelta = 0f;
    }

    /// <summary>
    /// Starts loading the highlighted level if it is unlocked; locked levels do nothing. _forced
    /// lets stage buttons load while player input is off.
    /// </summary>
    public void LoadCurrentSelected(bool _forced)
    {
        if ((enablePlayerInput == false && _forced == false))
            return;

        int levelIndex = currentPage * GROUP_SIZE + currentSelectionIndex;

        if (!m_levelsList[levelIndex].isLocked)
        {
            enablePlayerInput = false;

            int indexToLoad;
            // A cinematic index of -1 means no cinematic, so the level's own scene loads.
            // Otherwise the cinematic scene loads, and the level's build index is stored for after
            // it.
            int cinematicIndex = m_levels[levelIndex].CinematicIndex();
            if (cinematicIndex != -1)
            {
                indexToLoad = cinematicIndex;
            }
            else
            {
                indexToLoad = m_levels[levelIndex].BuildIndex();
                CinematicsTransitionControl.sceneToLoadAfterCinematicFinish = indexToLoad;
            }

            CinematicsTransitionControl.sceneToLoadAfterCinematicFinish = m_levels[levelIndex].BuildIndex();
            InputSystem.onDeviceChange -= OnDeviceChangeAction;
            // The scene load waits for the fade-out to finish, while the music emitter stops at
            // once.
            TransitionEffect.OnTransitionFinished onTransitionFinished = delegate() { LoadingScreen.SceneLoad(indexToLoad); };
            TransitionEffect.Init(TransitionEffect.TRANSITION_TYPE.TRANS_OUT, m_transitionCanvas, 0.5f, onTransitionFinished);
            emitter.Stop();

            // The play button is disabled and emptied so a second click cannot start another load.
            m_playBtn.interactable = false;
            m_playBtn.onClick.RemoveAllListeners();
        }
    }

    #region Input
    /// <summary>
    /// Disables input while the page changes; within this class only SetInteractable turns it back
    /// on. A normal page change resets the row to the top and starts the paper animation. The
    /// first-time path only hides the page buttons, which RefreshPage shows again.
    /// </summary>
    private void RefreshPageAnimation(bool _firstTimeUse = false)
    {
        enablePlayerInput = false;
        if (!_firstTimeUse)
        {
            currentSelectionIndex = 0;
            m_foldablePaperAnim.SetTrigger("Refresh");
        }
        else
        {
            m_nextPageBtn.gameObject.SetActive(false);
            m_prevPageBtn.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// A level with save data opens the stage popup so a stage or the whole level can be picked;
    /// one without loads straight away, subject to enablePlayerInput.
    /// </summary>
    void TryToLoad()
    {
        int levelIndex = currentPage * GROUP_SIZE + currentSelectionIndex;

        if (m_levels[levelIndex].m_levelData != null)
        {
            stageSelectionUI.PopUp(m_levels[levelIndex]);
        }
        else
        {
            LoadCurrentSelected(false);
        }
    }

    /// <summary>
    /// Skips everything while the stage popup or another dropdown is open, or while input is off,
    /// so the highlight tween also pauses then.
    /// </summary>
    void Update()
    {
        if (DropdownMenu.isActive) return;

        if (enablePlayerInput == false)
            return;

        // Eases the highlight toward its target each frame; progress clamps at 1, and the
        // animation curve shapes the motion between start and target.
        selectionYDelta = Mathf.Clamp01(selectionYDelta + Time.deltaTime * SELECTION_Y_SPEED);
        selectedCurrentY = Mathf.Lerp(selectedStartY, selectedTargetY, m_selectionMovementCurve.Evaluate(selectionYDelta));
        m_selectionCont.anchoredPosition = new Vector3(0, 
                                                       selectedCurrentY);
        yAxis = (int)playerInput.GetAxisRaw(InputManager.PLAYER_ACTION.ROTATE).y;
        // Horizontal input from both actions is summed and clamped, so either one turns the page.
        // Paging returns early, so no other input is read that frame, and the page change disables
        // input until it is enabled again.
        int xAxis = (int)playerInput.GetAxisRaw(InputManager.PLAYER_ACTION.ROTATE).x
            + (int)playerInput.GetAxisRaw(InputManager.PLAYER_ACTION.MOVE).x;

        xAxis = Mathf.Clamp(xAxis, -1, 1);
        if (xAxis != 0)
        {
            SetNextPage(xAxis);
            return;
        }
        // On a controller the move stick also scrolls the list; on keyboard only the rotate axis
        // does.
        if (playerInput.inputType == GameSettings.InputType.Controller)
        {
            yAxis += Mathf.RoundToInt(playerInput.GetAxisRaw(InputManager.PLAYER_ACTION.MOVE).y);
        }
        yAxis = Mathf.Clamp(yAxis, -1, 1);
        // Cancel or pause goes back to the main menu; click or interaction opens or loads the
        // selected level.
        if (playerInput.ListenForClick(InputManager.PLAYER_ACTION.CANCEL) || playerInput.ListenForClick(InputManager.PLAYER_ACTION.PAUSE))
        {
            ReturnToMainMenu();
        }

        if (playerInput.ListenForClick(InputManager.PLAYER_ACTION.CLICK) || playerInput.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))
        {
            TryToLoad();
        }

        // canScroll allows one step, then the gate closes. It reopens once the axis returns to 0
        // or after 0.2 s of holding, so a held direction steps about five times a second.
        if (canScroll)
        {
            SelectNextElement(yAxis);
            
            inputCD = 0.0f;
            canScroll = false;
        }

        if (!canScroll)
        {
            inputCD += Time.deltaTime;
            if (inputCD > 0.2f || yAxis == 0)
            {
                canScroll = true;
            }
        }
    }
    #endregion
}
