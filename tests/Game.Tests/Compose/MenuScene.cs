/*
 * Composes the main menu scene, build index 1, and exposes its pieces through a Parts object that
 * is stored in Current each time the scene is built. Load registers the prefabs, gives every skin
 * without a selection prefab a preview prefab, maps index 1 to Compose, loads the scene and steps
 * once. Compose creates the inputs and panels first, because Panel records each screen in
 * Parts.Screens and the menu controller's screen list is built from that dictionary. The menu
 * buttons' click handlers are added last, once the controller they call exists.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static MainMenuUIController;

// The main menu scene (build index 1) as its file holds it: both players' inputs, the menu controller with its screens
// (each a MenuUIObject panel with a camera point), the menu buttons Continue, Load, New game, Settings, Credits, Exit,
// the back button, the controller hint line, the controls screen with its yes/no pop-up, and character selection with
// its eight skin cells (four to a row) and preview cameras. Load() registers it with the Resources prefabs and loads it.
public static class MenuScene {
    /// <summary>
    /// Holds the composed scene's components for tests to drive and inspect. Objects keeps every
    /// node made through Obj, keyed by its name.
    /// </summary>
    public class Parts {
        public MainMenuUIController Menu;
        public InputManager P1, P2;
        public ButtonSelection[] Buttons;
        /// <summary>
        /// Filled by Panel, so a screen appears here only after its panel has been created. A
        /// second panel of the same type would replace the first.
        /// </summary>
        public Dictionary<MENU_TYPE, MenuUIObject> Screens = new Dictionary<MENU_TYPE, MenuUIObject>();
        public Button Back;
        public Transform Camera, SectionsCont;
        public ControllerInputLineMainMenu HintLine;
        public ControlsUI Controls;
        public TwoOptionPopUp Popup;
        public CharSelectionManager CharSelection;
        public CharSelectionCell[] Cells;
        public ButtonSelection Start;
        public RawImage P1Raw;
        public Camera P1Camera;
        public Dictionary<string, GameObject> Objects = new Dictionary<string, GameObject>();

        /// <summary>
        /// Looks up a node registered by Obj. An unknown name throws KeyNotFoundException, as
        /// Dictionary's indexer does.
        /// </summary>
        public GameObject this[string name] => Objects[name];
        public MenuUIObject Screen(MENU_TYPE t) => Screens[t];
        // The pop-off animation's event on the panel that is leaving.
        public void PopOff(MENU_TYPE t) => Engine.Send(Screens[t].gameObject, "DisableObject");
    }

    /// <summary>
    /// Replaced each time scene 1 is composed, so Parts kept from an earlier load refer to that
    /// load's objects.
    /// </summary>
    public static Parts Current;

    public static void Load() {
        LevelScene.RegisterPrefabs();
        // The ??= assigns only to skins whose selectionPrefab is still null, naming the prefab
        // "Preview" plus the skin ID.
        foreach (var skin in Skin.GetAllSkins()) skin.selectionPrefab ??= Engine.Prefab("Preview" + skin.ID);
        SceneManager.Register(1, "MainMenu", () => Current = Compose());
        SceneManager.LoadScene(1);
        Engine.Step();
    }

    static Parts Compose() {
        var p = new Parts();
        p.P1 = MenuUI.Input("P1Input");
        p.P2 = MenuUI.Input("P2Input");
        MenuUI.EventSystem();
        var canvas = MenuUI.Node("Canvas").transform;
        p.Camera = new GameObject("MainCamera").transform;
        var track = new GameObject("Tracks");
        new GameObject("Track").AddComponent<ConveyerTrack>().transform.SetParent(track.transform);

        // The main menu panel is the only panel created active, and the six menu buttons sit under
        // its Sections node.
        var main = Panel(p, MENU_TYPE.MAIN_MENU, canvas);
        p.SectionsCont = MenuUI.Node("Sections", main.transform).transform;
        // Button i sits at y = 120 - 40 * i, so Continue is at 120 and Exit at -80. The index
        // order also decides which text field and click handler each button gets below.
        p.Buttons = new[] { "Continue", "Load", "New", "Settings", "Credits", "Exit" }
            .Select((n, i) => { var b = MenuUI.Button(n, p.SectionsCont); b.transform.localPosition = new Vector3(0, 120 - 40 * i, 0); return b; }).ToArray();
        var back = MenuUI.Button("Back", canvas);
        p.Back = back.GetBtn();

        p.Controls = Controls(p, Panel(p, MENU_TYPE.CONTROLS, canvas).transform);
        p.CharSelection = CharSelection(p, Panel(p, MENU_TYPE.CHARACTER_SELECTION, canvas).transform);
        // These three screens are empty panels, created only so that they have a MenuScreen and a
        // camera point.
        foreach (var t in new[] { MENU_TYPE.SETTINGS, MENU_TYPE.SAVE_SLOT, MENU_TYPE.PLAY_MODE }) Panel(p, t, canvas);
        p.HintLine = HintLine(p, canvas);

        var go = new GameObject("MainMenu");
        p.Menu = go.AddComponent<MainMenuUIController>();
        // m_menuScreens is built from Screens at this moment, giving six MenuScreens. The
        // settingsConsoles call builds a second MenuScreen for the settings panel, with its own
        // camera point.
        p.Menu.Set("fadeOutController", go.AddComponent<AudioFadeOutController>()).Set("m_menuSectionsCont", p.SectionsCont)
            .Set("m_mainConveyorTrackCont", track.transform).Set("m_conveyerTrackMaterial", new Material(Shader.Find("Conveyor")))
            .Set("m_menuScreens", p.Screens.Select(s => Screen(s.Key, s.Value)).ToArray()).Set("m_menuButtons", p.Buttons.ToList())
            .Set("m_cameraTransform", p.Camera).Set("m_cameraLerpCurve", AnimationCurve.Linear(0, 0, 1, 1)).Set("m_backButton", p.Back)
            .Set("m_mainCanvas", canvas).Set("m_continueBtnText", p.Buttons[0].GetActionText()).Set("m_loadGameBtnText", p.Buttons[1].GetActionText())
            .Set("m_newGameBtnText", p.Buttons[2].GetActionText()).Set("m_settingsBtnText", p.Buttons[3].GetActionText())
            .Set("m_creditsBtnText", p.Buttons[4].GetActionText()).Set("m_exitBtnText", p.Buttons[5].GetActionText())
            .Set("p1Mgr", p.P1).Set("p2Mgr", p.P2).Set("charSelection", p.CharSelection).Set("controls", p.Controls)
            .Set("settingsConsoles", Screen(MENU_TYPE.SETTINGS, p.Screens[MENU_TYPE.SETTINGS])).Set("settingsParam", "Settings");
        // Set after the controller exists, because the character selection was built before it.
        p.CharSelection.Set("mainMenuController", p.Menu);
        MenuUI.OnClick(p.Buttons[0], p.Menu.SetCharSelection);
        // Load and New game both call SetSaveSlot, while Continue calls SetCharSelection directly.
        MenuUI.OnClick(p.Buttons[1], p.Menu.SetSaveSlot);
        MenuUI.OnClick(p.Buttons[2], p.Menu.SetSaveSlot);
        MenuUI.OnClick(p.Buttons[3], p.Menu.SetSettingsScreen);
        MenuUI.OnClick(p.Buttons[4], p.Menu.CreditsSection);
        MenuUI.OnClick(p.Buttons[5], p.Menu.ExitSection);
        return p;
    }

    /// <summary>
    /// Only MAIN_MENU is left active. Each panel gets a fresh OnMenuActive event and an Animator,
    /// and is recorded under its type in Screens.
    /// </summary>
    static MenuUIObject Panel(Parts p, MENU_TYPE type, Transform canvas) {
        var go = MenuUI.Node(type.ToString(), canvas);
        var ui = go.AddComponent<MenuUIObject>().Set("m_animator", go.AddComponent<Animator>());
        ui.OnMenuActive = new UnityEvent();
        go.SetActive(type == MENU_TYPE.MAIN_MENU);
        p.Screens[type] = ui;
        return ui;
    }

    static MenuScreen Screen(MENU_TYPE type, MenuUIObject ui) {
        var point = new GameObject("CameraPoint" + type).transform;
        // The camera point's x is the enum's integer value times ten, so a type with value 2 gets
        // the point (20, 2, -5).
        point.position = new Vector3((int)type * 10, 2, -5);
        return new MenuScreen().Set("screen", type).Set("m_cameraPoint", point).Set("m_menuUI", ui);
    }

    /// <summary>
    /// Registers the node under its name in Objects, so a second node with the same name replaces
    /// the earlier entry.
    /// </summary>
    static GameObject Obj(Parts p, string name, Transform parent) => p.Objects[name] = MenuUI.Node(name, parent);
    static T With<T>(Parts p, string name, Transform parent) where T : Component => Obj(p, name, parent).AddComponent<T>();

    static ControllerInputLineMainMenu HintLine(Parts p, Transform canvas) {
        var go = Obj(p, "HintLine", canvas);
        // The hint line reads player 1's input only, and its version text is a one-element array.
        return go.AddComponent<ControllerInputLineMainMenu>().Set("m_selectText", MenuUI.Text("Select", go.transform))
            .Set("m_cancelText", MenuUI.Text("Cancel", go.transform)).Set("m_upDownText", MenuUI.Text("UpDown", go.transform))
            .Set("m_rightLeftText", MenuUI.Text("RightLeft", go.transform)).Set("versionText", new[] { MenuUI.Text("Version", go.transform) })
            .Set("upDown", With<Image>(p, "UpDownImg", go.transform)).Set("rightLeft", With<Image>(p, "RightLeftImg", go.transform))
            .Set("backImg", With<Image>(p, "BackImg", go.transform)).Set("SelectImg", With<Image>(p, "SelectImg", go.transform)).Set("inputMgr", p.P1);
    }

    // Layouts: both on keyboard, the combined view with P1's pad per controller type and P2's keyboard or pad, one full-size pad.
    static ControlsUI Controls(Parts p, Transform screen) {
        var c = screen.gameObject.AddComponent<ControlsUI>();
        // The pop-up answers to both players' inputs and starts hidden.
        p.Popup = MenuUI.Popup(screen, p.P1, p.P2);
        p.Popup.gameObject.SetActive(false);
        // p1Controllers and p2Controllers follow this order, Xbox, PS5, PS4 and Switch, with
        // player 1's under Combined and player 2's under P2Joystick.
        var types = new[] { "Xbox", "PS5", "PS4", "Switch" };
        var combined = Obj(p, "Combined", screen).transform;
        var p2Pad = Obj(p, "P2Joystick", screen).transform;
        c.Set("controlsTab", MenuUI.Text("Tab", screen)).Set("bothKeyboard", Obj(p, "BothKeyboard", screen)).Set("combined", combined.gameObject)
            .Set("p2Keyboard", Obj(p, "P2Keyboard", screen)).Set("p2Joystick", p2Pad.gameObject).Set("backBtn", Obj(p, "ControlsBack", screen))
            .Set("p1Controllers", types.Select(t => Obj(p, "P1" + t, combined)).ToArray()).Set("p2Controllers", types.Select(t => Obj(p, "P2" + t, p2Pad)).ToArray())
            .Set("p2keyboardCombined", Obj(p, "P2KeyboardCombined", screen)).Set("deckCont", Obj(p, "Deck", screen)).Set("xboxCont", Obj(p, "Xbox", screen))
            .Set("playstationCont", Obj(p, "PS5", screen)).Set("playstation4Cont", Obj(p, "PS4", screen)).Set("p1Input", p.P1).Set("p2Input", p.P2)
            .Set("mainCont", Obj(p, "ControlsMain", screen)).Set("switchCont", Obj(p, "SwitchLayout", screen)).Set("twoOptionPopUp", p.Popup)
            .Set("developmentModeCheatCode", new List<InputManager.PLAYER_ACTION> { InputManager.PLAYER_ACTION.GO_UP, InputManager.PLAYER_ACTION.GO_UP, InputManager.PLAYER_ACTION.GO_DOWN })
            .Set("skipStageCheatCode", new List<InputManager.PLAYER_ACTION> { InputManager.PLAYER_ACTION.GO_LEFT, InputManager.PLAYER_ACTION.GO_RIGHT });
        return c;
    }

    static CharSelectionManager CharSelection(Parts p, Transform screen) {
        var grid = MenuUI.Node("Grid", screen).transform;
        // Creates one cell per skin, in the order GetAllSkins returns them, all under the Grid
        // node.
        p.Cells = Skin.GetAllSkins().Select(s => Cell(grid, s)).ToArray();
        p.Start = MenuUI.Button("Start", screen);
        var localize = screen.gameObject.AddComponent<CharacterSelectionLocalize>();
        // Each localize field gets a text node named after the field itself.
        foreach (var f in new[] { "m_topField", "m_startField", "m_p1IndexField", "m_p2IndexField", "m_joinField", "m_leaveTextField" })
            localize.Set(f, MenuUI.Text(f, screen));
        p.P1Camera = With<Camera>(p, "P1Camera", screen);
        p.P1Raw = With<RawImage>(p, "P1Raw", screen);
        var m = screen.gameObject.AddComponent<CharSelectionManager>();
        // Sets the colours used for player 1's selection, player 2's selection and unselected
        // cells. Both cameras and raw images are created, but only player 1's are kept in Parts.
        m.Set("selectedP1", new Color32(0, 120, 255, 255)).Set("selectedP2", new Color32(255, 60, 0, 255)).Set("notSelected", new Color32(80, 80, 80, 255))
            .Set("startBtn", p.Start).Set("m_p1Camera", p.P1Camera).Set("m_p2Camera", With<Camera>(p, "P2Camera", screen))
            .Set("m_joinKeyboardInput", Obj(p, "JoinKeyboard", screen)).Set("m_keyboardInputText", MenuUI.Text("JoinKey", screen))
            .Set("m_joinControllerInput", Obj(p, "JoinController", screen)).Set("m_joinSwitchInput", Obj(p, "JoinSwitch", screen))
            .Set("m_controllerJoinInputImage", With<Image>(p, "JoinButtonImg", screen)).Set("m_p1Raw", p.P1Raw).Set("m_p2Raw", With<RawImage>(p, "P2Raw", screen))
            .Set("m_p1CharCont", Obj(p, "P1Char", screen).transform).Set("m_p2CharCont", Obj(p, "P2Char", screen).transform).Set("m_charSelectionCells", p.Cells)
            .Set("m_p2JoinedCont", Obj(p, "P2Joined", screen)).Set("m_p2LeaveImg", With<Image>(p, "P2LeaveImg", screen))
            .Set("m_p2LeaveInput", MenuUI.Text("P2LeaveKey", screen)).Set("m_p2NotJoinedCont", Obj(p, "P2NotJoined", screen))
            .Set("nonConnectedCont", Obj(p, "NoController", screen)).Set("p2ControllerNotDetectedText", MenuUI.Text("NotDetected", screen))
            .Set("p2ControllerReqText", MenuUI.Text("Required", screen)).Set("m_p2OnlineJoinCont", Obj(p, "OnlineJoin", screen))
            .Set("joinCodeText", MenuUI.Text("JoinCode", screen)).Set("p1InputMgr", p.P1).Set("p2InputMgr", p.P2).Set("globalParam", "Character Selection")
            .Set("audioFadeOutController", screen.gameObject.AddComponent<AudioFadeOutController>()).Set("localize", localize);
        return m;
    }

    /// <summary>
    /// Each cell's Button uses its own Image as the target graphic. The cell gets four state
    /// containers named after their fields, an icon image, its skin and a click sound.
    /// </summary>
    static CharSelectionCell Cell(Transform grid, Skin skin) {
        var go = MenuUI.Node("Cell" + skin.ID, grid);
        var image = go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        button.targetGraphic = image;
        var cell = go.AddComponent<CharSelectionCell>();
        foreach (var f in new[] { "m_lockCont", "m_P1SelectedCont", "m_P2SelectedCont", "m_bothSelectedCont" }) cell.Set(f, MenuUI.Node(f, go.transform));
        return cell.Set("m_iconImage", MenuUI.Node("Icon", go.transform).AddComponent<Image>()).Set("m_button", button).Set("m_skinData", skin)
            .Set("clickEvent", new FMODUnity.EventReference { Path = "event:/Sound Effects/Menu UI/click" });
    }
}
