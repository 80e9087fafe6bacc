using System.Collections.Generic;
using TMPro;
using UnityEngine;

// The boxes and delivery objects as the level scenes and the box prefabs hold them: box prefabs (ManufacturingPart with
// its liftable outline and a child collider on the Box layer, registered under Resources/Boxes for GameManager's
// look-up by id), conveyors (spawn point, a ConveyerTrack piece under "ConveyerTrack", lamp, button), trucks
// (placeholders, monitor), capacity boxes and the shredder. Build them inside Engine.Build, in a level whose
// GameManager holds the belt materials (LevelScene's).
public static class Boxes {
    public static GameObject Child(Transform parent, string name, string layer = null) {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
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
        public ConveyorLamp lamp;
        public TextMeshProUGUI capacityText;
    }

    /// <summary>A conveyor whose boxesToSpawn entries are (box, count, trucks bound).</summary>
    public static Belt Conveyor(params (ManufacturingPart box, int count, Truck[] trucks)[] spawns) {
        var b = new Belt();
        var root = Child(null, "Conveyer");
        root.AddComponent<BoxCollider>();
        var tracks = Child(root.transform, "ConveyerTrack");
        var piece = Child(tracks.transform, "Track", "Conveyour");
        piece.AddComponent<MeshRenderer>().sharedMaterial = LevelScene.Belt("BeltInactive");
        piece.AddComponent<Rigidbody>().isKinematic = true;
        b.track = piece.AddComponent<ConveyerTrack>();
        b.spawnPoint = Child(root.transform, "SpawnPoint").transform;
        var lamp = Child(root.transform, "Lamp");
        lamp.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(), new Material() };
        var fx = Child(lamp.transform, "LampFX");
        fx.AddComponent<Animator>();
        b.lamp = lamp.AddComponent<ConveyorLamp>();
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

    /// <summary>A floor button whose press event starts the conveyors, as the scenes wire it.</summary>
    public static ConveyerButton Button(params Conveyer[] conveyers) {
        var go = Child(null, "Button");
        go.AddComponent<BoxCollider>();
        var model = Child(go.transform, "Model");
        model.AddComponent<MeshRenderer>().sharedMaterial = new Material();
        model.AddComponent<Animator>();
        var hold = Child(go.transform, "ClickHold");
        Child(hold.transform, "Lock").AddComponent<Animator>();
        var press = new UnityEngine.Events.UnityEvent();
        foreach (var c in conveyers) press.AddListener(() => c.SetConveyorRunning(true));
        return go.AddComponent<ConveyerButton>().Set("m_conveyersBinded", conveyers).Set("m_conveyerLamp", new ConveyorLamp[0]).Set("m_clickHoldCont", hold)
            .Set("m_customActionToInvokeActive", press).Set("m_customActionToInvokeInActive", new UnityEngine.Events.UnityEvent());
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
            .Set("boxTypes", new[] { accepts }).Set("truckType", kind).Set("eventOnDriveOff", new UnityEngine.Events.UnityEvent());
        v.truck.m_monitor = v.monitor;
        return v;
    }
}
