using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;
using System.Security.Cryptography;
using UnityEngine.UI;

// Class used to write and read game progress data onto a json file, this file is tied to the save file currently in use
[System.Serializable]
public class GameSaveData
{
    /// <summary>
    /// SetNewSaveSlotData builds this many chapters in each of the SP and COOP arrays.
    /// </summary>
    public const int CHAPTER_COUNT = 6;
    public const int LEVELS_PER_CHAPTER = 5;
    // name of the json file
    private static readonly string fileName = "SaveData.json";

    /// <summary>
    /// Fixed slot count; FirstTimeLoad fills every slot with fresh data.
    /// </summary>
    private const int SAVE_SLOT_COUNT = 3;

    [System.Serializable]
    public class SaveSlot
    {
        public bool isOcuppied;
        public int p1SelectedSkinID;
        public int p2SelectedSkinID;

        public List<int> skinsUnlocked;
        public LevelChapter[] levelChaptersSP;
        /// <summary>
        /// SINGLEPLAYER maps to the SP array; any other type maps to the COOP one.
        /// </summary>
        public LevelChapter[] levelChaptersCOOP;

        public LevelsDataManager levelsData;

        public LevelChapter[] GetChapterByType(LevelObject.LEVEL_TYPE _type)
        {
            return (_type == LevelObject.LEVEL_TYPE.SINGLEPLAYER ? levelChaptersSP : levelChaptersCOOP);
        }
    }

    [System.Serializable]
    public class LevelChapter
    {
        [HideInInspector] public bool isChapterCompleted;
        [HideInInspector] public bool cinematicWatched;
        [HideInInspector] public bool skinsUnlocked;
    }

    // singleton of the class, allows me to use GameSaveData.instance from anywhere in the code
    public static GameSaveData instance;

    public SaveSlot[] savedSlots;

    public int currentSaveSlotSelected;

    // Create the json file first time the game is loaded (pass by the main menu)
    public static void Init()
    {
        string _path = Path.Combine(Application.persistentDataPath, fileName);

        if (File.Exists(_path))
        {
            // A file with fewer slots, or a currentSaveSlotSelected out of range, makes the index
            // below throw.
            instance = JsonUtility.FromJson<GameSaveData>(File.ReadAllText(_path));
        } else
        {
            FirstTimeLoad();
        }

        // Only the selected slot's level data is initialised on load.
        instance.savedSlots[instance.currentSaveSlotSelected].levelsData.Init();
    }

    // Access the current save slot data
    public static SaveSlot ReturnCurrentSaveSlot()
    {
        // Lazily loads, so callers never see a null instance.
        if (instance == null)
            Init();

        return instance.savedSlots[instance.currentSaveSlotSelected];
    }

    public static LevelsDataManager ReturnCurrentSlotLevelData()
    {
        if (instance == null)
            Init();

        return instance.savedSlots[instance.currentSaveSlotSelected].levelsData;
    }

    public int ReturnOcuppiedSlotsCount()
    {
        int occupiedCount = 0;

        for (int i = 0; i < savedSlots.Length; ++i)
        {
            if (savedSlots[i].isOcuppied)
                occupiedCount++;
        }

        return occupiedCount;
    }

    public static void Save()
    {
        string _path = Path.Combine(Application.persistentDataPath, fileName);
        if (!File.Exists(_path))
        {
            // WriteAllText creates the file anyway; the whole file is overwritten each save.
            File.Create(_path).Close();
        }

        File.WriteAllText(_path, JsonUtility.ToJson(instance, true));
    }

    public static SaveSlot SetNewSaveSlotData()
    {
        SaveSlot slot = new SaveSlot();

        slot.levelsData = new LevelsDataManager();
        slot.levelsData.Init();

        slot.p1SelectedSkinID = 0;
        // Players start on different skins, 0 and 1.
        slot.p2SelectedSkinID = 1;

        slot.levelChaptersCOOP = new LevelChapter[CHAPTER_COUNT];
        slot.levelChaptersSP = new LevelChapter[CHAPTER_COUNT];

        for (int i = 0; i < CHAPTER_COUNT; i++)
        {
            slot.levelChaptersCOOP[i] = new LevelChapter();
            slot.levelChaptersSP[i] = new LevelChapter();

            slot.levelChaptersCOOP[i].isChapterCompleted = false;
            slot.levelChaptersCOOP[i].cinematicWatched = false;
            slot.levelChaptersCOOP[i].skinsUnlocked = false;

            slot.levelChaptersSP[i].isChapterCompleted = false;
            slot.levelChaptersSP[i].cinematicWatched = false;
            slot.levelChaptersSP[i].skinsUnlocked = false;

            // Reassigned each loop pass; only the final empty list is kept.
            slot.skinsUnlocked = new List<int>();

            if (i == (CHAPTER_COUNT - 1))
            {
                // The last chapter starts with its cinematic marked as watched.
                slot.levelChaptersSP[i].cinematicWatched = true;
                slot.levelChaptersCOOP[i].cinematicWatched = true;
            }
        }

        return slot;
    }

    //Called when we dont find the file on the drive
    public static void FirstTimeLoad()
    {
        // Nothing is written here; the file only exists after Save runs.
        GameSettings.isFirstTimeLoad = true;

        instance = new GameSaveData();
        instance.savedSlots = new SaveSlot[SAVE_SLOT_COUNT];

        instance.currentSaveSlotSelected = 0;
        for (int i = 0; i < SAVE_SLOT_COUNT; i++)
        {
            instance.savedSlots[i] = SetNewSaveSlotData();
        }
    }
}
