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
}
