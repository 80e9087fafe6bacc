/*
 * Platform achievement handler built on Steamworks.NET. The first instance keeps itself as
 * Instance and later ones destroy their GameObject. Update asks Steam for the user's current
 * stats, and once the matching UserStatsReceived callback reports success it uploads pending
 * achievement and stat changes at most every 15 seconds. The setters only mark data as unstored,
 * and after a successful upload the cycle starts over with a fresh stats request.
 */
using UnityEngine;
using Steamworks;

public class SteamAPIController : MonoBehaviour, IPlatformAchievementHandler
{
    const float STATS_STORE_DELAY = 15f;
    static SteamAPIController instance = null;
    public static SteamAPIController Instance { get { return instance; } }

    float timeElapsedSinceLastStoreUpdate = 0f;
    bool hasRequestedStats = false;
    bool userStatsReceived = false;
    /// <summary>
    /// Starts true so no store is tried before anything has changed.
    /// </summary>
    bool userStatsStored = true;

    protected Callback<UserStatsReceived_t> userStatsReceivedCall;

    CGameID gameID;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        gameID = new CGameID(SteamUtils.GetAppID());
        // The Callback object is kept in a field so it stays referenced and keeps receiving
        // UserStatsReceived.
        userStatsReceivedCall = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
    }

    public void UnlockInstantly(AchievementManager.ACHIEVEMENT_TYPE _endPointName)
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        // The enum member's name is sent as the Steam API name, so names must match the
        // achievement IDs set up for the app.
        SteamUserStats.SetAchievement(_endPointName.ToString());
        userStatsStored = false;
    }

    public int RequestStatsInt(AchievementManager.STATS_TYPE _endPointName)
    {
        int data = 0;
        SteamUserStats.GetStat(_endPointName.ToString(), out data);
        return data;
    }
    public float RequestStatsFloat(AchievementManager.STATS_TYPE _endPointName)
    {
        float data = 0f;
        SteamUserStats.GetStat(_endPointName.ToString(), out data);
        return data;
    }
    public void SendStatsFloat(AchievementManager.STATS_TYPE _endPointName, float _data)
    {
        SteamUserStats.SetStat(_endPointName.ToString(), _data);
        userStatsStored = false;
    }
    public void SendStatsInt(AchievementManager.STATS_TYPE _endPointName, int _data)
    {
        SteamUserStats.SetStat(_endPointName.ToString(), _data);
        userStatsStored = false;
    }

    void OnUserStatsReceived(UserStatsReceived_t _callback)
    {
        if (!SteamManager.Initialized)    
        {
            return;
        }

        // Only a successful result for this app's ID allows storing.
        if ((ulong)gameID == _callback.m_nGameID && _callback.m_eResult == EResult.k_EResultOK)
        {
            userStatsReceived = true;
        }
    }


    void Update()
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        if (!hasRequestedStats)
        {
            // Retried every frame until the request call returns true.
            hasRequestedStats = SteamUserStats.RequestCurrentStats();
        }
        else
        {
            if (userStatsReceived)
            {
                timeElapsedSinceLastStoreUpdate += Time.deltaTime;
                if (timeElapsedSinceLastStoreUpdate >= STATS_STORE_DELAY)
                {
                    // If nothing changed or StoreStats fails, the timer still resets, so the next
                    // try waits another 15 seconds.
                    if (!userStatsStored && SteamUserStats.StoreStats())
                    {
                        // After a successful store, stats are requested again before the next
                        // upload.
                        userStatsReceived = false;
                        hasRequestedStats = false;
                        userStatsStored = true;
                    }

                    timeElapsedSinceLastStoreUpdate = 0f;
                }
            }
        }


    }
}
