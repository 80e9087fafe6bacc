/*
 * Checks the game's data files through its own loaders. Every language must hold the phrase arrays
 * the code indexes, with no blank lines, plus objective text for the first level. Both level lists
 * must be complete, sorted, distinct from each other and free of the menu and credits scenes.
 * Skins 0 and 1 must be unlocked, skin 2 locked, and unknown ids must give null.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using L = GameLanguage.LANGAUGE_ARRAY;

// The data files in src/Resources, read through the loaders the game uses.
public class DataTests : GameTest {
    // The highest index the code reads in each phrase array, plus one.
    static readonly (L array, int length)[] Needed = {
        (L.ROTATION_BUTTONS, 3), (L.DIALOG_SKIP_TEXT, 2), (L.NOT_CORRECT, 1), (L.OUT_OF_TIME, 1), (L.STAMP_TEXT_GREEN, 1),
        (L.STAMP_TEXT_YELLOW, 1), (L.STAMP_TEXT_RED, 1), (L.PAUSE_SCREEN, 9), (L.YES_NO, 2), (L.LEVEL_SELECTION, 18),
        (L.MAIN_MENU, 8), (L.SLOT_SELECTION, 10), (L.LEVELS_TYPE, 2), (L.CHARACTER_SELECTION, 5), (L.LEVEL_COMPLETE, 3),
        (L.CONTROL_MAPPING, 20), (L.STAGE_FAILED, 4), (L.ON_OFF, 2), (L.SKIN_UNLOCK, 3), (L.CHAPTERS, GameSaveData.CHAPTER_COUNT),
        (L.SETTINGS, 10), (L.GRAPHICS_MODE, 3), (L.SCREEN_MODE, 3), (L.LOADING, 1), (L.PRESS_ANY_KEY, 1), (L.MESSAGE, 1),
        (L.LANGUAGE, 1), (L.SECONDARY_CONTROLLER_PROMPT, 2),
    };

    /// <summary>
    /// Builds one theory case for each value of LANGUAGE_SHORTENED, so every language added to the
    /// enum is covered.
    /// </summary>
    public static TheoryData<GameSettings.LANGUAGE_SHORTENED> Languages() {
        var d = new TheoryData<GameSettings.LANGUAGE_SHORTENED>();
        foreach (GameSettings.LANGUAGE_SHORTENED l in Enum.GetValues(typeof(GameSettings.LANGUAGE_SHORTENED))) d.Add(l);
        return d;
    }

    [Theory, MemberData(nameof(Languages))]
    public void EachLanguageHasEveryPhraseTheCodeReads(GameSettings.LANGUAGE_SHORTENED lang) {
        // The base settings are built first, and the language is chosen in that data before
        // GameSettings.Init reads it.
        GameSettingData.InitBaseStats();
        GameSettingData.instance.langaugageSelected = (int)lang;
        GameSettings.Init();
        Assert.Equal((int)lang, GameSettings.GetLanguageSelected());
        // Every array in Needed must be at least as long as its listed length, and none of its
        // lines may be empty or whitespace.
        foreach (var (array, length) in Needed) {
            string[] texts = GameLanguage.ReturnTextArray(array);
            Assert.True(texts != null && texts.Length >= length, $"{lang} {array}: {texts?.Length} < {length}");
            Assert.All(texts, t => Assert.False(string.IsNullOrWhiteSpace(t), $"{lang} {array} has an empty line"));
        }
        // The graphics mode array is checked for an exact length, one label for each Unity quality
        // level.
        Assert.Equal(QualitySettings.names.Length, GameLanguage.ReturnTextArray(L.GRAPHICS_MODE).Length);
        var levels = Resources.LoadAll<LevelObject>("LevelObjects/Singleplayer/").Concat(Resources.LoadAll<LevelObject>("LevelObjects/Coop/"));
        // The lowest build index across the single-player and coop level assets is used as the
        // first level, and that level must have objective text.
        GameManager.level = levels.Min(l => l.BuildIndex());
        Assert.True(GameLanguage.HasObjectiveText(GameManager.level));
    }

    [Fact]
    public void LevelsLoadSortedThirtyPerMode() {
        // A new LevelsDataManager fills the static level arrays that are then checked for both
        // modes.
        new LevelsDataManager().Init();
        foreach (var levels in new[] { LevelsDataManager.m_spLevels, LevelsDataManager.m_coopLevels }) {
            // Each mode must hold exactly CHAPTER_COUNT times LEVELS_PER_CHAPTER levels.
            Assert.Equal(GameSaveData.CHAPTER_COUNT * GameSaveData.LEVELS_PER_CHAPTER, levels.Length);
            // The list must already be in level-index order. The check compares the sorted build
            // indices with the loaded ones.
            Assert.Equal(levels.OrderBy(l => l.LevelIndex()).Select(l => l.BuildIndex()), levels.Select(l => l.BuildIndex()));
            // No level may use build index 0, 1, 2 or 73. The other tests return to 1 and 2 from
            // the credits and load the credits at 73.
            Assert.DoesNotContain(levels, l => new[] { 0, 1, 2, 73 }.Contains(l.BuildIndex()));
        }
        // No build index may appear in both the single-player and coop lists.
        Assert.Empty(LevelsDataManager.m_spLevels.Select(l => l.BuildIndex()).Intersect(LevelsDataManager.m_coopLevels.Select(l => l.BuildIndex())));
    }

    [Fact]
    public void DefaultSkinIsUnlockedAndUnknownIdGivesNull() {
        Assert.False(Skin.GetSkinByIndex(0).isLockedFromStart);
        Assert.False(Skin.GetSkinByIndex(1).isLockedFromStart);
        // Skins 0 and 1 are unlocked from the start and skin 2 is locked. An id with no skin, such
        // as 99, gives null.
        Assert.True(Skin.GetSkinByIndex(2).isLockedFromStart);
        Assert.Null(Skin.GetSkinByIndex(99));
    }
}
