using System.Linq;
using FMODUnity;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Scene 2, level selection: the level list and its item prefab, the selected level's panel, the stage picker, the
// chapter lock with its ChapterObject (chapter i: cinematic 65 + i, skin 2 + i), the character-unlock screen (inactive),
// music, player 1's input and the controller hint line. Animation events are the tests' to send (Engine.Send).
public static class LevelSelectionScene {
    public const int Index = 2;
    public static readonly Color32 LockedColor = new Color32(90, 90, 90, 255), NotCompletedColor = new Color32(200, 200, 200, 255);
    public static readonly Color32[] TimerColors = { new Color32(0, 200, 0, 255), new Color32(230, 200, 0, 255), new Color32(220, 0, 0, 255) };
    public static readonly Color32[] TimerBackgrounds = { new Color32(0, 100, 0, 255), new Color32(120, 100, 0, 255), new Color32(110, 0, 0, 255) };

    // What the boot (scene 0) leaves before the menus: Steam and achievements, settings and phrases, the save; then Register.
    public static void BootAndRegister() {
        AchievementScene.Compose();
        GameSettingData.Init();
        GameSettings.Init();
        GameSaveData.Init();
        Register();
    }

    public static LevelSelectionManager Open() {
        SceneManager.LoadScene(Index);
        Engine.Step(2);
        return LevelSelectionManager.instance;
    }

    // Registers the scene with what it loads: the Transition prefab, the "Loading" scene and the data assets' art.
    public static void Register() {
        TransitionPrefab.Register();
        LoadingScene.Register();
        DataArt.Give();
        var chapters = ScriptableObject.CreateInstance<ChapterObject>().Set("chapter", Enumerable.Range(0, 6).Select(i => {
            object c = new ChapterObject.ChapterData();
            c.Set("cinematicIndex", 65 + i).Set("skinsToUnlock", new[] { Skin.GetSkinByIndex(2 + i) });
            return (ChapterObject.ChapterData)c;
        }).ToArray());
        var listPrefab = ListItemPrefab();
        SceneManager.Register(Index, "LevelSelection", () => Compose(chapters, listPrefab));
    }

    static void Compose(ChapterObject chapters, LevelListItem listPrefab) {
        var canvas = Ui.Go("Canvas").transform;
        var music = Emitter("Music", canvas, "event:/Music/LevelSelection");
        var emitter = Emitter("Ambience", canvas, "event:/Ambience/LevelSelection");
        var inputGo = Ui.Go("P1Input", canvas);
        var input = inputGo.AddComponent<InputManager>();
        input.inputScheme = inputGo.AddComponent<PlayerInput>();
        input.inputScheme.actions = PlayerActions.Create();

        var picker = Ui.Go("StagePicker", canvas, false).transform;
        var stagePicker = picker.gameObject.AddComponent<StageSelectionUI>();
        StageSelectionButton Button(string name, bool whole, int stage) {
            var b = Ui.Add<StageSelectionButton>(name, picker);
            var btn = b.gameObject.AddComponent<Button>();
            btn.onClick.AddListener(() => b.LoadCurrent(stage));
            return b.Set("wholeLevelButton", whole).Set("stageSelectionUI", stagePicker).Set("stageTime", Ui.Text("Time", b.transform))
                .Set("stageText", Ui.Text("Text", b.transform)).Set("starIcon", Ui.Many<Image>("Star", b.transform, 3)).Set("clockIcon", Ui.Image("Clock", b.transform))
                .Set("mainSelection", Ui.Image("Frame", b.transform)).Set("starEmpty", Ui.Sprite("starEmpty")).Set("starYellow", Ui.Sprite("starYellow")).Set("btn", btn);
        }
        stagePicker.Set("wholeLevelButton", Button("WholeLevel", true, 0)).Set("stageSelectionButtons", new[] { Button("Stage1", false, 0), Button("Stage2", false, 1), Button("Stage3", false, 2) })
            .Set("animator", picker.gameObject.AddComponent<Animator>()).Set("topTableText", Ui.Text("Top", picker)).Set("topTableLevelText", Ui.Text("TopLevel", picker))
            .Set("p1Input", input).Set("timerGoals", Ui.Many<TMPro.TextMeshProUGUI>("Goal", picker, 3))
            .Set("nonSelectedTextColor", new Color32(20, 20, 20, 255)).Set("selectedElementColor", new Color32(255, 160, 0, 255)).Set("nonSelectedColor", new Color32(255, 255, 255, 255));

        var panel = Ui.Add<CurrentSelectedLevelUI>("CurrentSelected", canvas);
        var p = panel.transform;
        panel.Set("m_currentLevelSelectedIndex", Ui.Text("Index", p)).Set("m_stagesIMG", Ui.Many<Image>("StageImg", p, 3))
            .Set("m_stage1Stars", Ui.Many<Image>("S1Star", p, 3)).Set("m_stage2Stars", Ui.Many<Image>("S2Star", p, 3)).Set("m_stage3Stars", Ui.Many<Image>("S3Star", p, 3))
            .Set("stageTimeCont", Enumerable.Range(0, 3).Select(i => Ui.Go("StageTime" + i, p)).ToArray()).Set("stageTimeText", Ui.Many<TMPro.TextMeshProUGUI>("StageTimeText", p, 3))
            .Set("m_backgroundImage", Ui.Image("Background", p)).Set("m_bestTimeTimerText", Ui.Text("BestTimeTimer", p)).Set("m_bestTimeText", Ui.Text("BestTime", p))
            .Set("m_timerIcon", Ui.Image("TimerIcon", p)).Set("m_animator", panel.gameObject.AddComponent<Animator>()).Set("toUnlockText", Ui.Text("ToUnlock", p))
            .Set("starsCountToUnlockText", Ui.Text("StarsToUnlock", p)).Set("chapterLockText", Ui.Text("ChapterLock", p)).Set("countLockCont", Ui.Go("CountLock", p))
            .Set("lockCont", Ui.Add<Animator>("Lock", p));

        var unlockGo = Ui.Go("CharacterUnlock", canvas, false);
        var u = unlockGo.transform;
        var unlock = unlockGo.AddComponent<CharacterUnlockManager>();
        unlockGo.AddComponent<Animator>();
        unlock.Set("charCamera", Ui.Add<Camera>("CharCamera", u)).Set("characterRaw", Ui.Add<RawImage>("CharacterRaw", u)).Set("animator", unlockGo.GetComponent<Animator>())
            .Set("boxCartAnimator", Ui.Add<Animator>("Cart", u)).Set("rayAnimator", Ui.Add<Animator>("Ray", u)).Set("boxAnimator", Ui.Add<Animator>("Box", u))
            .Set("playerSpawnCont", Ui.Go("Spawn", u).transform).Set("pInput", input).Set("charUnlockText", Ui.Text("Title", u)).Set("selectText", Ui.Text("SelectText", u))
            .Set("continueText", Ui.Text("ContinueText", u)).Set("selectBtn", Ui.Image("SelectBtn", u)).Set("continueBtn", Ui.Image("ContinueBtn", u))
            .Set("fillContinueController", Ui.Image("FillPad", u)).Set("fillContinueKeyboard", Ui.Image("FillKeys", u)).Set("controllerCont", Ui.Go("PadHints", u))
            .Set("keyboardCont", Ui.Go("KeyHints", u)).Set("cartShadow", Ui.Go("CartShadow", u)).Set("charBuildUpSfxCurve", AnimationCurve.Linear(0, 0, 1, 1));

        var chaptersLock = Ui.Add<ChaptersLock>("ChaptersLock", canvas).Set("chapterData", chapters).Set("m_UnlockManager", unlock).Set("musicEmitter", music);

        var selection = Ui.Add<RectTransform>("Selection", canvas);
        selection.gameObject.AddComponent<Animator>();
        var managerGo = Ui.Go("LevelSelection", canvas);
        var paper = managerGo.AddComponent<Animator>(); // the foldable paper: its events call RefreshPage and SetInteractable
        var manager = managerGo.AddComponent<LevelSelectionManager>();
        manager.lockedColor = LockedColor;
        manager.notCompletedColor = NotCompletedColor;
        manager.timerColors = TimerColors;
        manager.timerBackgroundColors = TimerBackgrounds;
        manager.starActive = Ui.Sprite("starActive");
        manager.starInactive = Ui.Sprite("starInactive");
        manager.m_listPrefab = listPrefab;
        manager.Set("stageSelectionUI", stagePicker).Set("m_selectionMovementCurve", AnimationCurve.Linear(0, 0, 1, 1)).Set("m_selectionCont", selection)
            .Set("m_listCont", Ui.Go("List", canvas).transform).Set("m_levelSelectionText", Ui.Text("Title", canvas)).Set("m_pagesIndexText", Ui.Text("Pages", canvas))
            .Set("m_currentSelected", panel).Set("m_foldablePaperAnim", paper).Set("m_transitionCanvas", canvas).Set("m_levelSelectionType", Ui.Text("Mode", canvas))
            .Set("m_playBtn", Ui.Add<Button>("Play", canvas)).Set("m_playBtnText", Ui.Text("PlayText", canvas)).Set("m_allStarsText", Ui.Text("AllStars", canvas))
            .Set("m_keyboardCont", Ui.Go("KeyboardHints", canvas)).Set("m_nextPageBtn", Ui.Add<Button>("Next", canvas)).Set("m_prevPageBtn", Ui.Add<Button>("Prev", canvas))
            .Set("chaptersLockManager", chaptersLock).Set("musicEmitter", music).Set("p1Cont", Ui.Go("P1", canvas).transform).Set("p2Cont", Ui.Go("P2", canvas).transform)
            .Set("globalValue", LevelSelectionManager.LEVEL_SELECTION_GLOBAL_PARAM).Set("emitter", emitter)
            .Set("audioFadeOut", Ui.Add<AudioFadeOutController>("FadeOut", canvas)).Set("playerInput", input).Set("charUnlockManager", unlock);
        // after the manager: its Start pairs player 1's device, which the hint line's Start reads
        Ui.Add<ControllerInputLineMainMenu>("ControllerLine", canvas).Set("isOnLevelSelection", true)
            .Set("m_selectText", Ui.Text("Select", canvas)).Set("m_cancelText", Ui.Text("Cancel", canvas)).Set("m_upDownText", Ui.Text("UpDown", canvas))
            .Set("m_rightLeftText", Ui.Text("RightLeft", canvas)).Set("versionText", new TMPro.TextMeshProUGUI[0]).Set("upDown", Ui.Image("UpDownImg", canvas))
            .Set("rightLeft", Ui.Image("RightLeftImg", canvas)).Set("backImg", Ui.Image("BackImg", canvas)).Set("SelectImg", Ui.Image("SelectImg", canvas)).Set("inputMgr", input);
    }

    static StudioEventEmitter Emitter(string name, Transform parent, string path) {
        var e = Ui.Add<StudioEventEmitter>(name, parent);
        e.EventReference = new EventReference { Path = path };
        e.PlayEvent = EmitterGameEvent.ObjectStart;
        return e;
    }

    static LevelListItem ListItemPrefab() {
        var root = Engine.Prefab("LevelListItem");
        var rect = root.AddComponent<RectTransform>();
        root.AddComponent<Animator>();
        var item = root.AddComponent<LevelListItem>();
        item.m_rectTransform = rect;
        var t = root.transform;
        return item.Set("m_fill", Ui.Image("Fill", t)).Set("m_levelIndexText", Ui.Text("Level", t)).Set("m_stageIndex1", Ui.Text("Stage1", t))
            .Set("m_stageIndex2", Ui.Text("Stage2", t)).Set("m_stageIndex3", Ui.Text("Stage3", t)).Set("m_timerCont", Ui.Go("Timer", t))
            .Set("m_lockedCont", Ui.Go("Locked", t, false)).Set("m_notCompletedCont", Ui.Go("NotCompleted", t, false)).Set("m_completedCont", Ui.Go("Completed", t))
            .Set("m_chapterLockCont", Ui.Go("ChapterLock", t, false)).Set("m_coffeeDrinkIcon", Ui.Go("Coffee", t, false)).Set("m_lockedText", Ui.Text("LockedText", t))
            .Set("m_chapterLockText", Ui.Text("ChapterLockText", t)).Set("m_toUnlockText", Ui.Text("ToUnlock", t)).Set("m_unlockCountText", Ui.Text("UnlockCount", t))
            .Set("notCompletedText", Ui.Text("NotCompletedText", t)).Set("unlockChapterText", Ui.Text("UnlockChapter", t)).Set("m_timeText", Ui.Text("Time", t))
            .Set("m_timerIconIMG", Ui.Image("TimerIcon", t)).Set("m_stage1Stars", Ui.Many<Image>("S1Star", t, 3)).Set("m_stage2Stars", Ui.Many<Image>("S2Star", t, 3))
            .Set("m_stage3Stars", Ui.Many<Image>("S3Star", t, 3));
    }
}
