/*
 * Creates the title scene's objects in code when SceneManager builds index 0, and keeps them in
 * Current for Program to read. Build makes the canvas, two intro images with animators and clips,
 * the controller hint, the texts, the camera, the music emitter and the logo. It then wires them
 * into IntroScreen and UTIntro through Set, by field name. The transition prefab is registered
 * once, in Register, rather than on each scene build. FireAnimationEvents, hooked to
 * Engine.AfterFrame by Program, stands in for the intro animations' events by reading each intro
 * animator's Fade trigger.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

// Scene 0 as the title scene holds it, and the animator's part in it: the objects UTIntro and IntroScreen
// reference, and the LoadableObjects/Transition prefab that IntroScreen's transition instantiates.
public static class TitleScene {
    public class Objects {
        public UTIntro intro;
        public IntroScreen screen;
        public Animator[] introAnimators;
        public Animator controllerHint, anyKeyItem, mainSceneAnim;
        public TextMeshProUGUI pressText, continueText;
        public FMODUnity.StudioEventEmitter music;
    }

    public static Objects Current { get; private set; }

    public static void Register() {
        // SceneManager gets a builder for index 0, and Current points at whatever Build made for
        // the latest build of the scene.
        SceneManager.Register(0, "Title", () => Current = Build());
        RegisterTransitionPrefab();
    }

    // A new object under parent (none: a root), at the parent's origin.
    public static GameObject Child(Transform parent, string name) {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    public static void RegisterTransitionPrefab() {
        var prefab = Engine.Prefab("Transition");
        prefab.AddComponent<RectTransform>();
        prefab.AddComponent<Image>();
        var effect = prefab.AddComponent<TransitionEffect>();
        effect.Set("m_rect", prefab.GetComponent<RectTransform>());
        effect.Set("outSound", FMODUnity.RuntimeManager.PathToEventReference("event:/UI/Transition Out"));
        effect.Set("inSound", FMODUnity.RuntimeManager.PathToEventReference("event:/UI/Transition In"));
        Engine.RegisterPrefab("LoadableObjects/Transition", prefab);
    }

    static Objects Build() {
        var o = new Objects();
        var canvas = Child(null, "Canvas");
        canvas.AddComponent<RectTransform>();

        var video = Child(null, "VideoPlayer").AddComponent<VideoPlayer>();
        var clips = new VideoClip[2];
        var images = new RawImage[2];
        o.introAnimators = new Animator[2];
        for (int i = 0; i < 2; i++) {
            // Clip lengths come out as 3 for Intro0 and 2 for Intro1.
            clips[i] = new VideoClip { name = "Intro" + i, length = 3 - i };
            var image = Child(canvas.transform, "Intro" + i);
            images[i] = image.AddComponent<RawImage>();
            // Only Intro0's image starts enabled, so the first clip is the one shown at the start.
            images[i].enabled = i == 0;
            o.introAnimators[i] = image.AddComponent<Animator>();
        }
        var hint = Child(canvas.transform, "ControllerHint");
        // The hint starts inactive; Program reads activeSelf after the first frame to see whether
        // the game turned it on.
        hint.SetActive(false);
        o.controllerHint = hint.AddComponent<Animator>();

        var screenGo = Child(null, "IntroScreen");
        o.screen = screenGo.AddComponent<IntroScreen>();
        o.pressText = Child(canvas.transform, "PressText").AddComponent<TextMeshProUGUI>();
        o.continueText = Child(canvas.transform, "ContinueText").AddComponent<TextMeshProUGUI>();
        o.anyKeyItem = Child(canvas.transform, "AnyKey").AddComponent<Animator>();
        o.mainSceneAnim = screenGo.AddComponent<Animator>();
        var camera = Child(screenGo.transform, "Camera").AddComponent<Camera>();
        camera.enabled = false;
        o.music = Child(null, "MenuMusic").AddComponent<FMODUnity.StudioEventEmitter>();
        var logo = Child(canvas.transform, "Logo");
        var logoLocalization = logo.AddComponent<LogoLocalization>();
        logoLocalization.Set("logoRendender", logo.AddComponent<Image>());
        logoLocalization.Set("standardLogo", new Sprite { name = "Logo" });
        logoLocalization.enabled = false;

        // Set hands back the component, so one chain fills every IntroScreen reference, each by
        // its field name.
        o.screen.Set("pressText", o.pressText).Set("continueText", o.continueText)
            .Set("backgroundImage", Child(canvas.transform, "Background").transform).Set("canvas", canvas.transform)
            .Set("anyKeyItem", o.anyKeyItem).Set("m_camera", camera).Set("mainSceneAnim", o.mainSceneAnim)
            .Set("emitter", o.music).Set("logoLocalization", logoLocalization);

        o.intro = Child(null, "UTIntro").AddComponent<UTIntro>();
        // UTIntro gets the same arrays built above, so its clip i, image i and animator i belong
        // to the same intro.
        o.intro.Set("vPlayer", video).Set("intro", images).Set("clips", clips).Set("rawAnimator", o.introAnimators)
            .Set("introScreen", o.screen).Set("controllerAdviseScreen", o.controllerHint);
        return o;
    }

    /// <summary>The animator's part: each intro clip's fade ends in its "Fade" animation event, which calls UTIntro.SetOtherIntro.</summary>
    public static void FireAnimationEvents() {
        // Nothing to fire before scene 0 has been built or once its UTIntro object is gone.
        if (Current == null || Current.intro == null) return;
        foreach (var animator in Current.introAnimators)
            if (animator != null && animator.GetBool("Fade")) {
                // The trigger is cleared before the call, so one fade causes one SetOtherIntro
                // call rather than one on every later frame while the flag stays set.
                animator.ResetTrigger("Fade");
                Current.intro.SetOtherIntro();
            }
    }
}
