using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static MainMenuUIController;

public class SaveSlotTests : GameTest {
    static MenuScene.Parts M => MenuScene.Current;
    SlotSelectionManager slots;
    SaveSlotTab[] tabs;
    TwoOptionPopUp popup;

    // A previous run's save: the given slots occupied (P1 on skin 5); this run found the file.
    static void SavedSlots(params int[] occupied) {
        GameSaveData.Init();
        foreach (int i in occupied) { GameSaveData.instance.savedSlots[i].isOcuppied = true; GameSaveData.instance.savedSlots[i].p1SelectedSkinID = 5; }
        GameSaveData.Save();
        GameSaveData.instance = null;
        GameSettings.isFirstTimeLoad = false;
    }

    // The main menu with its save-slot screen (composed into the menu's SAVE_SLOT panel); Load and New game open it in
    // their mode.
    void LoadMenu() {
        MenuScene.Load();
        Engine.Build(() => slots = MenuUI.SaveSlots(M.Screen(MENU_TYPE.SAVE_SLOT).transform, M.P1));
        MenuUI.OnClick(M.Buttons[1], slots.SetLoadGameType);
        MenuUI.OnClick(M.Buttons[2], slots.SetNewGameType);
        tabs = (SaveSlotTab[])Engine.Get(slots, "saveSlotTabs");
        popup = slots.TwoOptionPopUp;
        Engine.Step(10);
    }

    void Open(int button) {
        M.Buttons[button].GetBtn().OnPointerClick(null);
        M.PopOff(MENU_TYPE.MAIN_MENU);
        Engine.Step(10);
    }

    void BackToMenu() {
        M.PopOff(MENU_TYPE.SAVE_SLOT);
        Engine.Step(2);
        M.Menu.SetMainMenu();
        M.PopOff(MENU_TYPE.CHARACTER_SELECTION);
        Engine.Step(10);
    }

    GameSaveData Saved() => JsonUtility.FromJson<GameSaveData>(ReadData("SaveData.json"));

    static string Text(Object o, string field) => ((TMPro.TextMeshProUGUI)Engine.Get(o, field)).text;

    // First run: New game on two empty slots, levels played on one (27 SP and 54 COOP stars of 270 each), back to the
    // main menu, then Load game shows that slot's progress and loads it.
    [Fact]
    public void NewGameFillsEmptySlotsAndLoadGameShowsProgressAndLoadsOne() {
        LoadMenu();
        Open(2);
        Assert.Equal("NEW GAME", Text(slots, "topTextMain"));
        tabs[1].BtnSelection.GetBtn().OnPointerClick(null);
        Assert.Equal((true, 1), (Saved().savedSlots[1].isOcuppied, Saved().currentSaveSlotSelected));
        Assert.True(M.Screen(MENU_TYPE.SAVE_SLOT).GetComponent<Animator>().GetBool("PopOff"));
        BackToMenu();
        Assert.True(M.Buttons[0].gameObject.activeSelf);
        Open(2);
        tabs[0].BtnSelection.GetBtn().OnPointerClick(null);
        Assert.Equal((true, 0), (Saved().savedSlots[0].isOcuppied, Saved().currentSaveSlotSelected));

        for (int i = 0; i < 9; i++)
            GameSaveData.instance.savedSlots[1].levelsData.m_allLevels.Add(new LevelsDataManager.LevelData {
                levelType = i < 3 ? LevelObject.LEVEL_TYPE.SINGLEPLAYER : LevelObject.LEVEL_TYPE.COOP, stage1Stars = 3, stage2Stars = 3, stage3Stars = 3 });
        GameSaveData.Save();
        LoadMenu();
        Open(1);
        Assert.Equal("LOAD GAME", Text(slots, "topTextMain"));
        Assert.Equal(("10%", "20%"), (Text(tabs[1], "soloProgress"), Text(tabs[1], "coopProgress")));
        tabs[1].BtnSelection.GetBtn().OnPointerClick(null);
        Assert.False(TwoOptionPopUp.isActive);
        Assert.Equal(1, Saved().currentSaveSlotSelected);
        Assert.Equal(27, Saved().savedSlots[1].levelsData.GetCollectedStarsByLevelType(LevelObject.LEVEL_TYPE.SINGLEPLAYER));
    }

    static void Key(string key) {
        InputTest.Press(Keyboard.current, key);
        Engine.Step();
        InputTest.Release(Keyboard.current, key);
        Engine.Step(15);
    }

    // New game on an occupied slot asks first: No keeps it, Yes replaces it. A later pop-up closed with the cancel key
    // is no Yes, so the slot it asked about is kept too.
    [Fact]
    public void OverwritingASlotAsksFirstAndOnlyYesReplacesIt() {
        SavedSlots(0, 1);
        LoadMenu();
        Open(2);
        tabs[1].BtnSelection.GetBtn().OnPointerClick(null);
        Assert.True(popup.gameObject.activeSelf && TwoOptionPopUp.isActive);
        Assert.Equal(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SLOT_SELECTION)[8], Text(popup, "m_Text"));
        Engine.Step(20);
        ((ButtonSelection[])Engine.Get(popup, "m_OptionActionBtns"))[1].GetBtn().OnPointerClick(null);
        Engine.Send(popup.gameObject, "OnUIPopOff");
        Assert.Equal(5, Saved().savedSlots[1].p1SelectedSkinID);

        tabs[1].BtnSelection.GetBtn().OnPointerClick(null);
        Engine.Step(20);
        ((ButtonSelection[])Engine.Get(popup, "m_OptionActionBtns"))[0].GetBtn().OnPointerClick(null);
        Engine.Send(popup.gameObject, "OnUIPopOff");
        Assert.Equal((0, 1), (Saved().savedSlots[1].p1SelectedSkinID, Saved().currentSaveSlotSelected));

        BackToMenu();
        Open(2);
        tabs[0].BtnSelection.GetBtn().OnPointerClick(null);
        Engine.Step(20);
        Key("backspace");
        Engine.Send(popup.gameObject, "OnUIPopOff");
        Assert.Equal((5, 1), (Saved().savedSlots[0].p1SelectedSkinID, Saved().currentSaveSlotSelected));
    }

    // A tab given no slot data is an empty slot: in new game mode hovering it shows its selected panel.
    [Fact]
    public void ATabWithNoSlotDataHighlightsAsAnEmptySlot() {
        LoadMenu();
        Open(2);
        tabs[2].Init(null, 2);
        tabs[2].BtnSelection.OnPointerEnter(null);
        Assert.True(((GameObject)Engine.Get(tabs[2], "selectedCont")).activeSelf);
    }

    // Load game offers no empty slot, to the mouse or to the keys; right and Enter load the next occupied one.
    [Fact]
    public void LoadGameIgnoresAnEmptySlotFromMouseAndKeys() {
        SavedSlots(0, 2);
        LoadMenu();
        Open(1);
        tabs[1].BtnSelection.GetBtn().OnPointerClick(null);
        Assert.False(GameSaveData.instance.savedSlots[1].isOcuppied);
        Key("l");
        Key("enter");
        Assert.False(Saved().savedSlots[1].isOcuppied);
        Assert.Equal(0, Saved().currentSaveSlotSelected);

        Key("l");
        Key("enter");
        Assert.Equal((false, 2), (Saved().savedSlots[1].isOcuppied, Saved().currentSaveSlotSelected));
    }
}
