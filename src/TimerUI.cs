/*
 * Tracks elapsed level time against three back-to-back budgets (green, yellow, red) taken from the
 * GameManager's level timers. It draws a radial clock that empties over the current budget and a
 * three-segment bar whose segment widths follow the budget lengths. Start reads the timers, builds
 * darkened shades, restores a checkpoint time if needed and lays out the bar. Update then advances
 * the time only while the level is idle, no dialog is open and the stage has started. Each frame
 * it refreshes the text and fills, switches state at a budget boundary and blends the clock
 * colours. In single-stage mode the bar is hidden and the clock runs against the whole level, with
 * no state switches or out-of-time check.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using FMODUnity;

public class TimerUI : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake so other scripts can reach it from their own Start.
    /// </summary>
    public static TimerUI instance;
    /// <summary>
    /// The order matches levelTimers: index 0 is the green budget, 1 yellow, 2 red.
    /// </summary>
    enum TIMER_STATE
    {
        GREEN,
        YELLOW,
        RED
    };

    [SerializeField] TextMeshProUGUI m_currentTime;
    [SerializeField] TextMeshProUGUI m_targetTime;
    [SerializeField] Image m_clockFill;
    [SerializeField] Image m_clockFillBg;
    [SerializeField] Image m_clockFillBgDarkened;

    [SerializeField] Image m_targetTimerFillBg;

    [SerializeField] RectTransform m_sliderFillerCont;
    [SerializeField] GameObject timerTargetCont;

    [SerializeField] RectTransform 
        m_greenFillBG, m_yellowFillBG, m_redFillBG,
        m_greenFill, m_yellowFill, m_redFill;
        

    [SerializeField] Color32 m_greenColor, m_yellowColor, m_redColor;

    /// <summary>
    /// Keeps the FMOD "1 Minute Left" parameter from being set again once it has been raised.
    /// </summary>
    bool isOneMinLeft;

    Animator m_timerFillAnimator;
    bool isTimerRunningOut;

    bool isTimerActive;

    Color32 
        m_greenDarkened, m_yellowDarkened, m_redDarkened;

    /// <summary>
    /// Colour blend state: ChangeState records start and target, and Update moves
    /// deltaTimeColorChange from 0 to 1 while isColorChanging is set.
    /// </summary>
    bool isColorChanging;
    Color32 m_colorChangeStart, m_colorChangeDarkenedStart;
    Color32 m_colorChangeTarget, m_colorChangeDarkenedTarget;
    float deltaTimeColorChange = 0;

    public Color32 Green { get { return m_greenColor; } }
    public Color32 Yellow { get { return m_yellowColor; } }
    public Color32 Red { get { return m_redColor; } }

    public Color32 GreenDarkened { get { return m_greenDarkened; } }
    public Color32 YellowDarkened { get { return m_yellowDarkened; } }
    public Color32 RedDarkened { get { return m_redDarkened; } }
    

    /// <summary>
    /// allTimer is the sum of the three budgets in seconds; currentTimer is total seconds elapsed
    /// in the level.
    /// </summary>
    float allTimer = 0;
    float currentTimer = 0;
    int[] levelTimers;

    TIMER_STATE timerState;

    /// <summary>
    /// timerTarget is the length of the budget the clock is showing, and timerFillDelta the seconds
    /// spent in it; Update divides the second by the first for the clock fill.
    /// </summary>
    float timerTarget;
    float timerFillDelta;
    
    Animator m_animator;

    private void Awake()
    {
        instance = this;
    }

    void Start()
    {
        m_animator = GetComponent<Animator>();
        m_timerFillAnimator = m_clockFill.GetComponent<Animator>();

        // At least three entries are read here, and every budget later acts as a divisor.
        levelTimers = GameManager.m_instance.ReturnLevelTimers();
        allTimer = levelTimers[0] + levelTimers[1] + levelTimers[2];

        RuntimeManager.StudioSystem.setParameterByName("1 Minute Left", 0);

        SetDarkenedColors();

        if (GameManager.specificStage)
        {
            m_sliderFillerCont.gameObject.SetActive(false);
            timerTargetCont.SetActive(false);

            timerTarget = allTimer;
        }
        else if (GameManager.restartFromCheckpoint)
        {
            // Rebuilds the time spent inside the current budget from the saved total, e.g. budgets
            // 60/30/30 and lastTimer 75 take the second branch and give timerFillDelta 15.
            currentTimer = LevelStageSaveData.lastTimer;

            if (currentTimer <= levelTimers[0])
            {
                timerFillDelta = currentTimer;
            }
            else if (currentTimer <= levelTimers[0] + levelTimers[1])
            {
                timerFillDelta = currentTimer - levelTimers[0];
            }
            else
            {
                timerFillDelta = currentTimer - (levelTimers[0] + levelTimers[1]);
            }



            // ChangeState sets only the blend target for yellow and red, so setting the blend to 1
            // makes the next Update jump straight to the target colours.
            ChangeState(GetStateBasedByCurrentTime());

            deltaTimeColorChange = 1;
            isColorChanging = true;
        }

        isTimerRunningOut = false;

        SetFillerColors();
        SetStartingValues();
        SetFillerValues();

        SetTimerVisible(true);

        isTimerActive = true;

        // A run starting at zero enters green here, which also sets timerTarget so the first fill
        // division has a budget.
        if (currentTimer == 0)
            ChangeState(TIMER_STATE.GREEN);


    }

    /// <summary>
    /// Boundaries are inclusive: with budgets 60/30/30, exactly 60 seconds still returns 0 and 90
    /// returns 1.
    /// </summary>
    public int GetTimerIndex()
    {
        if (currentTimer <= levelTimers[0])
        {
            return 0;
        }
        else if (currentTimer <= levelTimers[1] + levelTimers[0])
        {
            return 1;
        }

        return 2;

    }
    public void SetTimerActive(bool _state)
    {
        SetTimerVisible(_state);
        isTimerActive = _state;
    }

    public void SetTimerVisible(bool _state)
    {
        m_animator.SetBool("Enabled", _state);
    }

    /// <summary>
    /// Pads minutes and seconds to two digits, e.g. 125.7 gives minutes 2 and seconds 5, so
    /// "02:05"; 100 minutes or more prints three minute digits.
    /// </summary>
    public static string FormatTimeToString(float _timeInSeconds)
    {
        int minutes = Mathf.FloorToInt(_timeInSeconds / 60F);
        int seconds = Mathf.FloorToInt(_timeInSeconds - minutes * 60);

        return (minutes < 10 ? "0" + minutes : minutes.ToString()) + (seconds < 10 ? ":0" + seconds : ":" + seconds);
    }



    public bool IsTimerActive()
    {
        return isTimerActive;
    }

    public float GetCurrentTimer() { return currentTimer; }

    public Color32 ReturnTimerColor()
    {
        return m_clockFillBg.color;
    }

    /// <summary>
    /// Same inclusive boundaries as GetTimerIndex, applied to any given time, e.g. a saved result.
    /// </summary>
    public Color32 GetTimeColorByTargets(int _time)
    {
        if (_time <= levelTimers[0])
            return m_greenColor;
        else if (_time <= levelTimers[0] + levelTimers[1])
            return m_yellowColor;

        return m_redColor;
    }
    public string GetTimeStringByTarget(int _time)
    {
        if (_time <= levelTimers[0])
            return "GREEN";
        else if (_time <= levelTimers[0] + levelTimers[1])
            return "YELLOW";

        return "RED";
    }

    /// <summary>
    /// Splits the container width in proportion to the budgets and places each segment after the
    /// widths before it. With width 300 and budgets 60/30/30 the widths are 150/75/75, yellow
    /// starts at 150 and red at 225.
    /// </summary>
    private void SetStartingValues()
    {
        float greenSize = (float)levelTimers[0] / allTimer * m_sliderFillerCont.sizeDelta.x;
        float yellowSize = (float)levelTimers[1] / allTimer * m_sliderFillerCont.sizeDelta.x;
        float redSize = (float)levelTimers[2] / allTimer * m_sliderFillerCont.sizeDelta.x;

        m_greenFillBG.sizeDelta = new Vector2(greenSize, m_greenFillBG.sizeDelta.y);
        m_yellowFillBG.sizeDelta = new Vector2(yellowSize, m_greenFillBG.sizeDelta.y);
        m_redFillBG.sizeDelta = new Vector2(redSize, m_greenFillBG.sizeDelta.y);

        m_yellowFillBG.anchoredPosition = new Vector2(greenSize, m_yellowFillBG.anchoredPosition.y);
        m_redFillBG.anchoredPosition = new Vector2(greenSize + yellowSize, m_redFillBG.anchoredPosition.y);
    }

    /// <summary>
    /// Each fill is the fraction of its own budget used, clamped to 0..1. At 75 seconds with
    /// 60/30/30, green is 1, yellow 0.5, and red is clamped from a negative value to 0.
    /// </summary>
    private void SetFillerValues()
    {
        float timeLeftYellow = levelTimers[0] + levelTimers[1];

        float greenScale = Mathf.Clamp01(currentTimer / levelTimers[0]);
        float yellowScale = Mathf.Clamp01((currentTimer - levelTimers[0]) / levelTimers[1]);
        float redScale = Mathf.Clamp01((currentTimer - timeLeftYellow) / levelTimers[2]);
        m_greenFill.sizeDelta = new Vector2(greenScale * m_greenFillBG.sizeDelta.x, m_greenFill.sizeDelta.y);
        m_yellowFill.sizeDelta = new Vector2(yellowScale * m_yellowFillBG.sizeDelta.x, m_yellowFill.sizeDelta.y);
        m_redFill.sizeDelta = new Vector2(redScale * m_redFillBG.sizeDelta.x, m_redFill.sizeDelta.y);
    }

    /// <summary>
    /// On a budget change the clock restarts full (timerFillDelta 0), the low-time flicker is
    /// turned off and a fresh colour blend starts from the current colours.
    /// </summary>
    private void TryChangeTimerState()
    {
        TIMER_STATE newState = GetStateBasedByCurrentTime();


        if (newState != timerState)
        {
            deltaTimeColorChange = 0;
            isColorChanging = true;

            timerFillDelta = 0;

            SetTimerAnimatorFlick(false);

            ChangeState(newState);
        }
    }


    /// <summary>
    /// Green covers 0 through the first budget inclusive, yellow anything above that up to the sum
    /// of the first two. Everything later falls to red, including time past allTimer.
    /// </summary>
    private TIMER_STATE GetStateBasedByCurrentTime()
    {
        TIMER_STATE newState = TIMER_STATE.GREEN;

        if (currentTimer / levelTimers[0] >= 0f && currentTimer / levelTimers[0] <= 1)
        {
            newState = TIMER_STATE.GREEN;
        }
        else if ((currentTimer - levelTimers[0]) / levelTimers[1] > 0f && (currentTimer - levelTimers[0]) / levelTimers[1] <= 1)
        {
            newState = TIMER_STATE.YELLOW;
        }
        else
        {
            newState = TIMER_STATE.RED;
        }

        return newState;
    }

    /// <summary>
    /// Returns early when the state is unchanged, so the animator bool is only written on a real
    /// change.
    /// </summary>
    private void SetTimerAnimatorFlick(bool _state)
    {
        if (_state == isTimerRunningOut)
            return;

        isTimerRunningOut = _state;
        m_timerFillAnimator.SetBool("TimeRunningOut", isTimerRunningOut);

    }

    /// <summary>
    /// The current clock colours are captured first, so the blend starts from whatever is showing,
    /// even mid-blend. Green also sets its colours immediately, unlike yellow and red.
    /// </summary>
    private void ChangeState(TIMER_STATE _state)
    {
        timerState = _state;

        m_colorChangeStart = m_clockFillBg.color;
        m_colorChangeDarkenedStart = m_clockFillBgDarkened.color;

        switch (timerState)
        {
            case TIMER_STATE.GREEN:
                
                m_colorChangeTarget = m_greenColor;
                m_colorChangeDarkenedTarget = m_greenDarkened;
                m_clockFillBgDarkened.color = m_greenDarkened;
                m_clockFillBg.color = m_targetTimerFillBg.color = m_greenColor;

                m_targetTime.text = FormatTimeToString(levelTimers[0]);
                // A single-stage run keeps timing its clock against the whole level.
                timerTarget = GameManager.specificStage ? allTimer : levelTimers[0];

                break;
            case TIMER_STATE.YELLOW:
                
                m_colorChangeDarkenedTarget = m_yellowDarkened;
                m_colorChangeTarget = m_yellowColor;

                m_targetTime.text = FormatTimeToString(levelTimers[0] + levelTimers[1]);
                timerTarget = levelTimers[1];
                break;
            case TIMER_STATE.RED:
                m_colorChangeDarkenedTarget = m_redDarkened;
                m_colorChangeTarget = m_redColor;

                m_targetTime.text = FormatTimeToString(allTimer);
                timerTarget = levelTimers[2];

                break;
        }
    }

    /// <summary>
    /// Scales RGB to 70% with truncation, e.g. a channel of 200 becomes 140 and 255 becomes 178.
    /// </summary>
    private void SetDarkenedColors()
    {
        float darkenedScale = 0.7f;

        m_greenDarkened = new Color32((byte)(m_greenColor.r * darkenedScale), (byte)(m_greenColor.g * darkenedScale), (byte)(m_greenColor.b * darkenedScale), m_greenColor.a);
        m_yellowDarkened = new Color32((byte)(m_yellowColor.r * darkenedScale), (byte)(m_yellowColor.g * darkenedScale), (byte)(m_yellowColor.b * darkenedScale), m_greenColor.a);
        m_redDarkened = new Color32((byte)(m_redColor.r * darkenedScale), (byte)(m_redColor.g * darkenedScale), (byte)(m_redColor.b * darkenedScale), m_greenColor.a);

    }

    private void SetFillerColors()
    {
        m_greenFillBG.GetComponent<Image>().color = m_greenDarkened;
        m_yellowFillBG.GetComponent<Image>().color = m_yellowDarkened;
        m_redFillBG.GetComponent<Image>().color = m_redDarkened;

        m_greenFill.GetComponent<Image>().color = m_greenColor;
        m_yellowFill.GetComponent<Image>().color = m_yellowColor;
        m_redFill.GetComponent<Image>().color = m_redColor;


    }

    /// <summary>
    /// Fires once elapsed time reaches the sum of all three budgets.
    /// </summary>
    private void CheckIfNotRunOutOfTime()
    {
        if (currentTimer / allTimer >= 1)
        {
            GameManager.m_instance.RunOutOfTime();
            return;
        }
    }

    
    /// <summary>
    /// Time stands still while the timer is inactive, the level is not idle, a dialog is open or
    /// the stage has not started.
    /// </summary>
    void Update()
    {
        if (!isTimerActive || GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE || 
            Dialog.isDialogEnabled || !GameManager.ReturnCurrentLevelStage().GetIsStageStarted())
        {
            return;
        }

        // The current stage's own time spent grows by the same step as the level timer.
        GameManager.ReturnCurrentLevelStage().timeSpent += Time.deltaTime;

        currentTimer += Time.deltaTime;

        // Raised once when under 60 seconds remain, e.g. a 120-second level crosses it just after
        // 60 seconds.
        if (!isOneMinLeft && allTimer - currentTimer < 60)
        {
            RuntimeManager.StudioSystem.setParameterByName("1 Minute Left", 1);
            isOneMinLeft = true;
        }

        timerFillDelta += Time.deltaTime;

        m_currentTime.text = FormatTimeToString(currentTimer);
        
        // The clock empties as the budget is used, e.g. 27 of 30 seconds leaves 0.1, which is
        // under 0.2 and starts the flicker.
        float fillAmount = 1 - (timerFillDelta / timerTarget);

        m_clockFill.fillAmount = fillAmount;

        if (fillAmount < 0.2f)
            SetTimerAnimatorFlick(true);

        // Single-stage runs stop here, skipping the bar, state switches, the out-of-time check and
        // colour blending.
        if (GameManager.specificStage)
            return;

        SetFillerValues();
        TryChangeTimerState();

        CheckIfNotRunOutOfTime();

        if (isColorChanging)
        {
            // Doubling the step makes a blend last half a second; Clamp01 returns exactly 1 at the
            // end, so the equality test below ends it.
            deltaTimeColorChange = Mathf.Clamp01(deltaTimeColorChange + (Time.deltaTime * 2));

            m_targetTimerFillBg.color = m_clockFillBg.color = Color32.Lerp(m_colorChangeStart, m_colorChangeTarget, deltaTimeColorChange);
            m_clockFillBgDarkened.color = Color32.Lerp(m_colorChangeDarkenedStart, m_colorChangeDarkenedTarget, deltaTimeColorChange);

            if (deltaTimeColorChange == 1)
                isColorChanging = false;
        }
    }
}
