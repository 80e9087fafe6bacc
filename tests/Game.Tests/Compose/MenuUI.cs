using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

// The UI pieces that menu scenes and prefabs are made of, as their files would hold them: labels, ButtonSelection
// buttons (settings rows with a title and placeholder), a player's InputManager, the event system, the yes/no
// pop-up, the settings page with its dropdown and the save-slot screen. Call inside Engine.Build (or under an Engine.Prefab root).
public static class MenuUI {
    public static readonly Color32 Selected = new Color32(255, 200, 0, 255), NotSelected = new Color32(90, 90, 90, 255);

    public static GameObject Node(string name, Transform parent = null) {
        var go = TitleScene.Child(parent, name);
        go.AddComponent<RectTransform>();
        return go;
    }

    public static TextMeshProUGUI Text(string name, Transform parent) => Node(name, parent).AddComponent<TextMeshProUGUI>();

    // A ButtonSelection with its Button, Image and action label; a settings row also has a title and a placeholder.
    public static ButtonSelection Button(string name, Transform parent, bool settingsRow = false) {
        var go = Node(name, parent);
        var image = go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        button.targetGraphic = image;
        var sel = go.AddComponent<ButtonSelection>();
        sel.Set("m_sectionButton", button).Set("m_actionText", Text("Label", go.transform))
            .Set("notSelectedColor", NotSelected).Set("selectedColor", Selected).Set("textColor", new Color32(0, 0, 0, 255))
            .Set("m_eventOnPointerEnter", new UnityEvent()).Set("m_eventOnPointerExit", new UnityEvent());
        if (settingsRow)
            sel.Set("m_selectionTitle", Text("Title", go.transform)).Set("parentPlaceholder", Node("Placeholder", go.transform).AddComponent<Image>());
        return sel;
    }

    public static void OnClick(ButtonSelection b, UnityAction call) => UnityEventTools.AddPersistentListener(b.GetBtn().onClick, call);
    public static void OnHover(ButtonSelection b, UnityAction enter, UnityAction exit) {
        UnityEventTools.AddPersistentListener((UnityEvent)Engine.Get(b, "m_eventOnPointerEnter"), enter);
        UnityEventTools.AddPersistentListener((UnityEvent)Engine.Get(b, "m_eventOnPointerExit"), exit);
    }

    public static EventSystem EventSystem() => Node("EventSystem").AddComponent<EventSystem>();

    // A player's input: PlayerInput on the players' actions asset, read by InputManager (its owner calls Init).
    public static InputManager Input(string name, Transform parent = null) {
        var go = Node(name, parent);
        var pi = go.AddComponent<PlayerInput>();
        pi.actions = PlayerActions.Create();
        var im = go.AddComponent<InputManager>();
        im.inputScheme = pi;
        return im;
    }

    public static TwoOptionPopUp Popup(Transform parent, params InputManager[] inputs) {
        var go = Node("TwoOptionPopUp", parent);
        var pop = go.AddComponent<TwoOptionPopUp>();
        pop.Set("m_OptionActionBtns", new[] { Button("Yes", go.transform), Button("No", go.transform) })
            .Set("m_Animator", go.AddComponent<Animator>()).Set("m_Text", Text("Question", go.transform)).Set("inputManager", inputs);
        return pop;
    }

    // The PC settings page: ten rows (language, screen mode, resolution, graphics, vibrations, hints, inverted crane,
    // music, sound, controls), the two volume bars with their held Down/Up buttons, and the dropdown with its row prefab.
    // Rows open their dropdown on click; hovering the music/sound row selects its bar.
    public static SettingsScreen Settings(Transform parent, params InputManager[] inputs) {
        var go = Node("Settings", parent);
        var page = go.AddComponent<SettingsScreen>();
        var rows = new ButtonSelection[10];
        for (int i = 0; i < rows.Length; i++) rows[i] = Button("Section" + i, go.transform, true);
        OnClick(rows[0], page.SetLanguage);
        OnClick(rows[1], page.SetDisplayModeDropdown);
        OnClick(rows[2], page.SetResolutionDropdown);
        OnClick(rows[3], page.SetGraphicsDropdown);
        OnClick(rows[4], page.SetVibrationsDropdown);
        OnClick(rows[5], page.SetHintDropDown);
        OnClick(rows[6], page.SetInvertedCraneDropDown);
        OnHover(rows[7], () => page.SelectMusicTab(true), () => page.SelectMusicTab(false));
        OnHover(rows[8], () => page.SelectSoundTab(true), () => page.SelectSoundTab(false));
        foreach (var (row, dir) in new[] { (7, -1f), (7, 1f), (8, -1f), (8, 1f) })
            UnityEventTools.AddPersistentListener((UnityEvent)Engine.Get(Node(dir < 0 ? "Down" : "Up", rows[row].transform).AddComponent<SoundBtn>(), "OnClick"), () => page.AddCurrentFillValue(dir));
        page.Set("allSections", rows).Set("musicValueFill", Node("MusicFill", rows[7].transform).AddComponent<Image>())
            .Set("soundValueFill", Node("SoundFill", rows[8].transform).AddComponent<Image>())
            .Set("dropDown", Dropdown(go.transform, inputs)).Set("settingsTab", Text("Tab", go.transform)).Set("inputMgr", inputs);
        return page;
    }

    static DropdownMenu Dropdown(Transform parent, InputManager[] inputs) {
        var go = Node("Dropdown", parent);
        var table = Node("Table", go.transform);
        var content = Node("Content", table.transform);
        var rowPrefab = Engine.Prefab("DropdownItem");
        var row = Button("Row", rowPrefab.transform);
        var menu = go.AddComponent<DropdownMenu>();
        menu.Set("m_animator", go.AddComponent<Animator>()).Set("tableTransform", table.transform).Set("content", content.transform)
            .Set("dropDownItemPrefab", row).Set("verticalLayout", content.AddComponent<VerticalLayoutGroup>())
            .Set("scrollRect", table.AddComponent<ScrollRect>()).Set("inputManager", inputs);
        go.SetActive(false);
        return menu;
    }

    // The save-slot screen: three slot tabs (empty, existing, selected and active panels; hovering highlights the tab),
    // the two titles and the screen's own yes/no pop-up, hidden.
    public static SlotSelectionManager SaveSlots(Transform screen, InputManager input) {
        var m = screen.gameObject.AddComponent<SlotSelectionManager>();
        var popup = Popup(screen, input);
        popup.gameObject.SetActive(false);
        m.Set("saveSlotTabs", new[] { SlotTab(m, screen, 0), SlotTab(m, screen, 1), SlotTab(m, screen, 2) })
            .Set("topTextMain", Text("Main", screen)).Set("topTextTitle", Text("Title", screen)).Set("twoOptionPopUp", popup).Set("inputMgr", input);
        return m;
    }

    static SaveSlotTab SlotTab(SlotSelectionManager m, Transform screen, int i) {
        var btn = Button("Slot" + i, screen);
        var go = btn.gameObject;
        var tab = go.AddComponent<SaveSlotTab>();
        Transform active = Node("Active", go.transform).transform, empty = Node("Empty", go.transform).transform,
            existing = Node("Existing", go.transform).transform, selected = Node("Selected", go.transform).transform;
        tab.Set("slotSelectionUI", m).Set("btnSelection", btn).Set("activeCont", active.gameObject).Set("activeText", Text("ActiveText", active))
            .Set("emptyCont", empty.gameObject).Set("slotIndexTextEmpty", Text("Index", empty)).Set("nonExistingSlotEmptyText", Text("NoSave", empty))
            .Set("existingCont", existing.gameObject).Set("slotIndexTextExisting", Text("Index", existing))
            .Set("existingFill", existing.gameObject.AddComponent<Image>()).Set("existingFillColorNonActive", NotSelected)
            .Set("selectedCont", selected.gameObject).Set("selectedNew", Text("New", selected)).Set("selectedGame", Text("Game", selected));
        foreach (var f in new[] { "completionText", "soloText", "coopText", "soloProgress", "coopProgress" }) tab.Set(f, Text(f, existing));
        OnHover(btn, () => tab.HighlightSlot(true), () => tab.HighlightSlot(false));
        return tab;
    }
}
