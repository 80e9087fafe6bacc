// Stand-in for the Steamworks.NET SteamManager sample script: initialises the Steam stand-in in Awake, keeps one instance across scenes and runs callbacks each frame.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour {
    internal static SteamManager instance;
    bool initialized;

    public static bool Initialized => instance != null && instance.initialized;

    void Awake() {
        if (instance != null) {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        initialized = SteamAPI.Init();
        if (!initialized) Debug.LogError("SteamManager: the Steam client stand-in refused to start; achievements and stats stay off.");
    }

    void OnDestroy() {
        if (instance != this) return;
        instance = null;
        if (initialized) SteamAPI.Shutdown();
    }

    void Update() {
        if (initialized) SteamAPI.RunCallbacks();
    }
}
