/*
 * Boots the game with the title scene registered and checks the intro, the timing of the
 * controller hint, the saved default settings, and that a key only moves on to the menu once the
 * prompt is up. Boot registers the scene, hooks the firing of the title's animation events into
 * every frame, boots the engine and waits up to 60 s of engine time for the intro music instance
 * to become valid. Dispose unhooks that static handler before the base cleanup, so it does not
 * carry over into the next test.
 */
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

public class TitleTests : GameTest {
    TitleScene.Objects Boot() {
        TitleScene.Register();
        Engine.AfterFrame += TitleScene.FireAnimationEvents;
        Engine.Boot(typeof(GameManager).Assembly);
        Assert.True(Engine.RunUntil(() => IntroScreen.introMusic.isValid(), 60f), "intro did not finish");
        return TitleScene.Current;
    }

    public override void Dispose() { Engine.AfterFrame -= TitleScene.FireAnimationEvents; base.Dispose(); }

    [Fact]
    public void IntroPlaysThenAnyKeyLoadsTheMenu() {
        var title = Boot();
        Assert.True(Time.time > 6f, "the controller hint shows for 6 s without a gamepad");
        Assert.Equal("PRESS ", title.pressText.text);
        Assert.Equal("TO CONTINUE", title.continueText.text);
        Assert.Equal(FMOD.Studio.PLAYBACK_STATE.PLAYING, FMODUnity.FMODTest.Of(IntroScreen.introMusic).State);
        // The settings file on disk is expected to hold -1 for the language and 0.7 for the music
        // volume after this boot.
        var settings = JsonUtility.FromJson<GameSettingData>(ReadData("SettingsData.json"));
        Assert.Equal(-1, settings.langaugageSelected);
        Assert.Equal(0.7f, settings.musicVol);

        Assert.True(Engine.RunUntil(() => title.anyKeyItem.GetBool("Pop"), 5f));
        InputTest.Tap(Keyboard.current, "space");
        // Build index 1 is the scene that follows the title, which is index 0.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1, 3f));
    }

    // Without a gamepad the first clip (3 s) starts after the 6 s hint and plays to its end before it fades.
    [Fact]
    public void AfterTheControllerHintTheFirstClipPlaysItsWholeLength() {
        TitleScene.Register();
        Engine.Boot(typeof(GameManager).Assembly);
        var fade = TitleScene.Current.introAnimators[0];
        // At 6.1 s the hint has just ended and the video player should be running. No fade is
        // expected by 9.6 s, and the fade is expected by 10.2 s.
        Engine.Run(6.1f);
        Assert.True(((UnityEngine.Video.VideoPlayer)Engine.Get(TitleScene.Current.intro, "vPlayer")).isPlaying);
        Engine.Run(3.5f);
        Assert.False(fade.GetBool("Fade"));
        Engine.Run(0.6f);
        Assert.True(fade.GetBool("Fade"));
    }

    [Fact]
    public void KeyBeforeThePromptDoesNotStartTheTransition() {
        var title = Boot();
        // The tap comes before the "Pop" prompt, so it must neither start a TransitionEffect nor
        // change the scene, still index 0 three seconds later.
        InputTest.Tap(Keyboard.current, "space");
        Engine.Run(1f);
        Assert.False(title.anyKeyItem.GetBool("Pop"));
        Assert.Null(Object.FindObjectOfType<TransitionEffect>());
        Engine.Run(2f);
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
    }
}
