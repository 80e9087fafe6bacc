/*
 * Drives the achievement code through a composed scene in which SteamTest stands in for Steam, and
 * checks what reaches Steam. Each step calls an achievement's HandleStats with the value the
 * gameplay script named in the trailing comment would pass, or calls the manager directly. The
 * checks read SteamTest's set values (IntStats, Achievements) apart from its stored ones
 * (StoredIntStats, StoredAchievements, StoreCount). AchievementScene.Compose must run first so
 * that AchievementManager.Instance exists. Level loads a level scene after save data and settings
 * are initialised; AnalyticsTests uses it as well.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using T = AchievementManager.ACHIEVEMENT_TYPE;

public class AchievementTests : GameTest {
    /// <summary>
    /// Both null checks matter: with no manager, or no achievement of that type, the ?. calls
    /// further down do nothing instead of throwing, so a missing handler shows up only as a failed
    /// assertion on SteamTest.
    /// </summary>
    static IAchievement Get(T type) => AchievementManager.Instance?.GetAchievement(type);

    [Fact]
    public void HandlersSetSteamAchievementsAndStatsThatAreStoredAtMostEvery15Seconds() {
        // The stat is seeded at 12, so the single strong throw must read as an increment to 13
        // rather than as a fresh value of 1.
        SteamTest.IntStats["STAT_ITS_OUR_PROTOCOL"] = 12;
        var manager = AchievementScene.Compose();
        Assert.NotNull(manager.GetComponent<SteamAPIController>());

        Get(T.ITS_OUR_PROTOCOL)?.HandleStats(1);      // GrabBoxesBehaviour, a strong throw
        Get(T.SAFETY_VIOLATION)?.HandleStats();       // Shredder, a player shredded
        manager.TryUnlockChapterAchievements(4);      // ChaptersLock, chapter 4 completed
        // Handlers write to Steam at once: the stat and both achievements are already set here,
        // although nothing has been stored yet.
        Assert.Equal(13, SteamTest.IntStats["STAT_ITS_OUR_PROTOCOL"]);
        Assert.True(SteamTest.Achievements["SAFETY_VIOLATION"]);
        Assert.True(SteamTest.Achievements["AIRBORNE_ACE"]);

        // The changes are made at time 0. After 14 s there is still no store; after 1.2 s more,
        // past 15 s, exactly one store holds the stat at 13 and the chapter achievement.
        Engine.Run(14f);
        Assert.Equal(0, SteamTest.StoreCount);
        Engine.Run(1.2f);
        Assert.Equal(1, SteamTest.StoreCount);
        Assert.Equal(13, SteamTest.StoredIntStats["STAT_ITS_OUR_PROTOCOL"]);
        Assert.True(SteamTest.StoredAchievements["AIRBORNE_ACE"]);

        // The manager survives a scene load and a second one in the next scene gives way.
        SceneManager.Register(1, "Menu", () => new GameObject("AchievementManager").AddComponent<AchievementManager>());
        // Scene 1 creates its own AchievementManager while loading. The checks below expect the
        // first manager to be kept as Instance and the newcomer to be gone, leaving one in the
        // scene.
        SceneManager.LoadScene(1);
        Engine.Step(2);
        Assert.Same(manager, AchievementManager.Instance);
        Assert.Single(Object.FindObjectsOfType<AchievementManager>());

        // The wait is counted from the previous store at about 15.2 s. Ten seconds after that
        // there is no store; at sixteen seconds the second store holds 14. Forty quiet seconds
        // then add none.
        Get(T.ITS_OUR_PROTOCOL)?.HandleStats(1);
        Engine.Run(10f);
        Assert.Equal(1, SteamTest.StoreCount);
        Engine.Run(6f);
        Assert.Equal(2, SteamTest.StoreCount);
        Assert.Equal(14, SteamTest.StoredIntStats["STAT_ITS_OUR_PROTOCOL"]);
        Engine.Run(40f);                                // nothing changed: nothing stored
        Assert.Equal(2, SteamTest.StoreCount);
    }

    [Fact]
    public void WithoutSteamNothingIsSet() {
        // InitFails makes the fake Steam initialisation fail. Every handler below must then leave
        // SteamTest empty, with no store even after 20 s, which is beyond the 15 s store interval.
        SteamTest.InitFails = true;
        Engine.RethrowExceptions = false;               // Unity logs Steamworks' "not initialized" and goes on
        var manager = AchievementScene.Compose();

        Get(T.MASTER_BOXER)?.HandleStats(1);
        Get(T.BUTTERFINGERS)?.HandleStats();
        manager.TryUnlockChapterAchievements(0);
        Engine.Run(20f);
        Assert.Empty(SteamTest.Achievements);
        Assert.Empty(SteamTest.IntStats);
        Assert.Equal(0, SteamTest.StoreCount);
    }

    [Fact]
    public void SteamOverlayPausesAndResumesTime() {
        AchievementScene.Compose();
        // Time scale starts at 0.5. Closing the overlay restores 1, not the earlier 0.5.
        Time.timeScale = 0.5f;
        // The posted overlay callback is delivered during the following Engine.Step.
        SteamTest.Post(new GameOverlayActivated_t { m_bActive = 1 });
        Engine.Step();
        Assert.Equal(0f, Time.timeScale);
        Assert.True(SteamHandler.isHUDactive);
        SteamTest.Post(new GameOverlayActivated_t { m_bActive = 0 });
        Engine.Step();
        Assert.Equal(1f, Time.timeScale);
        Assert.False(SteamHandler.isHUDactive);
    }

    [Fact]
    public void PartCountsAddToTheStoredTotalsAndLevelSelectionTotalsReplaceTheirStats() {
        // Seeds for three stats: the part counts should add to theirs, and the level-selection
        // total should overwrite its own.
        SteamTest.IntStats["STAT_MASTER_BOXER"] = 100;
        SteamTest.IntStats["STAT_BOX_BUSTER"] = 40;
        SteamTest.IntStats["STAT_CAN_I_GET_A_RAISE"] = 50;
        AchievementScene.Compose();

        Get(T.MASTER_BOXER)?.HandleStats(1);          // PackingConveyor, a box folded
        Get(T.MASTER_BOXER)?.HandleStats(1);          // FillerConveyor, a box filled
        Get(T.BOX_BUSTER)?.HandleStats(1);            // ManufacturingPart.Die with the break animation
        Get(T.BOX_BUSTER)?.HandleStats(1f);           // not an int: ignored
        // Both counters grew by 1 per int call: 100 + 2 = 102 and 40 + 1 = 41. The float call on
        // the line above changed nothing.
        Assert.Equal(102, SteamTest.IntStats["STAT_MASTER_BOXER"]);
        Assert.Equal(41, SteamTest.IntStats["STAT_BOX_BUSTER"]);

        // LevelSelectionManager.Start, from the current slot's saved levels: before and after level 6 (index 6) is saved.
        var data = GameSaveData.ReturnCurrentSlotLevelData();
        LevelSelectionStart(data);
        Assert.False(SteamTest.Achievements.ContainsKey("DO_YOU_EVEN_LIFT"));
        data.m_allLevels.Add(new LevelsDataManager.LevelData {
            index = 6, buildIndex = 9, stage1Stars = 3, stage2Stars = 2, stage3Stars = 3,
            stage1Timer = 50, stage2Timer = 50, stage3Timer = 60, coffeeDrank = true, levelType = LevelObject.LEVEL_TYPE.SINGLEPLAYER });
        LevelSelectionStart(data);
        // 8 is the saved stars 3 + 2 + 3. It replaces the seeded 50 instead of adding to it.
        Assert.Equal(8, SteamTest.IntStats["STAT_CAN_I_GET_A_RAISE"]);
        Assert.Equal(1, SteamTest.IntStats["STAT_COFFEE_ADDICT"]);
        Assert.Equal(1, SteamTest.IntStats["STAT_NEED_FOR_GREEN"]);
        Assert.Equal(1, SteamTest.IntStats["STAT_GETTING_THE_HANG_OF_IT"]);
        Assert.True(SteamTest.Achievements["DO_YOU_EVEN_LIFT"]);
    }

    /// <summary>
    /// Feeds the achievements with totals for the single-player levels in data. One green-time
    /// count drives two achievements, and DO_YOU_EVEN_LIFT gets no argument.
    /// </summary>
    static void LevelSelectionStart(LevelsDataManager data) {
        var sp = LevelObject.LEVEL_TYPE.SINGLEPLAYER;
        int greentimesCount = data.GetAllLevelsCompletedWithGreenTime(sp);
        Get(T.CAN_I_GET_A_RAISE)?.HandleStats(data.GetCollectedStarsByLevelType(sp));
        Get(T.COFFEE_ADDICT)?.HandleStats(data.GetCoffeesByLevelType(sp));
        Get(T.NEED_FOR_GREEN)?.HandleStats(greentimesCount);
        Get(T.GETTING_THE_HANG_OF_IT)?.HandleStats(greentimesCount);
        Get(T.DO_YOU_EVEN_LIFT)?.HandleStats();
    }

    [Fact]
    public void RaceTimesUnlockUnderTheirModesThreshold() {
        AchievementScene.Compose();
        RaceManager race = null;
        // Engine.Build creates the race manager and uses Set to give it the timer text, fireworks
        // particles and start parameter.
        Engine.Build(() => {
            race = new GameObject("Race").AddComponent<RaceManager>()
                .Set("timer", new GameObject("Timer").AddComponent<TMPro.TextMeshProUGUI>())
                .Set("particle", new GameObject("Fireworks").AddComponent<ParticleSystem>())
                .Set("raceStartParam", "Race");
        });
        // One complete lap: start, pass the checkpoint, let seconds of game time run, try to
        // finish, then reset so the next lap starts clean.
        void Race(float seconds) {
            race.StartRace();
            race.Checkpoint();
            Engine.Run(seconds);
            race.TryToFinishRace();
            race.ResetRace();
        }

        GameSettings.isP2Joined = true;
        // 9.5 s is over the co-op limit and under the solo limit, so the joined flag alone decides
        // whether the achievement unlocks.
        Race(9.5f);                                     // co-op limit 8.67 s
        Assert.False(SteamTest.Achievements.ContainsKey("MECHANICS_MENACE"));
        GameSettings.isP2Joined = false;
        Race(9.5f);                                     // solo limit 10 s
        Assert.True(SteamTest.Achievements["MECHANICS_MENACE"]);
    }

    [Fact]
    public void StageAndLevelFlagsDecideConveyorsDayOffAndEnvironmentalFriendly() {
        AchievementScene.Compose();

        AchievementConveyorsDayOff.wasAnyEquipmentUsed = true;      // a conveyor, crane or forklift was used
        Get(T.CONVEYORS_DAY_OFF)?.HandleStats();                    // LevelStage.Complete
        Assert.False(SteamTest.Achievements.ContainsKey("CONVEYORS_DAY_OFF"));
        AchievementConveyorsDayOff.wasAnyEquipmentUsed = false;     // LevelStage.StartStage of the next stage
        Get(T.CONVEYORS_DAY_OFF)?.HandleStats();
        Assert.True(SteamTest.Achievements["CONVEYORS_DAY_OFF"]);

        // WinScreenUI.Init hands over GameManager.ReturnAllStages().
        var stages = new LevelStage[3];
        // Only the middle stage owns a conveyor. The achievement stays locked while that belt is
        // RUNNING and unlocks once it is IDLE.
        var belt = new GameObject("Belt").AddComponent<Conveyer>();
        for (int i = 0; i < 3; i++)
            stages[i] = new GameObject("Stage" + i).AddComponent<LevelStage>().Set("m_allConveyers", i == 1 ? new[] { belt } : new Conveyer[0]);
        belt.Set("conveyerState", Conveyer.CONVEYER_STATE.RUNNING);
        Get(T.ENVIRONMENTAL_FRIENDLY)?.HandleStats(stages);
        Assert.False(SteamTest.Achievements.ContainsKey("ENVIRONMENTAL_FRIENDLY"));
        belt.Set("conveyerState", Conveyer.CONVEYER_STATE.IDLE);
        Get(T.ENVIRONMENTAL_FRIENDLY)?.HandleStats(stages);
        Assert.True(SteamTest.Achievements["ENVIRONMENTAL_FRIENDLY"]);
    }

    // A level scene as GameManager.Awake finds it after the menus: save, settings and phrases loaded.
    internal static LevelScene.Level Level(int[] timers = null, System.Action extra = null) {
        // Save data, setting data and settings are initialised, in this order, before the level
        // scene loads.
        GameSaveData.Init();
        GameSettingData.Init();
        GameSettings.Init();
        return LevelScene.Load(new LevelScene.Options { Timers = timers, Extra = extra });
    }

    /// <summary>
    /// The rows bound the unlock window with timers 120, 30 and 30. Totals 114 and 120 unlock; 113,
    /// seven seconds under, and 121, one over, stay locked.
    /// </summary>
    [Theory]
    [InlineData(113, false)]
    [InlineData(114, true)]
    [InlineData(120, true)]
    [InlineData(121, false)]
    public void ResultsUnlockBeatTheBuzzerWithinSixSecondsUnderTheGoldTime(int total, bool unlocked) {
        AchievementScene.Compose();
        var l = Level(timers: new[] { 120, 30, 30 });
        Engine.Step();
        l.Stages[0].timeSpent = 40;
        l.Stages[1].timeSpent = 40;
        // The third stage takes the remainder, so the three stages add up to total; for example,
        // 114 gives 40 + 40 + 34.
        l.Stages[2].timeSpent = total - 80;
        l.Win.Init();
        Assert.Equal(unlocked, SteamTest.Achievements.ContainsKey("BEAT_THE_BUZZER"));
    }

    [Fact]
    public void BossLevelGivesFirewallOnlyWithoutADeath() {
        // Builds a BossLevelMgr forced into gameplay, with empty item lists and an empty event. It
        // is passed as extra, so every level load gets its own.
        System.Action bossLevel = () => new GameObject("BossLevelMgr").AddComponent<BossLevelMgr>().Set("forceGameplay", true)
            .Set("itemsToDisable", new GameObject[0]).Set("itemsToEnable", new GameObject[0]).Set("eventOnGameplay", new UnityEngine.Events.UnityEvent());
        AchievementScene.Compose();
        Level(extra: bossLevel);
        Engine.Step();
        BossLevelMgr.instance.SetDeadForAchievement();      // RespawnZone, LaserWall, LaserTurret, TimerBomb: a player died
        BossLevelMgr.LoadOutBossLevel();                    // Boss: last hit on the last stage
        // The level finish unlocks WHAT_IS_THIS_LAG even though a death was recorded, but it
        // withholds FIREWALL.
        Assert.True(SteamTest.Achievements["WHAT_IS_THIS_LAG"]);
        Assert.False(SteamTest.Achievements.ContainsKey("FIREWALL"));

        // A second load with no death recorded before the finish grants FIREWALL.
        Level(extra: bossLevel);
        Engine.Step();
        BossLevelMgr.LoadOutBossLevel();
        Assert.True(SteamTest.Achievements["FIREWALL"]);
    }
}
