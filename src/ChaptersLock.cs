/*
 * Works out chapter progress for the current save slot and campaign. A chapter counts as done when
 * the slot holds level data for all five of its levels. CheckForChapterUnlock refreshes chapter
 * names and picks co-op or single-player by whether a second player has joined. CheckCampaign then
 * walks the chapters in order and gives at most one reward per call, either loading the chapter's
 * cinematic scene or opening the skin unlock screen. It saves the flag first, so the same reward
 * is not given twice. IsLevelLockedByChapter is a static check that also builds the localized lock
 * message.
 */
using UnityEngine;
using UnityEngine.SceneManagement;



public class ChaptersLock : MonoBehaviour
{
    [SerializeField]
    ChapterObject chapterData;
    [SerializeField]
    private CharacterUnlockManager m_UnlockManager;

    [SerializeField]
    private FMODUnity.StudioEventEmitter musicEmitter;

    #region private funcitons
    /// <summary>
    /// Searches by LevelData.index, not by array position. It returns null when no entry matches,
    /// and CheckCampaign treats that as an unfinished level.
    /// </summary>
    private LevelsDataManager.LevelData GetLevelDataByIndex(int _index, LevelsDataManager.LevelData[] _levels)
    {
        for (int i = 0; i < _levels.Length; i++)
        {
            if(_index == _levels[i].index)
            {
                return _levels[i];
            }
        }
        return null;
    }
    public static bool IsLevelLockedByChapter(LevelObject _obj, out string _chapterName, bool _addChapterColor = true)
    {
        // Each chapter has five levels: levels 1–5 give 0, levels 6–10 give 1, and level 12 gives
        // floor(11/5 = 2.2) = 2. The result is clamped to 0–5, so level 40 gives 5. Chapter 0
        // levels are never locked.
        int _chapterIndex = Mathf.Clamp(Mathf.FloorToInt((_obj.LevelIndex() -1) / 5f), 0, 5);
        if(_chapterIndex == 0 && _obj.LevelIndex() != 6)
        {
            _chapterName = "";
            return false;
        }
        _chapterName = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)[6] + " ";//"Reach ";
        _chapterName += GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)[13] + " ";// "chapter ";
        if(_addChapterColor)
            _chapterName += "<color=#60B2FF>" +GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CHAPTERS)[_chapterIndex -1] + "</color> ";
        else
            _chapterName += GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CHAPTERS)[_chapterIndex -1] + " ";
        _chapterName += GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.LEVEL_SELECTION)[14] + " ";//"to unlock!";
        // The level stays locked while the previous chapter (index _chapterIndex - 1) is not
        // completed. For example, level 12 waits on chapter index 1.
        return !GameSaveData.ReturnCurrentSaveSlot().GetChapterByType(_obj.GetLevelType())[_chapterIndex -1].isChapterCompleted;
    }
    #endregion
    public void CheckForChapterUnlock()
    {
        // Names are refreshed at each check, so GetName returns the current CHAPTERS text.
        chapterData.SetChapterNames();
        if (GameSettings.isP2Joined)
        {
            CheckCampaign(LevelObject.LEVEL_TYPE.COOP);
        }
        else
        {
            CheckCampaign(LevelObject.LEVEL_TYPE.SINGLEPLAYER);
        }
    }

    private void CheckCampaign(LevelObject.LEVEL_TYPE _campaignType)
    {
         LevelsDataManager.LevelData[] _faclityLevelData = GameSaveData.ReturnCurrentSlotLevelData().GetLevelDataByLevelType(_campaignType);

         //if the player have completed campaign and unlock some skin
         //that reward will only be updated once, therefore saving it
         GameSaveData.SaveSlot _currenSaveSlot = GameSaveData.ReturnCurrentSaveSlot();

        // There are six chapters of five levels each. Chapter i covers level indexes i*5+1 to
        // i*5+5; for i = 1 that is 6 to 10. One missing level ends the whole check, so later
        // chapters are not examined.
        for (int i = 0; i < 6; i++)
        {
            for(int j = 0; j < 5; j++)
            {
                int _index = i * 5 + (j + 1);
                LevelsDataManager.LevelData _timeFactLevel = GetLevelDataByIndex(_index, _faclityLevelData);
                if(_timeFactLevel == null)
                {
                    return;
                }
            }
                
            // Chapters already completed pass through here on every call, so a cinematic or skin
            // reward still owed is picked up in order.
            if(_currenSaveSlot.GetChapterByType(_campaignType)[i].isChapterCompleted)
            {
                
                AchievementManager.Instance?.TryUnlockChapterAchievements(i);
                if (!_currenSaveSlot.GetChapterByType(_campaignType)[i].cinematicWatched)
                {
                    _currenSaveSlot.GetChapterByType(_campaignType)[i].cinematicWatched = true;
                    // The watched flag is saved before LoadScene so it persists. The return leaves
                    // the skins for a later call.
                    GameSaveData.Save();
                    UnityEngine.SceneManagement.SceneManager.LoadScene(chapterData.GetChapterByIndex(i).GetCinematicIndex());
                    
                    musicEmitter.Stop();
                    return;
                }
                else if(TryUnlockSkins(_currenSaveSlot, _campaignType, i))
                {
                    return;
                }                
            }
            else
            {
                // On the first time all five levels are found, the chapter is marked completed and
                // reported once through CustomEventSample. The same cinematic-then-skins order
                // then applies.
                _currenSaveSlot.GetChapterByType(_campaignType)[i].isChapterCompleted = true;
                CustomEventSample.SendChapterCompletionData(chapterData.GetChapterByIndex(i), _campaignType == LevelObject.LEVEL_TYPE.COOP);
                if (!_currenSaveSlot.GetChapterByType(_campaignType)[i].cinematicWatched)
                {
                    _currenSaveSlot.GetChapterByType(_campaignType)[i].cinematicWatched = true;
                    GameSaveData.Save();
                    UnityEngine.SceneManagement.SceneManager.LoadScene(chapterData.GetChapterByIndex(i).GetCinematicIndex());
                    
                    musicEmitter.Stop();
                    return;
                }
                else if(TryUnlockSkins(_currenSaveSlot, _campaignType, i))
                {
                    AchievementManager.Instance?.TryUnlockChapterAchievements(i);
                    return;
                }
            }
        }
    }
    #region UnlockSkins
    /// <summary>
    /// Returns true only when the skins flag was still unset. The flag is set and saved even if the
    /// chapter lists no skins; in that case no screen opens, but true is still returned.
    /// </summary>
    private bool TryUnlockSkins(GameSaveData.SaveSlot _slot, 
                                LevelObject.LEVEL_TYPE _campaignType, int _campaignIndex)
    {
        if(!_slot.GetChapterByType(_campaignType)[_campaignIndex].skinsUnlocked)
        {
            Skin[] _skinsToUnlock = chapterData.GetChapterByIndex(_campaignIndex).GetSkinsToUnlock();
            if(_skinsToUnlock != null && _skinsToUnlock.Length > 0)
            {
                m_UnlockManager.UnlockSkins(_skinsToUnlock);
            }
            _slot.GetChapterByType(_campaignType)[_campaignIndex].skinsUnlocked = true;
            GameSaveData.Save();
            return true;
        }
        return false;
    }
    #endregion
}
