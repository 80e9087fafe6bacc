/*
 * Drives cinematic scenes through loading, subtitles, pause and hold-to-skip. The saved language
 * picks the timeline asset, the voice event and the subtitle text. Pausing freezes the voice, the
 * music and the director and blanks the subtitle. A hold long enough loads the scene stored in
 * sceneToLoadAfterCinematicFinish and releases both FMOD instances. Open steps twice so the
 * scene's Awake and Start have run, and NextLine sends the subtitle signal by hand, as the
 * timeline does when it plays.
 */
using System.IO;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using Xunit;

// J10 cinematics and subtitles: CinematicsSkip, SubtitlesManager and CinematicsTransitionControl from the scene's
// Awake/Start/Update, the timeline's subtitle signals, and the player's PAUSE and hold-to-skip.
public class CinematicsTests : GameTest {
    static CinematicsSkip Open(int index) {
        SceneManager.LoadScene(index);
        Engine.Step(2);
        return Object.FindObjectOfType<CinematicsSkip>();
    }
    static string Subtitle() => ((TMP_Text)Engine.Get(Object.FindObjectOfType<SubtitlesManager>(), "subtitleTmp")).text;
    static void NextLine() => Object.FindObjectOfType<SubtitlesManager>().SetNextSubtitleLine();
    static void HoldSkip(float seconds) {
        InputTest.Press(Keyboard.current, "enter");
        Engine.Run(seconds);
        InputTest.Release(Keyboard.current, "enter");
        Engine.Step();
    }

    [Fact]
    public void CinematicPlaysInTheSavedLanguageWithSubtitlesPausesAndSkipsToTheLevel() {
        // The settings file must exist before the scene loads. With a music volume of 0.5, the
        // voice gets 0.5 × 2 = 1 and the music 0.5 × 0.5 = 0.25.
        File.WriteAllText(Path.Combine(DataPath, "SettingsData.json"), "{\"langaugageSelected\":2,\"musicVol\":0.5}"); // FR
        CinematicScene.Register(64);
        // This static field is read when the skip finishes, so it is set before the scene opens.
        CinematicsTransitionControl.sceneToLoadAfterCinematicFinish = 4; // as level selection leaves it
        var skip = Open(64);

        var director = (PlayableDirector)Engine.Get(skip, "playable");
        Assert.Equal("Cinematic64_FR", director.playableAsset.name);
        var voice = FMODTest.Of(CinematicsSkip.voiceInstance);
        var music = FMODTest.Of(CinematicsSkip.musicInstance);
        Assert.Equal("event:/Voice/Cinematic64_FR", voice.Path);
        Assert.Equal(1f, voice.Volume);  // music setting doubled
        Assert.Equal(0.25f, music.Volume); // music setting x customMusicVol
        Assert.Equal(0, voice.Starts);     // FR's voice waits for the timeline
        Assert.Equal("MAINTENIR POUR PASSER", ((TMP_Text)Engine.Get(skip, "holdToSkipKeyboard")).text);

        // The first subtitle signal also starts the French voice, within one second.
        NextLine();
        Engine.Run(1);
        Assert.Equal(1, voice.Starts);
        Assert.Equal("Bienvenue pour ta première journée à l'entrepôt.", Subtitle());

        NextLine();
        InputTest.Tap(Keyboard.current, "escape");
        Engine.Run(1);
        Assert.True(CinematicsSkip.isPaused);
        Assert.True(voice.Paused && music.Paused);
        Assert.Equal(PlayState.Paused, director.state);
        Assert.True(((Animator)Engine.Get(skip, "pauseScreen")).GetBool("IsPaused"));
        // The line signalled just before the pause is shown only after resuming.
        Assert.Equal("", Subtitle());
        InputTest.Tap(Keyboard.current, "escape");
        Engine.Run(1.5f);
        Assert.False(voice.Paused);
        Assert.Equal("Des caisses entrent, des caisses sortent. C'est le boulot.", Subtitle());

        // Two 0.6 s holds with a 0.5 s drain between them do not add up to a skip, while one 1.1 s
        // hold does, and 0.6 s more finishes the transition.
        HoldSkip(0.6f); // let go too early: the fill drains
        Engine.Run(0.5f);
        HoldSkip(0.6f);
        Assert.Equal(64, SceneManager.GetActiveScene().buildIndex);
        HoldSkip(1.1f);
        Engine.Run(0.6f);
        Assert.Equal(4, SceneManager.GetActiveScene().buildIndex);
        Assert.True(voice.Released && music.Released);
    }

    [Fact]
    public void CinematicSkippedWhilePausedDoesNotStartTheNextOnePaused() {
        CinematicScene.Register(64);
        CinematicScene.Register(65);
        CinematicsTransitionControl.sceneToLoadAfterCinematicFinish = 65;
        Open(64);
        InputTest.Tap(Keyboard.current, "escape");
        Engine.Step();
        HoldSkip(1.1f);
        Engine.Run(0.6f);

        Assert.Equal(65, SceneManager.GetActiveScene().buildIndex);
        // One more step lets the new scene start before its subtitle is sent.
        Engine.Step();
        NextLine();
        Engine.Run(1);
        Assert.Equal("The warehouse is running like clockwork.", Subtitle());
    }
}
