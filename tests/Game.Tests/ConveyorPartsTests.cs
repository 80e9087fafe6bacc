/*
 * Tests for the conveyor parts: pulled pieces, pushed stations, the spring, and rotators spinning
 * players and parts. Each test builds a one-stage level through Level and gets references to the
 * parts it creates inside the conveyor callback. Keyboard taps followed by engine steps and timed
 * runs move each part through its states, from IDLE to AWAITING_PLACEMENT or CONSTRUCTING to
 * PLACED or DRIVEN. The tests then assert on states, transforms and private fields read through
 * Engine.Get. PullOntoPlacement and PushedOntoPlacement hold the grab-and-carry steps that several
 * tests share. The mission index shows how far the objectives have advanced.
 */
using Steamworks;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static EventTracker.GameEvent.EVENT_TYPE;
using State = InteractableObject.OBJECT_STATE;

// J20 conveyor parts: pulled and pushed onto placements, rotated and installed, sat at and driven, the rotator, the spring.
public class ConveyorPartsTests : GameTest {
    // A one-stage level whose conveyor gets the parts; objectives, if given, each wait for one event.
    static LevelScene.Level Level(System.Action<Transform> parts, params EventTracker.GameEvent.EVENT_TYPE[] events) {
        // The prefabs are registered before LevelScene.Load so that the ConveyorParts factories
        // called from the stage callback can find them.
        ConveyorParts.RegisterPrefabs();
        // The stage callback looks up the "Conveyor" child of the stage object, and every part the
        // caller creates is built there while the level loads.
        var o = new LevelScene.Options { Boxes = new[] { 3 }, Stage = (s, i) => parts(s.transform.Find("Conveyor")) };
        // STAGE_CLEARED is appended after the given events, so four events give five objectives.
        // Once all four have fired, the current objective index is 4, and the level is still
        // waiting on the stage clear.
        if (events.Length > 0) o.Objectives = events.Append(STAGE_CLEARED).Select(e => LevelScene.Objective(false, e)).ToList();
        var l = LevelScene.Load(o);
        // Two frames let the players and parts run their first updates before the test sends
        // input.
        Engine.Step(2);
        return l;
    }

    /// <summary>
    /// The extra step lets the game read the press-and-release before the caller checks anything.
    /// </summary>
    static void Tap(string key) { InputTest.Tap(Keyboard.current, key); Engine.Step(); }

    // Grabs the part, pulls it along next to the placement and moves it onto it.
    static void PullOntoPlacement(Player p, PullableObject part) {
        // The first Enter grabs the nearby part. The player then needs time to reach the Pulling
        // state, so the wait can take up to 3 seconds.
        Tap("enter");
        Assert.True(Engine.RunUntil(() => p.GetPlayerState() == Player.PLAYER_STATE.Pulling, 3));
        // The player is teleported to (0, 0, 1), right next to the placement that every caller
        // creates at (0, 0, -2). The 1.1-second run lets the part settle behind the player.
        p.transform.position = new Vector3(0, 0, 1);
        Engine.Run(1.1f);
        // A second Enter, now near a free placement, moves the part onto it instead of cancelling
        // the pull.
        Tap("enter");
        Assert.True(Engine.RunUntil(() => part.interactableObject.objState == State.AWAITING_PLACEMENT, 3));
    }

    [Fact]
    public void PulledPartIsRotatedAndInstalledOnAFreePlacement() {
        PullableObject part = null; Placement place = null;
        // With the four events given, the objectives are GRAB, PREPARE_PLACE, ROTATE, PLACE, then
        // STAGE_CLEARED.
        var l = Level(c => { place = ConveyorParts.Placement(c, new Vector3(0, 0, -2)); part = ConveyorParts.Pullable("Belt", new Vector3(-1, 0, -1)); },
            GRAB, PREPARE_PLACE, ROTATE, PLACE);
        var p = l.Players[0];
        Tap("enter");
        Assert.True(Engine.RunUntil(() => p.GetPlayerState() == Player.PLAYER_STATE.Pulling, 3));
        // Only GRAB has fired so far, so the index has moved from 0 to 1.
        Assert.Equal(1, l.Mission.GetCurrentObjectiveIndex());

        p.transform.position = new Vector3(0, 0, 1);   // pulled along next to the placement
        Engine.Run(1.1f);
        Tap("enter");
        Assert.True(Engine.RunUntil(() => part.interactableObject.objState == State.AWAITING_PLACEMENT, 3));
        // The part only takes further input once it has been marked ready for construction, which
        // the test triggers here by hand.
        part.SetReadyForConstruction();                  // the animator's event
        // The "l" key is held for one frame and then released. The assertions further down expect
        // this single press to turn the part to 90 degrees about y.
        InputTest.Press(Keyboard.current, "l");
        Engine.Step();
        InputTest.Release(Keyboard.current, "l");
        // The half-second run lets the rotation finish before Enter confirms the placement.
        Engine.Run(0.5f);
        Tap("enter");
        Engine.Step();

        Assert.Equal(State.PLACED, part.interactableObject.objState);
        // When placed, the part snaps exactly onto the placement's world position.
        Assert.Equal(place.transform.position, part.transform.position);
        Assert.Equal(90f, part.transform.eulerAngles.y, 2);
        // Index 4 means GRAB, PREPARE_PLACE, ROTATE and PLACE have all fired. Only STAGE_CLEARED
        // is left.
        Assert.Equal(4, l.Mission.GetCurrentObjectiveIndex());
        // The installed part's renderer must join the conveyor's private renderer list.
        Assert.Contains(part.GetComponentInChildren<Renderer>(), (List<Renderer>)Engine.Get(l.Conveyors[0], "m_conveyerRenderers"));
        Assert.Equal(Player.PLAYER_STATE.Running, p.GetPlayerState());
    }

    [Fact]
    public void PieceWithoutABeltOfItsOwnIsPlacedAndInstalledToo() {
        PullableObject part = null;
        // track: false builds the "Plate" without a belt of its own.
        var l = Level(c => { ConveyorParts.Placement(c, new Vector3(0, 0, -2)); part = ConveyorParts.Pullable("Plate", new Vector3(-1, 0, -1), track: false); });
        PullOntoPlacement(l.Players[0], part);
        // This part is placed without any rotation: marking it ready and pressing one Enter is
        // enough.
        part.SetReadyForConstruction();
        Tap("enter");
        Assert.Equal(State.PLACED, part.interactableObject.objState);
    }

    [Fact]
    public void PlacementOnAMovingBeltSendsThePlayerToWhereItsStandingPointsAreNow() {
        Placement place = null;
        var l = Level(c => place = ConveyorParts.Placement(c, new Vector3(0, 0, -2)));
        var p = l.Players[0];
        // The placement records the positions of its standing points at this moment.
        place.SetReadyForPlacement(true, false, p);                   // a part brought near: the points are read
        place.transform.parent.position += Vector3.right * 10;        // the belt carries the placement on
        // Construction starts only after the move, so the check shows the standing position comes
        // from the children's current positions, not from the ones recorded before.
        place.PlacementIsConstructing(p);
        // The expected positions are read after the 10-unit move, so a value recorded before the
        // move would fail this check.
        Assert.Contains(place.CurrentStandingPos, new[] { place.transform.GetChild(0).position, place.transform.GetChild(1).position });
    }

    [Fact]
    public void CancelledPartGoesBackToIdleFreeingItsPlacementAndARespawnPutsItBack() {
        PullableObject part = null; Placement place = null;
        var l = Level(c => { place = ConveyorParts.Placement(c, new Vector3(0, 0, -2)); part = ConveyorParts.Pullable("Belt", new Vector3(-1, 0, -1)); });
        var p = l.Players[0];
        // The grab placeholder is kept before any grab so its child count can be checked after the
        // cancel.
        var grab = part.m_grabPlaceholder;
        Tap("enter");
        Assert.True(Engine.RunUntil(() => p.GetPlayerState() == Player.PLAYER_STATE.Pulling, 3));
        Assert.Null(part.transform.parent.parent);                  // hangs from its grab point
        Tap("enter");                                                // no placement near: cancel
        // Pressing Enter again with no free placement in reach cancels the pull at once, with no
        // extra step.
        Assert.Equal(State.IDLE, part.interactableObject.objState);
        // The cancelled part is detached from the grab point and sits at the scene root again.
        Assert.Null(part.transform.parent);
        // The grab placeholder is back to two children.
        Assert.Equal(2, grab.childCount);
        Assert.Equal(Player.PLAYER_STATE.Running, p.GetPlayerState());

        // A few steps separate the attempts, so the earlier tap does not carry into the next grab.
        Engine.Step(3);
        Tap("enter");
        Assert.True(Engine.RunUntil(() => p.GetPlayerState() == Player.PLAYER_STATE.Pulling, 3));
        // The grab point is the part's parent while it is pulled, so that is where the joint-break
        // message goes.
        Engine.Send(part.transform.parent.gameObject, "OnJointBreak");   // pulled too hard, the grab point's joint breaks
        Assert.Equal(State.IDLE, part.interactableObject.objState);
        Assert.Equal(Player.PLAYER_STATE.Running, p.GetPlayerState());

        Engine.Step(3);
        PullOntoPlacement(p, part);
        // While the part waits on the only placement, that placement is no longer listed as
        // available.
        Assert.Empty(Placement.ReturnAvailablePlacements());
        part.SetReadyForConstruction();
        // Backspace cancels at the placement. The next asserts check that the part returns to idle
        // and that its placement is listed as free again.
        Tap("backspace");
        Assert.Equal(State.IDLE, part.interactableObject.objState);
        Assert.Same(place, Assert.Single(Placement.ReturnAvailablePlacements()));
        Assert.Equal(Player.PLAYER_STATE.Running, p.GetPlayerState());

        // This is the spawn position the factory gave the part.
        var start = new Vector3(-1, 0, -1);
        part.transform.position = new Vector3(3, -4, 2);              // fell into the water
        var zone = new GameObject("Water").AddComponent<RespawnZone>();
        // The RespawnZone gets the trigger message with the part's MeshCollider, the same shape a
        // physics overlap would deliver.
        Engine.Send(zone.gameObject, "OnTriggerEnter", part.GetComponentInChildren<MeshCollider>());
        Assert.Equal(start, part.transform.position);
        Assert.Equal(State.IDLE, part.interactableObject.objState);
    }

    [Fact]
    public void SpringIsTunedWithUpAndDownInstalledAndShootsAFreeBox() {
        PullableObject part = null; ConveyorSpring spring = null;
        var l = Level(c => {
            ConveyorParts.Placement(c, new Vector3(0, 0, -2));
            part = ConveyorParts.Pullable("Spring", new Vector3(-1, 0, -1));
            spring = ConveyorParts.Spring(part);
        });
        var p = l.Players[0];
        int shots = 0;
        ((UnityEngine.Events.UnityEvent)Engine.Get(spring, "OnShoot")).AddListener(() => shots++);
        PullOntoPlacement(p, part);
        var line = (LineRenderer)Engine.Get(spring, "m_lineTrajectory");
        // The trajectory line is shown while the spring waits on its placement.
        Assert.True(line.enabled);

        // PageUp is held for one second and then pageDown for half a second. The resulting power
        // and meter fill are read after one more step.
        InputTest.Press(Keyboard.current, "pageUp");
        Engine.Run(1f);
        InputTest.Release(Keyboard.current, "pageUp");
        InputTest.Press(Keyboard.current, "pageDown");
        Engine.Run(0.5f);
        InputTest.Release(Keyboard.current, "pageDown");
        Engine.Step();
        float power = (float)Engine.Get(spring, "shootingPower");
        Assert.Equal(1125f, power, 0);                                // from 1000 up by a quarter of 500
        // The power meter's fill of 0.25 matches the quarter of the 500-point span noted on the
        // power check.
        Assert.Equal(0.25f, ((RotationUI.KeyboardRotationUI)Engine.Get(RotationUI.ReturnRotationUIByPlayer(p), "keyboardRotationUI")).m_PowerfillImage.fillAmount, 3);
        // The trajectory is drawn with 20 points.
        Assert.Equal(20, line.positionCount);

        part.SetReadyForConstruction();
        Tap("enter");
        Assert.Equal(State.PLACED, part.interactableObject.objState);
        // Once the spring is installed, its trajectory preview is hidden.
        Assert.False(line.enabled);
        Assert.True(((Animator)Engine.Get(spring, "m_animator")).GetBool("Installed"));

        // Two one-level boxes are made at the same spot: one is set up as a carried box, the other
        // stays free.
        var held = Object.Instantiate(Boxes.BoxPrefab("Box", 1), new Vector3(0, 1, 2), Quaternion.identity);
        var box = Object.Instantiate(Boxes.BoxPrefab("Box", 1), new Vector3(0, 1, 2), Quaternion.identity);
        Engine.Step();
        // A kinematic rigidbody is how this test represents a box held in a player's hands.
        held.m_rigidbody.isKinematic = true;                          // in a player's hands
        // The held box's own "Collider" child is what enters the spring's trigger. Because the box
        // is kinematic, it must not set off a shot.
        Engine.Send(spring.gameObject, "OnTriggerEnter", held.transform.Find("Collider").GetComponent<Collider>());
        Assert.Equal(0, shots);
        var crate = Boxes.Child(null, "Crate");                        // on the box layer, but no liftable box
        // The crate gets a "Collider" child made by Boxes.Child with "Box", plus a fresh
        // BoxCollider.
        Engine.Send(spring.gameObject, "OnTriggerEnter", Boxes.Child(crate.transform, "Collider", "Box").AddComponent<BoxCollider>());
        // Running 0.2 seconds shows that no delayed shot follows either.
        Engine.Run(0.2f);
        Assert.Equal(0, shots);
        // Only the free, non-kinematic box fires the spring, and it fires exactly once.
        Engine.Send(spring.gameObject, "OnTriggerEnter", box.transform.Find("Collider").GetComponent<Collider>());
        Assert.Equal(1, shots);
        // The expected force combines 1.3 up with half of the part's forward vector, all scaled by
        // the tuned power and 0.86. With power 1125 that is 967.5 times the summed direction.
        var force = (Vector3.up * 0.3f + Vector3.up + part.transform.forward / 2) * power * 0.86f;
        // The expected velocity is that force times Time.fixedDeltaTime, divided by the box's
        // mass.
        Assert.Equal(force * Time.fixedDeltaTime / box.m_rigidbody.mass, box.m_rigidbody.velocity);
        Assert.True(((Animator)Engine.Get(spring, "m_animator")).GetBool("Shoot"));
    }

    // A station of type T pushed from beside the player onto the conveyor's placement and settled there.
    static (LevelScene.Level, PushableObject, Placement) PushedOntoPlacement<T>(PushableObject.PUSHABLE_TYPE type, bool elsewhereIsCorrect = false, params EventTracker.GameEvent.EVENT_TYPE[] events) where T : DriveableConveyor {
        // Locals capture the station and placement made inside the stage callback, so the helper
        // can return them.
        PushableObject push = null; Placement place = null;
        var l = Level(c => {
            place = ConveyorParts.Placement(c, new Vector3(0, 0, -2));
            // The station starts at (-1, 0, -0.8), within reach of the player.
            push = ConveyorParts.Station<T>(new Vector3(-1, 0, -0.8f), type);
            // Pointing m_correctPlace at another child of the conveyor makes the placement it
            // actually lands on count as wrong. The final check of the helper asserts exactly
            // that.
            if (elsewhereIsCorrect) push.GetComponent<T>().Set("m_correctPlace", LevelScene.Child(c.gameObject, "TheRightSpot").transform);   // tutorial only
        }, events);
        var p = l.Players[0];
        Tap("enter");
        Assert.True(Engine.RunUntil(() => p.GetPlayerState() == Player.PLAYER_STATE.Pushing, 3));
        // While pushed, the station is parented to the player and moves with them.
        Assert.Same(p.transform, push.transform.parent);
        Assert.All((Collider[])Engine.Get(push.GetComponent<T>(), "m_barrierColliders"), b => Assert.False(b.enabled));   // not in the pusher's way
        // The player moves by the offset from the station to the placement, plus 0.3 along x. This
        // leaves the station just beside the placement instead of on it.
        p.transform.position += place.transform.position - push.transform.position + new Vector3(0.3f, 0, 0);   // pushed next to it
        Engine.Run(1.1f);
        Tap("enter");
        // Enter starts construction immediately, but the station only reaches PLACED later.
        Assert.Equal(State.CONSTRUCTING, push.ReturnInteractable().objState);
        Engine.Run(0.5f);
        Assert.Equal(State.CONSTRUCTING, push.ReturnInteractable().objState);   // waits for the animation
        // This call stands in for the animation event that ends construction.
        push.SetPlacedAfterAnimation();
        Engine.Step();
        Assert.Equal(State.PLACED, push.ReturnInteractable().objState);
        // When placed, the station snaps exactly onto the placement's position.
        Assert.Equal(place.transform.position, push.transform.position);
        Assert.Equal(!elsewhereIsCorrect, place.CheckIfPlacedCorrectly());
        // The half-second run lets the station settle before the tests sit at it.
        Engine.Run(0.5f);
        return (l, push, place);
    }

    /// <summary>
    /// The box is made half a unit above and 1.5 units behind the station, empty and folded or not.
    /// After one step, it gets a trigger-enter with the station's BoxTarget collider, as if it had
    /// reached the station.
    /// </summary>
    static ManufacturingPart BoxArrives(PushableObject station, bool folded) {
        var box = Object.Instantiate(Boxes.BoxPrefab("Box", 1, folded: folded, filled: false), station.transform.position + new Vector3(0, 0.5f, -1.5f), Quaternion.identity);
        Engine.Step();
        Engine.Send(box.gameObject, "OnTriggerEnter", station.transform.Find("BoxTarget").GetComponent<Collider>());
        return box;
    }

    [Fact]
    public void PushedStationIsPlacedThenSatAtFoldsABoxAndIsLeft() {
        // The objectives are GRAB, PLACE, then the appended STAGE_CLEARED.
        var (l, push, place) = PushedOntoPlacement<PackingConveyor>(PushableObject.PUSHABLE_TYPE.PACKING, false, GRAB, PLACE);
        var p = l.Players[0];
        var station = push.GetComponent<PackingConveyor>();
        Animator entry = (Animator)Engine.Get(station, "m_barrierEntryAnimator"), exit = (Animator)Engine.Get(station, "m_barrierExitAnimator");
        // Index 2 shows that GRAB and PLACE have both fired during the push.
        Assert.Equal(2, l.Mission.GetCurrentObjectiveIndex());
        // The barrier colliders that were turned off during the push are enabled again once the
        // station is placed.
        Assert.All((Collider[])Engine.Get(station, "m_barrierColliders"), b => Assert.True(b.enabled));
        Assert.True(exit.GetBool("IsOpened"));

        // Right Shift sits the player at the placed station. The next asserts check the Driving
        // and DRIVEN states and that the entry barrier opens.
        Tap("rightShift");
        Assert.True(Engine.RunUntil(() => station.isSitting, 3));
        Assert.Equal(Player.PLAYER_STATE.Driving, p.GetPlayerState());
        Assert.Equal(State.DRIVEN, push.ReturnInteractable().objState);
        Assert.True(entry.GetBool("IsOpened"));
        // The station's prompt shows "ENT" as its key binding text.
        Assert.Equal("ENT", ((TMPro.TextMeshProUGUI)Engine.Get(station.m_indication, "m_keybindText")).text);

        var box = BoxArrives(push, false);
        Assert.Same(box, station.m_boxTarget);
        // Once a box is held at the station, the entry barrier closes, so no second box can come
        // in.
        Assert.False(entry.GetBool("IsOpened"));
        Engine.Run(0.5f);
        Assert.True(box.boxIsReadyForAction);
        // The box waits at the station while the game is paused and unpaused. The next assertion
        // checks that it stays kinematic afterwards.
        PauseScreen.GetInstance().SetGamePauseState(true);           // a pause while the box waits at the station
        PauseScreen.GetInstance().SetGamePauseState(false);
        Assert.True(box.m_rigidbody.isKinematic);
        // Half a second after the box arrived, the prompt's fill is between 0.1 and 0.3.
        Assert.InRange(((UnityEngine.UI.Image)Engine.Get(station.m_indication, "m_fill")).fillAmount, 0.1f, 0.3f);
        Tap("enter");
        // Enter folds the box and releases it from the station straight away.
        Assert.True(box.boxFolded);
        Assert.Null(station.m_boxTarget);
        Assert.True(((Animator)Engine.Get(station, "m_wrapperAnimator")).GetBool("Wrap"));
        // The exit stays closed while the wrap plays, then opens again after 0.7 seconds.
        Assert.False(exit.GetBool("IsOpened"));
        Engine.Run(0.7f);
        Assert.True(exit.GetBool("IsOpened"));

        // Backspace gets the player up. After 0.6 seconds they run free and unparented, the
        // station is back to PLACED, and the entry stays shut.
        Tap("backspace");
        Engine.Run(0.6f);
        Assert.Equal(Player.PLAYER_STATE.Running, p.GetPlayerState());
        Assert.Null(p.transform.parent);
        Assert.Equal(State.PLACED, push.ReturnInteractable().objState);
        Assert.False(entry.GetBool("IsOpened"));
    }

    [Fact]
    public void FillerStationSendsAnUnfilledBoxOnAfterItsTimeAndFillsTheNextOnAClick() {
        // The Steam stats must be set up here, because filling a box changes STAT_MASTER_BOXER.
        AchievementScene.Compose();
        var (l, push, _) = PushedOntoPlacement<FillerConveyor>(PushableObject.PUSHABLE_TYPE.FILLER);
        var station = push.GetComponent<FillerConveyor>();
        var exit = (Animator)Engine.Get(station, "m_barrierExitAnimator");
        Tap("rightShift");
        Assert.True(Engine.RunUntil(() => station.isSitting, 3));

        // The first box arrives folded, which is the form the filler takes. Nobody presses Enter
        // for it.
        var late = BoxArrives(push, true);
        Engine.Run(0.5f);
        // The exit is closed by hand, so reopening it can only come from the station once the
        // box's time is up.
        exit.SetBool("IsOpened", false);
        // After DriveableConveyor.TARGET_TIMER the unfilled box is let go, and the exit opens to
        // send it on.
        Engine.Run(DriveableConveyor.TARGET_TIMER);
        Assert.Null(station.m_boxTarget);
        Assert.False(late.boxFilled);
        Assert.True(exit.GetBool("IsOpened"));

        var box = BoxArrives(push, true);
        Engine.Run(0.5f);
        Tap("enter");
        Assert.True(box.boxFilled);
        Assert.Equal(1, SteamTest.IntStats["STAT_MASTER_BOXER"]);   // only the filled box counts
        var foam = (Transform)Engine.Get(station, "m_foamFill");
        // The foam is expected at local y = -0.03 once the 1.1-second run has passed.
        Engine.Run(1.1f);
        Assert.Equal(-0.03f, foam.localPosition.y, 3);
        Assert.True(exit.GetBool("IsOpened"));

        Tap("backspace");
        Engine.Run(0.6f);
        // After the player leaves, the station's screens are set inactive.
        Assert.True(((Animator)Engine.Get(station, "m_screensAnimator")).GetBool("Inactive"));
    }

    [Fact]
    public void TutorialStationOnAnotherSpotThanItsOwnShowsTheNotCorrectDialog() {
        // The helper is passed true, so the station's correct spot is elsewhere and the placement
        // check fails.
        PushedOntoPlacement<DriveableConveyor>(PushableObject.PUSHABLE_TYPE.SIMPLE, true);
        Assert.True(Dialog.isDialogEnabled);
        // The dialog shows the NOT_CORRECT phrase array as its custom text.
        Assert.Equal(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.NOT_CORRECT), Engine.Get(Object.FindObjectOfType<Dialog>(), "customDialog"));
    }

    [Fact]
    public void RotatorSpinsPlayersAndPartsOnItAndLetsThemGoWhenItSettles() {
        Rotator rot = null; PushableObject push = null; RotatorDetection detection = null;
        var l = Level(c => {
            rot = ConveyorParts.Rotator(new Vector3(-1, 0, -2));
            push = ConveyorParts.Station<DriveableConveyor>(new Vector3(-1, 0, -1.2f), PushableObject.PUSHABLE_TYPE.SIMPLE);
            // The detection object belongs to the station and reports the rotators it overlaps.
            detection = ConveyorParts.Detection(push);
        });
        var p = l.Players[0];
        // Sending the player's collider to the rotator's trigger puts the player on it.
        Engine.Send(rot.gameObject, "OnTriggerEnter", p.GetComponent<Collider>());
        // The detection receives the rotator's collider, which links the station to that rotator.
        Engine.Send(detection.gameObject, "OnTriggerEnter", rot.GetComponent<Collider>());
        // Pressing right starts the spin. From this moment the player and the station are parented
        // to the rotator.
        rot.RotateRight(true);
        Assert.Equal(Player.PLAYER_STATE.Spinning, p.GetPlayerState());
        Assert.Same(rot.transform, p.transform.parent);
        Assert.False(p.enablePlayerMovement);
        Assert.True(push.ReturnInteractable().isSpinning);
        Assert.Same(rot.transform, push.transform.parent);
        // The station's detection object is turned off while it spins.
        Assert.False(detection.gameObject.activeSelf);

        rot.RotateLeft(false);                                   // the other side's release changes nothing
        Engine.Run(0.5f);
        Assert.Equal(Player.PLAYER_STATE.Spinning, p.GetPlayerState());
        // After half a second the rotator is partway through its turn, between 60 and 170 degrees.
        Assert.InRange(rot.transform.eulerAngles.y, 60f, 170f);
        // The station started at local z beyond 0.8 and has moved toward the rotator's centre.
        Assert.True(push.transform.localPosition.z < 0.8f);          // drawn to the middle

        // Releasing the same side that started the spin lets it finish at the next quarter turn.
        rot.RotateRight(false);
        // After 1.2 seconds the rotator rests at 90 degrees. Player and station are then released
        // and their detection is turned back on.
        Engine.Run(1.2f);
        Assert.Equal(90f, rot.transform.eulerAngles.y, 2);                  // the next quarter turn
        Assert.Equal(Player.PLAYER_STATE.Running, p.GetPlayerState());
        Assert.Null(p.transform.parent);
        Assert.True(p.enablePlayerMovement);
        Assert.False(push.ReturnInteractable().isSpinning);
        Assert.True(detection.gameObject.activeSelf);
    }

    [Fact]
    public void PartLeavingOneOfTwoOverlappingRotatorsStaysOnTheOtherUntilItLeavesThatToo() {
        Rotator a = null, b = null; RotatorDetection detection = null;
        Level(c => {
            a = ConveyorParts.Rotator(new Vector3(-1, 0, -2));
            b = ConveyorParts.Rotator(new Vector3(1, 0, -2));
            detection = ConveyorParts.Detection(ConveyorParts.Station<DriveableConveyor>(new Vector3(0, 0, -2), PushableObject.PUSHABLE_TYPE.SIMPLE));
        });
        // The station's detection enters rotator a, then b, then leaves a.
        Engine.Send(detection.gameObject, "OnTriggerEnter", a.GetComponent<Collider>());
        Engine.Send(detection.gameObject, "OnTriggerEnter", b.GetComponent<Collider>());
        Engine.Send(detection.gameObject, "OnTriggerExit", a.GetComponent<Collider>());
        // Leaving a removes the detection from a's list only. b still holds it until the detection
        // leaves b as well.
        Assert.Empty(a.m_rotatingInteractables);
        Assert.Same(detection, Assert.Single(b.m_rotatingInteractables));
        Engine.Send(detection.gameObject, "OnTriggerExit", b.GetComponent<Collider>());
        Assert.Empty(b.m_rotatingInteractables);
    }

    [Fact]
    public void RotatorLetsGoASpinningPlayerOutsideItOnTheNextTurnAndKillsOneSpunTooLong() {
        Rotator rot = null;
        var l = Level(c => rot = ConveyorParts.Rotator(new Vector3(-1, 0, -2)));
        var p = l.Players[0];
        // The player is put on the rotator, which spins right once and is released.
        Engine.Send(rot.gameObject, "OnTriggerEnter", p.GetComponent<Collider>());
        rot.RotateRight(true);
        rot.RotateRight(false);
        p.transform.position = new Vector3(4, 0, -2);               // thrown off the table
        // The player is moved 4 units away along x. On the next press, the player is set free at
        // once instead of being carried on.
        rot.RotateLeft(true);
        Assert.Equal(Player.PLAYER_STATE.Running, p.GetPlayerState());
        Assert.Null(p.transform.parent);
        rot.RotateLeft(false);
        // The left-side spin is released and given 1.2 seconds to settle before the player is put
        // back.
        Engine.Run(1.2f);

        p.transform.position = new Vector3(-1, 0, -2);
        rot.RotateLeft(true);
        // Holding the spin keeps the player Spinning at 3.9 seconds. By 4.1 seconds the player is
        // Dead, so the limit lies between the two times.
        Engine.Run(3.9f);
        Assert.Equal(Player.PLAYER_STATE.Spinning, p.GetPlayerState());
        Engine.Run(0.2f);
        Assert.Equal(Player.PLAYER_STATE.Dead, p.GetPlayerState());
        Assert.Null(p.transform.parent);
    }
}
