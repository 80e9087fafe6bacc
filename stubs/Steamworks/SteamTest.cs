// Stand-in for Steamworks (stand-in only): the Steam client's state for tests to read and set (achievements, stats, stores, pending callbacks, Init failing), cleared on Engine reset.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Steamworks {
    public static class SteamTest {
        public static bool InitFails;
        public static bool SteamDeck;
        public static uint AppId = 480;
        public static bool Running { get; internal set; }
        public static int StoreCount { get; private set; }

        public static readonly Dictionary<string, bool> Achievements = new Dictionary<string, bool>();
        public static readonly Dictionary<string, int> IntStats = new Dictionary<string, int>();
        public static readonly Dictionary<string, float> FloatStats = new Dictionary<string, float>();
        public static readonly Dictionary<string, bool> StoredAchievements = new Dictionary<string, bool>();
        public static readonly Dictionary<string, int> StoredIntStats = new Dictionary<string, int>();
        public static readonly Dictionary<string, float> StoredFloatStats = new Dictionary<string, float>();

        internal static readonly List<object> Callbacks = new List<object>();
        internal static readonly Queue<Action> Pending = new Queue<Action>();

        static SteamTest() { Engine.OnReset += Reset; }

        // Queues a callback for the next SteamAPI.RunCallbacks, e.g. Post(new GameOverlayActivated_t { m_bActive = 1 }).
        public static void Post<T>(T param) =>
            Pending.Enqueue(() => { foreach (var c in Callbacks.OfType<Callback<T>>().ToList()) c.Dispatch(param); });

        /// <summary>
        /// This only copies the in-memory values and counts the call; unlike Steam's StoreStats, no
        /// UserStatsStored_t callback is posted.
        /// </summary>
        internal static void Store() {
            StoreCount++;
            foreach (var a in Achievements) StoredAchievements[a.Key] = a.Value;
            foreach (var s in IntStats) StoredIntStats[s.Key] = s.Value;
            foreach (var s in FloatStats) StoredFloatStats[s.Key] = s.Value;
        }

        public static void Reset() {
            InitFails = false;
            SteamDeck = false;
            AppId = 480;
            Running = false;
            StoreCount = 0;
            Achievements.Clear();
            IntStats.Clear();
            FloatStats.Clear();
            StoredAchievements.Clear();
            StoredIntStats.Clear();
            StoredFloatStats.Clear();
            Callbacks.Clear();
            Pending.Clear();
            SteamManager.instance = null;
        }
    }
}
