/*
 * Tests for the Credits scene: a builder registered under build index 73 creates the names
 * container, the thank-you screen, a music emitter and an input. The tests then load the scene and
 * run time forward. Credits.isWithThankYouScreen chooses between the plain scroll and the
 * end-of-game run. The tests check the scroll position at set times, the FMOD global and "Fade
 * Out" parameters, and the build index of the scene loaded when the credits end.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

public class CreditsTests : GameTest {
    /// <summary>
    /// These references are filled in by the scene builder in Load, so they exist only once Load
    /// has run.
    /// </summary>
    Credits credits;
    RectTransform cont;
    GameObject thankYou;

    // The "Credits" scene: the scrolling names, the thank-you screen, the music emitter and player 1's input.
    void Load() {
        LevelScene.RegisterPrefabs();
        SceneManager.Register(73, "Credits", () => {
            var canvas = MenuUI.Node("Canvas").transform;
            cont = MenuUI.Node("Names", canvas).GetComponent<RectTransform>();
            cont.gameObject.SetActive(false);
            thankYou = MenuUI.Node("ThankYou", canvas);
            thankYou.SetActive(false);
            var emitter = canvas.gameObject.AddComponent<StudioEventEmitter>();
            emitter.EventReference = new EventReference { Path = "event:/Music/Credits" };
            // The private fields are set through Set chains. A linear 0-to-1 curve is used for the
            // speed-up.
            credits = canvas.gameObject.AddComponent<Credits>().Set("emitter", emitter).Set("cont", cont).Set("thankYouScreen", thankYou)
                .Set("pInput", MenuUI.Input("Input", canvas)).Set("speedUpCurve", AnimationCurve.Linear(0, 0, 1, 1));
        });
        SceneManager.LoadScene("Credits");
        // Two frames let Credits run its start-up before the tests check it.
        Engine.Step(2);
    }

    /// <summary>
    /// Reads the "Fade Out" parameter that FMODTest recorded for the emitter's event instance.
    /// </summary>
    float Fade => FMODTest.Of(((StudioEventEmitter)Engine.Get(credits, "emitter")).EventInstance).Parameters["Fade Out"];

    [Fact]
    public void CreditsScrollAfterTheirDelayAndPauseLeavesForTheMainMenu() {
        Load();
        // Without the thank-you flag, the global parameter is 0. The other test sets the flag and
        // expects 1.
        Assert.Equal(0f, FMODTest.GlobalParameters["Credits from EOG"]);
        Engine.Run(0.6f);
        Assert.True(cont.gameObject.activeSelf);
        Engine.Run(3f);
        // By 3.6 seconds the names lie between -200 and -190. By 43.85 seconds they lie between
        // 2850 and 2900.
        Assert.InRange(cont.anchoredPosition.y, -200f, -190f);
        Engine.Run(40.25f);
        Assert.InRange(cont.anchoredPosition.y, 2850f, 2900f);

        InputTest.Tap(Keyboard.current, "escape");
        Engine.Step();
        // Escape sets the fade to 1 on the next frame. The scene with build index 1 loads 1.1
        // seconds later, with the dropdown menu closed.
        Assert.Equal(1f, Fade);
        Engine.Run(1.1f);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.False(DropdownMenu.isActive);
    }

    [Fact]
    public void AfterTheLastCinematicTheThankYouScreenCannotBeSkippedAndTheScrollRunsToLevelSelection() {
        // The statics are reset for each test, so the flag set here applies only to this test.
        Credits.isWithThankYouScreen = true;
        Load();
        Assert.Equal(1f, FMODTest.GlobalParameters["Credits from EOG"]);
        Engine.Run(1f);
        Assert.True(thankYou.activeSelf);
        Assert.False(cont.gameObject.activeSelf);
        // Escape is pressed while the thank-you screen shows. The screen still shows for some time
        // and only gives way to the names within 10 seconds.
        InputTest.Tap(Keyboard.current, "escape");
        Engine.Run(10f);
        Assert.False(thankYou.activeSelf);
        Assert.True(cont.gameObject.activeSelf);
        Engine.Run(83.8f);
        // Without any key press, the scroll stops at exactly 5950 and the fade is set.
        Assert.Equal(5950f, cont.anchoredPosition.y, 0);
        Assert.Equal(1f, Fade);
        Engine.Run(1.1f);
        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);   // back to level selection
        // After loading level selection, the flag is turned off again.
        Assert.False(Credits.isWithThankYouScreen);
    }
}
