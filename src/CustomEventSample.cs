using System.Collections.Generic;

/// <summary>
/// Builds the custom events sent to Unity Analytics. The constant strings are the exact event and
/// parameter names recorded, so renaming one changes what the service receives.
/// </summary>
public static class CustomEventSample
{
    public const string IS_COOP_PARAMETER = "IS_COOP";
    public const string LEVEL_INDEX_PARAMETER = "LEVEL_INDEX";
    /// <summary>
    /// The key actually sent is CHAPTER_COMPLETED, not the constant's name.
    /// </summary>
    public const string IS_COMPLETED_PARAMETER = "CHAPTER_COMPLETED";
    public const string LEVEL_COMPLETION_TIME_PARAMETER = "LEVEL_COMPLETION_TIME";
    public const string STARS_COLLECTED_PARAMETER = "STARS_COUNT";
    public const string TIMER_GOAL_PARAMATER = "TIMER_GOAL";

    public const string LEVEL_COMPLETED_EVENT = "LEVEL_COMPLETED";
    public const string WAREHOUSE_COMPLETED_EVENT = "WarehouseCompleted";
    public const string MACHINERY_COMPLETED_EVENT = "MachineryCompleted";
    public const string ROOFTOPS_COMPLETED_EVENT = "RooftopsCompleted";
    public const string CARGOSHIP_COMPLETED_EVENT = "CargoshipCompleted";
    public const string CARGOPLANE_COMPLETED_EVENT = "CargoplaneCompleted";
    public const string SPACESHIP_COMPLETED_EVENT = "SpaceshipCompleted";

    /// <summary>
    /// Generates a custom event with level time, variables, stars count and a reference to which level (indices starting from warehouse) was completed.
    /// </summary>
    /// <param name="_levelIndex">The index referencing the level (0-6 where 0 is the Warehouse).</param>
    /// <param name="_isCoop">Is level completed in COOP.</param>
    /// <param name="_time">The in-level time for completion.</param>
    /// <param name="_starsCount">The stars collected in the level (0-3).</param>
    public static void SendLevelCompletionData(int _levelIndex, bool _isCoop, float _time, int _starsCount)
    {
        IDictionary<string, object> levelCompletionData = new Dictionary<string, object>();

        // The timer goal is only included when a TimerUI instance exists, so some events arrive
        // without it.
        if (TimerUI.instance != null)
        {
            // The time is rounded to the nearest whole number first; halves go to the even number,
            // so 42.5 looks up 42 and 43.5 looks up 44.
            string timerGoalData = TimerUI.instance.GetTimeStringByTarget((int)UnityEngine.Mathf.RoundToInt(_time));
            levelCompletionData.Add(TIMER_GOAL_PARAMATER, timerGoalData);
        }

        // Add throws on a repeated key, so each parameter may be added only once.
        levelCompletionData.Add(IS_COOP_PARAMETER, _isCoop);
        levelCompletionData.Add(LEVEL_INDEX_PARAMETER, _levelIndex);
        levelCompletionData.Add(LEVEL_COMPLETION_TIME_PARAMETER, _time);
        levelCompletionData.Add(STARS_COLLECTED_PARAMETER, _starsCount);

        Unity.Services.Analytics.AnalyticsService.Instance.CustomData(LEVEL_COMPLETED_EVENT, levelCompletionData);
    }

    /// <summary>
    /// Generates the event with the relevant chapter referencing and whether or not it was completed.
    /// </summary>
    /// <param name="_chapter">The chapter object (stores name, id and prefix to do formatting).</param>
    /// <param name="_isCoop">Is the chapter compled in COOP.</param>
    public static void SendChapterCompletionData(ChapterObject.ChapterData _chapter, bool _isCoop)
    {
        IDictionary<string, object> chapterCompletionData = new Dictionary<string, object>();
        chapterCompletionData.Add(IS_COMPLETED_PARAMETER, true);
        chapterCompletionData.Add(IS_COOP_PARAMETER, _isCoop);

        // Names must match exactly, case included; any other name sends no event. SPACE STATION is
        // reported under the Spaceship event name.
        switch (_chapter.GetName())
        {
            case "WAREHOUSE":
                Unity.Services.Analytics.AnalyticsService.Instance.CustomData(WAREHOUSE_COMPLETED_EVENT, chapterCompletionData);
                break;
            case "MACHINERY":
                Unity.Services.Analytics.AnalyticsService.Instance.CustomData(MACHINERY_COMPLETED_EVENT, chapterCompletionData);
                break;
            case "ROOFTOPS":
                Unity.Services.Analytics.AnalyticsService.Instance.CustomData(ROOFTOPS_COMPLETED_EVENT, chapterCompletionData);
                break;
            case "CARGOSHIP":
                Unity.Services.Analytics.AnalyticsService.Instance.CustomData(CARGOSHIP_COMPLETED_EVENT, chapterCompletionData);
                break;
            case "CARGOPLANE":
                Unity.Services.Analytics.AnalyticsService.Instance.CustomData(CARGOPLANE_COMPLETED_EVENT, chapterCompletionData);
                break;
            case "SPACE STATION":
                Unity.Services.Analytics.AnalyticsService.Instance.CustomData(SPACESHIP_COMPLETED_EVENT, chapterCompletionData);
                break;
            default:
                break;
        }
    }
}
