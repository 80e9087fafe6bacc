/*
 * Builds the level-selection scene in code for the tests. Register maps build index 2 to Compose
 * and index 3 to the loading scene, and it builds the six-chapter ChapterObject and the list-item
 * prefab once, so every later load of scene 2 reuses the same two objects. Compose creates each UI
 * part and wires the parts to each other by field name. One InputManager and the music emitter are
 * shared by several components. Open loads the scene and returns the manager's static instance, so
 * Register, or BootAndRegister, must have run first.
 */
using System.Linq;
using FMODUnity;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static LevelScene;

// Scene 2, level selection: the level list and its item prefab, the selected level's panel, the stage picker, the
// chapter lock with its ChapterObject (chapter i: cinematic 65 + i, skin 2 + i), the character-unlock screen (inactive),
// music, player 1's input and the controller hint line. Animation events are the tests' to send (Engine.Send).
public static class LevelSelectionScene {
    /// <summary>
    /// Serves both as the key for the registration in Register and as the build index that Open
    /// loads.
    /// </summary>
    public const int Index = 2;
    /// <summary>
    /// Given to the manager in Compose and kept public, so a test can compare rendered colours
    /// against the same values.
    /// </summary>
    public static readonly Color32 LockedColor = new Color32(90, 90, 90, 255), NotCompletedColor = new Color32(200, 200, 200, 255);
    /// <summary>
    /// Parallel to TimerBackgrounds: entry i of each array goes into the manager's timerColors and
    /// timerBackgroundColors, three entries each.
    /// </summary>
    public static readonly Color32[] TimerColors = { new Color32(0, 200, 0, 255), new Color32(230, 200, 0, 255), new Color32(220, 0, 0, 255) };
    public static readonly Color32[] TimerBackgrounds = { new Color32(0, 100, 0, 255), new Color32(120, 100, 0, 255), new Color32(110, 0, 0, 255) };

    // What the boot (scene 0) leaves before the menus: Steam and achievements, settings and phrases, the save; then Register.
    public static void BootAndRegister() {
        AchievementScene.Compose();
        GameSettingData.Init();
        GameSettings.Init();
        GameSaveData.Init();
        // Register runs only after the settings, phrases and save have been initialised.
        Register();
    }

    /// <summary>
    /// Only works after Register has mapped index 2 to Compose. The manager's static instance is
    /// read after two engine steps, not right after LoadScene.
    /// </summary>
    public static LevelSelectionManager Open() {
        SceneManager.LoadScene(Index);
        Engine.Step(2);
        return LevelSelectionManager.instance;
    }

    // Registers the scene with what it loads: the Resources prefabs (transition), the "Loading" scene and the data assets' art.
    public static void Register() {
        RegisterPrefabs();
        // Loading here is the LevelScene member brought in by the static using, so index 3 gets
        // the same composer the level scenes use.
        SceneManager.Register(3, "Loading", Loading);
        DataArt.Give();
        // Builds six chapters for i from 0 to 5. Chapter 0 gets cinematic 65 and skin index 2, and
        // chapter 5 gets cinematic 70 and skin index 7.
        var chapters = ScriptableObject.CreateInstance<ChapterObject>().Set("chapter", Enumerable.Range(0, 6).Select(i => {
            // The object variable keeps a single instance through both Set calls and the cast
            // back. If ChapterData were a value type, setting fields on separate copies would lose
            // them.
            object c = new ChapterObject.ChapterData();
            c.Set("cinematicIndex", 65 + i).Set("skinsToUnlock", new[] { Skin.GetSkinByIndex(2 + i) });
            return (ChapterObject.ChapterData)c;
        }).ToArray());
        // Built here rather than in Compose, so the prefab exists once and every composed scene
        // clones the same template.
        var listPrefab = ListItemPrefab();
        // The lambda captures chapters and listPrefab, so each load of scene 2 composes fresh UI
        // around the same chapter data and prefab.
        SceneManager.Register(Index, "LevelSelection", () => Compose(chapters, listPrefab));
    }

    /// <summary>
    /// Creates count children named name plus an index, for example "Star0" to "Star2", and adds
    /// one T to each child.
    /// </summary>
    static T[] Many<T>(GameObject parent, string name, int count) where T : Component =>
        Enumerable.Range(0, count).Select(i => Ui(parent, name + i).AddComponent<T>()).ToArray();
    static T Add<T>(GameObject parent, string name) where T : Component => Ui(parent, name).AddComponent<T>();
    /// <summary>
    /// Deactivates the object and returns it, so a hidden part can be created inline inside a Set
    /// chain.
    /// </summary>
    static GameObject Off(GameObject go) { go.SetActive(false); return go; }
    /// <summary>
    /// Resources.Load returns null when no sprite is registered under "Art/" plus the name.
    /// </summary>
    public static Sprite Sprite(string name) => Resources.Load<Sprite>("Art/" + name);

    static void Compose(ChapterObject chapters, LevelListItem listPrefab) {
        var canvas = Ui(null, "Canvas");
        // The music emitter also goes to the chapters lock. The ambience emitter goes only to the
        // manager, as its "emitter" field.
        var music = Emitter(canvas, "Music", "event:/Music/LevelSelection");
        var emitter = Emitter(canvas, "Ambience", "event:/Ambience/LevelSelection");
        // This single InputManager is handed to the stage picker, the unlock screen, the manager
        // and the hint line.
        var inputGo = Ui(canvas, "P1Input");
        var input = inputGo.AddComponent<InputManager>();
        input.inputScheme = inputGo.AddComponent<PlayerInput>();
        input.inputScheme.actions = PlayerActions.Create();

        // The stage picker starts inactive.
        var picker = Off(Ui(canvas, "StagePicker"));
        var stagePicker = picker.AddComponent<StageSelectionUI>();
        // The stage argument reaches LoadCurrent on click. The whole-level button and Stage1 both
        // pass 0, Stage2 passes 1 and Stage3 passes 2.
        StageSelectionButton Button(string name, bool whole, int stage) {
            var go = Ui(picker, name);
            var b = go.AddComponent<StageSelectionButton>();
            var btn = go.AddComponent<Button>();
            btn.onClick.AddListener(() => b.LoadCurrent(stage));
            return b.Set("wholeLevelButton", whole).Set("stageSelectionUI", stagePicker).Set("stageTime", Text(go, "Time")).Set("stageText", Text(go, "Text"))
                .Set("starIcon", Many<Image>(go, "Star", 3)).Set("clockIcon", Img(go, "Clock")).Set("mainSelection", Img(go, "Frame"))
                .Set("starEmpty", Sprite("starEmpty")).Set("starYellow", Sprite("starYellow")).Set("btn", btn);
        }
        // The whole-level button is set in its own field and kept out of stageSelectionButtons,
        // which holds the three stage buttons in order.
        stagePicker.Set("wholeLevelButton", Button("WholeLevel", true, 0)).Set("stageSelectionButtons", new[] { Button("Stage1", false, 0), Button("Stage2", false, 1), Button("Stage3", false, 2) })
            .Set("animator", picker.AddComponent<Animator>()).Set("topTableText", Text(picker, "Top")).Set("topTableLevelText", Text(picker, "TopLevel"))
            .Set("p1Input", input).Set("timerGoals", Many<TMPro.TextMeshProUGUI>(picker, "Goal", 3))
            .Set("nonSelectedTextColor", new Color32(20, 20, 20, 255)).Set("selectedElementColor", new Color32(255, 160, 0, 255)).Set("nonSelectedColor", new Color32(255, 255, 255, 255));

        // The selected-level panel is active from the start. It holds three stage images, three
        // rows of three stars, and three time containers with their texts.
        var p = Ui(canvas, "CurrentSelected");
        var panel = p.AddComponent<CurrentSelectedLevelUI>();
        panel.Set("m_currentLevelSelectedIndex", Text(p, "Index")).Set("m_stagesIMG", Many<Image>(p, "StageImg", 3))
            .Set("m_stage1Stars", Many<Image>(p, "S1Star", 3)).Set("m_stage2Stars", Many<Image>(p, "S2Star", 3)).Set("m_stage3Stars", Many<Image>(p, "S3Star", 3))
            .Set("stageTimeCont", Enumerable.Range(0, 3).Select(i => Ui(p, "StageTime" + i)).ToArray()).Set("stageTimeText", Many<TMPro.TextMeshProUGUI>(p, "StageTimeText", 3))
            .Set("m_backgroundImage", Img(p, "Background")).Set("m_bestTimeTimerText", Text(p, "BestTimeTimer")).Set("m_bestTimeText", Text(p, "BestTime"))
            .Set("m_timerIcon", Img(p, "TimerIcon")).Set("m_animator", p.AddComponent<Animator>()).Set("toUnlockText", Text(p, "ToUnlock"))
            .Set("starsCountToUnlockText", Text(p, "StarsToUnlock")).Set("chapterLockText", Text(p, "ChapterLock")).Set("countLockCont", Ui(p, "CountLock"))
            .Set("lockCont", Add<Animator>(p, "Lock"));

        // The character-unlock screen starts inactive. Its only link to the rest of the scene is
        // through the chapters lock and the manager, both of which receive it.
        var u = Off(Ui(canvas, "CharacterUnlock"));
        var unlock = u.AddComponent<CharacterUnlockManager>();
        unlock.Set("charCamera", Add<Camera>(u, "CharCamera")).Set("characterRaw", Add<RawImage>(u, "CharacterRaw")).Set("animator", u.AddComponent<Animator>())
            .Set("boxCartAnimator", Add<Animator>(u, "Cart")).Set("rayAnimator", Add<Animator>(u, "Ray")).Set("boxAnimator", Add<Animator>(u, "Box"))
            .Set("playerSpawnCont", Ui(u, "Spawn").transform).Set("pInput", input).Set("charUnlockText", Text(u, "Title")).Set("selectText", Text(u, "SelectText"))
            .Set("continueText", Text(u, "ContinueText")).Set("selectBtn", Img(u, "SelectBtn")).Set("continueBtn", Img(u, "ContinueBtn"))
            .Set("fillContinueController", Img(u, "FillPad")).Set("fillContinueKeyboard", Img(u, "FillKeys")).Set("controllerCont", Ui(u, "PadHints"))
            .Set("keyboardCont", Ui(u, "KeyHints")).Set("cartShadow", Ui(u, "CartShadow")).Set("charBuildUpSfxCurve", AnimationCurve.Linear(0, 0, 1, 1));

        // The chapters lock gets the chapter data built in Register, the unlock screen and the
        // same music emitter as the manager.
        var chaptersLock = Add<ChaptersLock>(canvas, "ChaptersLock").Set("chapterData", chapters).Set("m_UnlockManager", unlock).Set("musicEmitter", music);

        // This object carries only an Animator, and its transform is the manager's
        // m_selectionCont.
        var selection = Ui(canvas, "Selection");
        selection.AddComponent<Animator>();
        var managerGo = Ui(canvas, "LevelSelection");
        var paper = managerGo.AddComponent<Animator>(); // the foldable paper: its events call RefreshPage and SetInteractable
        var manager = managerGo.AddComponent<LevelSelectionManager>();
        // These public fields are assigned directly. The remaining fields are set through the Set
        // chain below.
        manager.lockedColor = LockedColor;
        manager.notCompletedColor = NotCompletedColor;
        manager.timerColors = TimerColors;
        manager.timerBackgroundColors = TimerBackgrounds;
        manager.starActive = Sprite("starActive");
        manager.starInactive = Sprite("starInactive");
        manager.m_listPrefab = listPrefab;
        // The canvas transform serves as the transition canvas, and Title, Pages and Mode texts
        // sit directly under the canvas.
        manager.Set("stageSelectionUI", stagePicker).Set("m_selectionMovementCurve", AnimationCurve.Linear(0, 0, 1, 1)).Set("m_selectionCont", selection.transform)
            .Set("m_listCont", Ui(canvas, "List").transform).Set("m_levelSelectionText", Text(canvas, "Title")).Set("m_pagesIndexText", Text(canvas, "Pages"))
            .Set("m_currentSelected", panel).Set("m_foldablePaperAnim", paper).Set("m_transitionCanvas", canvas.transform).Set("m_levelSelectionType", Text(canvas, "Mode"))
            .Set("m_playBtn", Add<Button>(canvas, "Play")).Set("m_playBtnText", Text(canvas, "PlayText")).Set("m_allStarsText", Text(canvas, "AllStars"))
            .Set("m_keyboardCont", Ui(canvas, "KeyboardHints")).Set("m_nextPageBtn", Add<Button>(canvas, "Next")).Set("m_prevPageBtn", Add<Button>(canvas, "Prev"))
            .Set("chaptersLockManager", chaptersLock).Set("musicEmitter", music).Set("p1Cont", Ui(canvas, "P1").transform).Set("p2Cont", Ui(canvas, "P2").transform)
            .Set("globalValue", LevelSelectionManager.LEVEL_SELECTION_GLOBAL_PARAM).Set("emitter", emitter)
            .Set("audioFadeOut", Add<AudioFadeOutController>(canvas, "FadeOut")).Set("playerInput", input).Set("charUnlockManager", unlock);
        // after the manager: its Start pairs player 1's device, which the hint line's Start reads
        Add<ControllerInputLineMainMenu>(canvas, "ControllerLine").Set("isOnLevelSelection", true)
            .Set("m_selectText", Text(canvas, "Select")).Set("m_cancelText", Text(canvas, "Cancel")).Set("m_upDownText", Text(canvas, "UpDown"))
            .Set("m_rightLeftText", Text(canvas, "RightLeft")).Set("versionText", new TMPro.TextMeshProUGUI[0]).Set("upDown", Img(canvas, "UpDownImg"))
            .Set("rightLeft", Img(canvas, "RightLeftImg")).Set("backImg", Img(canvas, "BackImg")).Set("SelectImg", Img(canvas, "SelectImg")).Set("inputMgr", input);
    }

    /// <summary>
    /// With PlayEvent set to ObjectStart, FMOD's emitter starts its event when the component
    /// starts, so music and ambience begin as soon as the scene runs.
    /// </summary>
    static StudioEventEmitter Emitter(GameObject parent, string name, string path) {
        var e = Add<StudioEventEmitter>(parent, name);
        e.EventReference = new EventReference { Path = path };
        e.PlayEvent = EmitterGameEvent.ObjectStart;
        return e;
    }

    /// <summary>
    /// The root's Locked, NotCompleted, ChapterLock and Coffee containers start inactive, while
    /// Completed and Timer stay active until the item is filled in.
    /// </summary>
    static LevelListItem ListItemPrefab() {
        var root = Engine.Prefab("LevelListItem");
        // The RectTransform is assigned to the public m_rectTransform directly rather than through
        // Set.
        var rect = root.AddComponent<RectTransform>();
        root.AddComponent<Animator>();
        var item = root.AddComponent<LevelListItem>();
        item.m_rectTransform = rect;
        return item.Set("m_fill", Img(root, "Fill")).Set("m_levelIndexText", Text(root, "Level")).Set("m_stageIndex1", Text(root, "Stage1"))
            .Set("m_stageIndex2", Text(root, "Stage2")).Set("m_stageIndex3", Text(root, "Stage3")).Set("m_timerCont", Ui(root, "Timer"))
            .Set("m_lockedCont", Off(Ui(root, "Locked"))).Set("m_notCompletedCont", Off(Ui(root, "NotCompleted"))).Set("m_completedCont", Ui(root, "Completed"))
            .Set("m_chapterLockCont", Off(Ui(root, "ChapterLock"))).Set("m_coffeeDrinkIcon", Off(Ui(root, "Coffee"))).Set("m_lockedText", Text(root, "LockedText"))
            .Set("m_chapterLockText", Text(root, "ChapterLockText")).Set("m_toUnlockText", Text(root, "ToUnlock")).Set("m_unlockCountText", Text(root, "UnlockCount"))
            .Set("notCompletedText", Text(root, "NotCompletedText")).Set("unlockChapterText", Text(root, "UnlockChapter")).Set("m_timeText", Text(root, "Time"))
            .Set("m_timerIconIMG", Img(root, "TimerIcon")).Set("m_stage1Stars", Many<Image>(root, "S1Star", 3)).Set("m_stage2Stars", Many<Image>(root, "S2Star", 3))
            .Set("m_stage3Stars", Many<Image>(root, "S3Star", 3));
    }
}
