/*
 * Drives the details panel for the level chosen in the level list. SelectLevelObject starts a
 * transition: the old background stays as the sprite, the new one becomes the material's
 * `_TargetTex`, and a saturation target is chosen (0 when locked, 1 otherwise) along with the lock
 * display. Update then moves changeDelta from 0 to 1 to fade `_Blend` and `_Saturation`.
 * RefreshInfo fills the level label, stage images, stars, stage times and best-time colour. It
 * reads m_currentLevelSelected without a null check, so a level must already have been chosen
 * through SelectLevelObject.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class CurrentSelectedLevelUI : MonoBehaviour
{
    private const float BACKGROUND_CHANGE_SPEED = 3f;

    [SerializeField] private TextMeshProUGUI m_currentLevelSelectedIndex;
    [SerializeField] private Image[] m_stagesIMG;
    [SerializeField] private Image[] m_stage1Stars, m_stage2Stars, m_stage3Stars;

    [SerializeField] private GameObject[] stageTimeCont;
    [SerializeField] private TextMeshProUGUI[] stageTimeText;


    [SerializeField] private Image m_backgroundImage;

    [SerializeField] private TextMeshProUGUI m_bestTimeTimerText, m_bestTimeText;
    [SerializeField] private Image m_timerIcon;

    [SerializeField] private Animator m_animator;

    [SerializeField] private TextMeshProUGUI toUnlockText, starsCountToUnlockText, chapterLockText;
    [SerializeField] private GameObject countLockCont;
    [SerializeField] private Animator lockCont;

    private LevelObject m_currentLevelSelected;
    private Material m_backgroundMaterial;
    private float changeDelta;
    private float saturationStart, saturationTarget;

    private string levelText;
    public void SelectLevelObject(LevelObject _levelObject, bool _isLocked)
    {
        // Choosing the level already shown returns early, so the running fade is not restarted.
        if (m_currentLevelSelected == _levelObject)
            return;

        // The localized labels are fetched once, on the first selection, and reused afterwards.
        if ((levelText == "" || levelText == null))
        {
            levelText = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)[1];
            m_bestTimeText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)[3];
        }

        if (m_backgroundMaterial == null)
        {
            // The material is cached on first use, because Update writes to it every frame.
            m_backgroundMaterial = m_backgroundImage.material;
        }

        // The image shown so far stays as the main sprite and the new one is the blend target.
        if (m_currentLevelSelected != null)
        {
            m_backgroundImage.sprite = m_currentLevelSelected.BackgroundImage();
        }
        m_currentLevelSelected = _levelObject;

        m_animator.SetTrigger("Refresh");
        // The new level's texture becomes the blend target, and `_Blend` is reset to 0 so Update
        // fades from the previous sprite to it.
        m_backgroundMaterial.SetTexture("_TargetTex", _levelObject.BackgroundImage().texture);
        changeDelta = 0;
        m_backgroundMaterial.SetFloat("_Blend", 0); 
        
        // The start value is read from the material, so a fade that is cut off continues from its
        // current saturation instead of jumping.
        saturationStart = m_backgroundMaterial.GetFloat("_Saturation");
        // m_currentLevelSelected was just set to _levelObject, so the null check here tests the
        // argument.
        if (_isLocked && m_currentLevelSelected != null)
        {
            saturationTarget = 0;
            // If the lock animator is already locked, a Refresh trigger replays the lock animation
            // instead of setting the same bool again.
            if (lockCont.GetBool("Lock"))
            {
                lockCont.SetTrigger("Refresh");
            }
            else
            {
                lockCont.SetBool("Lock", true);
            }
            string chapterNum;
            // A chapter lock takes priority over the star-count lock, and the returned chapter
            // text is shown as it is.
            if (ChaptersLock.IsLevelLockedByChapter(m_currentLevelSelected, out chapterNum))
            {
                countLockCont.SetActive(false);
                chapterLockText.enabled = true;
                chapterLockText.text = chapterNum;
            }
            else
            {
                SetLockByCount();
            }
        }
        else
        {
            saturationTarget = 1;
            lockCont.SetBool("Lock", false);
        }

        m_currentLevelSelected = _levelObject;
    }

    public void RefreshInfo()
    {
        Sprite[] _stages = m_currentLevelSelected.StageSprites();
        m_currentLevelSelectedIndex.text = levelText + " " + m_currentLevelSelected.LevelIndex();

        // This sets the global shader value straight to the target, while Update animates the
        // material's own property over time.
        Shader.SetGlobalFloat("_Saturation", saturationTarget);

        // Each stage image takes the sprite at the same index, so StageSprites must hold at least
        // as many entries as m_stagesIMG.
        for (int i = 0; i < m_stagesIMG.Length; i++)
        {
            m_stagesIMG[i].enabled = false;
            m_stagesIMG[i].sprite = _stages[i];
            m_stagesIMG[i].enabled = true;
        }

        // No saved data means the level was never completed: show placeholders, white colours and
        // zero stars, then stop.
        if (m_currentLevelSelected.m_levelData == null)
        {
            m_bestTimeTimerText.text = "--:--";
            // The wide spacing applies only to the placeholder and is set back to 0 at the end
            // when a real time is shown.
            m_bestTimeTimerText.characterSpacing = 11f;

            m_bestTimeTimerText.color = Color.white;
            m_timerIcon.color = Color.white;

            SetStageTimersActive(false);
            LevelSelectionManager.SetStarsActive(0, m_stage1Stars);
            LevelSelectionManager.SetStarsActive(0, m_stage2Stars);
            LevelSelectionManager.SetStarsActive(0, m_stage3Stars);

            return;
        }

        LevelSelectionManager.SetStarsActive(m_currentLevelSelected.m_levelData.stage1Stars, m_stage1Stars);
        LevelSelectionManager.SetStarsActive(m_currentLevelSelected.m_levelData.stage2Stars, m_stage2Stars);
        LevelSelectionManager.SetStarsActive(m_currentLevelSelected.m_levelData.stage3Stars, m_stage3Stars);

        m_bestTimeTimerText.text = TimerUI.FormatTimeToString(m_currentLevelSelected.m_levelData.BestTime);
        stageTimeText[0].text = TimerUI.FormatTimeToString(m_currentLevelSelected.m_levelData.stage1Timer);
        stageTimeText[1].text = TimerUI.FormatTimeToString(m_currentLevelSelected.m_levelData.stage2Timer);
        stageTimeText[2].text = TimerUI.FormatTimeToString(m_currentLevelSelected.m_levelData.stage3Timer);


        // Stage limits are summed, and the first running sum that the best time fits under picks
        // the colour. For example, with limits {60, 30, 30} and a best time of 75, 75 > 60 but 75
        // <= 90, so colour index 1 is used. A time above the full sum leaves the colours as they
        // were.
        int _timerSpent = 0;
        SetStageTimersActive(true);
        for (int i = 0; i < 3; i++)
        {
            stageTimeCont[i].SetActive(true);
            _timerSpent += m_currentLevelSelected.LevelTimer()[i];

            if (m_currentLevelSelected.m_levelData.BestTime <= _timerSpent)
            {
                m_bestTimeTimerText.color = LevelSelectionManager.instance.timerColors[i];
                m_timerIcon.color = LevelSelectionManager.instance.timerColors[i];
                break;
            }
        }

        m_bestTimeTimerText.characterSpacing = 0;
    }

    private void SetStageTimersActive(bool _state)
    {
        for (int i = 0; i < stageTimeCont.Length; i++)
        {
            stageTimeCont[i].SetActive(_state);
        }
    }

    private void SetLockByCount()
    {
        countLockCont.SetActive(true);

        toUnlockText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)[6];
        starsCountToUnlockText.text = m_currentLevelSelected.StarsRequired().ToString();
        chapterLockText.enabled = false;
    }

    private void Update()
    {
        if (changeDelta == 1)
            return;

        if (m_backgroundMaterial == null)
            return;

        // At speed 3 the fade from 0 to 1 takes about a third of a second. Clamp01 makes it land
        // exactly on 1, which stops the updates above.
        changeDelta = Mathf.Clamp01(changeDelta + Time.deltaTime * BACKGROUND_CHANGE_SPEED);
        m_backgroundMaterial.SetFloat("_Blend", changeDelta);
        m_backgroundMaterial.SetFloat("_Saturation", Mathf.Lerp(saturationStart, saturationTarget, changeDelta));
    }
}
