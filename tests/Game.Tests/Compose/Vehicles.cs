using UnityEngine;

// The vehicles as the level scenes hold them: cranes (static with a rope hook, or on rails with push points, arrows and
// rail bounds), forklifts (wheels, seats, fork with its buddy trigger, obstruction prompts), ship cranes and elevators.
// Build them inside a level (LevelScene.Options.Extra): their scripts read the GameManager and the pause screen.
// The crane's and forklift's own colliders are on the Interacting / Forklift layers, out of the players' stuck check.
public static class Vehicles {
    public class CraneParts {
        public CraneController controller;
        public CranePlierCollider pliers;
        public CraneRopeController rope;
        public Rigidbody body, hook;
        public ConfigurableJoint hookJoint;
        public ConfigurableJoint[] forkBones;
        public Transform seat, catchPoint;
        public ParticleSystem[] arrows;
    }

    // A crane turning on its base at `at`; the seat is a unit behind it, the pliers hang from the hook in front.
    // On rails: pushed along the rail bounds from its two push points (one each side on z), with arrows shown near it.
    public static CraneParts Crane(Vector3 at, bool rope = true, Bounds? rails = null) {
        var c = new CraneParts();
        var root = Part(null, "Crane", at);
        c.body = root.AddComponent<Rigidbody>();
        c.seat = Part(root, "Seat", new Vector3(0, 0, -1)).transform;
        var hookGo = Part(root, "Hook", new Vector3(0, 3, 2));
        c.hook = hookGo.AddComponent<Rigidbody>();
        var pliersGo = Part(hookGo, "Pliers", new Vector3(0, -0.5f, 0));
        var grab = pliersGo.AddComponent<BoxCollider>();
        var trajectory = Part(null, "Trajectory");
        var line = trajectory.AddComponent<LineRenderer>();
        line.sharedMaterial = new Material(Shader.Find("DottedLine"));
        c.catchPoint = Part(pliersGo, "CatchPoint", new Vector3(0, -0.5f, 0)).transform;
        c.pliers = pliersGo.AddComponent<CranePlierCollider>().Set("m_horizontalPlier", new[] { Jaw(pliersGo, 0), Jaw(pliersGo, 1), Jaw(pliersGo, 2), Jaw(pliersGo, 3) })
            .Set("m_pliersOpenCurve", AnimationCurve.Linear(0, 0, 1, 1)).Set("m_CatchPoint", c.catchPoint).Set("m_craneTrajectory", trajectory.transform)
            .Set("m_craneTrajectoryLineRenderer", line).Set("hookRb", c.hook).Set("grabColl", grab);
        c.forkBones = new[] { Bone(root, 0), Bone(root, 1) };
        c.controller = root.AddComponent<CraneController>().Set("m_sitPlaceholder", c.seat)
            .Set("m_keybindPlaceholder", Part(root, "Key", new Vector3(0, 2, 0)).transform).Set("m_keybindPlaceholderExtra", Part(root, "KeyExtra", new Vector3(0, 2.5f, 0)).transform)
            .Set("m_craneBody", c.body).Set("m_hydraulicFirst", Part(root, "HydraulicA", new Vector3(0, 1, 0)).transform)
            .Set("m_hydraulicSecond", Part(root, "HydraulicB", new Vector3(0, 2, 1)).transform).Set("shadowLayerMask", (LayerMask)LayerMask.GetMask("MainLevel"))
            .Set("m_cranePlierBehaviour", c.pliers).Set("m_forkBones", c.forkBones).Set("m_placeholderPush", new Transform[0]);
        c.pliers.Set("m_crane", c.controller);
        if (rope) {
            var ropeGo = Part(root, "Rope");
            c.hookJoint = hookGo.AddComponent<ConfigurableJoint>();
            c.rope = ropeGo.AddComponent<CraneRopeController>().Set("ascendSpeed", 2f).Set("descendSpeed", 2f).Set("minDescentInUnits", 2f)
                .Set("craneController", c.controller).Set("craneHook", hookGo.transform).Set("craneHookHindge", Part(root, "Hinge", new Vector3(0, 4, 2)).transform)
                .Set("ropeRenderer", ropeGo.AddComponent<LineRenderer>()).Set("hookJoint", c.hookJoint);
            c.controller.Set("craneRopeController", c.rope);
        }
        if (rails != null) {
            root.AddComponent<Animator>();
            var arrows = Part(root, "Arrows");
            c.arrows = new[] { Part(arrows, "Arrow0").AddComponent<ParticleSystem>(), Part(arrows, "Arrow1").AddComponent<ParticleSystem>() };
            var railGo = Part(null, "Rails", rails.Value.center);
            var bounds = railGo.AddComponent<BoxCollider>();
            bounds.size = rails.Value.size;
            // Each push point faces the crane, so the pusher pushes along z.
            var push0 = Part(root, "Push0", new Vector3(0, 0, -1.5f));
            var push1 = Part(root, "Push1", new Vector3(0, 0, 1.5f));
            push1.transform.localRotation = Quaternion.Euler(0, 180, 0);
            c.controller.Set("craneType", System.Enum.Parse(typeof(CraneController).GetNestedType("CraneType", System.Reflection.BindingFlags.NonPublic), "ON_RAILS")).Set("m_railsBinded", railGo.AddComponent<CraneRaillingBounds>().Set("m_boundsCollider", bounds))
                .Set("m_arrowPlacholderCont", arrows.transform).Set("m_placeholderPush", new[] { push0.transform, push1.transform });
        }
        return c;
    }

    public class ForkliftParts {
        public ForkliftController controller;
        public Rigidbody body;
        public Transform[] seats;
        public Transform fork, grabCheck;
        public Collider forkWall;
        public WheelCollider steering, wheelL, wheelR;
        public Animator[] obstruction;
        public ForkliftForkBuddyCheck buddy;
    }

    // A forklift at `at`: seats a unit left and right of it, the fork in front (-z, its driving forward), obstructions on
    // the MainLevel layer.
    public static ForkliftParts Forklift(Vector3 at) {
        var f = new ForkliftParts();
        var root = Part(null, "Forklift", at, "Forklift");
        f.body = root.AddComponent<Rigidbody>();
        root.AddComponent<BoxCollider>().size = new Vector3(1.4f, 2, 3);
        f.steering = Wheel(root, "WheelBack", new Vector3(0, 0.3f, 1));
        f.wheelL = Wheel(root, "WheelL", new Vector3(-0.6f, 0.3f, -1));
        f.wheelR = Wheel(root, "WheelR", new Vector3(0.6f, 0.3f, -1));
        f.seats = new[] { Part(root, "SeatL", new Vector3(-1, 0, 0)).transform, Part(root, "SeatR", new Vector3(1, 0, 0)).transform };
        var fork = Part(root, "Fork", default, "Forklift");
        f.fork = fork.transform;
        f.forkWall = fork.AddComponent<BoxCollider>();
        var forkCollider = Part(fork, "ForkCollider", default, "Forklift").AddComponent<MeshCollider>();
        f.grabCheck = Part(fork, "GrabCheck", new Vector3(0, 0.1f, 0)).transform;
        var buddy = Part(fork, "BuddyCheck", new Vector3(0, 0.5f, 0), "Forklift");
        buddy.AddComponent<BoxCollider>();
        f.buddy = buddy.AddComponent<ForkliftForkBuddyCheck>();
        f.obstruction = new[] { Part(root, "ObstructionL").AddComponent<Animator>(), Part(root, "ObstructionR").AddComponent<Animator>() };
        f.controller = root.AddComponent<ForkliftController>().Set("m_steeringCollider", f.steering).Set("m_frontWheelL", f.wheelL).Set("m_frontWheelR", f.wheelR)
            .Set("m_sitPlaceholders", f.seats).Set("m_steeringController", Part(root, "SteeringWheel", new Vector3(0, 1, 0.5f)).transform)
            .Set("m_fork", f.fork).Set("m_forkCollider", forkCollider).Set("forkLayerMask", (LayerMask)LayerMask.GetMask("MainLevel", "Box"))
            .Set("m_grabCheck", f.grabCheck).Set("strongHit", Part(root, "StrongHit").AddComponent<ParticleSystem>())
            .Set("simpleHit", Part(root, "SimpleHit").AddComponent<ParticleSystem>()).Set("obstructionAvailability", f.obstruction)
            .Set("obstructionLayerMask", (LayerMask)LayerMask.GetMask("MainLevel"));
        f.buddy.Set("controller", f.controller);
        return f;
    }

    // A ship crane whose body goes through the targets (position, rotation, delay, duration), with a lamp lit while moving.
    public static ShipCrane ShipCrane(out ConveyorLamp lamp, params ShipCrane.CraneTarget[] targets) {
        var root = Part(null, "ShipCrane");
        var lampGo = Part(root, "Lamp");
        lampGo.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(), new Material() };
        Part(lampGo, "LampFX").AddComponent<Animator>();
        lamp = lampGo.AddComponent<ConveyorLamp>();
        return root.AddComponent<ShipCrane>().Set("craneCont", Part(root, "Body").AddComponent<Rigidbody>()).Set("craneTargets", targets)
            .Set("movementAnimCurve", AnimationCurve.Linear(0, 0, 1, 1)).Set("rotationAnimCurve", AnimationCurve.Linear(0, 0, 1, 1))
            .Set("lamp", new[] { lamp });
    }

    // An elevator whose cart runs between points a and b.
    public static Elevator Elevator(Vector3 a, Vector3 b, bool autoStart = true) {
        var root = Part(null, "Elevator");
        return root.AddComponent<Elevator>().Set("cart", Part(root, "Cart", a).AddComponent<Rigidbody>())
            .Set("movementPoints", new[] { Part(root, "A", a).transform, Part(root, "B", b).transform })
            .Set("railWheels", new[] { Part(root, "Wheel0").transform, Part(root, "Wheel1").transform })
            .Set("movementCurve", AnimationCurve.Linear(0, 0, 1, 1)).Set("autoStart", autoStart);
    }

    static Transform Jaw(GameObject pliers, int i) => Part(pliers, "Jaw" + i).transform;

    static ConfigurableJoint Bone(GameObject root, int i) {
        var j = Part(root, "ForkBone" + i).AddComponent<ConfigurableJoint>();
        j.lowAngularXLimit = new SoftJointLimit { limit = -40 };
        j.highAngularXLimit = new SoftJointLimit { limit = 40 };
        return j;
    }

    static WheelCollider Wheel(GameObject root, string name, Vector3 at) {
        var w = Part(root, name, at, "Forklift");
        Part(w, "Model");
        return w.AddComponent<WheelCollider>();
    }

    static GameObject Part(GameObject parent, string name, Vector3 local = default, string layer = "Interacting") {
        var go = LevelScene.Child(parent, name, local);
        go.layer = LayerMask.NameToLayer(layer);
        return go;
    }
}
