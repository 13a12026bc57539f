/// <summary>
/// Static front end that the game calls to unlock achievements, set stats and query unlocks. It
/// picks one IAchievementManager backend on first use: the Steamworks-backed manager, or a no-op
/// manager when that yields null. Every public method initializes lazily, so callers need no setup
/// order.
/// </summary>
public class AchievementManager
{
    private static IAchievementManager INSTANCE;

    public static void Initialize()
    {
        // Initialization runs only once, and the chosen backend stays for the life of the process.
        if (INSTANCE != null)
        {
            return;
        }
        
        INSTANCE = SteamAchievementManager.Instance;
        if (INSTANCE == null)
        {
            INSTANCE = new NoopAchievementManager();
        }
    }

    public static void XboxUserLoggedIn()
    {
    }

    /// <summary>
    /// Unlocks an achievement on the host's client.
    /// </summary>
    public static bool UnlockAchievement(Achievement achievement, bool notifyRemoteClients = false)
    {
        if (INSTANCE == null)
        {
            Initialize();
        }

        // When the host has streaming clients, it forwards the unlock to them as a
        // HostToClient_UnlockAchievement event. The local unlock below still runs whether or not
        // the event is sent.
        if (notifyRemoteClients && GameDataHelper.Instance != null && GameDataHelper.Instance.IsHostWithStreamingClients())
        {
            int type = (int)StreamingClientEventType.UnlockAchievement;
            var payload = new StreamingClientUnlockAchievementEvent();
            payload.achievement = achievement;
            var gameEvent = new StreamingClientEvent((StreamingClientEventType) type, payload);
            gameEvent.RaiseEvent();
        }

        // Returns the backend's result, which is true only when this call newly unlocked the
        // achievement.
        return INSTANCE.UnlockAchievement(achievement);
    }

    public static void SetStat(Stat stat, int value)
    {
        if (INSTANCE == null)
        {
            Initialize();
        }
        INSTANCE.SetStat(stat, value);
    }

    public static bool IsAchievementUnlocked(Achievement achievement)
    {
        if (INSTANCE == null)
        {
            Initialize();
        }
        return INSTANCE.IsAchievementUnlocked(achievement);
    }
}
