/*
 * Checks the analytics calls against the ServicesTest fake. Services must be initialised, in the
 * production environment, by the time the first scene is built. A level sends LevelStarted when it
 * loads and LEVEL_COMPLETED from the win screen. CustomEventSample also sends level and chapter
 * completion events when called directly.
 */
using System.Linq;
using Unity.Services.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class AnalyticsTests : GameTest {
    [Fact]
    public void ServicesInitialiseBeforeTheFirstScene() {
        ServicesInitializationState stateAtFirstScene = ServicesInitializationState.Uninitialized;
        // The Intro scene records the services state when it is built, so the check sees the state
        // at that moment rather than after boot.
        SceneManager.Register(0, "Intro", () => stateAtFirstScene = ServicesTest.State);
        Engine.Boot(typeof(OnGameLoad).Assembly);
        Assert.Equal(ServicesInitializationState.Initialized, stateAtFirstScene);
        Assert.Equal("production", ServicesTest.EnvironmentName);
    }

    [Fact]
    public void LevelStartedAndCompletedEventsCarryTheLevelsResults() {
        var l = AchievementTests.Level(timers: new[] { 120, 30, 30 });
        Engine.Step();
        var started = Assert.Single(ServicesTest.Events);
        Assert.Equal("LevelStarted", started.Name);
        // The level that AchievementTests.Level loads reports build index 4.
        Assert.Equal(4, started.Parameters["LevelBuildIndex"]);

        // Stage times of 40, 45 and 50 add up to 135 s; stars of 3, 2 and 1 add up to 6.
        for (int i = 0; i < 3; i++) {
            l.Stages[i].timeSpent = 40 + i * 5;             // 40 + 45 + 50 = 135 s: yellow
            l.Stages[i].starsEarned = 3 - i;
        }
        l.Win.Init();
        var done = ServicesTest.Events.Last();
        Assert.Equal("LEVEL_COMPLETED", done.Name);
        Assert.Equal(l.LevelObject.LevelIndex(), done.Parameters["LEVEL_INDEX"]);
        Assert.Equal(false, done.Parameters["IS_COOP"]);
        // The completion time is the float sum of the stages' timeSpent.
        Assert.Equal(135f, done.Parameters["LEVEL_COMPLETION_TIME"]);
        Assert.Equal(6, done.Parameters["STARS_COUNT"]);
        Assert.Equal("YELLOW", done.Parameters["TIMER_GOAL"]);
    }

    [Fact]
    public void LevelCompletedWithoutATimerHasNoTimerGoal() {
        // No timer is passed, and the event must then leave out the TIMER_GOAL key altogether.
        CustomEventSample.SendLevelCompletionData(_levelIndex: 4, _isCoop: true, _time: 96, _starsCount: 7);
        var e = Assert.Single(ServicesTest.Events);
        Assert.False(e.Parameters.ContainsKey("TIMER_GOAL"));
        Assert.Equal(true, e.Parameters["IS_COOP"]);
    }

    [Fact]
    public void EachChapterCompletedUnderItsOwnEvent() {
        GameSaveData.Init();
        GameSettingData.Init();
        GameSettings.Init();
        // Six empty chapter slots. SetChapterNames gives each one its name, and the events take
        // their names in this index order. Only the last chapter is sent as co-op.
        var chapters = ScriptableObject.CreateInstance<ChapterObject>().Set("chapter", new ChapterObject.ChapterData[6]);
        chapters.SetChapterNames();                     // as ChaptersLock.CheckForChapterUnlock does
        for (int i = 0; i < 6; i++)
            CustomEventSample.SendChapterCompletionData(chapters.GetChapterByIndex(i), i == 5);

        Assert.Equal(new[] { "WarehouseCompleted", "MachineryCompleted", "RooftopsCompleted", "CargoshipCompleted", "CargoplaneCompleted", "SpaceshipCompleted" },
            ServicesTest.Events.Select(e => e.Name));
        Assert.Equal(true, ServicesTest.Events[0].Parameters["CHAPTER_COMPLETED"]);
        Assert.Equal(false, ServicesTest.Events[0].Parameters["IS_COOP"]);
        Assert.Equal(true, ServicesTest.Events[5].Parameters["IS_COOP"]);
    }
}
