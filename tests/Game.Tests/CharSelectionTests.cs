/*
 * Exercises the main menu's character selection screen, where players move over a grid of skin
 * cells with the keyboard. Locked cells cannot be selected, and player 2 joins and leaves with
 * Space and Escape. Starting writes both choices to SaveData.json and loads scene 2. Developer
 * mode unlocks every cell, and on a Steam Deck player 2 cannot join from the keyboard. Open loads
 * the menu, switches to the selection screen and ends the main menu's pop-off. Marked checks which
 * marker child of a cell is active.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using static MainMenuUIController;

public class CharSelectionTests : GameTest {
    /// <summary>
    /// Read on each use, so after MenuScene.Load it refers to the newly loaded scene's parts.
    /// </summary>
    static MenuScene.Parts M => MenuScene.Current;

    /// <summary>
    /// A step after the press and another after the release let the input code see the key go down
    /// and come up, giving one move per call.
    /// </summary>
    static void Hold(string key) { InputTest.Press(Keyboard.current, key); Engine.Step(); InputTest.Release(Keyboard.current, key); Engine.Step(); }

    static void Open() {
        MenuScene.Load();
        Engine.Step();
        M.Menu.SetCharSelection();
        // Ending the main menu's pop-off hands over to the selection screen; the two steps let it
        // set itself up.
        M.PopOff(MENU_TYPE.MAIN_MENU);
        Engine.Step(2);
    }

    static bool Marked(int cell, string mark) => M.Cells[cell].transform.Find(mark).gameObject.activeSelf;
    static int P1Skin => GameSaveData.ReturnCurrentSaveSlot().p1SelectedSkinID;

    [Fact]
    public void PlayersPickUnlockedSkinsJoinLeaveAndStartSavesAndLoadsLevelSelection() {
        Open();
        // With a fresh save, P1 starts on skin 0.
        Assert.True(Marked(0, "m_P1SelectedCont"));
        Assert.Equal(1, M["P1Char"].transform.childCount);
        Assert.NotNull(M.P1Raw.texture);
        // P1's preview is its own camera rendering into the raw image.
        Assert.Same(M.P1Camera.targetTexture, M.P1Raw.texture);
        Assert.True(Marked(2, "m_lockCont"));
        Assert.False(M.Cells[2].GetComponent<UnityEngine.UI.Button>().interactable);

        Hold("l");                                 // P1 right: skin 1
        Assert.Equal(1, P1Skin);
        Assert.False(Marked(0, "m_P1SelectedCont"));
        Assert.True(Marked(1, "m_P1SelectedCont"));
        Hold("l");                                 // skin 2 is locked
        // The grid has four cells a row (6 is below 2 in the other test), so down from 1 is 5,
        // which is also locked.
        Hold("p");                                 // so is skin 5 below
        Assert.Equal(1, P1Skin);
        Engine.Step();
        // Moves onto locked cells spawn no extra preview model.
        Assert.Equal(1, M["P1Char"].transform.childCount);

        InputTest.Tap(KeyCode.Space);              // P2 joins on its saved skin
        Engine.Step();
        Assert.True(GameSettings.isP2Joined);
        Assert.True(M["P2Joined"].activeSelf);
        // Both markers show on cell 1 because P2's saved skin is the same as P1's current one.
        Assert.True(Marked(1, "m_bothSelectedCont"));
        InputTest.Tap(KeyCode.Escape);             // and leaves
        Engine.Step();
        Assert.False(GameSettings.isP2Joined);
        Assert.False(Marked(1, "m_P2SelectedCont"));
        Assert.True(M["P2NotJoined"].activeSelf);

        InputTest.Tap(KeyCode.Space);
        Engine.Step();
        // Player 2's keys are on the left side of the keyboard; z moves it from 1 to 0.
        Hold("z");                                 // P2 (left keyboard) left: skin 0
        Assert.Equal(0, GameSaveData.ReturnCurrentSaveSlot().p2SelectedSkinID);
        Assert.True(Marked(0, "m_P2SelectedCont"));

        InputTest.Tap(Keyboard.current, "enter");  // P1 starts
        Engine.Step();
        Assert.False(M.Start.GetBtn().interactable);
        // The save is written when Start is pressed, before the one-second transition to scene 2
        // ends.
        Assert.Contains("\"p1SelectedSkinID\": 1", ReadData("SaveData.json"));
        Assert.Contains("\"p2SelectedSkinID\": 0", ReadData("SaveData.json"));
        Engine.Run(1f);
        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void UnlockedOrDeveloperModeSkinsCanBePickedAndCancelReturnsToTheMenu() {
        // Init creates the save slot, so skin 2 can be owned before the menu loads.
        GameSaveData.Init();
        GameSaveData.ReturnCurrentSaveSlot().skinsUnlocked.Add(2);
        Open();
        Assert.False(Marked(2, "m_lockCont"));
        Hold("l");
        Hold("l");
        Assert.Equal(2, P1Skin);
        Hold("l");                                 // 3 is still locked
        Assert.Equal(2, P1Skin);

        // Backspace cancels: the screen is only asked to pop off, so the pop-off is ended by hand
        // below.
        InputTest.Tap(Keyboard.current, "backspace");
        Engine.Step();
        Assert.True(M.Screen(MENU_TYPE.CHARACTER_SELECTION).GetComponent<Animator>().GetBool("PopOff"));
        M.PopOff(MENU_TYPE.CHARACTER_SELECTION);

        // With developmentMode set, even cell 7 shows no lock.
        GameSettings.developmentMode = true;
        M.Menu.SetCharSelection();
        M.PopOff(MENU_TYPE.MAIN_MENU);
        Engine.Step(2);
        Assert.False(Marked(7, "m_lockCont"));
        Hold("p");                                 // down a row: skin 6
        Assert.Equal(6, P1Skin);
        // Up from 6 gives 6 − 4 = 2; up again from the top row lands on 0 and does not wrap to the
        // bottom.
        Hold("o");                                 // up: skin 2, and up past the top row: skin 0
        Hold("o");
        Assert.Equal(0, P1Skin);

        int shots = FMODUnity.FMODTest.OneShots.Count;  // the cells were enabled twice: a click still acts once
        M.Cells[1].GetComponent<UnityEngine.UI.Button>().OnPointerClick(null);
        Assert.Equal(1, P1Skin);
        Assert.Equal(3, FMODUnity.FMODTest.OneShots.Count - shots);   // old cell off, new cell on, its own click
    }

    // On a Steam Deck player 2 needs a controller: on the keyboard the "controller required" prompt shows and Space does not join.
    [Fact]
    public void OnASteamDeckPlayer2OnTheKeyboardCannotJoin() {
        // The Deck flag is set before SteamManager is built, so its startup sees it before the
        // menu opens.
        Steamworks.SteamTest.SteamDeck = true;
        Engine.Build(() => new GameObject("SteamWorks").AddComponent<SteamManager>());
        Open();
        Assert.True(M["NoController"].activeSelf);
        InputTest.Tap(KeyCode.Space);
        Engine.Step();
        Assert.False(GameSettings.isP2Joined);
        Assert.False(M["P2Joined"].activeSelf);
    }
}
