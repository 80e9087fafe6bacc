/*
 * Drives the main menu scene with keyboard input, pointer events and direct menu calls, then
 * checks which buttons show, which one is selected, which screen is active, and the sound and
 * scene state that follows. Each test loads the menu and steps the engine before reading any parts
 * through M. A screen change happens in two stages. The leaving screen's Animator first gets
 * PopOff, and the next screen becomes active only after M.PopOff for that screen, so the tests
 * complete each transition themselves. Save data written before the load decides whether the first
 * two buttons show.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using static MainMenuUIController;

public class MainMenuTests : GameTest {
    /// <summary>
    /// M re-reads MenuScene.Current on every access, so after a reload it returns the new scene's
    /// parts rather than a stale set.
    /// </summary>
    static MenuScene.Parts M => MenuScene.Current;

    /// <summary>
    /// Tap presses and releases within one call and then advances one frame, so the menu reacts
    /// before the next assertion.
    /// </summary>
    static void Tap(string key) { InputTest.Tap(Keyboard.current, key); Engine.Step(); }
    /// <summary>
    /// Hold keeps the key down for a whole frame before releasing it. The tests use Hold for moving
    /// down with "p" and Tap for Enter.
    /// </summary>
    static void Hold(string key) { InputTest.Press(Keyboard.current, key); Engine.Step(); InputTest.Release(Keyboard.current, key); Engine.Step(); }

    [Fact]
    public void FirstRunOffersNewGameAndTheButtonsOpenTheirScreens() {
        MenuScene.Load();
        // Ten frames let the menu finish starting up before selection and layout are read.
        Engine.Step(10);

        // With no save data the first two buttons stay hidden and the sections container sits at y
        // 100. With one occupied slot, the last test expects 50.
        Assert.False(M.Buttons[0].gameObject.activeSelf);
        Assert.False(M.Buttons[1].gameObject.activeSelf);
        Assert.Equal(100f, M.SectionsCont.localPosition.y);
        // With the two buttons above hidden, the selection starts on Buttons[2], labelled NEW
        // GAME.
        Assert.Same(M.Buttons[2].gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.Equal("NEW GAME", M.Buttons[2].GetActionText().text);
        Assert.Equal(PLAYBACK_STATE.PLAYING, FMODTest.Of(IntroScreen.introMusic).State);
        Assert.False(M.Back.gameObject.activeSelf);
        Assert.False(M.HintLine.gameObject.activeSelf);

        Hold("p");                                 // down: Settings
        Tap("enter");
        // Enter only starts the main screen's PopOff animation, and Settings shows only once that
        // PopOff is completed.
        Assert.True(M.Screen(MENU_TYPE.MAIN_MENU).GetComponent<Animator>().GetBool("PopOff"));
        M.PopOff(MENU_TYPE.MAIN_MENU);
        Assert.True(M.Screen(MENU_TYPE.SETTINGS).gameObject.activeSelf);
        Assert.True(M.Back.gameObject.activeSelf);
        // Opening Settings sets the FMOD global parameter Settings to 1, and half a second later
        // the camera sits at (20, 2, -5).
        Assert.Equal(1f, FMODTest.GlobalParameters["Settings"]);
        Engine.Run(0.5f);
        Assert.Equal(new Vector3(20, 2, -5), M.Camera.position);

        // The controls screen appears only after Settings has popped off and two frames have run.
        M.Menu.SetControlsScreen();
        M.PopOff(MENU_TYPE.SETTINGS);
        Engine.Step(2);
        Assert.True(M["BothKeyboard"].activeSelf);
        M.Back.onClick.Invoke();                   // back from controls goes to settings
        M.PopOff(MENU_TYPE.CONTROLS);
        Assert.True(M.Screen(MENU_TYPE.SETTINGS).gameObject.activeSelf);

        M.Menu.SetBugReportScreen();               // no such screen here: ignored
        M.Back.onClick.Invoke();
        M.PopOff(MENU_TYPE.SETTINGS);
        Assert.True(M.Screen(MENU_TYPE.MAIN_MENU).gameObject.activeSelf);
        Assert.False(M.Back.gameObject.activeSelf);
        // Coming back from Settings reselects Buttons[3], the button Enter was pressed on, instead
        // of returning to New game.
        Assert.Same(M.Buttons[3].gameObject, EventSystem.current.currentSelectedGameObject);

        // Each setter is paired with the screen it must show, and each pass returns to the main
        // menu before the next one.
        foreach (var (set, type) in new (System.Action, MENU_TYPE)[] { (M.Menu.SetSaveSlot, MENU_TYPE.SAVE_SLOT), (M.Menu.SetPlayMode, MENU_TYPE.PLAY_MODE) }) {
            set();
            M.PopOff(MENU_TYPE.MAIN_MENU);
            Assert.True(M.Screen(type).gameObject.activeSelf);
            M.Menu.SetMainMenu();
            M.PopOff(type);
        }

    }

    [Fact]
    public void KeysTakeTheHighlightFromTheHoveredButtonAndCreditsLeaveNoDeviceHookBehind() {
        MenuScene.Load();
        Engine.Step(10);
        M.Buttons[5].OnPointerEnter(null);         // the mouse rests on Exit, then the keys move down from New game
        Hold("p");
        // After the key press only Buttons[3] has the Selected colour, and the hovered Exit button
        // is back to NotSelected.
        Assert.Equal(MenuUI.NotSelected, (Color32)M.Buttons[5].GetBtn().image.color);
        Assert.Equal(MenuUI.Selected, (Color32)M.Buttons[3].GetBtn().image.color);

        M.Buttons[4].GetBtn().onClick.Invoke();    // Credits
        // Credits is registered after the click but before the engine runs, so the load the click
        // starts can resolve within the one-second run.
        SceneManager.Register(73, "Credits", null);
        Engine.Run(1f);
        Assert.Equal("Credits", SceneManager.GetActiveScene().name);
        InputTest.Add<Gamepad>("XInputControllerWindows");   // the menu is gone: nothing of it may answer
    }

    [Fact]
    public void SavedSlotsShowContinueAndLoadAndADeviceChangeRefreshesThePrompts() {
        // Writes a save with slot 0 occupied, then drops the in-memory instance so the menu has to
        // read the file back.
        GameSaveData.Init();
        GameSaveData.instance.savedSlots[0].isOcuppied = true;
        GameSaveData.Save();
        GameSaveData.instance = null;
        var loadPos = new Vector3(0, 80, 0);
        // Makes the interaction and cancel prompt sprites loadable, so the hint line has images
        // once a gamepad appears.
        Loadables.Sprites(new[] { "interaction", "cancel" }, new string[0]);

        MenuScene.Load();
        Engine.Step(2);
        Assert.True(M.Buttons[0].gameObject.activeSelf);
        Assert.False(M.Buttons[1].gameObject.activeSelf);
        // With one occupied slot, Buttons[0] shows at (0, 80, 0), the container moves from 100 to
        // 50, and Buttons[0] takes the first selection.
        Assert.Equal(loadPos, M.Buttons[0].transform.localPosition);
        Assert.Equal(50f, M.SectionsCont.localPosition.y);
        Assert.Same(M.Buttons[0].gameObject, EventSystem.current.currentSelectedGameObject);

        GameSaveData.instance.savedSlots[2].isOcuppied = true;
        // RefreshMenuButtons re-reads the slots. A second occupied slot shows Buttons[1] and moves
        // Buttons[0] up to y 120.
        M.Menu.RefreshMenuButtons();
        Assert.True(M.Buttons[1].gameObject.activeSelf);
        Assert.Equal(new Vector3(0, 120, 0), M.Buttons[0].transform.localPosition);

        // Adding a gamepad shows the hint line with the XBOX interaction sprite and the combined
        // P1Xbox layout. Removing the device hides the line again.
        var pad = InputTest.Add<Gamepad>("XInputControllerWindows");
        Assert.True(M.HintLine.gameObject.activeSelf);
        Assert.Same(Loadables.Button("XBOX", "interaction"), M["SelectImg"].GetComponent<UnityEngine.UI.Image>().sprite);
        Assert.True(M["Combined"].activeSelf && M["P1Xbox"].activeSelf);
        InputSystem.RemoveDevice(pad);
        Assert.False(M.HintLine.gameObject.activeSelf);

        M.Buttons[5].GetBtn().onClick.Invoke();    // Exit
        Engine.Run(1f);
        // Exit ends with a quit request within the one-second run.
        Assert.True(Engine.QuitRequested);
    }
}
