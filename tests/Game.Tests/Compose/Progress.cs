/*
 * Builds a LevelData record for a finished level and appends it to the current save slot's level
 * list.
 */
using System.Linq;

// Save-slot progress as finished levels leave it (LevelObject.SetLevelDataForLevel): one entry per level played.
public static class Progress {
    public static LevelsDataManager.LevelData Complete(LevelObject.LEVEL_TYPE type, int levelIndex, int stars = 3, int stageTime = 30, bool coffee = false) {
        // COOP searches the co-op list and any other type searches the single-player list; First
        // throws if no level there has this index.
        var level = (type == LevelObject.LEVEL_TYPE.COOP ? LevelsDataManager.m_coopLevels : LevelsDataManager.m_spLevels).First(l => l.LevelIndex() == levelIndex);
        var data = new LevelsDataManager.LevelData {
            index = levelIndex, buildIndex = level.BuildIndex(), levelType = type, coffeeDrank = coffee,
            stage1Stars = stars, stage2Stars = stars, stage3Stars = stars, stageBoxesShipped = new int[3],
            stage1Timer = stageTime, stage2Timer = stageTime, stage3Timer = stageTime,
        };
        // Appends without a duplicate check, so completing the same level twice leaves two
        // entries.
        GameSaveData.ReturnCurrentSlotLevelData().m_allLevels.Add(data);
        return data;
    }

    public static void CompleteRange(LevelObject.LEVEL_TYPE type, int first, int last) {
        // Inclusive at both ends with default stars and times; first greater than last adds
        // nothing.
        for (int i = first; i <= last; i++) Complete(type, i);
    }
}
