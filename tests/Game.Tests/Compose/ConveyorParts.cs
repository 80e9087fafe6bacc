using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The conveyor parts as the level scenes and their prefabs hold them: placements under a conveyor (standing points as
// children), pullable track pieces (model with its collider first, grab points second, a ConveyerTrack), pushable
// stations (packing/filler/driveable: grab points with a standing spot, arrows, seats, barriers, the action indicator),
// the rotator and the spring; plus the Resources prefabs they load (the placement's selection mesh, Conveyer/<name>).
// Build them inside Engine.Build (or a LevelScene Stage/Extra action) after LevelScene.Load's prefabs are registered.
public static class ConveyorParts {
    public static void RegisterPrefabs() {
        var mesh = Engine.Prefab("SelectionMesh");
        mesh.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Selection"));
        LevelScene.Child(mesh, "Particles").AddComponent<MeshRenderer>();
        mesh.AddComponent<PlacementFX>();
        Engine.RegisterPrefab("LoadableObjects/Fx/SelectionMesh", mesh);
    }

    // A placement at the conveyor's local position, with a standing point on either side.
    public static Placement Placement(Transform conveyor, Vector3 local) {
        var p = LevelScene.Child(conveyor.gameObject, "Placement", local);
        LevelScene.Child(p, "StandLeft", new Vector3(-1, 0, 0));
        LevelScene.Child(p, "StandRight", new Vector3(1, 0, 0));
        return p.AddComponent<Placement>();
    }

    static MeshRenderer Model(GameObject root) {
        var model = LevelScene.Child(root, "Model");
        var r = model.AddComponent<MeshRenderer>();
        r.sharedMaterials = new[] { new Material(Shader.Find("Toon")), new Material(Shader.Find("Belt")) };
        model.AddComponent<MeshCollider>();
        return r;
    }
    // The belt the piece adds to its conveyor when placed.
    static void Track(GameObject root) {
        LevelScene.Child(root, "Track").AddComponent<ConveyerTrack>();
    }

    // A pullable track piece (prefab Conveyer/<name>) with grab points at its two ends; without `track`, a piece with no belt of its own.
    public static PullableObject Pullable(string name, Vector3 position, bool track = true) {
        var root = new GameObject(name + " (1)");
        root.transform.position = position;
        root.AddComponent<Animator>();
        Model(root);
        var grab = LevelScene.Child(root, "GrabPoints");
        LevelScene.Child(grab, "Grab0", new Vector3(0, 0, -0.6f));
        LevelScene.Child(grab, "Grab1", new Vector3(0, 0, 0.6f)).transform.localRotation = Quaternion.Euler(0, 180, 0);
        if (track) Track(root);
        var prefab = Engine.Prefab(name);
        Engine.RegisterPrefab("Conveyer/" + name, prefab);
        var part = root.AddComponent<PullableObject>();
        part.m_grabPlaceholder = grab.transform;
        part.m_prefab = prefab;
        return part;
    }

    // A spring on a pullable piece (the spring's parent gives the launch direction).
    public static ConveyorSpring Spring(PullableObject part, float preAdjustedPower = 0) {
        var s = LevelScene.Child(part.gameObject, "Spring", Vector3.up);
        s.AddComponent<BoxCollider>();
        var line = LevelScene.Child(s, "Trajectory").AddComponent<LineRenderer>();
        line.sharedMaterial = new Material(Shader.Find("Trajectory"));
        var spring = s.AddComponent<ConveyorSpring>().Set("m_animator", s.AddComponent<Animator>()).Set("m_lineTrajectory", line)
            .Set("preAdjustedPower", preAdjustedPower).Set("OnShoot", new UnityEngine.Events.UnityEvent());
        part.Set("m_spring", spring);
        return spring;
    }

    // A pushable station: T is PackingConveyor, FillerConveyor or DriveableConveyor (null: a plain pushable).
    public static PushableObject Station<T>(Vector3 position, PushableObject.PUSHABLE_TYPE type) where T : DriveableConveyor {
        var root = new GameObject(typeof(T).Name);
        root.transform.position = position;
        root.AddComponent<Animator>();
        Model(root);
        var grab = LevelScene.Child(root, "GrabPoints");
        var g = LevelScene.Child(grab, "Grab0", new Vector3(0, 0, -0.8f));
        LevelScene.Child(g, "Stand", new Vector3(0, 0, -0.4f));
        var arrows = LevelScene.Child(root, "Arrows");
        LevelScene.Child(arrows, "Arrow").AddComponent<ParticleSystem>();
        Track(root);
        var push = root.AddComponent<PushableObject>().Set("type", type).Set("m_arrowIndicatorPlaceholder", arrows.transform);
        push.m_grabPlaceholder = grab.transform;

        // Where a box on the belt is drawn in to be worked on (its collider is what the box's trigger meets).
        var target = LevelScene.Child(root, "BoxTarget", new Vector3(0, 0.5f, 0));
        target.layer = LayerMask.NameToLayer("Interacting");
        target.AddComponent<BoxCollider>();
        var keys = LevelScene.Child(root, "Keybinds");
        var seat = LevelScene.Child(root, "Seat", new Vector3(0, 0.5f, 0.8f));
        var entry = LevelScene.Child(root, "BarrierEntry");
        var exit = LevelScene.Child(root, "BarrierExit");
        var conveyor = root.AddComponent<T>().Set("m_indication", Indicator()).Set("m_keybindPlaceholder", LevelScene.Child(keys, "Key").transform)
            .Set("m_keybindExtraPlaceholder", LevelScene.Child(keys, "Extra").transform).Set("m_sitPlaceholders", new[] { seat.transform })
            .Set("m_barrierEntryAnimator", entry.AddComponent<Animator>()).Set("m_barrierExitAnimator", exit.AddComponent<Animator>())
            .Set("m_barrierColliders", new Collider[] { entry.AddComponent<BoxCollider>(), exit.AddComponent<BoxCollider>() });
        if (conveyor is PackingConveyor) conveyor.Set("m_wrapperAnimator", LevelScene.Child(root, "Wrapper").AddComponent<Animator>());
        if (conveyor is FillerConveyor) {
            var tubes = LevelScene.Child(root, "Tubes").AddComponent<MeshRenderer>();
            tubes.sharedMaterial = new Material(Shader.Find("Foam"));
            conveyor.Set("m_screensAnimator", LevelScene.Child(root, "Screens").AddComponent<Animator>()).Set("m_foamTubesRenderer", tubes)
                .Set("m_foamFillParticle", LevelScene.Child(root, "FoamFx").AddComponent<ParticleSystem>()).Set("m_foamFill", LevelScene.Child(root, "Foam").transform);
        }
        return push;
    }

    // The station's action indicator prefab (fill, key text or button image).
    public static ConveyorActionIndicator Indicator() {
        var i = Engine.Prefab("ConveyorActionIndicator");
        i.AddComponent<RectTransform>();
        return i.AddComponent<ConveyorActionIndicator>().Set("m_animator", i.AddComponent<Animator>()).Set("m_fill", LevelScene.Img(i, "Fill"))
            .Set("m_colorFill", new Gradient()).Set("m_keybindText", LevelScene.Text(i, "Key")).Set("m_keybindImage", LevelScene.Img(i, "Button"))
            .Set("m_exclamationSprite", new Sprite { name = "exclamation" });
    }

    // A turntable turning itself: the trigger volume (tag Rotator) and its two arrows.
    public static Rotator Rotator(Vector3 position) {
        var root = new GameObject("Rotator") { tag = "Rotator" };
        root.transform.position = position;
        root.AddComponent<BoxCollider>().size = new Vector3(3, 2, 3);
        return root.AddComponent<Rotator>().Set("m_rotator", root.transform)
            .Set("inactiveColor", new Color32(100, 100, 100, 255)).Set("activeColor", new Color32(255, 210, 9, 255))
            .Set("m_leftArrow", LevelScene.Child(root, "Left").AddComponent<SpriteRenderer>()).Set("m_rightArrow", LevelScene.Child(root, "Right").AddComponent<SpriteRenderer>());
    }

    // The part of a pushable that tells a rotator it stands on it.
    public static RotatorDetection Detection(PushableObject push) =>
        LevelScene.Child(push.gameObject, "RotatorDetection").AddComponent<RotatorDetection>().Set("pushableObject", push);
}
