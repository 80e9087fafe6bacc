using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class BoxesTests : GameTest {
    // Interim level until LevelScene: GameManager with the belt materials, a stage, the pause screen boxes register with.
    static LevelStage Level(params Conveyer[] conveyers) {
        var go = new GameObject("GameManager");
        go.SetActive(false);
        var gm = go.AddComponent<GameManager>();
        Boxes.SetBeltMaterials(gm);
        GameManager.m_instance = gm;
        GameManager.soundEventInstances = new System.Collections.Generic.List<FMOD.Studio.EventInstance>();
        var stage = go.AddComponent<LevelStage>();
        gm.Set("m_levelStages", new[] { stage });
        typeof(PauseScreen).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, go.AddComponent<PauseScreen>());
        return stage;
    }

    static ManufacturingPart[] Spawned() => Object.FindObjectsOfType<ManufacturingPart>();

    [Fact]
    public void ButtonStartsTheConveyorWhichSpawnsInItsOrderEachAfterTheLastMovedAway() {
        Level();
        var a = Boxes.BoxPrefab("BoxA", 1);
        var b = Boxes.BoxPrefab("BoxB", 2, ManufacturingPart.BOX_TYPE.RED);
        Boxes.Belt belt = null;
        ConveyerButton button = null;
        Engine.Build(() => {
            belt = Boxes.Conveyor((a, 3, null), (b, 2, null));
            belt.conveyer.Set("spawningOrder", new System.Collections.Generic.List<int> { 2, 1 });
            button = Boxes.Button(belt.conveyer);
        });
        belt.conveyer.GetAllBoxesCount();
        Engine.Step(2);
        Assert.Empty(Spawned());

        Engine.Send(button.gameObject, "OnTriggerEnter", belt.track.GetComponent<Collider>());
        Assert.Equal(Conveyer.CONVEYER_STATE.RUNNING, belt.conveyer.ReturnConveyerState());
        Assert.True(belt.track.IsTrackStarted);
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
        Level();
        var box = Boxes.BoxPrefab("Box", 1);
        Boxes.Van van = null;
        BoxCapacity crate = null;
        Engine.Build(() => {
            van = Boxes.Truck(ManufacturingPart.BOX_TYPE.STANDARD, Truck.TRUCK_TYPE.FIELD_ENTER);
            Boxes.Conveyor((box, 2, new[] { van.truck }));
            crate = Boxes.CapacityBox(2, box);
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
}
