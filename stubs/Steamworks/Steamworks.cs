// Stand-in for Steamworks.NET (the Steam platform): an in-process Steam. SteamAPI.Init always succeeds; the user's
// Steam id comes from the environment variable STEAM_USER_ID (else one made from the machine's user name), the app id
// from SteamAppId or steam_appid.txt (else 480, the Steamworks example app). User stats and achievements are kept in
// memory, lobbies too; results come as callbacks on the next frame, as SteamAPI.RunCallbacks delivers them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Steamworks
{
    public enum EResult { k_EResultOK = 1, k_EResultFail = 2, k_EResultNoConnection = 3, k_EResultInvalidParam = 8, k_EResultAccessDenied = 15, k_EResultLimitExceeded = 25 }
    public enum ELobbyType { k_ELobbyTypePrivate = 0, k_ELobbyTypeFriendsOnly = 1, k_ELobbyTypePublic = 2, k_ELobbyTypeInvisible = 3 }
    public enum EChatRoomEnterResponse { k_EChatRoomEnterResponseSuccess = 1, k_EChatRoomEnterResponseDoesntExist = 2, k_EChatRoomEnterResponseNotAllowed = 3, k_EChatRoomEnterResponseFull = 4, k_EChatRoomEnterResponseError = 5 }

    public struct AppId_t : IEquatable<AppId_t>
    {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public static explicit operator uint(AppId_t id) => id.m_AppId;
        public bool Equals(AppId_t other) => m_AppId == other.m_AppId;
        public override bool Equals(object obj) => obj is AppId_t o && Equals(o);
        public override int GetHashCode() => m_AppId.GetHashCode();
        public override string ToString() => m_AppId.ToString();
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
    }

    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public static explicit operator ulong(CSteamID id) => id.m_SteamID;
        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;
        public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
        public override bool Equals(object obj) => obj is CSteamID o && Equals(o);
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public override string ToString() => m_SteamID.ToString();
    }

    public struct CGameID
    {
        public ulong m_GameID;
        public CGameID(AppId_t appId) { m_GameID = appId.m_AppId; }
        public static explicit operator ulong(CGameID id) => id.m_GameID;
        public override string ToString() => m_GameID.ToString();
    }

    public struct UserStatsReceived_t { public ulong m_nGameID; public EResult m_eResult; public CSteamID m_steamIDUser; }
    public struct LobbyCreated_t { public EResult m_eResult; public ulong m_ulSteamIDLobby; }
    public struct LobbyEnter_t { public ulong m_ulSteamIDLobby; public uint m_rgfChatPermissions; public bool m_bLocked; public uint m_EChatRoomEnterResponse; }
    public struct GameLobbyJoinRequested_t { public CSteamID m_steamIDLobby; public CSteamID m_steamIDFriend; }

    public sealed class Callback<T> : IDisposable where T : struct
    {
        public delegate void DispatchDelegate(T param);
        internal static readonly List<Callback<T>> registered = new List<Callback<T>>();
        readonly DispatchDelegate m_Func;

        Callback(DispatchDelegate func) { m_Func = func; }
        static Callback() { SteamAPI.OnReset(() => registered.Clear()); }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            registered.Add(callback);
            return callback;
        }

        public void Unregister() => registered.Remove(this);
        public void Dispose() => Unregister();

        internal static void Dispatch(T data)
        {
            foreach (var callback in registered.ToList()) callback.m_Func(data);
        }
    }

    public static class SteamAPI
    {
        static bool s_Initialized;
        static List<Action> s_Pending = new List<Action>();
        static readonly List<Action> s_Resets = new List<Action>();
        internal static AppId_t appId;
        internal static CSteamID userId;

        static SteamAPI()
        {
            Engine.FrameStarted += RunCallbacks;
            Engine.Resetting += () =>
            {
                s_Pending.Clear();
                foreach (var reset in s_Resets.ToList()) reset();
            };
        }

        internal static void OnReset(Action reset) { if (!s_Resets.Contains(reset)) s_Resets.Add(reset); }

        public static bool Init()
        {
            if (s_Initialized) return true;
            string app = Environment.GetEnvironmentVariable("SteamAppId");
            if (string.IsNullOrWhiteSpace(app) && File.Exists("steam_appid.txt")) app = File.ReadAllText("steam_appid.txt").Trim();
            appId = new AppId_t(uint.TryParse(app, out uint a) ? a : 480);
            string user = Environment.GetEnvironmentVariable("STEAM_USER_ID");
            // An individual account's id is 76561197960265728 + its account number.
            userId = new CSteamID(ulong.TryParse(user, out ulong u) ? u
                : 76561197960265728UL + (uint)(Environment.UserName ?? "").Aggregate(17, (h, c) => h * 31 + c) % 1000000000U);
            s_Initialized = true;
            return true;
        }

        public static bool IsInitialized => s_Initialized;

        public static void Shutdown() { s_Initialized = false; }

        /// <summary>Delivers the callbacks posted so far (run at the start of every frame).</summary>
        public static void RunCallbacks()
        {
            var pending = s_Pending;
            s_Pending = new List<Action>();
            foreach (var deliver in pending)
            {
                try { deliver(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>Stand-in's own: posts a callback to the registered Callback&lt;T&gt;s for the next RunCallbacks,
        /// e.g. a GameLobbyJoinRequested_t when the user accepts a friend's invitation.</summary>
        public static void PostCallback<T>(T data) where T : struct => Post(() => Callback<T>.Dispatch(data));

        internal static void Post(Action deliver) => s_Pending.Add(deliver);
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID() => SteamAPI.IsInitialized ? SteamAPI.appId : new AppId_t(0);
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => SteamAPI.IsInitialized ? SteamAPI.userId : new CSteamID(0);
    }

    /// <summary>The user's stats and achievements: current values, and those stored on the server by StoreStats.
    /// Every stat name exists, starting at 0.</summary>
    public static class SteamUserStats
    {
        static readonly Dictionary<string, int> s_StoredStats = new Dictionary<string, int>();
        static readonly HashSet<string> s_StoredAchievements = new HashSet<string>();
        static Dictionary<string, int> s_Stats;
        static HashSet<string> s_Achievements;

        static SteamUserStats() { SteamAPI.OnReset(Reset); }

        static void Reset() { s_StoredStats.Clear(); s_StoredAchievements.Clear(); s_Stats = null; s_Achievements = null; }

        public static bool RequestCurrentStats()
        {
            if (!SteamAPI.IsInitialized) return false;
            // The stored values arrive with the callback.
            SteamAPI.Post(() =>
            {
                s_Stats = new Dictionary<string, int>(s_StoredStats);
                s_Achievements = new HashSet<string>(s_StoredAchievements);
                Callback<UserStatsReceived_t>.Dispatch(new UserStatsReceived_t { m_nGameID = (ulong)new CGameID(SteamAPI.appId), m_eResult = EResult.k_EResultOK, m_steamIDUser = SteamAPI.userId });
            });
            return true;
        }

        public static bool GetStat(string name, out int data)
        {
            data = 0;
            if (s_Stats == null || string.IsNullOrEmpty(name)) return false;
            s_Stats.TryGetValue(name, out data);
            return true;
        }

        public static bool SetStat(string name, int data)
        {
            if (s_Stats == null || string.IsNullOrEmpty(name)) return false;
            s_Stats[name] = data;
            return true;
        }

        /// <summary>
        /// Any non-empty name passes as an achievement here, so GetAchievement and SetAchievement
        /// return true for it. Steam returns false for an achievement name that the app does not
        /// define.
        /// </summary>
        public static bool GetAchievement(string name, out bool achieved)
        {
            achieved = s_Achievements != null && s_Achievements.Contains(name);
            return s_Achievements != null && !string.IsNullOrEmpty(name);
        }

        public static bool SetAchievement(string name)
        {
            if (s_Achievements == null || string.IsNullOrEmpty(name)) return false;
            s_Achievements.Add(name);
            return true;
        }

        public static bool ClearAchievement(string name) => s_Achievements != null && s_Achievements.Remove(name);

        /// <summary>
        /// The values are copied at once and no callback is posted. Steam sends the store to the
        /// server and reports the result with a UserStatsStored_t callback.
        /// </summary>
        public static bool StoreStats()
        {
            if (s_Stats == null) return false;
            foreach (var stat in s_Stats) s_StoredStats[stat.Key] = stat.Value;
            s_StoredAchievements.Clear();
            s_StoredAchievements.UnionWith(s_Achievements);
            return true;
        }
    }

    public static class SteamMatchmaking
    {
        sealed class Lobby { public CSteamID owner; public int max; public ELobbyType type; public readonly List<CSteamID> members = new List<CSteamID>(); public readonly Dictionary<string, string> data = new Dictionary<string, string>(); }
        static readonly Dictionary<ulong, Lobby> s_Lobbies = new Dictionary<ulong, Lobby>();
        static ulong s_NextLobby = 109775240900000001UL;   // chat-room account ids
        static ulong s_NextCall = 1;

        static SteamMatchmaking() { SteamAPI.OnReset(() => s_Lobbies.Clear()); }

        public static SteamAPICall_t CreateLobby(ELobbyType lobbyType, int maxMembers)
        {
            ulong id = s_NextLobby++;
            var lobby = new Lobby { owner = SteamAPI.userId, max = maxMembers, type = lobbyType };
            bool ok = SteamAPI.IsInitialized && maxMembers >= 1 && maxMembers <= 250;
            if (ok) { lobby.members.Add(SteamAPI.userId); s_Lobbies[id] = lobby; }
            SteamAPI.PostCallback(new LobbyCreated_t { m_eResult = ok ? EResult.k_EResultOK : EResult.k_EResultInvalidParam, m_ulSteamIDLobby = ok ? id : 0 });
            if (ok) SteamAPI.PostCallback(new LobbyEnter_t { m_ulSteamIDLobby = id, m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess });
            return new SteamAPICall_t(s_NextCall++);
        }

        /// <summary>
        /// The lobby's type is never checked here, so anyone with a private lobby's id can join it.
        /// On Steam, a private lobby can be joined only through an invitation.
        /// </summary>
        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            var response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
            if (!s_Lobbies.TryGetValue(steamIDLobby.m_SteamID, out var lobby)) response = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
            else if (!lobby.members.Contains(SteamAPI.userId))
            {
                if (lobby.members.Count >= lobby.max) response = EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
                else lobby.members.Add(SteamAPI.userId);
            }
            SteamAPI.PostCallback(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_EChatRoomEnterResponse = (uint)response });
            return new SteamAPICall_t(s_NextCall++);
        }

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            if (!s_Lobbies.TryGetValue(steamIDLobby.m_SteamID, out var lobby)) return;
            lobby.members.Remove(SteamAPI.userId);
            if (lobby.members.Count == 0) s_Lobbies.Remove(steamIDLobby.m_SteamID);
            else if (lobby.owner == SteamAPI.userId) lobby.owner = lobby.members[0];
        }

        /// <summary>Only the lobby's owner sets its data.</summary>
        public static bool SetLobbyData(CSteamID steamIDLobby, string key, string value)
        {
            if (!s_Lobbies.TryGetValue(steamIDLobby.m_SteamID, out var lobby) || lobby.owner != SteamAPI.userId || key == null) return false;
            lobby.data[key] = value ?? "";
            return true;
        }

        public static string GetLobbyData(CSteamID steamIDLobby, string key) =>
            key != null && s_Lobbies.TryGetValue(steamIDLobby.m_SteamID, out var lobby) && lobby.data.TryGetValue(key, out var value) ? value : "";
    }
}
