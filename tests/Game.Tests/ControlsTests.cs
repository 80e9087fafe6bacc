/*
 * Tests the controls UI against the mix of connected devices, in the menu and in a level. They
 * cover the layouts shown on the controls screen, the developer-mode cheat code, the first level's
 * mapping hint, the gamepad connect pop-up, key prompts and interaction bubbles. Devices are added
 * and removed through InputTest, and time is advanced with Engine.Step and Engine.Run.
 */
using TMPro;
using UniSense;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static MainMenuUIController;

public class ControlsTests : GameTest {
    /// <summary>
    /// Only valid after MenuScene.Load has run in the same test.
    /// </summary>
    static MenuScene.Parts M => MenuScene.Current;
    static readonly string[] Layouts = { "BothKeyboard", "P2Keyboard", "Combined", "P2KeyboardCombined", "P2Joystick", "ControlsBack",
        "P1Xbox", "P1PS5", "P1PS4", "P2Xbox", "P2PS5", "P2PS4", "Xbox", "PS5", "PS4", "Deck" };

    /// <summary>
    /// Each known layout must be active in the hierarchy exactly when it is listed, so every
    /// unlisted one must be hidden. Any names not found in Layouts are ignored, and a failure
    /// reports the layout's name.
    /// </summary>
    static void AssertShown(params string[] shown) {
        foreach (var l in Layouts) Assert.True(M[l].activeInHierarchy == System.Array.IndexOf(shown, l) >= 0, l);
    }

    [Fact]
    public void ControlsScreenShowsTheLayoutOfEachDeviceMixAndCancelReturnsToSettings() {
        // Walks main menu to settings to controls, popping off each earlier screen the way the
        // menu does.
        MenuScene.Load();
        Engine.Step();
        M.Menu.SetSettingsScreen();
        M.PopOff(MENU_TYPE.MAIN_MENU);
        M.Menu.SetControlsScreen();
        M.PopOff(MENU_TYPE.SETTINGS);
        Engine.Step(2);
        // With only the keyboard, both players get keyboard layouts.
        AssertShown("BothKeyboard", "P2Keyboard", "ControlsBack");
        Assert.Equal("CONTROLS", M.Controls.GetComponentInChildren<TextMeshProUGUI>().text);
        // A Unity object converts to false when it is null or destroyed.
        Assert.False(M.Objects["SwitchLayout"]);

        // An Xbox pad makes player 1 a pad user, switching to the combined layouts with P1Xbox.
        var xbox = InputTest.Add<Gamepad>("XInputControllerWindows");
        AssertShown("Combined", "P2KeyboardCombined", "P2Keyboard", "P1Xbox");
        InputTest.Add<DualSenseGamepadHID>("DualSenseGamepadHID");
        // A second pad goes to player 2, so the player 2 keyboard layouts give way to P2Joystick
        // and P2PS5.
        AssertShown("Combined", "P2Joystick", "P1Xbox", "P2PS5");
        InputSystem.RemoveDevice(xbox);
        // Once the Xbox pad is removed, the DualSense becomes player 1's pad, which shows P1PS5.
        AssertShown("Combined", "P2KeyboardCombined", "P2Keyboard", "P1PS5");

        Engine.Step(2);
        // buttonEast is cancel in the Gamepad scheme, and player 1's device is now the DualSense.
        InputTest.Tap(M.P1.GetDevice(), "buttonEast");   // cancel
        Engine.Step();
        M.PopOff(MENU_TYPE.CONTROLS);
        Assert.True(M.Screen(MENU_TYPE.SETTINGS).gameObject.activeSelf);
    }

    [Fact]
    public void CheatCodeOpensTheDeveloperModePopUpAndYesTurnsItOn() {
        MenuScene.Load();
        Engine.Step();
        M.Menu.SetControlsScreen();
        M.PopOff(MENU_TYPE.MAIN_MENU);
        Engine.Step(2);
        // Counts runs of the earlier custom pop-up's No callback; the final check expects exactly
        // one.
        int declined = 0;
        M.Popup.SetPopUp("Sure?", () => { }, () => declined++);
        M.Popup.SetActive(true);
        ((ButtonSelection[])Engine.Get(M.Popup, "m_OptionActionBtns"))[1].GetBtn().onClick.Invoke();   // No
        Engine.Send(M.Popup.gameObject, "OnUIPopOff");
        // Taps each key on the keyboard and gives the menu two frames to react before the next
        // key.
        void Enter(params string[] keys) { foreach (var key in keys) { InputTest.Tap(Keyboard.current, key); Engine.Step(2); } }
        Enter("upArrow", "downArrow");   // a wrong key restarts the code (up, up, down)
        Assert.False(TwoOptionPopUp.isActive);
        Enter("upArrow", "upArrow", "downArrow");
        // The right sequence opens the two-option pop-up.
        Assert.True(TwoOptionPopUp.isActive);
        Assert.Equal("ENABLE DEVELOPER MODE?", ((TextMeshProUGUI)Engine.Get(M.Popup, "m_Text")).text);
        ((ButtonSelection[])Engine.Get(M.Popup, "m_OptionActionBtns"))[0].GetBtn().onClick.Invoke();   // Yes
        Assert.True(GameSettings.developmentMode);
        Engine.Send(M.Popup.gameObject, "OnUIPopOff");
        Assert.Equal(1, declined);                      // an earlier custom pop-up's No does not run again
    }

    // In a level player 1's pad is unplugged while player 2 keeps the other: the controls show the keyboard and player 2's pad.
    [Fact]
    public void PlayerOneOnTheKeyboardBesidePlayerTwosPadGetsTheKeyboardMap() {
        // Player 1 starts on the Xbox pad and player 2 on the DualSense; removing the Xbox pad
        // after load leaves player 1 on the keyboard.
        var pad = InputTest.Add<Gamepad>("XInputControllerWindows");
        InputTest.Add<DualSenseGamepadHID>("DualSenseGamepadHID");
        var l = LevelScene.Load(new LevelScene.Options { P2Joined = true });
        Engine.Step();
        InputSystem.RemoveDevice(pad);
        var ui = l.Pause.GetControlsUI();
        bool Shown(string field) => ((GameObject)Engine.Get(ui, field)).activeSelf;
        // Checks the second entry of p2Controllers, next to the keyboard and player 2 joystick
        // panels.
        Assert.True(Shown("bothKeyboard") && Shown("p2Joystick") && ((GameObject[])Engine.Get(ui, "p2Controllers"))[1].activeSelf);
        Assert.False(Shown("combined") || Shown("p2keyboardCombined"));
    }

    [Fact]
    public void FirstLevelMappingShowsPlayerOnesDevice() {
        var go = new GameObject("Mapping");
        string[] names = { "keyboardMappingP1", "controllerMappingP1PS", "controllerMappingP1XBOX", "controllerMappingP1PS4", "deck" };
        var mapping = go.AddComponent<FirstLevelControlMapping>();
        // Gives each mapping field a child object with the same name, so the test can find them
        // with transform.Find.
        foreach (var n in names) { var m = new GameObject(n); m.transform.SetParent(go.transform); mapping.Set(n, m); }
        mapping.Set("customInput", MenuUI.Input("Input", go.transform));
        Engine.Step();
        // With no gamepad connected, the first frame shows the keyboard mapping.
        Assert.True(go.transform.Find("keyboardMappingP1").gameObject.activeSelf);
        InputTest.Add<Gamepad>("DualShock4GamepadHID");
        // A DualShock 4 appears only after the component was set up, so the test calls
        // SetInputTypeActive to make it re-check.
        mapping.SetInputTypeActive();
        Assert.True(go.transform.Find("controllerMappingP1PS4").gameObject.activeSelf);
        Assert.False(go.transform.Find("keyboardMappingP1").gameObject.activeSelf);
    }

    [Fact]
    public void GamepadChangesPopTheirInfoUnlessHintsAreOff() {
        GameSettingData.Init();
        var go = new GameObject("ControllerState");
        var popup = go.AddComponent<ControllerStateChange>().Set("m_popUpAnimator", go.AddComponent<Animator>())
            .Set("deviceNameText", MenuUI.Text("Name", go.transform)).Set("deviceState", MenuUI.Text("State", go.transform));
        Engine.Step();
        // The pop-up stays hidden until a gamepad changes.
        Assert.False(go.activeSelf);

        InputTest.Add<Gamepad>("XInputControllerWindows", "Xbox Controller");
        Assert.True(go.activeSelf);
        Assert.Equal("Xbox Controller", ((TextMeshProUGUI)Engine.Get(popup, "deviceNameText")).text);
        Assert.Equal("Added", ((TextMeshProUGUI)Engine.Get(popup, "deviceState")).text);
        // After about two seconds, the animator's PopOff flag is set; 0.6 s later, the object is
        // hidden.
        Engine.Run(2.1f);
        Assert.True(go.GetComponent<Animator>().GetBool("PopOff"));
        Engine.Run(0.6f);
        Assert.False(go.activeSelf);

        // A keyboard does not count as a gamepad, so no pop-up appears.
        InputTest.Add<Keyboard>("Keyboard2");           // not a gamepad
        Assert.False(go.activeSelf);
        // With hints set to 0, even a new gamepad is not announced.
        GameSettingData.instance.hints = 0;
        InputTest.Add<Gamepad>("XInputControllerWindows1");
        Assert.False(go.activeSelf);
    }

    [Fact]
    public void KeyPromptsAndBubblesShowTheKeyOrButtonOfTheirAction() {
        Loadables.Sprites(new[] { "interaction" }, new[] { "edit", "reach" });
        InputTest.Add<Gamepad>("XInputControllerWindows");
        var l = LevelScene.Load(new LevelScene.Options { P2Joined = true });
        Engine.Step();
        var lever = new GameObject("Lever").transform;
        foreach (var p in l.Players) {                             // as VendingMachine and Lever show the prompt
            // Each player's prompt uses their own interaction binding and controller type, the way
            // world objects show it.
            p.m_keybindPopUp.ChangeButton(p.inputManager.GetAction(InputManager.PLAYER_ACTION.INTERACTION), p.inputManager.controllerType);
            p.m_keybindPopUp.ChangeTargetAndIcon(lever, KeyBindPopup.ACTION.EDIT);
        }
        // Player 1 on the Xbox pad gets the controller pop-up showing the Xbox interaction sprite.
        Assert.Same(Loadables.Button("XBOX", "interaction"), Popup(l, "ButtonPopUpController").GetComponentInChildren<Image>(true).sprite);
        var keyPopup = Popup(l, "ButtonPopupKeyboard");
        // The keyboard player's interaction key is enter in the Keyboard&Mouse scheme, which is
        // shown abbreviated as ENT.
        Assert.Equal("ENT", keyPopup.GetComponentInChildren<TextMeshProUGUI>(true).text);
        Assert.Equal("edit", keyPopup.GetChild(keyPopup.childCount - 1).GetComponent<Image>().sprite.name);

        lever.position = new Vector3(1, 0, 2);
        // The bubble is built with the REACH icon; once shown, the test expects it at (1,3,2),
        // above the lever at (1,0,2).
        var bubble = new InteractionBubble(lever, 2f, KeyBindPopup.ACTION.REACH);
        Assert.Equal("reach", bubble.m_InteractionTransform.GetComponentInChildren<SpriteRenderer>().sprite.name);
        bubble.SetActiveAndUpdate();
        Assert.Equal(new Vector3(1, 3, 2), bubble.m_InteractionTransform.position);
        bubble.SetActiveAndUpdate(false);
        // 0.2 s is enough for a hide to finish.
        Engine.Run(0.2f);
        Assert.False(bubble.m_InteractionTransform.gameObject.activeSelf);

        // A dialog opening while the bubble is being hidden leaves later hides working.
        bubble.SetActiveAndUpdate();
        // The hide is started, interrupted by the dialog opening, then asked again while the
        // dialog is up.
        bubble.SetActiveAndUpdate(false);
        Dialog.SetDialogUI(true, new[] { "Hi" });
        bubble.SetActiveAndUpdate(false);
        Dialog.SetDialogUI(false);
        Engine.Run(1);
        bubble.SetActiveAndUpdate();
        Assert.True(bubble.m_InteractionTransform.gameObject.activeSelf);
        bubble.SetActiveAndUpdate(false);
        Engine.Run(0.2f);
        Assert.False(bubble.m_InteractionTransform.gameObject.activeSelf);

        GameSettingData.instance.hints = 0;
        // With hints off, a new bubble starts hidden.
        Assert.False(new InteractionBubble(lever, 2f, KeyBindPopup.ACTION.REACH).m_InteractionTransform.gameObject.activeSelf);
    }

    /// <summary>
    /// Transform.Find without a slash searches only direct children of the canvas, and Instantiate
    /// adds the "(Clone)" suffix. Returns null when the pop-up was not spawned.
    /// </summary>
    static Transform Popup(LevelScene.Level l, string prefab) => l.Canvas.transform.Find(prefab + "(Clone)");
}
