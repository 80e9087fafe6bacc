/*
 * Represents one entry in the level list. SetLevelObject must be called first: it caches the
 * Animator, fills the labels, and decides between chapter-locked, star-locked, not-completed and
 * completed views, each with its own containers and fill colour. Locked entries ignore
 * SetSelected; other entries pass themselves to LevelSelectionManager. SetSelectedAnimator and
 * SetActive drive the entry's Animator and, for delayed changes, a coroutine.
 */
using FMODUnity;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelListItem : MonoBehaviour
{
    public RectTransform m_rectTransform;

    private Animator m_animator;
    private LevelObject levelObject;
    public bool isLocked { get; protected set; } = false;
    private bool isSelected = false;

    [SerializeField] private Image m_fill;
    [SerializeField] private TextMeshProUGUI m_levelIndexText;
    [SerializeField] private TextMeshProUGUI m_stageIndex1, m_stageIndex2, m_stageIndex3;

    [SerializeField] private GameObject m_timerCont;
    [SerializeField] private GameObject m_lockedCont, m_notCompletedCont, m_completedCont, m_chapterLockCont;
    [SerializeField] private GameObject m_coffeeDrinkIcon;

    [SerializeField] private TextMeshProUGUI m_lockedText;
    [SerializeField] private TextMeshProUGUI m_chapterLockText;
    [SerializeField] private TextMeshProUGUI m_toUnlockText, m_unlockCountText;

    [SerializeField] private TextMeshProUGUI notCompletedText;
    [SerializeField] private TextMeshProUGUI unlockChapterText;
    
    [SerializeField] private TextMeshProUGUI m_timeText;
    [SerializeField] private Image m_timerIconIMG;
    [SerializeField] private Image[] m_stage1Stars;
    [SerializeField] private Image[] m_stage2Stars;
    [SerializeField] private Image[] m_stage3Stars;
    [SerializeField] private EventReference selectEvent;

    private bool isCompleted;

    /// <summary>
    /// The sound and the animator update happen only when the state actually changes, so repeated
    /// calls with the same value are silent.
    /// </summary>
    public void SetSelectedAnimator(bool _state)
    {
        if (isSelected != _state)
        {
            isSelected = _state;
            RuntimeManager.PlayOneShot(selectEvent);
            m_animator.SetBool("Selected", _state);
        }
    }

    public void SetSelected()
    {
        if (isLocked)
            return;
        LevelSelectionManager.instance.SelectSpecificElement(this);
    }

    /// <summary>
    /// With no delay, showing sets `Enabled` and hiding fires `Disable` and deactivates the object
    /// at once. With a delay, the object is activated first when showing, because a coroutine
    /// cannot start on an inactive GameObject. When hiding, the object stays active until the
    /// coroutine runs.
    /// </summary>
    public void SetActive(float _delay = 0, bool _state = true)
    {
        if (_delay == 0)
        {
            if (_state)
            {
                m_animator.SetBool("Enabled", _state);
                return;
            }

            m_animator.SetTrigger("Disable");
            gameObject.SetActive(false);
        }
        else
        {
            if (_state)
                gameObject.SetActive(true);

            StartCoroutine(SetActiveAfterTime(_delay, _state));
        }
    }

    public bool IsCompleted()
    {
        return isCompleted;
    }

    public void SetLevelObject(LevelObject _levelObject)
    {
        levelObject = _levelObject;
        // The Animator is only fetched here, so SetSelectedAnimator and SetActive depend on this
        // method having run.
        m_animator = GetComponent<Animator>();

        string levelText = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)[1];
        string stageText = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)[2];

        m_levelIndexText.text = levelText + " " + _levelObject.LevelIndex();
        m_stageIndex1.text = stageText + " 1";
        m_stageIndex2.text = stageText + " 2";
        m_stageIndex3.text = stageText + " 3";

        int _starCount;

        // The star total used for the unlock check counts co-op levels when a second player has
        // joined and single-player levels otherwise.
        if (GameSettings.isP2Joined) _starCount = GameSaveData.ReturnCurrentSlotLevelData().GetCollectedStarsByLevelType(LevelObject.LEVEL_TYPE.COOP);
        else _starCount = GameSaveData.ReturnCurrentSlotLevelData().GetCollectedStarsByLevelType(LevelObject.LEVEL_TYPE.SINGLEPLAYER);

        // In development mode both lock checks are skipped, so every entry is shown as unlocked.
        if (!GameSettings.developmentMode)
        {
            if (ChaptersLock.IsLevelLockedByChapter(levelObject, out string chapterText, false))
            {
                isLocked = true;
                m_chapterLockCont.SetActive(true);
                m_lockedCont.SetActive(false);
                m_notCompletedCont.SetActive(false);
                m_completedCont.SetActive(false);

                m_chapterLockText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)[4];
                m_fill.color = LevelSelectionManager.instance.lockedColor;
                unlockChapterText.text = chapterText;

                return;
            }
            else if (_starCount < _levelObject.StarsRequired())
            {
                // This is the star lock: for example, with 12 stars collected and 15 required the
                // entry is locked and shows 15. The timer container is hidden here, which the
                // chapter-lock branch does not do.
                isLocked = true;
                m_fill.color = LevelSelectionManager.instance.lockedColor;
                m_lockedText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)[4];
                m_toUnlockText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)[6];
                m_unlockCountText.text = _levelObject.StarsRequired().ToString();

                m_lockedCont.SetActive(true);
                m_chapterLockCont.SetActive(false);
                m_timerCont.SetActive(false);
                m_notCompletedCont.SetActive(false);
                m_completedCont.SetActive(false);

                return;
            }
        }

        //NOT COMPLETED
        if (_levelObject.m_levelData == null)
        {
            // isCompleted is only set on these two unlocked paths, so a locked entry keeps its
            // previous value, false by default.
            isCompleted = false;
            m_fill.color = LevelSelectionManager.instance.notCompletedColor;
            LevelSelectionManager.SetStarsActive(0, m_stage1Stars);
            LevelSelectionManager.SetStarsActive(0, m_stage2Stars);
            LevelSelectionManager.SetStarsActive(0, m_stage3Stars);

            notCompletedText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)[5];

            m_chapterLockCont.SetActive(false);
            m_timerCont.SetActive(false);
            m_notCompletedCont.SetActive(true);
            return;
        }
        else isCompleted = true;

        SetValuesByData(_levelObject.m_levelData);
    }

    /// <summary>
    /// Uses the same cumulative stage limits as the details panel to colour the entry, but falls
    /// back to index 2 when the best time is above the sum of all limits. For example, with limits
    /// {60, 30, 30} and a best time of 130, no sum reaches 130, so the index 2 colours are used.
    /// </summary>
    private void SetValuesByData(LevelsDataManager.LevelData _data)
    {
        m_chapterLockCont.SetActive(false);
        m_timeText.text = TimerUI.FormatTimeToString(_data.BestTime);

        LevelSelectionManager.SetStarsActive(_data.stage1Stars, m_stage1Stars);
        LevelSelectionManager.SetStarsActive(_data.stage2Stars, m_stage2Stars);
        LevelSelectionManager.SetStarsActive(_data.stage3Stars, m_stage3Stars);

        // The coffee icon directly mirrors the saved flag.
        m_coffeeDrinkIcon.SetActive(_data.coffeeDrank);

        int _spentTimer = 0;
        for (int i = 0; i < 3; i++)
        {
            _spentTimer += levelObject.LevelTimer()[i];
            if (_data.BestTime <= _spentTimer)
            {
                m_fill.color = LevelSelectionManager.instance.timerBackgroundColors[i];
                m_timeText.color = LevelSelectionManager.instance.timerColors[i];
                m_timerIconIMG.color = LevelSelectionManager.instance.timerColors[i];
                return;
            }
        }

        m_fill.color = LevelSelectionManager.instance.timerBackgroundColors[2];
        m_timeText.color = LevelSelectionManager.instance.timerColors[2];
        m_timerIconIMG.color = LevelSelectionManager.instance.timerColors[2];
    }

    /// <summary>
    /// After the wait it calls SetActive with zero delay, so the immediate branch does the actual
    /// show or hide.
    /// </summary>
    IEnumerator SetActiveAfterTime(float _time, bool _state)
    {
        yield return new WaitForSeconds(_time);

        SetActive(0, _state);
    }
}
