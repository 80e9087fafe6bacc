using System.Linq;
using FMODUnity;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// J21 vehicles: a player boards with INTERACTION, then the vehicles' own updates drive, lift, grab and dismount.
public class VehiclesTests : GameTest {
    static LevelScene.Level Level(System.Action extra, bool coop = false) {
        GameSettingData.Init();
        var prefab = PlayerPrefab.Create();
        var level = LevelScene.Load(new LevelScene.Options { P2Joined = coop, PlayerPrefab = id => prefab, Extra = extra });
        Engine.Run(0.1f);
        return level;
    }

    static bool Shown(KeyBindPopup popup) => ((Transform)Engine.Get(popup, "m_popup")).gameObject.activeSelf;
    static FMODTest.Event Sound(string path) => FMODTest.Instances.Last(e => e.Path.EndsWith(path));

    static LiftableBox Box(Vector3 at) {
        var box = Object.Instantiate(Boxes.BoxPrefab("Box", 1)).GetComponent<LiftableBox>();
        box.transform.position = at;
        Engine.Step();
        return box;
    }

    // Walks the player in range to the seat: the prompt, INTERACTION, the walk-in, the sit-down clip.
    static void Board(Player player, System.Func<bool> seated) {
        Assert.True(Shown(player.m_keybindPopUp));
        InputTest.Tap(Keyboard.current, player.playerIndex == Player.PLAYER_INDEX.PLAYER_1 ? "enter" : "e");
        Assert.True(Engine.RunUntil(seated, 5));
        Assert.Equal(Player.PLAYER_STATE.Driving, player.GetPlayerState());
    }

    [Fact]
    public void CraneDriverBoardsSteersWorksTheRopeGrabsAndDropsABoxAndJumpsOff() {
        Vehicles.CraneParts c = null;
        var player = Assert.Single(Level(() => c = Vehicles.Crane(new Vector3(-1, 0, -0.5f))).Players);
        var box = Box(c.catchPoint.position + Vector3.down);
        Board(player, () => c.controller.ReturnIsOcuppied());
        Assert.Same(player, c.controller.DrivingPlayer);
        Assert.Same(c.seat, player.transform.parent);

        InputTest.Press(Keyboard.current, "rightArrow");
        Engine.Run(0.5f);
        Assert.True(c.body.angularVelocity.y > 0, c.body.angularVelocity.ToString());
        InputTest.Release(Keyboard.current, "rightArrow");

        // The hook goes down to its lowest point and back up while the keys are held, with its loop sounds.
        InputTest.Press(Keyboard.current, "pageDown");
        Engine.Run(0.5f);
        Assert.False(Sound("craneRopeLower").Paused);
        Engine.Run(1f);
        Assert.Equal(new Vector3(0, 0, 2), c.hookJoint.targetPosition);
        InputTest.Release(Keyboard.current, "pageDown");
        InputTest.Press(Keyboard.current, "pageUp");
        Engine.Run(0.5f);
        Assert.Equal(1f, c.hookJoint.targetPosition.z, 1);
        Assert.False(Sound("craneRopeUp").Paused);
        InputTest.Release(Keyboard.current, "pageUp");

        // A box in the pliers' trigger is taken on INTERACTION and pulled onto the catch point.
        Engine.Send(c.pliers.gameObject, "OnTriggerStay", box.GetComponentInChildren<Collider>());
        InputTest.Tap(Keyboard.current, "enter");
        Engine.Run(0.5f);
        Assert.Same(box, c.pliers.AttachedLiftableBox);
        Assert.Same(c.pliers.transform, box.transform.parent);
        Assert.Null(box.GetComponent<Rigidbody>());
        Assert.True(Vector3.Distance(c.catchPoint.position, box.transform.position) < 0.01f);

        // Opened again, the pliers drop it with the hook's swing.
        c.hook.velocity = new Vector3(1, 0, 0);
        InputTest.Tap(Keyboard.current, "enter");
        Engine.Step(2);
        Assert.Null(c.pliers.AttachedLiftableBox);
        Assert.Null(box.transform.parent);
        Assert.False(box.IsGrabbed);
        Assert.Equal(new Vector3(1, 0, 0), box.GetComponent<Rigidbody>().velocity);

        InputTest.Tap(Keyboard.current, "backspace");
        Engine.Step(2);
        Assert.Null(c.controller.DrivingPlayer);
        Assert.False(c.controller.ReturnIsOcuppied());
        Assert.Null(player.transform.parent);
        Assert.True(player.GetAnimator().GetBool("StandUp"));
        Assert.True(Sound("craneRopeUp").Paused);
        // The stand-up clip's event hands the player back its legs.
        Engine.Send(player.gameObject, "ReturnToIdle");
        Assert.Equal(Player.PLAYER_STATE.Running, player.GetPlayerState());
    }

    // Bones' drive target at the fork height t: the high limit at 0, the low one at 1.
    static float ForkAngle(Vehicles.CraneParts c) { float x = c.forkBones[0].targetRotation.eulerAngles.x; return x > 180 ? x - 360 : x; }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void CraneForkFollowsTheStickInvertedByTheSettingAndPauseFreezesTheCrane(bool inverted) {
        Vehicles.CraneParts c = null;
        var player = Assert.Single(Level(() => c = Vehicles.Crane(new Vector3(-1, 0, -0.5f), rope: false)).Players);
        GameSettingData.instance.invertedCrane = inverted ? 1 : 0;
        Assert.Equal(-40f, ForkAngle(c), 3);
        Board(player, () => c.controller.ReturnIsOcuppied());

        // The stick's "up" keeps the fork at its top; its "down" lowers it at 1.5 per second.
        string up = inverted ? "downArrow" : "upArrow", down = inverted ? "upArrow" : "downArrow";
        InputTest.Press(Keyboard.current, up);
        Engine.Run(0.3f);
        Assert.Equal(-40f, ForkAngle(c), 3);
        InputTest.Release(Keyboard.current, up);
        InputTest.Press(Keyboard.current, down);
        Engine.Run(0.3f);
        InputTest.Release(Keyboard.current, down);
        Engine.Step();
        Assert.InRange(ForkAngle(c), -8f, 0f);
        Assert.False(Sound("forkliftUp").Paused);

        // Paused, the crane body stops and no input reaches the crane.
        InputTest.Tap(Keyboard.current, "escape");
        Engine.Step();
        Assert.True(c.body.isKinematic);
        Assert.True(Sound("forkliftUp").Paused);
        float angle = ForkAngle(c);
        InputTest.Press(Keyboard.current, down);
        InputTest.Tap(Keyboard.current, "backspace");
        Engine.Run(0.5f);
        InputTest.Release(Keyboard.current, down);
        Assert.Equal(angle, ForkAngle(c));
        Assert.Same(player, c.controller.DrivingPlayer);
        InputTest.Tap(Keyboard.current, "escape");
        Engine.Step();
        Assert.False(c.body.isKinematic);
    }

    [Fact]
    public void RailCraneIsPushedAlongItsRailsUpToTheirEndAndLetGoOnCancel() {
        Vehicles.CraneParts c = null;
        var rails = new Bounds(new Vector3(-1, 0, 0.5f), new Vector3(1, 1, 3));
        var player = Assert.Single(Level(() => c = Vehicles.Crane(new Vector3(-1, 0, -0.5f), rope: false, rails: rails)).Players);
        Assert.True(Shown(player.m_keybindPopUpExtra));
        Assert.True(c.arrows.All(a => a.isPlaying));

        InputTest.Tap(Keyboard.current, "rightShift");
        Assert.True(Engine.RunUntil(() => player.GetPlayerState() == Player.PLAYER_STATE.Pushing, 5));
        Assert.True(c.arrows.All(a => !a.isPlaying));
        Assert.Same(c.controller.transform, player.transform.parent);
        var offset = c.controller.transform.position - player.transform.position;

        InputTest.Press(Keyboard.current, "upArrow");
        Engine.Run(0.25f);
        Assert.Equal(0f, c.controller.transform.position.z, 1);
        Assert.Equal(1f, c.controller.GetComponent<Animator>().GetFloat("Speed"));
        Engine.Run(2f);
        Assert.False(Shown(player.m_keybindPopUpExtra));
        Assert.Equal(new Vector3(-1, 0, 2), c.controller.transform.position);
        Assert.Equal(offset.z, (c.controller.transform.position - player.transform.position).z, 1);
        InputTest.Release(Keyboard.current, "upArrow");

        InputTest.Tap(Keyboard.current, "backspace");
        Engine.Step(2);
        Assert.Equal(Player.PLAYER_STATE.Running, player.GetPlayerState());
        Assert.Null(player.transform.parent);
        InputTest.Press(Keyboard.current, "downArrow");
        Engine.Run(0.5f);
        Assert.Equal(2f, c.controller.transform.position.z);
    }

    // CraneController.Idle: a player near the crane with a box in grab range is left out of the scan, and the driver
    // still drives and jumps off.
    [Fact]
    public void CraneDriverKeepsTheControlsWhileAnotherPlayerNearbyHasABoxInRange() {
        Vehicles.CraneParts c = null;
        var players = Level(() => c = Vehicles.Crane(new Vector3(-1, 0, -0.5f)), coop: true).Players;
        Board(players[0], () => c.controller.ReturnIsOcuppied());
        players[1].transform.position = new Vector3(0, 0, -0.5f);
        players[1].GetGrabBehaviour().currentBoxInRange = Box(new Vector3(0, 0, 0.5f)).GetComponent<ManufacturingPart>();
        Engine.Step();

        InputTest.Press(Keyboard.current, "pageDown");
        Engine.Run(0.5f);
        InputTest.Release(Keyboard.current, "pageDown");
        Assert.True(c.hookJoint.targetPosition.z > 0.5f);
        InputTest.Tap(Keyboard.current, "backspace");
        Engine.Step(2);
        Assert.Null(c.controller.DrivingPlayer);
    }
}
