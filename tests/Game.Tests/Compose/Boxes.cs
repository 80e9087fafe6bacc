using System.Collections.Generic;
using TMPro;
using UnityEngine;

// The boxes and delivery objects as the level scenes and the box prefabs hold them: box prefabs (ManufacturingPart with
// its liftable outline and a child collider on the Box layer, registered under Resources/Boxes for GameManager's
// look-up by id), capacity boxes, conveyors (spawn point, a ConveyerTrack piece under "ConveyerTrack", lamp) with
// their buttons and levers, trucks (placeholders, monitor), the shredder, the parachute station, the breakable belt,
// ships and their bell. Build them in a LevelScene stage (the tracks use LevelScene's belt materials).
public static class Boxes {
    public static GameObject Child(Transform parent, string name, string layer = null) {
        var go = TitleScene.Child(parent, name);
        if (layer != null) go.layer = LayerMask.NameToLayer(layer);
        return go;
    }

    /// <summary>A box prefab: ManufacturingPart + LiftableBox + Rigidbody on the root, its collider on a Box-layer child.</summary>
    public static ManufacturingPart BoxPrefab(string name, int id, ManufacturingPart.BOX_TYPE type = ManufacturingPart.BOX_TYPE.STANDARD,
                                              bool folded = true, bool filled = true, bool parachute = false) {
        var root = Engine.Prefab(name);
        Child(root.transform, "Collider", "Box").AddComponent<BoxCollider>();
        var model = Child(root.transform, "Model");
        var mesh = model.AddComponent<SkinnedMeshRenderer>();
        mesh.sharedMesh = new Mesh();
        var anim = model.AddComponent<Animator>();
        var outline = Child(root.transform, "Outline").AddComponent<MeshRenderer>();
        var foam = Child(root.transform, "Foam");
        foam.SetActive(false);
        root.AddComponent<Rigidbody>();
        var part = root.AddComponent<ManufacturingPart>();
        part.boxID = id;
        part.Set("boxType", type).Set("isBoxFoldedAtStart", folded).Set("isBoxFilledAtStart", filled)
            .Set("m_mainBoxRenderer", mesh).Set("m_foldedBoxAnim", anim).Set("m_foamParticle", foam);
        var liftable = root.AddComponent<LiftableBox>().Set("m_rendererOutline", outline);
        part.Set("m_liftableBox", liftable);
        if (parachute) {
            var chute = Child(root.transform, "Parachute");
            root.AddComponent<BoxParachute>().Set("parachuteMesh", chute).Set("parachuteAnimator", chute.AddComponent<Animator>());
        }
        Engine.RegisterPrefab("Boxes/" + name, root);
        return part;
    }

    /// <summary>A container holding `capacity` boxes of `box`, its collider on a Box-layer child.</summary>
    public static BoxCapacity CapacityBox(int capacity, ManufacturingPart box, bool canDeliverToTruck = true) {
        var root = Child(null, "Container");
        Child(root.transform, "Collider", "Box").AddComponent<BoxCollider>();
        root.AddComponent<Rigidbody>();
        var c = root.AddComponent<BoxCapacity>().Set("capacity", capacity).Set("boxToSpawn", box).Set("canDeliverToTruck", canDeliverToTruck);
        root.AddComponent<LiftableBox>().Set("m_rendererOutline", Child(root.transform, "Outline").AddComponent<MeshRenderer>()).Set("capacity", c);
        return c;
    }

    public class Belt {
        public Conveyer conveyer;
        public ConveyerTrack track;
        public Transform spawnPoint;
        public TextMeshProUGUI capacityText;
    }

    static ConveyerTrack Track(Transform parent, string name) {
        var go = Child(parent, name, "Conveyour");
        go.AddComponent<MeshRenderer>().sharedMaterial = LevelScene.Belt("BeltInactive");
        go.AddComponent<Rigidbody>().isKinematic = true;
        return go.AddComponent<ConveyerTrack>();
    }

    static ConveyorLamp Lamp(Transform parent) {
        var lamp = Child(parent, "Lamp");
        lamp.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(), new Material() };
        Child(lamp.transform, "LampFX").AddComponent<Animator>();
        return lamp.AddComponent<ConveyorLamp>();
    }

    /// <summary>A conveyor whose boxesToSpawn entries are (box, count, trucks bound).</summary>
    public static Belt Conveyor(params (ManufacturingPart box, int count, Truck[] trucks)[] spawns) {
        var root = Child(null, "Conveyer");
        root.AddComponent<BoxCollider>();
        var b = new Belt { track = Track(Child(root.transform, "ConveyerTrack").transform, "Track"), spawnPoint = Child(root.transform, "SpawnPoint").transform };
        Lamp(root.transform);
        var list = new List<Conveyer.BoxSpawn>();
        foreach (var s in spawns) list.Add(new Conveyer.BoxSpawn { m_manufacturingPart = s.box, count = s.count, m_truckBinded = s.trucks ?? new Truck[0] });
        b.conveyer = root.AddComponent<Conveyer>().Set("m_boxSpawnPoint", b.spawnPoint).Set("boxesToSpawn", list);
        return b;
    }

    /// <summary>Makes the conveyor a capacity conveyor with its count shown on a text.</summary>
    public static Belt WithCapacity(this Belt b) {
        b.capacityText = Child(b.conveyer.transform, "Capacity").AddComponent<TextMeshProUGUI>();
        b.conveyer.Set("hasCapacity", true).Set("capacityShow", b.capacityText);
        return b;
    }

    public static UnityEngine.Events.UnityEvent Pressed(ConveyerButton b) => (UnityEngine.Events.UnityEvent)Engine.Get(b, "m_customActionToInvokeActive");

    /// <summary>A floor button whose press event starts the conveyors, as the scenes wire it.</summary>
    public static ConveyerButton Button(params Conveyer[] conveyers) {
        var go = Child(null, "Button");
        go.AddComponent<BoxCollider>();
        var model = Child(go.transform, "Model");
        model.AddComponent<MeshRenderer>().sharedMaterial = new Material();
        model.AddComponent<Animator>();
        var hold = Child(go.transform, "ClickHold");
        Child(hold.transform, "Lock").AddComponent<Animator>();
        var button = go.AddComponent<ConveyerButton>().Set("m_conveyersBinded", conveyers).Set("m_clickHoldCont", hold);
        foreach (var c in conveyers) Pressed(button).AddListener(() => c.SetConveyorRunning(true));
        return button;
    }

    public class Van {
        public Truck truck;
        public Collider trigger;
        public ConveyerProgressMonitor monitor;
        public TextMeshProUGUI count;
        public Transform[] placeholders;
    }

    /// <summary>A truck (tag Truck, trigger collider, placeholders) with its progress monitor.</summary>
    public static Van Truck(ManufacturingPart.BOX_TYPE accepts, Truck.TRUCK_TYPE kind = global::Truck.TRUCK_TYPE.ENTER_NORMALLY, int places = 2) {
        var v = new Van();
        var root = Child(null, "Truck");
        root.tag = "Truck";
        v.trigger = root.AddComponent<BoxCollider>();
        var holder = Child(root.transform, "Placeholders");
        v.placeholders = new Transform[places];
        for (int i = 0; i < places; i++) {
            v.placeholders[i] = Child(holder.transform, "Place" + i).transform;
            v.placeholders[i].localPosition = new Vector3(i, 1, 0);
        }
        var monitor = Child(null, "Monitor");
        v.count = Child(monitor.transform, "Count").AddComponent<TextMeshProUGUI>();
        Child(monitor.transform, "Screen").AddComponent<Animator>();
        v.monitor = monitor.AddComponent<ConveyerProgressMonitor>().Set("m_boxesCount", v.count).Set("requirementBoxType", accepts);
        v.truck = root.AddComponent<Truck>().Set("m_boxPlaceholder", holder.transform).Set("m_truckAnimator", root.AddComponent<Animator>())
            .Set("boxTypes", new[] { accepts }).Set("truckType", kind);
        v.truck.m_monitor = v.monitor;
        return v;
    }

    /// <summary>A running shredder (its tracks, rotor, lamp, particles, output point) that leaves `recycled` for boxes and `burger` for players.</summary>
    public static Shredder Shredder(GameObject recycled, GameObject burger) {
        var root = Child(null, "Shredder");
        root.AddComponent<BoxCollider>();
        var particles = Child(root.transform, "Particles");
        Child(particles.transform, "Sparks").AddComponent<ParticleSystem>();
        return root.AddComponent<Shredder>().Set("m_rotorAnimator", Child(root.transform, "Rotor").AddComponent<Animator>())
            .Set("m_shredderTrack", Track(root.transform, "ShredderTrack")).Set("m_spawnerTrack", Track(root.transform, "SpawnerTrack"))
            .Set("m_trackRenderer", Child(root.transform, "Inside").AddComponent<MeshRenderer>()).Set("m_spawnPoint", Child(root.transform, "Output").transform)
            .Set("m_shredderParticleCont", particles.transform).Set("m_burgerStack", burger).Set("m_recycledBox", recycled)
            .Set("m_lamp", Lamp(root.transform)).Set("foamParticle", Child(root.transform, "Foam").AddComponent<ParticleSystem>())
            .Set("isAutoWorking", true);
    }

    /// <summary>The parachute station over a belt: its trigger, the point a box is drawn to, the dropping arm.</summary>
    public static ConveyorParachute ParachuteStation() {
        var root = Child(null, "ParachuteStation");
        root.AddComponent<BoxCollider>();
        return root.AddComponent<ConveyorParachute>().Set("boxTarget", Child(root.transform, "BoxTarget").transform).Set("animator", root.AddComponent<Animator>());
    }

    /// <summary>A breakable belt piece installed from the start: its regular and broken models, its running track,
    /// the repair indicator (ConveyorParts' prefab) and particles; it breaks `lifespan` s in, warning `fixTime` s before.</summary>
    public static BreakableConveyor BreakablePart(float lifespan, float fixTime) {
        var root = Child(null, "BreakableBelt");
        root.AddComponent<Animator>();
        var regular = Child(root.transform, "Regular");
        var broken = Child(root.transform, "Broken");
        broken.SetActive(false);
        var track = Track(Child(root.transform, "TrackParent").transform, "Track").Set("isTrackStarted", true);
        var warn = Child(root.transform, "Warning");
        Child(warn.transform, "Smoke").AddComponent<ParticleSystem>();
        return root.AddComponent<BreakableConveyor>().Set("m_regularPart", regular).Set("m_breakablePart", broken).Set("m_conveyorTrack", track)
            .Set("m_actionIndicator", ConveyorParts.Indicator()).Set("m_fixParticle", Child(root.transform, "FixFx").AddComponent<ParticleSystem>())
            .Set("m_startBreakingParticleCont", warn.transform).Set("customBreakingTime", new Vector2(lifespan, lifespan)).Set("customTimeToFixConveyor", fixTime);
    }

    /// <summary>A ship (hidden until called) carrying a field truck for `accepts`, that docks at `dock` and sails to `end`.</summary>
    public static (Boat boat, Van van) Ship(ManufacturingPart.BOX_TYPE accepts, Vector3 start, Vector3 dock, Vector3 end) {
        var root = Child(null, "Ship");
        root.transform.position = start;
        var hull = Child(root.transform, "Hull");
        var van = Truck(accepts, global::Truck.TRUCK_TYPE.FIELD_ENTER);
        van.truck.transform.SetParent(root.transform, false);
        van.truck.Set("type", global::Truck.TYPE.BOAT).Set("fieldCont", Child(root.transform, "Field"));
        var boat = root.AddComponent<Boat>().Set("rb", root.AddComponent<Rigidbody>()).Set("shipRbCont", hull.transform).Set("boxType", accepts)
            .Set("shipStandTarget", Child(null, "Dock").transform).Set("shipEndTarget", Child(null, "SeaEnd").transform).Set("truckCont", van.truck)
            .Set("swimInCurvePos", AnimationCurve.Linear(0, 0, 1, 1)).Set("swimInCurveRot", AnimationCurve.Linear(0, 0, 1, 1))
            .Set("swimAwayCurve", AnimationCurve.Linear(0, 0, 1, 1)).Set("wobbleRotationSpeed", 1f).Set("amplitudeRot", 2f).Set("amplitudeY", 0.01f);
        ((Transform)Engine.Get(boat, "shipStandTarget")).position = dock;
        ((Transform)Engine.Get(boat, "shipEndTarget")).position = end;
        return (boat, van);
    }

    /// <summary>The bell by the dock with its monitors; the ships' dock and wait events switch its monitors, as the scenes wire them.</summary>
    public static ShipBell Bell(params Boat[] boats) {
        var root = Child(null, "ShipBell");
        var bell = root.AddComponent<ShipBell>().Set("bell", Child(root.transform, "Bell").AddComponent<Animator>()).Set("boats", boats)
            .Set("monitorAnimator", root.AddComponent<Animator>());
        foreach (var m in new[] { "callShipMonitor", "sailingShipMonitor", "anchorMonitor", "waitMonitor", "completedMonitor" }) bell.Set(m, Child(root.transform, m));
        foreach (var i in new[] { "boxIcon", "anchorIcon", "commingShipIcon", "callShipIcon" }) bell.Set(i, Child(root.transform, i).AddComponent<UnityEngine.UI.Image>());
        foreach (var b in boats) {
            ((UnityEngine.Events.UnityEvent)Engine.Get(b, "OnDock")).AddListener(bell.SetDockingMonitor);
            ((UnityEngine.Events.UnityEvent)Engine.Get(b, "OnWait")).AddListener(bell.SetWaitForLoadMonitor);
        }
        return bell;
    }

    /// <summary>A lever whose toggle events start and stop the conveyor, as the scenes wire them.</summary>
    public static Lever Lever(Conveyer conveyer) {
        var root = Child(null, "Lever");
        var lever = root.AddComponent<Lever>();
        root.AddComponent<Animator>();
        lever.m_leverWithBase = Child(root.transform, "Base");
        lever.m_lever = Child(lever.m_leverWithBase.transform, "Handle").transform;
        lever.placeholder = Child(root.transform, "Hand").transform;
        lever.placeholder.localPosition = new Vector3(0, 0, -0.6f);
        lever.m_customEventOnToggleOn.AddListener(() => conveyer.SetConveyorRunning(true));
        lever.m_customEventOnToggleOff.AddListener(() => conveyer.SetConveyorRunning(false));
        conveyer.Set("conveyerLever", lever);
        return lever;
    }
}
