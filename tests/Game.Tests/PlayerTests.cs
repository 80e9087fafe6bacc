/*
 * Builds a level from a player prefab, runs the engine, and feeds keyboard input or trigger
 * messages. It then checks the player's position, state, animator values and prompts. Level
 * creates the prefab once and hands back that same prefab for every player id. Level also passes
 * optional extra objects and a per-stage hook, then runs 0.1 s so players exist before tests read
 * level.Players. Vending builds a machine whose child points are set through named fields. Private
 * fields are read with Engine.Get, as Shown does for a key-bind popup's m_popup.
 */
using System.Linq;
using CustomCamera;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// J18 player: Player.Init from the level's GameManager (players spawned from the skins' prefab), then its updates.
public class PlayerTests : GameTest {
    /// <summary>
    /// Start position of the first player in these levels. The movement, unstick and respawn checks
    /// all measure from it.
    /// </summary>
    static readonly Vector3 P1Spawn = new Vector3(-1, 0, -2);

    /// <summary>
    /// Setting coop joins a second player. The stage hook gets each stage object with its index,
    /// and the split-screen test uses indices 0 and 1.
    /// </summary>
    static LevelScene.Level Level(bool coop = false, System.Action extra = null, System.Action<GameObject, int> stage = null) {
        var prefab = PlayerPrefab.Create();
        var level = LevelScene.Load(new LevelScene.Options { P2Joined = coop, PlayerPrefab = id => prefab, Extra = extra, Stage = stage });
        Engine.Run(0.1f);
        return level;
    }

    /// <summary>
    /// The stand and interaction points sit 1 unit in front (+z) of the machine, and the key
    /// placeholder sits 2 units above it. A machine at z -4 therefore puts its stand point at z -3,
    /// where the drinking player ends up.
    /// </summary>
    static VendingMachine Vending(Vector3 at) {
        var m = LevelScene.Child(null, "VendingMachine", at);
        return m.AddComponent<VendingMachine>().Set("vendorAnimator", m.AddComponent<Animator>())
            .Set("standPoint", LevelScene.Child(m, "StandPoint", new Vector3(0, 0, 1)).transform)
            .Set("m_keybindPlaceholder", LevelScene.Child(m, "Key", new Vector3(0, 2, 0)).transform)
            .Set("interactionPoint", LevelScene.Child(m, "InteractionPoint", new Vector3(0, 0, 1)).transform);
    }

    static bool Shown(KeyBindPopup popup) => ((Transform)Engine.Get(popup, "m_popup")).gameObject.activeSelf;

    [Fact]
    public void InitRegistersThePlayerAndInputMovesItsBody() {
        // Init places the single player at P1Spawn on the keyboard and adds it to the camera's
        // m_targets. It gives the player that camera, parents its key-bind popup to the UI canvas,
        // creates its rotation UI, and ends its materials with the P1 outline.
        var level = Level();
        var player = Assert.Single(level.Players);
        Assert.Equal(P1Spawn, player.transform.position);
        Assert.Same(Keyboard.current, player.device);
        Assert.Contains(player.transform, (System.Collections.Generic.List<Transform>)Engine.Get(level.Camera, "m_targets"));
        Assert.Same(level.Camera.ReturnCamera(), player.currentCamera);
        Assert.Same(UISystem.ReturnCanvas(), ((Transform)Engine.Get(player.m_keybindPopUp, "m_popup")).parent);
        Assert.NotNull(RotationUI.ReturnRotationUIByPlayer(player));
        Assert.Equal(PlayerPrefab.P1Outline, player.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterials.Last().name);

        // Holding right for one second moves the player more than 2 units along +x. It keeps z to
        // one decimal place and turns it to yaw 90, with the Speed parameter above 0.9.
        InputTest.Press(Keyboard.current, "rightArrow");
        Engine.Run(1f);
        Assert.True(player.transform.position.x > P1Spawn.x + 2, player.transform.position.ToString());
        Assert.Equal(P1Spawn.z, player.transform.position.z, 1);
        Assert.Equal(90f, player.transform.eulerAngles.y, 0);
        Assert.True(player.GetAnimator().GetFloat("Speed") > 0.9f);
        InputTest.Release(Keyboard.current, "rightArrow");
        // One second after release, Speed has fallen below 0.05.
        Engine.Run(1f);
        Assert.True(player.GetAnimator().GetFloat("Speed") < 0.05f);
    }

    // RigidbodyVelocityClamper.cs: a jump is clamped, and so is another one on the next physics step, measured from the
    // clamped speed.
    [Fact]
    public void VelocityClamperClampsAJumpRightAfterAClampedOne() {
        // The same body takes both jumps, so the 5 jump starts from the 0.5 left by the clamped 10
        // jump.
        var body = new GameObject("Crate").AddComponent<Rigidbody>();
        body.gameObject.AddComponent<RigidbodyVelocityClamper>().SetRb(body);
        foreach (float jump in new[] { 10f, 5f }) {
            body.velocity = Vector3.up * jump;
            // RunUntil waits at most 0.1 s for the upward speed to change, and the message names
            // the jump that stayed unclamped.
            Assert.True(Engine.RunUntil(() => body.velocity.y != jump, 0.1f), "a jump to " + jump + " was not clamped");
            Assert.Equal(0.5f, body.velocity.y);
        }
    }

    [Fact]
    public void SprintDrainsStaminaTiresThePlayerAndRecoversAfterTheCooldown() {
        var player = Assert.Single(Level().Players);
        var indicator = player.GetComponentInChildren<SprintBehaviour>().GetComponent<Animator>();
        InputTest.Press(Keyboard.current, "rightArrow");
        InputTest.Press(Keyboard.current, "rightCtrl");
        // After 3 s of sprinting right, speed is above 4.5 and the indicator shows SprintActive.
        // After another 1.5 s stamina runs out, RanOut is set and speed falls below 2.5.
        Engine.Run(3f);
        Assert.True(player.speed > 4.5f, player.speed.ToString());
        Assert.True(indicator.GetBool("SprintActive"));
        Engine.Run(1.5f);
        Assert.True(indicator.GetBool("RanOut"));
        Assert.True(player.speed < 2.5f, player.speed.ToString());

        InputTest.Release(Keyboard.current, "rightCtrl");
        // Two seconds after the sprint key is released, RanOut clears and speed is back above 3.8
        // while right is still held.
        Engine.Run(2f);
        Assert.False(indicator.GetBool("RanOut"));
        Assert.True(player.speed > 3.8f, player.speed.ToString());
    }

    [Fact]
    public void VendingMachineServesAPlayerInRangeCoffeeBoostsSprintAndTheFifthCupKills() {
        VendingMachine machine = null;
        // The machine at z -4 is 2 units from the spawn at z -2, so its prompt already shows,
        // labelled ENT for Enter.
        var player = Assert.Single(Level(extra: () => machine = Vending(new Vector3(0, 0, -4))).Players);
        Assert.True(Shown(player.m_keybindPopUp));
        Assert.Equal("ENT", ((TMPro.TextMeshProUGUI)Engine.Get(player.m_keybindPopUp, "m_keycodeText")).text);

        InputTest.Tap(Keyboard.current, "enter");
        // Enter moves the player to the stand point (0, 0, -3) and starts DrinkCoffee. After 3 s
        // more the player is Running again.
        Engine.Run(1.5f);
        Assert.Equal(new Vector3(0, 0, -3), player.transform.position);
        Assert.True(player.GetAnimator().GetBool("DrinkCoffee"));
        Assert.True(GameManager.CoffeeDrank);
        Engine.Run(3f);
        Assert.Equal(Player.PLAYER_STATE.Running, player.GetPlayerState());

        // The boost sprints without the sprint key.
        InputTest.Press(Keyboard.current, "leftArrow");
        Engine.Run(1f);
        InputTest.Release(Keyboard.current, "leftArrow");
        // Walking left without the sprint key still gives a sprintSpeed above 3.
        Assert.True(player.GetComponentInChildren<SprintBehaviour>().sprintSpeed > 3f);

        // Each further cup before the boost runs out counts; the fifth kills, and the count starts again.
        for (int round = 0; round < 2; round++) {
            // Round 0 gives cups 2 to 4, because the machine served cup 1, and round 1 gives cups
            // 1 to 4. Either way, the next SetCoffeeBoost is the fifth cup and kills.
            for (int cup = round == 0 ? 2 : 1; cup <= 4; cup++) player.SetCoffeeBoost();
            Assert.Equal(Player.PLAYER_STATE.Running, player.GetPlayerState());
            player.SetCoffeeBoost();
            Assert.Equal(Player.PLAYER_STATE.Dead, player.GetPlayerState());
            // 4.1 s is just past the respawn time measured in the death test.
            Engine.Run(4.1f);
        }
    }

    [Fact]
    public void DeathHidesThePlayerUntilItsTimerEndsThenRespawnsAtTheStageSpawnPoint() {
        RespawnZone zone = null;
        // The zone sits at the origin, and OnTriggerEnter is sent to it directly rather than
        // through physics.
        var player = Assert.Single(Level(extra: () => zone = LevelScene.Child(null, "Water").AddComponent<RespawnZone>()).Players);
        player.transform.position = new Vector3(5, 0, 3);
        Engine.Send(zone.gameObject, "OnTriggerEnter", player.GetComponent<Collider>());
        Assert.Equal(Player.PLAYER_STATE.Dead, player.GetPlayerState());
        // A dead player is shrunk to zero scale with its collider disabled.
        Assert.Equal(Vector3.zero, player.transform.localScale);
        Assert.False(player.GetComponent<Collider>().enabled);

        // Falling in again while dead does not restart the timer.
        Engine.Run(2f);
        Engine.Send(zone.gameObject, "OnTriggerEnter", player.GetComponent<Collider>());
        // The timer is measured from the first fall. At 2 + 1.9 = 3.9 s the player is still dead,
        // and at 4.1 s it is Running again. A restart at the second fall would keep it dead past
        // 4.1 s.
        Engine.Run(1.9f);
        Assert.Equal(Player.PLAYER_STATE.Dead, player.GetPlayerState());
        Engine.Run(0.2f);
        Assert.Equal(Player.PLAYER_STATE.Running, player.GetPlayerState());
        Assert.Equal(P1Spawn, player.transform.position);
        Assert.Equal(Vector3.one, player.transform.localScale);
        // Respawning also removes the DeathTimer object.
        Assert.Null(Object.FindObjectOfType<DeathTimer>());
    }

    [Fact]
    public void EmoteWheelPlaysTheChosenEmoteUntilThePlayerMoves() {
        var player = Assert.Single(Level().Players);
        var wheel = (Animator)Engine.Get(player.GetComponent<Emotes>(), "m_emojiWheelAnimator");
        // Holding m and l together for 0.2 s opens the wheel and stops movement. After release the
        // wheel closes and the emote with EmoteX 1 plays.
        InputTest.Press(Keyboard.current, "m");
        InputTest.Press(Keyboard.current, "l");
        Engine.Run(0.2f);
        Assert.True(wheel.GetBool("Enabled"));
        Assert.False(player.enablePlayerMovement);
        InputTest.Release(Keyboard.current, "m");
        InputTest.Release(Keyboard.current, "l");
        Engine.Run(0.6f);
        Assert.False(wheel.GetBool("Enabled"));
        Assert.Equal(Player.PLAYER_STATE.Emote, player.GetPlayerState());
        Assert.Equal(1f, player.GetAnimator().GetFloat("EmoteX"));
        Assert.True(player.GetAnimator().GetBool("Emote"));

        // Pressing up ends the emote, and half a second later the player has moved more than 0.5
        // along +z.
        InputTest.Press(Keyboard.current, "upArrow");
        Engine.Run(0.5f);
        Assert.Equal(Player.PLAYER_STATE.Running, player.GetPlayerState());
        Assert.True(player.transform.position.z > P1Spawn.z + 0.5f);
    }

    [Fact]
    public void StuckPlayerIsMovedToTheFirstFreePointAroundIt() {
        var player = Assert.Single(Level().Players);
        // A shelf falls over the player: its underside is above it, and it ends just in front of the point behind it.
        Engine.Build(() => {
            // The 10 x 1 x 5.8 shelf centred at (0, 1.5, 0) spans y 1.0 to 2.0 and z -2.9 to 2.9.
            // It covers the spawn at z -2, and z -3 lies just outside it.
            var shelf = LevelScene.Child(null, "Shelf", new Vector3(0, 1.5f, 0)).AddComponent<BoxCollider>();
            shelf.size = new Vector3(10, 1, 5.8f);
        });
        Engine.Run(0.4f);
        // After 0.4 s the player is at z -3 with x unchanged, to three decimal places.
        Assert.Equal(P1Spawn.x, player.transform.position.x, 3);
        Assert.Equal(P1Spawn.z - 1, player.transform.position.z, 3);
    }

    [Fact]
    public void SecondPlayerSeesItsPromptsThroughTheSplitCameraWhileTheSplitIsOn() {
        Camera split = null;
        // Split view is on only for stage index 1. Stage 0 also builds the split camera at (20,
        // 12, -10) and gives it to the CameraController as m_splitScreenCamera.
        var level = Level(coop: true, stage: (s, i) => {
            s.GetComponent<LevelStage>().Set("splitscreenEnabled", i == 1);
            if (i > 0) return;
            var cam = LevelScene.Child(null, "SplitCamera", new Vector3(20, 12, -10));
            split = cam.AddComponent<Camera>();
            Object.FindObjectOfType<CameraController>().Set("m_splitScreenCamera", cam.AddComponent<SplitScreenCamera>().Set("m_camera", split));
        });
        var players = level.Players;
        // On stage 0, with the split off, the second player uses the main camera.
        Assert.Same(level.Camera.ReturnCamera(), players[1].currentCamera);
        // The second stage turns the split view on.
        GameManager.SetNextStage();
        Engine.Step();
        // One step after the stage change, only the second player switches to the split camera.
        Assert.Same(split, players[1].currentCamera);
        Assert.NotSame(split, players[0].currentCamera);
        var rotation = RotationUI.ReturnRotationUIByPlayer(players[1]);
        Assert.Same(split, rotation.cameraCurrent);
        // The rotation UI is placed at the split camera's screen point for (1, 0, 1), not the main
        // camera's.
        rotation.SetRotationUIActive(true, true, new Vector3(1, 0, 1));
        var view = (GameObject)Engine.Get(rotation, "m_currentRotationUI");
        Assert.Equal(split.WorldToScreenPoint(new Vector3(1, 0, 1)), view.transform.position);
        // The sprint indicator faces its player's camera.
        Assert.NotEqual(0f, players[0].GetComponentInChildren<SprintBehaviour>().transform.eulerAngles.x);
        // A dialog turns the split off.
        Dialog.SetDialogUI(true, new[] { "line" });
        // Opening a dialog returns both the second player and its rotation UI to the main camera.
        Assert.Same(level.Camera.ReturnCamera(), players[1].currentCamera);
        Assert.Same(level.Camera.ReturnCamera(), rotation.cameraCurrent);
    }

    [Fact]
    public void VendingMachinePromptsASecondPlayerWhileTheFirstHasABoxInRange() {
        // The machine is at z -8 with its stand point at z -7. The two players stand at x -0.5 and
        // 0.5, z -6.5, on either side of it.
        var players = Level(coop: true, extra: () => Vending(new Vector3(0, 0, -8))).Players;
        var box = new GameObject("Box");
        box.SetActive(false);
        // An inactive box given to player one as its box in range suppresses only that player's
        // prompt, and player two still sees its own.
        players[0].GetGrabBehaviour().currentBoxInRange = box.AddComponent<ManufacturingPart>();
        players[0].transform.position = new Vector3(-0.5f, 0, -6.5f);
        players[1].transform.position = new Vector3(0.5f, 0, -6.5f);
        Engine.Run(0.5f);
        Assert.False(Shown(players[0].m_keybindPopUp));
        Assert.True(Shown(players[1].m_keybindPopUp));
    }
}
