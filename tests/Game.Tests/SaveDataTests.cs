/*
 * Checks that a first Init creates three slots in memory without writing SaveData.json, and that
 * Save followed by a fresh Init restores the slot data.
 */
using System.IO;
using Xunit;

public class SaveDataTests : GameTest {
    [Fact]
    public void FirstRunBuildsThreeSlotsThatSaveAndLoadBack() {
        GameSaveData.Init();
        Assert.Equal(3, GameSaveData.instance.savedSlots.Length);
        Assert.False(File.Exists(Path.Combine(DataPath, "SaveData.json")));

        GameSaveData.instance.savedSlots[1].isOcuppied = true;
        GameSaveData.instance.savedSlots[1].p1SelectedSkinID = 4;
        GameSaveData.instance.currentSaveSlotSelected = 1;
        GameSaveData.Save();
        Assert.Contains("\"currentSaveSlotSelected\": 1", ReadData("SaveData.json"));

        // Clearing the instance makes Init read the file. Slot 1, the only occupied slot and the
        // current one, comes back with skin 4 and CHAPTER_COUNT single-player chapter entries.
        GameSaveData.instance = null;
        GameSaveData.Init();
        Assert.Equal(1, GameSaveData.instance.ReturnOcuppiedSlotsCount());
        Assert.Equal(4, GameSaveData.ReturnCurrentSaveSlot().p1SelectedSkinID);
        Assert.Equal(GameSaveData.CHAPTER_COUNT, GameSaveData.ReturnCurrentSaveSlot().levelChaptersSP.Length);
    }
}
