/*
 * Tests for the hazards and level props: laser walls and grids, force fields, electrified pads,
 * timer bombs, wind, decompression rooms, doors and their buttons, and transition rooms with
 * cabins. Also covered are the mesh and material helpers, ceilings, pigeons, one-time events,
 * scripted moves and spawners. Each test builds a level through Level, with the hazards made in
 * its Extra or Stage callback, and drives them directly or with trigger messages sent through
 * Enter. It then runs time forward and checks states, door openness, physics and the FMOD calls
 * recorded by FMODTest.
 */
using System.Linq;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Xunit;
using PS = Player.PLAYER_STATE;

public class HazardTests : GameTest {
    // A level scene after the menus (save, settings, phrases loaded) with the player prefab, its first frames run.
    internal static LevelScene.Level Level(LevelScene.Options o) {
        // Save data, settings and phrases are loaded before the scene, as the menus would load
        // them.
        GameSaveData.Init();
        GameSettingData.Init();
        GameSettings.Init();
        // The player prefab is filled in only when the options do not already give one.
        o.PlayerPrefab ??= id => PlayerPrefab.Create();
        var l = LevelScene.Load(o);
        Engine.Step();
        return l;
    }
    /// <summary>
    /// Wraps a callback that adds hazards and an optional per-stage callback into the options.
    /// </summary>
    static LevelScene.Level Level(System.Action extra, System.Action<GameObject, int> stage = null) => Level(new LevelScene.Options { Extra = extra, Stage = stage });
    static Player P(LevelScene.Level l) => l.Players[0];
    /// <summary>
    /// Sends the message to the trigger's object with the first collider found under the body,
    /// which stands in for a physics overlap.
    /// </summary>
    static void Enter(Component trigger, Component body, string message = "OnTriggerEnter") => Engine.Send(trigger.gameObject, message, body.GetComponentInChildren<Collider>());
    /// <summary>
    /// One-shot sounds are matched by their full path, which is SoundSystem.SFX_PATH followed by
    /// the name.
    /// </summary>
    static bool Played(string sfx) => FMODTest.OneShots.Any(o => o.Path == SoundSystem.SFX_PATH + sfx);

    [Fact]
    public void LaserWallOpensTracksItsPlayerKillsHimAndStops() {
        LaserWall wall = null;
        var l = Level(() => wall = Hazards.LaserWall(new Vector3(0, 1.5f, 4)));
        var p = P(l);
        var beam = (LineRenderer)Engine.Get(wall, "laserLine");
        // The four Door fields of the wall are read so their openness can be checked together.
        var doors = new[] { "wallDoors", "wallHolder1", "wallCont", "arm2" }.Select(f => (Door)Engine.Get(wall, f));
        int kills = 0;
        ((UnityEvent)Engine.Get(wall, "OnPlayerKill")).AddListener(() => kills++);

        wall.StartLaser();
        Engine.Run(1.5f);
        // After 1.5 seconds every door of the wall is fully open.
        Assert.All(doors, d => Assert.Equal(1f, d.Opened(), 1));
        // The wall's running sound is found as the single FMOD instance whose path ends with
        // "forkliftDown".
        var hum = FMODTest.Instances.Single(i => i.Path.EndsWith("forkliftDown"));
        // The beam follows the player, faster the longer it runs (over its 8 s): 2.5 s in, it has not caught him yet.
        Engine.Run(2);
        Assert.Equal(PS.Running, p.GetPlayerState());
        // The beam catches the player within 6 more seconds, and the kill event fires exactly
        // once.
        Assert.True(Engine.RunUntil(() => p.GetPlayerState() == PS.Dead, 6));
        Assert.Equal(1, kills);
        Assert.False(beam.enabled);
        // The sound is stopped with a fade-out, and the doors close again 1.2 seconds later.
        Assert.Equal(FMOD.Studio.STOP_MODE.ALLOWFADEOUT, hum.LastStop);
        Engine.Run(1.2f);
        Assert.All(doors, d => Assert.Equal(0f, d.Opened(), 1));
    }

    [Fact]
    public void LaserGridKillsAPlayerOnlyWhileSwitchedOn() {
        LaserTurret grid = null;
        Rigidbody crate = null;
        var l = Level(() => { grid = Hazards.LaserGrid(new Vector3(0, 0, 2)); crate = Hazards.Crate("Crate", new Vector3(0, 0, 2)); });
        var p = P(l);
        // A player entering the grid while it is switched off survives.
        Enter(grid, p);
        Assert.Equal(PS.Running, p.GetPlayerState());

        grid.SetTurretActive(true);
        Assert.True(grid.GetComponent<LineRenderer>().enabled);
        Engine.Step();
        // The first three children flicker, each scaled on y between 0.8 and 1.2.
        Assert.All(Enumerable.Range(0, 3), i => Assert.InRange(grid.transform.GetChild(i).localScale.y, 0.8f, 1.2f));     // flickering
        // The crate's entry comes first, and the player is still killed afterwards.
        Enter(grid, crate);
        Enter(grid, p);
        Assert.Equal(PS.Dead, p.GetPlayerState());

        grid.SetTurretActive(false);
        Assert.False(grid.GetComponent<LineRenderer>().enabled);
        // The grid's sound is the FMOD instance attached to its transform. It stops when the grid
        // goes off and plays again when it comes back on.
        var hum = FMODTest.Instances.Single(i => i.AttachedTo == grid.transform);
        Assert.Equal(FMOD.Studio.PLAYBACK_STATE.STOPPED, hum.State);
        grid.SetTurretActive(true);                             // on again: its hum with it
        Assert.Equal(FMOD.Studio.PLAYBACK_STATE.PLAYING, hum.State);
    }

    [Fact]
    public void ForceFieldRampsUpAndPushesEveryPlayerAndObjectInside() {
        ForceField field = null;
        Rigidbody box = null, crate = null;
        var l = Level(() => {
            field = Hazards.ForceField(new Vector3(0, 0, 3), Vector3.forward, true);
            box = Hazards.Crate("Box", new Vector3(0, 0, 3), true);
            crate = Hazards.Crate("Crate", new Vector3(1, 0, 3));
        });
        var p = P(l);
        var bodies = new[] { p.m_rigidBody, box, crate };
        // The player, a box and a crate enter the field before it is switched on.
        foreach (var body in bodies) Enter(field, body);
        field.SetForceFieldActive(true);
        Engine.Run(1f);
        // The force rises from 0 to about 0.5 in one second and reaches 1 by 2.1 seconds.
        Assert.InRange(field.CurrentForce, 0.45f, 0.55f);
        Engine.Run(1.1f);
        Assert.Equal(1f, field.CurrentForce);
        // Velocities are zeroed so that the positive z seen after two steps comes from the field
        // alone.
        foreach (var rb in bodies) rb.velocity = Vector3.zero;
        Engine.Step(2);
        Assert.All(bodies, rb => Assert.True(rb.velocity.z > 0, rb.name));

        field.SetForceFieldActive(false);
        Engine.Run(2.1f);
        // After being switched off, the field is inactive within 2.1 seconds and its particles
        // stop emitting.
        Assert.False(field.IsActive);
        Assert.Equal(0f, ((ParticleSystem[])Engine.Get(field, "particle"))[0].emission.rateOverTime.constant);
    }

    [Fact]
    public void ElectrifiedPadKillsWhilePoweredAndSwitchesTheBeltOnIt() {
        ElectricityPlatform pad = null;
        Boxes.Belt belt = null;
        PullableObject piece = null;
        // autoOn: 2 is the delay the pad waits before coming back on. The test sees this 2.1
        // seconds after switching it off.
        var l = Level(() => { pad = Hazards.Pad(new Vector3(0, 0, 2), autoOn: 2); belt = Boxes.Conveyor(); piece = ConveyorParts.Pullable("Straight", new Vector3(0, 0, 2)); });
        var p = P(l);
        Enter(pad, p);
        // The belt's conveyor is on the pad, but it does not move while the pad is unpowered.
        Enter(pad, belt.conveyer);
        Assert.Equal(PS.Running, p.GetPlayerState());
        Assert.False(belt.track.IsTrackStarted);

        pad.SetElectricityActive(true);
        Enter(pad, piece);                                      // a track piece carried over it is not driven
        // A track piece brought over the pad does not start, while the belt that was already on it
        // does.
        Assert.False(piece.GetComponentInChildren<ConveyerTrack>().IsTrackStarted);
        Assert.True(Played("electricityOn"));
        Assert.True(belt.track.IsTrackStarted);
        // The player entering while the pad is powered dies, and the zap sound plays.
        Enter(pad, p);
        Assert.Equal(PS.Dead, p.GetPlayerState());
        Assert.True(Played("playerElectricityZap"));

        // Party mode: switched off, it comes back on by itself.
        pad.SetElectricityActive(false);
        Assert.False(belt.track.IsTrackStarted);
        Engine.Run(2.1f);
        Assert.True(belt.track.IsTrackStarted);
        // Once the belt's conveyor leaves the pad, the belt stops.
        Enter(pad, belt.conveyer, "OnTriggerExit");
        Assert.False(belt.track.IsTrackStarted);
    }

    [Fact]
    public void TimerBombsFallNearAPlayerWarnExplodeAndComeBackUnfallen() {
        TimerBombManager bombs = null;
        var l = Level(() => bombs = Hazards.Bombs());
        var p = P(l);
        bombs.StartSpawning();
        Engine.Run(0.8f);
        var bomb = Object.FindObjectsOfType<TimerBomb>().Single();
        // The first bomb drops within 0.8 seconds, less than 2.9 units from the player.
        Assert.InRange(Vector3.Distance(bomb.transform.position, p.transform.position), 0f, 2.9f);
        var dynamite = (Rigidbody)Engine.Get(bomb, "dynamite");
        var warning = (UnityEngine.UI.Image)Engine.Get(bomb, "fillImage");
        var radial = (UnityEngine.UI.Image)Engine.Get(bomb, "radialImage");

        dynamite.velocity = Vector3.zero;                       // it lands 3 m off its drop point, next to the player
        // The dynamite is moved 3 units along x, with the player placed diagonally one unit from
        // it. The explosion must reach the player there.
        dynamite.position = bomb.transform.position + new Vector3(3, 0, 0);
        p.transform.position = dynamite.position + new Vector3(1, 0, 1);
        Engine.Run(0.2f);
        Assert.InRange(warning.rectTransform.localScale.x, 0.3f, 0.9f);     // the warning circle grows
        // The dynamite is hidden within a second of the warning, the explosion plays and the
        // player is killed.
        Assert.True(Engine.RunUntil(() => !dynamite.gameObject.activeSelf, 1));
        Assert.True(((ParticleSystem)Engine.Get(bomb, "explosion")).isPlaying);
        Assert.Equal(PS.Dead, p.GetPlayerState());

        // Back in the pool after the 19 others (none while nobody lives); the next round drops it again: it falls and warns anew.
        var pool = (System.Collections.Generic.List<TimerBomb>)Engine.Get(bombs, "availableBombPool");
        // The test waits up to 20 seconds for this bomb to be the only one in the pool.
        Assert.True(Engine.RunUntil(() => pool.Count == 1, 20));
        Assert.Same(bomb, pool[0]);
        bombs.StartSpawning();
        // The next round runs for 1.8 seconds, with the dynamite shown again, both warning images
        // on and the radial fill back at 0.
        Engine.Run(1.8f);
        Assert.True(bomb.gameObject.activeSelf && dynamite.gameObject.activeSelf);
        Assert.True(warning.enabled && radial.enabled);
        Assert.Equal(0f, radial.fillAmount);
    }

    [Fact]
    public void WindAreaReachesAsHighAsItsPowerAndLiftsWhatIsInside() {
        WindArea wind = null;
        Rigidbody box = null;
        var l = Level(() => { wind = Hazards.Wind(new Vector3(0, 0, 3), 1); box = Hazards.Crate("Box", new Vector3(0, 0.5f, 3), true); });
        var p = P(l);
        var area = (BoxCollider)Engine.Get(wind, "area");
        // The wind area starts disabled.
        Assert.False(area.enabled);
        // The player works the fan's power meter (as the fan's pullable hands it on): power up for 1 s.
        wind.SetInteracting(true, p);
        InputTest.Press(Keyboard.current, "pageUp");
        Engine.Run(1);
        InputTest.Release(Keyboard.current, "pageUp");
        wind.SetInteracting(false, null);
        // After one second of power, the expected area height is 3 × (0.5 + 0.4) = 2.7 and the
        // particle lifetime 0.5 × 2 + 0.2 = 1.2 seconds.
        Assert.Equal(3 * (0.5f + 0.4f), area.size.y, 1);
        Assert.Equal(0.5f * 2 + 0.2f, ((ParticleSystem)Engine.Get(wind, "windParticles")).main.startLifetime.constant, 1);

        wind.SetActive(true);
        Assert.True(((Animator)Engine.Get(wind, "fanAnimator")).GetBool("IsActive"));
        Enter(wind, box);
        Engine.Run(2);
        // After two seconds in the active wind, the box rises at 1.5 to 2 units per second.
        Assert.InRange(box.velocity.y, 1.5f, 2f);
        wind.SetActive(false);
        box.velocity = Vector3.zero;
        Engine.Run(0.5f);
        // Once the wind is off and the velocity zeroed, the box has no vertical velocity half a
        // second later.
        Assert.Equal(0f, box.velocity.y);
    }

    [Fact]
    public void DecompressionRoomSealsEjectsAndSwitchesOffGravity() {
        // The Steam achievements must be set up because the ejection unlocks SPACE_SPRINKLE.
        AchievementScene.Compose();
        Hazards.Room r = null;
        Rigidbody box = null;
        var l = Level(() => { r = Hazards.Decompression(new Vector3(0, 0, 3)); box = Hazards.Crate("Box", new Vector3(0, 0, 3), true); });
        Enter(r.zone, box);
        Enter(r.field, box);
        r.enter.OpenDoor(null);
        Engine.Run(1.1f);
        // Before decompression, the box has gravity and the room's field is active.
        Assert.True(box.useGravity && r.field.IsActive);

        r.room.SetDecompressionActive();
        r.extraEnter.OpenDoor(null);                            // locked now
        Engine.Run(1);
        // One second after decompression starts, the fill is about half and all three doors are
        // shut.
        Assert.InRange(r.fill.fillAmount, 0.45f, 0.55f);
        Assert.All(new[] { r.enter, r.extraEnter, r.exit }, d => Assert.Equal(0f, d.Opened(), 1));
        Engine.Run(2.1f);                                       // decompressed: the exit opens, a second later gravity goes
        Assert.Equal(1f, r.exit.Opened(), 1);
        Assert.False(box.useGravity);
        // Two seconds after gravity goes, the field is switched off as well.
        Engine.Run(2.1f);
        Assert.False(r.field.IsActive);
        r.zone.SetZoneActive(false);                            // switched off, the zone gives gravity back
        Assert.True(box.useGravity);

        // The player entering the eject trigger unlocks the achievement.
        Enter(r.eject.transform, P(l));
        Assert.True(Steamworks.SteamTest.Achievements["SPACE_SPRINKLE"]);
    }

    [Fact]
    public void DoorsOpenWhileTheirButtonsAreHeldLockAndLoop() {
        Door single = null, both = null, looping = null;
        ConveyerButton a = null, b = null, c = null, d = null;
        Rigidbody[] weights = null;
        Level(() => {
            a = Hazards.Button(new Vector3(5, 0, 0)); b = Hazards.Button(new Vector3(5, 0, 3));
            c = Hazards.Button(new Vector3(-5, 0, 0)); d = Hazards.Button(new Vector3(-5, 0, 3));
            single = Hazards.Door("Single", new Vector3(8, 0, 0));
            // The "Both" door is made with c and d's transforms, and the test expects it to need
            // both of those buttons held.
            both = Hazards.Door("Both", new Vector3(-8, 0, 0), false, c.transform, d.transform);
            looping = Hazards.Door("Looping", new Vector3(0, 0, 6), true);
            a.Opens(single); b.Opens(single); c.Opens(both); d.Opens(both);
            // One weight is made on each button. Hold sends that weight's enter or exit to its
            // button.
            weights = new[] { a, b, c, d }.Select(x => Hazards.Crate("Weight", x.transform.position)).ToArray();
        });
        void Hold(int i, bool on) => Enter(new[] { a, b, c, d }[i], weights[i], on ? "OnTriggerEnter" : "OnTriggerExit");

        Hold(0, true); Hold(1, true); Hold(2, true);
        Engine.Run(1.1f);
        Assert.Equal(1f, single.Opened(), 1);
        Assert.Equal(0f, both.Opened(), 1);                     // needs c and d together
        Hold(3, true);
        Hold(0, false);                                         // b still holds the single door
        Engine.Run(1.1f);
        Assert.Equal(1f, single.Opened(), 1);
        Assert.Equal(1f, both.Opened(), 1);
        Hold(1, false); Hold(2, false);
        Engine.Run(1.1f);
        // With all of the single door's buttons released it closes, and with d alone the "Both"
        // door closes as well.
        Assert.Equal(0f, single.Opened(), 1);
        Assert.Equal(0f, both.Opened(), 1);

        // A locked door stays closed even when a button is held again.
        single.SetDoorLocked();
        Hold(0, true);
        Engine.Run(1.1f);
        Assert.Equal(0f, single.Opened(), 1);

        looping.OpenDoor(null);
        // The looping door opens, closes and opens again, about one second for each move.
        Engine.Run(1.05f);
        Assert.Equal(1f, looping.Opened(), 1);
        Engine.Run(1f);
        Assert.Equal(0f, looping.Opened(), 1);
        Engine.Run(1f);
        Assert.Equal(1f, looping.Opened(), 1);
    }

    // Door.SetDoorState and Update: each way plays its own sound, and the leaves end exactly where they are set to.
    [Fact]
    public void DoorPlaysItsOwnSoundEachWayAndItsLeavesReachTheirEnds() {
        Door door = null;
        // Sets a 1.33-second open time and separate open and close sounds.
        Level(() => door = Hazards.Door("Door").Set("doorOpenDuration", 1.33f).Set("customOpenSound", RuntimeManager.PathToEventReference("event:/Sound Effects/doorOpen"))
            .Set("customCloseSound", RuntimeManager.PathToEventReference("event:/Sound Effects/doorClose")));
        var left = ((Transform)Engine.Get(door, "m_doorLeft"));
        door.OpenDoor(null);
        // Each way plays its own sound as the last one-shot.
        Assert.Equal("event:/Sound Effects/doorOpen", FMODTest.OneShots.Last().Path);
        Engine.Run(1.4f);
        Assert.Equal(1f, door.Opened(), 4);
        // Fully open, the left leaf sits at local x = -2, checked to four decimals.
        Assert.Equal(-2f, left.localPosition.x, 4);
        door.CloseDoor(null);
        Assert.Equal("event:/Sound Effects/doorClose", FMODTest.OneShots.Last().Path);
        Engine.Run(1.4f);
        Assert.Equal(0f, door.Opened(), 4);
    }

    // MeshCombiner: the objects under a merged renderer, or beside it under a renderer-less parent, stay in the scene.
    [Fact]
    public void MeshCombinerKeepsTheChildrenOfWhatItMerges() {
        GameObject cords = null, lamp = null;
        Level(() => {
            cords = LevelScene.Child(null, "Cords");
            lamp = LevelScene.Child(null, "Lamp");
            // The Cords mesh stays on layer 0 and the Lamp mesh goes on layer 4, the layer the
            // CombineMesh call below is given.
            foreach (var (parent, layer) in new[] { (cords, 0), (lamp, 4) }) {
                var r = LevelScene.Child(parent, "Mesh");
                r.layer = layer;
                r.AddComponent<MeshRenderer>().sharedMaterial = new Material();
                r.AddComponent<MeshFilter>().sharedMesh = new Mesh();
                // Under Cords the three parts hang below the mesh object itself. Under Lamp they
                // are siblings of the mesh, beneath the renderer-less parent.
                for (int i = 0; i < 3; i++) LevelScene.Child(parent == cords ? r : parent, "Part" + i);
            }
        });
        // All six parts are collected before merging, so destroyed ones show up as Unity nulls
        // afterwards.
        var kept = new[] { cords, lamp }.SelectMany(g => g.GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith("Part"))).ToArray();
        MeshCombiner.CombineMeshFromArray(cords.GetComponentsInChildren<Renderer>(), "Cords", false, false, 11, cords.transform);
        MeshCombiner.CombineMesh(4, false, false, "Lamp");
        // A step is run so that any destroy requested during the merge has taken effect.
        Engine.Step();
        Assert.Equal(6, kept.Length);
        // The check uses Unity's overloaded equality, which treats a destroyed object as null.
        Assert.All(kept, t => Assert.True(t != null, "destroyed"));
    }

    // TextureTilingSet: the tiled copy of the chosen material slot goes back into that slot on every renderer of the group.
    [Fact]
    public void TextureTilingReplacesOnlyItsMaterialSlot() {
        MeshRenderer[] renderers = null;
        Level(() => {
            var group = LevelScene.Child(null, "Shelves");
            renderers = new[] { LevelScene.Child(group, "A"), LevelScene.Child(group, "B") }.Select(g => g.AddComponent<MeshRenderer>()).ToArray();
            foreach (var r in renderers) r.sharedMaterials = new[] { new Material { name = "Top" }, new Material { name = "Wood" } };
            // Material slot 1 is chosen with a multiplier of (2, 3).
            group.AddComponent<TextureTilingSet>().Set("materialIndex", 1).Set("multiplier", new Vector2(2, 3));
        });
        Assert.All(renderers, r => {
            // Slot 0 keeps its "Top" material on each renderer. Slot 1 holds the one shared
            // "GroupMaterial".
            Assert.StartsWith("Top", r.sharedMaterials[0].name);
            Assert.Equal("GroupMaterial", r.sharedMaterials[1].name);
        });
    }

    [Fact]
    public void TransitionRoomOpensTheFirstAskedSideAndCabinsOpenOneByOne() {
        TransitionRoom room = null;
        Door left = null, right = null;
        var cabins = new Door[3];
        var l = Level(() => { left = Hazards.Door("Left"); right = Hazards.Door("Right"); room = Hazards.Transition(left, right); },
            stage: (s, i) => {
                // Cabins are made only for the first stage.
                if (i > 0) return;
                for (int c = 0; c < 3; c++) cabins[c] = Hazards.Door("Cabin" + c);
                s.AddComponent<CabinsManager>().Set("cabinsInStage", cabins.ToList());
            });
        left.OpenDoor(null);
        Engine.Run(1.1f);
        room.OpenRightDoor();
        // The right door is asked for first, so the left request that follows has no effect.
        room.OpenLeftDoor();                                    // dropped: the first request decides
        var rightScreen = (SpriteRenderer)Engine.Get(room, "rightScreen");
        Assert.Equal(new Color(1, 0, 0), rightScreen.color);
        Engine.Run(1.9f);
        // After 1.9 seconds both sides are closed. Only 1.2 seconds later does the right one open,
        // and its screen turns from red to green.
        Assert.Equal(0f, left.Opened() + right.Opened(), 1);
        Engine.Run(1.2f);
        Assert.Equal(1f, right.Opened(), 1);
        Assert.Equal(0f, left.Opened(), 1);
        Assert.Equal(new Color(0, 1, 0), rightScreen.color);

        // The stage's cabins open at random, one every 20 to 60 s, each once; not while paused.
        PauseScreen.GetInstance().SetGamePauseState(true);
        // While paused, 61 seconds pass without any cabin opening.
        Engine.Run(61);
        Assert.All(cabins, c => Assert.Equal(0f, c.Opened(), 1));
        PauseScreen.GetInstance().SetGamePauseState(false);
        Engine.Run(61);
        // After 61 unpaused seconds, one to three cabins have opened. After 120 more, all three
        // are open.
        Assert.InRange(cabins.Count(c => c.Opened() > 0.9f), 1, 3);
        Engine.Run(120);
        Assert.All(cabins, c => Assert.Equal(1f, c.Opened(), 1));
    }

    [Fact]
    public void CeilingFadesWithTheCameraAndPigeonsFlyToAnotherZoneFromAPlayer() {
        CeilingObject near = null, far = null;
        (PigeonZone[] zones, Pigeon[] birds) pigeons = default;
        var l = Level(() => {
            pigeons = Hazards.Pigeons(2, new Vector3(-6, 0, 2), new Vector3(6, 0, 2));
            near = Hazards.Ceiling(0, -20, 20);
            far = Hazards.Ceiling(-40, -10, 10);
        });
        // An extra step lets the ceilings react to the camera's position.
        Engine.Step();
        float z = l.Camera.transform.position.z;
        var meshes = near.GetComponentsInChildren<MeshRenderer>();
        // The near ceiling's span runs from -20 to 20, so its alpha is 1 - (z + 20) / 40. A camera
        // at z = 0 would give 0.5, and one at z = -20 would give 1.
        Assert.All(meshes, m => Assert.Equal(1 - (z + 20) / 40, m.sharedMaterial.GetColor("_Color").a, 1));
        Assert.True(((GameObject)Engine.Get(near, "cont")).activeSelf);
        // Only the near ceiling's content is active. The far one's stays off.
        Assert.False(((GameObject)Engine.Get(far, "cont")).activeSelf);

        // The pigeons perch at once; a player walking into their zone sends them to the other one.
        var perches = pigeons.zones.Select(zone => zone.GetComponentsInChildren<Transform>(true).Skip(1).Select(t => t.position).ToArray()).ToArray();
        var bird = pigeons.birds[0];
        // The bird may start in either zone, so the test works out which one holds it.
        int from = perches[0].Contains(bird.transform.position) ? 0 : 1;
        Assert.Contains(bird.transform.position, perches[from]);
        Enter(pigeons.zones[from], P(l));
        Assert.True(((Animator)Engine.Get(bird, "animator")).GetBool("Fly"));
        Assert.True(Played("pigeonFlyAway"));
        Engine.Step(10);                                        // climbing nose up: the body tilts back, by 7 degrees at most
        float pitch = bird.transform.GetChild(0).eulerAngles.x;
        // Euler angles run from 0 to 360, so values above 180 are shifted down by 360. A tilt back
        // of up to 7 degrees then reads between -7.01 and -0.01.
        Assert.InRange(pitch > 180 ? pitch - 360 : pitch, -7.01f, -0.01f);
        Assert.True(Engine.RunUntil(() => !((Animator)Engine.Get(bird, "animator")).GetBool("Fly"), 10));
        // The landing place is one of the other zone's perches.
        Assert.Contains(bird.transform.position, perches[1 - from]);
    }

    [Fact]
    public void OneTimeEventsTimersScriptedMovesAndSpawnersRunOnceInTurn() {
        OneTimeEvent once = null;
        TransformTransition move = null;
        ObjectsSpawner spawner = null;
        int calls = 0, arrived = 0, fired = 0;
        Level(() => {
            once = LevelScene.Child(null, "OneTime").AddComponent<OneTimeEvent>().Set("eventsToCall", new UnityEvent())
                .Set("soundsToCall", new[] { RuntimeManager.PathToEventReference("event:/Sound Effects/alarm") });
            var to = LevelScene.Child(null, "To", new Vector3(4, 0, 0)).transform;
            to.rotation = Quaternion.Euler(0, 90, 0);
            move = LevelScene.Child(null, "Mover").AddComponent<TransformTransition>().Set("m_curve", AnimationCurve.Linear(0, 0, 1, 1))
                .Set("m_customStartTarget", LevelScene.Child(null, "From").transform).Set("m_customEndTarget", to)
                .Set("customPosDuration", 1f).Set("customRotDuration", 0.5f).Set("m_customCompleteEvent", new UnityEvent());
            var crate = Engine.Prefab("Crate");
            crate.AddComponent<Rigidbody>();
            spawner = Hazards.Spawner((crate, new Vector3(2, 0, 0), 0.5f), (crate, new Vector3(4, 0, 0), 1f));
        });
        ((UnityEvent)Engine.Get(once, "eventsToCall")).AddListener(() => calls++);
        ((UnityEvent)Engine.Get(move, "m_customCompleteEvent")).AddListener(() => arrived++);
        once.CallEvent();
        // The second call does nothing: the event and the alarm each run only once.
        once.CallEvent();
        Assert.Equal(1, calls);
        Assert.Equal(1, FMODTest.OneShots.Count(o => o.Path == "event:/Sound Effects/alarm"));

        ActionAfterTime.InitAction(1.5f, () => fired++);
        Engine.Run(0.5f);
        // With a linear curve over one second toward x = 4, half a second puts the mover near x =
        // 2. The 0.5-second rotation is already done.
        Assert.InRange(move.transform.position.x, 1.8f, 2.2f);
        Assert.Equal(90f, move.transform.eulerAngles.y, 1);
        PauseScreen.GetInstance().SetGamePauseState(true);
        // Two paused seconds change neither the timer nor the mover.
        Engine.Run(2);
        Assert.Equal(0, fired);
        Assert.InRange(move.transform.position.x, 1.8f, 2.2f);
        PauseScreen.GetInstance().SetGamePauseState(false);
        Engine.Run(0.6f);
        // Another 0.6 seconds finishes the move. The component then fires its complete event once
        // and removes itself.
        Assert.Equal(new Vector3(4, 0, 0), move.transform.position);
        Assert.Equal(1, arrived);
        Assert.Null(move.GetComponent<TransformTransition>());
        Engine.Run(0.5f);
        // With 1.6 unpaused seconds passed, more than the timer's 1.5, the action has fired and
        // its host object is gone.
        Assert.Equal(1, fired);
        Assert.Null(GameObject.Find("ActionAfterTime"));

        spawner.StartSpawn();
        // At 0.6 seconds only the first crate, due at 0.5 seconds, has spawned, at (2, 0, 0). By
        // 2.1 seconds the second one is there too.
        Engine.Run(0.6f);
        Rigidbody[] Crates() => Object.FindObjectsOfType<Rigidbody>().Where(r => r.name == "Crate(Clone)").ToArray();
        Assert.Equal(new[] { new Vector3(2, 0, 0) }, Crates().Select(r => r.position));
        Engine.Run(1.5f);
        var crates = Crates();
        Assert.Equal(2, crates.Length);
        // Despawning destroys both crates by the next step and leaves one despawn effect for each
        // crate.
        spawner.DespawnSpawnedObj();
        Engine.Step();
        Assert.All(crates, c => Assert.True(c == null));
        Assert.Equal(2, Object.FindObjectsOfType<ParticleSystem>().Count(p => p.name == "DespawnFx(Clone)"));
    }
}
