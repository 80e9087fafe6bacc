using System.Linq;
using Unity.Services.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class AnalyticsTests : GameTest {
    [Fact]
    public void ServicesInitialiseBeforeTheFirstScene() {
        ServicesInitializationState stateAtFirstScene = ServicesInitializationState.Uninitialized;
        SceneManager.Register(0, "Intro", () => stateAtFirstScene = ServicesTest.State);
        Engine.Boot(typeof(OnGameLoad).Assembly);
        Assert.Equal(ServicesInitializationState.Initialized, stateAtFirstScene);
        Assert.Equal("production", ServicesTest.EnvironmentName);
    }

    [Fact]
    public void LevelCompletedCarriesItsTimerGoalOnlyWhenATimerExists() {
        // WinScreenUI.SetData's arguments: level index, P2 joined, rounded total time, stars earned.
        CustomEventSample.SendLevelCompletionData(_levelIndex: 4, _isCoop: false, _time: 96, _starsCount: 7);
        var timer = new GameObject("Timer").AddComponent<TimerUI>().Set("levelTimers", new[] { 90, 30, 30 });
        CustomEventSample.SendLevelCompletionData(_levelIndex: 4, _isCoop: true, _time: 96, _starsCount: 7);

        Assert.Equal(new[] { "LEVEL_COMPLETED", "LEVEL_COMPLETED" }, ServicesTest.Events.Select(e => e.Name));
        var solo = ServicesTest.Events[0].Parameters;
        Assert.False(solo.ContainsKey("TIMER_GOAL"));
        Assert.Equal(4, solo["LEVEL_INDEX"]);
        Assert.Equal(false, solo["IS_COOP"]);
        Assert.Equal(96f, solo["LEVEL_COMPLETION_TIME"]);
        Assert.Equal(7, solo["STARS_COUNT"]);
        Assert.Equal("YELLOW", ServicesTest.Events[1].Parameters["TIMER_GOAL"]);
        Assert.Equal(true, ServicesTest.Events[1].Parameters["IS_COOP"]);
    }

    [Fact]
    public void EachChapterCompletedUnderItsOwnEvent() {
        GameSaveData.Init();
        GameSettingData.Init();
        GameSettings.Init();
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
