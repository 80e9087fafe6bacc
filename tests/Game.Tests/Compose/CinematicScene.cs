/*
 * Register adds the shared prefabs and records a composer for the scene index; Compose then runs
 * when that scene is built and puts every object under one UI root named Cinematic<index>.
 * CinematicsSkip acts as the hub: it receives the input, the transition control, the director, the
 * prompts and the per-language localizations. SubtitlesManager points back at that skip object.
 * The load-out index passed to Register reaches only the transition control and is 0 unless a
 * value is given.
 */
using System.Linq;
using FMODUnity;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using static LevelScene;

// A cinematic scene: its director, one entry per language (EN, FR; FR's voice waits FrVoiceDelay s) with timeline
// "Cinematic<index>_<LANG>" and voice "event:/Voice/Cinematic<index>_<LANG>", music, the pause and hold-to-skip
// prompts, the transition control and the subtitles of that index (each line types in 0.5 s and stays 10 s).
// The timeline's signals (SetNextSubtitleLine) are the tests' to send.
public static class CinematicScene {
    public const float FrVoiceDelay = 0.5f;

    public static void Register(int index, int customLoadOutIndex = 0) {
        RegisterPrefabs();
        SceneManager.Register(index, "Cinematic" + index, () => Compose(index, customLoadOutIndex));
    }

    static void Compose(int index, int customLoadOutIndex) {
        var root = Ui(null, "Cinematic" + index);
        // The same InputManager, carrying a PlayerInput with PlayerActions.Create's actions, is
        // handed to the skip as playerInput.
        var inputGo = Ui(root, "P1Input");
        var input = inputGo.AddComponent<InputManager>();
        input.inputScheme = inputGo.AddComponent<PlayerInput>();
        input.inputScheme.actions = PlayerActions.Create();

        var transition = Ui(root, "Transition").AddComponent<CinematicsTransitionControl>().Set("customLoadOutIndex", customLoadOutIndex);
        var skip = Ui(root, "Skip").AddComponent<CinematicsSkip>();
        // Builds one localization entry. For example, index 3 with FR gives the timeline name
        // Cinematic3_FR, the voice event:/Voice/Cinematic3_FR and a delay of FrVoiceDelay.
        CinematicsSkip.CinematicLocalization Lang(GameSettings.LANGUAGE_SHORTENED lang, float delay) {
            // The entry is held as object so that each reflective Set writes into the one instance
            // that is cast back and returned.
            object l = new CinematicsSkip.CinematicLocalization();
            var timeline = ScriptableObject.CreateInstance<PlayableAsset>();
            timeline.name = "Cinematic" + index + "_" + lang;
            timeline.duration = 60;
            l.Set("lang", lang).Set("customDelay", delay).Set("playable", new[] { timeline })
                .Set("voice", new EventReference { Path = "event:/Voice/Cinematic" + index + "_" + lang });
            return (CinematicsSkip.CinematicLocalization)l;
        }
        // Each skip prompt gets its own Animator and starts inactive.
        GameObject Prompt(string name) { var go = Ui(root, name); go.AddComponent<Animator>(); go.SetActive(false); return go; }
        skip.Set("pauseScreen", Ui(root, "PauseScreen").AddComponent<Animator>()).Set("controllerCont", Prompt("PadSkip")).Set("keyboardCont", Prompt("KeySkip")).Set("playerInput", input).Set("customMusicVol", 0.5f)
            .Set("controllerBtnFill", Img(root, "PadFill")).Set("keyboardBtnFill", Img(root, "KeyFill")).Set("keybindController", Img(root, "PadKey"))
            .Set("transitionControl", transition).Set("playable", Ui(root, "Director").AddComponent<PlayableDirector>())
            .Set("music", new EventReference { Path = "event:/Music/Cinematic" + index }).Set("pausedText", Text(root, "Paused"))
            .Set("holdToSkipKeyboard", Text(root, "SkipKeys")).Set("holdToSkipController", Text(root, "SkipPad"))
            .Set("localization", new[] { Lang(GameSettings.LANGUAGE_SHORTENED.EN, 0), Lang(GameSettings.LANGUAGE_SHORTENED.FR, FrVoiceDelay) });

        var timers = ScriptableObject.CreateInstance<SubtitleTimers>();
        timers.subtitleTimers = Enumerable.Repeat(new SubtitleTimers.Subtitle { fillTime = 0.5f, duration = 10 }, 3).ToArray();
        // Along with the cinematic index, the subtitles manager receives these custom timers and
        // the skip object built above.
        Ui(root, "Subtitles").AddComponent<SubtitlesManager>().Set("cinematicIndex", index).Set("subtitleTmp", Text(root, "Subtitle"))
            .Set("customTimers", timers).Set("cinematicsSkip", skip);
    }
}
