/*
 * Covers scene loading and the screen wipe. LoadingScreen.SceneLoad releases the FMOD instances a
 * level kept in static lists, clears the coffee flag, shows the Loading scene and loads the target
 * after a delay. TransitionEffect.Init animates a wipe's material radius and calls an optional
 * callback once it ends.
 */
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LoadingTests : GameTest {
    [Fact]
    public void SceneLoadReleasesTheLevelSoundsShowsLoadingAndLoadsTheTargetAfterItsDelay() {
        GameSettingData.Init();
        GameSettings.Init();
        SceneManager.Register(3, "Loading", LevelScene.Loading);
        SceneManager.Register(7, "Level", null);
        var ambience = RuntimeManager.CreateInstance("event:/Ambience");
        ambience.start();
        var spring = RuntimeManager.CreateInstance("event:/Spring");
        GameManager.soundEventInstances = new List<EventInstance> { ambience };
        ConveyorSpring.springTensionInstance = new List<EventInstance> { spring };
        GameManager.CoffeeDrank = true;

        // Releasing the sounds and clearing the static lists and the coffee flag all happen inside
        // the call, before any frame runs.
        LoadingScreen.SceneLoad(7);
        Assert.True(FMODTest.Of(ambience).Destroyed);
        Assert.True(FMODTest.Of(spring).Destroyed);
        Assert.Empty(GameManager.soundEventInstances);
        Assert.Empty(ConveyorSpring.springTensionInstance);
        Assert.False(GameManager.CoffeeDrank);

        Engine.Step();
        Assert.Equal("Loading", SceneManager.GetActiveScene().name);
        var loading = Object.FindObjectOfType<LoadingScreen>();
        Assert.Equal("LOADING", ((TextMeshProUGUI)Engine.Get(loading, "loadingText")).text);
        // Still loading at 1.5 s and on the target by 2.1 s, so the target scene loads somewhere
        // in between, while the dots animate.
        Engine.Run(1.5f);
        Assert.Equal("Loading", SceneManager.GetActiveScene().name);
        Assert.Equal("...", ((TextMeshProUGUI)Engine.Get(loading, "dots")).text);
        Engine.Run(0.6f);
        Assert.Equal(7, SceneManager.GetActiveScene().buildIndex);

        // From the menus no level has run, so there are no sound instances to release.
        GameManager.soundEventInstances = null;
        // A null sound list must not stop the load.
        LoadingScreen.SceneLoad(2);
        Engine.Run(2.1f);
        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void TransitionWipesInAndOutAndCallsBackOnce() {
        LevelScene.RegisterPrefabs();
        var canvas = MenuUI.Node("Canvas").transform;
        int calls = 0;
        // A TRANS_OUT wipe over 0.5 s shrinks the radius from 1.2 to 0. At 0.25 s it sits between
        // 0.5 and 0.7, where a linear shrink would give 0.6.
        TransitionEffect.Init(TransitionEffect.TRANSITION_TYPE.TRANS_OUT, canvas, 0.5f, () => calls++);
        var wipe = canvas.GetChild(canvas.childCount - 1);
        var material = wipe.GetComponent<Image>().material;
        Assert.Equal(1.2f, material.GetFloat("_Radius"));
        Engine.Run(0.25f);
        Assert.InRange(material.GetFloat("_Radius"), 0.5f, 0.7f);
        Assert.Equal(0, calls);
        Engine.Run(1f);
        // The callback runs once at the end, and the wipe object stays while its TransitionEffect
        // component is removed.
        Assert.Equal(1, calls);
        Assert.Equal(0f, material.GetFloat("_Radius"));
        Assert.Null(wipe.GetComponent<TransitionEffect>());

        // The second wipe adds another child. The radius returns to 1.2 on the material taken from
        // the first wipe, so the two wipes share it.
        TransitionEffect.Init(TransitionEffect.TRANSITION_TYPE.TRANS_IN, canvas, 0.5f);   // no callback
        Engine.Run(1f);
        Assert.Equal(1.2f, material.GetFloat("_Radius"), 3);
        Assert.Equal(2, canvas.childCount);
    }
}
