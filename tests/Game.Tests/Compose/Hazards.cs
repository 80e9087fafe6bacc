using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static LevelScene;

// The hazards and gadgets as the level scenes hold them, built inside a level scene (LevelScene.Options.Extra).
public static class Hazards {
    // A sliding door: two leaves moving 0 -> 2 on x in 1 s; with allButtons it opens only when all of them are pressed.
    public static Door Door(string name, Vector3 pos = default, bool loop = false, params Transform[] allButtons) {
        var d = Child(null, name, pos);
        var door = d.AddComponent<Door>().Set("m_doorLeft", Child(d, "Left").transform).Set("m_doorRight", Child(d, "Right").transform)
            .Set("m_doorAnimationCurve", AnimationCurve.Linear(0, 0, 1, 1)).Set("m_doorPosX", new Vector2(0, 2)).Set("isLooping", loop)
            .Set("customOnActionStart", new UnityEvent()).Set("customOnActionFinish", new UnityEvent());
        if (allButtons.Length > 0) door.Set("isMultipleButtonsPressed", true).Set("specificButtons", new List<Transform>(allButtons));
        return door;
    }
    public static float Opened(this Door d) => ((Transform)Engine.Get(d, "m_doorRight")).localPosition.x / 2f;

    // The laser wall: its doors open, the arm (yaw) carries the laser (pitch on z), whose beam points along the laser's -x.
    public static LaserWall LaserWall(Vector3 pos) {
        var w = Child(null, "LaserWall", pos);
        var arm = Child(w, "Arm1");
        var laser = Child(arm, "Laser");
        var beam = Child(laser, "Beam");
        beam.transform.localRotation = Quaternion.Euler(0, -90, 0);
        return w.AddComponent<LaserWall>().Set("wallDoors", Door("WallDoors")).Set("wallHolder1", Door("WallHolder")).Set("wallCont", Door("WallCont"))
            .Set("arm2", Door("Arm2")).Set("arm1", arm.transform).Set("laser", laser.transform).Set("laserLine", beam.AddComponent<LineRenderer>())
            .Set("particlesLaserEnd", Child(w, "LaserEnd").AddComponent<ParticleSystem>()).Set("particlesTurret", Child(w, "TurretFx")).Set("OnPlayerKill", new UnityEvent());
    }

    // A laser grid: its flickering beams, the turret's trigger over them, its line and particles (off).
    public static LaserTurret LaserGrid(Vector3 pos) {
        var g = Child(null, "LaserGrid", pos);
        for (int i = 0; i < 3; i++) Child(g, "Beam" + i, new Vector3(0, 0.5f * i, 0));
        g.AddComponent<LaserGrid>();
        g.AddComponent<BoxCollider>();
        var fx = Child(g, "GridFx");
        fx.SetActive(false);
        var line = g.AddComponent<LineRenderer>();
        line.enabled = false;
        return g.AddComponent<LaserTurret>().Set("laserTurretParticles", fx).Set("lineRenderer", line).Set("OnPlayerKill", new UnityEvent());
    }

    public static ForceField ForceField(Vector3 pos, Vector3 force, bool constant) {
        var f = Child(null, "ForceField", pos);
        f.AddComponent<BoxCollider>().size = new Vector3(4, 3, 4);
        return f.AddComponent<ForceField>().Set("force", force).Set("isConstantForce", constant)
            .Set("particle", new[] { Child(f, "Fx").AddComponent<ParticleSystem>() });
    }

    // A free object: a box (its collider on a Box-layer child, as the box prefabs hold it) or a crate (collider on itself).
    public static Rigidbody Crate(string name, Vector3 pos, bool box = false) {
        var c = Child(null, name, pos);
        var coll = box ? Child(c, "Collider") : c;
        if (box) coll.layer = LayerMask.NameToLayer("Box");
        coll.AddComponent<BoxCollider>();
        return c.AddComponent<Rigidbody>();
    }

    // An electrified pad: its trigger colliders are children; party mode switches it back on after `autoOn` s.
    public static ElectricityPlatform Pad(Vector3 pos, float autoOn = 0) {
        var p = Child(null, "ElectricPad", pos);
        Child(p, "Trigger").AddComponent<BoxCollider>();
        var pad = p.AddComponent<ElectricityPlatform>().Set("sparksFxs", new[] { Child(p, "Sparks").AddComponent<ParticleSystem>() })
            .Set("automaticallyTurnOn", autoOn > 0).Set("delayToTurnOn", autoOn).Set("eventOnTurnOn", new UnityEvent());
        ((UnityEvent)Engine.Get(pad, "eventOnTurnOn")).AddListener(() => pad.SetElectricityActive(true));
        return pad;
    }

    // The bombs' manager and its bomb prefab: dynamite (body) falling from 3 m, warning circle and radial timer, explosion.
    public static TimerBombManager Bombs() {
        var b = Engine.Prefab("TimerBomb");
        var canvas = Ui(b, "Canvas");
        var dynamite = Child(b, "Dynamite", new Vector3(0, 3, 0));
        var radial = Img(canvas, "Radial");
        radial.fillAmount = 0;
        b.AddComponent<TimerBomb>().Set("fillImage", Img(canvas, "Warning")).Set("radialImage", radial)
            .Set("explosion", Child(b, "Explosion").AddComponent<ParticleSystem>()).Set("explosionAppearCurve", AnimationCurve.Linear(0, 0, 0.5f, 1))
            .Set("dynamite", dynamite.AddComponent<Rigidbody>());
        return Child(null, "TimerBombManager").AddComponent<TimerBombManager>().Set("bomb", b.GetComponent<TimerBomb>());
    }

    // A vertical fan: its area (trigger) rising above it, the fan animator, wind and affected particles, the trajectory line.
    public static WindArea Wind(Vector3 pos, float strength) {
        var w = Child(null, "WindArea", pos);
        var area = w.AddComponent<BoxCollider>();
        area.size = new Vector3(2, 1, 2);
        var fx = Child(w, "Wind").AddComponent<ParticleSystem>();
        var main = fx.main;
        main.startLifetime = 2f;
        return w.AddComponent<WindArea>().Set("windStrength", strength).Set("fanAnimator", w.AddComponent<Animator>()).Set("windParticles", fx)
            .Set("affectedParticles", new[] { fx }).Set("area", area).Set("trajectoryLine", Child(w, "Line").AddComponent<LineRenderer>());
    }

    public class Room {
        public DecompressionRoom room;
        public Door enter, exit, extraEnter;
        public ForceField field;
        public NoGravityZone zone;
        public Image fill;
        public GameObject eject;        // the player trigger outside the exit (DecompressionPlayerTrigger)
    }

    // The decompression room: its doors, monitor and screens, the force field holding things in, the no-gravity zone over
    // it, the field truck the room is loaded as (bound to its conveyor) and, out of the exit, the trigger that sees a player ejected.
    public static Room Decompression(Vector3 pos) {
        var r = new Room { enter = Door("Enter", pos), exit = Door("Exit", pos + Vector3.right * 4), extraEnter = Door("ExtraEnter", pos + new Vector3(0, 0, -3)) };
        var go = Child(null, "DecompressionRoom", pos);
        r.field = ForceField(pos, new Vector3(-1, 0, 0), true).Set("isForceFieldActive", true);
        r.zone = Child(go, "NoGravityZone").AddComponent<NoGravityZone>();
        r.zone.gameObject.AddComponent<BoxCollider>().size = new Vector3(4, 4, 4);
        var truck = Boxes.Truck(ManufacturingPart.BOX_TYPE.STANDARD, global::Truck.TRUCK_TYPE.FIELD_ENTER).truck.Set("isDecompression", true);
        truck.transform.position = pos;
        Boxes.Conveyor((null, 2, new[] { truck }));
        var screen = Ui(go, "Screen");
        r.fill = Img(screen, "Fill");
        r.room = go.AddComponent<DecompressionRoom>().Set("monitorAnimator", screen.AddComponent<Animator>()).Set("decompressionParticle", go.AddComponent<ParticleSystem>())
            .Set("extraPlayerEnterDoor", r.extraEnter).Set("enterDoor", r.enter).Set("exitDoor", r.exit).Set("decompressionFillImage", r.fill)
            .Set("forceFields", new[] { r.field }).Set("noGravityZone", r.zone).Set("truck", truck).Set("lamps", new ConveyorLamp[0])
            .Set("waitForLoadScreen", Ui(screen, "WaitLoad")).Set("waitForDecompressionScreen", Ui(screen, "WaitDecompression")).Set("completedScreen", Ui(screen, "Completed"));
        r.eject = Child(null, "Space", pos + Vector3.right * 8);
        r.eject.AddComponent<BoxCollider>();
        r.eject.AddComponent<DecompressionPlayerTrigger>();
        return r;
    }

    // The transition room between two doors, its screens and particles.
    public static TransitionRoom Transition(Door left, Door right) {
        var go = Child(null, "TransitionRoom");
        return go.AddComponent<TransitionRoom>().Set("leftDoor", left).Set("rightDoor", right)
            .Set("leftScreen", Child(go, "LeftScreen").AddComponent<SpriteRenderer>()).Set("rightScreen", Child(go, "RightScreen").AddComponent<SpriteRenderer>())
            .Set("redColor", (Color32)Color.red).Set("greenColor", (Color32)new Color(0, 1, 0)).Set("particles", go.AddComponent<ParticleSystem>()).Set("lamps", new ConveyorLamp[0]);
    }

    // A floor button (Boxes.Button, held down by the weights on it) and a door it opens while pressed, as the scenes wire them.
    public static ConveyerButton Button(Vector3 pos) {
        var b = Boxes.Button().Set("needsWeight", true);
        b.transform.position = pos;
        return b;
    }
    public static void Opens(this ConveyerButton b, Door d) {
        ((UnityEvent)Engine.Get(b, "m_customActionToInvokeActive")).AddListener(() => d.OpenDoor(b.transform));
        ((UnityEvent)Engine.Get(b, "m_customActionToInvokeInActive")).AddListener(() => d.CloseDoor(b.transform));
    }

    // A ceiling over the stage: its meshes fade while the camera is between z+min and z+max, and hide past z+max.
    public static CeilingObject Ceiling(float z, float min, float max) {
        var c = Child(null, "Ceiling", new Vector3(0, 8, z));
        var cont = Child(c, "Meshes");
        for (int i = 0; i < 2; i++) Child(cont, "Mesh" + i).AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Ceiling")) { color = new Color(1, 1, 1) };
        return c.AddComponent<CeilingObject>().Set("distanceToCameraByZAxisMin", min).Set("distanceToCameraByZAxisMax", max).Set("cont", cont);
    }

    // Pigeon zones (two perches each, a trigger) with their manager, and the pigeons perching in them.
    public static (PigeonZone[] zones, Pigeon[] pigeons) Pigeons(int pigeons, params Vector3[] zones) {
        var manager = Child(null, "PigeonZones").AddComponent<PigeonZonesManager>();
        var z = new PigeonZone[zones.Length];
        for (int i = 0; i < zones.Length; i++) {
            var go = Child(manager.gameObject, "Zone" + i, zones[i]);
            Child(go, "Perch0", new Vector3(-1, 3, 0));
            Child(go, "Perch1", new Vector3(1, 3, 0));
            go.AddComponent<BoxCollider>();
            z[i] = go.AddComponent<PigeonZone>().Set("zoneManager", manager);
        }
        var p = new Pigeon[pigeons];
        for (int i = 0; i < pigeons; i++) {
            var go = Child(null, "Pigeon" + i);
            p[i] = go.AddComponent<Pigeon>().Set("pigeonZonesManager", manager).Set("animator", go.AddComponent<Animator>()).Set("cont", Child(go, "Body").transform);
        }
        return (z, p);
    }

    // An objects spawner: each group (prefab, point, seconds after StartSpawn) and the effect left where a spawned object goes.
    public static ObjectsSpawner Spawner(params (GameObject prefab, Vector3 at, float delay)[] groups) {
        var go = Child(null, "ObjectsSpawner");
        var list = new ObjectsSpawner.ObjectToSpawn[groups.Length];
        for (int i = 0; i < groups.Length; i++)
            list[i] = new ObjectsSpawner.ObjectToSpawn { objectsToSpawn = new[] { groups[i].prefab }, objectToSpawnPoint = new[] { Child(go, "Point" + i, groups[i].at).transform }, delayToSpawn = groups[i].delay };
        var fx = Engine.Prefab("DespawnFx");
        fx.AddComponent<ParticleSystem>();
        return go.AddComponent<ObjectsSpawner>().Set("objectsToSpawn", list).Set("despawnEffect", fx)
            .Set("pullablesToRespawn", new PullableObject[0]).Set("pushablesToRespawn", new PushableObject[0]);
    }
}
