/*
 * Holds a lazily created matchmaking backend and tracks the rooms the local player recently quit,
 * so that matchmaking can avoid them. Each quit raises a per-room counter and timestamp. Entries
 * older than MATCHMAKING_QUIT_ROOM_TIMEOUT are pruned on every read and write. A room is blocked
 * when its quit count reaches the block threshold or when it was quit within the shorter immediate
 * timeout.
 */
using System.Linq;

public class MatchMakingManager
{
    /// <summary>
    /// MatchmakingDevMode turns this on at runtime through its button sequence. Nothing here turns
    /// it off again.
    /// </summary>
    public static bool MATCHMAKING_DEV_MODE = false;

    public delegate void OnInviteMenuClosed();

    public class RecentlyQuitGame
    {
        public string roomName;
        public int count;
        public float lastQuitTime;
    }

    static System.Collections.Generic.List<RecentlyQuitGame> _recentlyQuitGames = new System.Collections.Generic.List<RecentlyQuitGame>();

    private static IMatchMakingManager _instance;
    public static IMatchMakingManager Instance
    {
        get
        {
            // The backend is created on first access and is always a SteamMatchMakingManager.
            if (_instance == null)
                _instance = CreateMatchMakingManager();
            return _instance;
        }
    }

    private static IMatchMakingManager CreateMatchMakingManager()
    {
        return new SteamMatchMakingManager();
    }

    private static void CleanupRecentlyQuit()
    {
        if (_recentlyQuitGames.Count == 0) return;

        // Rebuilds the list instead of removing entries in place. A pruned room loses its count,
        // so quitting it again starts over at 1.
        _recentlyQuitGames = _recentlyQuitGames.Where(x => x.lastQuitTime + RtConstants.MATCHMAKING_QUIT_ROOM_TIMEOUT > UnityEngine.Time.time).ToList();
    }

    public static System.Collections.Generic.List<string> GetRecentlyQuitGamesToBlock()
    {
        CleanupRecentlyQuit();

        // Either condition blocks a room. A room quit once moments ago is blocked by the immediate
        // timeout, while one quit often enough stays blocked until the longer timeout prunes it.
        return _recentlyQuitGames
            .Where(x => x.count >= RtConstants.QUIT_ROOM_BLOCK_MATCHMAKING_COUNT || x.lastQuitTime + RtConstants.MATCHMAKING_QUIT_ROOM_IMMEDIATE_TIMEOUT > UnityEngine.Time.time)
            .Select(x => x.roomName)
            .ToList();
    }

    public static void QuitFromGame(string roomName)
    {
        CleanupRecentlyQuit();

        // Room names are matched by exact string equality.
        var recentlyQuitGame = _recentlyQuitGames.Where(x => x.roomName == roomName).FirstOrDefault();
        if (recentlyQuitGame == null)
        {
            recentlyQuitGame = new RecentlyQuitGame { roomName = roomName };
            _recentlyQuitGames.Add(recentlyQuitGame);
        }

        recentlyQuitGame.count++;
        recentlyQuitGame.lastQuitTime = UnityEngine.Time.time;
    }
}
