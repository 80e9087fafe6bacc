/*
 * Load sets the global flags, registers the Resources prefabs and points every skin at a player
 * prefab. It then registers a builder for each scene index with the scene manager and loads the
 * level's index, returning a Level that Compose fills once that builder runs. Compose builds the
 * HUD, pause, results and stage objects through the Child/Ui/Text/Img/Button helpers at the end of
 * the class. Options callbacks hook in per stage and at the very end, so hazards can be added to a
 * scene whose stages and GameManager already exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// A level scene as the project's level scenes hold it: GameManager (with its music emitter) pointing at the level's
// LevelObject, the camera, the EventSystem, the UI canvas (timer, progress bar, pause screen), the results screen, the world-space
// canvas, the Mission and the stages (bounds, spawn points, door, leaving points, a conveyor holding the stage's
// boxes); plus the Resources prefabs the level loads (dialog, transition, stand indicator, rotation UI, popups, FX)
// and the player prefab (PlayerPrefab) set on every skin. Load() builds it as scene BuildIndex and runs its first frame.
public static class LevelScene {
    /// <summary>
    /// The stage count is Boxes.Length: the default three-element array gives three stages, at x =
    /// 0, 40 and 80.
    /// </summary>
    public class Options {
        public bool P2Joined;
        public int BuildIndex = 4;                                   // SP_Level_01 (objective texts for level 4)
        public string LevelObject = "LevelObjects/Singleplayer/SP_Level_01";
        public int[] Timers;                                          // overrides the level's green/yellow/red targets
        public int[] Boxes = { 3, 3, 3 };                             // boxes the conveyor of each stage holds (one stage each)
        public List<Mission.Objective> Objectives;                    // default: one STAGE_CLEARED objective, no text
        public Action<GameObject, int> Stage;                         // extra objects per stage (stage object, index)
        public Action Extra;                                          // extra scene objects
        public Func<int, GameObject> PlayerPrefab;                    // player prefab per skin ID (default: one PlayerPrefab.Create() for all)
    }

    /// <summary>
    /// Load returns this object empty, and the registered Compose callback fills its fields, so
    /// they stay null until that callback has run.
    /// </summary>
    public class Level {
        public GameManager Manager;
        public LevelObject LevelObject;
        public CameraController Camera;
        public UISystem Canvas;
        public TimerUI Timer;
        public LevelProgressBar Bar;
        public PauseScreen Pause;
        public TwoOptionPopUp PopUp;
        public WinScreenUI Win;
        public WorldSpaceCanvas World;
        public Mission Mission;
        public LevelStage[] Stages;
        public Door[] Doors;
        public Conveyer[] Conveyors;
        /// <summary>
        /// Read from PlayerManager on every access rather than stored, so it lists the players as
        /// they are at that moment.
        /// </summary>
        public Player[] Players => PlayerManager.ReturnPlayers();
    }

    public static Level Load(Options o = null) {
        // A null argument means all defaults, so Load() alone builds the default single-player
        // level.
        o ??= new Options();
        // A static flag, so each Load overwrites whatever a previous level left in it.
        GameSettings.isP2Joined = o.P2Joined;
        RegisterPrefabs();
        // With no callback, one prefab is created and shared by all skins; with a callback, shared
        // stays null and the ?? below asks it per skin ID.
        var shared = o.PlayerPrefab == null ? PlayerPrefab.Create() : null;
        foreach (var skin in Skin.GetAllSkins()) skin.playerPrefab = shared ?? o.PlayerPrefab(skin.ID);
        var level = new Level();
        // The closure captures this o and this level, so building the scene writes into the same
        // Level instance that is returned below.
        SceneManager.Register(o.BuildIndex, "Level", () => Compose(o, level));
        // The level selection scene is registered without a builder, while index 3 builds the
        // loading screen through Loading.
        SceneManager.Register(2, "LevelSelection", null);
        SceneManager.Register(3, "Loading", Loading);
        SceneManager.LoadScene(o.BuildIndex);
        Engine.Step(1);
        return level;
    }

    /// <summary>
    /// Order matters: every object GameManager references is built before its component is added,
    /// and the caller's Extra runs only after that.
    /// </summary>
    static void Compose(Options o, Level l) {
        l.LevelObject = Resources.Load<LevelObject>(o.LevelObject);
        // Replaces levelTimer only when Timers is given; otherwise the loaded asset keeps its own
        // targets.
        if (o.Timers != null) l.LevelObject.Set("levelTimer", o.Timers);
        // GameManager first: it wakes before the scene's other scripts (it loads the phrases and spawns the players they read).
        var gm = new GameObject("GameManager");
        // The gameplay music emitter sits on the GameManager object itself.
        var music = gm.AddComponent<StudioEventEmitter>();
        music.EventReference = RuntimeManager.PathToEventReference("event:/Music/Gameplay");

        var cam = new GameObject("Main Camera");
        // Placed 12 up and 10 back from the first stage's origin and pitched 50 degrees down
        // toward it.
        cam.transform.position = new Vector3(0, 12, -10);
        cam.transform.rotation = Quaternion.Euler(50, 0, 0);
        // The controller is handed the Camera component on its own object through m_camera.
        l.Camera = cam.AddComponent<CameraController>().Set("m_camera", cam.AddComponent<Camera>());

        // An EventSystem in the scene lets the UI buttons receive pointer and navigation input.
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();

        // UI canvas: the HUD and the pause screen are its direct children (Dialog keeps them when it hides the rest).
        var canvas = Ui(null, "Canvas");
        var outOfTime = Ui(canvas, "OutOfTime");
        // The out-of-time message is a text plus animator under its own holder, and UISystem gets
        // a material built from the OutOfTime shader.
        l.Canvas = canvas.AddComponent<UISystem>().Set("m_outOfTimeText", Text(outOfTime, "Text"))
            .Set("m_outOfTimeAnimator", outOfTime.AddComponent<Animator>()).Set("m_runOutOftimeMaterial", new Material(Shader.Find("OutOfTime")));
        l.Timer = Timer(canvas);
        l.Bar = Bar(canvas);
        (l.Pause, l.PopUp) = Pause(canvas);

        // The results screen gets a separate root canvas, so it is not one of the UI canvas's
        // children.
        var winCanvas = Ui(null, "WinCanvas");
        l.Win = Win(winCanvas);

        var world = new GameObject("WorldSpaceCanvas");
        // The level-complete label sits one level below a UI child, under the WorldSpaceCanvas
        // root.
        l.World = world.AddComponent<WorldSpaceCanvas>().Set("m_levelCompletionText", Text(Ui(world, "Text"), "Label"))
            .Set("m_levelCompletionAnimator", world.AddComponent<Animator>()).Set("m_levelCompleteParticle", world.AddComponent<ParticleSystem>());

        l.Mission = new GameObject("Mission").AddComponent<Mission>();
        // Objective(false, ...) goes through the params overload, which wraps STAGE_CLEARED in a
        // GameEvent.
        l.Mission.m_objectives = o.Objectives ?? new List<Mission.Objective> { Objective(false, EventTracker.GameEvent.EVENT_TYPE.STAGE_CLEARED) };

        // Three parallel arrays: index i holds stage i, its door and its conveyor.
        l.Stages = new LevelStage[o.Boxes.Length];
        l.Doors = new Door[o.Boxes.Length];
        l.Conveyors = new Conveyer[o.Boxes.Length];
        for (int i = 0; i < o.Boxes.Length; i++) {
            var s = new GameObject("Stage" + i);
            // Stages are spaced 40 along x, so stage 2 starts at x = 80.
            s.transform.position = new Vector3(i * 40, 0, 0);
            var bounds = Child(s, "Bounds").AddComponent<BoxCollider>();
            // A 20 x 4 x 12 box centred on the stage, so its x edges are at -10 and +10 local.
            bounds.size = new Vector3(20, 4, 12);
            var stageBounds = Child(s, "StageBounds").AddComponent<LevelStageBounds>().Set("minDistance", 8f).Set("maxDistance", 14f);
            var spawns = Child(s, "SpawnPoints");
            Child(spawns, "P1", new Vector3(-1, 0, -2));
            // P1 and P2 stand one unit either side of the centre, two units toward -z.
            Child(spawns, "P2", new Vector3(1, 0, -2));
            // At local x = 10 the door sits on the bounds' right edge.
            l.Doors[i] = Door(Child(s, "Door", new Vector3(10, 0, 0)));
            var leaving = new List<LevelStage.LeavingTarget>();
            // Two lanes, p = 0 at z = -1 and p = 1 at z = +1: each leaves at x = 8, inside the
            // bounds, and enters the next stage at x = 14, past the door.
            for (int p = 0; p < 2; p++)
                leaving.Add(new LevelStage.LeavingTarget {
                    m_stageLeavePoint = Child(s, "Leave" + p, new Vector3(8, 0, p * 2 - 1)).transform,
                    m_nextStageEnterPoint = Child(s, "Enter" + p, new Vector3(14, 0, p * 2 - 1)).transform,
                });
            // The conveyor sits 4 along +z and holds this stage's count from Boxes; the default is
            // 3 per stage.
            l.Conveyors[i] = Conveyor(Child(s, "Conveyor", new Vector3(0, 0, 4)), o.Boxes[i]);
            // Each stage lists only its own conveyor, starts at objective 0 and has no boats.
            l.Stages[i] = s.AddComponent<LevelStage>().Set("m_allConveyers", new[] { l.Conveyors[i] }).Set("stageBounds", stageBounds)
                .Set("m_doorToOpen", l.Doors[i]).Set("m_bounds", bounds).Set("leavingTargets", leaving).Set("m_spawnPointCont", spawns.transform)
                .Set("stageStartingObjective", 0).Set("boatsAssigned", new Boat[0]);
            // Called after the stage is fully wired, so the callback can add to or change a
            // finished stage.
            o.Stage?.Invoke(s, i);
        }

        // The component is added only now, with the camera, canvas, level object and every stage
        // it is given already built.
        l.Manager = gm.AddComponent<GameManager>().Set("m_cameraController", l.Camera).Set("m_canvas", l.Canvas)
            .Set("m_levelObject", l.LevelObject).Set("m_levelStages", l.Stages)
            .Set("levelFinish", RuntimeManager.PathToEventReference("event:/Sound Effects/levelFinish"));
        // Both belt materials come from Belt, which tags each with a texture of that name.
        l.Manager.m_conveyerMaterialActive = Belt("BeltActive");
        l.Manager.m_conveyerMaterialInActive = Belt("BeltInactive");
        // Runs last, so extra objects such as the Hazards builders find the stages and GameManager
        // already in place.
        o.Extra?.Invoke();
    }

    /// <summary>
    /// Wraps each event type in its own GameEvent and passes the array to the overload below.
    /// </summary>
    public static Mission.Objective Objective(bool textLine, params EventTracker.GameEvent.EVENT_TYPE[] events) => Objective(textLine, events.Select(e => new EventTracker.GameEvent(e)).ToArray());
    /// <summary>
    /// Both UnityEvents are created here, so callers can add listeners without checking for null.
    /// </summary>
    public static Mission.Objective Objective(bool textLine, EventTracker.GameEvent[] events) =>
        new Mission.Objective { hasTextLine = textLine, m_completionEvent = events, onObjectiveStart = new UnityEvent(), onObjectiveComplete = new UnityEvent() };

    // ---- the scene's parts ----

    static TimerUI Timer(GameObject canvas) {
        var t = Ui(canvas, "Timer");
        t.AddComponent<Animator>();
        var clock = Img(t, "ClockFill");
        clock.gameObject.AddComponent<Animator>();
        // The slider is 300 wide and 20 tall, and the coloured fills below sit inside it.
        var slider = Ui(t, "Slider").GetComponent<RectTransform>();
        slider.sizeDelta = new Vector2(300, 20);
        // Each fill and background starts 0 wide and 20 tall under the slider.
        RectTransform Bg(string n) { var r = Img(slider.gameObject, n).rectTransform; r.sizeDelta = new Vector2(0, 20); return r; }
        return t.AddComponent<TimerUI>().Set("m_currentTime", Text(t, "Current")).Set("m_targetTime", Text(t, "Target"))
            .Set("m_clockFill", clock).Set("m_clockFillBg", Img(t, "ClockBg")).Set("m_clockFillBgDarkened", Img(t, "ClockBgDark"))
            .Set("m_targetTimerFillBg", Img(t, "TargetBg")).Set("m_sliderFillerCont", slider).Set("timerTargetCont", Ui(t, "TargetCont"))
            .Set("m_greenFillBG", Bg("GreenBg")).Set("m_yellowFillBG", Bg("YellowBg")).Set("m_redFillBG", Bg("RedBg"))
            .Set("m_greenFill", Bg("Green")).Set("m_yellowFill", Bg("Yellow")).Set("m_redFill", Bg("Red"))
            .Set("m_greenColor", (Color32)new Color32(40, 200, 60, 255)).Set("m_yellowColor", (Color32)new Color32(240, 200, 20, 255)).Set("m_redColor", (Color32)new Color32(220, 40, 40, 255));
    }

    static LevelProgressBar Bar(GameObject canvas) {
        var b = Ui(canvas, "ProgressBar");
        // Added before the children are built and fetched back by GetComponent below to receive
        // its references.
        b.AddComponent<LevelProgressBar>();
        b.AddComponent<Animator>();
        // Three stages, each a container image with three star images.
        var props = new LevelProgressBar.StageProperty[3];
        for (int i = 0; i < 3; i++) {
            var sp = Ui(b, "Stage" + i);
            props[i] = new LevelProgressBar.StageProperty { m_StagePropertyContImage = sp.AddComponent<Image>(), m_starsImagesInStageProperty = new[] { Img(sp, "Star0"), Img(sp, "Star1"), Img(sp, "Star2") } };
        }
        var fill = Img(b, "Fill");
        // The slider fill is 400 wide and 20 tall.
        fill.rectTransform.sizeDelta = new Vector2(400, 20);
        var bar = b.GetComponent<LevelProgressBar>().Set("stageProps", props).Set("m_stageArrowCont", Ui(b, "Arrow").transform)
            .Set("m_starsAnimatorInSlider", Enumerable.Range(0, 3).Select(i => Ui(b, "SliderStar" + i).AddComponent<Animator>()).ToArray())
            .Set("m_requirementText", Enumerable.Range(0, 3).Select(i => Text(b, "Requirement" + i)).ToArray())
            .Set("m_stageActive", Art<Sprite>("stageActive")).Set("m_stageCompleted", Art<Sprite>("stageCompleted")).Set("m_stageInActive", Art<Sprite>("stageInActive"))
            .Set("m_starActive", Art<Sprite>("starActive")).Set("m_sliderFill", fill).Set("m_starPlaceholderInWorldSpace", Child(b, "StarPoint").transform);
        return bar;
    }

    static (PauseScreen, TwoOptionPopUp) Pause(GameObject canvas) {
        var p = Ui(canvas, "PauseScreen");
        p.AddComponent<Animator>();
        var table = Ui(p, "Table");
        // Five section buttons, all under the Table object that is also passed as m_pauseTable.
        var sections = Enumerable.Range(0, 5).Select(i => Button(table, "Section" + i)).ToArray();
        // One popup is shared: ControlsUI and the PauseScreen both receive it, and Load exposes it
        // as Level.PopUp.
        var popUp = Ui(p, "TwoOptionPopUp").AddComponent<TwoOptionPopUp>();
        popUp.Set("m_OptionActionBtns", new[] { Button(popUp.gameObject, "Yes"), Button(popUp.gameObject, "No") })
            .Set("m_Animator", popUp.gameObject.AddComponent<Animator>()).Set("m_Text", Text(popUp.gameObject, "Text"));
        var controls = Screen(p, "Controls");
        var controlsUI = Ui(controls.gameObject, "ControlsUI").AddComponent<ControlsUI>();
        // Each named field gets its own UI object carrying the same name.
        foreach (var f in new[] { "bothKeyboard", "combined", "p2Keyboard", "p2Joystick", "backBtn", "p2keyboardCombined", "deckCont", "xboxCont", "playstationCont", "playstation4Cont", "mainCont", "switchCont" })
            controlsUI.Set(f, Ui(controlsUI.gameObject, f));
        controlsUI.Set("controlsTab", Text(controlsUI.gameObject, "Tab")).Set("twoOptionPopUp", popUp)
            .Set("p1Controllers", Enumerable.Range(0, 4).Select(i => Ui(controlsUI.gameObject, "P1Pad" + i)).ToArray())
            .Set("p2Controllers", Enumerable.Range(0, 4).Select(i => Ui(controlsUI.gameObject, "P2Pad" + i)).ToArray())
            .Set("developmentModeCheatCode", new List<InputManager.PLAYER_ACTION> { InputManager.PLAYER_ACTION.GO_UP })
            .Set("skipStageCheatCode", new List<InputManager.PLAYER_ACTION> { InputManager.PLAYER_ACTION.GO_DOWN });
        // The controls screen lays out the players' devices as it opens.
        UnityEditor.Events.UnityEventTools.AddPersistentListener(controls.OnMenuActive, controlsUI.SetControlType);
        var line = Ui(p, "InputLine");
        // The input hint line starts hidden.
        line.SetActive(false);
        var inputLine = line.AddComponent<ControllerInputLineMainMenu>().Set("m_selectText", Text(line, "Select")).Set("m_cancelText", Text(line, "Cancel"))
            .Set("m_upDownText", Text(line, "UpDown")).Set("m_rightLeftText", Text(line, "RightLeft")).Set("versionText", new TextMeshProUGUI[0])
            .Set("upDown", Img(line, "UpDownImg")).Set("rightLeft", Img(line, "RightLeftImg")).Set("buttonOutlines", new GameObject[0])
            .Set("backImg", Img(line, "BackImg")).Set("SelectImg", Img(line, "SelectImg"));
        // A second emitter, on the pause screen, for the pause music.
        var pauseMusic = p.AddComponent<StudioEventEmitter>();
        pauseMusic.EventReference = RuntimeManager.PathToEventReference("event:/Music/Pause");
        var back = Button(p, "Back");
        // The back button starts hidden.
        back.gameObject.SetActive(false);
        var pause = p.AddComponent<PauseScreen>().Set("m_pauseText", Text(p, "Title")).Set("m_pauseSections", sections).Set("m_twoOptionPopUp", popUp)
            .Set("m_settingsScreen", Screen(p, "Settings")).Set("m_settingsConsoleScreen", Screen(p, "SettingsConsole")).Set("m_controlsScreen", controls)
            .Set("m_backBtn", back).Set("m_pauseTable", table).Set("m_controlsUI", controlsUI).Set("m_inputLine", inputLine).Set("musicEmitter", pauseMusic)
            .Set("popIn", RuntimeManager.PathToEventReference("event:/Sound Effects/Menu UI/popIn"))
            .Set("popOut", RuntimeManager.PathToEventReference("event:/Sound Effects/Menu UI/popOut"));
        // The popup is returned beside the screen so Compose can store both.
        return (pause, popUp);
    }

    static WinScreenUI Win(GameObject canvas) {
        var w = Ui(canvas, "WinScreen");
        w.AddComponent<Animator>();
        // Three stage rows, each with three stars, and each star carries a particle child.
        var stats = Enumerable.Range(0, 3).Select(i => {
            var row = Ui(w, "Stage" + i);
            return new WinScreenUI.StageStats {
                m_animator = row.AddComponent<Animator>(), fill = Img(row, "Fill"), timerIcon = Img(row, "TimerIcon"),
                m_stageTime = Text(row, "Time"), m_stageText = Text(row, "Title"), m_boxesCount = Text(row, "Boxes"),
                m_stars = Enumerable.Range(0, 3).Select(j => { var s = Img(row, "Star" + j); Child(s.gameObject, "Fx").AddComponent<ParticleSystem>(); return s; }).ToArray(),
            };
        }).ToArray();
        var timer = Ui(w, "TimerSlider").GetComponent<RectTransform>();
        // The result timer slider has the same 300 x 20 size as the HUD slider.
        timer.sizeDelta = new Vector2(300, 20);
        var winMusic = w.AddComponent<StudioEventEmitter>();
        winMusic.EventReference = RuntimeManager.PathToEventReference("event:/Music/Win");
        var cont = Ui(w, "Continue");
        // The continue prompt starts hidden.
        cont.SetActive(false);
        return w.AddComponent<WinScreenUI>().Set("m_paperAnimator", Ui(w, "Paper").AddComponent<Animator>())
            .Set("m_levelIndicatorAnimator", Ui(w, "LevelIndicator").AddComponent<Animator>()).Set("m_levelIndicatorText", Text(w, "LevelText"))
            .Set("m_stagesStats", stats).Set("m_starActiveSprite", Art<Sprite>("starOn")).Set("m_starInactiveSprite", Art<Sprite>("starOff"))
            .Set("m_stampImg", Img(w, "Stamp")).Set("m_stampAnimator", Ui(w, "StampAnim").AddComponent<Animator>()).Set("m_stampText", Text(w, "StampText"))
            .Set("m_TimerSliderCont", timer).Set("m_bestTimeText", Text(w, "Best")).Set("m_bestTimeValueText", Text(w, "BestLabel")).Set("m_currentTimer", Text(w, "CurrentTime"))
            .Set("m_timerAnimator", Ui(w, "TimerAnim").AddComponent<Animator>())
            .Set("m_greenBackground", Img(timer.gameObject, "GreenBg")).Set("m_greenFill", Img(timer.gameObject, "Green"))
            .Set("m_yellowBackground", Img(timer.gameObject, "YellowBg")).Set("m_yellowFill", Img(timer.gameObject, "Yellow"))
            .Set("m_redBackground", Img(timer.gameObject, "RedBg")).Set("m_redFill", Img(timer.gameObject, "Red"))
            .Set("m_continuePress", cont).Set("m_continueKeyboardText", Text(cont, "Keyboard")).Set("m_continueJoystickText", Text(cont, "Joystick"))
            .Set("m_joystickActionBtn", Img(cont, "Button")).Set("winMusic", winMusic);
    }

    /// <summary>
    /// Unlike Hazards.Door, this wraps an object the caller has already placed and never sets
    /// isLooping, so the component keeps its default.
    /// </summary>
    static Door Door(GameObject d) =>
        d.AddComponent<Door>().Set("m_doorLeft", Child(d, "Left").transform).Set("m_doorRight", Child(d, "Right").transform)
            .Set("m_doorAnimationCurve", AnimationCurve.Linear(0, 0, 1, 1)).Set("m_doorPosX", new Vector2(0, 2))
            .Set("customOnActionStart", new UnityEvent()).Set("customOnActionFinish", new UnityEvent());

    // A conveyor holding the stage's boxes, bound to one truck that takes them all.
    static Conveyer Conveyor(GameObject c, int boxes) {
        Child(c, "ConveyerTrack");
        // The truck is a sibling of the conveyor at stage-local (6, 0, 4), so c must already have
        // a parent.
        var t = Child(c.transform.parent.gameObject, "Truck", new Vector3(6, 0, 4));
        t.AddComponent<BoxCollider>();
        var truck = t.AddComponent<Truck>().Set("m_truckAnimator", t.AddComponent<Animator>()).Set("eventOnDriveOff", new UnityEvent())
            .Set("boxTypes", new[] { ManufacturingPart.BOX_TYPE.STANDARD });
        // One spawn entry: the stage's whole count, bound to that single truck.
        return c.AddComponent<Conveyer>().Set("boxesToSpawn", new List<Conveyer.BoxSpawn> { new Conveyer.BoxSpawn { count = boxes, m_truckBinded = new[] { truck } } });
    }

    public static Material Belt(string texture) {
        var m = new Material(Shader.Find("Conveyor"));
        // A 4 x 4 texture named after the argument, so the active and inactive belts can be told
        // apart by texture name.
        m.SetTexture("_MainTex", new Texture2D(4, 4) { name = texture });
        return m;
    }

    /// <summary>
    /// The builder registered for scene index 3: a loading screen with two points, A and B, plus
    /// its text and dots.
    /// </summary>
    public static void Loading() {
        var l = new GameObject("Loading");
        var points = Child(l, "Points");
        Child(points, "A"); Child(points, "B");
        l.AddComponent<LoadingScreen>().Set("pointsCont", points.transform).Set("loadingText", Text(Ui(l, "UI"), "Text")).Set("dots", Text(l, "Dots"));
    }

    // ---- Resources prefabs ----

    public static void RegisterPrefabs() {
        // Each prefab is built with Engine.Prefab and then registered under a LoadableObjects
        // path.
        var dialog = Engine.Prefab("dialogUI");
        dialog.AddComponent<RectTransform>();
        var click = Ui(dialog, "ClickText");
        var clickCont = Ui(dialog, "ClickCont");
        dialog.AddComponent<Animator>();
        dialog.AddComponent<Dialog>().Set("m_dialogText", Text(dialog, "Text")).Set("m_proceedText_preffix", Text(click, "Prefix"))
            .Set("m_proceedText_suffix", Text(click, "Suffix")).Set("clickTextCont", click).Set("m_proceedImage", Img(clickCont, "Button"))
            .Set("clickCont", clickCont).Set("m_speakerAnimator", Ui(dialog, "Speaker").AddComponent<Animator>());
        Engine.RegisterPrefab("LoadableObjects/dialogUI", dialog);

        var trans = Engine.Prefab("Transition");
        trans.AddComponent<RectTransform>();
        // The transition's image uses a material built from the Transition shader.
        trans.AddComponent<Image>().material = new Material(Shader.Find("Transition"));
        trans.AddComponent<TransitionEffect>().Set("m_rect", trans.GetComponent<RectTransform>());
        Engine.RegisterPrefab("LoadableObjects/Transition", trans);

        var stand = Engine.Prefab("StandIndicator");
        stand.AddComponent<RectTransform>();
        // StandingInidcator is the component's name as it stands.
        stand.AddComponent<StandingInidcator>();
        Engine.RegisterPrefab("LoadableObjects/StandIndicator", stand);

        var rot = Engine.Prefab("RotationUI");
        rot.AddComponent<RectTransform>();
        var pad = Ui(rot, "Controller"); pad.AddComponent<Animator>();
        var keys = Ui(rot, "Keyboard"); keys.AddComponent<Animator>();
        // Two layouts, one for controllers and one for keyboards, each with its own power UI and
        // rotation container.
        rot.AddComponent<RotationUI>()
            .Set("controllerRotationUI", new RotationUI.ControllerRotationUI {
                rotationUIgameObject = pad, rotationImageComponent = Img(pad, "Rotate"), interactionImageComponent = Img(pad, "Interact"), cancelImageComponent = Img(pad, "Cancel"),
                rotateText = Text(pad, "RotateText"), interactText = Text(pad, "InteractText"), cancelText = Text(pad, "CancelText"), m_PowerfillImage = Img(pad, "Power"),
                m_powerUI = Ui(pad, "PowerUI"), m_lowPowerImage = Img(pad, "Low"), m_highPowerImage = Img(pad, "High"), rotationCont = Ui(pad, "RotationCont") })
            .Set("keyboardRotationUI", new RotationUI.KeyboardRotationUI {
                rotationUIgameObject = keys, keybindingTextInteract = Text(keys, "InteractKey"), keybindingTextCancel = Text(keys, "CancelKey"), rotateText = Text(keys, "RotateText"),
                installText = Text(keys, "InstallText"), cancelText = Text(keys, "CancelText"), m_PowerfillImage = Img(keys, "Power"), m_powerUI = Ui(keys, "PowerUI"),
                m_lowPowerInput = Text(keys, "Low"), m_upPowerInput = Text(keys, "Up"), m_rotateBtn = Img(keys, "RotateBtn"), rotationCont = Ui(keys, "RotationCont") });
        Engine.RegisterPrefab("LoadableObjects/RotationUI", rot);

        foreach (var name in new[] { "ButtonPopupKeyboard", "ButtonPopUpController" }) {
            var popup = Engine.Prefab(name);
            popup.AddComponent<RectTransform>();
            popup.AddComponent<Animator>();
            var btn = Ui(popup, "Button");
            // The keyboard popup shows its key as text, and the controller popup shows it as an
            // image.
            if (name == "ButtonPopupKeyboard") Text(btn, "Key"); else Img(btn, "Key");
            Img(popup, "Icon");
            Engine.RegisterPrefab("LoadableObjects/Fx/" + name, popup);
        }

        var bubble = Engine.Prefab("InteractionBubble");
        bubble.AddComponent<Animator>();
        Child(bubble, "Icon").AddComponent<SpriteRenderer>();
        Engine.RegisterPrefab("LoadableObjects/Fx/InteractionBubble", bubble);

        var star = Engine.Prefab("3Dstar");
        // It moves linearly from 0 to 1 and keeps its scale at a constant 1.
        star.AddComponent<Star>().Set("m_movementCurve", AnimationCurve.Linear(0, 0, 1, 1)).Set("m_scaleCurve", AnimationCurve.Linear(0, 1, 1, 1));
        Engine.RegisterPrefab("LoadableObjects/Fx/3Dstar", star);

        // Particle-only prefabs, registered under LoadableObjects/Fx by their own names.
        foreach (var fx in new[] { "DieParticle", "HitGround" }) {
            var p = Engine.Prefab(fx);
            p.AddComponent<ParticleSystem>();
            Engine.RegisterPrefab("LoadableObjects/Fx/" + fx, p);
        }
    }

    // ---- building blocks ----

    public static GameObject Child(GameObject parent, string name, Vector3 local = default) {
        // A null parent passes a null transform to TitleScene.Child.
        var go = TitleScene.Child(parent?.transform, name);
        // Set after parenting, so the position is relative to the parent, or in world space for a
        // root object.
        go.transform.localPosition = local;
        return go;
    }
    public static GameObject Ui(GameObject parent, string name) {
        var go = Child(parent, name);
        // In Unity, adding a RectTransform replaces the object's plain Transform.
        go.AddComponent<RectTransform>();
        return go;
    }
    public static TextMeshProUGUI Text(GameObject parent, string name) => Ui(parent, name).AddComponent<TextMeshProUGUI>();
    public static Image Img(GameObject parent, string name) => Ui(parent, name).AddComponent<Image>();
    public static ButtonSelection Button(GameObject parent, string name) {
        var b = Ui(parent, name);
        // The Image is added first so the Button's image can point at it.
        b.AddComponent<Image>();
        var btn = b.AddComponent<UnityEngine.UI.Button>();
        btn.image = b.GetComponent<Image>();
        // The pointer events are new empty UnityEvents, so listeners can be added without checking
        // for null.
        return b.AddComponent<ButtonSelection>().Set("m_actionText", Text(b, "Label")).Set("m_sectionButton", btn)
            .Set("m_eventOnPointerEnter", new UnityEvent()).Set("m_eventOnPointerExit", new UnityEvent());
    }
    static MenuUIObject Screen(GameObject parent, string name) {
        var s = Ui(parent, name);
        // Screens start inactive, and OnMenuActive is created here so that Pause can add its
        // listener to the controls screen.
        s.SetActive(false);
        var m = s.AddComponent<MenuUIObject>().Set("m_animator", s.AddComponent<Animator>());
        m.OnMenuActive = new UnityEvent();
        return m;
    }
    /// <summary>
    /// Sprites for the HUD and results screens load from LoadableObjects/Sprites, while DataArt
    /// loads level art from Art.
    /// </summary>
    static T Art<T>(string name) where T : UnityEngine.Object => Resources.Load<T>("LoadableObjects/Sprites/" + name);
}
