/*
 * Plays the packing mechanics in a one-stage level: conveyors spawning boxes, trucks, ships and
 * helicopters taking them, players grabbing and throwing, shredders, breakable belts, levers and
 * buttons. Each test builds its objects inside the callback it gives Level, so they exist when the
 * stage is set up. Trigger and collision messages are sent directly with Engine.Send, and
 * InputTest supplies keyboard input. Results are read from component state, monitor texts, the
 * stage's shipped and destroyed counts, and the SteamTest fake that AchievementScene.Compose wires
 * in.
 */
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static ManufacturingPart.BOX_TYPE;
using BoxState = ManufacturingPart.BOX_STATE;
using BeltState = Conveyer.CONVEYER_STATE;

public class BoxesTests : GameTest {
    // A one-stage level whose stage holds the conveyors `compose` builds, with the achievements running.
    static LevelScene.Level Level(System.Func<Conveyer[]> compose) {
        // Level runs compose inside the stage callback and assigns the conveyors it returns to the
        // stage's m_allConveyers. It then steps once before handing the level back.
        AchievementScene.Compose();
        var l = LevelScene.Load(new LevelScene.Options {
            Boxes = new[] { 0 },
            Stage = (stage, i) => stage.GetComponent<LevelStage>().Set("m_allConveyers", compose()),
        });
        Engine.Step(1);
        return l;
    }

    /// <summary>
    /// A standard truck for entries whose truck plays no part in the check.
    /// </summary>
    static Truck[] AnyTruck() => new[] { Boxes.Truck(STANDARD).truck };
    /// <summary>
    /// Every ManufacturingPart in the scene, whether a conveyor spawned it or the test instantiated
    /// it.
    /// </summary>
    static ManufacturingPart[] Spawned() => Object.FindObjectsOfType<ManufacturingPart>();

    [Fact]
    public void ButtonStartsTheConveyorWhichSpawnsInItsOrderEachAfterTheLastMovedAway() {
        var a = Boxes.BoxPrefab("BoxA", 1);
        var b = Boxes.BoxPrefab("BoxB", 2, RED);
        Boxes.Belt belt = null;
        Boxes.Van van = null;
        ConveyerButton button = null;
        Level(() => {
            van = Boxes.Truck(STANDARD);
            // Box A with a count of 3, loaded into the van, and box B with a count of 2. The order
            // list below asks for two of the first entry, then one of the second.
            belt = Boxes.Conveyor((a, 3, new[] { van.truck }), (b, 2, null));
            belt.conveyer.Set("spawningOrder", new List<int> { 2, 1 });
            button = Boxes.Button(belt.conveyer);
            return new[] { belt.conveyer };
        });
        // Before the button is pressed the conveyor spawns nothing.
        Engine.Step(2);
        Assert.Empty(Spawned());

        // A collider entering the button's trigger presses it, and that starts the conveyor.
        Engine.Send(button.gameObject, "OnTriggerEnter", belt.track.GetComponent<Collider>());
        Assert.Equal(BeltState.RUNNING, belt.conveyer.ReturnConveyerState());
        Assert.True(belt.track.IsTrackStarted);
        Assert.Equal("BeltActive", belt.track.GetComponent<Renderer>().material.GetTexture("_MainTex").name);
        Assert.True(van.monitor.GetComponentInChildren<Animator>().GetBool("TurnOn"));
        // The van's monitor shows 0 of the 3 A boxes meant for it.
        Assert.Equal("0/3", van.count.text);
        var order = new List<int>();
        for (int i = 0; i < 5; i++) {
            Engine.Step(2);
            // Each round one box sits on the spawn point. Two more steps add no second box (the
            // next check); a new box spawns only once this one has moved away.
            var box = Assert.Single(Spawned(), p => p.transform.position == belt.spawnPoint.position);
            order.Add(box.boxID);
            Engine.Step(2);
            Assert.Single(Spawned(), p => p.transform.position == belt.spawnPoint.position);
            box.transform.position += Vector3.forward * 4f;   // the belt carries it away
        }
        Engine.Step(4);
        // Counts 3 and 2 with order {2, 1} give A, A, B, then A's last box. A is then spent, so
        // B's second box follows. That makes 5 boxes in all.
        Assert.Equal(new[] { 1, 1, 2, 1, 2 }, order);
        Assert.Equal(5, Spawned().Length);
    }

    // Conveyer.cs: an entry that runs out takes its spawningOrder count with it, so the order goes on with the next entry;
    // a broken box's replacement joins the order once.
    [Fact]
    public void OrderedConveyorGoesOnWithTheNextEntryWhenOneRunsOut() {
        var boxes = new[] { Boxes.BoxPrefab("BoxA", 1), Boxes.BoxPrefab("BoxB", 2, RED), Boxes.BoxPrefab("BoxC", 3, BLUE) };
        Boxes.Belt belt = null;
        Level(() => {
            belt = Boxes.Conveyor((boxes[0], 1, AnyTruck()), (boxes[1], 2, null), (boxes[2], 2, null));
            // Counts 1, 2 and 2, taken one of each entry in turn.
            belt.conveyer.Set("spawningOrder", new List<int> { 1, 1, 1 });
            return new[] { belt.conveyer };
        });
        belt.conveyer.SetConveyorRunning();
        var order = new List<int>();
        for (int i = 0; i < 7; i++) {
            var box = NextBox(belt);
            order.Add(box.boxID);
            // Die(false, true) breaks the box. The following step lets its replacement be queued
            // before the next box is awaited.
            if (i < 2) { box.Die(false, true); Engine.Step(1); }   // the first two break: each comes again after the rest
            else box.transform.position += Vector3.forward * 4f;
        }
        // A's 1 and B's 2, plus one replacement each for the broken A and B, with C's 2, give A
        // twice, B three times and C twice.
        Assert.Equal(new[] { 1, 2, 3, 1, 2, 2, 3 }, order);
    }

    // Truck.cs: a field truck takes nothing before its field is active (as AddBox), a capacity box found through its
    // collider's parent on entry is also taken off on exit, and a full truck takes no box more than its maximum.
    [Fact]
    public void FieldTruckCountsCapacityBoxesOnlyWhileActiveAndUpToItsMaximum() {
        var box = Boxes.BoxPrefab("Box", 1);
        Boxes.Van van = null;
        BoxCapacity crate = null;
        Level(() => {
            van = Boxes.Truck(STANDARD, Truck.TRUCK_TYPE.FIELD_ENTER);
            crate = Boxes.CapacityBox(2, box);
            return new[] { Boxes.Conveyor((box, 2, new[] { van.truck })).conveyer };
        });
        Engine.Step(1);
        // The crate's collider sits on its first child, so the truck must reach the BoxCapacity
        // through that collider's parent.
        var crateCollider = crate.transform.GetChild(0).GetComponent<Collider>();

        // The field is still inactive, so the entry counts nothing.
        Engine.Send(van.truck.gameObject, "OnTriggerEnter", crateCollider);
        Assert.Equal(0, van.truck.boxesInside);

        van.truck.SetFieldActive(true);
        Engine.Send(van.truck.gameObject, "OnTriggerEnter", crateCollider);
        // A capacity box of 2 counts as 2 boxes at once, which fills the truck.
        Assert.Equal(2, van.truck.boxesInside);
        Assert.Equal("2/2", van.count.text);

        var extra = Object.Instantiate(box);
        Engine.Step(1);
        // A box staying in the trigger of a full truck leaves the count at 2.
        Engine.Send(extra.gameObject, "OnTriggerStay", van.trigger);
        Assert.Equal(2, van.truck.boxesInside);

        // The crate's exit removes both of its boxes at once.
        Engine.Send(van.truck.gameObject, "OnTriggerExit", crateCollider);
        Assert.Equal(0, van.truck.boxesInside);
        Assert.Equal("0/2", van.count.text);
    }

    // Truck.cs: an ordinary truck counts capacity boxes in and out as an active field truck does (one without a monitor
    // too), and completing it completes them; a part lifted out of a field truck is no longer counted nor loaded.
    [Fact]
    public void OrdinaryTrucksAndTrucksWithoutAMonitorCountCapacityBoxesInAndOutAndCompleteThem() {
        var box = Boxes.BoxPrefab("Box", 1);
        Boxes.Van van = null, field = null;
        BoxCapacity crate = null;
        var l = Level(() => {
            van = Boxes.Truck(STANDARD);
            field = Boxes.Truck(STANDARD, Truck.TRUCK_TYPE.FIELD_ENTER);
            // The field truck is left without a monitor, to show that it still counts.
            field.truck.m_monitor = null;
            crate = Boxes.CapacityBox(2, box);
            return new[] { Boxes.Conveyor((box, 2, new[] { van.truck, field.truck })).conveyer };
        });
        field.truck.SetFieldActive(true);
        Engine.Step(1);
        var crateCollider = crate.transform.GetChild(0).GetComponent<Collider>();
        // Each truck counts the crate's 2 boxes on entry and removes them on exit.
        foreach (var truck in new[] { field.truck, van.truck }) {
            Engine.Send(truck.gameObject, "OnTriggerEnter", crateCollider);
            Assert.Equal(2, truck.boxesInside);
            Engine.Send(truck.gameObject, "OnTriggerExit", crateCollider);
            Assert.Equal(0, truck.boxesInside);
        }
        Engine.Send(van.truck.gameObject, "OnTriggerEnter", crateCollider);
        Assert.Equal("2/2", van.count.text);
        // Completing the truck completes the crate inside it and credits the stage with its 2
        // boxes.
        van.truck.SetCompleted();
        Assert.True(crate.IsCompleted());
        Assert.Equal(2, l.Stages[0].boxesShipped);
    }

    [Fact]
    public void PartLiftedOutOfAFieldTruckIsNoLongerCountedNorLoaded() {
        var box = Boxes.BoxPrefab("Box", 1);
        Boxes.Van van = null;
        var l = Level(() => {
            van = Boxes.Truck(STANDARD, Truck.TRUCK_TYPE.FIELD_ENTER);
            return new[] { Boxes.Conveyor((box, 2, new[] { van.truck })).conveyer };
        });
        van.truck.SetFieldActive(true);
        var player = l.Players[0];
        // 0.8 units in front of the player, within grab reach as in the grab test.
        var part = Object.Instantiate(box, player.ReturnPosition() + new Vector3(0, 0, 0.8f), Quaternion.identity);
        Engine.Step(1);
        var collider = part.GetCollider();
        Engine.Send(part.gameObject, "OnTriggerStay", van.trigger);
        // A part staying in an active field truck's trigger counts as 1.
        Assert.Equal(1, van.truck.boxesInside);

        Engine.Run(0.1f);
        InputTest.Tap(Keyboard.current, "enter");
        Engine.Run(0.2f);
        Assert.Equal(BoxState.GRABBED, part.GetState());
        // Grabbing the part already removes it from the count. The later exit message does not
        // lower it again.
        Assert.Equal(0, van.truck.boxesInside);
        Engine.Send(van.truck.gameObject, "OnTriggerExit", collider);   // carried out of the trigger
        Assert.Equal(0, van.truck.boxesInside);
        Assert.Equal("0/2", van.count.text);
        van.truck.SetCompleted();
        // The lifted part is not completed together with the truck.
        Assert.False(part.isCompleted);
    }

    /// <summary>
    /// Waits up to 5 s for a part on the belt's spawn point, steps once more, and returns that
    /// part. If none arrives, the assertion fails.
    /// </summary>
    static ManufacturingPart NextBox(Boxes.Belt belt) {
        Assert.True(Engine.RunUntil(() => Spawned().Any(p => p.transform.position == belt.spawnPoint.position), 5f));
        Engine.Step(1);
        return Spawned().First(p => p.transform.position == belt.spawnPoint.position);
    }

    [Fact]
    public void RightBoxesSlideIntoTheTruckAndCountAndTheLastCompletesTheStageAndDrivesTheTruckOff() {
        var a = Boxes.BoxPrefab("BoxA", 1);
        var red = Boxes.BoxPrefab("BoxB", 2, RED);
        Boxes.Van van = null;
        Boxes.Belt belt = null;
        var l = Level(() => {
            van = Boxes.Truck(STANDARD);
            van.truck.transform.position = new Vector3(0, 0, 8);
            belt = Boxes.Conveyor((a, 2, new[] { van.truck }), (red, 1, null));
            // Spawning in order: A, A, then the red box.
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
        // After 0.6 s the box rests on the first placeholder, stripped of its ManufacturingPart so
        // that it is only cargo.
        Engine.Run(0.6f);
        Assert.Equal(van.placeholders[0], first.transform.parent);
        Assert.Equal(van.placeholders[0].position, first.transform.position);
        Assert.Null(first.GetComponent<ManufacturingPart>());
        Assert.Null(first.GetComponentInChildren<OutlineManager>());   // its outline removed with it

        var second = NextBox(belt).gameObject;
        second.transform.position = van.truck.transform.position;
        Engine.Send(second, "OnTriggerStay", van.trigger);
        // Two OnTriggerStay messages from the same box still count it once.
        Engine.Send(second, "OnTriggerStay", van.trigger);
        Assert.Equal(2, stage.boxesShipped);
        Assert.Equal("2/2", van.count.text);
        // Reaching 2/2 does not complete the truck at once.
        Assert.False(van.truck.isCompleted);

        // A red box in a standard truck is counted as destroyed, not shipped.
        var wrong = NextBox(belt).gameObject;
        wrong.transform.position = van.truck.transform.position;
        Engine.Send(wrong, "OnTriggerStay", van.trigger);
        Assert.Equal(2, stage.boxesShipped);
        Assert.Equal(1, stage.boxesDestroyed);
        // By the time the third box has spawned and arrived, the full truck has completed and is
        // driving away.
        Assert.True(van.truck.isCompleted);
        Assert.True(van.truck.GetComponent<Animator>().GetBool("DriveAway"));
        // Two boxes shipped and one destroyed earn the stage 2 stars.
        Assert.Equal(2, stage.starsEarned);
    }

    [Fact]
    public void CapacityConveyorTakesContainersBoxesAndPlayersAndSpawnsWhatTheyHold() {
        var box = Boxes.BoxPrefab("Box", 1);
        var burger = Boxes.BoxPrefab("Burger", 7);
        Boxes.Belt belt = null;
        BoxCapacity crate = null;
        var l = Level(() => {
            var van = Boxes.Truck(STANDARD);
            // A capacity belt with no entries: it spawns only what is fed into it.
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
        // Feeds the intake one loose box, the crate holding 2, and then the player.
        Engine.Send(belt.conveyer.gameObject, "OnTriggerEnter", loose.GetCollider());
        Engine.Send(belt.conveyer.gameObject, "OnTriggerEnter", crate.transform.GetChild(0).GetComponent<Collider>());
        var player = l.Players[0];
        player.burgerBoxPrefab = burger;
        Engine.Send(belt.conveyer.gameObject, "OnTriggerEnter", player.GetComponent<Collider>());
        Assert.Equal(Player.PLAYER_STATE.Dead, player.GetPlayerState());
        Assert.True(SteamTest.Achievements["GOURMET_GOODS"]);
        // 6 = 1 loose box + 2 from the crate + 3 from the player. The ids below match: three ids
        // of 1, then three of 7.
        Assert.Equal("6", belt.capacityText.text);
        Engine.Step(1);
        // Both the loose box and the crate are destroyed by the next step; Unity's == null reports
        // them gone.
        Assert.True(loose == null && crate == null);

        var ids = new List<int>();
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
        var l = Level(() => new[] { Boxes.Conveyor((box, 1, AnyTruck())).conveyer });
        var player = l.Players[0];
        var grab = player.GetGrabBehaviour();
        var part = Object.Instantiate(box);
        part.transform.position = player.ReturnPosition() + new Vector3(0, 0, 0.8f);
        Engine.Run(0.1f);
        // After 0.1 s the box 0.8 units in front of the player is the one in range.
        Assert.Same(part, grab.currentBoxInRange);
        var outline = part.transform.Find("Outline").GetComponent<Renderer>().sharedMaterials.Last();
        Assert.Equal(6f, outline.GetFloat("_OutlineWidth"));           // the box in reach is outlined

        InputTest.Tap(Keyboard.current, "enter");
        Engine.Run(0.2f);
        Assert.True(grab.isHolding);
        Assert.Equal(BoxState.GRABBED, part.GetState());
        var placeholder = (Transform)Engine.Get(grab, "boxPlaceholder");
        Assert.Same(placeholder, part.transform.parent);
        Assert.Equal(0f, outline.GetFloat("_OutlineWidth"));
        player.transform.position += Vector3.right * 3;           // carried along
        Engine.Step(1);
        Assert.Equal(placeholder.position, part.transform.position);

        // Holding backspace for 1 s charges the throw, and releasing it throws.
        InputTest.Press(Keyboard.current, "backspace");
        Engine.Run(1f);
        InputTest.Release(Keyboard.current, "backspace");
        Engine.Run(0.3f);
        Assert.False(grab.isHolding);
        Assert.Null(part.transform.parent);
        Assert.True(part.isInAir);
        var v = part.m_rigidbody.velocity;
        // About half of the full throw: 25 × 0.86 = 21.5, so the accepted range is 9.7 to 11.8.
        Assert.InRange(v.magnitude, 0.45f * 25 * 0.86f, 0.55f * 25 * 0.86f);   // about half the full throw
        // The direction holds an upward-to-forward ratio of 1.4.
        Assert.Equal(1.4f, v.y / v.z, 3);
        // The throw raises ITS_OUR_PROTOCOL's stat once.
        Assert.Equal(1, SteamTest.IntStats["STAT_ITS_OUR_PROTOCOL"]);

        Engine.Run(0.8f);                                          // caught again while still in the air
        Assert.Same(part, grab.currentBoxInRange);
        InputTest.Tap(Keyboard.current, "enter");
        Engine.Step(2);
        Assert.Equal(BoxState.GRABBED, part.GetState());
        // Catching the box while it is still in the air unlocks BUTTERFINGERS.
        Assert.True(SteamTest.Achievements["BUTTERFINGERS"]);
    }

    // GrabBoxesBehaviour.cs: the grabbed part eases towards the hands before it settles there, and a player killed while
    // it does so lets it go for good.
    [Fact]
    public void GrabbedPartEasesIntoTheHandsAndIsLetGoWhenThePlayerDiesOnTheWay() {
        var box = Boxes.BoxPrefab("Box", 1);
        var l = Level(() => new[] { Boxes.Conveyor((box, 1, AnyTruck())).conveyer });
        var player = l.Players[0];
        var grab = player.GetGrabBehaviour();
        var placeholder = (Transform)Engine.Get(grab, "boxPlaceholder");
        var part = Object.Instantiate(box, player.ReturnPosition() + new Vector3(0, 0, 0.8f), Quaternion.identity);
        Engine.Run(0.1f);
        InputTest.Tap(Keyboard.current, "enter");
        // The part must count as grabbed within 0.1 s of the tap.
        Assert.True(Engine.RunUntil(() => part.GetState() == BoxState.GRABBED, 0.1f));
        float start = Vector3.Distance(part.transform.position, placeholder.position);
        Engine.Step(2);
        float now = Vector3.Distance(part.transform.position, placeholder.position);
        // Two steps later the gap is between 10% and 90% of where it started, so the part is
        // moving in rather than snapping into place.
        Assert.InRange(now, 0.1f * start, 0.9f * start);

        // The player dies before the part has settled in the hands.
        player.Die();
        Engine.Run(0.3f);
        Assert.False(grab.isHolding);
        Assert.Null(part.transform.parent);
    }

    [Fact]
    public void ShredderTakesPartsBoxesAndPlayersAndAShreddedBoxIsReplacedOnItsConveyor() {
        var box = Boxes.BoxPrefab("Box", 1);
        var recycled = Engine.Prefab("RecycledBox");
        var burger = Engine.Prefab("BurgerStack");
        Boxes.Belt belt = null;
        Shredder shredder = null;
        PullableObject part = null;
        var l = Level(() => {
            shredder = Boxes.Shredder(recycled, burger);
            shredder.transform.position = new Vector3(5, 0, 0);
            part = ConveyorParts.Pullable("Belt", new Vector3(5, 0, 2));
            part.transform.Find("Model").gameObject.layer = LayerMask.NameToLayer("Interacting");
            belt = Boxes.Conveyor((box, 1, AnyTruck()));
            return new[] { belt.conveyer };
        });
        var output = shredder.transform.Find("Output");
        belt.conveyer.SetConveyorRunning();
        var first = NextBox(belt);
        // A box taken in is gone after one step. One RecycledBox appears at the output, and the
        // conveyor sends a new box.
        Engine.Send(shredder.gameObject, "OnTriggerStay", first.GetCollider());
        Engine.Step(1);
        Assert.True(first == null);
        Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "RecycledBox(Clone)" && t.position == output.position);
        Assert.NotNull(NextBox(belt));

        Engine.Send(shredder.gameObject, "OnTriggerStay", part.transform.Find("Model").GetComponent<Collider>());
        Engine.Run(0.3f);
        // The pullable part is gone after 0.3 s. An object named Belt appears at the output as its
        // remade form.
        Assert.True(part == null);
        var remade = Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "Belt");
        Assert.Equal(output.position, remade.position);

        var player = l.Players[0];
        // A player in the shredder dies and leaves a BurgerStack, which is gone after 2.1 s. Both
        // achievements are unlocked.
        Engine.Send(shredder.gameObject, "OnTriggerStay", player.GetComponent<Collider>());
        Assert.Equal(Player.PLAYER_STATE.Dead, player.GetPlayerState());
        Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "BurgerStack(Clone)");
        Engine.Run(2.1f);
        Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.name == "BurgerStack(Clone)");
        Assert.True(SteamTest.Achievements["I_CARE_ABOUT_OUT_PLANET"] && SteamTest.Achievements["SAFETY_VIOLATION"]);
    }

    // Shredder.cs: an object staying in the trigger is taken in once; one with nothing to remake is removed all the same.
    [Fact]
    public void ShredderTakesInAnObjectOnceHoweverLongItStaysAndRemovesOneWithNothingToRemake() {
        Shredder shredder = null;
        PullableObject part = null;
        GameObject crate = null;
        Level(() => {
            shredder = Boxes.Shredder(Engine.Prefab("RecycledBox"), Engine.Prefab("BurgerStack"));
            part = ConveyorParts.Pullable("Belt", new Vector3(5, 0, 2));
            part.transform.Find("Model").gameObject.layer = LayerMask.NameToLayer("Interacting");
            crate = Boxes.Child(null, "Crate", "Interacting");
            crate.AddComponent<BoxCollider>();
            return new[] { Boxes.Conveyor((Boxes.BoxPrefab("Box", 1), 1, AnyTruck())).conveyer };
        });
        // Three rounds of OnTriggerStay for each of the two objects.
        for (int i = 0; i < 3; i++) {
            Engine.Send(shredder.gameObject, "OnTriggerStay", part.transform.Find("Model").GetComponent<Collider>());
            Engine.Send(shredder.gameObject, "OnTriggerStay", crate.GetComponent<Collider>());
            Engine.Step(1);
        }
        // Only two shredding sounds: each object is taken in once.
        Assert.Equal(2, FMODUnity.FMODTest.OneShots.Count(o => o.Path == SoundSystem.SFX_PATH + "shredderShredMetal"));
        Engine.Run(0.5f);
        // The crate, with nothing to remake, is removed all the same. Exactly one Belt exists,
        // counting inactive objects too.
        Assert.True(part == null && crate == null);
        Assert.Single(Object.FindObjectsOfType<Transform>(true), t => t.name == "Belt");
    }

    [Fact]
    public void FinishedBoxBreaksOnAHardLandingAndIsReplacedOnItsConveyorOrWhereItStood() {
        var box = Boxes.BoxPrefab("Box", 1);
        Boxes.Belt belt = null;
        GameObject floor = null;
        Level(() => {
            floor = Boxes.Child(null, "Floor", "MainLevel");
            floor.AddComponent<BoxCollider>();
            belt = Boxes.Conveyor((box, 1, AnyTruck()));
            return new[] { belt.conveyer };
        });
        // A floor collision with a relative velocity of 4, used for every landing below.
        var hit = new Collision(floor.GetComponent<Collider>(), Vector3.up * 4);
        belt.conveyer.SetConveyorRunning();
        var spawned = NextBox(belt);
        spawned.transform.position += Vector3.forward * 5;
        var loose = Object.Instantiate(box, new Vector3(3, 1, 0), Quaternion.identity);
        Engine.Step(1);
        var soft = Object.Instantiate(box, new Vector3(-3, 1, 0), Quaternion.identity);
        Engine.Step(2);
        // Falling at 4, both the belt's box and the loose box break and play their Damage
        // animation.
        foreach (var p in new[] { spawned, loose }) {
            p.m_rigidbody.velocity = Vector3.down * 4;
            Engine.Send(p.gameObject, "OnCollisionEnter", hit);
            Assert.Equal(BoxState.DEAD, p.GetState());
            Assert.True(p.GetComponentInChildren<Animator>().GetBool("Damage"));
        }
        // A landing at 0.2 leaves the box MOVING.
        soft.m_rigidbody.velocity = Vector3.down * 0.2f;
        Engine.Send(soft.gameObject, "OnCollisionEnter", hit);
        Assert.Equal(BoxState.MOVING, soft.GetState());

        // 2.1 s later both broken boxes are gone. The belt's box is replaced by its conveyor; the
        // loose box is replaced where it stood, half a unit higher, at (3, 1.5, 0).
        Engine.Run(2.1f);
        Assert.True(spawned == null && loose == null);
        Assert.NotNull(NextBox(belt));
        Assert.Single(Spawned(), p => p.transform.position == new Vector3(3, 1.5f, 0));
        // Two breaks add 2 to STAT_BOX_BUSTER.
        Assert.Equal(2, SteamTest.IntStats["STAT_BOX_BUSTER"]);
    }

    // LiftableBox.cs: a shot part, even a completed one, slows down once it lands on a conveyor; a box hitting again while
    // its hit sound is on cooldown plays none, so the shared hit-sound slots all come free again.
    [Fact]
    public void ShotPartSlowsOnAConveyorAndRepeatedHitsKeepHitSoundsPlaying() {
        var box = Boxes.BoxPrefab("Box", 1);
        Level(() => new[] { Boxes.Conveyor((box, 1, AnyTruck())).conveyer });
        var belt = Boxes.Child(null, "Belt", "Conveyour").AddComponent<BoxCollider>();
        var parts = new[] { 3, -3, 6 }.Select(x => Object.Instantiate(box, new Vector3(x, 1, 0), Quaternion.identity)).ToArray();
        Engine.Run(2.1f);                                          // outlines on, and with them hit sounds
        int Hits() => FMODUnity.FMODTest.OneShots.Count(o => o.Path.EndsWith("boxHit"));
        // Sends the part forward at 5 into the belt collider.
        void Hit(ManufacturingPart p) { p.m_rigidbody.velocity = Vector3.forward * 5; Engine.Send(p.gameObject, "OnCollisionEnter", new Collision(belt, Vector3.forward * 5)); }

        var shot = parts[0];
        shot.isCompleted = true;                                   // taken by a fly-away truck without its parachute
        shot.GetLiftable().SetShotInTheAir();
        Hit(shot);
        Engine.Step(1);
        // After one step the shot part is down below speed 1, and its shoot cooldown has ended.
        Assert.InRange(shot.m_rigidbody.velocity.magnitude, 0f, 1f);
        Assert.False(shot.GetLiftable().isOnShootCooldown);

        // 13 pairs of hits 0.3 s apart play 13 sounds: each pair's second hit falls within the
        // cooldown and plays none.
        for (int i = 0; i < 13; i++) {
            Hit(parts[1]);
            Hit(parts[1]);
            Engine.Run(0.3f);
        }
        Assert.Equal(13, Hits());
        // A different box still plays its hit, so the shared slots have come free again.
        Hit(parts[2]);
        Assert.Equal(14, Hits());
    }

    [Fact]
    public void ParachuteStationGivesAFilledBoxItsParachuteAndOnlySuchABoxFliesOffAndCounts() {
        var box = Boxes.BoxPrefab("Box", 1, parachute: true);
        Boxes.Van heli = null;
        ConveyorParachute station = null;
        var l = Level(() => {
            heli = Boxes.Truck(STANDARD, Truck.TRUCK_TYPE.FLY_AWAY);
            station = Boxes.ParachuteStation();
            station.transform.position = new Vector3(4, 1, 0);
            return new[] { Boxes.Conveyor((box, 2, new[] { heli.truck })).conveyer };
        });
        var chuted = Object.Instantiate(box, new Vector3(3, 0, 0), Quaternion.identity);
        var bare = Object.Instantiate(box, new Vector3(-3, 0, 0), Quaternion.identity);
        Engine.Step(1);
        var mesh = chuted.transform.Find("Parachute").gameObject;
        // The parachute mesh is hidden until the station adds it.
        Assert.False(mesh.activeSelf);

        // The station pulls the box onto its BoxTarget within 0.3 s and starts its Drop animation.
        Engine.Send(station.gameObject, "OnTriggerStay", chuted.GetCollider());
        Engine.Run(0.3f);
        Assert.Equal(station.transform.Find("BoxTarget").position, chuted.transform.position);
        Assert.True(station.GetComponent<Animator>().GetBool("Drop"));
        station.AddParachuteToTarget();                              // the arm's animation event
        Assert.True(chuted.isBoxParachuteAdded && mesh.activeSelf);
        Assert.Equal(BoxState.MOVING, chuted.GetState());

        var stage = l.Stages[0];
        // Only the box with a parachute ships. The bare box counts as destroyed for the stage, yet
        // it stays in the scene (see the last check).
        Engine.Send(chuted.gameObject, "OnTriggerStay", heli.trigger);
        Engine.Send(bare.gameObject, "OnTriggerStay", heli.trigger);
        Assert.Equal(1, stage.boxesShipped);
        Assert.Equal(1, stage.boxesDestroyed);
        Assert.Equal("1/2", heli.count.text);
        // The shipped box opens its parachute, moves off, and is gone 6.5 s after loading.
        Assert.True(chuted.transform.Find("Parachute").GetComponent<Animator>().GetBool("Open"));
        var start = chuted.transform.position;
        Engine.Run(1f);
        Assert.NotEqual(start, chuted.transform.position);
        Engine.Run(5.5f);
        Assert.True(chuted == null);
        Assert.False(bare == null);
    }

    [Fact]
    public void BreakableBeltWarnsIsRepairedWithEditAndBreaksWhenNotRepaired() {
        BreakableConveyor belt = null;
        var l = Level(() => {
            // Placed near the player so that the repair input reaches it.
            belt = Boxes.BreakablePart(3f, 1f);
            belt.transform.position = new Vector3(-1, 0, -1);
            return new[] { Boxes.Conveyor((Boxes.BoxPrefab("Box", 1), 1, AnyTruck())).conveyer };
        });
        var player = l.Players[0];
        // There is no warning at 1.5 s; by 2.5 s the belt warns that it is about to break.
        Engine.Run(1.5f);
        Assert.False(belt.CheckIfConveyerIsGoingToBreak());
        Engine.Run(1f);
        Assert.True(belt.CheckIfConveyerIsGoingToBreak());

        // Right shift repairs the belt: the player is Repairing, back to Running 0.8 s later, and
        // the warning is cleared.
        InputTest.Tap(Keyboard.current, "rightShift");
        Engine.Step(2);
        Assert.Equal(Player.PLAYER_STATE.Repairing, player.GetPlayerState());
        Engine.Run(0.8f);
        Assert.Equal(Player.PLAYER_STATE.Running, player.GetPlayerState());
        Assert.False(belt.CheckIfConveyerIsGoingToBreak());

        // Left unrepaired, the belt breaks within 3.1 s: the Broken model is shown and unparented,
        // and Regular is removed from the belt.
        Engine.Run(3.1f);
        Assert.True(GameObject.Find("Broken").activeSelf && GameObject.Find("Broken").transform.parent == null);
        Assert.Null(belt.transform.Find("Regular"));
    }

    [Fact]
    public void BreakableBeltWithoutWarningParticlesStillWarnsAndBreaks() {
        BreakableConveyor belt = null;
        Level(() => {
            // Null warning particles: the warning by 1.5 s and the break by 2.5 s must still
            // happen.
            belt = Boxes.BreakablePart(2f, 1f).Set("m_startBreakingParticleCont", null);
            belt.transform.position = new Vector3(8, 0, 8);
            return new[] { Boxes.Conveyor((Boxes.BoxPrefab("Box", 1), 1, AnyTruck())).conveyer };
        });
        Engine.Run(1.5f);
        Assert.True(belt.CheckIfConveyerIsGoingToBreak());
        Engine.Run(1f);
        Assert.True(GameObject.Find("Broken").activeSelf);
    }

    [Fact]
    public void BellCallsTheShipWhichDocksTakesBoxesAndSailsAwayWithThemCountingThemShipped() {
        var box = Boxes.BoxPrefab("Box", 1, type: BLUE);
        Boat boat = null;
        Boxes.Van van = null;
        ShipBell bell = null;
        var l = Level(() => {
            (boat, van) = Boxes.Ship(BLUE, new Vector3(30, 0, 10), new Vector3(5, 0, 10), new Vector3(-30, 0, 10));
            bell = Boxes.Bell(boat);
            return new[] { Boxes.Conveyor((box, 2, new[] { van.truck })).conveyer };
        });
        // Reports whether the bell's monitor object named by the private field is active.
        var monitor = (string name) => ((GameObject)Engine.Get(bell, name)).activeSelf;
        Assert.False(boat.gameObject.activeSelf);
        Assert.True(monitor("callShipMonitor"));

        // The first ring calls the ship in. It docks after 6.1 s and is WAITING at (5, 0, 10) 4 s
        // later.
        bell.BellAction();
        Assert.Equal(Boat.SHIP_STATE.COMMING, boat.shipState);
        Assert.True(monitor("sailingShipMonitor"));
        Engine.Run(6.1f);
        Assert.Equal(Boat.SHIP_STATE.DOCKING, boat.shipState);
        Assert.True(monitor("anchorMonitor"));
        Engine.Run(4f);
        Assert.Equal(Boat.SHIP_STATE.WAITING, boat.shipState);
        Assert.Equal(new Vector3(5, 0, 10), boat.transform.position);
        Assert.True(monitor("waitMonitor"));

        var loaded = new[] { Object.Instantiate(box, new Vector3(5, 1, 10), Quaternion.identity), Object.Instantiate(box, new Vector3(6, 1, 10), Quaternion.identity) };
        Engine.Step(1);
        // Boxes on board are counted by the ship's truck, but they are not shipped while it waits.
        foreach (var p in loaded) Engine.Send(p.gameObject, "OnTriggerStay", van.trigger);
        Assert.Equal(2, van.truck.boxesInside);
        Assert.Equal(0, l.Stages[0].boxesShipped);

        // The second ring sends the ship away. At that moment it ships both boxes, completes its
        // truck and parents the boxes to the boat.
        bell.BellAction();
        Assert.Equal(Boat.SHIP_STATE.SWIMMING_AWAY, boat.shipState);
        Assert.True(monitor("completedMonitor"));
        Assert.Equal(2, l.Stages[0].boxesShipped);
        Assert.True(van.truck.isCompleted);
        Assert.All(loaded, p => Assert.Same(boat.transform, p.transform.parent));
        Engine.Run(10.1f);
        // After 10.1 s the boat is at its end point, and the boxes keep their height of 1 above
        // it. The boat then goes inactive.
        Assert.Equal(new Vector3(-30, 1, 10), loaded[0].transform.position);
        Assert.Equal(Boat.SHIP_STATE.IN_ACTIVE, boat.shipState);
        Assert.False(boat.gameObject.activeSelf);
    }

    // Boat.cs: a ship that has sailed away can be called again, and sails in again from where it went.
    [Fact]
    public void ShipThatSailedAwaySailsInAgainWhenCalledAgain() {
        Boat boat = null;
        ShipBell bell = null;
        Level(() => {
            var (ship, van) = Boxes.Ship(BLUE, new Vector3(30, 0, 10), new Vector3(5, 0, 10), new Vector3(-30, 0, 10));
            (boat, bell) = (ship, Boxes.Bell(ship));
            return new[] { Boxes.Conveyor((Boxes.BoxPrefab("Box", 1, type: BLUE), 2, new[] { van.truck })).conveyer };
        });
        // Call, then wait; call again to send the ship away, then wait until it is IN_ACTIVE.
        bell.BellAction();
        Engine.Run(10.1f);
        bell.BellAction();
        Engine.Run(10.1f);
        Assert.Equal(Boat.SHIP_STATE.IN_ACTIVE, boat.shipState);

        // A third call brings the ship back from its end point at x = -30.
        bell.BellAction();
        Assert.Equal(Boat.SHIP_STATE.COMMING, boat.shipState);
        Engine.Run(1f);
        Assert.InRange(boat.transform.position.x, -28f, -25f);     // a tenth of the way back
        Engine.Run(9.1f);
        // About 10.1 s after the call it is WAITING at the dock again.
        Assert.Equal(Boat.SHIP_STATE.WAITING, boat.shipState);
        Assert.Equal(new Vector3(5, 0, 10), boat.transform.position);
    }

    [Fact]
    public void AutoStartConveyorRunsFromTheStartAsDoesALeverOnFromTheStartThatIsPulledOffAndOn() {
        var box = Boxes.BoxPrefab("Box", 1);
        Boxes.Belt auto = null, pulled = null;
        Lever lever = null;
        var l = Level(() => {
            var van = Boxes.Truck(STANDARD);
            auto = Boxes.Conveyor((box, 1, new[] { van.truck }));
            // The auto-start belt runs with no button or lever.
            auto.conveyer.Set("autoStart", true);
            pulled = Boxes.Conveyor((box, 1, new[] { van.truck }));
            pulled.conveyer.transform.position = new Vector3(0, 0, 6);
            // The lever starts in the on state, so its belt runs from the start.
            lever = Boxes.Lever(pulled.conveyer).Set("activeFromStart", true);
            lever.transform.position = new Vector3(-1, 0, -1);
            return new[] { auto.conveyer, pulled.conveyer };
        });
        var player = l.Players[0];
        var anim = lever.GetComponent<Animator>();
        // Without any input, the auto belt spawns, the lever shows Enable, and the lever's belt is
        // RUNNING.
        Assert.NotNull(NextBox(auto));
        Assert.True(anim.GetBool("Enable"));
        Assert.Equal(BeltState.RUNNING, pulled.conveyer.ReturnConveyerState());

        InputTest.Tap(Keyboard.current, "enter");
        Assert.True(Engine.RunUntil(() => lever.IsInteracting, 3f));
        Assert.True(anim.GetBool("Disable"));
        lever.SetLeverState();                                       // the lever animation's event
        // The pull switches the belt to IDLE and stops its track, and the player is back to
        // Running.
        Assert.Equal(BeltState.IDLE, pulled.conveyer.ReturnConveyerState());
        Assert.False(pulled.track.IsTrackStarted);
        Assert.Equal(Player.PLAYER_STATE.Running, player.GetPlayerState());

        // A second pull switches the belt on again, and it spawns again. The auto belt keeps
        // running throughout.
        Engine.Run(0.5f);
        InputTest.Tap(Keyboard.current, "enter");
        Assert.True(Engine.RunUntil(() => lever.IsInteracting, 3f));
        lever.SetLeverState();
        Assert.Equal(BeltState.RUNNING, pulled.conveyer.ReturnConveyerState());
        Assert.NotNull(NextBox(pulled));
        Assert.True(auto.track.IsTrackStarted);
    }

    [Fact]
    public void LeverWithoutALockLampBecomesAvailableWhenItsStageEarnsAStar() {
        Lever lever = null;
        var l = Level(() => {
            var belt = Boxes.Conveyor((Boxes.BoxPrefab("Box", 1), 1, AnyTruck()));
            // The lever starts unavailable, and no lock lamp is given to it.
            lever = Boxes.Lever(belt.conveyer).Set("isAvailable", false);
            return new[] { belt.conveyer };
        });
        // StageCompletion links the stage to the lever that completing it should release.
        Boxes.Child(null, "StageCompletion").AddComponent<StageCompletion>().Set("stage", l.Stages[0]).Set("activationLever", lever);
        Engine.Step(1);
        // The stage earning its first star makes the lever available.
        l.Stages[0].starsEarned = 1;
        Assert.True((bool)Engine.Get(lever, "isAvailable"));
    }

    [Fact]
    public void CustomConveyorSpawnsTheBoxOfTheLastPressedButtonOneAfterAnother() {
        var red = Boxes.BoxPrefab("Red", 2, RED);
        var blue = Boxes.BoxPrefab("Blue", 3, BLUE);
        Boxes.Belt belt = null;
        ConveyerButton[] buttons = null;
        Level(() => {
            belt = Boxes.Conveyor((red, 1, new[] { Boxes.Truck(RED).truck }));
            var custom = belt.conveyer.gameObject.AddComponent<CustomConveyer>();
            buttons = new[] { Boxes.Button(belt.conveyer), Boxes.Button(belt.conveyer) };
            // Pairs each button with its box. Pressing the button calls ButtonClick with that
            // pair's index.
            var choices = new[] { red, blue }.Select((box, i) => {
                var c = new CustomConveyer.CustomBoxSpawn().Set("activationButton", buttons[i]).Set("boxToSpawn", box);
                int index = i;
                Boxes.Pressed(buttons[i]).AddListener(() => custom.ButtonClick(index));
                return c;
            }).ToArray();
            custom.Set("conveyer", belt.conveyer).Set("customBoxes", choices);
            return new[] { belt.conveyer };
        });
        // Pressing the blue button makes every spawned box blue (id 3).
        Engine.Send(buttons[1].gameObject, "OnTriggerEnter", belt.track.GetComponent<Collider>());
        Engine.Run(0.5f);                                             // the button stays pressed
        for (int i = 0; i < 3; i++) {
            var box = NextBox(belt);
            Assert.Equal(3, box.boxID);
            box.transform.position += Vector3.forward * 4f;
        }
        // Pressing the red button releases the blue one, and the next box is red (id 2).
        Engine.Send(buttons[0].gameObject, "OnTriggerEnter", belt.track.GetComponent<Collider>());
        Assert.False(buttons[1].GetComponentInChildren<Animator>().GetBool("enabled"));
        Assert.Equal(2, NextBox(belt).boxID);
    }

    [Fact]
    public void ButtonWithoutAHoldLockStillPressesAndStartsItsConveyor() {
        Boxes.Belt belt = null;
        ConveyerButton button = null;
        Level(() => {
            belt = Boxes.Conveyor((Boxes.BoxPrefab("Box", 1), 1, AnyTruck()));
            // With no hold-lock container, the press must still switch the button on and start the
            // belt.
            button = Boxes.Button(belt.conveyer).Set("m_clickHoldCont", null);
            return new[] { belt.conveyer };
        });
        Engine.Send(button.gameObject, "OnTriggerEnter", belt.track.GetComponent<Collider>());
        Assert.True(button.GetComponentInChildren<Animator>().GetBool("enabled"));
        Assert.Equal(BeltState.RUNNING, belt.conveyer.ReturnConveyerState());
    }

    [Fact]
    public void WeightButtonRunsItsConveyorsOnlyWhileAWeightStaysOnIt() {
        var box = Boxes.BoxPrefab("Box", 1);
        Boxes.Belt belt = null;
        ConveyerButton button = null;
        Level(() => {
            belt = Boxes.Conveyor((box, 2, AnyTruck()));
            // A weight button runs its conveyors only while something stays on it.
            button = Boxes.Button(belt.conveyer).Set("needsWeight", true);
            return new[] { belt.conveyer };
        });
        var weight = Object.Instantiate(box, button.transform.position, Quaternion.identity);
        Engine.Step(1);
        // A box entering the button's trigger acts as the weight, and 1 s later the belt is
        // running.
        Engine.Send(button.gameObject, "OnTriggerEnter", weight.GetCollider());
        Engine.Run(1f);
        Assert.Equal(BeltState.RUNNING, belt.conveyer.ReturnConveyerState());
        weight.transform.position += Vector3.right * 3;               // knocked off the button
        Engine.Run(0.3f);
        // 0.3 s after the weight is knocked off, the belt is IDLE and its track has stopped.
        Assert.Equal(BeltState.IDLE, belt.conveyer.ReturnConveyerState());
        Assert.False(belt.track.IsTrackStarted);
    }
}
