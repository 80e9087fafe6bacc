using UnityEngine;

// The Steam objects that IntroScreen.Awake creates ("SteamWorks": SteamManager + SteamHandler) and the scene's
// AchievementManager object; one frame runs so that AchievementManager.Start adds its SteamAPIController and handlers.
public static class AchievementScene {
    public static AchievementManager Compose() {
        AchievementManager manager = null;
        Engine.Build(() => {
            var sw = new GameObject("SteamWorks");
            sw.AddComponent<SteamManager>();
            sw.AddComponent<SteamHandler>();
            manager = new GameObject("AchievementManager").AddComponent<AchievementManager>();
        });
        Engine.Step();
        return manager;
    }
}
