/*
 * Drives one entry in the save slot list for the slot at index. Init picks the empty or existing
 * layout from the slot data and binds the click. Empty slots start a game directly, but only in
 * new-game mode. Existing slots call SelectSlot, which loads the slot, or in new-game mode asks
 * through the shared popup before overwriting it. Choosing a slot saves GameSaveData, refreshes
 * the main menu buttons, opens character selection and re-initializes every slot. Texts come from
 * the SLOT_SELECTION array and use the current font asset.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SaveSlotTab : MonoBehaviour {

    [SerializeField] private SlotSelectionManager slotSelectionUI;
    [SerializeField] private ButtonSelection btnSelection;

    [SerializeField] GameObject activeCont;
    [SerializeField] private TextMeshProUGUI activeText;

    #region Empty
    [Header("EMPTY")]
    [SerializeField] private GameObject emptyCont;
    [SerializeField] private TextMeshProUGUI slotIndexTextEmpty;
    [SerializeField] private TextMeshProUGUI nonExistingSlotEmptyText;

    #endregion
    #region Existing
    [Header("EXISTING")]
    [SerializeField] private GameObject existingCont;
    [SerializeField] private TextMeshProUGUI slotIndexTextExisting;

    [SerializeField] private TextMeshProUGUI completionText;
    [SerializeField] private TextMeshProUGUI soloText;
    [SerializeField] private TextMeshProUGUI coopText;

    [SerializeField] private TextMeshProUGUI soloProgress;
    [SerializeField] private TextMeshProUGUI coopProgress;

    [SerializeField] private Image existingFill;
    [SerializeField] private Color32 existingFillColorNonActive;
    #endregion

    #region Selected
    [Header("SELECTED")]
    [SerializeField] private GameObject selectedCont;
    [SerializeField] private TextMeshProUGUI selectedNew;
    [SerializeField] private TextMeshProUGUI selectedGame;

    #endregion

    /// <summary>
    /// Slot passed to Init, possibly null; HighlightSlot treats null the same as an unoccupied
    /// slot.
    /// </summary>
    private GameSaveData.SaveSlot slotData;
    private int index;

    public ButtonSelection BtnSelection {
        get { return btnSelection; }
    }
    /// <summary>
    /// Init can run repeatedly, so the listeners are cleared first to stop SelectSlot handlers from
    /// stacking up on the button.
    /// </summary>
    public void Init(GameSaveData.SaveSlot _saveSlot, int _index) {
        index = _index;
        slotData = _saveSlot;
        btnSelection.GetBtn().onClick.RemoveAllListeners();

        bool isEmptyState = _saveSlot == null || (!_saveSlot.isOcuppied);
        emptyCont.SetActive(isEmptyState);

        SetSelectedData();
        // An empty slot has nothing to overwrite, so in new-game mode its click skips the
        // confirmation through a forced select; in other modes it gets no click.
        if (isEmptyState) {
            selectedCont.SetActive(false);
            
            if (slotSelectionUI.GetSelectionType() == SlotSelectionManager.SLOT_SELECTION_TYPE.NEW_GAME) {
                btnSelection.GetBtn().onClick.AddListener(() => { SelectSlot(true); });
            }

            return;
        }

        // The active marker shows on the slot that GameSaveData currently points at.
        if (GameSaveData.instance.currentSaveSlotSelected == index) {
            activeCont.SetActive(true);
        }
        else {
            activeCont.SetActive(false);
        }

        SetExistingData();
    }

    /// <summary>
    /// Swaps the fill color to show the highlight; only empty slots in new-game mode also swap the
    /// empty panel for the selected panel.
    /// </summary>
    public void HighlightSlot(bool _state) {

        if (_state) {
            existingFill.color = btnSelection.GetSelectedColor();
        }
        else {
            existingFill.color = existingFillColorNonActive;
        }

        if ((slotData == null || !slotData.isOcuppied) && slotSelectionUI.GetSelectionType() == SlotSelectionManager.SLOT_SELECTION_TYPE.NEW_GAME) {
            emptyCont.SetActive(!_state);
            selectedCont.SetActive(_state);
        }

    }

    public void SelectSlot(bool _forceSelect = false) {
        
        if (!_forceSelect) {

            if (slotSelectionUI.GetSelectionType() == SlotSelectionManager.SLOT_SELECTION_TYPE.LOAD_GAME) {

                //We just change the slot and go to characte selection.
                GameSaveData.instance.currentSaveSlotSelected = index;
                GameSaveData.Save();

                MainMenuUIController.instance.RefreshMenuButtons();
                MainMenuUIController.instance.SetCharSelection();

                // Re-initializing all slots moves the active marker to the newly chosen slot.
                slotSelectionUI.InitAllSlots();
                return;
            }
            else if (slotSelectionUI.GetSelectionType() == SlotSelectionManager.SLOT_SELECTION_TYPE.NEW_GAME) {

                //On new game we create a new instance.
                //We ask if user really wants to overwrite data

                TwoOptionPopUp.Action action = () => {
                    // Confirming reruns this method with force, which overwrites the slot below.
                    SelectSlot(true);
                };

                slotSelectionUI.TwoOptionPopUp.SetPopUp(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SLOT_SELECTION)[8], action);
                slotSelectionUI.TwoOptionPopUp.SetActive(true, TwoOptionPopUp.POP_UP_TYPE.CUSTOM);
                return;
            }
        }

        // Builds fresh slot data at this index, replacing whatever the slot held, and flags it
        // occupied before Save so the stored copy is flagged too.
        GameSaveData.SaveSlot newSaveSlot = GameSaveData.SetNewSaveSlotData();
        GameSaveData.instance.savedSlots[index] = newSaveSlot;
        newSaveSlot.isOcuppied = true;

        GameSaveData.instance.currentSaveSlotSelected = index;
        GameSaveData.Save();

        // RefreshMenuButtons rechecks the occupied count, so a first save, going from 0 to 1
        // slots, brings back a hidden button.
        MainMenuUIController.instance.RefreshMenuButtons();
        MainMenuUIController.instance.SetCharSelection();

        // Resets the static popup flag that MainMenuUIController.Update checks before handling
        // Cancel.
        TwoOptionPopUp.isActive = false;
        slotSelectionUI.InitAllSlots();

    }
    #region TextSetting

    private void SetSelectedData() {
        activeText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SLOT_SELECTION)[9];
        // Slot numbers display 1-based: index 0 reads as the label followed by 1.
        slotIndexTextEmpty.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SLOT_SELECTION)[1] +" " + (index+1).ToString();
        nonExistingSlotEmptyText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SLOT_SELECTION)[2];
        selectedNew.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SLOT_SELECTION)[6];
        selectedGame.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SLOT_SELECTION)[7];
        SetLanguage();
    }
    private void SetExistingData() {
        //Reset all selected states. 
        selectedCont.SetActive(false);
        emptyCont.SetActive(false);
        existingCont.SetActive(true);

        //Add onClick listener if exists
        btnSelection.GetBtn().onClick.AddListener(() => { SelectSlot(false); });
        existingFill.color = existingFillColorNonActive;

        slotIndexTextExisting.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SLOT_SELECTION)[1] + " " + (index+1).ToString();

        completionText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SLOT_SELECTION)[3];
        soloText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SLOT_SELECTION)[4];
        coopText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SLOT_SELECTION)[5];
        soloProgress.text = CalculateProgress(LevelObject.LEVEL_TYPE.SINGLEPLAYER).ToString()+"%";
        coopProgress.text = CalculateProgress(LevelObject.LEVEL_TYPE.COOP).ToString() + "%";
        SetLanguage();
    }

    /// <summary>
    /// Includes inactive children, so panels that are hidden right now also get the current font.
    /// </summary>
    private void SetLanguage() {
        TextMeshProUGUI[] texts = GetComponentsInChildren<TextMeshProUGUI>(true);

        for (int i = 0; i < texts.Length; i++) {
            texts[i].font = GameSettings.GetCurrentFontAsset();
            texts[i].UpdateFontAsset();
        }
    }

    /// <summary>
    /// Percent of stars collected, rounded: 7 of 20 gives 35, and 1 of 3 gives 33.
    /// </summary>
    private int CalculateProgress(LevelObject.LEVEL_TYPE _type) {
        int _collectedStars = GameSaveData.instance.savedSlots[index].levelsData.GetCollectedStarsByLevelType(_type);
        int _maxStars = GameSaveData.instance.savedSlots[index].levelsData.GetAllStarsByLevelType(_type);


        return Mathf.RoundToInt(((float)_collectedStars / _maxStars) * 100f);
    }

    #endregion


}
