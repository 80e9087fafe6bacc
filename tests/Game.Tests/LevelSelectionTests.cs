/*
 * Drives the level selection screen through keyboard input and checks what it shows and which
 * scene it loads. Progress entries are recorded before the list opens, and private fields are read
 * by name through Engine.Get to check texts, colours, locks and the current selection. The tests
 * cover locks and stars, co-op, a locked level, page flips, the back action and the stage picker.
 * Loads are checked by running the engine until the Loading scene appears and then reading the
 * active build index. Animation events that the asserts depend on are sent explicitly with
 * Engine.Send.
 */
using System.Linq;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static LevelObject.LEVEL_TYPE;

// J7 level selection, from LevelSelectionManager.Start (scene 2) to the level or cinematic loaded.
public class LevelSelectionTests : GameTest {
    /// <summary>
    /// xUnit builds a new instance for each test, so the scene is booted and registered before
    /// every test.
    /// </summary>
    public LevelSelectionTests() => LevelSelectionScene.BootAndRegister();

    static LevelSelectionManager Open() => LevelSelectionScene.Open();
    static LevelListItem[] Items(LevelSelectionManager m) => (LevelListItem[])Engine.Get(m, "m_levelsList");
    static string Text(object o, string field) => ((TMP_Text)Engine.Get(o, field)).text;
    /// <summary>
    /// A field may hold either a Component or a GameObject, and both are reduced to a GameObject.
    /// </summary>
    static GameObject Part(object o, string field) => Engine.Get(o, field) is Component c ? c.gameObject : (GameObject)Engine.Get(o, field);
    /// <summary>
    /// Five levels fit on a page, so the selection flattens to page * 5 + index; page 1 with index
    /// 0 gives 5.
    /// </summary>
    static int Selected(LevelSelectionManager m) => (int)Engine.Get(m, "currentPage") * 5 + (int)Engine.Get(m, "currentSelectionIndex");
    static void Tap(string key) { InputTest.Tap(Keyboard.current, key); Engine.Step(); }
    /// <summary>
    /// Pressing and releasing across two steps lets a control that acts on press or on release see
    /// both edges.
    /// </summary>
    static void Hold(string key) { InputTest.Press(Keyboard.current, key); Engine.Step(); InputTest.Release(Keyboard.current, key); Engine.Step(); }

    [Fact]
    public void SinglePlayerListShowsLocksStarsAndBestTimesAndLoadsAnUnplayedLevel() {
        Progress.Complete(SINGLEPLAYER, 1, stars: 3, stageTime: 40, coffee: true); // 9 stars, best time 02:00 = green limit
        Progress.Complete(SINGLEPLAYER, 2, stars: 1, stageTime: 60);               // 3 stars, best time 03:00 = yellow band
        var m = Open();
        var items = Items(m);

        // 30 levels at five per page give the "1/6" page index, and the star total 12 is 9 + 3.
        Assert.Equal(30, items.Length);
        Assert.Equal("SINGLE PLAYER", Text(m, "m_levelSelectionType"));
        Assert.False(Part(m, "p2Cont").activeSelf);
        Assert.Equal("1/6", Text(m, "m_pagesIndexText"));
        Assert.Equal("12", Text(m, "m_allStarsText"));

        Assert.Equal("02:00", Text(items[0], "m_timeText"));
        // Level 1's best time sits at the green limit and takes background 0, while level 2 falls
        // in the yellow band and takes text colour 1.
        Assert.Equal(LevelSelectionScene.TimerBackgrounds[0], (Color32)((Image)Engine.Get(items[0], "m_fill")).color);
        Assert.Equal(LevelSelectionScene.TimerColors[1], (Color32)((TMP_Text)Engine.Get(items[1], "m_timeText")).color);
        Assert.True(Part(items[0], "m_coffeeDrinkIcon").activeSelf);
        Assert.All((Image[])Engine.Get(items[0], "m_stage3Stars"), s => Assert.Equal("starActive", s.sprite.name));
        Assert.Equal(new[] { "starActive", "starInactive", "starInactive" }, ((Image[])Engine.Get(items[1], "m_stage1Stars")).Select(s => s.sprite.name));

        Assert.False(items[2].isLocked);                                             // 10 stars needed, 12 collected
        Assert.True(items[3].isLocked);                                              // 15 needed
        Assert.True(Part(items[3], "m_lockedCont").activeSelf);
        Assert.Equal("15", Text(items[3], "m_unlockCountText"));
        Assert.True(items[5].isLocked);                                              // level 6: chapter 1 (WAREHOUSE) not completed
        Assert.True(Part(items[5], "m_chapterLockCont").activeSelf);
        Assert.Equal("REACH CHAPTER WAREHOUSE TO UNLOCK! ", Text(items[5], "unlockChapterText"));

        Assert.Equal(2, Selected(m));                                                // first level not yet played
        // Opening the list pushes progress-based stats to Steam, including the star total of 12.
        Assert.Equal(12, SteamTest.IntStats["STAT_CAN_I_GET_A_RAISE"]);
        Assert.Equal(1, SteamTest.IntStats["STAT_NEED_FOR_GREEN"]);
        Assert.Equal(1, SteamTest.IntStats["STAT_COFFEE_ADDICT"]);

        Tap("enter");
        Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Loading", 2);
        // Confirming goes through the Loading scene with 6 queued as the scene to follow; 2.2 s
        // later build 6 is active.
        Assert.Equal(6, CinematicsTransitionControl.sceneToLoadAfterCinematicFinish);
        Engine.Run(2.2f);
        Assert.Equal(6, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void CoopListWithSecondPlayerLoadsLevelOneThroughItsCinematic() {
        // The static flag is set before Open, so the list opens in co-op mode with the second
        // player's panel filled.
        GameSettings.isP2Joined = true;
        var m = Open();

        Assert.Equal("CO-OP", Text(m, "m_levelSelectionType"));
        Assert.Equal(34, ((LevelObject[])Engine.Get(m, "m_levels"))[0].BuildIndex());
        Assert.Equal("SkinSelection1(Clone)", Part(m, "p2Cont").transform.GetChild(0).name);
        Assert.Equal(0, Selected(m));

        Tap("space");
        Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Loading", 2);
        // Level 34 is queued, but after 2.2 s build 64 is active, because the cinematic plays
        // first.
        Assert.Equal(34, CinematicsTransitionControl.sceneToLoadAfterCinematicFinish);
        Engine.Run(2.2f);
        Assert.Equal(64, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void ListOpensOnTheLastPlayableLevelAndALockedLevelDoesNotLoad() {
        Progress.Complete(SINGLEPLAYER, 1, stars: 1); // 3 stars: level 2 needs 5
        var m = Open();
        // Level 2 needs 5 stars and only 3 are collected, so the list opens on level 1.
        Assert.Equal(0, Selected(m));

        Hold("p"); // down the list
        Assert.Equal(1, Selected(m));
        Assert.Equal("5", Text(Engine.Get(m, "m_currentSelected"), "starsCountToUnlockText"));
        // Confirming a locked level keeps the selection scene active and player input enabled.
        Tap("enter");
        Engine.Run(1);
        Assert.Equal(LevelSelectionScene.Index, SceneManager.GetActiveScene().buildIndex);
        Assert.True(m.enablePlayerInput);
    }

    [Fact]
    public void PagesFlipWithinTheListAndBackReturnsToCharacterSelection() {
        var m = Open();
        var paper = Part(m, "m_foldablePaperAnim");
        Hold("rightArrow");
        // These events refresh the page and restore interactability, so the page index and the
        // selected panel are updated before the asserts.
        Engine.Send(paper, "RefreshPage"); // the paper's fold animation events
        Engine.Send(paper, "SetInteractable");
        Assert.Equal("2/6", Text(m, "m_pagesIndexText"));
        // The page flip moves the selection to the first level of page 2, index 5.
        Assert.Equal(5, Selected(m));
        var panel = Engine.Get(m, "m_currentSelected");
        Assert.Equal("REACH CHAPTER <color=#60B2FF>WAREHOUSE</color> TO UNLOCK! ", Text(panel, "chapterLockText"));
        Assert.False(Part(panel, "countLockCont").activeSelf);

        Hold("leftArrow");
        Engine.Send(paper, "RefreshPage");
        Engine.Send(paper, "SetInteractable");
        // Counting "playerThrow" one-shots before and after shows that a flip refused on the first
        // page plays no sound.
        int flips = FMODUnity.FMODTest.OneShots.Count(o => o.Path.EndsWith("playerThrow"));
        Hold("leftArrow"); // already on the first page
        Assert.Equal("1/6", Text(m, "m_pagesIndexText"));
        Assert.True(m.enablePlayerInput);
        Assert.Equal(flips, FMODUnity.FMODTest.OneShots.Count(o => o.Path.EndsWith("playerThrow")));

        Tap("backspace");
        // Back returns to scene 1 and asks the main menu to open on character selection.
        Engine.Run(1);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.Equal(MainMenuUIController.MENU_TYPE.CHARACTER_SELECTION, MainMenuUIController.currentScreenAtStart);
    }

    [Fact]
    public void PlayedLevelOpensTheStagePickerAndAStageLoadsAlone() {
        Progress.CompleteRange(SINGLEPLAYER, 1, 2);
        var m = Open();
        Hold("o"); // up to level 2
        var panel = Engine.Get(m, "m_currentSelected");
        // The best-time text is only filled once this refresh event has been delivered to the
        // panel's animator.
        Engine.Send(Part(panel, "m_animator"), "RefreshInfo"); // the panel's refresh animation event
        Assert.Equal("01:30", Text(panel, "m_bestTimeTimerText"));
        Assert.Equal(LevelSelectionScene.TimerColors[0], (Color32)((TMP_Text)Engine.Get(panel, "m_bestTimeTimerText")).color);
        // A played level opens the stage picker instead of loading.
        Tap("enter");
        var picker = (StageSelectionUI)Engine.Get(m, "stageSelectionUI");
        Assert.True(picker.gameObject.activeSelf);
        var stage2 = ((StageSelectionButton[])Engine.Get(picker, "stageSelectionButtons"))[1];
        Assert.Equal("STAGE 2", Text(stage2, "stageText"));
        // The goals are cumulative, so the third one sums all three stages: 480 s, shown as 08:00.
        Assert.Equal("08:00", ((TMP_Text[])Engine.Get(picker, "timerGoals"))[2].text); // 130 + 160 + 190 s

        Engine.Run(0.6f);
        Hold("downArrow");
        // Down then right moves to the second stage button, so the specific stage index is 1.
        Hold("rightArrow");
        Tap("enter");
        Assert.True(GameManager.specificStage);
        Assert.Equal(1, GameManager.specificStageIndex);
        Engine.Run(3);
        // Three seconds later the level's build 5 is active, loaded for that stage alone.
        Assert.Equal(5, SceneManager.GetActiveScene().buildIndex);
    }
}
