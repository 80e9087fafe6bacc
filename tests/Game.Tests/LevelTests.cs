using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using EV = EventTracker.GameEvent.EVENT_TYPE;

public class LevelTests : GameTest {
    static LevelScene.Level Load(bool p2 = false, List<Mission.Objective> objectives = null, int[] timers = null, System.Action<GameObject, int> stage = null, int[] boxes = null) {
        GameSaveData.Init();
        GameSettingData.Init();
        GameSettings.Init();
        var slot = GameSaveData.ReturnCurrentSaveSlot();
        slot.p1SelectedSkinID = 3;
        slot.p2SelectedSkinID = 5;
        return LevelScene.Load(new LevelScene.Options { P2Joined = p2, Objectives = objectives, Timers = timers, Stage = stage, Boxes = boxes ?? new[] { 3, 3, 3 } });
    }

    // What a box delivered to the stage's truck does (ManufacturingPart): count it and refresh the progress bar.
    static void Ship(LevelScene.Level l, int boxes) {
        for (int i = 0; i < boxes; i++) {
            GameManager.ReturnCurrentLevelStage().boxesShipped++;
            LevelProgressBar.instance.Refresh(l.Conveyors[GameManager.ReturnCurrentStageIndex()].transform);
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LevelStartsWithSavedSkinsAndStagesFollowObjectivesDialogAndDoor(bool p2) {
        var l = Load(p2, new List<Mission.Objective> {
            LevelScene.Objective(true, EV.FINISH_SPEAKING),
            LevelScene.Objective(false, EV.STAGE_CLEARED),
            LevelScene.Objective(false, EV.GO_TO_NEXT_STAGE),
            LevelScene.Objective(false, EV.STAGE_CLEARED) });

        var players = l.Players;
        Assert.Equal(p2 ? new[] { "Player_Skin3(Clone)", "Player_Skin5(Clone)" } : new[] { "Player_Skin3(Clone)" }, players.Select(p => p.name));
        for (int i = 0; i < players.Length; i++) {
            Assert.Equal(l.Stages[0].ReturnSpawnPoint(i), players[i].transform.position);
            Assert.Equal((Player.PLAYER_INDEX)i, players[i].playerIndex);
        }
        Assert.Equal(players.Length, ((List<Transform>)Engine.Get(l.Camera, "m_targets")).Count);
        Assert.Same(l.Stages[0].ReturnBounds(), Engine.Get(l.Camera, "m_bounds"));

        // The first objective's lines, one per click, then the dialog closes and the next objective runs.
        Engine.Run(1);
        var dialog = Object.FindObjectOfType<Dialog>();
        Assert.Equal("Pick up the boxes from the conveyor.", dialog.m_dialogText.text);
        Assert.Equal(0f, l.Stages[0].timeSpent);
        Assert.Equal(0f, l.Timer.GetCurrentTimer());
        foreach (var line in new[] { "Carry each box to the truck.", "Fill the truck before time runs out!", "" }) {
            InputTest.Tap(Keyboard.current, "space");
            Engine.Run(0.6f);
            Assert.Equal(line, dialog.m_dialogText.text);
        }
        Engine.Run(1);
        Assert.False(Dialog.isDialogEnabled);
        Assert.Equal(1, l.Mission.GetCurrentObjectiveIndex());

        Ship(l, 3);
        Assert.Equal(2, l.Mission.GetCurrentObjectiveIndex());
        Assert.Equal(3, l.Stages[0].starsEarned);

        // The players walk to the leaving points; the door opens and they go through to stage 2.
        Engine.Run(2);
        var leave = ((List<LevelStage.LeavingTarget>)Engine.Get(l.Stages[0], "leavingTargets"));
        Assert.Equal(players.Length, leave.Count);
        for (int i = 0; i < players.Length; i++) players[i].transform.position = leave[i].m_stageLeavePoint.position;
        Assert.True(Engine.RunUntil(() => GameManager.ReturnCurrentStageIndex() == 1, 5));
        Assert.Same(l.Stages[1].ReturnBounds(), Engine.Get(l.Camera, "m_bounds"));
        Assert.True(Engine.RunUntil(() => l.Stages[1].GetIsStageStarted(), 5));
        Assert.Equal(3, l.Mission.GetCurrentObjectiveIndex());
        Assert.True(GameManager.enablePlayerInput);
        for (int i = 0; i < players.Length; i++) Assert.True(Vector3.Distance(leave[i].m_nextStageEnterPoint.position, players[i].transform.position) <= 0.1f);
    }

    // The level scene loaded again after a restart (transition, loading screen, then the level).
    static bool Reloaded(LevelScene.Level l) {
        var old = l.Manager;
        var ok = Engine.RunUntil(() => l.Manager != old && UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == 4, 10);
        Assert.True(ok, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + string.Join("\n", Engine.Log));
        return ok;
    }

    [Fact]
    public void ObjectiveTiedToAnObjectWaitsForThatObject() {
        var l = Load(objectives: null, stage: null);
        l.Mission.m_objectives = new List<Mission.Objective> {
            LevelScene.Objective(false, new[] { new EventTracker.GameEvent(EV.START_CONVEYOR, l.Conveyors[0].gameObject) }),
            LevelScene.Objective(false, EV.STAGE_CLEARED) };
        Engine.Step(1);
        EventTracker.CallEvent(new EventTracker.GameEvent(EV.START_CONVEYOR, l.Conveyors[1].gameObject));
        Assert.Equal(0, l.Mission.GetCurrentObjectiveIndex());
        l.Conveyors[0].SetConveyorRunning(true);
        Assert.Equal(1, l.Mission.GetCurrentObjectiveIndex());
    }

    [Fact]
    public void RestartFromCheckpointResumesTheSavedStage() {
        var l = Load(objectives: new List<Mission.Objective> {
            LevelScene.Objective(false, EV.STAGE_CLEARED), LevelScene.Objective(false, EV.GO_TO_NEXT_STAGE), LevelScene.Objective(false, EV.STAGE_CLEARED) },
            stage: (s, i) => s.GetComponent<LevelStage>().Set("stageStartingObjective", i));
        Engine.Run(2);
        Ship(l, 2);
        l.Stages[0].boxesDestroyed = 1;
        Ship(l, 0);
        LevelProgressBar.instance.Refresh(null);
        int saved = (int)l.Timer.GetCurrentTimer();
        Engine.Run(1);

        GameManager.restartFromCheckpoint = true;
        l.Manager.ReturnToLevelSelection(true);
        Assert.True(Reloaded(l));
        Engine.Step(1);
        Assert.Equal(1, GameManager.ReturnCurrentStageIndex());
        Assert.True(l.Stages[1].GetIsStageStarted());
        Assert.Equal(l.Stages[1].ReturnSpawnPoint(0), l.Players[0].transform.position);
        Assert.Same(l.Stages[1].ReturnBounds(), Engine.Get(l.Camera, "m_bounds"));
        Assert.Equal(2, l.Stages[0].boxesShipped);
        Assert.Equal(2, l.Stages[0].starsEarned);
        Assert.Equal(2, l.Mission.GetCurrentObjectiveIndex());
        Assert.InRange(l.Timer.GetCurrentTimer(), saved, saved + 0.1f);
    }

    [Fact]
    public void AllBoxesDestroyedFailsTheStageAndRestartsIt() {
        var l = Load();
        Engine.Run(1);
        l.Stages[0].boxesDestroyed = 3;
        LevelProgressBar.instance.Refresh(null);
        Assert.True(Dialog.isDialogEnabled);
        Engine.Run(1);
        var dialog = Object.FindObjectOfType<Dialog>();
        Assert.Contains(dialog.m_dialogText.text, new[] { "All the boxes were destroyed!", "Nothing left to ship!" });
        InputTest.Tap(Keyboard.current, "space");
        Engine.Run(0.6f);
        Assert.Equal("Back to the last checkpoint!", dialog.m_dialogText.text);
        Assert.Equal(0, FMODTest.OneShots.Count(s => s.Path.EndsWith("stageComplete")));
        InputTest.Tap(Keyboard.current, "space");
        Assert.True(Reloaded(l));
        Assert.Equal(0, GameManager.ReturnCurrentStageIndex());
        Assert.Equal(0, l.Stages[0].boxesDestroyed);
    }

    [Fact]
    public void TruckDeliveryCompletesItsStageOnce() {
        var l = Load(stage: (s, i) => s.GetComponentInChildren<Truck>().Set("truckType", Truck.TRUCK_TYPE.FIELD_ENTER).Set("isFieldActive", true));
        Engine.Run(1);
        var truck = l.Stages[0].GetComponentInChildren<Truck>();
        for (int i = 0; i < 3; i++) truck.AddBox(null);
        truck.SetCompleted();
        Engine.Run(2);
        Assert.Equal(1, FMODTest.OneShots.Count(s => s.Path.EndsWith("stageComplete")));
        Assert.Equal(3, l.Stages[0].starsEarned);
        GameManager.restartFromCheckpoint = true;
        l.Manager.ReturnToLevelSelection(true);
        Assert.True(Reloaded(l));
        Assert.Equal(3, l.Stages[0].boxesShipped);
        Assert.Equal(3, l.Stages[0].starsEarned);
    }

    [Fact]
    public void TimerGoesGreenYellowRedAndRunningOutShowsTheResults() {
        var l = Load(timers: new[] { 2, 2, 2 });
        Color32 Clock() => l.Timer.ReturnTimerColor();
        Engine.Run(1.2f);
        Assert.Equal(l.Timer.Green, Clock());
        Assert.Equal("00:02", ((TMPro.TextMeshProUGUI)Engine.Get(l.Timer, "m_targetTime")).text);
        Assert.Equal(1f, FMODTest.GlobalParameters["1 Minute Left"]);
        Engine.Run(2);
        Assert.Equal(l.Timer.Yellow, Clock());
        Assert.Equal("00:03", ((TMPro.TextMeshProUGUI)Engine.Get(l.Timer, "m_currentTime")).text);
        Engine.Run(2);
        Assert.Equal(l.Timer.Red, Clock());
        Assert.Equal(2, l.Timer.GetTimerIndex());

        Assert.True(Engine.RunUntil(() => l.Manager.levelState == GameManager.LEVEL_STATE.OUT_OF_TIME, 2));
        var outOfTime = (TMPro.TextMeshProUGUI)Engine.Get(l.Canvas, "m_outOfTimeText");
        Assert.True(outOfTime.gameObject.activeSelf);
        Assert.Contains(outOfTime.text, new[] { "OUT OF TIME!", "TIME'S UP!" });
        Assert.False(GameManager.enablePlayerInput);
        Assert.True(Engine.RunUntil(() => l.Win.isWinActive, 5));
        Assert.False(outOfTime.gameObject.activeSelf);
        Assert.True(Engine.RunUntil(() => Time.timeScale == 1f, 3));
    }

    [Fact]
    public void LastMinuteIsSignalledUnderTheNameTheLevelResets() {
        FMODTest.GlobalParameters["1 Minute Left"] = 1;
        var l = Load(timers: new[] { 30, 20, 20 });
        Assert.Equal(0f, FMODTest.GlobalParameters["1 Minute Left"]);
        Assert.False(FMODTest.GlobalParameters.ContainsKey("One Minute Left"));
        Engine.Run(9.5f);
        Assert.Equal(0f, FMODTest.GlobalParameters["1 Minute Left"]);
        Engine.Run(1);
        Assert.Equal(1f, FMODTest.GlobalParameters["1 Minute Left"]);
    }

    [Fact]
    public void StarsAreEarnedAtTheBoxThresholds() {
        var l = Load(boxes: new[] { 10, 3, 3 });
        Engine.Run(1);
        var texts = (TMPro.TextMeshProUGUI[])Engine.Get(l.Bar, "m_requirementText");
        Assert.Equal(new[] { "4", "7", "10" }, texts.Select(t => t.text));
        Ship(l, 3);
        Assert.Equal(0, l.Stages[0].starsEarned);
        Ship(l, 1);
        Assert.Equal(1, l.Stages[0].starsEarned);
        var star = Object.FindObjectOfType<Star>();
        Assert.NotNull(star);
        var slot = l.Bar.GetStagePropertyByStageIndex(0).m_starsImagesInStageProperty[0];
        Assert.NotSame(Engine.Get(l.Bar, "m_starActive"), slot.sprite);
        Engine.Run(3.5f);
        Assert.Same(Engine.Get(l.Bar, "m_starActive"), slot.sprite);
        Assert.True(star == null);
        Ship(l, 3);
        Assert.Equal(2, l.Stages[0].starsEarned);
        Ship(l, 2);
        Assert.True(l.Stages[0].GetIsStageStarted());
        Ship(l, 1);
        Assert.Equal(3, l.Stages[0].starsEarned);
        Assert.False(l.Stages[0].GetIsStageStarted());
    }
}
