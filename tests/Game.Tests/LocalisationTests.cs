/*
 * Tests language selection and switching. The saved setting is read back at start, and
 * GameSettings.ChangeLanguage relabels every TextFromLanguage label, including labels on inactive
 * objects, along with the controller cancel bubble, the logo and the fonts. It also raises
 * OnLangChange and keeps a running level's objective dialog at the line it had reached. Labels are
 * built with private fields set through Set, and Engine.Build followed by a Step lets them take
 * their first text.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;
using L = GameLanguage.LANGAUGE_ARRAY;

public class LocalisationTests : GameTest {
    // Settings as a previous run saved them, read back by a fresh GameSettingData.Init.
    static void SavedLanguage(GameSettings.LANGUAGE_SHORTENED lang) {
        // Writes the language, saves it, then drops the instance before initialising again, so the
        // value must come back from the saved file and not from memory.
        GameSettingData.Init();
        GameSettingData.instance.langaugageSelected = (int)lang;
        GameSettingData.Save();
        GameSettingData.instance = null;
        GameSettingData.Init();
    }

    static TextFromLanguage Label(Transform parent, L array, int index) {
        var text = MenuUI.Text("Label", parent);
        // The label points at one entry of one phrase array by index, set through private fields.
        return text.gameObject.AddComponent<TextFromLanguage>().Set("textToShow", text).Set("languageArray", array).Set("languageArrayIndex", index);
    }

    static string Text(Component c) => c.GetComponent<TextMeshProUGUI>().text;

    [Fact]
    public void SavedLanguageLoadsAndChangeLanguageRelabelsEveryText() {
        SavedLanguage(GameSettings.LANGUAGE_SHORTENED.JA);
        GameSettings.Init();
        // Japanese is loaded from the saved setting along with its font asset.
        Assert.Equal("はい", GameLanguage.ReturnTextArray(L.YES_NO)[0]);
        Assert.Equal("JA", GameSettings.GetCurrentFontAsset().name);

        TextFromLanguage shown = null, hidden = null;
        TextMeshProUGUI bubble = null;
        GameObject panel = null;
        UnityEngine.UI.Image logo = null;
        Sprite jaLogo = new Sprite();
        Engine.Build(() => {
            var canvas = MenuUI.Node("Canvas");
            shown = Label(canvas.transform, L.MAIN_MENU, 3);
            panel = MenuUI.Node("Panel", canvas.transform);
            hidden = Label(panel.transform, L.YES_NO, 1);
            bubble = MenuUI.Text("CancelBubble", canvas.transform);
            canvas.AddComponent<ControllerMapping>().Set("cancelBubble", bubble);
            logo = MenuUI.Node("Logo", canvas.transform).AddComponent<UnityEngine.UI.Image>();
            logo.gameObject.AddComponent<LogoLocalization>().Set("logoRendender", logo).Set("jaLogo", jaLogo).Set("standardLogo", new Sprite());
        });
        Engine.Step();
        // The label under the panel got YES_NO entry 1 when it started, and the logo switched to
        // the Japanese sprite.
        Assert.Equal("いいえ", Text(hidden));
        Assert.Same(jaLogo, logo.sprite);
        string jaCancel = bubble.text;
        // The panel is made inactive before the change, yet its label must still be relabelled.
        panel.SetActive(false);

        int fired = 0;
        GameLanguage.OnLangChange += () => fired++;
        GameSettingData.instance.langaugageSelected = (int)GameSettings.LANGUAGE_SHORTENED.DE;
        GameSettings.ChangeLanguage();

        // One change raises OnLangChange once, and YES_NO entry 0 now reads in German.
        Assert.Equal(1, fired);
        Assert.Equal("JA", GameLanguage.ReturnTextArray(L.YES_NO)[0]);
        Assert.NotEqual(jaCancel, bubble.text);
        Assert.Equal(GameLanguage.ReturnTextArray(L.CONTROL_MAPPING)[0], bubble.text);
        Assert.Equal(GameLanguage.ReturnTextArray(L.MAIN_MENU)[3], Text(shown));
        Assert.Equal("NEIN", Text(hidden));
        // Every text, including those on inactive objects, switches to the DEFAULT font.
        Assert.All(Object.FindObjectsOfType<TextMeshProUGUI>(true), t => Assert.Equal("DEFAULT", t.font.name));
    }

    // In a level the objective dialog is looked up again in the new language, at the line it had reached; a level
    // without objective texts has none to keep.
    [Fact]
    public void ChangeLanguageInALevelKeepsTheObjectiveLine() {
        // A level with no objective texts has no dialog to keep, and the language change must
        // still go through.
        LevelScene.Load(new LevelScene.Options { BuildIndex = 5, LevelObject = "LevelObjects/Singleplayer/SP_Level_02" });
        Assert.Null(GameLanguage.ReturnCurrentLevelObjectiveDialog());
        GameSettingData.instance.langaugageSelected = (int)GameSettings.LANGUAGE_SHORTENED.FR;
        GameSettings.ChangeLanguage();
        Assert.Equal("OUI", GameLanguage.ReturnTextArray(L.YES_NO)[0]);

        LevelScene.Load(new LevelScene.Options { Objectives = new List<Mission.Objective> {
            LevelScene.Objective(true, EventTracker.GameEvent.EVENT_TYPE.STAGE_CLEARED) } });
        var dialog = GameLanguage.ReturnCurrentLevelObjectiveDialog();
        Assert.True(Engine.RunUntil(() => dialog.currentTextLine == 1, 5f));
        GameSettingData.instance.langaugageSelected = (int)GameSettings.LANGUAGE_SHORTENED.KOR;
        GameSettings.ChangeLanguage();

        var now = GameLanguage.ReturnCurrentLevelObjectiveDialog();
        Assert.NotEqual(dialog.objectiveText[0], now.objectiveText[0]);
        Assert.Equal(1, now.currentTextLine);
        Assert.Equal("KOR", GameSettings.GetCurrentFontAsset().name);
    }

    // A label asking for an entry past the end of its array keeps the text it has; no language saved yet (-1) is English.
    [Fact]
    public void NoSavedLanguageIsEnglishAndAMissingEntryKeepsItsText() {
        GameSettingData.Init();
        // A fresh settings file holds -1, which loads English phrases.
        Assert.Equal(-1, GameSettingData.instance.langaugageSelected);
        GameSettings.Init();
        TextFromLanguage label = null;
        Engine.Build(() => { label = Label(MenuUI.Node("Canvas").transform, L.YES_NO, 5); label.GetComponent<TextMeshProUGUI>().text = "kept"; });
        Engine.Step();
        Assert.Equal("YES", GameLanguage.ReturnTextArray(L.YES_NO)[0]);
        // Index 5 is asked for on a YES_NO label, and the label keeps the text it was given.
        Assert.Equal("kept", Text(label));
    }

    // A Japanese phrase file saved with a byte-order mark reads as it does at start when the language is switched to it.
    [Fact]
    public void SwitchingToJapaneseReadsAPhraseFileWithAByteOrderMark() {
        GameSettingData.Init();
        GameSettings.Init();
        // Copies the Japanese phrase file into a Resources folder under the data path, written by
        // UTF8Encoding(true) with a byte-order mark, and points Resources.Root there. The finally
        // block puts the old root back so later loads read the original files.
        string root = Resources.Root, dir = System.IO.Path.Combine(DataPath, "Resources");
        System.IO.Directory.CreateDirectory(dir);
        System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "Phrases_JA.json"),
            System.IO.File.ReadAllText(System.IO.Path.Combine(root, "Phrases_JA.json")), new System.Text.UTF8Encoding(true));
        Resources.Root = dir;
        GameLanguage.OnLangChange += () => { };   // the open settings page listens
        try {
            GameSettingData.instance.langaugageSelected = (int)GameSettings.LANGUAGE_SHORTENED.JA;
            GameSettings.ChangeLanguage();
            Assert.Equal("はい", GameLanguage.ReturnTextArray(L.YES_NO)[0]);
        } finally { Resources.Root = root; }
    }
}
