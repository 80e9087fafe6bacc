/*
 * Holds one static result record per stage of the current level, shared by all callers.
 * SetNewStageSaveData must run first to size and reset the array, LevelStage.Complete writes
 * records, and SetSavedDataToStages copies them back into stages and the progress bar.
 */
using UnityEngine;

public class LevelStageSaveData
{
    public static int lastTimer;
    static LevelStageSaveData[] stagesData;

    public int starsEarned;
    public int boxesShipped;
    public int allStageBoxes;
    public int stageTime;
    public bool isCompleted;


    public static void SetNewStageSaveData(int _stagesCount)
    {
        stagesData = new LevelStageSaveData[_stagesCount];

        for (int i = 0; i < stagesData.Length; i++)
        {
            stagesData[i] = new LevelStageSaveData();
        }

        lastTimer = 0;
    }

    /// <summary>
    /// Returns the first stage not yet completed; if every stage is done, or the array is empty, it
    /// returns 0.
    /// </summary>
    public static int ReturnCurrentStageIndex()
    {
        for (int i = 0; i < stagesData.Length; i++)
        {
            if (!stagesData[i].isCompleted)
            {
                return i;
            }
        }
        return 0;
    }

    public static void SetStageValuesToSavedData(int _index, int _starsEarned, int _boxesShipped, int _allStageBoxes, int _stageTime)
    {
        // Marks the stage completed on each call, overwriting earlier values.
        stagesData[_index].isCompleted = true;
        stagesData[_index].starsEarned = _starsEarned;
        stagesData[_index].boxesShipped = _boxesShipped;
        stagesData[_index].allStageBoxes = _allStageBoxes;
        stagesData[_index].stageTime = _stageTime;
    }

    /// <summary>
    /// Stops at the first incomplete record, so only a leading run of completed stages is restored.
    /// LevelProgressBar.instance must exist.
    /// </summary>
    public static void SetSavedDataToStages(LevelStage[] _stages)
    {
        for (int i = 0; i < stagesData.Length; i++)
        {
            if (!stagesData[i].isCompleted)
            {
                break;
            }

            _stages[i].allStageBoxes = stagesData[i].allStageBoxes;
            _stages[i].timeSpent = stagesData[i].stageTime;
            _stages[i].boxesShipped = stagesData[i].boxesShipped;
            _stages[i].starsEarned = stagesData[i].starsEarned;

            var stageProperty = LevelProgressBar.instance.GetStagePropertyByStageIndex(i);
            stageProperty.SetStageState(LevelProgressBar.StageProperty.STAGE_STATE.COMPLETED);
            for (var j = 0; j < stagesData[i].starsEarned; j++)
            {
                // Lights stars 0 to starsEarned-1: 2 stars lights stars 0 and 1.
                stageProperty.SetStarActive(j);
            }
        }
    }
}
