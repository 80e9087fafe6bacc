/*
 * Each asset describes one level: scene build index, display index, stars needed to unlock, stage
 * sprites, background, type, ambience, per-stage time limits and an optional cinematic. It also
 * holds the saved record given through SetLevelData, where null stands for "never completed".
 * SetLevelDataForLevel merges a finished run into the current save slot, creating or updating the
 * record found by build index, and then saves. A full run replaces stage times only when it beats
 * the best time and replaces stars only when the total does not drop. A single-stage replay
 * updates just that stage.
 */
using UnityEngine;
using FMODUnity;

[CreateAssetMenu(fileName = "LevelObject", menuName = "ScriptableObjects/LevelObject", order = 1)]
public class LevelObject : ScriptableObject
{
    /// <summary>
    /// This stays null until SetLevelData is called; the list and details UI treat null as not
    /// completed.
    /// </summary>
    public LevelsDataManager.LevelData m_levelData { get; protected set; }
    [SerializeField] private int buildIndex;
    [SerializeField] private int levelIndex;
    [SerializeField] private int starsToUnlock;
    [SerializeField] private Sprite[] m_stageImages;
    [SerializeField] private Sprite m_backgroundImage;
    [SerializeField] private LEVEL_TYPE levelType;
    [SerializeField] private EventReference ambience;
    /// <summary>
    /// One limit per stage. The UI adds them up in order to pick the time colour for the best time.
    /// </summary>
    [SerializeField] private int[] levelTimer = new int[3];
    [Header("CINEMATIC BUILD INDEX"), Tooltip("-1 means no scene load"), SerializeField] private int cinematicIndex = -1;

    public void SetLevelData(LevelsDataManager.LevelData _data)
    {
        m_levelData = _data;
    }

    public EventReference GetAmbience()
    {
        return ambience;
    }

    public int StarsRequired()
    {
        return starsToUnlock;
    }

    public int CinematicIndex()
    {
        return cinematicIndex;
    }

    public int BuildIndex()
    {
        return buildIndex;
    }

    public int[] LevelTimer()
    {
        return levelTimer;
    }

    public Sprite[] StageSprites()
    {
        return m_stageImages;
    }

    public Sprite BackgroundImage()
    {
        return m_backgroundImage;
    }

    public int LevelIndex()
    {
        return levelIndex;
    }

    public LEVEL_TYPE GetLevelType()
    {
        return levelType;
    }

    public enum LEVEL_TYPE
    {
        SINGLEPLAYER,
        COOP
    }


    public void SetLevelDataForLevel(LevelStage[] _stages, int _timeSpent)
    {
        LevelsDataManager _saveData = GameSaveData.ReturnCurrentSlotLevelData();

        // A new record is built from all three stages, even in single-stage mode, so _stages must
        // always hold three entries.
        LevelsDataManager.LevelData _levelData = _saveData.ReturnByBuildIndex(buildIndex);
        if (_levelData == null)
        {
            _levelData = new LevelsDataManager.LevelData();
            _levelData.stage1Timer = Mathf.RoundToInt(_stages[0].timeSpent);
            _levelData.stage2Timer = Mathf.RoundToInt(_stages[1].timeSpent);
            _levelData.stage3Timer = Mathf.RoundToInt(_stages[2].timeSpent);

            _levelData.stage1Stars = _stages[0].starsEarned;
            _levelData.stage2Stars = _stages[1].starsEarned;
            _levelData.stage3Stars = _stages[2].starsEarned;

            _levelData.stageBoxesShipped = new int[3];
            for (int i = 0; i < 3; i++)
            {
                _levelData.stageBoxesShipped[i] = _stages[i].boxesShipped;
            }
            // The level type comes from the level GameManager is currently running rather than
            // this asset's field, and it is written again further down for every path.
            _levelData.levelType = GameManager.m_instance.ReturnLevelObject().levelType;
            _saveData.m_allLevels.Add(_levelData);
        }
        else if (GameManager.specificStage == false)
        {
            // Stage times are replaced only when the whole run beats the stored best time.
            if (_levelData.BestTime > _timeSpent)
            {
                _levelData.stage1Timer = Mathf.RoundToInt(_stages[0].timeSpent);
                _levelData.stage2Timer = Mathf.RoundToInt(_stages[1].timeSpent);
                _levelData.stage3Timer = Mathf.RoundToInt(_stages[2].timeSpent);
            }



            // Stars are replaced as a set when the new total is at least the old one, and ties
            // also replace. For example, old stars 2+3+1=6 and new stars 3+2+1=6 are replaced, so
            // stage 2 drops from 3 to 2. Boxes shipped follow the same rule.
            int _oldValues = _levelData.stage1Stars + _levelData.stage2Stars + _levelData.stage3Stars;
            int _newValues = _stages[0].starsEarned + _stages[1].starsEarned + _stages[2].starsEarned;

            if (_oldValues <= _newValues)
            {
                for (int i = 0; i < 3; i++)
                {
                    _levelData.stageBoxesShipped[i] = _stages[i].boxesShipped;
                }
                _levelData.stage1Stars = _stages[0].starsEarned;
                _levelData.stage2Stars = _stages[1].starsEarned;
                _levelData.stage3Stars = _stages[2].starsEarned;
            }
        }
        else
        {
            SetSpecificStageStats(_levelData, _stages[GameManager.specificStageIndex]);
        }

        // Once the coffee flag is true it stays true; a later run without coffee cannot clear it.
        if (!_levelData.coffeeDrank)
            _levelData.coffeeDrank = GameManager.CoffeeDrank;

        _levelData.levelType = GameManager.m_instance.ReturnLevelObject().levelType;
        _levelData.buildIndex = buildIndex;
        _levelData.index = levelIndex;
        

        // The save slot is written after every merge.
        GameSaveData.Save();
    }

    private void SetSpecificStageStats(LevelsDataManager.LevelData _data, LevelStage _stageData)
    {
        if (_data == null || _stageData == null)
            return;
        // In single-stage mode boxes shipped only ever go up, unlike a full run, where they are
        // overwritten together with the stars.
        if (_data.stageBoxesShipped[GameManager.specificStageIndex] < _stageData.boxesShipped)
            _data.stageBoxesShipped[GameManager.specificStageIndex] = _stageData.boxesShipped;

        switch (GameManager.specificStageIndex)
        {
            case 0:
                // Ties count, so a replay with equal stars also overwrites the stage time, even if
                // it is slower.
                if(_data.stage1Stars <= _stageData.starsEarned)
                {
                    _data.stage1Stars = _stageData.starsEarned;
                    _data.stage1Timer = Mathf.RoundToInt(_stageData.timeSpent);
                }
                break;
            case 1:
                if (_data.stage2Stars <= _stageData.starsEarned)
                {
                    _data.stage2Stars = _stageData.starsEarned;
                    _data.stage2Timer = Mathf.RoundToInt(_stageData.timeSpent);
                }
                break;
            case 2:
                if (_data.stage3Stars <= _stageData.starsEarned)
                {
                    _data.stage3Stars = _stageData.starsEarned;
                    _data.stage3Timer = Mathf.RoundToInt(_stageData.timeSpent);
                }
                break;
        }
    }
}
