/*
 * Lists save slots as tabs and lets one input manager move a highlight across them, confirm
 * through the highlighted tab's button, or return to the main menu. OnEnable and
 * SetSlotSelectionType rebuild every tab from GameSaveData and move the highlight to the saved
 * current slot. The selection type picks the header text, which SetLanguage also refreshes on
 * language change. All input waits while the TwoOptionPopUp is active.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SlotSelectionManager : MonoBehaviour
{
    public enum SLOT_SELECTION_TYPE
    {
        UNSET,
        NEW_GAME,
        LOAD_GAME
    }

    /// <summary>
    /// Rearmed on any frame with zero horizontal input and cleared by each move, so holding a
    /// direction steps only once.
    /// </summary>
    bool canChangeSlot = false;

    private int currentSlotSelected = 0;

    [SerializeField]
    private SaveSlotTab[] saveSlotTabs;


    [SerializeField]
    private TextMeshProUGUI topTextMain;

    [SerializeField]
    private TextMeshProUGUI topTextTitle;

    [SerializeField]
    private TwoOptionPopUp twoOptionPopUp;
    public TwoOptionPopUp TwoOptionPopUp { get => twoOptionPopUp; }

    /// <summary>
    /// Starts as UNSET, the enum's default, so the first SetSlotSelectionType call with either real
    /// type always runs.
    /// </summary>
    private SLOT_SELECTION_TYPE currentSelectionType;

    [SerializeField][Header("SET ONLY IN THE MAIN MENU")]
    private InputManager inputMgr;
    public void SetLoadGameType()
    {
        SetSlotSelectionType(SLOT_SELECTION_TYPE.LOAD_GAME);
    }

    public void SetNewGameType()
    {
        SetSlotSelectionType(SLOT_SELECTION_TYPE.NEW_GAME);
    }

    private void Start()
    {
        GameLanguage.OnLangChange += SetLanguage;

        // On first load it opens straight in new-game mode, once.
        if (GameSettings.isFirstTimeLoad)
        {
            GameSettings.isFirstTimeLoad = false;
            // Direction 0 only clears canChangeSlot and leaves the highlight alone.
            SelectNextElement(0);
            SetSlotSelectionType(SLOT_SELECTION_TYPE.NEW_GAME);
        }
    }

    private void OnDestroy()
    {
        GameLanguage.OnLangChange -= SetLanguage;
    }

    public SLOT_SELECTION_TYPE GetSelectionType()
    {
        return currentSelectionType;
    }

    /// <summary>
    /// Needs at least as many savedSlots entries as tabs. The old index is exited before being
    /// replaced, then the saved slot is entered.
    /// </summary>
    public void InitAllSlots()
    {
        for (int i = 0; i < saveSlotTabs.Length; i++)
        {
            saveSlotTabs[i].Init(GameSaveData.instance.savedSlots[i], i);
        }


        saveSlotTabs[currentSlotSelected].BtnSelection.OnPointerExit(null);
        currentSlotSelected = GameSaveData.instance.currentSaveSlotSelected;
        saveSlotTabs[currentSlotSelected].BtnSelection.OnPointerEnter(null);
    }

    void OnEnable()
    {
        InitAllSlots();
    }


    private void SelectNextElement(int _direction)
    {
        canChangeSlot = false;

        int prevSlot = currentSlotSelected;
        // Clamped, not wrapped: moving left from slot 0 stays on 0, and exit and enter both run on
        // that same tab.
        currentSlotSelected = Mathf.Clamp(currentSlotSelected + _direction, 0, saveSlotTabs.Length - 1);

        if (_direction != 0)
        {
            saveSlotTabs[prevSlot].BtnSelection.OnPointerExit(null);
            saveSlotTabs[currentSlotSelected].BtnSelection.OnPointerEnter(null);
        }
    }

    private void SetLanguage()
    {
        topTextTitle.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SLOT_SELECTION)[0];

        // Only NEW_GAME uses MAIN_MENU[2]; LOAD_GAME and UNSET both show MAIN_MENU[1].
        if (currentSelectionType == SLOT_SELECTION_TYPE.NEW_GAME)
        {
            topTextMain.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.MAIN_MENU)[2];
        }
        else
        {
            topTextMain.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.MAIN_MENU)[1];

        }
    }

    private void SetSlotSelectionType(SLOT_SELECTION_TYPE _type)
    {
        // Repeating the current type does nothing, so the tabs are not rebuilt.
        if (currentSelectionType == _type)
        {
            return;
        }

        currentSelectionType = _type;
        InitAllSlots();
        SetLanguage();

        saveSlotTabs[currentSlotSelected].BtnSelection.OnPointerExit(null);
        currentSlotSelected = GameSaveData.instance.currentSaveSlotSelected;
        saveSlotTabs[currentSlotSelected].BtnSelection.OnPointerEnter(null);
    }
    private void Update()
    {
        if (TwoOptionPopUp.isActive)
        {
            return;
        }

        if (inputMgr.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))
        {
            // Confirm presses the highlighted tab's button, the same as a mouse click.
            saveSlotTabs[currentSlotSelected].BtnSelection.GetBtn().onClick.Invoke();
        }
        else if (inputMgr.ListenForClick(InputManager.PLAYER_ACTION.CANCEL) || inputMgr.ListenForClick(InputManager.PLAYER_ACTION.PAUSE))
        {
            MainMenuUIController.instance.SetMainMenu();
        }

        // The raw ROTATE x is used as an int directly. Controllers also add rounded MOVE x, and
        // the clamp keeps the sum to one step.
        int inputX = inputMgr.GetAxisRaw(InputManager.PLAYER_ACTION.ROTATE).x; ;

        if (inputMgr.inputType == GameSettings.InputType.Controller)
        {
            inputX += Mathf.RoundToInt(inputMgr.GetAxis(InputManager.PLAYER_ACTION.MOVE).x);
        }

        inputX = Mathf.Clamp(inputX, -1, 1); ;

        if (canChangeSlot && inputX != 0)
        {
            canChangeSlot = false;
            ButtonSelection.DeselectCurrentMousePointer();
            SelectNextElement(inputX);
        }
        // Checked after the move, so the tab changes on a press and the lock lifts only once input
        // returns to zero.
        if (inputX == 0)
        {
            canChangeSlot = true;
        }
    }
}
