/*
 * Plays the boss level built from BossLevel.Parts. Boxes arrive on the stage conveyors, and hits
 * are faked by sending OnCollisionEnter with the boss collider, while misses are faked by sending
 * OnTriggerEnter with the miss collider. The boss's Damage animator float rises by one sixth per
 * hit, and after each stage's second hit the boss leaves. Moving the players to the stage's leave
 * points starts the next stage. The last hit switches off player input and loads the load-out
 * scene.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BossLevelTests : GameTest {
    static LevelScene.Level Level(BossLevel.Parts b) => HazardTests.Level(BossLevel.Options(b));
    /// <summary>
    /// Waits up to `seconds` for a BossBox clone to appear, then steps once more before returning
    /// it. If none appears, the assertion fails.
    /// </summary>
    static ManufacturingPart NextBox(float seconds = 5) {
        ManufacturingPart box = null;
        Assert.True(Engine.RunUntil(() => (box = Object.FindObjectsOfType<ManufacturingPart>().FirstOrDefault(x => x.name == "BossBox(Clone)")) != null, seconds));
        Engine.Step();
        return box;
    }
    /// <summary>
    /// Fakes a thrown box striking the boss: the collision carries the boss collider, a relative
    /// velocity of 8 along z, and a contact point at the boss's position.
    /// </summary>
    static void Hit(BossLevel.Parts b, ManufacturingPart box) =>
        Engine.Send(box.gameObject, "OnCollisionEnter", new Collision(b.BossCollider, new Vector3(0, 0, 8), new ContactPoint(b.Boss.transform.position)));

    [Fact]
    public void BoxesThrownAtTheBossTakeItThroughItsStagesAndTheLastHitLoadsOut() {
        var b = new BossLevel.Parts();
        var l = Level(b);
        for (int stage = 0; stage < 3; stage++) {
            Assert.Equal(stage, GameManager.ReturnCurrentStageIndex());
            Hit(b, NextBox());                                  // the stage's conveyor brings the first box
            // Each hit adds one sixth of damage. The first hit of stage s reads 2s + 1 sixths,
            // which is 1, 3 and 5 for stages 0 to 2.
            Assert.Equal(stage * 2 + 1, Mathf.RoundToInt(b.MainAnim.GetFloat("Damage") * 6));
            Assert.Equal(Boss.BOSS_STATE.OFFENSIVE, b.Boss.state);
            Assert.True(Engine.RunUntil(() => b.Turret.GetComponent<LineRenderer>().enabled, 2));   // the attack
            Assert.True(Engine.RunUntil(() => !b.Turret.GetComponent<LineRenderer>().enabled, 3));
            Hit(b, NextBox());
            // On the last stage the second hit ends the level, so there is no leaving and no next
            // stage.
            if (stage == 2) break;
            Assert.True(Engine.RunUntil(() => !l.Stages[stage].GetIsStageStarted(), 3));           // the boss leaves: stage cleared
            Assert.True(b.MainAnim.GetBool("Leave"));
            Engine.Run(2);
            var leave = (List<LevelStage.LeavingTarget>)Engine.Get(l.Stages[stage], "leavingTargets");
            // The next stage starts only after each player has been placed on the matching leave
            // point of the cleared stage.
            for (int i = 0; i < l.Players.Length; i++) l.Players[i].transform.position = leave[i].m_stageLeavePoint.position;
            Assert.True(Engine.RunUntil(() => l.Stages[stage + 1].GetIsStageStarted(), 8));
        }
        Assert.False(GameManager.enablePlayerInput);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().buildIndex == BossLevel.LoadOutIndex, 3));
        var saved = GameSaveData.ReturnCurrentSlotLevelData().ReturnByBuildIndex(4);
        // The level at build index 4 is saved with 3 stars for each of its three stages.
        Assert.Equal(new[] { 3, 3, 3 }, new[] { saved.stage1Stars, saved.stage2Stars, saved.stage3Stars });
    }
    [Fact]
    public void UnfinishedBoxesBounceOffAndAMissMakesTheBossLaughComeBackAttackAndWaitForThatBox() {
        var b = new BossLevel.Parts();
        var l = Level(b);
        var box = NextBox();
        // An unfolded box with id 8. When it hits, it must survive, cause no damage and leave the
        // boss DEFENSIVE.
        var raw = Object.Instantiate(Boxes.BoxPrefab("Unfolded", 8, folded: false));
        Engine.Step();
        Hit(b, raw);
        Engine.Step();
        Assert.True(raw != null);
        Assert.Equal(0f, b.MainAnim.GetFloat("Damage"));
        Assert.Equal(Boss.BOSS_STATE.DEFENSIVE, b.Boss.state);

        // A hit: the attack, then a new box and the boss patrols; a pause holds the attack.
        Hit(b, box);
        var line = b.Turret.GetComponent<LineRenderer>();
        Assert.True(Engine.RunUntil(() => line.enabled, 2));
        // The attack normally ends within 3 s (see the first test), yet its line is still on after
        // 3 s of pause.
        PauseScreen.GetInstance().SetGamePauseState(true);
        Engine.Run(3);
        Assert.True(line.enabled);
        PauseScreen.GetInstance().SetGamePauseState(false);
        box = NextBox(4);
        // Patrolling shows as the boss moving more than 1 unit away from the middle.
        Assert.True(Engine.RunUntil(() => Mathf.Abs(b.Boss.transform.position.x) > 1, 2));

        // The next throw misses: the boss laughs, goes back to the middle, attacks, and spawns no box: that one is to be thrown again.
        Engine.Send(box.gameObject, "OnTriggerEnter", b.MissCollider);
        Assert.True(b.Monitor.GetBool("Laugh"));
        Assert.Equal(Boss.BOSS_STATE.OFFENSIVE, b.Boss.state);
        Engine.Run(1.4f);
        // 1.4 s after the miss, the boss is back at x = 0.
        Assert.Equal(0f, b.Boss.transform.position.x);
        Assert.True(Engine.RunUntil(() => line.enabled, 2));
        Assert.True(Engine.RunUntil(() => !line.enabled, 3));
        Engine.Run(1);
        // The miss spawns no new box: the missed box is still the only BossBox in the scene and
        // must be thrown again.
        Assert.Same(box, Assert.Single(Object.FindObjectsOfType<ManufacturingPart>(), x => x.name == "BossBox(Clone)"));
        Hit(b, box);
        // Two hits on stage 0 give 2/6 damage, and the stage then clears.
        Assert.Equal(2f / 6, b.MainAnim.GetFloat("Damage"), 3);
        Assert.True(Engine.RunUntil(() => !l.Stages[0].GetIsStageStarted(), 3));
    }
}
