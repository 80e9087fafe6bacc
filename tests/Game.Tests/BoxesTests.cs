using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class BoxesTests : GameTest {
    // A one-stage level whose stage holds the conveyors `compose` builds (and the players of PlayerPrefab).
    static LevelScene.Level Level(System.Func<Conveyer[]> compose) => LevelScene.Load(new LevelScene.Options {
        Boxes = new[] { 0 }, PlayerPrefab = id => PlayerPrefab.Create(),
        Stage = (stage, i) => stage.GetComponent<LevelStage>().Set("m_allConveyers", compose()),
    });

    static ManufacturingPart[] Spawned() => Object.FindObjectsOfType<ManufacturingPart>();

    [Fact]
    public void ButtonStartsTheConveyorWhichSpawnsInItsOrderEachAfterTheLastMovedAway() {
        var a = Boxes.BoxPrefab("BoxA", 1);
        var b = Boxes.BoxPrefab("BoxB", 2, ManufacturingPart.BOX_TYPE.RED);
        Boxes.Belt belt = null;
        Boxes.Van van = null;
        ConveyerButton button = null;
        Level(() => {
            van = Boxes.Truck(ManufacturingPart.BOX_TYPE.STANDARD);
            belt = Boxes.Conveyor((a, 3, new[] { van.truck }), (b, 2, null));
            belt.conveyer.Set("spawningOrder", new System.Collections.Generic.List<int> { 2, 1 });
            button = Boxes.Button(belt.conveyer);
            return new[] { belt.conveyer };
        });
        Engine.Step(2);
        Assert.Empty(Spawned());

        Engine.Send(button.gameObject, "OnTriggerEnter", belt.track.GetComponent<Collider>());
        Assert.Equal(Conveyer.CONVEYER_STATE.RUNNING, belt.conveyer.ReturnConveyerState());
        Assert.True(belt.track.IsTrackStarted);
        Assert.Equal("BeltActive", belt.track.GetComponent<Renderer>().material.GetTexture("_MainTex").name);
        Assert.True(van.monitor.GetComponentInChildren<Animator>().GetBool("TurnOn"));
        Assert.Equal("0/3", van.count.text);
        var order = new System.Collections.Generic.List<int>();
        for (int i = 0; i < 5; i++) {
            Engine.Step(2);
            var box = Assert.Single(Spawned(), p => p.transform.position == belt.spawnPoint.position);
            order.Add(box.boxID);
            Engine.Step(2);
            Assert.Single(Spawned(), p => p.transform.position == belt.spawnPoint.position);
            box.transform.position += Vector3.forward * 4f;   // the belt carries it away
        }
        Engine.Step(4);
        Assert.Equal(new[] { 1, 1, 2, 1, 2 }, order);
        Assert.Equal(5, Spawned().Length);
    }

    // Truck.cs: a field truck takes nothing before its field is active (as AddBox), a capacity box found through its
    // collider's parent on entry is also taken off on exit, and a full truck takes no box more than its maximum.
    [Fact]
    public void FieldTruckCountsCapacityBoxesOnlyWhileActiveAndUpToItsMaximum() {
        var box = Boxes.BoxPrefab("Box", 1);
        Boxes.Van van = null;
        BoxCapacity crate = null;
        Level(() => {
            van = Boxes.Truck(ManufacturingPart.BOX_TYPE.STANDARD, Truck.TRUCK_TYPE.FIELD_ENTER);
            crate = Boxes.CapacityBox(2, box);
            return new[] { Boxes.Conveyor((box, 2, new[] { van.truck })).conveyer };
        });
        Engine.Step(1);
        var crateCollider = crate.transform.GetChild(0).GetComponent<Collider>();

        Engine.Send(van.truck.gameObject, "OnTriggerEnter", crateCollider);
        Assert.Equal(0, van.truck.boxesInside);

        van.truck.SetFieldActive(true);
        Engine.Send(van.truck.gameObject, "OnTriggerEnter", crateCollider);
        Assert.Equal(2, van.truck.boxesInside);
        Assert.Equal("2/2", van.count.text);

        var extra = Object.Instantiate(box);
        Engine.Step(1);
        Engine.Send(extra.gameObject, "OnTriggerStay", van.trigger);
        Assert.Equal(2, van.truck.boxesInside);

        Engine.Send(van.truck.gameObject, "OnTriggerExit", crateCollider);
        Assert.Equal(0, van.truck.boxesInside);
        Assert.Equal("0/2", van.count.text);
    }

    static ManufacturingPart NextBox(Boxes.Belt belt) {
        Assert.True(Engine.RunUntil(() => Spawned().Any(p => p.transform.position == belt.spawnPoint.position), 5f));
        Engine.Step(1);
        return Spawned().First(p => p.transform.position == belt.spawnPoint.position);
    }

    [Fact]
    public void RightBoxesSlideIntoTheTruckAndCountAndTheLastCompletesTheStageAndDrivesTheTruckOff() {
        var a = Boxes.BoxPrefab("BoxA", 1);
        var red = Boxes.BoxPrefab("BoxB", 2, ManufacturingPart.BOX_TYPE.RED);
        Boxes.Van van = null;
        Boxes.Belt belt = null;
        var l = Level(() => {
            van = Boxes.Truck(ManufacturingPart.BOX_TYPE.STANDARD);
            van.truck.transform.position = new Vector3(0, 0, 8);
            belt = Boxes.Conveyor((a, 2, new[] { van.truck }), (red, 1, null));
            belt.conveyer.Set("isSpawningInOrder", true);
            return new[] { belt.conveyer };
        });
        var stage = l.Stages[0];
        belt.conveyer.SetConveyorRunning();

        var first = NextBox(belt).gameObject;
        first.transform.position = van.truck.transform.position;   // carried to the truck's trigger
        Engine.Send(first, "OnTriggerStay", van.trigger);
        Assert.Equal(1, stage.boxesShipped);
        Assert.Equal("1/2", van.count.text);
        Engine.Run(0.6f);
        Assert.Equal(van.placeholders[0], first.transform.parent);
        Assert.Equal(van.placeholders[0].position, first.transform.position);
        Assert.Null(first.GetComponent<ManufacturingPart>());

        var second = NextBox(belt).gameObject;
        second.transform.position = van.truck.transform.position;
        Engine.Send(second, "OnTriggerStay", van.trigger);
        Engine.Send(second, "OnTriggerStay", van.trigger);
        Assert.Equal(2, stage.boxesShipped);
        Assert.Equal("2/2", van.count.text);
        Assert.False(van.truck.isCompleted);

        var wrong = NextBox(belt).gameObject;
        Assert.Equal(ManufacturingPart.BOX_TYPE.RED, wrong.GetComponent<ManufacturingPart>().GetBoxType());
        wrong.transform.position = van.truck.transform.position;
        Engine.Send(wrong, "OnTriggerStay", van.trigger);
        Assert.Equal(2, stage.boxesShipped);
        Assert.Equal(1, stage.boxesDestroyed);
        Assert.Equal("2/2", van.count.text);
        Assert.True(van.truck.isCompleted);
        Assert.True(van.truck.GetComponent<Animator>().GetBool("DriveAway"));
        Assert.Equal(2, stage.starsEarned);
    }

    [Fact]
    public void CapacityConveyorTakesContainersBoxesAndPlayersAndSpawnsWhatTheyHold() {
        var box = Boxes.BoxPrefab("Box", 1);
        var burger = Boxes.BoxPrefab("Burger", 7);
        Boxes.Belt belt = null;
        BoxCapacity crate = null;
        var l = Level(() => {
            var van = Boxes.Truck(ManufacturingPart.BOX_TYPE.STANDARD);
            belt = Boxes.Conveyor().WithCapacity();
            crate = Boxes.CapacityBox(2, box);
            return new[] { Boxes.Conveyor((box, 1, new[] { van.truck })).conveyer, belt.conveyer };
        });
        belt.conveyer.SetConveyorRunning();
        Engine.Step(3);
        Assert.Empty(Spawned());

        var loose = Object.Instantiate(box);
        loose.transform.position = Vector3.right * 10;
        Engine.Step(1);
        Engine.Send(belt.conveyer.gameObject, "OnTriggerEnter", loose.GetCollider());
        Engine.Send(belt.conveyer.gameObject, "OnTriggerEnter", crate.transform.GetChild(0).GetComponent<Collider>());
        var player = l.Players[0];
        player.burgerBoxPrefab = burger;
        Engine.Send(belt.conveyer.gameObject, "OnTriggerEnter", player.GetComponent<Collider>());
        Assert.Equal(Player.PLAYER_STATE.Dead, player.GetPlayerState());
        Engine.Step(1);
        Assert.True(loose == null && crate == null);

        var ids = new System.Collections.Generic.List<int>();
        for (int i = 0; i < 6; i++) {
            var next = NextBox(belt);
            ids.Add(next.boxID);
            next.transform.position += Vector3.forward * 4f;
        }
        Assert.Equal(new[] { 1, 1, 1, 7, 7, 7 }, ids);
        Assert.Equal("0", belt.capacityText.text);
    }

    [Fact]
    public void PlayerGrabsABoxInReachCarriesItAndThrowsItWithTheChargedForce() {
        var box = Boxes.BoxPrefab("Box", 1);
        var l = Level(() => new[] { Boxes.Conveyor((box, 1, new[] { Boxes.Truck(ManufacturingPart.BOX_TYPE.STANDARD).truck })).conveyer });
        var player = l.Players[0];
        var grab = player.GetGrabBehaviour();
        var part = Object.Instantiate(box);
        part.transform.position = player.ReturnPosition() + new Vector3(0, 0, 0.8f);
        Engine.Run(0.1f);
        Assert.Same(part, grab.currentBoxInRange);

        InputTest.Tap(Keyboard.current, "enter");
        Engine.Run(0.2f);
        Assert.True(grab.isHolding);
        Assert.Equal(ManufacturingPart.BOX_STATE.GRABBED, part.GetState());
        var placeholder = (Transform)Engine.Get(grab, "boxPlaceholder");
        Assert.Same(placeholder, part.transform.parent);
        player.transform.position += Vector3.right * 3;           // carried along
        Engine.Step(1);
        Assert.Equal(placeholder.position, part.transform.position);

        InputTest.Press(Keyboard.current, "backspace");
        Engine.Run(1f);
        InputTest.Release(Keyboard.current, "backspace");
        Engine.Run(0.3f);
        Assert.False(grab.isHolding);
        Assert.Null(part.transform.parent);
        Assert.True(part.isInAir);
        var v = part.m_rigidbody.velocity;
        Assert.InRange(v.magnitude, 0.45f * 25 * 0.86f, 0.55f * 25 * 0.86f);   // about half the full throw
        Assert.Equal(1.4f, v.y / v.z, 3);
    }
}
