using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/** 
 * @class LevelsDataManager
 * @brief Class managing saved level data and level SO.
 *
 */
[Serializable]
public class LevelsDataManager
{
    public List<LevelData> m_allLevels = null;

    private const string COOP_LEVELS_PATH = "LevelObjects/Coop/";
    private const string SP_LEVELS_PATH = "LevelObjects/Singleplayer/";

    /// <summary>
    /// Static, so all instances share one set of definitions, and each SetLevels call replaces it.
    /// </summary>
    public static LevelObject[] m_coopLevels { get; protected set; } = null;
    public static LevelObject[] m_spLevels { get; protected set; } = null;

    public void Init()
    {
        // Loaded before m_allLevels is checked, so the static arrays are filled even when saved
        // data already exists.
        SetLevels();

        // Deserialized data may already fill the list; only a missing list is replaced, so saved
        // progress is kept.
        if (m_allLevels == null)
        {
            m_allLevels = new List<LevelData>();
        }
    }

    /// <summary> Setting Level scriptable objects to static arrays for easier access </summary>
    public static void SetLevels()
    {
        m_coopLevels = Resources.LoadAll<LevelObject>(COOP_LEVELS_PATH);
        m_spLevels = Resources.LoadAll<LevelObject>(SP_LEVELS_PATH);

        // Sorting the arrays because of Unity asset caching that doesnt write it the same way on all machines
        m_spLevels = SortArray(m_spLevels);
        m_coopLevels = SortArray(m_coopLevels);
    }

    /// <summary> Returning all LevelData per LEVEL_TYPE </summary>
    public LevelData[] GetLevelDataByLevelType(LevelObject.LEVEL_TYPE _levelType)
    {
        List<LevelData> _levelData = new List<LevelData>();
        for (int i = 0; i < m_allLevels.Count; i++)
        {
            if ((m_allLevels[i].levelType == _levelType))
            {
                _levelData.Add(m_allLevels[i]);
            }
        }

        return _levelData.ToArray();
    }

    /// <summary> Returning number of collected stars per LEVEL_TYPE </summary>
    public int GetCollectedStarsByLevelType(LevelObject.LEVEL_TYPE _levelType)
    {
        int _starsCollected = 0;
        for (int i = 0; i < m_allLevels.Count; i++)
        {
            if (m_allLevels[i].levelType == _levelType)
            {
                // Adds all three stages of every saved level of this type, e.g. 3 + 2 + 3 gives 8
                // for one level.
                _starsCollected += m_allLevels[i].stage1Stars + m_allLevels[i].stage2Stars + m_allLevels[i].stage3Stars;
            }
        }
        return _starsCollected;
    }

    /// <summary> Getting number of coffee drank in each mode </summary>
    public int GetCoffeesByLevelType(LevelObject.LEVEL_TYPE _levelType)
    {
        int coffee = 0;

        for (int i = 0; i < m_allLevels.Count; i++)
        {
            if (m_allLevels[i].coffeeDrank && m_allLevels[i].levelType == _levelType)
            {
                coffee++;
            }
        }

        return coffee;
    }

    /// <summary> Returning true if level is completed (exist in m_allLevels) </summary>
    public bool IsLevelCompleted(int levelIndex)
    {
        for (int i = 0; i < m_allLevels.Count; i++)
        {
            // Matches on index, not buildIndex. Any saved entry counts as completed, whatever its
            // stars.
            if (levelIndex == m_allLevels[i].index)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary> Get number of levels completed with green time </summary>
    public int GetAllLevelsCompletedWithGreenTime(LevelObject.LEVEL_TYPE _levelType)
    {
        // This array is replaced right below and only sizes a throwaway buffer, but it reads
        // m_spLevels, so SetLevels must have run first.
        LevelObject[] _allObjects = new LevelObject[m_spLevels.Length];
        int _levelsCompletedWithGreenTime = 0;

        if (_levelType == LevelObject.LEVEL_TYPE.SINGLEPLAYER)
        { _allObjects = m_spLevels; }
        else
        { _allObjects = m_coopLevels; }

        for (int i = 0; i < m_allLevels.Count; i++)
        {
            if (m_allLevels[i].levelType == _levelType)
            {
                for (int j = 0; j < _allObjects.Length; j++)
                {
                    // Matching is by build index, not level index. Each saved entry counts once
                    // per definition sharing its build index.
                    if (_allObjects[j].BuildIndex() == m_allLevels[i].buildIndex)
                    {
                        // LevelTimer()[0] is the target time; a saved total at or under it counts
                        // as green, so a tie counts.
                        if (_allObjects[j].LevelTimer()[0] >= m_allLevels[i].BestTime)
                        {
                            _levelsCompletedWithGreenTime++;
                        }
                    }
                }
            }
        }

        return _levelsCompletedWithGreenTime;
    }

    /// <summary> Getting all stars by Level type</summary>
    public int GetAllStarsByLevelType(LevelObject.LEVEL_TYPE _levelType)
    {
        switch (_levelType)
        {
            case LevelObject.LEVEL_TYPE.SINGLEPLAYER:
                // 3 stages of up to 3 stars each give 9 per level, e.g. 12 levels give 108.
                return m_spLevels.Length * 9;
            case LevelObject.LEVEL_TYPE.COOP:
                return m_coopLevels.Length * 9;
            default:
                // Types other than solo and co-op have no star total.
                return 0;
        }
    }

    /// <summary> Getting completed level count by level type </summary>
    public int GetCompletedLevelsCount(LevelObject.LEVEL_TYPE _levelType)
    {
        int _count = 0;
        for (int i = 0; i < m_allLevels.Count; i++)
        {
            if (m_allLevels[i].levelType == _levelType)
            {
                // Counts saved entries, so duplicate entries for one level are each counted.
                _count++;
            }
        }
        return _count;
    }

    /// <summary> Getting Level data by build index </summary>
    public LevelData ReturnByBuildIndex(int _buildIndex)
    {
        // Returns null both when nothing is loaded and when no entry has this build index. The
        // first match wins if duplicates exist.
        if (m_allLevels == null)
        {
            return null;
        }

        for (int i = 0; i < m_allLevels.Count; i++)
        {
            if (m_allLevels[i].buildIndex == _buildIndex)
            {
                return m_allLevels[i];
            }
        }

        return null;
    }

    private static LevelObject[] SortArray(LevelObject[] _array)
    {
        // Bubble sort by LevelIndex(): n-1 full passes over adjacent pairs, enough to order any
        // input. Equal indices are never swapped, so their relative load order is kept. Arrays of
        // length 0 or 1 skip the loops.
        for (int write = 0; write <= _array.Length - 2; write++)
        {
            for (int sort = 0; sort <= _array.Length - 2; sort++)
            {
                if (_array[sort].LevelIndex() > _array[sort + 1].LevelIndex())
                {
                    LevelObject _val = _array[sort + 1];
                    _array[sort + 1] = _array[sort];
                    _array[sort] = _val;
                }
            }
        }

        // The array is sorted in place and the same reference is returned.
        return _array;
    }


    /** 
    * @class LevelData
    * @brief Class storing saved level progress.
    *
    */
    [Serializable]
    public class LevelData
    {
        public int index;
        public int buildIndex;
        public int stage1Stars;
        public int stage2Stars;
        public int stage3Stars;
        public int[] stageBoxesShipped;
        public int stage1Timer;
        public int stage2Timer;
        public int stage3Timer;

        public int BestTime
        {
            // Sum of the three stage timers, e.g. 20 + 35 + 41 gives 96.
            get { return stage1Timer + stage2Timer + stage3Timer; }
            protected set { BestTime = value; }
        }

        public LevelObject.LEVEL_TYPE levelType;
        public bool coffeeDrank;
    }
}
