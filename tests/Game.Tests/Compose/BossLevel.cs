/*
 * Options and Compose share one Parts object. Options builds five objectives (stage cleared, boss
 * stage start, stage cleared, boss stage start, stage cleared) and registers the outro scene. It
 * returns an Extra action that runs Compose later, and Compose fills Parts with the manager, boss,
 * physics, colliders, turret and box prefab. Sequence turns (delay, action) pairs into
 * ActionSequence components, which Compose hands to Boss. Because the objective listeners read
 * p.Boss only when they fire, Options must be given the same Parts that Compose fills.
 */
using System.Collections.Generic;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using static LevelScene;
using EV = EventTracker.GameEvent.EVENT_TYPE;

// The boss level as LevelScene's three stages plus the boss scene's objects: BossLevelMgr (gameplay forced, loading
// out to LoadOutIndex), the boss (tag Boss: Boss, BossPhysics, monitors, patrol points, box spawn points), the miss
// zone behind it (tag BossMiss), the laser turret it attacks with, and the action sequences as the scene wires them:
//   stage start (objective) -> conveyor appears -> a finished box spawns;  hit -> attack -> turret on, off -> a box;
//   second hit -> leave: the boss leaves, takes its next stage and the stage completes.
// Objectives: each stage's STAGE_CLEARED objective starts the conveyor sequence; BOSS_STAGE_START between them.
public static class BossLevel {
    /// <summary>
    /// The outro scene is registered at this index, and BossLevelMgr gets the same value as its
    /// loadOutIndex, so the two always agree.
    /// </summary>
    public const int LoadOutIndex = 9;

    /// <summary>
    /// Options leaves this empty; its fields are filled once the Extra action has run Compose.
    /// </summary>
    public class Parts {
        public BossLevelMgr Manager;
        public Boss Boss;
        public BossPhysics Physics;
        public Collider BossCollider, MissCollider;
        public LaserTurret Turret;
        public Animator MainAnim, Monitor;
        public ManufacturingPart BoxPrefab;
    }

    public static LevelScene.Options Options(Parts p) {
        var objectives = new List<Mission.Objective>();
        for (int i = 0; i < 3; i++) {
            // Index 0 gets no start marker, so the three passes give five objectives, with
            // BOSS_STAGE_START only between two stages.
            if (i > 0) objectives.Add(Objective(false, EV.BOSS_STAGE_START));
            var o = Objective(false, EV.STAGE_CLEARED);
            // The lambda reads p.Boss when the objective starts, not now. At this point Compose
            // has not run and p.Boss is still null.
            UnityEventTools.AddPersistentListener(o.onObjectiveStart, () => p.Boss.ConveyorAppear());
            objectives.Add(o);
        }
        // No composer is given, so the outro scene is registered with nothing to build.
        UnityEngine.SceneManagement.SceneManager.Register(LoadOutIndex, "BossOutro", null);
        return new LevelScene.Options { Objectives = objectives, Extra = () => Compose(p) };
    }

    /// <summary>
    /// Each step becomes one UnityEvent with one listener, and its delay goes to delayToNextAction
    /// at the same index. For example, two steps give both arrays a length of 2.
    /// </summary>
    static ActionSequence Sequence(string name, params (float delay, UnityAction action)[] steps) {
        var s = Child(null, name).AddComponent<ActionSequence>();
        s.actions = new UnityEvent[steps.Length];
        s.delayToNextAction = new float[steps.Length];
        for (int i = 0; i < steps.Length; i++) {
            s.actions[i] = new UnityEvent();
            s.actions[i].AddListener(steps[i].action);
            s.delayToNextAction[i] = steps[i].delay;
        }
        return s;
    }

    static void Compose(Parts p) {
        // The empty item arrays and the empty eventOnGameplay give the manager nothing to toggle
        // or invoke.
        p.Manager = Child(null, "BossLevelMgr").AddComponent<BossLevelMgr>().Set("forceGameplay", true).Set("loadOutIndex", LoadOutIndex)
            .Set("itemsToDisable", new GameObject[0]).Set("itemsToEnable", new GameObject[0]).Set("eventOnGameplay", new UnityEvent());

        var b = Child(null, "Boss", new Vector3(0, 0, 8));
        b.tag = "Boss";
        p.BossCollider = b.AddComponent<BoxCollider>();
        p.BossCollider.GetComponent<BoxCollider>().size = new Vector3(4, 4, 2);
        p.MainAnim = b.AddComponent<Animator>();
        var round = Child(b, "Round", new Vector3(0, 2, 0));
        var monitors = new Animator[3];
        for (int i = 0; i < 3; i++) monitors[i] = Child(round, "Monitor" + i).AddComponent<Animator>();
        // Of the three monitors, Parts exposes the center one (index 1).
        p.Monitor = monitors[1];
        // BossPhysics is created before the Boss exists, so its boss back-reference is only set
        // further down.
        p.Physics = b.AddComponent<BossPhysics>().Set("round", round.transform).Set("mainAnim", p.MainAnim)
            .Set("monitorLeft", monitors[0]).Set("monitorCenter", monitors[1]).Set("monitorRight", monitors[2])
            .Set("patroolPositions", new[] { Child(null, "PatrolA", new Vector3(-3, 0, 8)).transform, Child(null, "PatrolB", new Vector3(3, 0, 8)).transform });

        // The miss zone sits at z 11, past the boss at z 8, as seen from the turret at z 2.
        var miss = Child(null, "MissZone", new Vector3(0, 0, 11));
        miss.tag = "BossMiss";
        p.MissCollider = miss.AddComponent<BoxCollider>();

        var turret = Hazards.LaserGrid(new Vector3(0, 0, 2));
        p.Turret = turret;
        p.BoxPrefab = Boxes.BoxPrefab("BossBox", 7).Set("withPenalty", false);

        // The Boss must be added before the sequences below, because method groups such as
        // boss.SpawnBoxes bind to this instance when the delegate is created.
        p.Boss = b.AddComponent<Boss>();
        var boss = p.Boss;
        var appear = new ActionSequence[3];
        // There is one appear sequence per STAGE_CLEARED objective, three in all. Its first step
        // does nothing, so the box spawn runs second.
        for (int i = 0; i < 3; i++) appear[i] = Sequence("ConveyorAppear" + i, (0.5f, () => { }), (0.5f, boss.SpawnBoxes));
        // The second step turns the turret off, puts the boss in DEFENSIVE and puts the manager in
        // its defense state. The third step spawns a box.
        var attack = Sequence("TurretAttack", (0.5f, () => turret.SetTurretActive(true)),
            (2f, () => { turret.SetTurretActive(false); boss.SetState(Boss.BOSS_STATE.DEFENSIVE); p.Manager.SetDefenseState(); }), (0.5f, boss.SpawnBoxes));
        boss.Set("explosionEffect", Child(b, "Explosion").AddComponent<ParticleSystem>()).Set("boxesToSpawn", p.BoxPrefab)
            .Set("boxesSpawnPoints", new[] { Child(null, "BoxSpawn0", new Vector3(0, 1, 0)).transform, Child(null, "BoxSpawn1", new Vector3(2, 1, 0)).transform })
            .Set("bossPhysics", p.Physics).Set("damageParticles", new[] { Child(b, "Smoke").AddComponent<ParticleSystem>() }).Set("levelMgr", p.Manager)
            .Set("boxesSpawnSequence", Sequence("BoxesSpawn", (0.5f, boss.SpawnBoxes))).Set("conveyorAppearSequence", appear)
            .Set("attackSequence", Sequence("BeforeAttack", (0.5f, p.Manager.SetAttackParameter), (0.5f, boss.AttackRandom)))
            .Set("leaveStageAction", Sequence("LeaveStage", (0.5f, p.Physics.SetLeaveStageAnim), (1f, () => { boss.NextBossStage(); GameManager.ReturnCurrentLevelStage().Complete(); })))
            .Set("laserTurretAttack", new[] { attack });
        // This is set only now, because the Boss it points back to did not exist when BossPhysics
        // was configured.
        p.Physics.Set("boss", boss);
        // The miss zone gets both references last, once the boss and its physics both exist.
        miss.AddComponent<BossMissZone>().Set("bossPhys", p.Physics).Set("boss", boss);
    }
}
