/*
 * Drives whole level scenes built by LevelScene.Load through simulated time with Engine.Run and
 * Engine.Step, and checks spawning and skins, objective order, stage changes, checkpoint restarts,
 * the clock, stars, the results screen, the pause menu and controller loss. Load sets up save and
 * settings data before each level is built. Ship, NextStage, Reloaded, Key and Paused stand in for
 * gameplay steps and repeated checks, so each test is a sequence of these calls and assertions.
 * Static flags such as GameManager.restartFromCheckpoint and GameManager.specificStage are set
 * before Load or before a reload, and they choose the path the level takes.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using EV = EventTracker.GameEvent.EVENT_TYPE;

public class LevelTests : GameTest {
    /// <summary>
    /// Save data is created only when no instance exists, so a test that seeded the slot beforehand
    /// keeps its levels, while settings are rebuilt every time. Skin IDs 3 and 5 are written to the
    /// current slot so the skins option can check which prefab each player got. Every stage needs 3
    /// boxes unless boxes is given. With skins, each player prefab is named by the skin id it is
    /// asked for, and Unity's Instantiate appends "(Clone)" to that name.
    /// </summary>
    static LevelScene.Level Load(bool p2 = false, bool skins = false, List<Mission.Objective> objectives = null, int[] timers = null, System.Action<GameObject, int> stage = null, int[] boxes = null) {
        if (GameSaveData.instance == null) GameSaveData.Init();
        GameSettingData.Init();
        GameSettings.Init();
        var slot = GameSaveData.ReturnCurrentSaveSlot();
        slot.p1SelectedSkinID = 3;
        slot.p2SelectedSkinID = 5;
        return LevelScene.Load(new LevelScene.Options { P2Joined = p2, Objectives = objectives, Timers = timers, Stage = stage, Boxes = boxes ?? new[] { 3, 3, 3 },
            PlayerPrefab = skins ? id => { var p = PlayerPrefab.Create(); p.name = "Player_Skin" + id; return p; } : null });
    }

    // What a box delivered to the stage's truck does (ManufacturingPart): count it and refresh the progress bar.
    static void Ship(LevelScene.Level l, int boxes) {
        // Counts one box at a time and refreshes after each one, so crossing a star threshold is
        // seen at the box that reaches it. For example, shipping 4 against a 10-box stage reaches
        // the first threshold only on the fourth box.
        for (int i = 0; i < boxes; i++) {
            GameManager.ReturnCurrentLevelStage().boxesShipped++;
            // The conveyor passed to Refresh is picked by the current stage index, so Conveyors
            // must hold one entry per stage.
            LevelProgressBar.instance.Refresh(l.Conveyors[GameManager.ReturnCurrentStageIndex()].transform);
        }
    }

    // The players walk to the stage's leaving points once it is finished; returns when the next stage has started.
    static void NextStage(LevelScene.Level l) {
        var stage = GameManager.ReturnCurrentLevelStage();
        // Taken before the stage ends, while the index still points at the finishing stage, so
        // this must not be called on the last stage.
        var next = GameManager.ReturnAllStages()[GameManager.ReturnCurrentStageIndex() + 1];
        Engine.Run(2);
        // The private leaving targets are read by reflection, and players are matched to them by
        // index, so there must be no more targets than players.
        var leave = (List<LevelStage.LeavingTarget>)Engine.Get(stage, "leavingTargets");
        for (int i = 0; i < leave.Count; i++) l.Players[i].transform.position = leave[i].m_stageLeavePoint.position;
        // RunUntil gives up after 6 s of game time and returns false, which fails the test.
        Assert.True(Engine.RunUntil(next.GetIsStageStarted, 6));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LevelStartsWithSavedSkinsAndStagesFollowObjectivesDialogAndDoor(bool p2) {
        // Objectives in order: finish the opening dialog, clear stage 1, move to the next stage,
        // clear stage 2. The indexes asserted below step through these four in turn.
        var l = Load(p2, true, new List<Mission.Objective> {
            LevelScene.Objective(true, EV.FINISH_SPEAKING),
            LevelScene.Objective(false, EV.STAGE_CLEARED),
            LevelScene.Objective(false, EV.GO_TO_NEXT_STAGE),
            LevelScene.Objective(false, EV.STAGE_CLEARED) });

        var players = l.Players;
        // Players appear in join order, wearing the skins saved in Load (3 for player one, 5 for
        // player two).
        Assert.Equal(p2 ? new[] { "Player_Skin3(Clone)", "Player_Skin5(Clone)" } : new[] { "Player_Skin3(Clone)" }, players.Select(p => p.name));
        for (int i = 0; i < players.Length; i++) {
            // Each player starts at stage 0's spawn point for its own index, and playerIndex
            // follows the same order.
            Assert.Equal(l.Stages[0].ReturnSpawnPoint(i), players[i].transform.position);
            Assert.Equal((Player.PLAYER_INDEX)i, players[i].playerIndex);
        }
        // The camera gets one target per player and is bounded by stage 0 from the start.
        Assert.Equal(players.Length, ((List<Transform>)Engine.Get(l.Camera, "m_targets")).Count);
        Assert.Same(l.Stages[0].ReturnBounds(), Engine.Get(l.Camera, "m_bounds"));

        // The first objective's lines, one per click, then the dialog closes and the next objective runs.
        Engine.Run(1);
        var dialog = Object.FindObjectOfType<Dialog>();
        Assert.Equal("Pick up the boxes from the conveyor.", dialog.m_dialogText.text);
        // While the dialog is open, neither the stage nor the level clock has moved.
        Assert.Equal(0f, l.Stages[0].timeSpent);
        Assert.Equal(0f, l.Timer.GetCurrentTimer());
        // Each space tap shows the next line after 0.6 s. The empty string is what the text holds
        // after the third tap, when the last line has gone.
        foreach (var line in new[] { "Carry each box to the truck.", "Fill the truck before time runs out!", "" }) {
            InputTest.Tap(Keyboard.current, "space");
            Engine.Run(0.6f);
            Assert.Equal(line, dialog.m_dialogText.text);
        }
        Engine.Run(1);
        Assert.False(Dialog.isDialogEnabled);
        // Closing the dialog completes objective 0 (FINISH_SPEAKING), so the mission moves on to
        // objective 1.
        Assert.Equal(1, l.Mission.GetCurrentObjectiveIndex());

        // Three boxes are the default stage total, so the stage clears with all 3 stars, and the
        // STAGE_CLEARED objective advances the mission to index 2.
        Ship(l, 3);
        Assert.Equal(2, l.Mission.GetCurrentObjectiveIndex());
        Assert.Equal(3, l.Stages[0].starsEarned);

        // The players walk to the leaving points; the door opens and they go through to stage 2.
        NextStage(l);
        // Reaching stage 2 completes GO_TO_NEXT_STAGE (index 3), moves the camera bounds to stage
        // 1 and gives input back to the players.
        Assert.Equal(1, GameManager.ReturnCurrentStageIndex());
        Assert.Same(l.Stages[1].ReturnBounds(), Engine.Get(l.Camera, "m_bounds"));
        Assert.Equal(3, l.Mission.GetCurrentObjectiveIndex());
        Assert.True(GameManager.enablePlayerInput);
        var leave = (List<LevelStage.LeavingTarget>)Engine.Get(l.Stages[0], "leavingTargets");
        Assert.Equal(players.Length, leave.Count);
        // Each player ends within 0.1 units of the entry point paired with its own leaving point.
        for (int i = 0; i < players.Length; i++) Assert.True(Vector3.Distance(leave[i].m_nextStageEnterPoint.position, players[i].transform.position) <= 0.1f);
    }

    [Fact]
    public void ASinglePlayerStageKeepsOneOfItsThreeLeavingPointsAndThePlayerLeavesThere() {
        // Adds a further leaving target (Leave2/Enter2) to every stage before the level starts.
        // With one player, only a single target must remain after loading, and NextStage then
        // needs that one to reach stage 2.
        var l = Load(stage: (s, i) => ((List<LevelStage.LeavingTarget>)Engine.Get(s.GetComponent<LevelStage>(), "leavingTargets")).Add(new LevelStage.LeavingTarget {
            m_stageLeavePoint = LevelScene.Child(s, "Leave2", new Vector3(8, 0, 3)).transform, m_nextStageEnterPoint = LevelScene.Child(s, "Enter2", new Vector3(14, 0, 3)).transform }));
        Assert.Single((List<LevelStage.LeavingTarget>)Engine.Get(l.Stages[0], "leavingTargets"));
        Engine.Run(1);
        Ship(l, 3);
        NextStage(l);
    }

    [Fact]
    public void TheLastObjectiveOnceDoneIsNotStartedAgain() {
        // Counts every start of the level's only objective through its onObjectiveStart event.
        int starts = 0;
        var last = LevelScene.Objective(true, EV.FINISH_SPEAKING);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(last.onObjectiveStart, () => starts++);
        var l = Load(objectives: new List<Mission.Objective> { last });
        Engine.Run(1);
        for (int i = 0; i < 3; i++) {
            InputTest.Tap(Keyboard.current, "space");
            Engine.Run(0.6f);
        }
        Engine.Run(1);
        Assert.False(Dialog.isDialogEnabled);
        // Clearing the stage after the last objective is finished must not raise onObjectiveStart
        // again, so the count stays at 1.
        Ship(l, 3);
        Assert.Equal(1, starts);
    }

    [Fact]
    public void AnObjectiveDialogAfterACustomOneClosedEarlyStepsThroughItsOwnLines() {
        // The dialog objective comes after a stage clear, so a custom two-line dialog can be
        // opened and closed early while objective 0 is still running.
        var l = Load(objectives: new List<Mission.Objective> { LevelScene.Objective(false, EV.STAGE_CLEARED), LevelScene.Objective(true, EV.FINISH_SPEAKING) });
        Engine.Run(1);
        Dialog.SetDialogUI(true, new[] { "One", "Two" });
        Engine.Run(1);
        Dialog.SetDialogUI(false);
        Engine.Run(1);
        Ship(l, 3);
        Engine.Run(1);
        var dialog = Object.FindObjectOfType<Dialog>();
        // The objective's own dialog must start from its first line and step on from there,
        // however far the custom dialog got.
        Assert.Equal("Pick up the boxes from the conveyor.", dialog.m_dialogText.text);
        InputTest.Tap(Keyboard.current, "space");
        Engine.Run(0.6f);
        Assert.Equal("Carry each box to the truck.", dialog.m_dialogText.text);
    }

    // The level scene loaded again after a restart (transition, loading screen, then the level).
    static bool Reloaded(LevelScene.Level l) {
        // The manager is captured before the wait and compared with l.Manager. The wait ends only
        // when l.Manager points at the reloaded scene's manager and scene 4, the level these tests
        // load, is active again, with 10 s allowed for the transition and loading screen.
        var old = l.Manager;
        return Engine.RunUntil(() => l.Manager != old && UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == 4, 10);
    }

    [Fact]
    public void ObjectiveTiedToAnObjectWaitsForThatObject() {
        var l = Load();
        // The objectives are replaced after Load. The first is tied to conveyor 0's START_CONVEYOR
        // event, so the same event from any other conveyor must not complete it.
        l.Mission.m_objectives = new List<Mission.Objective> {
            LevelScene.Objective(false, new[] { new EventTracker.GameEvent(EV.START_CONVEYOR, l.Conveyors[0].gameObject) }),
            LevelScene.Objective(false, EV.STAGE_CLEARED) };
        // One frame lets the mission pick up the replaced list before events are sent.
        Engine.Step(1);
        EventTracker.CallEvent(new EventTracker.GameEvent(EV.START_CONVEYOR, l.Conveyors[1].gameObject));
        Assert.Equal(0, l.Mission.GetCurrentObjectiveIndex());
        // Starting conveyor 0 raises START_CONVEYOR with its own object and moves the mission on.
        l.Conveyors[0].SetConveyorRunning(true);
        Assert.Equal(1, l.Mission.GetCurrentObjectiveIndex());
    }

    [Fact]
    public void RestartFromCheckpointResumesTheSavedStage() {
        // Each stage's private stageStartingObjective is set to its own index, so a stage resumed
        // from a checkpoint knows its objective position.
        var l = Load(objectives: new List<Mission.Objective> {
            LevelScene.Objective(false, EV.STAGE_CLEARED), LevelScene.Objective(false, EV.GO_TO_NEXT_STAGE), LevelScene.Objective(false, EV.STAGE_CLEARED) },
            stage: (s, i) => s.GetComponent<LevelStage>().Set("stageStartingObjective", i));
        Engine.Run(2);
        // Two boxes shipped plus one destroyed account for all 3 of stage 0's boxes. The test
        // expects this to end the stage with 2 stars, since the restart resumes at stage 1.
        Ship(l, 2);
        l.Stages[0].boxesDestroyed = 1;
        LevelProgressBar.instance.Refresh(null);
        // The saved time is cut to whole seconds, so a clock at 2.7 s gives 2, and after the
        // restart the clock must lie between 2.0 and 2.1 s.
        int saved = (int)l.Timer.GetCurrentTimer();
        Engine.Run(1);

        // The flag must be set before ReturnToLevelSelection(true) so that the reload resumes from
        // the checkpoint instead of the start.
        GameManager.restartFromCheckpoint = true;
        l.Manager.ReturnToLevelSelection(true);
        Assert.True(Reloaded(l));
        // One frame lets the resumed stage place the players and the camera.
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
        // Destroying all 3 default boxes fails the stage, and Refresh opens the failure dialog
        // straight away.
        l.Stages[0].boxesDestroyed = 3;
        LevelProgressBar.instance.Refresh(null);
        Assert.True(Dialog.isDialogEnabled);
        Engine.Run(1);
        var dialog = Object.FindObjectOfType<Dialog>();
        Assert.Contains(dialog.m_dialogText.text, new[] { "All the boxes were destroyed!", "Nothing left to ship!" });
        InputTest.Tap(Keyboard.current, "space");
        Engine.Run(0.6f);
        Assert.Equal("Back to the last checkpoint!", dialog.m_dialogText.text);
        // A failed stage plays no stageComplete one-shot.
        Assert.Equal(0, FMODTest.OneShots.Count(s => s.Path.EndsWith("stageComplete")));
        InputTest.Tap(Keyboard.current, "space");
        // The second tap closes the dialog, and the level reloads at stage 0 with its destroyed
        // count back at 0.
        Assert.True(Reloaded(l));
        Assert.Equal(0, GameManager.ReturnCurrentStageIndex());
        Assert.Equal(0, l.Stages[0].boxesDestroyed);
    }

    [Fact]
    public void TruckDeliveryCompletesItsStageOnce() {
        // The truck's private fields make it a FIELD_ENTER truck whose field is already active.
        var l = Load(stage: (s, i) => s.GetComponentInChildren<Truck>().Set("truckType", Truck.TRUCK_TYPE.FIELD_ENTER).Set("isFieldActive", true));
        Engine.Run(1);
        var truck = l.Stages[0].GetComponentInChildren<Truck>();
        for (int i = 0; i < 3; i++) truck.AddBox(null);
        // SetCompleted comes after the three boxes and is followed by 2 s of play, yet the
        // stageComplete sound must play exactly once.
        truck.SetCompleted();
        Engine.Run(2);
        Assert.Equal(1, FMODTest.OneShots.Count(s => s.Path.EndsWith("stageComplete")));
        Assert.Equal(3, l.Stages[0].starsEarned);
        GameManager.restartFromCheckpoint = true;
        l.Manager.ReturnToLevelSelection(true);
        Assert.True(Reloaded(l));
        // The delivered boxes and stars survive a checkpoint reload.
        Assert.Equal(3, l.Stages[0].boxesShipped);
        Assert.Equal(3, l.Stages[0].starsEarned);
    }

    [Fact]
    public void TimerGoesGreenYellowRedAndRunningOutShowsTheResults() {
        // The times asserted below fit clock limits of 2, 4 and 6 s: green at 1.2 s, yellow at 3.2
        // s, red at 5.2 s, and out of time within the next 2 s. Under a minute is left from the
        // start, so "1 Minute Left" is already 1.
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

        // Running out of time shows the out-of-time text and takes input away. The results then
        // replace that text, and the time scale goes back to 1.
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
    public void ASingleStageRunTimesItsClockAgainstTheWholeLevel() {
        // Seeds a played build-4 level and sets specificStage before Load, so only its first stage
        // is run again.
        GameSaveData.Init();                                       // a played level, its first stage chosen again
        GameSaveData.ReturnCurrentSlotLevelData().m_allLevels.Add(new LevelsDataManager.LevelData { buildIndex = 4, index = 1, stageBoxesShipped = new[] { 1, 1, 1 } });
        GameManager.specificStage = true;
        var l = Load(timers: new[] { 2, 2, 2 });
        Engine.Run(1.9f);
        // The range fits the clock measured against the whole 6 s level: 1 − 1.9 / 6 ≈ 0.68.
        // Against one 2 s stage it would be near 0.05.
        Assert.InRange(((UnityEngine.UI.Image)Engine.Get(l.Timer, "m_clockFill")).fillAmount, 0.6f, 0.75f);
    }

    [Fact]
    public void LastMinuteIsSignalledUnderTheNameTheLevelResets() {
        // Sets the parameter to 1 before Load, to check that loading resets it to 0 under the same
        // name and never writes "One Minute Left".
        FMODTest.GlobalParameters["1 Minute Left"] = 1;
        // Limits of 30, 20 and 20 s add up to 70 s, so the last minute starts at 10 s: still 0 at
        // 9.5 s, and 1 by 10.5 s.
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
        // A 10-box first stage shows star thresholds of 4, 7 and 10.
        var l = Load(boxes: new[] { 10, 3, 3 });
        Engine.Run(1);
        var texts = (TMPro.TextMeshProUGUI[])Engine.Get(l.Bar, "m_requirementText");
        Assert.Equal(new[] { "4", "7", "10" }, texts.Select(t => t.text));
        Ship(l, 3);
        Assert.Equal(0, l.Stages[0].starsEarned);
        Ship(l, 1);
        Assert.Equal(1, l.Stages[0].starsEarned);
        // Earning a star spawns a Star object. After 3.5 s the bar slot shows the active sprite,
        // and the Star has been destroyed.
        var star = Object.FindObjectOfType<Star>();
        Assert.NotNull(star);
        var slot = l.Bar.GetStagePropertyByStageIndex(0).m_starsImagesInStageProperty[0];
        Assert.NotSame(Engine.Get(l.Bar, "m_starActive"), slot.sprite);
        Engine.Run(3.5f);
        Assert.Same(Engine.Get(l.Bar, "m_starActive"), slot.sprite);
        // Unity's == reports a destroyed object as null, which Assert.Null would not detect.
        Assert.True(star == null);
        Ship(l, 3);
        Assert.Equal(2, l.Stages[0].starsEarned);
        // At 9 of 10 boxes the stage still runs, and the tenth box gives the third star and ends
        // it.
        Ship(l, 2);
        Assert.True(l.Stages[0].GetIsStageStarted());
        Ship(l, 1);
        Assert.Equal(3, l.Stages[0].starsEarned);
        Assert.False(l.Stages[0].GetIsStageStarted());
    }

    [Fact]
    public void LastStageCompleteShowsTheResultsSavesThemAndClickReturnsToLevelSelection() {
        // Limits of 20, 10 and 10 s. Three stages of three boxes each are finished well inside the
        // first, which the green stamp checked below confirms.
        var l = Load(timers: new[] { 20, 10, 10 });
        Engine.Run(1);
        Ship(l, 3);
        NextStage(l);
        Ship(l, 3);
        NextStage(l);
        Ship(l, 3);
        Assert.True(Engine.RunUntil(() => l.Win.isWinActive, 2));
        Assert.Equal(GameManager.LEVEL_STATE.COMPLETED, l.Manager.levelState);
        Assert.False(GameManager.enablePlayerInput);

        // Each results row shows its stage's number, its time in TimerUI's format, "3/3" boxes and
        // three active stars.
        var rows = (WinScreenUI.StageStats[])Engine.Get(l.Win, "m_stagesStats");
        for (int i = 0; i < 3; i++) {
            Assert.Equal("STAGE " + (i + 1), rows[i].m_stageText.text);
            Assert.Equal(TimerUI.FormatTimeToString(l.Stages[i].timeSpent), rows[i].m_stageTime.text);
            Assert.Equal("3/3", rows[i].m_boxesCount.text);
            Assert.All(rows[i].m_stars, s => Assert.Same(Engine.Get(l.Win, "m_starActiveSprite"), s.sprite));
        }
        // Each stage time is rounded before adding, and the three saved stage timers must add up
        // to the same total.
        int total = l.Stages.Sum(s => Mathf.RoundToInt(s.timeSpent));
        Assert.Equal("LEVEL 1", ((TMPro.TextMeshProUGUI)Engine.Get(l.Win, "m_levelIndicatorText")).text);
        Assert.Contains(((TMPro.TextMeshProUGUI)Engine.Get(l.Win, "m_stampText")).text, new[] { "SUPERB!", "LIGHTNING FAST!" });
        Assert.Equal((Color)l.Timer.Green, ((TMPro.TextMeshProUGUI)Engine.Get(l.Win, "m_stampText")).color);

        // Reads what was actually written to SaveData.json for the selected slot, instead of what
        // is held in memory.
        var saved = Newtonsoft.Json.Linq.JObject.Parse(ReadData("SaveData.json"))["savedSlots"][GameSaveData.instance.currentSaveSlotSelected]["levelsData"]["m_allLevels"][0];
        Assert.Equal(4, (int)saved["buildIndex"]);
        Assert.Equal(new[] { 3, 3, 3 }, new[] { (int)saved["stage1Stars"], (int)saved["stage2Stars"], (int)saved["stage3Stars"] });
        Assert.Equal(total, (int)saved["stage1Timer"] + (int)saved["stage2Timer"] + (int)saved["stage3Timer"]);
        // The LEVEL_COMPLETED analytics event carries 9 stars (3 stages × 3) and the GREEN timer
        // goal.
        var e = Unity.Services.Core.ServicesTest.Events.Single(x => x.Name == "LEVEL_COMPLETED");
        Assert.Equal(9, e.Parameters["STARS_COUNT"]);
        Assert.Equal("GREEN", e.Parameters["TIMER_GOAL"]);

        // The continue prompt comes with the stamp; CLICK then goes back to level selection.
        InputTest.Tap(Keyboard.current, "space");
        // The first tap does not leave the level. The continue prompt appears later, and only a
        // tap after it goes to scene 2.
        Engine.Run(1);
        Assert.Equal(4, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        Assert.True(Engine.RunUntil(() => ((GameObject)Engine.Get(l.Win, "m_continuePress")).activeSelf, 8));
        InputTest.Tap(Keyboard.current, "space");
        Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == 2, 5));
    }

    [Fact]
    public void ASlowerRunKeepsTheBestTimeAndGetsTheRedStamp() {
        // The seeded best is 2 + 2 + 2 = 6 s with one star per stage.
        GameSaveData.Init();
        GameSaveData.ReturnCurrentSlotLevelData().m_allLevels.Add(new LevelsDataManager.LevelData {
            buildIndex = 4, index = 1, stage1Timer = 2, stage2Timer = 2, stage3Timer = 2, stage1Stars = 1, stage2Stars = 1, stage3Stars = 1, stageBoxesShipped = new[] { 1, 1, 1 } });
        // Resumed at the last stage from a checkpoint: the first two stages took 20 s each.
        LevelStageSaveData.SetNewStageSaveData(3);
        // Resuming the last stage from a checkpoint needs saved values for the two stages before
        // it and a resumed clock of 40 s, the sum of the two 20 s stages.
        LevelStageSaveData.SetStageValuesToSavedData(0, 3, 3, 3, 20);
        LevelStageSaveData.SetStageValuesToSavedData(1, 3, 3, 3, 20);
        LevelStageSaveData.lastTimer = 40;
        GameManager.restartFromCheckpoint = true;
        // With limits of 10, 10 and 30 s, the resumed 40 s is already past the first two limits,
        // so the run ends red.
        var l = Load(timers: new[] { 10, 10, 30 });
        Engine.Run(1);
        Ship(l, 3);
        Assert.True(Engine.RunUntil(() => l.Win.isWinActive, 2));

        var data = GameSaveData.ReturnCurrentSlotLevelData().ReturnByBuildIndex(4);
        // The slower run keeps the 6 s best time, but stage 3's stars still rise from 1 to 3.
        Assert.Equal(6, data.BestTime);
        Assert.Equal(3, data.stage3Stars);
        Assert.Equal("00:06", ((TMPro.TextMeshProUGUI)Engine.Get(l.Win, "m_bestTimeText")).text);
        Assert.Contains(((TMPro.TextMeshProUGUI)Engine.Get(l.Win, "m_stampText")).text, new[] { "DELIVERED!", "BETTER LATE THAN NEVER!" });
        Assert.Equal((Color)l.Timer.Red, ((TMPro.TextMeshProUGUI)Engine.Get(l.Win, "m_stampText")).color);
    }

    // A key held for one frame (axes read the held value; Tap presses and releases within one frame).
    static void Key(string control) {
        InputTest.Press(Keyboard.current, control);
        Engine.Step(1);
        InputTest.Release(Keyboard.current, control);
        // The half second after release lets the game react before the next key or check.
        Engine.Run(0.5f);
    }

    /// <summary>
    /// Checks that every pause effect agrees with the level state (pause flag, paused music, pause
    /// table, player input, animator speed, conveyor 0 idle or running) and returns that state.
    /// Conveyor 0 must have been started first, or the unpaused check fails.
    /// </summary>
    static bool Paused(LevelScene.Level l) {
        var music = FMODTest.Of(((FMODUnity.StudioEventEmitter)Engine.Get(l.Manager, "gameplayMusic")).EventInstance);
        bool paused = l.Manager.levelState == GameManager.LEVEL_STATE.PAUSED;
        Assert.Equal(paused, l.Pause.isPaused);
        Assert.Equal(paused, music.Paused);
        Assert.Equal(paused, ((GameObject)Engine.Get(l.Pause, "m_pauseTable")).activeSelf);
        Assert.Equal(!paused, GameManager.enablePlayerInput);
        Assert.Equal(paused ? 0f : 1f, l.Players[0].GetAnimator().speed);
        Assert.Equal(paused ? Conveyer.CONVEYER_STATE.IDLE : Conveyer.CONVEYER_STATE.RUNNING, l.Conveyors[0].ReturnConveyerState());
        return paused;
    }

    [Fact]
    public void PauseStopsTheLevelOpensSettingsAndControlsAndResumes() {
        var l = Load();
        Engine.Run(1);
        l.Conveyors[0].SetConveyorRunning(true);
        Key("escape");
        Assert.True(Paused(l));
        var pauseMusic = (FMODUnity.StudioEventEmitter)Engine.Get(l.Pause, "musicEmitter");
        Assert.True(pauseMusic.IsPlaying());
        // While paused, the level clock must not move during a further second.
        float time = l.Timer.GetCurrentTimer();
        Engine.Run(1);
        Assert.Equal(time, l.Timer.GetCurrentTimer());

        var settings = (MenuUIObject)Engine.Get(l.Pause, "m_settingsScreen");
        var controls = (MenuUIObject)Engine.Get(l.Pause, "m_controlsScreen");
        // The row below the first opens the settings and hides the pause table.
        Key("downArrow");
        Key("enter");
        Assert.True(settings.gameObject.activeSelf);
        Assert.False(((GameObject)Engine.Get(l.Pause, "m_pauseTable")).activeSelf);
        l.Pause.SetControlsTableActive();
        Assert.True(controls.gameObject.activeSelf);
        // Backspace steps back one screen at a time: from controls to settings, then to the pause
        // table.
        Key("backspace");
        Assert.Equal("SETTINGS", Engine.Get(l.Pause, "pauseState").ToString());
        Key("backspace");
        Assert.True(((GameObject)Engine.Get(l.Pause, "m_pauseTable")).activeSelf);

        Key("escape");
        Assert.False(Paused(l));
        Engine.Run(1);
        // After resuming, the clock runs again for at least 0.9 of the next second.
        Assert.True(l.Timer.GetCurrentTimer() > time + 0.9f);
    }

    [Theory]
    [InlineData(2, "Restart the whole level?", false, 4)]
    [InlineData(3, "Restart from the last checkpoint?", true, 4)]
    [InlineData(4, "Return to level selection?", false, 2)]
    public void RestartCheckpointAndExitAskFirstAndThenDoIt(int section, string question, bool checkpoint, int scene) {
        var l = Load();
        Engine.Run(1);
        Key("escape");
        for (int i = 0; i < section; i++) Key("downArrow");
        Key("enter");
        Assert.True(TwoOptionPopUp.isActive);
        Assert.Equal(question, ((TMPro.TextMeshProUGUI)Engine.Get(l.PopUp, "m_Text")).text);
        Key("enter");                                        // No is selected first
        Engine.Send(l.PopUp.gameObject, "OnUIPopOff");       // the pop-off animation's event
        // Answering No closes the pop-up and leaves the level paused.
        Assert.False(TwoOptionPopUp.isActive);
        Assert.Equal(GameManager.LEVEL_STATE.PAUSED, l.Manager.levelState);

        Key("enter");
        // Right moves to Yes.
        Key("rightArrow");
        Key("enter");
        Assert.Equal(checkpoint, GameManager.restartFromCheckpoint);
        var old = l.Manager;
        // The old manager compares equal to null once its scene is unloaded.
        Assert.True(Engine.RunUntil(() => old == null && UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == scene, 6));
    }

    [Fact]
    public void ALostControllerPausesOnce() {
        // Two controllers are plugged in so that losing one still leaves the player on a
        // controller.
        var pad = InputTest.Add<Gamepad>("XInputController");
        var other = InputTest.Add<Gamepad>("XInputController2");
        var l = Load();
        Engine.Run(1);
        Assert.Equal(GameSettings.InputType.Controller, l.Players[0].inputManager.inputType);
        l.Conveyors[0].SetConveyorRunning(true);
        InputSystem.RemoveDevice(pad);
        Engine.Step(1);
        // Losing a controller pauses the level.
        Assert.True(Paused(l));
        InputSystem.RemoveDevice(other);
        Engine.Run(0.5f);
        // Removing the second one switches the player to keyboard, and a single escape then
        // resumes, so no second pause was stacked.
        Assert.Equal(GameSettings.InputType.Keyboard, l.Players[0].inputManager.inputType);
        Key("escape");
        Assert.False(Paused(l));
    }

    [Fact]
    public void AStageFailedWhilePausedShowsItsDialogOnResume() {
        var l = Load();
        Engine.Run(1);
        Key("escape");
        // The stage fails while the game is paused. Its dialog must stay closed until escape
        // resumes the game.
        l.Stages[0].boxesDestroyed = 3;
        LevelProgressBar.instance.Refresh(null);
        Engine.Run(1);
        Assert.False(Dialog.isDialogEnabled);
        Key("escape");
        Assert.True(Dialog.isDialogEnabled);
    }
}
