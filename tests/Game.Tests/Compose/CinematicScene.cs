using System.Linq;
using FMODUnity;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// A cinematic scene: its director, one entry per language (EN, FR; FR's voice waits FrVoiceDelay s) with timeline
// "Cinematic<index>_<LANG>" and voice "event:/Voice/Cinematic<index>_<LANG>", music, the pause and hold-to-skip
// prompts, the transition control and the subtitles of that index (each line types in 0.5 s and stays 10 s).
// The timeline's signals (SetNextSubtitleLine) are the tests' to send.
public static class CinematicScene {
    public const float FrVoiceDelay = 0.5f;

    public static void Register(int index, int customLoadOutIndex = 0) {
        TransitionPrefab.Register();
        SceneManager.Register(index, "Cinematic" + index, () => Compose(index, customLoadOutIndex));
    }

    static void Compose(int index, int customLoadOutIndex) {
        var root = Ui.Go("Cinematic" + index).transform;
        var inputGo = Ui.Go("P1Input", root);
        var input = inputGo.AddComponent<InputManager>();
        input.inputScheme = inputGo.AddComponent<PlayerInput>();
        input.inputScheme.actions = PlayerActions.Create();

        var transition = Ui.Add<CinematicsTransitionControl>("Transition", root).Set("customLoadOutIndex", customLoadOutIndex);
        var skip = Ui.Add<CinematicsSkip>("Skip", root);
        CinematicsSkip.CinematicLocalization Lang(GameSettings.LANGUAGE_SHORTENED lang, float delay) {
            object l = new CinematicsSkip.CinematicLocalization();
            var timeline = ScriptableObject.CreateInstance<PlayableAsset>();
            timeline.name = "Cinematic" + index + "_" + lang;
            timeline.duration = 60;
            l.Set("lang", lang).Set("customDelay", delay).Set("playable", new[] { timeline })
                .Set("voice", new EventReference { Path = "event:/Voice/Cinematic" + index + "_" + lang });
            return (CinematicsSkip.CinematicLocalization)l;
        }
        skip.Set("pauseScreen", Ui.Add<Animator>("PauseScreen", root)).Set("controllerCont", Ui.Go("PadSkip", root, false).AddComponent<Animator>().gameObject)
            .Set("keyboardCont", Ui.Go("KeySkip", root, false).AddComponent<Animator>().gameObject).Set("playerInput", input).Set("customMusicVol", 0.5f)
            .Set("controllerBtnFill", Ui.Image("PadFill", root)).Set("keyboardBtnFill", Ui.Image("KeyFill", root)).Set("keybindController", Ui.Image("PadKey", root))
            .Set("transitionControl", transition).Set("playable", Ui.Add<PlayableDirector>("Director", root))
            .Set("music", new EventReference { Path = "event:/Music/Cinematic" + index }).Set("pausedText", Ui.Text("Paused", root))
            .Set("holdToSkipKeyboard", Ui.Text("SkipKeys", root)).Set("holdToSkipController", Ui.Text("SkipPad", root))
            .Set("localization", new[] { Lang(GameSettings.LANGUAGE_SHORTENED.EN, 0), Lang(GameSettings.LANGUAGE_SHORTENED.FR, FrVoiceDelay) });

        var timers = ScriptableObject.CreateInstance<SubtitleTimers>();
        timers.subtitleTimers = Enumerable.Repeat(new SubtitleTimers.Subtitle { fillTime = 0.5f, duration = 10 }, 3).ToArray();
        Ui.Add<SubtitlesManager>("Subtitles", root).Set("cinematicIndex", index).Set("subtitleTmp", Ui.Text("Subtitle", root))
            .Set("customTimers", timers).Set("cinematicsSkip", skip);
    }
}
