/*
 * Integration tests for the crane, the rail crane, the forklift, the ship crane and the elevator,
 * each built into a level through the Extra callback that Level passes to LevelScene.Load. The
 * tests drive keys, pad buttons and triggers through InputTest, advance time with Engine.Run and
 * Engine.Step, and read results from component fields, from private fields through Engine.Get,
 * from the recorded FMOD instances and one-shots, and from the recorded Steam achievements. Board
 * is the shared way to seat a driver, and every later step in a test assumes the seat was taken.
 */
using System.Linq;
using FMODUnity;
using Steamworks;
using UniSense;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// J21 vehicles: a player boards with INTERACTION, then the vehicles' own updates drive, lift, grab and dismount.
public class VehiclesTests : GameTest {
    /// <summary>
    /// The Extra callback runs during the load, so the vehicle handle a test captures in it is set
    /// once Level returns. The coop flag spawns a second player, and the 0.1 s run lets the level's
    /// first frames pass before any assertion.
    /// </summary>
    static LevelScene.Level Level(System.Action extra, bool coop = false) {
        GameSettingData.Init();
        var prefab = PlayerPrefab.Create();
        var level = LevelScene.Load(new LevelScene.Options { P2Joined = coop, PlayerPrefab = id => prefab, Extra = extra });
        Engine.Run(0.1f);
        return level;
    }

    /// <summary>
    /// A popup counts as shown only while its private m_popup object is active.
    /// </summary>
    static bool Shown(KeyBindPopup popup) => ((Transform)Engine.Get(popup, "m_popup")).gameObject.activeSelf;
    /// <summary>
    /// Last picks the newest matching instance, so a sound started more than once is checked
    /// through its latest instance. With no match, LINQ's Last throws.
    /// </summary>
    static FMODTest.Event Sound(string path) => FMODTest.Instances.Last(e => e.Path.EndsWith(path));

    static LiftableBox Box(Vector3 at) {
        var box = Object.Instantiate(Boxes.BoxPrefab("Box", 1)).GetComponent<LiftableBox>();
        box.transform.position = at;
        // One step puts the box into the world at its position before the test uses it.
        Engine.Step();
        return box;
    }

    // Walks the player in range to the seat: the prompt, INTERACTION, the walk-in, the sit-down clip.
    static void Board(Player player, System.Func<bool> seated, InputDevice pad = null) {
        // Boarding needs the prompt already up. The pad path taps buttonSouth, the keyboard path
        // taps enter, and the seated check is given 5 s.
        Assert.True(Shown(player.m_keybindPopUp));
        if (pad != null) InputTest.Tap(pad, "buttonSouth");
        else InputTest.Tap(Keyboard.current, "enter");
        Assert.True(Engine.RunUntil(seated, 5));
        Assert.Equal(Player.PLAYER_STATE.Driving, player.GetPlayerState());
    }

    [Fact]
    public void CraneDriverBoardsSteersWorksTheRopeGrabsAndDropsABoxAndJumpsOff() {
        Vehicles.CraneParts c = null;
        // Assert.Single also checks that a non-coop level has exactly one player. The crane is
        // built at (-1, 0, -0.5).
        var player = Assert.Single(Level(() => c = Vehicles.Crane(new Vector3(-1, 0, -0.5f))).Players);
        // The box sits one unit below the catch point, where the pliers can reach it once the
        // contact is sent.
        var box = Box(c.catchPoint.position + Vector3.down);
        Board(player, () => c.controller.ReturnIsOcuppied());
        Assert.Same(player, c.controller.DrivingPlayer);
        Assert.Same(c.seat, player.transform.parent);

        InputTest.Press(Keyboard.current, "rightArrow");
        Engine.Run(0.5f);
        // Holding the right arrow must give the crane body a positive yaw rate.
        Assert.True(c.body.angularVelocity.y > 0, c.body.angularVelocity.ToString());
        InputTest.Release(Keyboard.current, "rightArrow");

        // The hook goes down to its lowest point and back up while the keys are held, with its loop sounds.
        InputTest.Press(Keyboard.current, "pageDown");
        Engine.Run(0.5f);
        Assert.False(Sound("craneRopeLower").Paused);
        Engine.Run(1f);
        // After 1.5 s the hook target is at (0, 0, 2), its lowest point. Then 0.5 s of pageUp
        // brings z back to about 1, checked to one decimal.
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
        // While held, the box has no Rigidbody and sits within 0.01 of the catch point. On release
        // it gets a body again that carries the hook's (1, 0, 0) velocity.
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

        // Backspace dismounts: the driver is cleared, the seat is freed, StandUp is set and the
        // rope loop is paused. The player stays non-Running until ReturnToIdle is sent.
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
        // The setting is written after the load but before boarding, as 1 or 0.
        GameSettingData.instance.invertedCrane = inverted ? 1 : 0;
        // Before any input the fork sits at -40, its high limit.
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
        // After 0.3 s of "down" and one settling step, the angle must lie between -8 and 0, near
        // the low limit of 0.
        Assert.InRange(ForkAngle(c), -8f, 0f);
        Assert.False(Sound("forkliftUp").Paused);

        // Paused, the crane body stops and no input reaches the crane.
        InputTest.Tap(Keyboard.current, "escape");
        Engine.Step();
        Assert.True(c.body.isKinematic);
        Assert.True(Sound("forkliftUp").Paused);
        float angle = ForkAngle(c);
        // Neither the held "down" nor backspace may act while paused. The angle must match exactly
        // and the driver must stay seated.
        InputTest.Press(Keyboard.current, down);
        InputTest.Tap(Keyboard.current, "backspace");
        Engine.Run(0.5f);
        InputTest.Release(Keyboard.current, down);
        Assert.Equal(angle, ForkAngle(c));
        Assert.Same(player, c.controller.DrivingPlayer);
        // A second escape resumes the game, and the body is no longer kinematic.
        InputTest.Tap(Keyboard.current, "escape");
        Engine.Step();
        Assert.False(c.body.isKinematic);
    }

    [Fact]
    public void RailCraneIsPushedAlongItsRailsUpToTheirEndAndLetGoOnCancel() {
        Vehicles.CraneParts c = null;
        // The rail bounds are centred at z 0.5 with a depth of 3, so they span z -1 to 2. Pushing
        // forward must stop the crane at z = 2.
        var rails = new Bounds(new Vector3(-1, 0, 0.5f), new Vector3(1, 1, 3));
        var player = Assert.Single(Level(() => c = Vehicles.Crane(new Vector3(-1, 0, -0.5f), rope: false, rails: rails)).Players);
        // Before anyone pushes, the extra (push) prompt shows and every arrow effect plays. The
        // arrows stop once pushing starts.
        Assert.True(Shown(player.m_keybindPopUpExtra));
        Assert.True(c.arrows.All(a => a.isPlaying));

        InputTest.Tap(Keyboard.current, "rightShift");
        Assert.True(Engine.RunUntil(() => player.GetPlayerState() == Player.PLAYER_STATE.Pushing, 5));
        Assert.True(c.arrows.All(a => !a.isPlaying));
        Assert.Same(c.controller.transform, player.transform.parent);
        // The player is parented to the crane while pushing. This offset is kept so the test can
        // check that the player moves with the crane.
        var offset = c.controller.transform.position - player.transform.position;

        InputTest.Press(Keyboard.current, "upArrow");
        Engine.Run(0.25f);
        // From z -0.5 the crane is at about z 0 after 0.25 s, with the animator's Speed at 1.
        Assert.Equal(0f, c.controller.transform.position.z, 1);
        Assert.Equal(1f, c.controller.GetComponent<Animator>().GetFloat("Speed"));
        Engine.Run(2f);
        // At the rail end the push prompt hides, the crane is held at (-1, 0, 2), and the player
        // keeps the same z offset to it.
        Assert.False(Shown(player.m_keybindPopUpExtra));
        Assert.Equal(new Vector3(-1, 0, 2), c.controller.transform.position);
        Assert.Equal(offset.z, (c.controller.transform.position - player.transform.position).z, 1);
        InputTest.Release(Keyboard.current, "upArrow");

        // After cancelling, the player runs free with no parent, and the down arrow no longer
        // moves the crane off z = 2.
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
        // The second player stands one unit from the crane with a box forced in as its box in
        // range. Even so, the driver's pageDown must still lower the hook past z 0.5, and
        // backspace must still dismount.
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

    // CraneController.Idle: once someone has driven the crane, a pusher letting it go with nobody in the seat stops its drag loop.
    [Fact]
    public void RailCranePushedAfterADriveStopsItsDragSoundWhenLetGo() {
        Vehicles.CraneParts c = null;
        var rails = new Bounds(new Vector3(-1, 0, 0.5f), new Vector3(1, 1, 3));
        var player = Assert.Single(Level(() => c = Vehicles.Crane(new Vector3(-1, 0, -0.5f), rope: false, rails: rails)).Players);
        // Boarding and dismounting first gives the crane a past driver. ReturnToIdle ends the
        // stand-up clip, so the player can push afterwards.
        Board(player, () => c.controller.ReturnIsOcuppied());
        InputTest.Tap(Keyboard.current, "backspace");
        Engine.Step(2);
        Engine.Send(player.gameObject, "ReturnToIdle");
        Engine.Run(0.1f);
        // Exactly one dragging instance must be attached to the crane's transform, and Single
        // fails on none or on two.
        var drag = FMODTest.Instances.Single(e => e.AttachedTo == c.controller.transform && e.Path.EndsWith("draggingPiece"));

        InputTest.Tap(Keyboard.current, "rightShift");
        Assert.True(Engine.RunUntil(() => player.GetPlayerState() == Player.PLAYER_STATE.Pushing, 5));
        Assert.Equal(FMOD.Studio.PLAYBACK_STATE.PLAYING, drag.State);
        // The pause is toggled straight through PauseScreen, and the drag instance must follow it
        // both ways.
        PauseScreen.GetInstance().SetGamePauseState(true);
        Assert.True(drag.Paused);
        PauseScreen.GetInstance().SetGamePauseState(false);
        Assert.False(drag.Paused);                 // the drag sounds again after a pause
        InputTest.Tap(Keyboard.current, "backspace");
        Engine.Step(2);
        Assert.Equal(Player.PLAYER_STATE.Running, player.GetPlayerState());
        // Letting go with nobody in the seat must stop the drag loop, not just pause it.
        Assert.Equal(FMOD.Studio.PLAYBACK_STATE.STOPPED, drag.State);
    }

    /// <summary>
    /// Sitting reads the controller's private isSitting field.
    /// </summary>
    static bool Sitting(Vehicles.ForkliftParts f) => (bool)Engine.Get(f.controller, "isSitting");

    [Fact]
    public void ForkliftDriverBoardsDrivesLiftsABoxWithABuddyOnTheForkAndDismounts() {
        // Achievements are composed before the level loads, so the unlock at fork height is
        // recorded in SteamTest.Achievements.
        AchievementScene.Compose();
        Vehicles.ForkliftParts f = null;
        var players = Level(() => f = Vehicles.Forklift(new Vector3(0, 0, -2)), coop: true).Players;
        // Only the first player's prompt is up here; the second player's stays hidden.
        Assert.False(Shown(players[1].m_keybindPopUp));
        Board(players[0], () => Sitting(f));
        Assert.Same(f.seats[0], players[0].transform.parent);
        // Seat 0 gives a SittingSide of 0 on the driver's animator.
        Assert.Equal(0f, players[0].GetAnimator().GetFloat("SittingSide"));
        Assert.True(f.controller.IsDriving);

        // Forward and left: the wheels pull (the model drives along its -z) and steer; the engine runs up.
        InputTest.Press(Keyboard.current, "upArrow");
        InputTest.Press(Keyboard.current, "leftArrow");
        Engine.Run(0.5f);
        // Both the left wheel and the steering wheel get -750 torque. The right wheel's steer
        // angle is the steering angle negated, and the engine loop volume is 0.3.
        Assert.Equal(-750f, f.wheelL.motorTorque);
        Assert.Equal(-750f, f.steering.motorTorque);
        Assert.True(f.steering.steerAngle > 10, f.steering.steerAngle.ToString());
        Assert.Equal(-f.steering.steerAngle, f.wheelR.steerAngle);
        Assert.Equal(0.3f, Sound("bigCraneTransition").Volume, 3);
        // Holding n for two steps sets 2000 brake torque and cuts the motor torque to 0.
        InputTest.Press(Keyboard.current, "n");
        Engine.Step(2);
        Assert.Equal(2000f, f.wheelL.brakeTorque);
        Assert.Equal(0f, f.wheelL.motorTorque);
        InputTest.Release(Keyboard.current, "n");
        InputTest.Release(Keyboard.current, "upArrow");
        InputTest.Release(Keyboard.current, "leftArrow");

        // The fork goes up with a box on it (its wall collider off) and the second player riding it.
        var box = Box(f.grabCheck.position + Vector3.up * 0.3f);
        // The buddy trigger receives the second player's collider, so that player counts as riding
        // the fork. The achievement must not exist before the fork passes 1.5 in height and must
        // be true after.
        Engine.Send(f.buddy.gameObject, "OnTriggerEnter", players[1].GetComponent<Collider>());
        InputTest.Press(Keyboard.current, "pageUp");
        Engine.Run(0.3f);
        Assert.False(Sound("forkliftDown").Paused);
        // The box contact comes after the fork has started up, and it turns the fork's wall
        // collider off.
        Engine.Send(f.controller.gameObject, "OnTriggerStay", box.GetComponentInChildren<Collider>());
        Assert.False(f.forkWall.enabled);
        Assert.False(SteamTest.Achievements.ContainsKey("TRUST_ME_I_GOT_THIS"));
        Engine.Run(1f);
        Assert.True(f.fork.localPosition.y > 1.5f);
        Assert.True(SteamTest.Achievements["TRUST_ME_I_GOT_THIS"]);
        Engine.Run(1f);
        // About 2.3 s of pageUp brings the fork to its top at (0, 3, -2.2).
        Assert.Equal(new Vector3(0, 3, -2.2f), f.fork.localPosition);
        InputTest.Release(Keyboard.current, "pageUp");

        // Lowered to the bottom, the fork lets the box go.
        InputTest.Press(Keyboard.current, "pageDown");
        Engine.Run(1.2f);
        Assert.False(f.forkWall.enabled);
        Engine.Run(0.6f);
        Assert.Equal(-0.15f, f.fork.localPosition.y, 3);
        Assert.True(f.forkWall.enabled);
        InputTest.Release(Keyboard.current, "pageDown");

        // Dismounting sets 10000 brake torque, more than the 2000 of braking, and stops the engine
        // loop.
        InputTest.Tap(Keyboard.current, "backspace");
        Engine.Step(2);
        Assert.False(f.controller.IsDriving);
        Assert.Null(players[0].transform.parent);
        Assert.True(players[0].GetAnimator().GetBool("StandUp"));
        Assert.Equal(10000f, f.wheelL.brakeTorque);
        Assert.Equal(FMOD.Studio.PLAYBACK_STATE.STOPPED, Sound("bigCraneTransition").State);
    }

    // ForkliftController.Idle: a wall between the body and the seat keeps the driver in (the seat's prompt plays).
    [Fact]
    public void ForkliftDriverCannotClimbOffIntoAWall() {
        Vehicles.ForkliftParts f = null;
        var player = Assert.Single(Level(() => f = Vehicles.Forklift(new Vector3(0, 0, -2))).Players);
        Board(player, () => Sitting(f));
        // The wall is built at x -0.5 beside the body, on the MainLevel layer. Backspace must then
        // set Obstruction on seat 0's prompt only, and the driver stays seated.
        Engine.Build(() => {
            var wall = LevelScene.Child(null, "Wall", new Vector3(-0.5f, 0.2f, -2)).AddComponent<BoxCollider>();
            wall.gameObject.layer = LayerMask.NameToLayer("MainLevel");
            wall.size = new Vector3(0.2f, 1, 1);
        });
        InputTest.Tap(Keyboard.current, "backspace");
        Engine.Step(2);
        Assert.True(f.obstruction[0].GetBool("Obstruction"));
        Assert.False(f.obstruction[1].GetBool("Obstruction"));
        Assert.True(f.controller.IsDriving);
        Assert.Same(f.seats[0], player.transform.parent);
    }

    [Fact]
    public void PadDriverDrivesOnTheTriggersAndAFallResetsTheForkliftWithEngineAndHapticsOff() {
        // A virtual DualSense pad is added. Boarding with it must set the right trigger's effect
        // to Section, and the effect must be back to Normal one step after the reset.
        var pad = InputTest.Add<DualSenseGamepadHID>("DualSenseGamepadHID");
        Vehicles.ForkliftParts f = null;
        RespawnZone water = null;
        var player = Assert.Single(Level(() => {
            f = Vehicles.Forklift(new Vector3(0, 0, -2));
            water = LevelScene.Child(null, "Water", new Vector3(0, -5, 0)).AddComponent<RespawnZone>();
        }).Players);
        Board(player, () => Sitting(f), pad);
        Assert.Equal(DualSenseTriggerEffectType.Section, pad.gamepadState.RightTrigger.Value.EffectType);

        // A full right trigger with 0.4 left trigger must give -450 motor torque, against the -750
        // of a full key press.
        InputTest.Set(pad, "rightTrigger", 1f);
        InputTest.Set(pad, "leftTrigger", 0.4f);
        Engine.Run(0.3f);
        Assert.Equal(-450f, f.wheelL.motorTorque, 1);
        Assert.True(Sound("bigCraneTransition").Volume > 0.2f);
        // A box taken on the raised fork: the fork's wall is off until the box is let go, or the forklift is reset.
        var box = Box(f.grabCheck.position + Vector3.up * 0.3f);
        // The right shoulder raises the fork before the box contact is sent.
        InputTest.Press(pad, "rightShoulder");
        Engine.Run(0.2f);
        Engine.Send(f.controller.gameObject, "OnTriggerStay", box.GetComponentInChildren<Collider>());
        Assert.False(f.forkWall.enabled);

        // The forklift is moved to y -5, rolled 90° and given a falling velocity before the
        // water's trigger fires. The reset must return it to its start (0, 0, -2) with zero
        // rotation and velocity, 1000 brake torque and no motor torque.
        f.controller.transform.position = new Vector3(3, -5, 0);
        f.controller.transform.eulerAngles = new Vector3(0, 0, 90);
        f.body.velocity = new Vector3(0, -3, 0);
        Engine.Send(water.gameObject, "OnTriggerEnter", f.controller.GetComponent<Collider>());
        Assert.Equal(new Vector3(0, 0, -2), f.controller.transform.position);
        Assert.Equal(Vector3.zero, f.controller.transform.eulerAngles);
        Assert.Equal(Vector3.zero, f.body.velocity);
        Assert.Equal(1000f, f.wheelL.brakeTorque);
        Assert.Equal(0f, f.wheelL.motorTorque);
        // The reset also ejects the driver as Dead, stops the engine loop and turns the fork wall
        // back on.
        Assert.False(f.controller.IsDriving);
        Assert.Equal(Player.PLAYER_STATE.Dead, player.GetPlayerState());
        Assert.Null(player.transform.parent);
        Assert.Equal(FMOD.Studio.PLAYBACK_STATE.STOPPED, Sound("bigCraneTransition").State);
        Assert.True(Sound("forkliftDown").Paused);   // the fork loop stops with no driver to hold it up
        Assert.True(f.forkWall.enabled);
        Engine.Step();
        Assert.Equal(DualSenseTriggerEffectType.Normal, pad.gamepadState.RightTrigger.Value.EffectType);
    }

    /// <summary>
    /// Targets rotate about y only, by the given yaw.
    /// </summary>
    static ShipCrane.CraneTarget Target(Vector3 at, float yaw, float delay, float duration) =>
        new ShipCrane.CraneTarget { targetPosition = at, targetRotation = Quaternion.Euler(0, yaw, 0), delay = delay, duration = duration };

    // The ship crane (GoToNextTarget, as the level's events call it): a call while it moves is ignored; after the last
    // target it goes back to the first.
    [Fact]
    public void ShipCraneWaitsItsDelayMovesToTheNextTargetAndWrapsAround() {
        ShipCrane crane = null;
        ConveyorLamp lamp = null;
        // The crane starts on the first target at (0, 0, 10). The second target is at (4, 0, 10)
        // with yaw 90, a delay of 1 and a duration of 2.
        Level(() => crane = Vehicles.ShipCrane(out lamp, Target(new Vector3(0, 0, 10), 0, 0, 1), Target(new Vector3(4, 0, 10), 90, 1, 2)));
        var body = crane.transform.Find("Body");
        var fx = lamp.transform.GetChild(0).gameObject;
        Assert.Equal(new Vector3(0, 0, 10), body.position);
        Assert.False(fx.activeSelf);

        // The first call waits its 1 s delay: at 0.5 s the crane has not moved but the lamp effect
        // is on. At 2.0 s it is 1 s into its 2 s move, at x ≈ 2.
        crane.GoToNextTarget();
        Engine.Run(0.5f);
        Assert.Equal(new Vector3(0, 0, 10), body.position);
        Assert.True(fx.activeSelf);
        Engine.Run(1.5f);
        Assert.Equal(FMOD.Studio.PLAYBACK_STATE.PLAYING, Sound("bigCraneTransition").State);
        Assert.Equal(2f, body.position.x, 1);
        // This call comes mid-move and is ignored. By 3.1 s the crane has arrived at yaw 90, the
        // lamp is off, the loop is stopped and exactly one stop one-shot has played.
        crane.GoToNextTarget();
        Engine.Run(1.1f);
        Assert.Equal(new Vector3(4, 0, 10), body.position);
        Assert.Equal(90f, body.eulerAngles.y, 2);
        Assert.False(fx.activeSelf);
        Assert.Equal(FMOD.Studio.PLAYBACK_STATE.STOPPED, Sound("bigCraneTransition").State);
        Assert.Single(FMODTest.OneShots, o => o.Path.EndsWith("bigCraneStop"));

        // After the last target the next call wraps to the first, which has no delay and a 1 s
        // duration, so the crane is back at (0, 0, 10) by 1.1 s.
        crane.GoToNextTarget();
        Engine.Run(1.1f);
        Assert.Equal(new Vector3(0, 0, 10), body.position);
    }

    [Fact]
    public void ElevatorRunsBetweenItsPointsWaitingAtEachEndAndStopsWhenTheNextStageStarts() {
        Elevator elevator = null;
        // The cart waits at (0, 0, 10) through 1.8 s, is near y 2 at 4.5 s with the loop playing,
        // and reaches y 4 by 7.5 s with the loop stopped. By 10 s it is on its way back down,
        // between y 3 and 3.9.
        var level = Level(() => elevator = Vehicles.Elevator(new Vector3(0, 0, 10), new Vector3(0, 4, 10)));
        var cart = elevator.transform.Find("Cart");
        Engine.Run(1.8f);
        Assert.Equal(new Vector3(0, 0, 10), cart.position);
        Engine.Run(2.7f);
        Assert.InRange(cart.position.y, 1.8f, 2.2f);
        Assert.Equal(FMOD.Studio.PLAYBACK_STATE.PLAYING, Sound("bigCraneTransition").State);
        Engine.Run(3f);
        Assert.Equal(new Vector3(0, 4, 10), cart.position);
        Assert.Equal(FMOD.Studio.PLAYBACK_STATE.STOPPED, Sound("bigCraneTransition").State);
        Engine.Run(2.5f);
        Assert.InRange(cart.position.y, 3f, 3.9f);

        // The stage is cleared and the player goes through its door: the next stage starts and the elevator stops.
        for (int i = 0; i < 3; i++) {
            GameManager.ReturnCurrentLevelStage().boxesShipped++;
            LevelProgressBar.instance.Refresh(level.Conveyors[0].transform);
        }
        Engine.Run(2);
        var leave = (System.Collections.Generic.List<LevelStage.LeavingTarget>)Engine.Get(level.Stages[0], "leavingTargets");
        level.Players[0].transform.position = leave[0].m_stageLeavePoint.position;
        Assert.True(Engine.RunUntil(() => level.Stages[1].GetIsStageStarted(), 10));
        // Once stage 1 has started, the cart must hold this position for 3 s with its loop
        // stopped.
        var stopped = cart.position;
        Engine.Run(3f);
        Assert.Equal(stopped, cart.position);
        Assert.Equal(FMOD.Studio.PLAYBACK_STATE.STOPPED, Sound("bigCraneTransition").State);
    }
}
