/*
 * Shows a popup that lets the player start a whole level or one of its stages. The buttons sit in
 * two rows, and each row remembers its own column. Opening and closing play an animation, and
 * Update waits ANIMATION_DURATION before running the stored OnStateChanged callback. That callback
 * either enables input or hides the popup. While the popup is open DropdownMenu.isActive is set,
 * which makes LevelSelectionManager ignore input until the popup hides.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class StageSelectionUI : MonoBehaviour
{

    private const float ANIMATION_DURATION = 0.5f;
    private delegate void OnStateChange();

    public Color32 SelectedColor { get { return selectedElementColor; } }
    public Color32 WhiteColor { get { return nonSelectedColor; } }
    public Color32 TextDark { get { return nonSelectedTextColor; } }

    [SerializeField]
    private StageSelectionButton wholeLevelButton;
    [SerializeField]
    private StageSelectionButton[] stageSelectionButtons;
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private TextMeshProUGUI topTableText;
    [SerializeField]
    private TextMeshProUGUI topTableLevelText;
    [SerializeField]
    private InputManager p1Input;
    [SerializeField]
    private TextMeshProUGUI[] timerGoals;
    [SerializeField]
    private Color32 nonSelectedTextColor;
    [SerializeField]
    private Color32 selectedElementColor;
    [SerializeField]
    private Color32 nonSelectedColor;

    /// <summary>
    /// Runs once the open or close animation time has passed: it enables input after PopUp and
    /// hides the popup after PopOff.
    /// </summary>
    OnStateChange OnStateChanged;
    float deltaStateChange = 0.0f;
    int currentSelectedRowIndex = 0;
    /// <summary>
    /// Remembered column for each row, so moving between rows returns to the column last used in
    /// that row.
    /// </summary>
    int[] selectionIndex;
    private bool isChangingState = false;
    [HideInInspector]
    public bool canInteract;
    private bool canClick = false;

    Dictionary<int, StageSelectionButton[]> rowElements;
    
    /// <summary>
    /// Row 0 holds only the whole-level button and row 1 the stage buttons; the dictionary must
    /// exist before SelectNextElement reads it.
    /// </summary>
    private void Awake()
    {
        rowElements = new Dictionary<int, StageSelectionButton[]>();
        rowElements.Add(0, new StageSelectionButton[] { wholeLevelButton });
        rowElements.Add(1, stageSelectionButtons);

        selectionIndex = new int[2];
        SelectNextElement(0, 0);
    }

    /// <summary>
    /// Stops input at once and starts the close animation; Update hides the object after
    /// ANIMATION_DURATION.
    /// </summary>
    private void PopOff()
    {
        canInteract = false;
        isChangingState = true;
        deltaStateChange = 0.0f;
        animator.SetBool("Enabled", false);
        OnStateChanged = delegate() { SetEnabled(false); };
    }

    /// <summary>
    /// Both moves are clamped, never wrapped: on row 1 with three buttons at column 2, _x = 1 keeps
    /// column 2, and _y = -1 from row 0 stays on row 0. Every button is then cleared and only the
    /// chosen one highlighted.
    /// </summary>
    private void SelectNextElement(int _x, int _y)
    {
        currentSelectedRowIndex = Mathf.Clamp(currentSelectedRowIndex + _y, 0, rowElements.Count - 1);
        selectionIndex[currentSelectedRowIndex] = Mathf.Clamp(selectionIndex[currentSelectedRowIndex] + _x, 0, rowElements[currentSelectedRowIndex].Length -1);

        for (int j = 0; j < rowElements.Count; j++)
        {
            for (int i = 0; i < rowElements[j].Length; i++)
            {
                rowElements[j][i].Deselect();
            }
        }

        rowElements[currentSelectedRowIndex][selectionIndex[currentSelectedRowIndex]].Select();
    }

    /// <summary>
    /// Hiding the popup also clears DropdownMenu.isActive, which lets LevelSelectionManager.Update
    /// take input again.
    /// </summary>
    private void SetEnabled(bool _state)
    {
        gameObject.SetActive(_state);

        if (!_state)
        {
            DropdownMenu.isActive = false;
        }
    }

    /// <summary>
    /// Without save data the stage buttons get their numbers only, with zero stars and time, and
    /// the header texts are left as they were.
    /// </summary>
    private void SetLevelData(LevelObject _levelData)
    {
        //Setup Placeholder
        if (_levelData.m_levelData == null)
        {
            stageSelectionButtons[0].SetData(1, 0, 0);
            stageSelectionButtons[1].SetData(2, 0, 0);
            stageSelectionButtons[2].SetData(3, 0, 0);
            wholeLevelButton.SetData(0, 0, 0);
            return;
        }

        topTableText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)[16];
        topTableLevelText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)[1] + " " + _levelData.LevelIndex();
        stageSelectionButtons[0].SetData(1, _levelData.m_levelData.stage1Stars, _levelData.m_levelData.stage1Timer);
        stageSelectionButtons[1].SetData(2, _levelData.m_levelData.stage2Stars, _levelData.m_levelData.stage2Timer);
        stageSelectionButtons[2].SetData(3, _levelData.m_levelData.stage3Stars, _levelData.m_levelData.stage3Timer);

        // Goal times add up stage by stage: timers of 60, 90 and 120 show 60, 150 and 270.
        // timerGoals needs at least as many entries as LevelTimer returns.
        int newStageTimerGoals = 0;
        for (int i = 0; i < _levelData.LevelTimer().Length; i++)
        {
            newStageTimerGoals += _levelData.LevelTimer()[i];
            timerGoals[i].text = TimerUI.FormatTimeToString(newStageTimerGoals);
        }
        wholeLevelButton.SetData(0, 0, 0);
    }

    /// <summary>
    /// Opens the popup on row 0 at its first column, while the stage row keeps its last column.
    /// Setting DropdownMenu.isActive stops LevelSelectionManager reading input, and input here
    /// waits for the open animation. Activating the object runs Awake on first use, which builds
    /// the rows before SelectNextElement reads them.
    /// </summary>
    public void PopUp(LevelObject _levelData)
    {
        SetLevelData(_levelData);

        currentSelectedRowIndex = 0;

        if (selectionIndex == null)
            selectionIndex = new int[2];

        isChangingState = true;
        canInteract = false;
        DropdownMenu.isActive = true;
        deltaStateChange = 0.0f;
        OnStateChanged = delegate () { canInteract = true; };
        gameObject.SetActive(true);
        animator.SetBool("Enabled", true);
        selectionIndex[currentSelectedRowIndex] = 0;
        SelectNextElement(0, 0);
    }

    /// <summary>
    /// Highlights the button the pointer is over without changing the stored row or column, so the
    /// next stick or key move starts from the previously selected button.
    /// </summary>
    public void SelectElement(StageSelectionButton _btn)
    {
        for (int j = 0; j < rowElements.Count; j++)
        {
            for (int i = 0; i < rowElements[j].Length; i++)
            {
                rowElements[j][i].Deselect();
            }
        }

        _btn.Select();
    }

    /// <summary>
    /// While a state change runs, input is ignored and the callback fires once ANIMATION_DURATION
    /// has passed.
    /// </summary>
    void Update()
    {
        if (isChangingState)
        {
            deltaStateChange += Time.deltaTime;

            if (deltaStateChange >= ANIMATION_DURATION)
            {
                deltaStateChange = 0.0f;
                isChangingState = false;
                OnStateChanged();
            }
            return;
        }

        if (!canInteract)
            return;

        int dir = (int)p1Input.GetAxisRaw(InputManager.PLAYER_ACTION.ROTATE).y
            + (int)p1Input.GetAxisRaw(InputManager.PLAYER_ACTION.MOVE).y;

        int dirHorizontal = (int)p1Input.GetAxisRaw(InputManager.PLAYER_ACTION.ROTATE).x
            + (int)p1Input.GetAxisRaw(InputManager.PLAYER_ACTION.MOVE).x;

        dirHorizontal = Mathf.Clamp(dirHorizontal, -1, 1);
        dir = Mathf.Clamp(dir, -1, 1);

        // canClick allows one step per push: the stick or keys must return to neutral before the
        // next step. Up gives dir +1, which becomes -1 for the row and moves toward row 0.
        if (dirHorizontal == 0 && dir == 0)
            canClick = true;

        if (dir != 0 || dirHorizontal != 0)
        {
            if (canClick)
            {
                SelectNextElement(dirHorizontal, -dir);
                canClick = false;
            }
        }

        if (p1Input.ListenForClick(InputManager.PLAYER_ACTION.CANCEL) || p1Input.ListenForClick(InputManager.PLAYER_ACTION.PAUSE))
        {
            canInteract = false;
            PopOff();
            return;
        }

        // Interaction presses the selected button, running whatever its onClick holds.
        if (p1Input.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))
        {
            rowElements[currentSelectedRowIndex][selectionIndex[currentSelectedRowIndex]].GetBtn().onClick.Invoke();
        }
    }
}
