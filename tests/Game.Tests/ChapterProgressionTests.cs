/*
 * Checks chapter completion as the level selection scene sees it: save data is first marked
 * complete through Progress, then each LevelSelectionScene.Open is one visit. The first visit
 * after a chapter's last level goes to the chapter's cinematic, and only a later visit grants the
 * skins and the achievement. The reward then shows on the character unlock screen, driven by key
 * input and by animation events sent by hand. Private fields are read by name through Engine.Get,
 * and chapter flags are read back from the saved file.
 */
using System.Linq;
using FMODUnity;
using Steamworks;
using Unity.Services.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using static LevelObject.LEVEL_TYPE;

// J8 chapter progression: ChaptersLock.CheckForChapterUnlock from LevelSelectionManager.Init on each visit of scene 2.
public class ChapterProgressionTests : GameTest {
    /// <summary>
    /// xUnit builds a new instance for each test, so the scene is booted and registered again
    /// before every test.
    /// </summary>
    public ChapterProgressionTests() => LevelSelectionScene.BootAndRegister();

    /// <summary>
    /// Clearing the cached instance first makes these checks fail if a flag was only set in memory
    /// and never written; i indexes levelChaptersSP, so 0 is the first chapter.
    /// </summary>
    static GameSaveData.LevelChapter SavedChapter(int i) {
        GameSaveData.instance = null; // read back from SaveData.json
        return GameSaveData.ReturnCurrentSaveSlot().levelChaptersSP[i];
    }

    [Fact]
    public void FinishedChapterPlaysItsCinematicOnceThenUnlocksItsSkinsAndAchievement() {
        // Singleplayer levels 1 to 5 make up chapter 0 here, which the second test breaks by
        // finishing level 5 in coop only.
        Progress.CompleteRange(SINGLEPLAYER, 1, 5);
        LevelSelectionScene.Open();
        // First visit: the scene is left for build index 65 (the chapter's cinematic), and the
        // chapter is marked complete and watched but not yet rewarded.
        Assert.Equal(65, SceneManager.GetActiveScene().buildIndex);
        Assert.Contains(ServicesTest.Events, e => e.Name == "WarehouseCompleted" && (bool)e.Parameters["IS_COOP"] == false);
        var chapter = SavedChapter(0);
        Assert.True(chapter.isChapterCompleted && chapter.cinematicWatched && !chapter.skinsUnlocked);
        Assert.False(SteamTest.Achievements.ContainsKey("ORDER_IN_WAREHOUSE"));

        // On this visit cinematicWatched is already set, so the scene stays and the reward is
        // handed out.
        var m = LevelSelectionScene.Open(); // next visit
        Assert.Equal(LevelSelectionScene.Index, SceneManager.GetActiveScene().buildIndex);
        Assert.True(SteamTest.Achievements["ORDER_IN_WAREHOUSE"]);
        Assert.True(SavedChapter(0).skinsUnlocked);
        // Skin 2 is the reward, and the preview spawned into the unlock screen is its
        // SkinSelection2 prefab.
        Assert.Contains(2, GameSaveData.ReturnCurrentSaveSlot().skinsUnlocked);
        var unlock = (CharacterUnlockManager)Engine.Get(m, "charUnlockManager");
        var music = FMODTest.Of(((StudioEventEmitter)Engine.Get(m, "musicEmitter")).EventInstance);
        Assert.True(unlock.gameObject.activeSelf);
        Assert.True(music.Paused);
        Assert.Equal("SkinSelection2(Clone)", ((Transform)Engine.Get(unlock, "playerSpawnCont")).GetChild(0).name);
        // The unlock sound only reaches PLAYING one step after the screen opens.
        Engine.Step();
        Assert.Contains(FMODTest.Instances, e => e.Path == "event:/Menus/Character Unlock" && e.State == FMOD.Studio.PLAYBACK_STATE.PLAYING);

        InputTest.Press(Keyboard.current, "enter"); // hold to open
        // Enter is held for 2.1 s, which is long enough to open the box.
        Engine.Run(2.1f);
        InputTest.Release(Keyboard.current, "enter");
        Assert.True(((Animator)Engine.Get(unlock, "boxAnimator")).GetBool("Open"));
        // Animation events do not fire here, so the end of the box animation is sent by hand; only
        // after it does a tap pop the screen off.
        Engine.Send(unlock.gameObject, "SetBoxOpened"); // the box's animation events
        InputTest.Tap(Keyboard.current, "enter");
        Engine.Step(2);
        Assert.True(((Animator)Engine.Get(unlock, "animator")).GetBool("PopOff"));
        // SetInactive ends the pop-off; it hides the screen and unpauses the menu music paused at
        // opening.
        Engine.Send(unlock.gameObject, "SetInactive");
        Assert.False(unlock.gameObject.activeSelf);
        Assert.False(music.Paused);
        Assert.False(DropdownMenu.isActive);

        // a later unlock opens the same screen again: its music plays and holding opens the box
        var box = (Animator)Engine.Get(unlock, "boxAnimator");
        // Clears Open from the first opening, so the check at the end only passes if the second
        // hold sets it again.
        box.ResetTrigger("Open");
        // Calling UnlockSkins directly, even for a skin already owned, reopens the same screen.
        unlock.UnlockSkins(new[] { Skin.GetSkinByIndex(2) });
        Engine.Step();
        Assert.Contains(FMODTest.Instances, e => e.Path == "event:/Menus/Character Unlock" && e.State == FMOD.Studio.PLAYBACK_STATE.PLAYING);
        InputTest.Press(Keyboard.current, "enter");
        Engine.Run(2.1f);
        InputTest.Release(Keyboard.current, "enter");
        Assert.True(box.GetBool("Open"));
    }

    [Fact]
    public void ChapterMissingALevelOfItsModeIsNeitherMarkedNorRewarded() {
        Progress.CompleteRange(SINGLEPLAYER, 1, 4);
        // Level 5 is finished only in coop, so the singleplayer chapter lacks one level.
        Progress.Complete(COOP, 5);
        var m = LevelSelectionScene.Open();
        Assert.Equal(LevelSelectionScene.Index, SceneManager.GetActiveScene().buildIndex);
        Assert.False(GameSaveData.ReturnCurrentSaveSlot().levelChaptersSP[0].isChapterCompleted);
        Assert.False(GameSaveData.ReturnCurrentSaveSlot().levelChaptersSP[0].cinematicWatched);
        // No chapter event of either mode is sent.
        Assert.Empty(ServicesTest.Events.Where(e => e.Name.EndsWith("Completed")));
        Assert.False(((CharacterUnlockManager)Engine.Get(m, "charUnlockManager")).gameObject.activeSelf);
        Assert.True(Items(m)[5].isLocked);
    }

    /// <summary>
    /// m_levelsList is private, so it is read through Engine.Get.
    /// </summary>
    static LevelListItem[] Items(LevelSelectionManager m) => (LevelListItem[])Engine.Get(m, "m_levelsList");
}
