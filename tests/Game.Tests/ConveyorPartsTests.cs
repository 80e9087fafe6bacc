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
        ConveyorParts.RegisterPrefabs();
        var o = new LevelScene.Options { Boxes = new[] { 3 }, Stage = (s, i) => parts(s.transform.Find("Conveyor")) };
        if (events.Length > 0) o.Objectives = events.Append(STAGE_CLEARED).Select(e => LevelScene.Objective(false, e)).ToList();
        var l = LevelScene.Load(o);
        Engine.Step(2);
        return l;
    }

    static void Tap(string key) { InputTest.Tap(Keyboard.current, key); Engine.Step(); }

    [Fact]
    public void PulledPartIsRotatedAndInstalledOnAFreePlacement() {
        PullableObject part = null; Placement place = null;
        var l = Level(c => { place = ConveyorParts.Placement(c, new Vector3(0, 0, -2)); part = ConveyorParts.Pullable("Belt", new Vector3(-1, 0, -1)); },
            GRAB, PREPARE_PLACE, ROTATE, PLACE);
        var p = l.Players[0];
        Tap("enter");
        Assert.True(Engine.RunUntil(() => p.GetPlayerState() == Player.PLAYER_STATE.Pulling, 3));
        Assert.Equal(1, l.Mission.GetCurrentObjectiveIndex());

        p.transform.position = new Vector3(0, 0, 1);   // pulled along next to the placement
        Engine.Run(1.1f);
        Tap("enter");
        Assert.True(Engine.RunUntil(() => part.interactableObject.objState == State.AWAITING_PLACEMENT, 3));
        part.SetReadyForConstruction();                  // the animator's event
        InputTest.Press(Keyboard.current, "l");
        Engine.Step();
        InputTest.Release(Keyboard.current, "l");
        Engine.Run(0.5f);
        Tap("enter");
        Engine.Step();

        Assert.Equal(State.PLACED, part.interactableObject.objState);
        Assert.Equal(place.transform.position, part.transform.position);
        Assert.Equal(90f, part.transform.eulerAngles.y, 2);
        Assert.Equal(4, l.Mission.GetCurrentObjectiveIndex());
        Assert.Contains(part.GetComponentInChildren<Renderer>(), (List<Renderer>)Engine.Get(l.Conveyors[0], "m_conveyerRenderers"));
        Assert.Equal(Player.PLAYER_STATE.Running, p.GetPlayerState());
    }

    // A station of type T pushed from beside the player onto the conveyor's placement and settled there.
    static (LevelScene.Level, PushableObject, Placement) PushedOntoPlacement<T>(PushableObject.PUSHABLE_TYPE type, params EventTracker.GameEvent.EVENT_TYPE[] events) where T : DriveableConveyor {
        PushableObject push = null; Placement place = null;
        var l = Level(c => { place = ConveyorParts.Placement(c, new Vector3(0, 0, -2)); push = ConveyorParts.Station<T>(new Vector3(-1, 0, -0.8f), type); }, events);
        var p = l.Players[0];
        Tap("enter");
        Assert.True(Engine.RunUntil(() => p.GetPlayerState() == Player.PLAYER_STATE.Pushing, 3));
        Assert.Same(p.transform, push.transform.parent);
        Assert.All((Collider[])Engine.Get(push.GetComponent<T>(), "m_barrierColliders"), b => Assert.False(b.enabled));   // not in the pusher's way
        p.transform.position += place.transform.position - push.transform.position + new Vector3(0.3f, 0, 0);   // pushed next to it
        Engine.Run(1.1f);
        Tap("enter");
        Assert.Equal(State.CONSTRUCTING, push.ReturnInteractable().objState);
        Engine.Run(0.5f);
        Assert.Equal(State.CONSTRUCTING, push.ReturnInteractable().objState);   // waits for the animation
        push.SetPlacedAfterAnimation();
        Engine.Step();
        Assert.Equal(State.PLACED, push.ReturnInteractable().objState);
        Assert.Equal(place.transform.position, push.transform.position);
        Engine.Run(0.5f);
        return (l, push, place);
    }

    static ManufacturingPart BoxArrives(PushableObject station, bool folded) {
        var box = Object.Instantiate(Boxes.BoxPrefab("Box", 1, folded: folded, filled: false), station.transform.position + new Vector3(0, 0.5f, -1.5f), Quaternion.identity);
        Engine.Step();
        Engine.Send(box.gameObject, "OnTriggerEnter", station.transform.Find("BoxTarget").GetComponent<Collider>());
        return box;
    }

    [Fact]
    public void PushedStationIsPlacedThenSatAtFoldsABoxAndIsLeft() {
        var (l, push, place) = PushedOntoPlacement<PackingConveyor>(PushableObject.PUSHABLE_TYPE.PACKING, GRAB, PLACE);
        var p = l.Players[0];
        var station = push.GetComponent<PackingConveyor>();
        Animator entry = (Animator)Engine.Get(station, "m_barrierEntryAnimator"), exit = (Animator)Engine.Get(station, "m_barrierExitAnimator");
        Assert.Equal(2, l.Mission.GetCurrentObjectiveIndex());
        Assert.All((Collider[])Engine.Get(station, "m_barrierColliders"), b => Assert.True(b.enabled));
        Assert.True(exit.GetBool("IsOpened"));

        Tap("rightShift");
        Assert.True(Engine.RunUntil(() => station.isSitting, 3));
        Assert.Equal(Player.PLAYER_STATE.Driving, p.GetPlayerState());
        Assert.Equal(State.DRIVEN, push.ReturnInteractable().objState);
        Assert.True(entry.GetBool("IsOpened"));

        var box = BoxArrives(push, false);
        Assert.Same(box, station.m_boxTarget);
        Assert.False(entry.GetBool("IsOpened"));
        Engine.Run(0.5f);
        Assert.True(box.boxIsReadyForAction);
        Tap("enter");
        Assert.True(box.boxFolded);
        Assert.Null(station.m_boxTarget);
        Assert.True(((Animator)Engine.Get(station, "m_wrapperAnimator")).GetBool("Wrap"));
        Assert.False(exit.GetBool("IsOpened"));
        Engine.Run(0.7f);
        Assert.True(exit.GetBool("IsOpened"));

        Tap("backspace");
        Engine.Run(0.6f);
        Assert.Equal(Player.PLAYER_STATE.Running, p.GetPlayerState());
        Assert.Null(p.transform.parent);
        Assert.Equal(State.PLACED, push.ReturnInteractable().objState);
        Assert.False(entry.GetBool("IsOpened"));
    }

    [Fact]
    public void FillerStationSendsAnUnfilledBoxOnAfterItsTimeAndFillsTheNextOnAClick() {
        var (l, push, _) = PushedOntoPlacement<FillerConveyor>(PushableObject.PUSHABLE_TYPE.FILLER);
        var station = push.GetComponent<FillerConveyor>();
        var exit = (Animator)Engine.Get(station, "m_barrierExitAnimator");
        Tap("rightShift");
        Assert.True(Engine.RunUntil(() => station.isSitting, 3));

        var late = BoxArrives(push, true);
        Engine.Run(0.5f);
        exit.SetBool("IsOpened", false);
        Engine.Run(DriveableConveyor.TARGET_TIMER);
        Assert.Null(station.m_boxTarget);
        Assert.False(late.boxFilled);
        Assert.True(exit.GetBool("IsOpened"));

        var box = BoxArrives(push, true);
        Engine.Run(0.5f);
        Tap("enter");
        Assert.True(box.boxFilled);
        var foam = (Transform)Engine.Get(station, "m_foamFill");
        Engine.Run(1.1f);
        Assert.Equal(-0.03f, foam.localPosition.y, 3);
        Assert.True(exit.GetBool("IsOpened"));

        Tap("backspace");
        Engine.Run(0.6f);
        Assert.True(((Animator)Engine.Get(station, "m_screensAnimator")).GetBool("Inactive"));
    }
}
