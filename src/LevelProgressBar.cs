/*
 * Drives the in-level HUD: a fill slider for shipped boxes over the stage total, star markers
 * placed at each star's box requirement, and a row of stage icons marked current, completed or
 * inactive. Init registers the static instance and lays out the stages. Refresh, given the box
 * that just shipped, retargets the slider, spawns a star effect when a threshold is hit exactly,
 * and completes the stage once trucks or box counts run out. Update animates the fill. The nested
 * StageProperty structs read sprites and the arrow from the static instance, so Init must run
 * before any stage state changes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LevelProgressBar : MonoBehaviour
{
    const string STAR_GET_SOUND = "starCollect";

    public static LevelProgressBar instance;

    /// <summary>
    /// Indexed in parallel with m_requirementText and the stage's boxRequirementForEachStar, so
    /// these need at least as many entries as m_requirementText.
    /// </summary>
    [SerializeField] private Animator[] m_starsAnimatorInSlider;
    [SerializeField] private TextMeshProUGUI[] m_requirementText;

    /// <summary>
    /// A struct held in an array. Calls through stageProps[i] change the stored element, but a copy
    /// returned by GetStagePropertyByStageIndex keeps its own stageState.
    /// </summary>
    [System.Serializable] 
    public struct StageProperty
    {
        [HideInInspector] public float progress;
        public enum STAGE_STATE { CURRENT, IN_ACTIVE, COMPLETED }

        public Image[] m_starsImagesInStageProperty;
        public Image m_StagePropertyContImage;
        STAGE_STATE stageState;

        /// <summary>
        /// CURRENT also slides the arrow container to this stage icon's x position, keeping the
        /// arrow's y and z.
        /// </summary>
        public void SetStageState(STAGE_STATE _state)
        {
            stageState = _state;
            switch (stageState)
            {
                case STAGE_STATE.CURRENT:
                    m_StagePropertyContImage.sprite = instance.m_stageActive;
                    instance.m_stageArrowCont.position = new Vector3(m_StagePropertyContImage.transform.position.x, instance.m_stageArrowCont.position.y, instance.m_stageArrowCont.position.z) ;
                    break;

                case STAGE_STATE.IN_ACTIVE:
                    m_StagePropertyContImage.sprite = instance.m_stageInActive;
                    break;
                case STAGE_STATE.COMPLETED:
                    m_StagePropertyContImage.sprite = instance.m_stageCompleted;
                    break;
            }

            
        }

        public void SetStarActive(int _starIndex)
        {
            m_starsImagesInStageProperty[_starIndex].color = Color.white;
            m_starsImagesInStageProperty[_starIndex].sprite = LevelProgressBar.instance.m_starActive;
        }
    }

    [SerializeField] private StageProperty[] stageProps;
    [SerializeField] private Transform m_stageArrowCont;

    [SerializeField] private Sprite m_stageActive;
    [SerializeField] private Sprite m_stageCompleted;
    [SerializeField] private Sprite m_stageInActive;

    [SerializeField] private Sprite m_starActive;

    [SerializeField] private Image m_sliderFill;

    [SerializeField] private Transform m_starPlaceholderInWorldSpace;

    /// <summary>
    /// Returns a copy of the struct, not a reference to the array element.
    /// </summary>
    public StageProperty GetStagePropertyByStageIndex(int _index)
    {
        return stageProps[_index];
    }

    /// <summary>
    /// Marks the stage completed and lights as many stars as the current save slot records for it.
    /// Only indices 0 to 2 map to saved counts, so any other index lights none. For example,
    /// stage2Stars of 2 lights stars 0 and 1 of stage 1.
    /// </summary>
    public void SetSpecificStageStarsCompleted(int _stageIndex)
    {
        int starsNumber = 0;

        stageProps[_stageIndex].SetStageState(StageProperty.STAGE_STATE.COMPLETED);

        LevelsDataManager.LevelData curLevelData = GameSaveData.ReturnCurrentSlotLevelData().ReturnByBuildIndex(GameManager.m_instance.ReturnLevelObject().BuildIndex());
        switch (_stageIndex)
        {
            case 0:
                starsNumber = curLevelData.stage1Stars;
                break;
            case 1:
                starsNumber = curLevelData.stage2Stars;
                break;
            case 2:
                starsNumber = curLevelData.stage3Stars;
                break;
        }

        for (int i = 0; i < starsNumber; i++)
        {
            stageProps[_stageIndex].SetStarActive(i);
        }
    }

    /// <summary>
    /// Slider animation state. A deltaTimeChange of 1 means the fill has reached targetValue.
    /// </summary>
    float deltaTimeChange;
    float startValue;
    float targetValue;

    Animator m_animator;

    /// <summary>
    /// Sets every stage inactive before SetLevelStage assigns the real states, then shows the panel
    /// through the Animator.
    /// </summary>
    public void Init()
    {
        instance = this;
        m_animator = instance.GetComponent<Animator>();

        for (int i = 0; i < stageProps.Length; i++)
        {
            stageProps[i].SetStageState(StageProperty.STAGE_STATE.IN_ACTIVE);
        }

        SetLevelStage();
        SetLevelStageUIVisible(true);
    }
    

    public void SetLevelStage()
    {
        int curStage = GameManager.ReturnCurrentStageIndex();
        for (int i = 0; i < stageProps.Length; i++)
        {
            if (i != curStage)
            {
                if (i > curStage)
                {
                    stageProps[i].SetStageState(StageProperty.STAGE_STATE.IN_ACTIVE);
                }
                else
                {
                    stageProps[i].SetStageState(StageProperty.STAGE_STATE.COMPLETED);
                }
            }
        }

        // Set after the loop so the arrow always ends on the current stage.
        stageProps[curStage].SetStageState(StageProperty.STAGE_STATE.CURRENT);

        for (int i = 0; i < m_requirementText.Length; i++)
        {
            m_requirementText[i].text = GameManager.ReturnCurrentLevelStage().boxRequirementForEachStar[i].ToString();
            // Places each star marker along the slider, measured from the fill's centre. For a
            // fill 600 wide and a requirement of 5 of 20 boxes: 0.25 × 600 − 300 = −150. The limit
            // is 300 − 31 = 269, so a requirement of 20 of 20 (+300) is clamped to 269.
            float fillAmount = (float)GameManager.ReturnCurrentLevelStage().boxRequirementForEachStar[i] / (float)GameManager.ReturnCurrentLevelStage().allStageBoxes;
            float fillPosition = m_sliderFill.rectTransform.sizeDelta.x * fillAmount - m_sliderFill.rectTransform.sizeDelta.x / 2;

            RectTransform starRect = m_starsAnimatorInSlider[i].GetComponent<RectTransform>();
            float reactMaxBorder = m_sliderFill.rectTransform.sizeDelta.x / 2 - 31.0f;
            starRect.anchoredPosition = new Vector2(Mathf.Clamp(fillPosition, -reactMaxBorder, reactMaxBorder), starRect.anchoredPosition.y);

        }

        // Called without a box, so no star effect spawns, but the fill retargets and completion is
        // checked.
        Refresh();

        // Clears Earned flags left over from a previous stage.
        for (int i = 0; i < m_starsAnimatorInSlider.Length; i++)
        {
            m_starsAnimatorInSlider[i].SetBool("Earned", false);
        }
    }

    /// <summary>
    /// Plays the starCollect one-shot through FMOD, animates the slider star, and lights the
    /// matching star on the current stage icon.
    /// </summary>
    public void SetStarEarned(int _starIndex)
    {
        FMODUnity.RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + STAR_GET_SOUND);
        m_starsAnimatorInSlider[_starIndex].SetBool("Earned", true);
        stageProps[GameManager.ReturnCurrentStageIndex()].SetStarActive(_starIndex);
    }

    /// <summary>
    /// Does nothing if Init has not run or no Animator was found.
    /// </summary>
    public static void SetLevelStageUIVisible(bool _state)
    {
        if (instance == null || instance.m_animator == null)
        {
            return;
        }
        instance.m_animator.SetBool("Enabled", _state);
    }

    public static Transform ReturnStarPointPlaceholder()
    {
        return instance.m_starPlaceholderInWorldSpace;
    }

    public void Refresh(Transform _box  = null)
    {
        LevelStage curStage = GameManager.ReturnCurrentLevelStage();
        float boxesShippedPercentage = (float)curStage.boxesShipped / (float)curStage.allStageBoxes;

        // Retargets only when the ratio changes, so repeated calls do not restart the animation.
        // For example, 3 shipped of 12 gives a target of 0.25.
        if (boxesShippedPercentage != targetValue)
        {
            targetValue = boxesShippedPercentage;
            startValue = m_sliderFill.fillAmount;
            deltaTimeChange = 0.0f;
        }

        for (int i = 0; i < m_starsAnimatorInSlider.Length; i++)
        {
            // Uses exact equality, so each threshold fires once as the shipped count passes it,
            // and only when a shipped box is passed in. starsEarned becomes the 1-based star
            // number.
            if (curStage.boxesShipped == curStage.boxRequirementForEachStar[i] && _box != null)
            {
                GameManager.CreateFX("3Dstar", _box.position).GetComponent<Star>().SetStarIndex(i);
                curStage.starsEarned = i + 1;
            }
        }

        int destoyedAndShippedAll = curStage.boxesShipped + curStage.boxesDestroyed;
        int givenAll = curStage.GetAllBoxesGiven();
        // With no boxes given, the stage completes when all trucks are done or shipped plus
        // destroyed equals the stage total. Otherwise the given count is compared instead, or
        // shipped reaching the total also completes it. For example, with 10 given, 7 shipped and
        // 3 destroyed, the stage completes.
        if(givenAll == 0)
        {
            if (CheckIfAllTrucksCompleted() || destoyedAndShippedAll - curStage.allStageBoxes == 0)
            {
                curStage.Complete();
            }
        }
        else
        {
            if (CheckIfAllTrucksCompleted() || destoyedAndShippedAll - givenAll == 0 || curStage.boxesShipped >= curStage.allStageBoxes)
            {
                curStage.Complete();
            }
        }
        
    }

    /// <summary>
    /// Returns false only for a non-null bound truck that is not completed. Empty or null truck
    /// slots are skipped, so a stage with no trucks counts as all completed.
    /// </summary>
    bool CheckIfAllTrucksCompleted()
    {
        
        foreach (Conveyer conveyer in GameManager.ReturnCurrentLevelStage().ReturnStageConveyors())
        {
            Truck[] trucks = conveyer.GetTrucksBinded();

            if(trucks.Length != 0)
            {
                for (int i = 0; i < trucks.Length; i++)
                {
                    if (trucks[i] != null && !trucks[i].isCompleted)
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    void Update()
    {
        if (deltaTimeChange != 1.0f)
        {
            // At a rate of 7, the fill covers the change in about a seventh of a second of scaled
            // time, then stops once progress is exactly 1.
            deltaTimeChange = Mathf.Clamp01(deltaTimeChange + Time.deltaTime * 7.0f);
            m_sliderFill.fillAmount = Mathf.Lerp(startValue, targetValue, deltaTimeChange);
        }
    }
}
