/*
 * One entry in the stage popup, acting either as the whole-level button or as a single stage
 * button. It shows the stage label, best time and stars and takes its highlight colours from
 * StageSelectionUI. When the pointer enters, it tells that UI to highlight it, and on load it asks
 * LevelSelectionManager to load the current level.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class StageSelectionButton : MonoBehaviour, IPointerEnterHandler
{
    [SerializeField]
    private bool wholeLevelButton;
    [SerializeField]
    private StageSelectionUI stageSelectionUI;
    [SerializeField]
    private TextMeshProUGUI stageTime;
    [SerializeField]
    private TextMeshProUGUI stageText;
    [SerializeField]
    private Image[] starIcon;
    [SerializeField]
    private Image clockIcon;
    [SerializeField]
    private Image mainSelection;
    [SerializeField]
    private Sprite starEmpty;
    [SerializeField]
    private Sprite starYellow;
    [SerializeField]
    private Button btn;

    /// <summary>
    /// The whole-level button only shows its label. A stage button is labelled with its number and
    /// gets _starsCount yellow stars in order: 2 stars over three icons gives yellow, yellow,
    /// empty.
    /// </summary>
    public void SetData(int _i, int _starsCount, int _stageTime)
    {
        if (wholeLevelButton)
        {
            stageText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)[17];
            return;
        }

        stageText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)[2] + " " + _i;
        stageTime.text = TimerUI.FormatTimeToString(_stageTime);

        for (int i = 0; i < starIcon.Length; i++)
        {
            if (i < _starsCount)
            {
                starIcon[i].sprite = starYellow;
            }
            else
            {
                starIcon[i].sprite = starEmpty;
            }
        }
    }

    /// <summary>
    /// Loading goes through LevelSelectionManager with _forced true. Only stage buttons then mark
    /// the specific stage to play, so the whole-level button leaves those GameManager fields
    /// untouched.
    /// </summary>
    public void LoadCurrent(int _stageIndex)
    {
        LevelSelectionManager.instance.LoadCurrentSelected(true);
        stageSelectionUI.canInteract = false;
        if (wholeLevelButton)
            return;

        GameManager.specificStageIndex = _stageIndex;
        GameManager.specificStage = true;
        DropdownMenu.isActive = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        stageSelectionUI.SelectElement(this);
    }

    /// <summary>
    /// The whole-level button has no time or clock, so only its label and background change.
    /// </summary>
    public void Deselect()
    {
        stageText.color = stageSelectionUI.TextDark;
        mainSelection.color = stageSelectionUI.WhiteColor;
        if (wholeLevelButton) return;

        stageTime.color = stageSelectionUI.TextDark;
        clockIcon.color = stageSelectionUI.TextDark;
    }

    public Button GetBtn()
    {
        return btn;
    }

    public void Select()
    {
        stageText.color = stageSelectionUI.WhiteColor;
        mainSelection.color = stageSelectionUI.SelectedColor;

        if (wholeLevelButton) return;

        stageTime.color = stageSelectionUI.WhiteColor;
        clockIcon.color = stageSelectionUI.WhiteColor;
    }
}
