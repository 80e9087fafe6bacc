/*
 * Keeps one persistent AchievementManager and maps each ACHIEVEMENT_TYPE to the IAchievement
 * object that decides when that achievement unlocks. Awake enforces the single Instance, then
 * Start attaches a SteamAPIController as the platform handler and builds every handler around that
 * same handler, so GetAchievement returns null until Start has run. Callers fetch a handler and
 * feed it stats through HandleStats, which either unlocks the achievement or pushes an integer
 * stat to the platform. Chapter completions bypass the dictionary and unlock directly through the
 * platform handler.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages all platform-specific achievement handlers.
/// </summary>
public class AchievementManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake and never cleared here, so it keeps pointing at the surviving object.
    /// </summary>
    public static AchievementManager Instance { get; private set; } //store a static reference to this component

    /// <summary>
    /// Holds exactly one handler per achievement type; a second registration for the same key
    /// replaces the first.
    /// </summary>
    private Dictionary<ACHIEVEMENT_TYPE, IAchievement> achievementHandlers =
        new Dictionary<ACHIEVEMENT_TYPE, IAchievement>();        //contains all open achievement handlers.

    /// <summary>
    /// Null until Start runs; TryUnlockChapterAchievements checks it to stay harmless before then.
    /// </summary>
    private IPlatformAchievementHandler platformHandler;    //Use an interface to store a reference to the platform handler

    /// <summary>
    /// Unique IDs used when registering achievements.
    /// </summary>
    public enum ACHIEVEMENT_TYPE
    {
        /// <summary>
        /// Each ID argument equals the member's implicit enum value, counting up from 0 in
        /// declaration order.
        /// </summary>
        [ID(0)]ORDER_IN_WAREHOUSE,
        [ID(1)]FORKLIFT_CERTIFIED,
        [ID(2)]ELEVATED_PACKING,
        [ID(3)]EARLY_IN_THE_MORNIN,
        [ID(4)]AIRBORNE_ACE,
        [ID(5)]SMALL_STEP_FOR_BOX,
        [ID(6)]WHAT_IS_THIS_LAG,
        [ID(7)]GETTING_THE_HANG_OF_IT,
        [ID(8)]CAN_I_GET_A_RAISE,
        [ID(9)]NEED_FOR_GREEN,
        [ID(10)]ITS_OUR_PROTOCOL,
        [ID(11)]BOX_BUSTER,
        [ID(12)]BEAT_THE_BUZZER,
        [ID(13)]MECHANICS_MENACE,
        [ID(14)]BUTTERFINGERS,
        [ID(15)]SPACE_SPRINKLE,
        [ID(16)]GOURMET_GOODS,
        [ID(17)]TRUST_ME_I_GOT_THIS,
        [ID(18)]MASTER_BOXER,
        [ID(19)]DO_YOU_EVEN_LIFT,
        [ID(20)]ENVIRONMENTAL_FRIENDLY,
        [ID(21)]CONVEYORS_DAY_OFF,
        [ID(22)]I_CARE_ABOUT_OUT_PLANET,
        [ID(23)]SAFETY_VIOLATION,
        [ID(24)]BEST_EMPLOYEE_EVER,
        [ID(25)]COFFEE_ADDICT,
        [ID(26)]FIREWALL
    }

    /// <summary>
    /// Unique IDs used when registering stat variables.
    /// </summary>
    public enum STATS_TYPE
    {
        /// <summary>
        /// Also numbered in declaration order; the values do not line up with ACHIEVEMENT_TYPE, so
        /// stat and achievement keys must not be converted into each other by number.
        /// </summary>
        [ID(0)]STAT_ORDER_IN_WAREHOUSE,
        [ID(1)]STAT_FORKLIFT_CERTIFIED,
        [ID(2)]STAT_ELEVATED_PACKING,
        [ID(3)]STAT_AIRBORNE_ACE,
        [ID(4)]STAT_EARLY_IN_THE_MORNIN,
        [ID(5)]STAT_SMALL_STEP_FOR_BOX,
        [ID(6)]STAT_CAN_I_GET_A_RAISE,
        [ID(7)]STAT_NEED_FOR_GREEN,
        [ID(8)]STAT_ITS_OUR_PROTOCOL,
        [ID(9)]STAT_BOX_BUSTER,
        [ID(10)]STAT_MASTER_BOXER,
        [ID(11)]STAT_GETTING_THE_HANG_OF_IT,
        [ID(12)]STAT_COFFEE_ADDICT,
        [ID(13)]NONE
    }

    private void Awake()    //So we don't get multiple instances
    {
        if (Instance == null)
        {
            Instance = this;
            // Keeps the manager alive across scene loads so the handlers and their loaded stat
            // totals persist.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // A later copy, for example from reloading a scene that contains the manager, removes
            // its own object and leaves the first instance in place.
            Destroy(gameObject);
        }
    }

    private void Start()                                                            //Should be called when the achievement manager gets started.
    {
        // The platform component is added to the manager's own object, so it shares the manager's
        // lifetime.
        platformHandler = gameObject.AddComponent<SteamAPIController>();

        // Handlers are built only when a platform handler exists, because each one stores it and
        // some read stored stats from it in their constructor.
        if (platformHandler != null)
        {
            InitializeAchievements();
        }
    }

    /// <summary>
    /// Try to get a achievement handler given a defined endpoint/name. 
    /// </summary>
    /// <param name="_endPoint">The defined endpoint.</param>
    /// <returns>If found return the appropriate cast of <see cref="IAchievement"/>.</returns>
    public IAchievement GetAchievement(ACHIEVEMENT_TYPE _endPoint)
    {
        // TryGetValue leaves the out value null when the type was never registered, so callers
        // must check the result.
        achievementHandlers.TryGetValue(_endPoint, out IAchievement _achievement);

        return _achievement;
    }

    /// <summary>
    /// Tries to grant chapter completion data. Call on chapter completion.
    /// </summary>
    /// <param name="_chapterIndex">Index of Chapter</param>
    public void TryUnlockChapterAchievements(int _chapterIndex)
    {
        // Before Start, or without a platform handler, chapter unlocks are dropped without error.
        if (platformHandler == null) return;

        ACHIEVEMENT_TYPE? achievementToUnlock = null;

        // Example: index 3 picks EARLY_IN_THE_MORNIN; indices below 0 or above 5 match no case and
        // leave the value null.
        switch (_chapterIndex)
        {
            case 0:
                achievementToUnlock = ACHIEVEMENT_TYPE.ORDER_IN_WAREHOUSE;
                break;
            case 1:
                achievementToUnlock = ACHIEVEMENT_TYPE.FORKLIFT_CERTIFIED;
                break;
            case 2:
                achievementToUnlock = ACHIEVEMENT_TYPE.ELEVATED_PACKING;
                break;
            case 3:
                achievementToUnlock = ACHIEVEMENT_TYPE.EARLY_IN_THE_MORNIN;
                break;
            case 4:
                achievementToUnlock = ACHIEVEMENT_TYPE.AIRBORNE_ACE;
                break;
            case 5:
                achievementToUnlock = ACHIEVEMENT_TYPE.SMALL_STEP_FOR_BOX;
                break;
        }

        // Nothing is sent when the index had no mapping.
        if(achievementToUnlock.HasValue)
        {
            platformHandler.UnlockInstantly(achievementToUnlock.Value);
        }
    }

    /// <summary>
    /// Adds or replaces the dictionary entry for the handler's achievement type.
    /// </summary>
    /// <param name="_achievement">The handler for an achievement.</param>
    private void AddAchievement(IAchievement _achievement)
    {
        // The key comes from the handler itself, so a handler built with the wrong type lands
        // under that wrong key.
        achievementHandlers[_achievement.GetAchievementType()] = _achievement;
    }

    /// <summary>
    /// Adds all achievements to the <see cref="achievementHandlers"/> dictionary.
    /// </summary>
    private void InitializeAchievements()
    {
        //Platform-specific handlers
        AddAchievement(new AchievementOurProtocol(STATS_TYPE.STAT_ITS_OUR_PROTOCOL, ACHIEVEMENT_TYPE.ITS_OUR_PROTOCOL, platformHandler));
        // Stat handlers receive their stat key first and their achievement key second.
        AddAchievement(new AchievementGetARaise(STATS_TYPE.STAT_CAN_I_GET_A_RAISE, ACHIEVEMENT_TYPE.CAN_I_GET_A_RAISE, platformHandler));
        AddAchievement(new AchievementMasterBoxer(STATS_TYPE.STAT_MASTER_BOXER, ACHIEVEMENT_TYPE.MASTER_BOXER, platformHandler));
        AddAchievement(new AchievementNeedForGreen(STATS_TYPE.STAT_NEED_FOR_GREEN, ACHIEVEMENT_TYPE.NEED_FOR_GREEN, platformHandler));
        AddAchievement(new AchievementGettingHandOfIt(STATS_TYPE.STAT_GETTING_THE_HANG_OF_IT, ACHIEVEMENT_TYPE.GETTING_THE_HANG_OF_IT, platformHandler));

        //Level completion handlers
        AddAchievement(new AchievementGourmetGoods(ACHIEVEMENT_TYPE.GOURMET_GOODS, platformHandler));
        AddAchievement(new AchievementSafetyViolation(ACHIEVEMENT_TYPE.SAFETY_VIOLATION, platformHandler));
        AddAchievement(new AchievementCareAboutPlanet(ACHIEVEMENT_TYPE.I_CARE_ABOUT_OUT_PLANET, platformHandler));
        AddAchievement(new AchievementBeatTheBuzzer(ACHIEVEMENT_TYPE.BEAT_THE_BUZZER, platformHandler));
        AddAchievement(new AchievementMechanicsMenace(ACHIEVEMENT_TYPE.MECHANICS_MENACE, platformHandler));
        // Its constructor asks the platform handler for the stored box count, so it needs the
        // platform handler to be ready.
        AddAchievement(new AchievementBoxBuster(STATS_TYPE.STAT_BOX_BUSTER, ACHIEVEMENT_TYPE.BOX_BUSTER, platformHandler));
        AddAchievement(new AchievementDoYouEvenLift(ACHIEVEMENT_TYPE.DO_YOU_EVEN_LIFT, platformHandler));
        AddAchievement(new AchievementTrustMe(ACHIEVEMENT_TYPE.TRUST_ME_I_GOT_THIS, platformHandler));
        AddAchievement(new AchievementEnvironmentalFriendly(ACHIEVEMENT_TYPE.ENVIRONMENTAL_FRIENDLY, platformHandler));
        AddAchievement(new AchievementConveyorsDayOff(ACHIEVEMENT_TYPE.CONVEYORS_DAY_OFF, platformHandler));
        AddAchievement(new AchievementButterfingers(ACHIEVEMENT_TYPE.BUTTERFINGERS, platformHandler));
        AddAchievement(new AchievementSpaceSprinkle(ACHIEVEMENT_TYPE.SPACE_SPRINKLE, platformHandler));
        AddAchievement(new AchievementWhatIsThisLag(ACHIEVEMENT_TYPE.WHAT_IS_THIS_LAG, platformHandler));
        AddAchievement(new AchievementFirewall(ACHIEVEMENT_TYPE.FIREWALL, platformHandler));

        //Misc handlers but still platform agnostic
        AddAchievement(new AchievementCoffeeAddict(STATS_TYPE.STAT_COFFEE_ADDICT, ACHIEVEMENT_TYPE.COFFEE_ADDICT, platformHandler));

        //Chapter completion achievements
        AddAchievement(new AchievementChapterComplete(ACHIEVEMENT_TYPE.ORDER_IN_WAREHOUSE, platformHandler));
        // One ChapterComplete handler per chapter type lets callers reach these achievements
        // through GetAchievement as well as through TryUnlockChapterAchievements.
        AddAchievement(new AchievementChapterComplete(ACHIEVEMENT_TYPE.FORKLIFT_CERTIFIED, platformHandler));
        AddAchievement(new AchievementChapterComplete(ACHIEVEMENT_TYPE.ELEVATED_PACKING, platformHandler));
        AddAchievement(new AchievementChapterComplete(ACHIEVEMENT_TYPE.AIRBORNE_ACE, platformHandler));
        AddAchievement(new AchievementChapterComplete(ACHIEVEMENT_TYPE.EARLY_IN_THE_MORNIN, platformHandler));
        AddAchievement(new AchievementChapterComplete(ACHIEVEMENT_TYPE.SMALL_STEP_FOR_BOX, platformHandler));
    }
}
