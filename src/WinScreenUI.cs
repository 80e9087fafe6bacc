/*
 * Runs the end-of-level results screen: Init gathers the finished run's stage times, stars and box
 * counts, fills the panel, picks the stamp message and win-music variant, and queues a timed
 * reveal animation. SetActionSequence queues the reveal steps in m_delays, and Update advances
 * only the head of that list, so the steps play strictly one after another. SetData needs
 * allStagesTimeSpent and playerInputMgr set first, and it calls SetTimerSlider, which sizes the
 * three coloured time bands before SetFillerValues fills them. Once the stamp step sets
 * canContinue, a click or interaction press returns to level selection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FMODUnity;

public class WinScreenUI : MonoBehaviour
{
    /// <summary>
    /// Holds the UI references for one stage row. SetData and the reveal sequence index
    /// m_stagesStats by stage number, and the sequence uses entries 0 to 2, so at least three rows
    /// must be assigned.
    /// </summary>
    [System.Serializable]
    public class StageStats
    {
        public Animator m_animator;
        public Image[] m_stars;
        public Image fill, timerIcon;
        public TextMeshProUGUI m_stageTime;
        public TextMeshProUGUI m_stageText, m_boxesCount;
    }

    /// <summary>
    /// Becomes true in Init and false in Awake; nothing in this class clears it after the screen
    /// has opened.
    /// </summary>
    [HideInInspector]
    public bool isWinActive;
    public static WinScreenUI instance;

    /*
     *  Animation vars
     */
    private const float BASE_DELAY = 1.1f;
    /// <summary>
    /// Each reveal delay is a wait counted from the moment the previous step fired, not from the
    /// start. With these values the steps fire at about 1.1s, one frame later, then 2.3s, 2.55s,
    /// 2.95s, 3.35s, 4.35s, 5.35s and 5.75s, each possibly a frame later.
    /// </summary>
    private const float PAPER_FOLD_DURATION = 1.2f;
    private const float LEVEL_INDICATOR_DELAY = 0.25f;
    private const float STAGE_UNFOLD_DURATION = 0.4f;
    private const float TIMER_POP_DELAY = 1.0f;
    /// <summary>
    /// Pixel offset added before the yellow band, and added twice before the red band, so the bands
    /// sit apart from each other.
    /// </summary>
    private const float GAPS_BETWEEN_TIME_SLIDER = 2f;
    /// <summary>
    /// Waited in real time by StartPlayingWinSound, so the start of the music does not depend on
    /// Time.timeScale, unlike the reveal steps.
    /// </summary>
    private const float WIN_MUSIC_DELAY = 1.5f;

    //Private delayed sequence 
    private delegate void OnDelayFinish();

    /// <summary>
    /// A single queued step that counts scaled frame time and then runs its action. Update must
    /// only be called on the head of m_delays, because each step's wait begins only when it becomes
    /// the head.
    /// </summary>
    private class DelayedActions
    {
        OnDelayFinish m_actionToDo;
        private float delay, currentDeltaTime;

        public DelayedActions(OnDelayFinish _action, float _delay)
        {
            m_actionToDo = _action;
            delay = _delay;
        }

        /// <summary>
        /// Called once per frame, and only for the first list entry. The step removes itself from
        /// the shared instance list before running its action, so on the next frame the following
        /// step becomes index 0 and starts from zero elapsed time. Any time left over past the
        /// delay is not carried into the next step.
        /// </summary>
        public void Update()
        {
            currentDeltaTime += Time.deltaTime;

            if (delay <= currentDeltaTime)
            {
                instance.m_delays.Remove(this);
                m_actionToDo();
            }
        }
    }

    /*
     *   Main Win Details
     */
    [SerializeField] bool win;
    [SerializeField] Animator m_paperAnimator;
    [SerializeField] Animator m_levelIndicatorAnimator;
    [SerializeField] TextMeshProUGUI m_levelIndicatorText;
    [SerializeField] StageStats[] m_stagesStats;
    [SerializeField] Sprite m_starActiveSprite, m_starInactiveSprite;
    /// <summary>
    /// Fill colour used for the replayed stage's row when only one stage was played.
    /// </summary>
    [SerializeField] Color32 selectedColor;

    /*
     *  Message details
     */
    [SerializeField] UnityEngine.UI.Image m_stampImg;
    [SerializeField] Animator m_stampAnimator;
    [SerializeField] TextMeshProUGUI m_stampText;

    /*
     *   Timer Details
     */

    [SerializeField] RectTransform m_TimerSliderCont;
    [SerializeField] TextMeshProUGUI m_bestTimeText, m_bestTimeValueText, m_currentTimer;
    [SerializeField] Animator m_timerAnimator;
    [SerializeField] UnityEngine.UI.Image m_greenBackground, m_greenFill, m_yellowBackground, m_yellowFill, m_redBackground, m_redFill;

    /*
     *    Next Instructions Details
     */

    [SerializeField] GameObject m_continuePress;
    [SerializeField] TextMeshProUGUI m_continueKeyboardText, m_continueJoystickText;
    [SerializeField] UnityEngine.UI.Image m_joystickActionBtn;
    private InputManager playerInputMgr;
    /// <summary>
    /// Set only by the stamp reveal step, so input cannot leave the screen before the sequence
    /// reaches the stamp.
    /// </summary>
    private bool canContinue;

    /*
     *    Controlling the win sound playing time (on the update function)
     */

    [SerializeField] StudioEventEmitter winMusic;
    /// <summary>
    /// Stays null until Init runs, and Update returns early while it is null.
    /// </summary>
    private List<DelayedActions> m_delays;

    /*====================================*/

    private int musicIndex;

    private void Awake()
    {
        // Other scripts and DelayedActions reach this component through the static instance, so it
        // must exist before Init is called.
        instance = this;
        isWinActive = false;
    }

    /// <summary>
    /// Runs in the editor whenever the inspector validates this component; with win ticked it runs
    /// the full Init, including its calls to other managers.
    /// </summary>
    private void OnValidate()
    {
        // This is used to trigger the layout manually
        if (win)
        {
            Init();
        }   
    }

    public void Init()
    {
        //Play Level complete sound & music effect
        RuntimeManager.PlayOneShot(GameManager.m_instance.GetLevelFinishCue());
        // Runs as a coroutine on this component, so StopAllCoroutines in Update cancels it if the
        // player continues before the delay has passed.
        StartCoroutine(StartPlayingWinSound(WIN_MUSIC_DELAY));
        GameManager.enablePlayerInput = false;
        CameraController.m_instance.SetSplitscreenActive(false);
        // The first player's input drives the continue prompt and input checks; it must be set
        // before SetData, because SetContinueText reads its input type.
        playerInputMgr = PlayerManager.ReturnPlayers()[0].inputManager;
        isWinActive = true;
        // Each of the three stage times is rounded before summing. For example, 10.4 + 10.4 + 10.4
        // rounds to 10 + 10 + 10 = 30, not 31. SetData and the achievement checks below depend on
        // this total.
        allStagesTimeSpent = Mathf.RoundToInt(GameManager.ReturnAllStages()[0].timeSpent) + Mathf.RoundToInt(GameManager.ReturnAllStages()[1].timeSpent) + Mathf.RoundToInt(GameManager.ReturnAllStages()[2].timeSpent);
        // Queues the reveal first; it only starts playing in later Update calls, after SetData has
        // filled the panel.
        SetActionSequence();
        SetData();
        //Hide timer
        if (TimerUI.instance != null)
        {
            TimerUI.instance.SetTimerVisible(false);
        }
        //Hide stage indicator
        LevelProgressBar.SetLevelStageUIVisible(false);

        //Init blurring
        if (CameraBlurFX.instance == null)
        {
            // Only adds a blur component when none exists yet; the next line relies on
            // CameraBlurFX.instance being available afterwards.
            CameraController.m_instance.ReturnCamera().gameObject.AddComponent<CameraBlurFX>().Init();
        }
        CameraBlurFX.instance.SetBlurTargets(0, 0.03f);

        //Disable interaction bubble
        Player[] players = PlayerManager.ReturnPlayers();

        for (int i = 0; i < players.Length; i++)
        {
            players[i].m_keybindPopUp.SetInactive();
            players[i].m_keybindPopUpExtra.SetInactive();
        }

        UISystem.DisableInteractionBubbles();

        //Test beat the buzzer progress
        IAchievement beatTheBuzzerAchv = AchievementManager.Instance?.GetAchievement(AchievementManager.ACHIEVEMENT_TYPE.BEAT_THE_BUZZER);

        if (beatTheBuzzerAchv != null)
        {
            var currentLevelTimes = GameManager.m_instance.ReturnLevelObject().LevelTimer();
            // The first entry of the level's timer targets is passed as the gold limit, together
            // with the rounded total of all stages.
            int goldTime = currentLevelTimes[0];
            beatTheBuzzerAchv.HandleStats(allStagesTimeSpent, goldTime);
        }

        IAchievement environmentalFriendlyAchv = AchievementManager.Instance?.GetAchievement(AchievementManager.ACHIEVEMENT_TYPE.ENVIRONMENTAL_FRIENDLY);
        if (environmentalFriendlyAchv != null)
        {
            environmentalFriendlyAchv.HandleStats(GameManager.ReturnAllStages());
        }
    }

    public void StopWinMusic()
    {
        winMusic.Stop();
    }
    private void SetData()
    {
        //Continue instruction
        SetContinueText();

        LevelStage[] stages = GameManager.ReturnAllStages();
        LevelObject levelObject = GameManager.m_instance.ReturnLevelObject();
        string specificLevelTxt = "";

        // When a single stage was replayed, the heading gets that stage's one-based number; for
        // index 1 it ends in " (<stage word> 2)".
        if (GameManager.specificStage)
        {
            specificLevelTxt = " (" + GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_COMPLETE)[0] + " " + (GameManager.specificStageIndex + 1) + ")";
        }

        m_levelIndicatorText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_COMPLETE)[2] + " " + levelObject.LevelIndex() + specificLevelTxt;

        var levelData = GameSaveData.ReturnCurrentSlotLevelData();

        // Each stage row shows this run's time. When a single stage was replayed, the other rows
        // are filled from saved level data and skip the star counting below.
        for (int i = 0; i < stages.Length; i++)
        {
            m_stagesStats[i].m_stageText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_COMPLETE)[0] + " " + (i + 1);
            m_stagesStats[i].m_stageTime.text = TimerUI.FormatTimeToString(stages[i].timeSpent);

            if (GameManager.specificStage)
            {
                if (i == GameManager.specificStageIndex)
                {
                    m_stagesStats[i].m_stageText.color = Color.white;
                    m_stagesStats[i].m_stageTime.color = Color.white;
                    m_stagesStats[i].m_boxesCount.color = Color.white;
                    m_stagesStats[i].timerIcon.color = Color.white;
                    m_stagesStats[i].fill.color = selectedColor;
                }
                else
                {
                    // The continue means that, for a replayed stage, allStarCout only gains the
                    // stars of the selected stage.
                    SetStatFromSavedDataForLevel(levelData.ReturnByBuildIndex(levelObject.BuildIndex()), i);
                    continue;
                }

            }

            m_stagesStats[i].m_boxesCount.text = stages[i].boxesShipped + "/" + stages[i].allStageBoxes;

            // Stars with an index below starsEarned are shown as active. With 2 stars earned and 3
            // images, stars 0 and 1 are active and star 2 is inactive.
            for (int j = 0; j < m_stagesStats[i].m_stars.Length; j++)
            {
                if (stages[i].starsEarned <= j)
                {
                    m_stagesStats[i].m_stars[j].sprite = m_starInactiveSprite;
                }
                else
                {
                    //Count all stars earned
                    allStarCout++;

                    m_stagesStats[i].m_stars[j].sprite = m_starActiveSprite;
                    var _mainModule = m_stagesStats[i].m_stars[j].GetComponentInChildren<ParticleSystem>(true).main;
                    // Enables playOnAwake on the star's child particle system, which is looked up
                    // even when inactive, so the effect plays when that object is activated.
                    _mainModule.playOnAwake = true;
                }
            }
        }

        // Completion analytics are only sent for a full-level run, not for a single replayed
        // stage.
        if (!GameManager.specificStage)
        {
            CustomEventSample.SendLevelCompletionData(
                _levelIndex: levelObject.LevelIndex(),
                _isCoop: GameSettings.isP2Joined,
                _time: allStagesTimeSpent,
                _starsCount: allStarCout
            );
        }

        //Stop level music instantly to not polute the win music
        GameManager.m_instance.SetGameplayMusicPaused(true);

        // True when any of the three stages earned exactly one star; it can force the lowest music
        // variant.
        bool _oneStar = GameManager.ReturnAllStages()[0].starsEarned == 1 || GameManager.ReturnAllStages()[1].starsEarned == 1 || GameManager.ReturnAllStages()[2].starsEarned == 1;

        //Use parameter based event instead
        if (allStarCout == 9 && TimerUI.instance.GetTimerIndex() == 0) //If gold time && got all 9 stars
        {
            // Index 0 needs both all 9 stars and a timer index of 0. The red check below comes
            // second, so a run with 9 stars but timer index 2 gets index 2.
            musicIndex = 0;
        }
        else if (_oneStar || TimerUI.instance.GetTimerIndex() == 2) //If any stage earned only one star || red time
        {
            musicIndex = 2;
        }
        else //Any other result
        {
            musicIndex = 1;
        }

        //Get a random message from all-stage-time
        string[] stampTexts = GetStampText();
        // Random.Range with int bounds excludes the upper bound, so the index is always inside the
        // array.
        m_stampText.text = stampTexts[Random.Range(0, stampTexts.Length)];
        // Stamp text and stamp image share one colour, picked by TimerUI from the rounded level
        // total.
        m_stampText.color = m_stampImg.color = TimerUI.instance.GetTimeColorByTargets(allStagesTimeSpent);

        //Set time value for all stages
        levelObject.SetLevelDataForLevel(GameManager.ReturnAllStages(), allStagesTimeSpent);

        //Setup Timer slider
        SetTimerSlider();
    }

    /// <summary>
    /// Fills one stage row from saved data, or returns without changes when no data is saved for
    /// the level. Times and stars come from the stage1, stage2 or stage3 fields picked by _i; any
    /// other index leaves the time text unchanged and shows every star as inactive.
    /// </summary>
    private void SetStatFromSavedDataForLevel(LevelsDataManager.LevelData _levelData, int _i)
    {
        if (_levelData == null)
        {
            return;
        }

        m_stagesStats[_i].m_boxesCount.text = _levelData.stageBoxesShipped[_i] + "/" + GameManager.ReturnAllStages()[_i].allStageBoxes;
        int _stageStars = 0;

        switch (_i)
        {
            case 0:
                m_stagesStats[_i].m_stageTime.text = TimerUI.FormatTimeToString(_levelData.stage1Timer);
                _stageStars = _levelData.stage1Stars;
                break;
            case 1:
                m_stagesStats[_i].m_stageTime.text = TimerUI.FormatTimeToString(_levelData.stage2Timer);
                _stageStars = _levelData.stage2Stars;
                break;
            case 2:
                m_stagesStats[_i].m_stageTime.text = TimerUI.FormatTimeToString(_levelData.stage3Timer);
                _stageStars = _levelData.stage3Stars;
                break;
            default:
                break;
        }

        for (int j = 0; j < m_stagesStats[_i].m_stars.Length; j++)
        {
            if (_stageStars <= j)
            {
                m_stagesStats[_i].m_stars[j].sprite = m_starInactiveSprite;
            }
            else
            {
                m_stagesStats[_i].m_stars[j].sprite = m_starActiveSprite;
            }
        }
    }

    /// <summary>
    /// Chooses a message set from cumulative limits. With targets 120 and 60: a total of 120 gives
    /// green, 150 gives yellow, and 181 gives red. These limits come from LevelObject.LevelTimer(),
    /// while the slider uses GameManager.ReturnLevelTimers().
    /// </summary>
    private string[] GetStampText()
    {
        int[] _targets = GameManager.m_instance.ReturnLevelObject().LevelTimer();

        if (allStagesTimeSpent <= _targets[0])
        {
            return GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.STAMP_TEXT_GREEN);
        }
        else if (allStagesTimeSpent <= _targets[0] + _targets[1])
        {
            return GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.STAMP_TEXT_YELLOW);
        }
        else
        {
            return GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.STAMP_TEXT_RED);
        }
    }

    private void SetTimerSlider()
    {
        /*   area backgrounds */

        m_greenBackground.color = TimerUI.instance.GreenDarkened;
        m_yellowBackground.color = TimerUI.instance.YellowDarkened;
        m_redBackground.color = TimerUI.instance.RedDarkened;

        /*   filler colors   */
        m_greenFill.color = TimerUI.instance.Green;
        m_yellowFill.color = TimerUI.instance.Yellow;
        m_redFill.color = TimerUI.instance.Red;

        // Each band's width is its target's share of the container width. With targets 120, 60 and
        // 60 in a 240-wide container, the widths are 120, 60 and 60. The yellow band then starts
        // at x = 122 and the red band at 120 + 60 + 4 = 184.
        int[] _targets = GameManager.m_instance.ReturnLevelTimers();
        int stagesGoldTimeSum = _targets[0] + _targets[1] + _targets[2]; //sum of gold time from all stages
        float bgFirstPartLength = ((float)_targets[0] / (float)stagesGoldTimeSum) * m_TimerSliderCont.sizeDelta.x;
        float bgSecondPartLength = ((float)_targets[1] / (float)stagesGoldTimeSum) * m_TimerSliderCont.sizeDelta.x;
        float bgThirdPartLength = ((float)_targets[2] / (float)stagesGoldTimeSum) * m_TimerSliderCont.sizeDelta.x;


        /*  Set backgrounds   */
        m_greenBackground.rectTransform.sizeDelta = new Vector2(bgFirstPartLength, m_greenBackground.rectTransform.sizeDelta.y);
        m_yellowBackground.rectTransform.sizeDelta = new Vector2(bgSecondPartLength, m_yellowBackground.rectTransform.sizeDelta.y);
        m_redBackground.rectTransform.sizeDelta = new Vector2(bgThirdPartLength, m_redBackground.rectTransform.sizeDelta.y);

        /*  Pad each background by 2 pixels to negate the obstructive margin size   */
        m_yellowBackground.rectTransform.anchoredPosition = new Vector2(bgFirstPartLength + GAPS_BETWEEN_TIME_SLIDER, m_yellowBackground.rectTransform.anchoredPosition.y);
        m_redBackground.rectTransform.anchoredPosition = new Vector2(bgFirstPartLength + bgSecondPartLength + GAPS_BETWEEN_TIME_SLIDER * 2, m_redBackground.rectTransform.anchoredPosition.y);


        /*  Set filler   */
        SetFillerValues();

        m_bestTimeText.enabled = m_bestTimeValueText.enabled = true;
        int levelBestTime = 0;

        if (!GameManager.specificStage)
        {
            // A full-level run compares against the saved BestTime of the level, and its timer
            // shows the rounded total of all stages.
            levelBestTime = GameSaveData.ReturnCurrentSlotLevelData().ReturnByBuildIndex(GameManager.level).BestTime;
            //Main Level timer value 
            m_currentTimer.text = TimerUI.FormatTimeToString(allStagesTimeSpent);
        }
        else
        {
            switch (GameManager.specificStageIndex)
            {
                case 0:
                    levelBestTime = GameSaveData.ReturnCurrentSlotLevelData().ReturnByBuildIndex(GameManager.level).stage1Timer;
                    break;
                case 1:
                    levelBestTime = GameSaveData.ReturnCurrentSlotLevelData().ReturnByBuildIndex(GameManager.level).stage2Timer;
                    break;
                case 2:
                    levelBestTime = GameSaveData.ReturnCurrentSlotLevelData().ReturnByBuildIndex(GameManager.level).stage3Timer;
                    break;
                default:
                    break;
            }
            //In case no data was saved, get the data from loaded data
            if (levelBestTime == 0)
            {
                levelBestTime = Mathf.RoundToInt(GameManager.ReturnAllStages()[GameManager.specificStageIndex].timeSpent);
            }
            //Stage level timer value 
            m_currentTimer.text = TimerUI.FormatTimeToString(Mathf.RoundToInt(GameManager.ReturnAllStages()[GameManager.specificStageIndex].timeSpent));
        }
        // The localized label goes into m_bestTimeValueText and the formatted time into
        // m_bestTimeText, and both get the band colour of the best time.
        m_bestTimeValueText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_COMPLETE)[1];
        m_bestTimeText.text = TimerUI.FormatTimeToString(levelBestTime);

        Color32 levelTimerColor = TimerUI.instance.GetTimeColorByTargets(levelBestTime);
        m_bestTimeValueText.color = m_bestTimeText.color = levelTimerColor;
        // The current timer's colour comes from TimerUI's own state, not from the total computed
        // here.
        m_currentTimer.color = TimerUI.instance.ReturnTimerColor();
    }

    /// <summary>
    /// Each band fills by how far the level total reaches into it, clamped to 0..1. With targets
    /// 120, 60 and 60 and a total of 150, green is 1, yellow is (150 − 120) / 60 = 0.5, and red is
    /// (150 − 180) / 60 = −0.5, which clamps to 0. The level total is used even when only one stage
    /// was replayed.
    /// </summary>
    private void SetFillerValues()
    {
        /* Calculate thresholds boundaries (where should we snap the slider to our given values)   */

        int[] _targets = GameManager.m_instance.ReturnLevelTimers();

        float thresholdValue01 = (_targets[0] + _targets[1]); //green -> yellow

        float currentTime = (float)allStagesTimeSpent;

        /*  We need to normalize the value to snap fill the fillers */
        float normValueGreen = Mathf.Clamp01(currentTime / _targets[0]);
        float normValueYellow = Mathf.Clamp01((currentTime - _targets[0]) / _targets[1]);
        float normValueRed = Mathf.Clamp01((currentTime - thresholdValue01) / _targets[2]);

        /*  Calculate the exact fill length (0 ~ fill (based on background max size)   */
        m_greenFill.rectTransform.sizeDelta = new Vector2(normValueGreen * m_greenBackground.rectTransform.sizeDelta.x, m_greenFill.rectTransform.sizeDelta.y);
        m_yellowFill.rectTransform.sizeDelta = new Vector2(normValueYellow * m_yellowBackground.rectTransform.sizeDelta.x, m_yellowFill.rectTransform.sizeDelta.y);
        m_redFill.rectTransform.sizeDelta = new Vector2(normValueRed * m_redBackground.rectTransform.sizeDelta.x, m_redFill.rectTransform.sizeDelta.y);
    }

    private void SetActionSequence()
    {
        // A new list replaces any earlier queue, and steps run in the order they are added below,
        // each with the wait passed to it.
        m_delays = new List<DelayedActions>();
        DelayedActions popUpWindow = new DelayedActions(() => {
            GetComponent<Animator>().SetTrigger("Pop");
            //Set corresponding music based on earned stars(1-3)
            RuntimeManager.StudioSystem.setParameterByName("Stars 1-3", musicIndex);

        }, BASE_DELAY);
        DelayedActions unfoldPaper = new DelayedActions(() => { m_paperAnimator.SetTrigger("PaperUnfold"); }, 0f);
        DelayedActions unfoldLevelIndicator = new DelayedActions(() => { m_levelIndicatorAnimator.SetTrigger("Pop"); }, PAPER_FOLD_DURATION);
        DelayedActions unfoldStage1 = new DelayedActions(() => { m_stagesStats[0].m_animator.SetTrigger("Pop"); }, LEVEL_INDICATOR_DELAY);
        DelayedActions unfoldStage2 = new DelayedActions(() => { m_stagesStats[1].m_animator.SetTrigger("Pop"); }, STAGE_UNFOLD_DURATION);
        DelayedActions unfoldStage3 = new DelayedActions(() => { m_stagesStats[2].m_animator.SetTrigger("Pop");  }, STAGE_UNFOLD_DURATION);
        DelayedActions unfoldTimer = new DelayedActions(() => { m_timerAnimator.SetTrigger("Pop"); }, TIMER_POP_DELAY);
        DelayedActions unfoldStamp = new DelayedActions(() => {
            m_stampAnimator.SetTrigger("Pop");
            // Continuing is allowed from the stamp step on, one step before the key prompt becomes
            // visible.
            canContinue = true;
        }, TIMER_POP_DELAY);
        DelayedActions showKeyPress = new DelayedActions(() => { m_continuePress.SetActive(true); }, STAGE_UNFOLD_DURATION);
        m_delays.Add(popUpWindow);
        m_delays.Add(unfoldPaper);
        m_delays.Add(unfoldLevelIndicator);
        m_delays.Add(unfoldStage1);
        m_delays.Add(unfoldStage2);
        m_delays.Add(unfoldStage3);
        m_delays.Add(unfoldTimer);
        m_delays.Add(unfoldStamp);
        m_delays.Add(showKeyPress);
    }


    private int allStarCout;
    private int allStagesTimeSpent;

    /// <summary>
    /// Keyboard players see "SPACE" followed by the localized skip word. Controller players see the
    /// skip word with the sprite of the button bound to interaction. Any other input type leaves
    /// both prompts as they were.
    /// </summary>
    private void SetContinueText()
    {
        string skipText = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.DIALOG_SKIP_TEXT)[1].ToUpper();

        switch (playerInputMgr.inputType)
        {
            case GameSettings.InputType.Keyboard:
                m_continueKeyboardText.enabled = true;
                m_continueKeyboardText.text = "SPACE " + skipText;
                m_joystickActionBtn.enabled = m_continueJoystickText.enabled = false;
                break;
            case GameSettings.InputType.Controller:
                m_continueKeyboardText.enabled = false;
                m_joystickActionBtn.enabled = m_continueJoystickText.enabled = true;
                m_continueJoystickText.text = skipText;

                //Set action button
                m_joystickActionBtn.sprite = UISystem.SelectButtonByName(playerInputMgr.GetAction(InputManager.PLAYER_ACTION.INTERACTION), playerInputMgr.controllerType);
                break;
        }
    }

    private void Update()
    {
        if (m_delays == null)
        {
            return;
        }

        // Only the head entry advances, which is what makes the queued waits add up one after
        // another.
        if (m_delays.Count > 0)
        {
            m_delays[0].Update();
        }

        if (canContinue)
        {
            if(playerInputMgr.ListenForClick(InputManager.PLAYER_ACTION.CLICK)
                || playerInputMgr.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))
            {
                //Continue to level select
                GameManager.m_instance.ReturnToLevelSelection(false);
                // Stops any pending coroutine, such as the delayed start of the win music.
                StopAllCoroutines();

                // Cleared at once so that input on later frames does not call
                // ReturnToLevelSelection again.
                canContinue = false;
            }
        }
    }

    /// <summary>
    /// Waits in real time before starting the emitter, so a paused or slowed timescale does not
    /// delay the music.
    /// </summary>
    private IEnumerator StartPlayingWinSound (float _delay)
    {
        yield return new WaitForSecondsRealtime(_delay);

        winMusic.Play();
    }
}
