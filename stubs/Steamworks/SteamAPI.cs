// Stand-in for Steamworks.NET: the Steam client on this machine, with achievements and stats in memory and callbacks delivered by RunCallbacks; not a Steam Deck.
using System;

namespace Steamworks {
    public enum EResult { k_EResultOK = 1 }

    public struct AppId_t {
        public uint m_AppId;

        public AppId_t(uint value) { m_AppId = value; }
    }

    public struct CGameID {
        ulong m_GameID;

        public CGameID(AppId_t nAppID) { m_GameID = nAppID.m_AppId; }

        public static explicit operator ulong(CGameID that) => that.m_GameID;
    }

    public struct UserStatsReceived_t {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct GameOverlayActivated_t {
        public byte m_bActive;
    }

    public sealed class Callback<T> {
        public delegate void DispatchDelegate(T param);

        readonly DispatchDelegate func;

        Callback(DispatchDelegate func) { this.func = func; }

        public static Callback<T> Create(DispatchDelegate func) {
            var callback = new Callback<T>(func);
            SteamTest.Callbacks.Add(callback);
            return callback;
        }

        internal void Dispatch(T param) => func(param);
    }

    public static class SteamAPI {
        public static bool Init() {
            SteamTest.Running = !SteamTest.InitFails;
            return SteamTest.Running;
        }

        public static void RunCallbacks() {
            if (!SteamTest.Running) return;
            for (int n = SteamTest.Pending.Count; n > 0; n--) SteamTest.Pending.Dequeue()();
        }

        public static void Shutdown() {
            SteamTest.Running = false;
            SteamTest.Pending.Clear();
        }

        // Steamworks.NET throws on any call made before SteamAPI.Init succeeded.
        internal static void Check() {
            if (!SteamTest.Running) throw new InvalidOperationException("Steamworks is not initialized.");
        }
    }

    public static class SteamUtils {
        public static AppId_t GetAppID() {
            SteamAPI.Check();
            return new AppId_t(SteamTest.AppId);
        }

        public static bool IsSteamRunningOnSteamDeck() {
            SteamAPI.Check();
            return SteamTest.SteamDeck;
        }
    }

    public static class SteamUserStats {
        public static bool RequestCurrentStats() {
            SteamAPI.Check();
            SteamTest.Post(new UserStatsReceived_t { m_nGameID = SteamTest.AppId, m_eResult = EResult.k_EResultOK });
            return true;
        }

        /// <summary>
        /// Any name is accepted here, whereas Steam returns false for an achievement the app does
        /// not define.
        /// </summary>
        public static bool SetAchievement(string pchName) {
            SteamAPI.Check();
            SteamTest.Achievements[pchName] = true;
            return true;
        }

        public static bool SetStat(string pchName, int nData) {
            SteamAPI.Check();
            SteamTest.IntStats[pchName] = nData;
            return true;
        }

        public static bool SetStat(string pchName, float fData) {
            SteamAPI.Check();
            SteamTest.FloatStats[pchName] = fData;
            return true;
        }

        /// <summary>
        /// This always returns true, and a stat that was never set reads as 0. Steam returns false
        /// for a stat the app does not define, or before the stats have arrived.
        /// </summary>
        public static bool GetStat(string pchName, out int pData) {
            SteamAPI.Check();
            SteamTest.IntStats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool GetStat(string pchName, out float pData) {
            SteamAPI.Check();
            SteamTest.FloatStats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool StoreStats() {
            SteamAPI.Check();
            SteamTest.Store();
            return true;
        }
    }
}
