using System.Linq;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;
using L = GameLanguage.LANGAUGE_ARRAY;

public class SettingsTests : GameTest {
    InputManager p1;
    SettingsScreen page;
    ButtonSelection[] sections;
    DropdownMenu dropdown;

    // The main menu's settings page, with settings and phrases loaded as the title screen leaves them.
    void OpenSettings() {
        GameSettingData.Init();
        GameSettings.Init();
        Engine.Build(() => {
            MenuUI.EventSystem();
            p1 = MenuUI.Input("P1");
            page = MenuUI.Settings(MenuUI.Node("Canvas").transform, p1);
        });
        p1.Init(Player.PLAYER_INDEX.PLAYER_1);
        sections = (ButtonSelection[])Engine.Get(page, "allSections");
        dropdown = (DropdownMenu)Engine.Get(page, "dropDown");
        Engine.Step();
    }

    List<ButtonSelection> Rows => (List<ButtonSelection>)Engine.Get(dropdown, "dropDownItems");
    int HighlightedRow => Rows.FindIndex(r => EventSystem.current.currentSelectedGameObject == r.GetBtn().gameObject);

    // Clicks a section, then one of its dropdown rows; the closing animation ends by calling Disable.
    void Pick(int section, int row) {
        sections[section].GetBtn().OnPointerClick(null);
        Rows[row].GetBtn().OnPointerClick(null);
        Engine.Send(dropdown.gameObject, "Disable");
        Engine.Step();
    }

    void Hold(string key, float seconds) {
        InputTest.Press(Keyboard.current, key);
        Engine.Run(seconds);
        InputTest.Release(Keyboard.current, key);
        Engine.Step(2);
    }

    [Fact]
    public void EachDropdownAndVolumeBarAppliesSavesAndReopensOnItsRow() {
        var platform = Application.platform;
        Application.platform = RuntimePlatform.WindowsPlayer;
        try {
            OpenSettings();
            Pick(0, 1);
            Pick(1, 1);
            Pick(2, 1);
            Pick(3, 0);
            Pick(4, 1);
            Pick(5, 1);
            Pick(6, 0);
            sections[7].OnPointerEnter(null);
            Hold("l", 0.2f);
            sections[7].OnPointerExit(null);
            sections[8].OnPointerEnter(null);
            var down = sections[8].GetComponentInChildren<SoundBtn>();
            down.OnPointerDown(null);
            Engine.Run(0.3f);
            down.OnPointerUp(null);
            Engine.Step();

            Assert.Equal("JA", GameLanguage.ReturnTextArray(L.YES_NO)[0]);
            Assert.Equal("DEUTSCH", sections[0].GetActionText().text);
            Assert.Equal("FENSTER", sections[1].GetActionText().text);
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
            Assert.Equal((1600, 900), (Screen.width, Screen.height));
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            Assert.Equal(new[] { "AUS", "AUS", "AN" }, new[] { sections[4], sections[5], sections[6] }.Select(s => s.GetActionText().text));
            Assert.Equal(0.9f, FMODTest.BusVolumes["bus:/Music Volume"], 2);
            Assert.Equal(0.4f, FMODTest.BusVolumes["bus:/Sound Volume"], 2);

            var saved = JsonUtility.FromJson<GameSettingData>(ReadData("SettingsData.json"));
            Assert.Equal((1, 3, 1600, 900, 0), (saved.langaugageSelected, saved.fullScreenMode, saved.screenSizeX, saved.screenSizeY, saved.qualityLevel));
            Assert.Equal((0, 0, 1), (saved.vibrations, saved.hints, saved.invertedCrane));
            Assert.Equal((0.9f, 0.4f), (Mathf.Round(saved.musicVol * 100) / 100, Mathf.Round(saved.soundVol * 100) / 100));

            // Next run: the saved file is read back, and every dropdown opens on the row chosen before.
            GameSettingData.instance = null;
            GameSettingData.Init();
            page.gameObject.SetActive(false);
            page.gameObject.SetActive(true);
            Assert.Equal("AN", sections[6].GetActionText().text);
            var expected = new[] { 1, 1, 1, 0, 1, 1, 0 };
            for (int s = 0; s < expected.Length; s++) {
                sections[s].GetBtn().OnPointerClick(null);
                Assert.Equal(expected[s], HighlightedRow);
                Engine.Send(dropdown.gameObject, "Disable");
            }
        } finally { Application.platform = platform; }
    }

    // Keys: down (rotate down) moves to the next section, Enter opens its dropdown, down and Enter pick the next row. With no language
    // chosen yet (-1) the page shows English and the language list opens on its first row.
    [Fact]
    public void KeysOpenADropdownAndPickARow() {
        OpenSettings();
        Assert.Equal("ENGLISH", sections[0].GetActionText().text);
        Engine.Step(10);
        InputTest.Tap(Keyboard.current, "enter");
        Engine.Step(2);
        Assert.Equal(0, HighlightedRow);
        Assert.Equal(-1, GameSettingData.instance.langaugageSelected);
        InputTest.Tap(Keyboard.current, "backspace");
        Engine.Step(10);
        Engine.Send(dropdown.gameObject, "Disable");

        foreach (var key in new[] { "p", "p", "p", "p", "enter", "p", "enter" }) {
            Hold(key, 0.05f);
            Engine.Step(10);
        }
        Assert.Equal(0, GameSettingData.instance.vibrations);
        Assert.Equal("OFF", sections[4].GetActionText().text);
        Assert.Contains("\"vibrations\": 0", ReadData("SettingsData.json"));
    }

    // After the bottom-up resolution list, the hints list is laid out top-down again and scrolls to its row at the top.
    [Fact]
    public void TheHintsListAfterTheResolutionListRunsTopDown() {
        OpenSettings();
        Pick(2, 0);
        sections[5].GetBtn().OnPointerClick(null);
        Engine.Run(0.5f);
        Assert.False(((UnityEngine.UI.VerticalLayoutGroup)Engine.Get(dropdown, "verticalLayout")).reverseArrangement);
        Assert.Equal(1f, ((UnityEngine.UI.ScrollRect)Engine.Get(dropdown, "scrollRect")).verticalNormalizedPosition);
    }

    // Once the page's scene is gone, a language change on the next scene's settings page no longer rewrites it.
    [Fact]
    public void ALanguageChangeAfterThePageIsGoneLeavesIt() {
        MenuScene.Load();
        var menuText = MenuScene.Current.Buttons[3].GetActionText();
        var hintText = (TMPro.TextMeshProUGUI)Engine.Get(MenuScene.Current.HintLine, "m_selectText");
        OpenSettings();
        var (menuLabel, hintLabel) = (menuText.text, hintText.text);
        var gone = sections[0].GetActionText();
        UnityEngine.SceneManagement.SceneManager.LoadScene(2);
        Engine.Step();
        OpenSettings();
        Pick(0, 1);
        Assert.Equal("DEUTSCH", sections[0].GetActionText().text);
        Assert.Equal("ENGLISH", gone.text);
        Assert.Equal(menuLabel, menuText.text);    // the main menu and its hint line are gone too
        Assert.Equal(hintLabel, hintText.text);
    }
}
