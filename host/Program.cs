/*
 * Runs the title scene headlessly through Engine and reports each stage on the console. Once the
 * data folder, the scene and the transition prefab are set up, Boot starts the game's assembly and
 * one Step runs the first frame. After that, each stage is awaited with RunUntil under a limit of
 * 60, 10 and 5. A stage that runs out of time prints FAILED and makes Main return 1, and reaching
 * scene 1 returns 0.
 */
using System;
using System.IO;
using FMODUnity;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

// The start: plays the engine's part for the title scene. Boots the game (the [RuntimeInitializeOnLoadMethod]
// methods, scene 0), steps frames until the prompt is up, presses a key and runs until scene 1 is active.
public static class Program {
    public static int Main() {
        Engine.Echo = true;
        Console.WriteLine("persistentDataPath: " + Application.persistentDataPath);
        // CreateDirectory leaves an existing folder and its files alone, so an earlier save stays
        // in place.
        Directory.CreateDirectory(Application.persistentDataPath);
        TitleScene.Register();
        // Hooked before Boot so that the intro animators' Fade flags already become SetOtherIntro
        // calls in the first frames the engine steps.
        Engine.AfterFrame += TitleScene.FireAnimationEvents;
        Engine.Boot(typeof(GameManager).Assembly);
        Console.WriteLine($"Unity Services: {Unity.Services.Core.UnityServices.State}");
        Engine.Step();
        Console.WriteLine($"Scene {SceneManager.GetActiveScene().buildIndex} ({SceneManager.GetActiveScene().name}) active; no gamepad: controller hint shown = {TitleScene.Current.controllerHint.gameObject.activeSelf}");

        // The intro counts as finished once IntroScreen.introMusic holds a valid FMOD instance.
        if (!Engine.RunUntil(() => IntroScreen.introMusic.isValid(), 60f)) return Fail("the intro did not finish");
        Console.WriteLine($"Intro finished at {Time.time:0.00} s: save, settings and phrases loaded");
        foreach (var f in Directory.GetFiles(Application.persistentDataPath)) Console.WriteLine("  file: " + f);
        Console.WriteLine($"Texts: \"{TitleScene.Current.pressText.text}\" / \"{TitleScene.Current.continueText.text}\"");
        Console.WriteLine($"Music event: {FMODTest.Of(IntroScreen.introMusic).Path} ({FMODTest.Of(IntroScreen.introMusic).State})");

        if (!Engine.RunUntil(() => TitleScene.Current.anyKeyItem.GetBool("Pop"), 10f)) return Fail("the prompt did not pop in");
        Console.WriteLine($"Prompt popped in at {Time.time:0.00} s; pressing space");
        InputTest.Tap(Keyboard.current, "space");
        if (!Engine.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1, 5f)) return Fail("scene 1 was not loaded");
        Console.WriteLine($"Transition done at {Time.time:0.00} s; active scene: {SceneManager.GetActiveScene().buildIndex}");
        return 0;
    }

    static int Fail(string why) { Console.WriteLine("FAILED: " + why); return 1; }
}
